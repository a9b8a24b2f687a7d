namespace Aphelion
{
    /// <summary>
    /// Where a screen is in its transition on or off.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
