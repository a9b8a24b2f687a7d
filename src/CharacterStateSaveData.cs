/*
 * Holds plain copies of save state and turns them back into live objects. WorldEntrySaveData
 * copies a map name, tile point, content name and count, either field by field or from a MapEntry
 * or WorldEntry. ExtendedPlayerPositionSaveData adds a tile offset to the inherited position data.
 * Its ToPlayerPosition builds a new PlayerPosition and also restores sprites and animation
 * directly on the character it is given.
 */
using System;
using System.Xml.Serialization;
using AphelionData;

namespace Aphelion
{
    public class WorldEntrySaveData
    {
        public string MapContentName
        {
            get;
            set;
        }

        public Microsoft.Xna.Framework.Point MapPosition
        {
            get;
            set;
        }

        public string ContentName
        {
            get;
            set;
        }

        public int Count
        {
            get;
            set;
        }

        /// <summary>
        /// Required because implementing a constructor makes the default not implemented
        /// </summary>
        public WorldEntrySaveData()
        {
        }

        public WorldEntrySaveData(string mapContentName, Microsoft.Xna.Framework.Point mapPosition, string contentName, int count)
        {
            MapContentName = mapContentName;
            MapPosition = mapPosition;
            ContentName = contentName;
            Count = count;
        }

        /// <summary>
        /// The map name is passed in separately; only position, content name and count are read
        /// from the entry.
        /// </summary>
        public WorldEntrySaveData(string mapContentName, AphelionData.MapEntry<ContentObject> mapEntry)
        {
            MapContentName = mapContentName;
            MapPosition = mapEntry.MapPosition;
            ContentName = mapEntry.ContentName;
            Count = mapEntry.Count;
        }

        public WorldEntrySaveData(AphelionData.WorldEntry<ContentObject> worldEntry)
        {
            MapContentName = worldEntry.MapContentName;
            MapPosition = worldEntry.MapPosition;
            ContentName = worldEntry.ContentName;
            Count = worldEntry.Count;
        }
    }


    public class ExtendedPlayerPositionSaveData : PlayerPositionSaveData
    {
        /// <summary>
        /// Defaults to zero, so data made through the parameterless constructor restores with no
        /// sub-tile offset.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 TileOffset = Microsoft.Xna.Framework.Vector2.Zero;
        public ExtendedPlayerPositionSaveData()
            : base()
        {
        }

        public ExtendedPlayerPositionSaveData(AphelionData.PlayerPosition pos)
            : base(pos)
        {
            TileOffset = pos.TileOffset;
        }

        public ExtendedPlayerPositionSaveData(AphelionData.PlayerPosition pos, int mapSprite, int walkingSprite, string currentAnimationName)
            : base(pos, mapSprite, walkingSprite, currentAnimationName)
        {
            TileOffset = pos.TileOffset;
        }

        /// <summary>
        /// Returns a fresh PlayerPosition but also changes character: its custom and current
        /// sprites and its animation state are overwritten, so the call applies the saved look to
        /// the live character. npc is stored as given, with no null check.
        /// </summary>
        public AphelionData.PlayerPosition ToPlayerPosition(AphelionData.Npc npc, AphelionData.Character character)
        {
            AphelionData.PlayerPosition pos = new AphelionData.PlayerPosition();
            // Checked after pos is created but before any use, because the sprite lists and
            // animation below are read from character.
            if (character == null )
            {
                throw new ArgumentNullException("character");
            }
            pos.Npc = npc;

            pos.Character = character;

            pos.TilePosition = this.TilePosition;
            pos.TileOffset = this.TileOffset;
            pos.Direction = this.Direction;
            
            // MapSprite is an index into character.MapSprites, and -1 selects the default
            // MapSprite; any other out-of-range value leaves the sprites unchanged. Example: with
            // 3 sprites, 2 picks the third one and 3 changes nothing.
            if (this.MapSprite < character.MapSprites.Count && this.MapSprite >= 0)
            {
                character.CustomMapSprite = character.MapSprites[this.MapSprite];
                character.CurrentMapSprite = character.CustomMapSprite;
            }
            else if (this.MapSprite == -1)
            {
                character.CustomMapSprite = character.MapSprite;
                character.CurrentMapSprite = character.CustomMapSprite;
            }
            // Same index rules as for MapSprite, checked against WalkingSprites.
            if (this.WalkingSprite < character.WalkingSprites.Count && this.WalkingSprite >= 0)
            {
                character.CustomWalkingSprite = character.WalkingSprites[this.WalkingSprite];
                character.CurrentWalkingSprite = character.CustomWalkingSprite;
            }
            else if (this.WalkingSprite == -1)
            {
                character.CustomWalkingSprite = character.WalkingSprite;
                character.CurrentWalkingSprite = character.CustomWalkingSprite;
            }
            // An empty name keeps the character's current animation. Otherwise the animation is
            // reset, and if one resolves, both current sprites get AdvanceToEnd and HoldLastFrame
            // is set, so the restored animation shows its end state.
            if (!string.IsNullOrEmpty(this.CurrentAnimationName))
            {
                character.CurrentAnimationName = this.CurrentAnimationName;
                character.ResetAnimation(false);
                if (character.CurrentAnimation != null)
                {
                    if (character.CurrentMapSprite != null)
                    {
                        character.CurrentMapSprite.AdvanceToEnd();
                    }
                    if (character.CurrentWalkingSprite != null)
                    {
                        character.CurrentWalkingSprite.AdvanceToEnd();
                    }
                    character.HoldLastFrame = true;
                }
            }
            return pos;
        }
    }
}
