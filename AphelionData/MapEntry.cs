using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// An asset placed on a map. It covers the tiles from MapPositionRangeStart to
    /// MapPositionRangeEnd (inclusive); both default to MapPosition, a single tile.
    /// </summary>
    public class MapEntry<T> : ContentEntry<T> where T : ContentObject
    {
        private Point? rangeStart, rangeEnd;

        [ContentSerializer(Optional = true)]
        public Point MapPosition { get; set; }

        [ContentSerializer(Optional = true)]
        public Point MapPositionRangeStart
        {
            get { return rangeStart ?? MapPosition; }
            set { rangeStart = value; }
        }

        [ContentSerializer(Optional = true)]
        public Point MapPositionRangeEnd
        {
            get { return rangeEnd ?? MapPosition; }
            set { rangeEnd = value; }
        }

        public bool PositionInRange(Point mapPosition)
        {
            Point start = MapPositionRangeStart, end = MapPositionRangeEnd;
            return mapPosition.X >= start.X && mapPosition.X <= end.X &&
                mapPosition.Y >= start.Y && mapPosition.Y <= end.Y;
        }
    }
}
