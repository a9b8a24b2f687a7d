using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// An enemy, loaded from Characters\Monsters\. Its level is set by the game mode; its
    /// rewards are read by the combat engine.
    /// </summary>
    public class Monster : FightingCharacter
    {
        [ContentSerializer(Optional = true)]
        public int ExperienceReward { get; set; }

        [ContentSerializer(Optional = true)]
        public int CreditReward { get; set; }

        /// <summary>
        /// Gear under Gear\ the monster may drop; Weight is the drop chance in percent.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public List<WeightedContentEntry<Gear>> GearDrops { get; set; } = new List<WeightedContentEntry<Gear>>();

        /// <summary>
        /// Also loads the gear drops.
        /// </summary>
        public override void LoadContent(ContentManager contentManager)
        {
            base.LoadContent(contentManager);
            foreach (WeightedContentEntry<Gear> entry in GearDrops)
                entry.LoadContent(contentManager, "Gear");
        }
    }
}
