using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A set combat: Count monsters of each entry (under Characters\Monsters\).
    /// </summary>
    public class FixedCombat : ContentObject
    {
        public List<ContentEntry<Monster>> Entries { get; set; } = new List<ContentEntry<Monster>>();

        /// <summary>
        /// Loads the monsters with their content and combat content.
        /// </summary>
        public void LoadContent(ContentManager contentManager)
        {
            foreach (ContentEntry<Monster> entry in Entries)
            {
                entry.LoadContent(contentManager, @"Characters\Monsters");
                entry.Content.LoadContent(contentManager);
                entry.Content.LoadCombatContent(contentManager);
            }
        }
    }
}
