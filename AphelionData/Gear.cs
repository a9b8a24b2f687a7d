using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AphelionData
{
    /// <summary>
    /// Anything the party can carry, loaded from Gear\ (such as Gear\Weapons\Sword).
    /// </summary>
    public class Gear : ContentObject
    {
        public string Name { get; set; }

        [ContentSerializer(Optional = true)]
        public string Description { get; set; }

        /// <summary>
        /// Price in credits; 0 or less marks a key item.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int GoldValue { get; set; }

        /// <summary>
        /// Names of the players who may equip it.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public List<string> SupportedClasses { get; set; } = new List<string>();

        /// <summary>
        /// Icon under Textures\Gear\.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string IconTextureName { get; set; }

        [ContentSerializerIgnore]
        public Texture2D IconTexture { get; set; }

        /// <summary>
        /// Loads the icon.
        /// </summary>
        public virtual void LoadContent(ContentManager contentManager)
        {
            if (!String.IsNullOrEmpty(IconTextureName))
                IconTexture = contentManager.Load<Texture2D>(Path.Combine(@"Textures\Gear", IconTextureName));
        }

        /// <summary>
        /// Gear shows nothing on the map itself; kept so callers can load every kind of content alike.
        /// </summary>
        public virtual void LoadMapContent(ContentManager contentManager)
        {
        }

        /// <summary>
        /// Loads what combat draws of the gear (a weapon's overlay).
        /// </summary>
        public virtual void LoadCombatContent(ContentManager contentManager)
        {
        }
    }
}
