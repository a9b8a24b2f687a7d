using System;
using Aphelion;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Aphelion.Tests
{
    /// <summary>
    /// One real game for all tests (SDL allows one game per process), started as Program starts it,
    /// so its first frame opens the title screen; run the tests under Xvfb.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public Game Game { get; private set; }
        public ScreenManager ScreenManager { get; private set; }
        /// <summary>
        /// The screens after the game's first frame.
        /// </summary>
        public GameScreen[] FirstScreens { get; private set; }

        public GameFixture()
        {
            AphelionGame game = new AphelionGame();
            Game = game;
            ScreenManager = game.ScreenManager;
            Game.RunOneFrame();
            FirstScreens = ScreenManager.GetScreens();
        }

        /// <summary>
        /// Empties the screen stack.
        /// </summary>
        public void Clear()
        {
            foreach (GameScreen screen in ScreenManager.GetScreens())
            {
                ScreenManager.RemoveScreen(screen);
            }
            Frame();
        }

        /// <summary>
        /// Runs one 100 ms frame of input and screen updates with these keys held and this mouse.
        /// </summary>
        public void Frame(MouseState mouse, params Keys[] keys)
        {
            InputManager.Update(new KeyboardState(keys), mouse, new GamePadState());
            ScreenManager.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(100)));
        }

        public void Frame(params Keys[] keys)
        {
            Frame(new MouseState(), keys);
        }

        /// <summary>
        /// Presses and releases each key in turn, with a second of frames after each.
        /// </summary>
        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                Frame(key);
                for (int i = 0; i < 10; i++)
                    Frame();
            }
        }

        /// <summary>
        /// The topmost screen of the stack.
        /// </summary>
        public GameScreen Top
        {
            get { GameScreen[] screens = ScreenManager.GetScreens(); return screens[screens.Length - 1]; }
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
