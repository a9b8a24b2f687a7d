/*
 * Base for in-game menus built around one list component: it passes input, updates and drawing on
 * to that list each frame, and calls OnCancel on the Cancel action or, only while the screen is
 * active, on a right mouse click.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AphelionData;
namespace Aphelion
{
    /// <summary>
    /// Menus, that have a list will inherit from this class.
    /// </summary>
    internal abstract class ListMenu : InGameMenuScreen
    {
        protected MenuComponent menuList = new ListComponent(Fonts.DescriptionFont);

        public override void HandleInput()
        {
            this.menuList.HandleInput();
            if (InputManager.IsActionTriggered(AphelionData.Action.Cancel))
            {
                this.OnCancel();
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (IsActive)
            {
                this.menuList.Update(gameTime);
                if (InputManager.IsMouseRightButtonTriggered())
                {
                    OnCancel();
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();
            this.menuList.Draw(spriteBatch, gameTime);
            spriteBatch.End();
            // The list is drawn and its batch ended before base.Draw, so anything the base screen
            // draws lands on top of it.
            base.Draw(gameTime);
        }
    }
}
