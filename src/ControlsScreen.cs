/*
 * Shows a controls picture over an animated menu background until the player presses the
 * menu-select action or right-clicks. LoadContent loads both assets from the main-menu content
 * manager. It builds 32x32 solid black and white textures, hands them to the shared
 * CutsceneEngine, and initializes it with the background cutscene, so it must run before Update or
 * Draw touch that cutscene. Update advances the cutscene every frame, and Draw paints it with the
 * controls image on top.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using AphelionData;

namespace Aphelion
{
    class ControlsScreen : GameScreen
    {
        /// <summary>
        /// Top-left corner, in screen pixels, where the controls image is drawn.
        /// </summary>
        static readonly Vector2 controlPosition = new Vector2(286, 200);
        static readonly Vector2 topBorderPosition = new Vector2(0.0f, 0.0f);
        static readonly Vector2 bottomBorderPosition = new Vector2(1.0f, 638.0f);

        Cutscene backgroundCutscene;
        Texture2D controlPadTexture;

        #region Initialization
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.MainMenuContent;
            controlPadTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\controls_menu\controls", content));

            backgroundCutscene = content.Load<Cutscene>(Localization.GetLocalizedAssetName(@"Cutscenes\MenuBackground", content));
            backgroundCutscene.LoadContent(content);

            // Setup the empty black texture required for the cutscene engine
            int w = 32, h = 32;
            Texture2D blackTexture = new Texture2D(ScreenManager.GraphicsDevice, w, h);
            Color[] blackData = new Color[w * h];

            Color black = new Color(0, 0, 0, 255);
            // Fills all 1024 pixels (32 by 32) with opaque black; SetData then copies the array
            // into the texture.
            for (int i = 0; i < blackData.Length; i++)
            {
                blackData[i] = black;
            }
            blackTexture.SetData(blackData);

            // Setup the white texture required for the cutscene engine
            Texture2D whiteTexture = new Texture2D(ScreenManager.GraphicsDevice, w, h);
            Color[] whiteData = new Color[w * h];

            Color white = new Color(255, 255, 255, 255);
            for (int i = 0; i < whiteData.Length; i++)
            {
                whiteData[i] = white;
            }

            // CutsceneEngine holds these textures as static shared state, and both are assigned
            // before Initialize runs.
            CutsceneEngine.BlackTexture = blackTexture;
            whiteTexture.SetData(whiteData);
            CutsceneEngine.WhiteTexture = whiteTexture;

            CutsceneEngine.Initialize(backgroundCutscene, true);

            base.LoadContent();
        }
        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            CutsceneEngine.Update(backgroundCutscene, gameTime);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void HandleInput()
        {
            // Either input closes this screen on the frame it is triggered.
            if (InputManager.IsActionTriggered(Action.MenuSelect) || InputManager.IsMouseRightButtonTriggered())
            {
                ExitScreen();
            }
        }

        /// <summary>
        /// Draws the controls screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            // The cutscene is drawn first so that the controls image, drawn later in the same
            // Begin/End batch, lands on top of it.
            CutsceneEngine.Draw(backgroundCutscene, spriteBatch, gameTime);

            spriteBatch.Draw(controlPadTexture, controlPosition, Color.White);

            spriteBatch.End();
        }

        #endregion
    }
}
