using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// Random encounters of a map. After MinimumDistance (in tiles) combat starts with
    /// CombatProbability percent per check, and surely after MaximumDistance. The combat engine
    /// picks a MonsterCount of monsters from Entries (under Characters\Monsters\) by weight.
    /// </summary>
    public class RandomCombat
    {
        public int CombatProbability { get; set; }

        public float MinimumDistance { get; set; }

        public float MaximumDistance { get; set; }

        [ContentSerializer(Optional = true)]
        public Int32Range MonsterCount { get; set; } = new Int32Range { Minimum = 1, Maximum = 3 };

        public List<WeightedContentEntry<Monster>> Entries { get; set; } = new List<WeightedContentEntry<Monster>>();

        /// <summary>
        /// Loads the monster assets (their own content is loaded with the combat content).
        /// </summary>
        public void LoadContent(ContentManager contentManager)
        {
            foreach (WeightedContentEntry<Monster> entry in Entries)
                entry.LoadContent(contentManager, @"Characters\Monsters");
        }
    }
}
