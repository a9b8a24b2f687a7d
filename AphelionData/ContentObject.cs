using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// Base of every asset the game loads by name. Its public members are also written by
    /// XmlSerializer (save records derive from it), so they must stay XML-serializable.
    /// </summary>
    public abstract class ContentObject
    {
        /// <summary>
        /// The content name the object was loaded from, such as "Maps\Town"; set by whoever loads it.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string AssetName { get; set; }

        /// <summary>
        /// A member-wise copy; subclasses that callers change after cloning copy their mutable parts.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}
