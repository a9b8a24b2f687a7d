using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Uses an item from the party's inventory in battle.
    /// </summary>
    public class ItemCombatAction : CombatAction
    {
        private Item item;

        public ItemCombatAction(Combatant combatant, Item item)
            : base(combatant)
        {
            this.item = item;
        }
    }
}
