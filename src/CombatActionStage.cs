namespace Aphelion
{
    /// <summary>
    /// The stages a combat action passes through, in order.
    /// </summary>
    public enum CombatActionStage
    {
        NotStarted,
        Preparing,
        Advancing,
        Executing,
        Returning,
        Finishing,
        Complete,
    }
}
