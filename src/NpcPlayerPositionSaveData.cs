/*
 * Extends the base position save record with what an NPC needs to be put back into a scene: the
 * map content name, the next positions in its concurrent and on-click event sets, and whether
 * concurrent events run. The constructors copy a live PlayerPosition plus these values.
 * ToPlayerPosition does the reverse: it builds a new PlayerPosition and writes the saved event
 * positions and sprite choices back into the Npc and Character objects it is given. NpcName is
 * filled only when the copied position has an Npc attached.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// This class contains additional data needed by NPCs to reposition themselves.
    /// It contains the name of the MapContentName where the NPC is placed, and
    /// the EventEntry position the NPC last is at in the event.
    /// </summary>
    public class NpcPlayerPositionSaveData : PlayerPositionSaveData
    {
        //// Build Note: Must Be Non-Null for String properties, otherwise Serializer Crash
        [ContentSerializerAttribute(Optional=true)]
        public string NpcName
        {
            get;
            set;
        }
        /// <summary>
        /// Empty by default; only the constructors that take mapContentName set it.
        /// </summary>
        public string MapContentName = "";
        /// <summary>
        /// Index into the Entries of the NPC's concurrent event set; 0 starts the set again from
        /// its first entry.
        /// </summary>
        public int ConcurrentEventNextPos = 0;
        /// <summary>
        /// Written back onto the Npc only when that Npc has a concurrent event set.
        /// </summary>
        public bool ConcurrentEventsEnabled = true;
        /// <summary>
        /// Index into the Entries of the NPC's on-click event set, restored the same way as
        /// ConcurrentEventNextPos.
        /// </summary>
        public int OnClickEventNextPos = 0;

        /// <summary>
        /// Leaves every field at its declared default.
        /// </summary>
        public NpcPlayerPositionSaveData()
        { 
        }

        /// <summary>
        /// Position, direction and character name come through the base constructor; the event
        /// positions stay at 0 and concurrent events stay enabled.
        /// </summary>
        public NpcPlayerPositionSaveData(PlayerPosition pos) : base(pos)
        {
            if (pos.Npc != null)
            {
                this.NpcName = pos.Npc.Name;
            }
        }

        public NpcPlayerPositionSaveData(PlayerPosition pos, string mapContentName)
            : base(pos)
        {
            if (pos.Npc != null)
            {
                this.NpcName = pos.Npc.Name;
            }
            this.MapContentName = mapContentName;
        }

        /// <summary>
        /// Passes the sprite indices and the animation name to the base; the event fields keep
        /// their defaults.
        /// </summary>
        public NpcPlayerPositionSaveData(PlayerPosition pos, string mapContentName, int mapSprite,
            int walkingSprite, string currentAnimationName)
            : base(pos, mapSprite, walkingSprite, currentAnimationName)
        { 
            if (pos.Npc != null)
            {
                this.NpcName = pos.Npc.Name;
            }
            this.MapContentName = mapContentName;
        }

        public NpcPlayerPositionSaveData(PlayerPosition pos, string mapContentName, 
            int concurrentEventNextPos, bool concurrentEventsEnabled, int onClickEventNextPos)
            : base(pos)
        {
            if (pos.Npc != null)
            {
                this.NpcName = pos.Npc.Name;
            }
            this.MapContentName = mapContentName;
            this.ConcurrentEventNextPos = concurrentEventNextPos;
            this.ConcurrentEventsEnabled = concurrentEventsEnabled;
            this.OnClickEventNextPos = onClickEventNextPos;
        }

        /// <summary>
        /// Sets every saved value at once: the base position data, the sprite choices and all three
        /// event fields.
        /// </summary>
        public NpcPlayerPositionSaveData(PlayerPosition pos, string mapContentName,
            int concurrentEventNextPos, bool concurrentEventsEnabled, int onClickEventNextPos, int mapSprite,
            int walkingSprite, string currentAnimationName)
            : base(pos, mapSprite, walkingSprite, currentAnimationName)
        {
            if (pos.Npc != null)
            {
                this.NpcName = pos.Npc.Name;
            }
            this.MapContentName = mapContentName;
            this.ConcurrentEventNextPos = concurrentEventNextPos;
            this.ConcurrentEventsEnabled = concurrentEventsEnabled;
            this.OnClickEventNextPos = onClickEventNextPos;
        }

        /// <summary>
        /// This hides the base method rather than overriding it, so a call made through a
        /// PlayerPositionSaveData reference runs the base version and restores no event positions.
        /// It throws when character is null. npc may be null, in which case only position, sprite
        /// and animation data are applied. Besides returning a new PlayerPosition, it changes the
        /// Npc and Character passed in.
        /// </summary>
        public new PlayerPosition ToPlayerPosition(Npc npc, Character character)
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

            // We also need to store the next entry position in the set next entry.
            if (playerPos.Npc != null)
            {
                // Set the next Concurrent Entry
                if (playerPos.Npc.ConcurrentEventsSet != null)
                {
                    // A saved index that is not below the entry count is ignored and the set keeps
                    // its current position. With 3 entries, for example, a saved 3 is skipped
                    // while 2 selects the last entry.
                    if (playerPos.Npc.ConcurrentEventsSet.Entries.Count > this.ConcurrentEventNextPos)
                    {
                        // NextEntryPos and NextEntry are set together so the index and the entry
                        // object agree.
                        playerPos.Npc.ConcurrentEventsSet.NextEntryPos = this.ConcurrentEventNextPos;
                        playerPos.Npc.ConcurrentEventsSet.NextEntry = playerPos.Npc.ConcurrentEventsSet.Entries[this.ConcurrentEventNextPos];
                    }
                    playerPos.Npc.ConcurrentEventsEnabled = this.ConcurrentEventsEnabled;
                }

                // Set the next OnClick Entry
                if (playerPos.Npc.EventsOnClickSet != null)
                {
                    if (playerPos.Npc.EventsOnClickSet.Entries.Count > this.OnClickEventNextPos)
                    {
                        playerPos.Npc.EventsOnClickSet.NextEntryPos = this.OnClickEventNextPos;
                        playerPos.Npc.EventsOnClickSet.NextEntry = playerPos.Npc.EventsOnClickSet.Entries[this.OnClickEventNextPos];
                    }
                }
            }

            // Set Map Sprite
            if (this.MapSprite < character.MapSprites.Count && this.MapSprite >= 0)
            {
                // An index inside MapSprites picks that sprite and -1 picks the character's own
                // MapSprite. Any other value, such as 5 when there are three sprites, leaves the
                // current sprites as they are.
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
                // below works on the newly selected sprites.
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
                    // HoldLastFrame unchanged.
                    character.HoldLastFrame = true;
                }
            }

            return playerPos;
        }
    }
}
