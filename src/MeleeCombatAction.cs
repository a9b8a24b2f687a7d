namespace Aphelion
{
    /// <summary>
    /// A plain attack on the first enemy.
    /// </summary>
    public class MeleeCombatAction : CombatAction
    {
        public MeleeCombatAction(Combatant combatant)
            : base(combatant)
        {
        }
    }
}
