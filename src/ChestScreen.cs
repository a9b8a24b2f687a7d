using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AphelionData;
using Action = AphelionData.Action;

namespace Aphelion
{
    /// <summary>
    /// A popup over the map listing the gear of a chest. Confirming takes all of it into the
    /// party's inventory and removes the chest; cancelling leaves the chest as it is.
    /// </summary>
    public class ChestScreen : GameScreen
    {
        private MapEntry<Chest> chestEntry;
        private Texture2D frameTexture;

        public ChestScreen(MapEntry<Chest> chestEntry)
        {
            this.chestEntry = chestEntry;
            IsPopup = true;
        }

        public override void LoadContent()
        {
            frameTexture = Session.SessionContent.Load<Texture2D>(@"Textures\World\ChestFrame");
        }

        public override void HandleInput()
        {
            if (InputManager.IsActionTriggered(Action.Action))
            {
                foreach (ContentEntry<Gear> entry in chestEntry.Content.Entries)
                    Session.Party.AddToInventory(entry.Content, entry.Count);
                Session.RemoveChest(chestEntry);
                ExitScreen();
            }
            else if (InputManager.IsActionTriggered(Action.Cancel))
            {
                ExitScreen();
            }
        }

        /// <summary>
        /// The frame in the middle of the screen, one line per gear ("Medkit x2").
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 position = new Vector2((viewport.Width - frameTexture.Width) / 2, (viewport.Height - frameTexture.Height) / 2);
            spriteBatch.Begin();
            spriteBatch.Draw(frameTexture, position, Color.White);
            position += new Vector2(24, 16);
            foreach (ContentEntry<Gear> entry in chestEntry.Content.Entries)
            {
                spriteBatch.DrawString(Fonts.DescriptionFont, entry.Content.Name + " x" + entry.Count, position, Color.White);
                position.Y += Fonts.DescriptionFont.LineSpacing;
            }
            spriteBatch.End();
        }
    }
}
