/*
 * Holds one menu option's text, colors, textures, placement and description strings, and draws it
 * in a normal or a highlighted style. Callers pass the highlight state into Update and Draw on
 * each frame. Update raises Highlighted while that state is true, and Selected is raised only when
 * a caller invokes OnSelectEntry. Hit testing reads MouseOverPosition and MouseOverSize, which
 * fall back to the drawn position and to the size of whatever the entry would draw. Clone builds a
 * new entry that carries the same values and the same subscribers.
 */
using System.Collections.Generic;
using AphelionData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System;

namespace Aphelion
{
    /// <summary>
    /// MenuEntry.cs
    /// 
    /// A class that handles drawing the actual options in a menu and updating
    /// them.
    /// </summary>
    class MenuEntry : ICloneable
    {
        string text;
        Color textColor = Color.White;
        Color highlightedTextColor = Color.Orange;
        SpriteFont spriteFont;
        Vector2 position;
        /// <summary>
        /// A zero vector means unset, both here and in mouseOverSize, so the getters substitute a
        /// derived value; an explicit (0,0) cannot be stored as a real override.
        /// </summary>
        Vector2 mouseOverPosition = Vector2.Zero;
        Vector2 mouseOverSize = Vector2.Zero;
        string shortDescription;
        /// <summary>
        /// Starts as an empty list, so AdditionalInfo is non-null unless a caller assigns null.
        /// </summary>
        List<string> additionalInfo = new List<string>( );
        string description;
        Texture2D texture;
        Texture2D textureSelected;

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public Color TextColor
        {
            get { return textColor; }
            set { textColor = value; }
        }

        public Color HighlightedTextColor
        {
            get { return highlightedTextColor; }
            set { highlightedTextColor = value; }
        }

        public SpriteFont Font
        {
            get { return spriteFont; }
            set { spriteFont = value; }
        }

        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public Vector2 MouseOverPosition
        {
            // Falls back to Position when no separate hit-area origin was set.
            get { return mouseOverPosition == Vector2.Zero ? Position : mouseOverPosition; }
            set { mouseOverPosition = value; }
        }

        public Vector2 MouseOverSize
        {
            get
            {
                // Takes the first available of: the explicit size, the Texture size, the
                // TextureSelected size, then the measured text. For example, with no override and
                // a 120x40 Texture the area is 120x40, even though a highlighted entry without
                // TextureSelected draws only text. The last fallback needs Font to be set.
                return mouseOverSize != Vector2.Zero ?
                    mouseOverSize : Texture != null ?
                    new Vector2( Texture.Width, Texture.Height ) : TextureSelected != null ?
                    new Vector2( TextureSelected.Width, TextureSelected.Height ) :
                    Font.MeasureString( Text );
            }
            set { mouseOverSize = value; }
        }

        public string ShortDescription
        {
            get { return shortDescription; }
            set { shortDescription = value; }
        }

