using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// What a dialogue entry does to one character: party changes, spawning or removing it
    /// (here or on the map OnMap), sprites, animation and a move to a tile.
    /// </summary>
    public class MovementEntry
    {
        public string CharacterName { get; set; }

        /// <summary>
        /// The player asset loaded for AddToParty.
        /// </summary>
        [ContentSerializerIgnore]
        public Player Player { get; set; }

        [ContentSerializer(Optional = true)]
        public bool AddToParty { get; set; }

        [ContentSerializer(Optional = true)]
        public bool RemoveFromParty { get; set; }

        [ContentSerializer(Optional = true)]
        public bool MakePartyLeader { get; set; }

        [ContentSerializer(Optional = true)]
        public bool Remove { get; set; }

        [ContentSerializer(Optional = true)]
        public string OnMap { get; set; }

        [ContentSerializer(Optional = true)]
        public Point SpawnMapPosition { get; set; }

        /// <summary>
        /// A Direction name such as "North".
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string Direction { get; set; }

        /// <summary>
        /// TextureName of one of the character's MapSprites.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string MapSpriteName { get; set; }

        [ContentSerializer(Optional = true)]
        public string WalkingSpriteName { get; set; }

        [ContentSerializer(Optional = true)]
        public string PlayAnimation { get; set; }

        [ContentSerializer(Optional = true)]
        public bool ResetCurrentSprite { get; set; }

        [ContentSerializer(Optional = true)]
        public Point MoveToAbs { get; set; }

        [ContentSerializer(Optional = true)]
        public Point MoveToRel { get; set; }

        /// <summary>
        /// Pixels per frame; 0 for the party leader's speed.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float MovementSpeed { get; set; }

        [ContentSerializerIgnore]
        public bool MovementComplete { get; set; }

        /// <summary>
        /// "Vertical" or "Horizontal": the axis walked first on a diagonal move.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string PreferredMovementDirection { get; set; }

        public MovementEntry Clone()
        {
            return (MovementEntry)MemberwiseClone();
        }
    }
}
