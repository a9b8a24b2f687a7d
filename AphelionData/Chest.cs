using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AphelionData
{
    /// <summary>
    /// A chest, loaded from Maps\Chests\, and the gear in it (entries under Gear\).
    /// </summary>
    public class Chest : ContentObject
    {
        /// <summary>
        /// Texture under Textures\Chests\.
        /// </summary>
        public string TextureName { get; set; }

        [ContentSerializerIgnore]
        public Texture2D Texture { get; set; }

        [ContentSerializer(Optional = true)]
        public List<ContentEntry<Gear>> Entries { get; set; } = new List<ContentEntry<Gear>>();

        /// <summary>
        /// Loads the texture and the gear with its icons.
        /// </summary>
        public void LoadContent(ContentManager contentManager)
        {
            Texture = contentManager.Load<Texture2D>(Path.Combine(@"Textures\Chests", TextureName));
            foreach (ContentEntry<Gear> entry in Entries)
            {
                entry.LoadContent(contentManager, "Gear");
                entry.Content.LoadContent(contentManager);
            }
        }
    }
}
