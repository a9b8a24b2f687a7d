using System;
using Aphelion;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Aphelion.Tests
{
    /// <summary>
    /// One real game with a ScreenManager for all tests (SDL allows one game per process); run the
    /// tests under Xvfb.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public Game Game { get; private set; }
        public ScreenManager ScreenManager { get; private set; }

        public GameFixture()
        {
            Game = new Game();
            new GraphicsDeviceManager(Game);
            ScreenManager = new ScreenManager(Game);
            Game.Components.Add(ScreenManager);
            Game.RunOneFrame();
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
