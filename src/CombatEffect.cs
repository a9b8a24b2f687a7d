using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Aphelion
{
    /// <summary>
    /// Class containing position and rising data of the damage text which appears above characters participating in a battle.
    /// </summary>
    class CombatEffect
    {
        /// <summary>Rise value in pixels which is added per second.</summary>
        const int risePerSecond = 100;
        /// <summary>Maximum height that the text CombatEffect can climb to.</summary>
        const int riseMaximum = 80;

        public Vector2 Position { get; protected set; }

        /// <summary>Original position at Rise = 0, in pixels.</summary>
        public Vector2 OriginalPosition;

        /// <summary>Y value below OriginalPosition, meaning that the position is OriginalPosition.Y - Rise. Added to while the text "climbs".</summary>
        public float Rise;

        protected string text = String.Empty;
        private Vector2 textOrigin = Vector2.Zero;

        /// <summary>Text, e.g. a point value which the player just scored.</summary>
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                if (String.IsNullOrEmpty(text))
                {
                    // no use in calculating the size of the text when it's empty.
                    textOrigin = Vector2.Zero;
                }
                else
                {
                    // round up, because straight after the snap, the text will be a pixel off if the value is 5.5 or something.
                    Vector2 textSize = Font.MeasureString(text);
                    // Because the origin is half the text size, Position is the text's centre.
                    // Example: a width of 37 gives 18.5, stored as 19.
                    textOrigin = new Vector2((float)Math.Ceiling(textSize.X / 2), (float)Math.Ceiling(textSize.Y / 2));
                }
            }
        }

        public SpriteFont Font = Fonts.DescriptionFont;

        public Color Color = Color.White;

        public bool IsRiseComplete { get; private set; }

        public virtual void Update(float elapsedSeconds)
        {
            // After completion Position is no longer updated. It is set only here, so it stays at
            // Vector2.Zero until the first Update.
            if (IsRiseComplete) return;

            // At 100 pixels per second capped at 80, the rise finishes after 0.8 seconds. At 60
            // frames per second that is about 1.67 pixels per frame.
            Rise += risePerSecond * elapsedSeconds;
            if (Rise > riseMaximum)
            {
                Rise = riseMaximum;
                IsRiseComplete = true;
            }
            Position = new Vector2(OriginalPosition.X, OriginalPosition.Y - Rise);
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            if (spriteBatch == null) return;
            
            // Layer depth runs from 0 at the start to 0.08 at full rise.
            if (!String.IsNullOrEmpty(Text))
                spriteBatch.DrawString(Font, text, Position, Color, 0f, textOrigin, 1f, SpriteEffects.None, 0.2f * Rise / 200f);
        }
    }
}
