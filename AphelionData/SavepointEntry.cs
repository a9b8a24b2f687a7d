using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A savepoint placed on a map; Description names the place in the save slot.
    /// </summary>
    public class SavepointEntry
    {
        [ContentSerializer(Optional = true)]
        public Savepoint Savepoint { get; set; }

        public Point Position { get; set; }

        [ContentSerializer(Optional = true)]
        public string Description { get; set; }

        /// <summary>
        /// True if mapPosition lies within radius tiles (straight-line distance) of Position.
        /// </summary>
        public bool PositionInRange(Point mapPosition, float radius)
        {
            int dx = mapPosition.X - Position.X, dy = mapPosition.Y - Position.Y;
            return dx * dx + dy * dy <= radius * radius;
        }
    }
}
