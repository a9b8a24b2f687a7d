using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Uses an item from the party's inventory in battle: its effect (a fixed range plus a
    /// percentage of the target's full statistics) damages an enemy or heals an ally, the
    /// target and the secondary targets alike, and one of the item leaves the inventory.
    /// </summary>
    public class ItemCombatAction : CombatAction
    {
        private Item item;

        public override bool IsOffensive { get { return item.IsOffensive; } }

        public ItemCombatAction(Combatant combatant, Item item)
            : base(combatant)
        {
            this.item = item;
            AdjacentTargets = item.AdjacentTargets;
        }

        public override void Start()
        {
            Session.Hud.ActionText = Combatant.Character.Name + " uses " + item.Name;
            Session.Party.RemoveFromInventory(item, 1);
            base.Start();
        }

        protected override void StartStage()
        {
            if (stage != CombatActionStage.Executing)
                return;
            Use(Target);
            foreach (Combatant target in CombatEngine.SecondaryTargetedCombatants)
                if (!target.IsDeadOrDying)
                    Use(target);
        }

        private void Use(Combatant target)
        {
            StatisticsValue effect = item.TargetEffectRange.GenerateValue(Session.Random) +
                item.TargetEffectRangePercent.GenerateValue(Session.Random) * (target.CharacterStatistics / 100);
            if (item.IsOffensive)
                target.Damage(effect, 0, false, false, StatusEffectType.None);
            else
                target.Heal(effect, 0, false);
        }
    }
}
