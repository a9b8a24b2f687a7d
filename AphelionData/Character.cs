using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AphelionData
{
    /// <summary>
    /// A character shown on the map (player or NPC). MapSprite shows it standing, WalkingSprite
    /// walking; both hold one animation per Direction name ("South", "NorthEast", ...). MapSprites
    /// and WalkingSprites are alternatives a dialogue can switch to (the Custom sprites);
    /// the Current sprites are the ones drawn.
    /// </summary>
    public class Character : ContentObject
    {
        public enum CharacterState
        {
            Idle,
            Walking,
        }

        public string Name { get; set; }

        [ContentSerializerIgnore]
        public CharacterState State { get; set; }

        [ContentSerializerIgnore]
        public Direction Direction { get; set; } = Direction.South;

        [ContentSerializer(Optional = true)]
        public bool DrawShadow { get; set; }

        /// <summary>
        /// Shadow texture under Textures\Characters\.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string ShadowTextureName { get; set; }

        [ContentSerializerIgnore]
        public Texture2D ShadowTexture { get; set; }

        [ContentSerializer(Optional = true)]
        public AnimatingSprite MapSprite { get; set; }

        [ContentSerializer(Optional = true)]
        public AnimatingSprite WalkingSprite { get; set; }

        [ContentSerializer(Optional = true)]
        public List<AnimatingSprite> MapSprites { get; set; } = new List<AnimatingSprite>();

        [ContentSerializer(Optional = true)]
        public List<AnimatingSprite> WalkingSprites { get; set; } = new List<AnimatingSprite>();

        [ContentSerializerIgnore]
        public AnimatingSprite CustomMapSprite { get; set; }

        [ContentSerializerIgnore]
        public AnimatingSprite CustomWalkingSprite { get; set; }

        [ContentSerializerIgnore]
        public AnimatingSprite CurrentMapSprite { get; set; }

        [ContentSerializerIgnore]
        public AnimatingSprite CurrentWalkingSprite { get; set; }

        /// <summary>
        /// An animation (an expression) played instead of the direction animation; null for none.
        /// </summary>
        [ContentSerializerIgnore]
        public string CurrentAnimationName { get; set; }

        /// <summary>
        /// Keeps CurrentAnimationName on its last frame when it ends; otherwise the character
        /// returns to its direction animation.
        /// </summary>
        [ContentSerializerIgnore]
        public bool HoldLastFrame { get; set; }

        /// <summary>
        /// The animation named CurrentAnimationName in the current map or walking sprite, or null.
        /// </summary>
        [ContentSerializerIgnore]
        public Animation CurrentAnimation
        {
            get
            {
                if (String.IsNullOrEmpty(CurrentAnimationName))
                    return null;
                Animation animation = CurrentMapSprite == null ? null : CurrentMapSprite.FindAnimation(CurrentAnimationName);
                if (animation == null && CurrentWalkingSprite != null)
                    animation = CurrentWalkingSprite.FindAnimation(CurrentAnimationName);
                return animation;
            }
        }

        /// <summary>
        /// Sets State and plays the animation to show: CurrentAnimationName if the sprite has it,
        /// else the animation of Direction (a missing diagonal falls back to East or West).
        /// </summary>
        public void ResetAnimation(bool isWalking)
        {
            State = isWalking ? CharacterState.Walking : CharacterState.Idle;
            AnimatingSprite sprite = isWalking && CurrentWalkingSprite != null ? CurrentWalkingSprite : CurrentMapSprite;
            if (sprite == null)
                return;
            if (!String.IsNullOrEmpty(CurrentAnimationName) && sprite.DoesAnimationExist(CurrentAnimationName))
            {
                bool ended = sprite.CurrentAnimation != null && sprite.CurrentAnimation.Name == CurrentAnimationName && sprite.IsPlaybackComplete;
                if (HoldLastFrame || !ended)
                {
                    sprite.PlayAnimation(CurrentAnimationName);
                    return;
                }
                CurrentAnimationName = null;
            }
            string name = Direction.ToString();
            if (!sprite.DoesAnimationExist(name))
                name = name.EndsWith("East") ? "East" : name.EndsWith("West") ? "West" : name;
            sprite.PlayAnimation(name);
        }

        /// <summary>
        /// Loads the sprites and shadow, and makes the default sprites the current ones.
        /// </summary>
        public virtual void LoadMapContent(ContentManager contentManager)
        {
            if (MapSprite != null)
                MapSprite.LoadContent(contentManager);
            if (WalkingSprite != null)
                WalkingSprite.LoadContent(contentManager);
            foreach (AnimatingSprite sprite in MapSprites)
                sprite.LoadContent(contentManager);
            foreach (AnimatingSprite sprite in WalkingSprites)
                sprite.LoadContent(contentManager);
            if (!String.IsNullOrEmpty(ShadowTextureName))
                ShadowTexture = contentManager.Load<Texture2D>(Path.Combine(@"Textures\Characters", ShadowTextureName));
            if (CustomMapSprite == null)
                CustomMapSprite = MapSprite;
            if (CurrentMapSprite == null)
                CurrentMapSprite = CustomMapSprite;
            if (CustomWalkingSprite == null)
                CustomWalkingSprite = WalkingSprite;
            if (CurrentWalkingSprite == null)
                CurrentWalkingSprite = CustomWalkingSprite;
        }

        /// <summary>
        /// A copy with its own sprites (and so its own animation state).
        /// </summary>
        public override object Clone()
        {
            Character character = (Character)base.Clone();
            Dictionary<AnimatingSprite, AnimatingSprite> copies = new Dictionary<AnimatingSprite, AnimatingSprite>();
            Func<AnimatingSprite, AnimatingSprite> copy = sprite =>
            {
                if (sprite == null)
                    return null;
                if (!copies.ContainsKey(sprite))
                    copies[sprite] = sprite.Clone();
                return copies[sprite];
            };
            character.MapSprite = copy(MapSprite);
            character.WalkingSprite = copy(WalkingSprite);
            character.MapSprites = MapSprites.ConvertAll(s => copy(s));
            character.WalkingSprites = WalkingSprites.ConvertAll(s => copy(s));
            character.CustomMapSprite = copy(CustomMapSprite);
            character.CustomWalkingSprite = copy(CustomWalkingSprite);
            character.CurrentMapSprite = copy(CurrentMapSprite);
            character.CurrentWalkingSprite = copy(CurrentWalkingSprite);
            return character;
        }
    }
}
