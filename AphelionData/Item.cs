using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A consumable. Its effect is TargetEffectRange plus TargetEffectRangePercent percent of the
    /// target's statistics.
    /// </summary>
    public class Item : Gear
    {
        /// <summary>
        /// Where an item can be used: restoration items in combat, NonCombat from the item menu,
        /// Ability items form their own group in the shop.
        /// </summary>
        [Flags]
        public enum ItemUsage
        {
            None = 0,
            HealthRestoration = 1,
            EnergyRestoration = 2,
            NonCombat = 4,
            Ability = 8,
        }

        [ContentSerializer(Optional = true)]
        public ItemUsage Usage { get; set; }

        [ContentSerializer(Optional = true)]
        public bool IsOffensive { get; set; }

        [ContentSerializer(Optional = true)]
        public bool IsUsableOnDeadCharacter { get; set; }

        [ContentSerializer(Optional = true)]
        public int AdjacentTargets { get; set; }

        [ContentSerializer(Optional = true)]
        public StatisticsRange TargetEffectRange { get; set; } = new StatisticsRange();

        [ContentSerializer(Optional = true)]
        public StatisticsRange TargetEffectRangePercent { get; set; } = new StatisticsRange();
    }
}
