using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A cutscene, loaded from Cutscenes\: images, a tree of states whose child cutscenes move
    /// them (MovingType "Warp", "RelativePos", "AbsolutePos", "Direction" or "SpeedAndDirection"),
    /// fades, sounds and a dialogue. Times are in milliseconds, speeds in pixels per frame,
    /// RotationAngle in degrees. The cutscene engine fills the run-time members.
    /// </summary>
    public class Cutscene : ContentObject
    {
        [ContentSerializer(Optional = true)]
        public string Name { get; set; }

        [ContentSerializer(Optional = true)]
        public List<State> States { get; set; } = new List<State>();

        [ContentSerializer(Optional = true)]
        public List<Image> Images { get; set; } = new List<Image>();

        [ContentSerializer(Optional = true)]
        public Dialogue Dialogue { get; set; }

        /// <summary>
        /// The image this cutscene moves.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string ImageName { get; set; }

        [ContentSerializer(Optional = true)]
        public int Level { get; set; }

        [ContentSerializer(Optional = true)]
        public bool Visible { get; set; } = true;

        [ContentSerializer(Optional = true)]
        public string MovingType { get; set; } = "None";

        /// <summary>
        /// A position, a distance or a direction, after MovingType. A field, so the engine can
        /// normalize it in place.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public Vector2 Move;

        [ContentSerializer(Optional = true)]
        public float MovingSpeed { get; set; }

        /// <summary>
        /// How much the image follows camera movement (0: fixed on screen, 1: fixed on the map).
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float ReactOnCamera { get; set; }

        [ContentSerializer(Optional = true)]
        public float RotationAngle { get; set; }

        [ContentSerializer(Optional = true)]
        public float RotationSpeed { get; set; }

        [ContentSerializer(Optional = true)]
        public string PlayAnimation { get; set; }

        [ContentSerializer(Optional = true)]
        public double FadeOutTime { get; set; }

        [ContentSerializer(Optional = true)]
        public double FadeInTime { get; set; }

        [ContentSerializer(Optional = true)]
        public double FadeOutToWhiteTime { get; set; }

        [ContentSerializer(Optional = true)]
        public double FadeInFromWhiteTime { get; set; }

        [ContentSerializer(Optional = true)]
        public string SoundEffect { get; set; }

        [ContentSerializer(Optional = true)]
        public string PlayMusic { get; set; }

        [ContentSerializer(Optional = true)]
        public string PushMusic { get; set; }

        [ContentSerializer(Optional = true)]
        public bool PopMusic { get; set; }

        [ContentSerializer(Optional = true)]
        public bool WaitForDialogue { get; set; } = true;

        [ContentSerializer(Optional = true)]
        public bool AllowInfiniteMovement { get; set; }

        /// <summary>
        /// Hide this cutscene's image when it ends (CleanUpRec: also those of its children).
        /// </summary>
        [ContentSerializer(Optional = true)]
        public bool CleanUp { get; set; }

        [ContentSerializer(Optional = true)]
        public bool CleanUpRec { get; set; }

        [ContentSerializer(Optional = true)]
        public bool HideAllImages { get; set; }

        [ContentSerializerIgnore]
        public bool Finished { get; set; }

        [ContentSerializerIgnore]
        public State CurrentState { get; set; }

        [ContentSerializerIgnore]
        public Image Black { get; set; }

        [ContentSerializerIgnore]
        public Image White { get; set; }

        [ContentSerializerIgnore]
        public Stack<Dialogue> DialogueStack { get; set; } = new Stack<Dialogue>();

        [ContentSerializerIgnore]
        public Vector2 RemainingRelMvmt { get; set; }

        [ContentSerializerIgnore]
        public float RemainingRotation { get; set; }

        [ContentSerializerIgnore]
        public double RemainingFadeOutTime { get; set; }

        [ContentSerializerIgnore]
        public double RemainingFadeInTime { get; set; }

        [ContentSerializerIgnore]
        public double RemainingFadeOutToWhiteTime { get; set; }

        [ContentSerializerIgnore]
        public double RemainingFadeInFromWhiteTime { get; set; }

        public void LoadContent(ContentManager contentManager)
        {
            LoadContent(contentManager, contentManager);
        }

        /// <summary>
        /// Loads the image sprites of the whole cutscene tree from contentManager, and its
        /// dialogues' content from sessionContent.
        /// </summary>
        public void LoadContent(ContentManager contentManager, ContentManager sessionContent)
        {
            foreach (Image image in Images)
                if (image.Sprite != null)
                    image.Sprite.LoadContent(contentManager);
            if (Dialogue != null)
                Dialogue.LoadContent(sessionContent);
            foreach (State state in States)
                foreach (Cutscene cutscene in state.Cutscenes)
                    cutscene.LoadContent(contentManager, sessionContent);
        }

        /// <summary>
        /// A copy of the whole tree with its own states, images, dialogues and progress.
        /// </summary>
        public override object Clone()
        {
            return Clone(null, null);
        }

        /// <summary>
        /// Child cutscenes that share the root's image list keep sharing the copied one.
        /// </summary>
        internal Cutscene Clone(List<Image> sourceImages, List<Image> clonedImages)
        {
            Cutscene cutscene = (Cutscene)base.Clone();
            if (Images != sourceImages)
            {
                sourceImages = Images;
                clonedImages = Images.ConvertAll(image => image.Clone());
            }
            cutscene.Images = clonedImages;
            cutscene.States = States.ConvertAll(state => state.Clone(sourceImages, clonedImages));
            cutscene.CurrentState = CurrentState == null ? null : cutscene.States[States.IndexOf(CurrentState)];
            cutscene.Dialogue = Dialogue == null ? null : Dialogue.Clone();
            cutscene.DialogueStack = new Stack<Dialogue>();
            return cutscene;
        }
    }
}
