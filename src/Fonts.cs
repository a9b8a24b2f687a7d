/*
 * Loads the game's seven sprite fonts into static properties and provides two text-drawing
 * helpers. LoadContent must run before any font is read, because each property stays null until
 * then. DrawHorizontalCenteredText measures the string to centre it. DrawText word-wraps with the
 * font's measurements and cuts the text at the number of lines that fit the height, drawing the
 * result in a single DrawString call.
 */
#region Using Statements
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Aphelion
{
    /// <summary>
    /// The game's fonts (assets Fonts\&lt;Name&gt;) and text drawing helpers.
    /// </summary>
    public static class Fonts
    {
        public static SpriteFont DescriptionFont { get; private set; }
        public static SpriteFont DialogueFont { get; private set; }
        public static SpriteFont DamageFont { get; private set; }
        public static SpriteFont CharaNamesFont { get; private set; }
        public static SpriteFont CriticalFont { get; private set; }
        public static SpriteFont EnergyFont { get; private set; }
        public static SpriteFont HealthFont { get; private set; }

        public static void LoadContent(ContentManager contentManager)
        {
            DescriptionFont = contentManager.Load<SpriteFont>(@"Fonts\DescriptionFont");
            DialogueFont = contentManager.Load<SpriteFont>(@"Fonts\DialogueFont");
            DamageFont = contentManager.Load<SpriteFont>(@"Fonts\DamageFont");
            CharaNamesFont = contentManager.Load<SpriteFont>(@"Fonts\CharaNamesFont");
            CriticalFont = contentManager.Load<SpriteFont>(@"Fonts\CriticalFont");
            EnergyFont = contentManager.Load<SpriteFont>(@"Fonts\EnergyFont");
            HealthFont = contentManager.Load<SpriteFont>(@"Fonts\HealthFont");
        }

        /// <summary>
        /// Draws text centred horizontally on position.X, its top at position.Y.
        /// </summary>
        public static void DrawHorizontalCenteredText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color)
        {
            float width = font.MeasureString(text).X;
            // Flooring the X keeps the text starting on a whole pixel, so the left edge may land
            // up to one pixel left of the exact centre.
            spriteBatch.DrawString(font, text, new Vector2((float)Math.Floor(position.X - width / 2), position.Y), color);
        }

        /// <summary>
        /// Draws text word-wrapped to maxWidth from position, leaving out the lines that would go
        /// below maxHeight.
        /// </summary>
        public static void DrawText(string text, SpriteBatch spriteBatch, SpriteFont font, Color color, Vector2 position, int maxWidth, int maxHeight)
        {
            // Null or empty text draws nothing.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            StringBuilder wrapped = new StringBuilder();
            int lines = 1;
            // For example, maxHeight 100 with LineSpacing 24 gives 4 lines, and a height smaller
            // than one line still allows 1.
            int maxLines = Math.Max(1, maxHeight / font.LineSpacing);
            // Dropping '\r' makes "\r\n" break like '\n', and each paragraph starts on a new line.
            foreach (string paragraph in text.Replace("\r", "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string longer = line.Length == 0 ? word : line + " " + word;
                    // Because of the line.Length check, the first word always goes on a line, even
                    // when it alone is wider than maxWidth.
                    if (line.Length > 0 && font.MeasureString(longer).X > maxWidth)
                    {
                        // Once the line budget is used up, the text so far and this line are
                        // drawn, and the remaining words are dropped.
                        if (lines == maxLines)
                        {
                            spriteBatch.DrawString(font, wrapped.Append(line).ToString(), position, color);
                            return;
                        }
                        wrapped.Append(line).Append('\n');
                        lines++;
                        longer = word;
                    }
                    line = longer;
                }
                wrapped.Append(line).Append('\n');
                // When the paragraph that just ended fills the last allowed line, any later
                // paragraphs are dropped.
                if (lines++ == maxLines)
                {
                    break;
                }
            }
            // TrimEnd removes the newline appended after the last paragraph.
            spriteBatch.DrawString(font, wrapped.ToString().TrimEnd('\n'), position, color);
        }
    }
}
