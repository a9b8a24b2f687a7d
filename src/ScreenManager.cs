#region Using Statements
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Aphelion
{
    /// <summary>
    /// Holds the stack of screens: updates them, gives the input to the top active one and draws
    /// the visible ones bottom to top, then the current loading screen over them. Screens may be
    /// added and removed from loading threads.
    /// </summary>
    public class ScreenManager : DrawableGameComponent
    {
        readonly List<GameScreen> screens = new List<GameScreen>();
        bool isInitialized;
        static readonly object graphicsDeviceLock = new object();

        #region Properties
        /// <summary>
        /// Held while drawing; code that uses the device from another thread takes it too.
        /// </summary>
        public static object GraphicsDeviceLock
        {
            get { return graphicsDeviceLock; }
        }

        public SpriteBatch SpriteBatch { get; private set; }

        /// <summary>
        /// Content of the title screens, unloaded when a session starts.
        /// </summary>
        public ContentManager MainMenuContent { get; private set; }

        public ContentManager LoadingScreenContent { get; private set; }

        /// <summary>
        /// The gamepad that chose from the title screen.
        /// </summary>
        public PlayerIndex CurrentPlayer { get; set; }

        public MouseCursor MouseCursor
        {
            get { return InputManager.MouseCursor; }
        }
        #endregion

        public ScreenManager(Game game)
            : base(game)
        {
            MainMenuContent = new ContentManager(game.Services, game.Content.RootDirectory);
            LoadingScreenContent = new ContentManager(game.Services, game.Content.RootDirectory);
        }

        #region Content
        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            isInitialized = true;
            foreach (GameScreen screen in GetScreens())
            {
                screen.LoadContent();
            }
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in GetScreens())
            {
                screen.UnloadContent();
            }
        }
        #endregion

        #region Screens
        /// <summary>
        /// Puts a screen on top of the stack and loads its content once the device exists. Screens
        /// below that blocked their input while waiting for this one are unblocked.
        /// </summary>
        public void AddScreen(GameScreen screen)
        {
            screen.ScreenManager = this;
            screen.IsExiting = false;
            if (isInitialized)
            {
                screen.LoadContent();
            }
            lock (screens)
            {
                foreach (GameScreen other in screens)
                {
                    other.InputBlocked = false;
                }
                screens.Add(screen);
            }
        }

        /// <summary>
        /// Takes a screen off the stack at once (no transition) and unloads its content.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            bool removed;
            lock (screens)
            {
                removed = screens.Remove(screen);
            }
            if (removed && isInitialized)
            {
                screen.UnloadContent();
            }
        }

        /// <summary>
        /// A copy of the stack, bottom first.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            lock (screens)
            {
                return screens.ToArray();
            }
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Updates every screen from the top down. The first active screen gets the input (unless
        /// a loading screen is current, which then has it); screens below a non-popup, or below a
        /// current loading screen, are covered.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            LoadingScreen loadingScreen = LoadingScreen.CurrentLoadingScreen;
            bool otherScreenHasFocus = loadingScreen != null;
            bool coveredByOtherScreen = loadingScreen != null;

            GameScreen[] stack = GetScreens();
            for (int i = stack.Length - 1; i >= 0; i--)
            {
                GameScreen screen = stack[i];
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    if (!otherScreenHasFocus)
                    {
                        if (!screen.InputBlocked)
                        {
                            screen.HandleInput();
                        }
                        otherScreenHasFocus = true;
                    }
                    if (!screen.IsPopup)
                    {
                        coveredByOtherScreen = true;
                    }
                }
            }

            if (loadingScreen != null)
            {
                loadingScreen.Update(gameTime, false, false);
                if (!loadingScreen.InputBlocked)
                {
                    loadingScreen.HandleInput();
                }
            }
        }

        /// <summary>
        /// Draws the visible screens bottom to top, then the loading screen. The frame is skipped
        /// while another thread holds GraphicsDeviceLock: waiting could deadlock, as MonoGame runs
        /// that thread's device calls on this one.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!Monitor.TryEnter(graphicsDeviceLock))
            {
                return;
            }
            try
            {
                foreach (GameScreen screen in GetScreens())
                {
                    if (screen.ScreenState != ScreenState.Hidden)
                    {
                        screen.Draw(gameTime);
                    }
                }
                LoadingScreen loadingScreen = LoadingScreen.CurrentLoadingScreen;
                if (loadingScreen != null)
                {
                    loadingScreen.Draw(gameTime);
                }
            }
            finally
            {
                Monitor.Exit(graphicsDeviceLock);
            }
        }
        #endregion
    }
}
