#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Aphelion
{
    /// <summary>
    /// A base class for any component that uses only the mouse. 
    /// </summary>
    class MouseOnlyComponent : MenuComponent
    { 
        #region Initialization
        /// <summary>
        /// Constructs a new MenuComponent.
        /// </summary>
        public MouseOnlyComponent()
        {
        }
        #endregion

        #region Update and Draw


        /// <summary>
        /// Draws all included MenuEntries. Highlights the entry under the mouse.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry entry = menuEntries[i];
                // Hit-testing is relative to the component, as drawing adds its position.
                Vector2 mousePos = InputManager.MouseCursor.MousePosition - position;
                bool mouseOver = mousePos.X > entry.MouseOverPosition.X && mousePos.X < entry.MouseOverPosition.X + entry.MouseOverSize.X && mousePos.Y > entry.MouseOverPosition.Y && mousePos.Y < entry.MouseOverPosition.Y + entry.MouseOverSize.Y;
                bool isHighlighted = mouseOver && Active;
                entry.Draw(spriteBatch, position, isHighlighted, gameTime);
            }
        }
        #endregion
    }
}
