using System;
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A reference to an asset by content name, with a count (a stack of gear, a number of monsters).
    /// </summary>
    public class ContentEntry<T> where T : ContentObject
    {
        /// <summary>
        /// Name of the asset relative to the folder of its kind, such as "Weapons\Sword" under "Gear".
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string ContentName { get; set; }

        [ContentSerializer(Optional = true)]
        public int Count { get; set; } = 1;

        /// <summary>
        /// The loaded asset; filled by LoadContent or by the caller.
        /// </summary>
        [ContentSerializerIgnore]
        public T Content { get; set; }

        /// <summary>
        /// Loads folder\ContentName into Content and records that name as its AssetName.
        /// </summary>
        public void LoadContent(ContentManager contentManager, string folder)
        {
            string name = Path.Combine(folder, ContentName);
            Content = contentManager.Load<T>(name);
            Content.AssetName = name;
        }
    }
}
