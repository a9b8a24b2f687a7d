namespace Aphelion
{
    /// <summary>
    /// An object that can copy itself.
    /// </summary>
    public interface myCloneable
    {
        object Clone();
    }
}
