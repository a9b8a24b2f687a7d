using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// Plays the map's dialogue named DialogueName when the party enters the tiles from Position
    /// to PositionRangeEnd (which defaults to Position).
    /// </summary>
    public class DialogueEvent
    {
        private Point? rangeEnd;

        public string DialogueName { get; set; }

        public Point Position { get; set; }

        [ContentSerializer(Optional = true)]
        public Point PositionRangeEnd
        {
            get { return rangeEnd ?? Position; }
            set { rangeEnd = value; }
        }

        public bool PositionInRange(Point mapPosition)
        {
            return mapPosition.X >= Position.X && mapPosition.X <= PositionRangeEnd.X &&
                mapPosition.Y >= Position.Y && mapPosition.Y <= PositionRangeEnd.Y;
        }
    }
}
