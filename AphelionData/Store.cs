/*
 * Turns the gear names into loaded Gear objects and keeps the shop's price factors; GearList stays
 * empty until LoadContent runs, and Clone gives the copy a list of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A shop: the gear it sells (GearContentNames under Gear\) and its price factors.
    /// </summary>
    public class Store : ContentObject
    {
        public List<string> GearContentNames { get; set; } = new List<string>();

        [ContentSerializerIgnore]
        public List<Gear> GearList { get; set; } = new List<Gear>();

        /// <summary>
        /// An asset that leaves out a factor keeps its default: 1 for buying, 0.5 for selling.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float BuyMultiplier { get; set; } = 1f;

        [ContentSerializer(Optional = true)]
        public float SellMultiplier { get; set; } = 0.5f;

        public void LoadContent(ContentManager contentManager)
        {
            GearList = GearContentNames.ConvertAll(name =>
            {
                Gear gear = contentManager.Load<Gear>(Path.Combine("Gear", name));
                // Records the same combined path the gear was loaded from.
                gear.AssetName = Path.Combine("Gear", name);
                return gear;
            });
        }

        public override object Clone()
        {
            Store store = (Store)base.Clone();
            // A new list, so changing the clone's gear list leaves the original's alone, though
            // both hold the same Gear objects.
            store.GearList = new List<Gear>(GearList);
            return store;
        }
    }
}
