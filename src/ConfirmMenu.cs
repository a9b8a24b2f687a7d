/*
 * Shows a yes/no popup as one caller-supplied image at a given position. Two text-less entries sit
 * in a horizontal list, and their mouse areas cover the no and yes buttons of that image.
 * Selecting an entry runs its handler and then closes the popup. The one-handler constructor
 * leaves the no handler unset, so choosing no there only closes the popup.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Yes/no confirmation popup.
    /// </summary>
    class ConfirmMenu : ListMenu
    {
        private Texture2D confirm;
        /// <summary>
        /// handlerNo stays null when the one-handler constructor is used; NoSelected checks for
        /// that.
        /// </summary>
        EventHandler<EventArgs> handlerYes, handlerNo;

        private MenuEntry yes, no;

        public ConfirmMenu(EventHandler<EventArgs> handlerYes, EventHandler<EventArgs> handlerNo, Vector2 position, Texture2D confirm)
        {
            menuList = new HorizontalListComponent(Fonts.DescriptionFont);
            menuList.Position = position;
            // The two mouse areas sit side by side inside this box: no spans 40 to 92 across and
            // yes spans 92 to 144, both from 27 to 48 down.
            menuList.Size = new Vector2(147, 50);

            if (handlerYes == null)
                throw new ArgumentNullException("handlerYes");
            if (handlerNo == null)
                throw new ArgumentNullException("handlerNo");

            this.handlerYes = handlerYes;
            this.handlerNo = handlerNo;

            IsPopup = true;

            this.confirm = confirm;

            // Confirm no
            no = new MenuEntry("");
            no.Description = "";
            no.Position = Vector2.Zero;
            no.MouseOverPosition = new Vector2(40, 27);
            no.MouseOverSize = new Vector2(52, 21);
            no.Font = Fonts.DescriptionFont;
            no.Selected += NoSelected;
            // Added before yes, so no is the first entry of the horizontal list.
            menuList.AddToMenuEntries(no);

            // Confirm yes
            yes = new MenuEntry("");
            yes.Description = "";
            yes.Position = Vector2.Zero;
            yes.MouseOverPosition = new Vector2(92, 27);
            yes.MouseOverSize = new Vector2(52, 21);
            yes.Font = Fonts.DescriptionFont;
            yes.Selected += YesSelected;
            menuList.AddToMenuEntries(yes);
        }

        /// <summary>
        /// Used where only a yes action matters; handlerYes is still required, and no just
        /// dismisses the popup.
        /// </summary>
        public ConfirmMenu(EventHandler<EventArgs> handler, Vector2 position, Texture2D confirm)
        {
            menuList = new HorizontalListComponent(Fonts.DescriptionFont);
            menuList.Position = position;
            menuList.Size = new Vector2(147, 50);

            if (handler == null)
                throw new ArgumentNullException("handler");

            this.handlerYes = handler;
            
            IsPopup = true;

            this.confirm = confirm;

            // Confirm no
            no = new MenuEntry("");
            no.Description = "";
            no.Position = Vector2.Zero;
            no.MouseOverPosition = new Vector2(40, 27);
            no.MouseOverSize = new Vector2(52, 21);
            no.Font = Fonts.DescriptionFont;
            no.Selected += NoSelected;
            menuList.AddToMenuEntries(no);

            // Confirm yes
            yes = new MenuEntry("");
            yes.Description = "";
            yes.Position = Vector2.Zero;
            yes.MouseOverPosition = new Vector2(92, 27);
            yes.MouseOverSize = new Vector2(52, 21);
            yes.Font = Fonts.DescriptionFont;
            yes.Selected += YesSelected;
            menuList.AddToMenuEntries(yes);
        }
        private void NoSelected(object sender, EventArgs e)
        {
            // The check is needed because the one-handler constructor never sets handlerNo.
            if (handlerNo != null)
                handlerNo(this, EventArgs.Empty);
            ExitScreen();
        }

        private void YesSelected(object sender, EventArgs e)
        {
            // The handler runs before the popup starts exiting, so it can still add screens or
            // read state while this one is on top.
            handlerYes(this, EventArgs.Empty);
            ExitScreen();
        }

        public override void LoadContent()
        {
            // Only selected-state images are loaded here; the unselected look comes from the
            // caller's confirm image.
            ContentManager content = this.ScreenManager.MainMenuContent;
            yes.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\confirm_yes", content));
            no.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\confirm_no", content));
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            // The image is drawn at the list's position before the base class draws, so the
            // highlighted button image lands over it.
            spriteBatch.Draw(confirm, menuList.Position, Color.White);
            
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
