using System;
using System.IO;
using Aphelion;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Aphelion.Tests
{
    [Collection("Game")]
    public class TitleScreenTests
    {
        /// <summary>
        /// The title screen, with its entries chosen as its own key handler chooses them (it reads
        /// the keyboard itself, so the test cannot press keys for it).
        /// </summary>
        class TitleScreen : MainMenuScreen
        {
            public void Choose(int entry)
            {
                selectedEntry = entry;
                OnSelectEntry(entry);
            }
        }

        readonly GameFixture game;

        public TitleScreenTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void StartOpensTheTitleScreen()
        {
            Assert.IsType<MainMenuScreen>(Assert.Single(game.FirstScreens));
        }

        [Fact]
        public void ControlsAndContinueOpenTheirScreensAndClose()
        {
            Environment.SetEnvironmentVariable("APHELION_SAVE_DIR", Path.Combine(Path.GetTempPath(), "aphelion-title-test"));
            game.Clear();
            TitleScreen title = new TitleScreen();
            game.ScreenManager.AddScreen(title);
            game.Press();

            title.Choose(2);
            game.Press();
            Assert.IsType<ControlsScreen>(game.Top);
            game.Press(Keys.Enter);
            Assert.Same(title, game.Top);

            title.Choose(1);
            game.Press();
            Assert.IsType<SaveLoadMenu>(game.Top);
            game.Press(Keys.Escape);
            Assert.Same(title, game.Top);
        }
    }
}
