using System;
using Microsoft.Xna.Framework;

namespace AphelionData
{
    /// <summary>
    /// Where a character stands on the map: a tile, plus a pixel offset while it walks to the
    /// next tile.
    /// </summary>
    public class PlayerPosition
    {
        private string npcName, characterName;

        public Npc Npc { get; set; }

        /// <summary>
        /// Defaults to the name of Npc.
        /// </summary>
        public string NpcName
        {
            get { return npcName ?? (Npc == null ? null : Npc.Name); }
            set { npcName = value; }
        }

        public Character Character { get; set; }

        /// <summary>
        /// Defaults to the name of Character.
        /// </summary>
        public string CharacterName
        {
            get { return characterName ?? (Character == null ? null : Character.Name); }
            set { characterName = value; }
        }

        public Point TilePosition { get; set; }

        /// <summary>
        /// Pixel offset from TilePosition toward the tile being entered.
        /// </summary>
        public Vector2 TileOffset { get; set; }

        public Direction Direction { get; set; } = Direction.South;

        public bool IsMoving
        {
            get { return TileOffset != Vector2.Zero; }
        }

        /// <summary>
        /// True for the character's tile and, while it moves, the tile it is entering.
        /// </summary>
        public bool InRange(Point mapPosition)
        {
            Point next = new Point(TilePosition.X + Math.Sign(TileOffset.X), TilePosition.Y + Math.Sign(TileOffset.Y));
            return mapPosition == TilePosition || mapPosition == next;
        }

        /// <summary>
        /// Sets Direction from its exact name, such as "NorthEast"; null or any other text changes nothing.
        /// </summary>
        public void UpdateDirectionFromString(string direction)
        {
            Direction parsed;
            if (direction != null && Enum.TryParse(direction, false, out parsed) && Enum.IsDefined(typeof(Direction), parsed))
                Direction = parsed;
        }
    }
}
