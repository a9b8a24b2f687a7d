using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// Gear a recipe uses up: ItemName under Gear\ and how many.
    /// </summary>
    public class CraftingIngredient
    {
        public string ItemName { get; set; }

        [ContentSerializer(Optional = true)]
        public int Quantity { get; set; } = 1;

        [ContentSerializerIgnore]
        public string ItemDisplayName { get; set; }

        [ContentSerializerIgnore]
        public Gear Item { get; set; }
    }
}
