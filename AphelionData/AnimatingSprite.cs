using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AphelionData
{
    /// <summary>
    /// A sprite sheet of equal frames and the animations that play them. The asset holds the
    /// texture's full content name (such as "Textures\Characters\Savion_map"); LoadContent loads it.
    /// </summary>
    public class AnimatingSprite
    {
        private Animation currentAnimation;
        private int currentFrame = 1;
        private float elapsedMilliseconds;
        private bool playbackComplete;

        [ContentSerializer(Optional = true)]
        public string TextureName { get; set; }

        [ContentSerializerIgnore]
        public Texture2D Texture { get; set; }

        public Point FrameDimensions { get; set; }

        [ContentSerializer(Optional = true)]
        public int FramesPerRow { get; set; } = 1;

        /// <summary>
        /// Draw subtracts this from the position, so a tall character stands on its tile.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public Vector2 SourceOffset { get; set; }

        [ContentSerializer(Optional = true)]
        public List<Animation> Animations { get; set; } = new List<Animation>();

        /// <summary>
        /// The offset Draw subtracts; cutscene images add it back so they are placed by their
        /// top-left corner.
        /// </summary>
        [ContentSerializerIgnore]
        public Vector2 NewSourceOffset
        {
            get { return SourceOffset; }
        }

        /// <summary>
        /// The frame shown, counted from 1.
        /// </summary>
        [ContentSerializerIgnore]
        public int CurrentFrame
        {
            get { return currentFrame; }
        }

        [ContentSerializerIgnore]
        public Animation CurrentAnimation
        {
            get { return currentAnimation; }
        }

        /// <summary>
        /// True when no animation plays, or a non-looping one has shown its last frame.
        /// </summary>
        [ContentSerializerIgnore]
        public bool IsPlaybackComplete
        {
            get { return currentAnimation == null || playbackComplete; }
        }

        public void LoadContent(ContentManager contentManager)
        {
            if (!String.IsNullOrEmpty(TextureName))
                Texture = contentManager.Load<Texture2D>(TextureName);
        }

        public void AddAnimation(Animation animation)
        {
            Animations.Add(animation);
        }

        public Animation FindAnimation(string animationName)
        {
            return Animations.Find(animation => animation.Name == animationName);
        }

        public bool DoesAnimationExist(string animationName)
        {
            return FindAnimation(animationName) != null;
        }

        /// <summary>
        /// Starts the named animation; an unknown name, or the animation already playing, changes nothing.
        /// </summary>
        public void PlayAnimation(string name)
        {
            play(FindAnimation(name));
        }

        public void PlayAnimation(int index)
        {
            if (index >= 0 && index < Animations.Count)
                play(Animations[index]);
        }

        private void play(Animation animation)
        {
            if (animation == null || animation == currentAnimation)
                return;
            currentAnimation = animation;
            ResetAnimation();
        }

        /// <summary>
        /// Restarts the current animation from its first frame.
        /// </summary>
        public void ResetAnimation()
        {
            if (currentAnimation == null)
                return;
            currentFrame = currentAnimation.StartingFrame;
            elapsedMilliseconds = 0f;
            playbackComplete = false;
        }

        /// <summary>
        /// Leaves the current frame on screen and forgets the animation, so the next
        /// PlayAnimation starts afresh.
        /// </summary>
        public void StopAnimation()
        {
            currentAnimation = null;
        }

        /// <summary>
        /// Jumps to the last frame; a non-looping animation is then complete.
        /// </summary>
        public void AdvanceToEnd()
        {
            if (currentAnimation == null)
                return;
            currentFrame = currentAnimation.EndingFrame;
            playbackComplete = !currentAnimation.IsLoop;
        }

        public void UpdateAnimation(float elapsedSeconds)
        {
            if (currentAnimation == null || playbackComplete)
                return;
            elapsedMilliseconds += elapsedSeconds * 1000f;
            int interval = Math.Max(1, currentAnimation.Interval);
            while (elapsedMilliseconds >= interval && !playbackComplete)
            {
                elapsedMilliseconds -= interval;
                if (currentFrame < currentAnimation.EndingFrame)
                    currentFrame++;
                else if (currentAnimation.IsLoop)
                    currentFrame = currentAnimation.StartingFrame;
                else
                    playbackComplete = true;
            }
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, float layerDepth)
        {
            Draw(spriteBatch, position, layerDepth, 0f, SpriteEffects.None);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, float layerDepth, SpriteEffects spriteEffect)
        {
            Draw(spriteBatch, position, layerDepth, 0f, spriteEffect);
        }

        /// <summary>
        /// Draws the current frame with its top-left at position - SourceOffset, rotated about its centre.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 position, float layerDepth, float rotation, SpriteEffects spriteEffect)
        {
            if (Texture == null)
                return;
            int index = currentFrame - 1, perRow = Math.Max(1, FramesPerRow);
            Rectangle source = new Rectangle(index % perRow * FrameDimensions.X, index / perRow * FrameDimensions.Y,
                FrameDimensions.X, FrameDimensions.Y);
            Vector2 origin = new Vector2(FrameDimensions.X / 2f, FrameDimensions.Y / 2f);
            spriteBatch.Draw(Texture, position - SourceOffset + origin, source, Color.White, rotation, origin, 1f,
                spriteEffect, layerDepth);
        }

        /// <summary>
        /// A copy with its own playback state and animation list; the texture is shared.
        /// </summary>
        public AnimatingSprite Clone()
        {
            AnimatingSprite sprite = (AnimatingSprite)MemberwiseClone();
            sprite.Animations = new List<Animation>(Animations);
            return sprite;
        }
    }
}
