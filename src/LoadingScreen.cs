/*
 * Shows a full-screen loading image while work finishes, then waits for the player to confirm
 * before clearing itself. Each static Load overload builds a subclass, gives it the screen
 * manager, loads the shared textures and stores it in the static currentLoadingScreen, which
 * IsActive reports on; it is not passed to AddScreen here. Each subclass decides when
 * loadingFinished becomes true: MethodLoadingScreen and ExtendedMethodLoadingScreen poll a worker
 * thread, and ScreenLoadingScreen waits until every other screen has gone and then adds its own.
 * Once finished, Select or a left click clears the static, while Cancel or a right click also sets
 * autoContinue.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Threading;
using AphelionData;
#endregion

namespace Aphelion
{
    class LoadingScreen : GameScreen
    {
        /// <summary>
        /// Setting this back to null is how every path in this file ends a loading screen, and
        /// IsActive goes false with it.
        /// </summary>
        protected static LoadingScreen currentLoadingScreen = null;
        protected bool loadingFinished = false;
        /// <summary>
        /// Static, so it outlives the screen that set it; nothing here sets it back to false, so
        /// after one Cancel every later loading screen clears itself as soon as it finishes, with
        /// no prompt.
        /// </summary>
        private static bool autoContinue = false;

        private Vector2 loadingPosition = new Vector2(0,0);
        /// <summary>
        /// Top-left pixel of the continue prompt; the loading image itself is drawn at the origin.
        /// </summary>
        private Vector2 continuePosition = new Vector2(811,494);

        /// <summary>
        /// Both textures are static and shared by every loading screen, and LoadContent reloads
        /// them on each Load call.
        /// </summary>
        private static Texture2D loadingTexture;
        private static Texture2D continueTexture;

        public static LoadingScreen CurrentLoadingScreen
        {
            get { return LoadingScreen.currentLoadingScreen; }
        }

        public static bool IsActive
        {
            get { return LoadingScreen.currentLoadingScreen != null; }
        }

        public static bool AutoContinue
        {
            get { return LoadingScreen.autoContinue; }
        }

        public static Texture2D LoadingTexture
        {
            get { return LoadingScreen.loadingTexture; }
            set { LoadingScreen.loadingTexture = value; }
        }

        public static Texture2D ContinueTexture
        {
            get { return LoadingScreen.continueTexture; }
            set { LoadingScreen.continueTexture = value; }
        }

        /// <summary>
        /// Protected, so instances come only from the subclasses that the Load overloads create.
        /// </summary>
        protected LoadingScreen()
        {
        }

        #region Load Methods
        public static void Load(ScreenManager screenManager, params GameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (GameScreen screen in screenManager.GetScreens())
            {
                // Only this overload exits the current screens; ScreenLoadingScreen adds
                // screensToLoad once the manager reports none left.
                screen.ExitScreen();
            }

            LoadingScreen loadingScreen = new ScreenLoadingScreen(screensToLoad);
            loadingScreen.ScreenManager = screenManager;
            loadingScreen.IsExiting = false;

            // ScreenManager must be assigned first, since LoadContent reads
            // ScreenManager.LoadingScreenContent.
            loadingScreen.LoadContent();
            loadingScreen.InputBlocked = false;

            // Published last, so IsActive turns true only after the screen is set up and its
            // textures are loaded.
            currentLoadingScreen = loadingScreen; 
        }

        public delegate void VoidDelegate();

        public static void Load(ScreenManager screenManager, VoidDelegate method)
        {
            // The constructor starts the worker thread, so method is already running when this
            // returns; existing screens are left in place.
            LoadingScreen loadingScreen = new MethodLoadingScreen(method);
            loadingScreen.ScreenManager = screenManager;
            loadingScreen.IsExiting = false;

            loadingScreen.LoadContent();

            loadingScreen.InputBlocked = false;

            currentLoadingScreen = loadingScreen;
        }

        public static void Load(ScreenManager screenManager, VoidDelegate method, VoidDelegate onExit)
        {
            // onExit will run on the thread that calls Update, after the worker running method has
            // ended.
            LoadingScreen loadingScreen = new ExtendedMethodLoadingScreen(method, onExit);
            loadingScreen.ScreenManager = screenManager;
            loadingScreen.IsExiting = false;

            loadingScreen.LoadContent();

            loadingScreen.InputBlocked = false;

            currentLoadingScreen = loadingScreen;
        }
        #endregion

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.LoadingScreenContent;

            loadingTexture =  content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\LoadingPause",content));
            continueTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\loadingscreen_continue",content));

            base.LoadContent();
        }

        public override void HandleInput()
        {            
            // Input counts only while the continue prompt is showing, that is, after loading
            // finished without autoContinue.
            if (this.loadingFinished == true && LoadingScreen.autoContinue == false)
            {
                // Just wait for another confirm button to be pressed
                if (InputManager.IsActionTriggered(AphelionData.Action.Select) ||
                    InputManager.IsMouseLeftButtonTriggered())
                {
                    LoadingScreen.currentLoadingScreen = null;
                }

                if (InputManager.IsActionTriggered(AphelionData.Action.Cancel) ||
                    InputManager.IsMouseRightButtonTriggered())
                {
                    // Cancel dismisses this screen now and also opts every later loading screen
                    // out of the prompt.
                    LoadingScreen.autoContinue = true;
                    LoadingScreen.currentLoadingScreen = null;
                }
            }

            base.HandleInput();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (this.loadingFinished == true)
            {
                // With autoContinue set, a finished screen clears itself on this Update without
                // waiting for input.
                if (LoadingScreen.AutoContinue == true)
                {
                    LoadingScreen.currentLoadingScreen = null;
                }
            }
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch sb = ScreenManager.SpriteBatch;

            sb.Begin();

            sb.Draw(loadingTexture, loadingPosition, Color.White);

            // Same condition as HandleInput, so the prompt shows exactly when a confirm press is
            // being waited for.
            if (this.loadingFinished == true && LoadingScreen.autoContinue == false)
            {
                sb.Draw(continueTexture, continuePosition, Color.White);
            }

            sb.End();
        }
    }

    class MethodLoadingScreen : LoadingScreen
    {
        protected Thread thread;

        public MethodLoadingScreen(VoidDelegate method)
        {
            this.TransitionOffTime = TimeSpan.Zero;
            this.TransitionOnTime = TimeSpan.Zero;

            // The delegate runs on this new thread, not on the game loop.
            thread = new Thread(new ThreadStart(method));
            thread.Start();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (this.loadingFinished == false)
            {
                try
                {
                    // Join(0) returns at once: true after the thread has ended, false while it
                    // still runs, so a frame never blocks; a ThreadStateException is ignored and
                    // the poll repeats next frame.
                    if (thread.Join(0) == true)
                    {
                        this.loadingFinished = true;
                    }
                }
                catch (System.Threading.ThreadStateException) { }
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
    }

    class ExtendedMethodLoadingScreen : LoadingScreen
    {
        protected Thread thread;
        VoidDelegate onExit;

        public ExtendedMethodLoadingScreen(VoidDelegate method, VoidDelegate onExit)
        {
            this.TransitionOffTime = TimeSpan.Zero;
            this.TransitionOnTime = TimeSpan.Zero;

            thread = new Thread(new ThreadStart(method));
            thread.Start();

            this.onExit = onExit;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (this.loadingFinished == false)
            {
                try
                {
                    if (thread.Join(0) == true)
                    {
                        // onExit runs before the flag is set and only once, since later frames
                        // skip this block; because it runs here it sees whatever the finished
                        // worker left behind.
                        onExit();
                        this.loadingFinished = true;
                    }
                }
                catch (System.Threading.ThreadStateException) { }
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
    }

    class ScreenLoadingScreen : LoadingScreen
    {
        private GameScreen[] screensToLoad;
        private bool otherScreensAreGone;

        public ScreenLoadingScreen(GameScreen[] screensToLoad)
        {
            this.screensToLoad = screensToLoad;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Base runs first, so the frame that sets loadingFinished below is seen by the
            // autoContinue check only on the next Update.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // if we have a valid loading instance
            // and the other instances are gone
            if (this.otherScreensAreGone == true && this.loadingFinished == false)
            {
                // Add new screens
                foreach (GameScreen screen in this.screensToLoad)
                {
                    // Null entries in screensToLoad are skipped.
                    if (screen != null)
                    {
                        ScreenManager.AddScreen(screen);
                    }
                }

                // Game.ResetElapsedTime keeps the game loop from running catch-up updates for the
                // time spent loading.
                this.ScreenManager.Game.ResetElapsedTime();
                // Set after the adds so the screens are added once.
                this.loadingFinished = true;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Draw raises the flag that Update waits on: only once a Draw sees this screen Active
            // and the manager holding no screens are the new screens added.
            if (ScreenState == ScreenState.Active &&
                ScreenManager.GetScreens().Length == 0)
            {
                otherScreensAreGone = true;
            }

            base.Draw(gameTime);
        }
    }
}
