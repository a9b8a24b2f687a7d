using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AphelionData;
using Action = AphelionData.Action;

namespace Aphelion
{
    /// <summary>
    /// The screen of a running game: it starts the session (new or from a save) when it is
    /// added, then updates and draws it. The map takes input only while this screen has the
    /// focus, so nothing moves under a popup or a menu.
    /// </summary>
    public class GameplayScreen : GameScreen
    {
        private GameStartDescription gameStartDescription;
        private SaveGameData saveGameData;
        private GameMode gameMode;

        public GameplayScreen(GameStartDescription gameStartDescription)
        {
            this.gameStartDescription = gameStartDescription;
        }

        public GameplayScreen(SaveGameData saveGameData, GameMode gameMode)
        {
            this.saveGameData = saveGameData;
            this.gameMode = gameMode;
        }

        /// <summary>
        /// Starts the session. A new game is added from the title screen's loading thread, so
        /// this runs there: MonoGame makes the textures on the game thread meanwhile.
        /// </summary>
        public override void LoadContent()
        {
            TileEngine.Viewport = ScreenManager.GraphicsDevice.Viewport;
            if (gameStartDescription != null)
                Session.StartNewSession(gameStartDescription, ScreenManager, this);
            else
                Session.LoadSession(saveGameData, ScreenManager, this, gameMode);
        }

        /// <summary>
        /// Escape opens the world menu, as does a click on its button.
        /// </summary>
        public override void HandleInput()
        {
            if (Session.IsActive && !CombatEngine.IsActive && InputManager.IsActionTriggered(Action.Cancel))
                Session.OnScreenMenuComponent.OnSelectEntry(0);
        }

        /// <summary>
        /// Play time counts whatever is on top; the map and the world-menu button run only while
        /// this screen has the focus. The button lights up under the mouse.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (!Session.IsActive)
                return;
            Session.UpdateTimePlayed(gameTime);
            if (!IsActive)
                return;
            Session.Update(gameTime);
            if (LoadingScreen.IsActive)
                return;
            MenuComponent menu = Session.OnScreenMenuComponent;
            menu.Active = !CombatEngine.IsActive && menu.IsMouseOverMenuEntry(InputManager.MouseCursor.MousePosition);
            menu.Update(gameTime);
        }

        /// <summary>
        /// The minimap is rendered first (it switches render targets, which clears the screen),
        /// then the map with the Hud, then the world-menu button outside combat. Nothing is drawn
        /// while a loading screen covers the map, which may then be changing.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!Session.IsActive || LoadingScreen.IsActive || TileEngine.Map == null)
                return;
            if (!CombatEngine.IsActive && TileEngine.Map.ShowMiniMap)
                MiniMap.Render();
            ScreenManager.GraphicsDevice.Clear(Color.Black);
            Session.Draw(gameTime);
            if (CombatEngine.IsActive)
                return;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();
            Session.OnScreenMenuComponent.Draw(spriteBatch, gameTime);
            spriteBatch.End();
        }
    }
}
