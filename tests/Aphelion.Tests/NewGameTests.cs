using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Aphelion;
using AphelionData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Aphelion.Tests
{
    /// <summary>
    /// Each test starts a new game from the title screen, as a player does, and plays it with keys.
    /// </summary>
    public abstract class NewGameTests : IDisposable
    {
        /// <summary>
        /// The title screen, with its entries chosen as its own key handler chooses them (it reads
        /// the keyboard itself, so a test cannot press keys for it).
        /// </summary>
        internal class TitleScreen : MainMenuScreen
        {
            public void Choose(int entry)
            {
                selectedEntry = entry;
                OnSelectEntry(entry);
            }
        }

        /// <summary>
        /// MonoGame's run loop does the device work other threads queue (the loading threads'
        /// textures); the tests' frames do it too.
        /// </summary>
        static readonly MethodInfo runQueuedDeviceWork = typeof(Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic);

        protected readonly GameFixture game;

        protected NewGameTests(GameFixture game)
        {
            this.game = game;
            game.Clear();
            TitleScreen title = new TitleScreen();
            game.ScreenManager.AddScreen(title);
            title.Choose(0);
            WhileLoading();
            for (int i = 0; i < 50 && !(game.Top is GameplayScreen); i++)
                Frames(1);
            WaitForLoaders();
        }

        /// <summary>
        /// Frames until the loading screen is gone: Enter answers its continue prompt.
        /// </summary>
        protected void WhileLoading()
        {
            for (int i = 0; LoadingScreen.IsActive && i < 5000; i++)
            {
                Frames(1, i % 2 == 0 ? new[] { Keys.Enter } : new Keys[0]);
                Thread.Sleep(1);
            }
            Assert.False(LoadingScreen.IsActive);
        }

        protected void Frames(int count, params Keys[] keys)
        {
            for (int i = 0; i < count; i++)
            {
                runQueuedDeviceWork.Invoke(null, null);
                game.Frame(keys);
            }
        }

        /// <summary>
        /// Holds a key for the frames given, then releases it.
        /// </summary>
        protected void Hold(Keys key, int frames)
        {
            Frames(frames, key);
            Frames(1);
        }

        /// <summary>
        /// Presses each key in turn, with frames after it for transitions.
        /// </summary>
        protected void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                Frames(1, key);
                Frames(6);
            }
        }

        protected static PlayerPosition Leader
        {
            get { return TileEngine.PartyLeaderPosition; }
        }

        public void Dispose()
        {
            EndSession();
        }

        /// <summary>
        /// Waits for the session's loading threads, doing the device work they queue for the game
        /// thread, so a test starts with their content loaded.
        /// </summary>
        protected void WaitForLoaders()
        {
            for (int i = 0; i < 5000 && Session.IsActive && Session.Preloader.Values.Any(t => t.IsAlive); i++)
            {
                runQueuedDeviceWork.Invoke(null, null);
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Ends the session once its loading threads are done (they wait for the frames' device work).
        /// </summary>
        protected void EndSession()
        {
            WaitForLoaders();
            Session.EndSession();
        }
    }
}
