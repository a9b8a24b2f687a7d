/*
 * Records a character's map position, facing, sprite choices and current animation so they can be
 * saved and later rebuilt. The constructors copy these from a live PlayerPosition, and
 * UpdateDirectionFromString sets the Direction field from a direction name. ToPlayerPosition
 * creates a fresh PlayerPosition and pushes the saved sprite and animation choices back onto the
 * given Character. NpcPlayerPositionSaveData builds on it and adds NPC event state.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Data object used to store the player's position on a map.
    /// This is the base class for the Npc's position on a map.
    /// </summary>
    public class PlayerPositionSaveData : AphelionData.ContentObject
    {
        #region Constructors
        public PlayerPositionSaveData()
        {
        }

        /// <summary>
        /// CharacterName stays null when the position has no Character. The sprite fields keep
        /// their -1 defaults, which select the default sprites when the data is restored.
        /// </summary>
        public PlayerPositionSaveData(PlayerPosition pos)
        {
            if (pos.Character != null)
            {
                this.CharacterName = pos.Character.Name;
            }
            this.TilePosition = pos.TilePosition;
            this.Direction = pos.Direction;
        }

        /// <summary>
        /// mapSprite and walkingSprite are indices into the character's MapSprites and
        /// WalkingSprites lists, or -1 for the default sprite.
        /// </summary>
        public PlayerPositionSaveData(PlayerPosition pos, int mapSprite,
            int walkingSprite, string currentAnimationName)
        {
            if (pos.Character != null)
            {
                this.CharacterName = pos.Character.Name;
            }
            this.TilePosition = pos.TilePosition;
            this.Direction = pos.Direction;

            this.MapSprite = mapSprite;
            this.WalkingSprite = walkingSprite;
            this.CurrentAnimationName = currentAnimationName;
            }
        #endregion

        #region Data
        /// <summary>
        /// Copied unchanged into PlayerPosition.TilePosition on restore.
        /// </summary>
        public Point TilePosition = Point.Zero;

        /// <summary>
        /// A value within the character's sprite list selects that entry and -1 selects the
        /// character's default sprite; any other value leaves the sprite untouched on restore.
        /// </summary>
        public int MapSprite = -1;
        public int WalkingSprite = -1;

        /// <summary>
        /// Empty means ToPlayerPosition restores no animation.
        /// </summary>
        public string CurrentAnimationName = "";

        /// <summary>
        /// Stays South unless a constructor copies a direction or UpdateDirectionFromString matches
        /// a name.
        /// </summary>
        public Direction Direction = Direction.South;
        #endregion

        #region Properties
        public string CharacterName
        {
            get;
            set;
        }
        #endregion

        #region Converters
        /// <summary>
        /// Update the direction enum from a string of given name, called from the Content Pipeline
        /// </summary>
        /// <param name="directionString"></param>
        public void UpdateDirectionFromString(string directionString)
        {
            // Names must match exactly, including case. Null, or a name that differs from every
            // case such as "north", leaves Direction unchanged.
            if (directionString != null)
            {
                switch (directionString)
                {
                    case "North":
                        this.Direction = Direction.North;
                        break;
                    case "East":
                        this.Direction = Direction.East;
                        break;
                    case "South":
                        this.Direction = Direction.South;
                        break;
                    case "West":
                        this.Direction = Direction.West;
                        break;
                    case "NorthEast":
                        this.Direction = Direction.NorthEast;
                        break;
                    case "NorthWest":
                        this.Direction = Direction.NorthWest;
                        break;
                    case "SouthEast":
                        this.Direction = Direction.SouthEast;
                        break;
                    case "SouthWest":
                        this.Direction = Direction.SouthWest;
                        break;
                }
            }
        }

        /// <summary>
        /// Throws on a null character; npc is only copied onto the result. The Character passed in
        /// is modified: its custom and current sprites may change, and so may its animation state.
        /// </summary>
        public PlayerPosition ToPlayerPosition(Npc npc, Character character)
        {
            if (character == null)
            {
                throw new ArgumentNullException("character");
            }
            PlayerPosition playerPos = new PlayerPosition();
            playerPos.Npc = npc;
            playerPos.Character = character;
            playerPos.TilePosition = this.TilePosition;
            playerPos.Direction = this.Direction;

            // Set Map Sprite
            if (this.MapSprite < character.MapSprites.Count && this.MapSprite >= 0)
            {
                // Indices 0 to Count - 1 select from MapSprites. With two sprites, 1 selects the
                // second and 2 is ignored.
                character.CustomMapSprite = character.MapSprites[this.MapSprite];
                character.CurrentMapSprite = character.CustomMapSprite;
            }
            else if (this.MapSprite == -1) // -1 Means use default sprite
            {
                character.CustomMapSprite = character.MapSprite;
                character.CurrentMapSprite = character.CustomMapSprite;
            }

            // Set Walking Sprite
            if (this.WalkingSprite < character.WalkingSprites.Count && this.WalkingSprite >= 0)
            {
                character.CustomWalkingSprite = character.WalkingSprites[this.WalkingSprite];
                character.CurrentWalkingSprite = character.CustomWalkingSprite;
            }
            else if (this.WalkingSprite == -1) // -1 Means use default sprite
            {
                character.CustomWalkingSprite = character.WalkingSprite;
                character.CurrentWalkingSprite = character.CustomWalkingSprite;
            }

            // Set last animation (expression) to play
            if (!String.IsNullOrEmpty(this.CurrentAnimationName))
            {
                // The sprites are chosen above, before the animation is restored, so AdvanceToEnd
                // below runs on the newly selected sprites.
                character.CurrentAnimationName = this.CurrentAnimationName;
                character.ResetAnimation(false);

                // if the animation is in the set, then advance to the end, and hold the last frame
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
                    // Set only when the named animation was found, so an unknown name leaves
                    // HoldLastFrame as it was.
                    character.HoldLastFrame = true;
                }
            }

            return playerPos;
        }
        #endregion
    }
}
