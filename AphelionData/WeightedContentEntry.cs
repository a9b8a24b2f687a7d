using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A content entry with a weight: the relative chance of a random-combat monster, or the drop
    /// chance in percent of a monster's gear.
    /// </summary>
    public class WeightedContentEntry<T> : ContentEntry<T> where T : ContentObject
    {
        [ContentSerializer(Optional = true)]
        public int Weight { get; set; } = 1;
    }
}
