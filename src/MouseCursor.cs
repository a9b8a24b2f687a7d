#region Using Statements
using Microsoft.Xna.Framework;
using AphelionData;
#endregion

namespace Aphelion
{
    /// <summary>
    /// Where the mouse is on the screen, this frame and the frame before.
    /// </summary>
    public class MouseCursor
    {
        public Vector2 MousePosition { get; private set; }

        public Vector2 PreviousMousePosition { get; private set; }

        /// <summary>
        /// Marks the point where walking by mouse started (TileEngine.MouseControlStart).
        /// </summary>
        public AnimatingSprite CursorAnimation { get; set; }

        /// <summary>
        /// Called by InputManager.Update once per frame.
        /// </summary>
        public void Update(Vector2 mousePosition)
        {
            PreviousMousePosition = MousePosition;
            MousePosition = mousePosition;
        }
    }
}
