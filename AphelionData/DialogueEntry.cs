using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AphelionData
{
    /// <summary>
    /// One line of a dialogue and everything that happens with it. Points of (0, 0) mean
    /// "not set"; times are in milliseconds, camera and movement speeds in pixels per frame.
    /// </summary>
    public class DialogueEntry
    {
        private int autoContinue;

        /// <summary>
        /// Null for an entry without a text box.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string Text { get; set; }

        [ContentSerializer(Optional = true)]
        public string CharacterName { get; set; }

        /// <summary>
        /// Portrait under Textures\Dialogue\Portraits\.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string CharacterPortraitName { get; set; }

        [ContentSerializerIgnore]
        public Texture2D CharacterPortrait { get; set; }

        /// <summary>
        /// 0: wait for the player, 1: go on by itself, 2: go on by itself only without text.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int AutoContinue
        {
            get { return autoContinue; }
            set { autoContinue = value; AutoContinueBool = value == 1; }
        }

        [ContentSerializerIgnore]
        public bool AutoContinueBool { get; set; }

        [ContentSerializer(Optional = true)]
        public float MinTimeActive { get; set; }

        [ContentSerializerIgnore]
        public float CurrentMinTimeActive { get; set; }

        [ContentSerializer(Optional = true)]
        public Point WarpCameraTo { get; set; }

        [ContentSerializer(Optional = true)]
        public Point MoveCameraToRel { get; set; }

        [ContentSerializer(Optional = true)]
        public Point MoveCameraToAbs { get; set; }

        [ContentSerializer(Optional = true)]
        public float CameraSpeed { get; set; }

        [ContentSerializerIgnore]
        public Vector2 CameraMovement { get; set; }

        [ContentSerializerIgnore]
        public Vector2 RemainingRelMovement { get; set; }

        /// <summary>
        /// Shake offset range in pixels (X to Y) and speed range; zero for no shaking.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public Vector2 ShakeCameraRange { get; set; }

        [ContentSerializer(Optional = true)]
        public Vector2 ShakeCameraSpeedRange { get; set; }

        [ContentSerializerIgnore]
        public Vector2 CurrentCameraShakeMovement { get; set; }

        [ContentSerializerIgnore]
        public Vector2 RemainingCameraShakeMovement { get; set; }

        [ContentSerializerIgnore]
        public float CurrentCameraShakeSpeed { get; set; }

        [ContentSerializer(Optional = true)]
        public List<MovementEntry> MovementEntries { get; set; } = new List<MovementEntry>();

        [ContentSerializer(Optional = true)]
        public string SoundEffect { get; set; }

        [ContentSerializer(Optional = true)]
        public string PlayMusic { get; set; }

        [ContentSerializer(Optional = true)]
        public string PushMusic { get; set; }

        [ContentSerializer(Optional = true)]
        public bool PopMusic { get; set; }

        [ContentSerializer(Optional = true)]
        public bool FadeOut { get; set; }

        [ContentSerializer(Optional = true)]
        public bool FadeIn { get; set; }

        [ContentSerializer(Optional = true)]
        public bool FadeOutToWhite { get; set; }

        [ContentSerializer(Optional = true)]
        public bool FadeInFromWhite { get; set; }

        /// <summary>
        /// Gear name the party must own for this entry to play.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string RequiredItem { get; set; }

        /// <summary>
        /// Gear (ContentName under Gear\) added to or taken from the inventory.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public ContentEntry<Gear> ItemToAdd { get; set; }

        [ContentSerializer(Optional = true)]
        public ContentEntry<Gear> ItemToRemove { get; set; }

        [ContentSerializer(Optional = true)]
        public Chest ChestToEncounter { get; set; }

        [ContentSerializer(Optional = true)]
        public Store StoreToEncounter { get; set; }

        [ContentSerializer(Optional = true)]
        public FixedCombat Combat { get; set; }

        [ContentSerializer(Optional = true)]
        public SavepointEntry Savepoint { get; set; }

        /// <summary>
        /// Name of a portal of the current map to go through.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string EnterPortal { get; set; }

        /// <summary>
        /// A dialogue under Dialogues\ to go on with; Dialogue.LoadContent loads it into DialogueToJumpTo.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string JumpToDialogue { get; set; }

        [ContentSerializerIgnore]
        public Dialogue DialogueToJumpTo { get; set; }

        [ContentSerializer(Optional = true)]
        public bool ReturnToMainMenu { get; set; }

        public DialogueEntry Clone()
        {
            DialogueEntry entry = (DialogueEntry)MemberwiseClone();
            entry.MovementEntries = MovementEntries.ConvertAll(movement => movement.Clone());
            return entry;
        }
    }
}
