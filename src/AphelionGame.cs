#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Aphelion
{
    /// <summary>
    /// The game: a 1280x720 window (the screens' fixed positions are laid out for it) run by the
    /// ScreenManager, starting at the title screen.
    /// </summary>
    public class AphelionGame : Game
    {
        readonly GraphicsDeviceManager graphics;

        public ScreenManager ScreenManager { get; private set; }

        public AphelionGame()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            // Relative, so MonoGame finds it next to the executable and turns the assets' '\' into
            // '/' (with an absolute root it opens "Content/Fonts\X.xnb" as written).
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
            Window.Title = "Aphelion";

            ScreenManager = new ScreenManager(this);
            Components.Add(ScreenManager);
        }

        /// <summary>
        /// Loads the fonts and opens the title screen.
        /// </summary>
        protected override void LoadContent()
        {
            Fonts.LoadContent(Content);
            CutsceneEngine.ScreenManager = ScreenManager;
            ScreenManager.AddScreen(new MainMenuScreen());
            base.LoadContent();
        }

        protected override void Update(GameTime gameTime)
        {
            InputManager.Update();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }
    }
}
