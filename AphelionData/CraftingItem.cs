using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A crafting recipe, loaded from Crafting\: the gear it makes (ItemName under Gear\) and
    /// its ingredients. The crafting menu fills the display members.
    /// </summary>
    public class CraftingItem
    {
        public string ItemName { get; set; }

        [ContentSerializer(Optional = true)]
        public int ItemLevel { get; set; }

        /// <summary>
        /// A party property needed to craft it.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string PropertyRequired { get; set; }

        public List<CraftingIngredient> ItemsRequired { get; set; } = new List<CraftingIngredient>();

        [ContentSerializerIgnore]
        public string ItemDisplayName { get; set; }

        [ContentSerializerIgnore]
        public Gear Item { get; set; }

        [ContentSerializerIgnore]
        public string Mod1Text { get; set; }

        [ContentSerializerIgnore]
        public string Mod2Text { get; set; }

        [ContentSerializerIgnore]
        public string Mod3Text { get; set; }
    }
}