        public List<string> AdditionalInfo
        {
            get { return additionalInfo; }
            set { additionalInfo = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public Texture2D Texture
        {
            get { return texture; }
            set { texture = value; }
        }

        public Texture2D TextureSelected
        {
            get { return textureSelected; }
            set { textureSelected = value; }
        }

        public MenuEntry( string text )
        {
            this.text = text;
        }

        public MenuEntry( )
        {

        }

        /// <summary>
        /// Event raised when the menu entry is selected.
        /// </summary>
        public event EventHandler<EventArgs> Selected;
        /// <summary>
        /// Method for raising the Selected event.
        /// </summary>
        protected internal virtual void OnSelectEntry()
        {
            // Checks for subscribers first, because invoking an event that has none attached would
            // dereference null.
            if( Selected != null )
                Selected( this, EventArgs.Empty );
        }

        /// <summary>
        /// Event raised when the mouse first enters the entry.
        /// </summary>
        public event EventHandler<EventArgs> Highlighted;
        /// <summary>
        /// Method for raising the Highlighted event.
        /// </summary>
        protected internal virtual void OnHighlightEntry()
        {
            if( Highlighted != null )
                Highlighted( this, EventArgs.Empty );
        }

        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual void Update( bool isHighlighted, GameTime gameTime )
        {
            // Raises Highlighted on every call made with isHighlighted true, not only the first,
            // so handlers run once per update for as long as the entry stays highlighted.
            if( isHighlighted )
            {
                OnHighlightEntry( );
            }
            // there's nothing to do in the base - derived classes will want to implement their own
            // input/update logic here
        }

        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public virtual void Draw( SpriteBatch spriteBatch, bool isHighlighted, GameTime gameTime )
        {
            // Both shorter overloads forward to the full one with an empty prefix and suffix, so
            // an override of the full overload changes all drawing.
            Draw( "", "", Vector2.Zero, spriteBatch, isHighlighted, gameTime );
        }

        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public virtual void Draw( SpriteBatch spriteBatch, Vector2 origin, bool isHighlighted, GameTime gameTime )
        {
            Draw( "", "", origin, spriteBatch, isHighlighted, gameTime );
        }

        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public virtual void Draw( string prependedString, string appendedString, Vector2 origin, SpriteBatch spriteBatch, bool isHighlighted, GameTime gameTime )
        {
            // Draw the selected entry in the highlighted color, otherwise the text color.
            Color color = isHighlighted ? HighlightedTextColor : TextColor;
            Vector2 size;

            // Unhighlighted entries use Texture, and highlighted ones use only TextureSelected. A
            // highlighted entry without TextureSelected therefore draws bare text even if Texture
            // is set.
            if( !isHighlighted )
            {
                if( texture != null )
                {
                    spriteBatch.Draw( Texture, origin + position, Color.White );
                    if( spriteFont != null && !String.IsNullOrEmpty( text ) )
                    {
                        size = spriteFont.MeasureString( prependedString + text + appendedString );
                        // Centers the text on the texture and floors the offset to whole pixels.
                        // For a 200x50 texture and 90x20 text the offset is (55, 15). Text wider
                        // than the texture gets a negative offset and overhangs both sides.
                        Vector2 textPosition = origin + position + new Vector2( (float)Math.Floor( ( Texture.Width - size.X ) / 2f ), (float)Math.Floor( ( Texture.Height - size.Y ) / 2f ) );
                        spriteBatch.DrawString( Font, prependedString + text + appendedString, textPosition, color );
                    }
                }
                else if( spriteFont != null&& !String.IsNullOrEmpty( text ) )
                {
                    // Without a texture the text is not centered; its top-left corner sits at
                    // origin plus position.
                    spriteBatch.DrawString( Font, prependedString + text + appendedString, origin + position, color );
                }
            }
            else if( textureSelected != null )
            {
                spriteBatch.Draw( TextureSelected, origin + position, Color.White );
                if( spriteFont != null && !String.IsNullOrEmpty( text ) )
                {
                    Vector2 textSize = spriteFont.MeasureString( prependedString + text + appendedString );
                    // Uses the same centering as the unhighlighted branch, measured against
                    // TextureSelected instead.
                    Vector2 textPosition = origin + position + new Vector2( (float)Math.Floor( ( TextureSelected.Width - textSize.X ) / 2f ), (float)Math.Floor( ( TextureSelected.Height - textSize.Y ) / 2f ) );
                    spriteBatch.DrawString( Font, prependedString + text + appendedString, textPosition, color );
                }
            }
            else if( spriteFont != null && !String.IsNullOrEmpty( text ) )
            {
                spriteBatch.DrawString( Font, prependedString + text + appendedString, origin + position, color );
            }
        }

        #region Clone
        /// <summary>
        /// Produces a copy of the underlying MenuEntry
        /// </summary>
        /// <returns>A new MenuEntry with all of our data</returns>
        public object Clone( )
        {
            // The clone has its own fields but shares the same additionalInfo list, textures and
            // font, so adding to one entry's AdditionalInfo changes the other as well. The event
            // fields copy the current subscriber lists, and because delegates are immutable,
            // handlers added later to one entry are not seen by the other.
            return new MenuEntry( text ) {
                textColor = this.textColor,
                highlightedTextColor = this.highlightedTextColor,
                spriteFont = this.spriteFont,
                position = this.position,
                mouseOverPosition = this.mouseOverPosition,
                mouseOverSize = this.mouseOverSize,
                shortDescription = this.shortDescription,
                additionalInfo = this.additionalInfo,
                description = this.description,
                textureSelected = this.textureSelected,
                texture = this.texture,
                Selected = Selected,
                Highlighted = Highlighted
            };
        }
        #endregion
    }
}
