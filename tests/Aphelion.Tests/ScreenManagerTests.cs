/*
 * Drives the screen manager with screens that count their calls, checking which screen gets input,
 * which is drawn, and how popups, covering screens and exits change their states. TestScreen
 * counts each of its four overrides, so after each game.Frame the counts show exactly which
 * screens were handled. The steps build on each other: bottom, then a popup, then a full cover,
 * which is then exited.
 */
using System;
using System.Linq;
using Aphelion;
using Microsoft.Xna.Framework;
using Xunit;

namespace Aphelion.Tests
{
    [Collection("Game")]
    public class ScreenManagerTests
    {
        class TestScreen : GameScreen
        {
            public int Loads, Unloads, Inputs, Draws;
            public override void LoadContent() { Loads++; }
            public override void UnloadContent() { Unloads++; }
            public override void HandleInput() { Inputs++; }
            public override void Draw(GameTime gameTime) { Draws++; }
        }

        readonly GameFixture game;

        public ScreenManagerTests(GameFixture game)
        {
            this.game = game;
            game.Clear();
        }

        [Fact]
        public void PopupsCoveringInputAndExit()
        {
            ScreenManager manager = game.ScreenManager;
            TestScreen bottom = new TestScreen();
            TestScreen popup = new TestScreen { IsPopup = true };
            manager.AddScreen(bottom);
            // The block set on the bottom screen is cleared when another screen is added above it,
            // as the next asserts show.
            bottom.InputBlocked = true;
            manager.AddScreen(popup);
            Assert.Equal(1, bottom.Loads);
            Assert.False(bottom.InputBlocked);

            // Under a popup the bottom screen stays visible but only the popup gets the input.
            game.Frame();
            // Only the top screen handles input; a popup leaves the screen under it Active and
            // drawn but not focused.
            Assert.Equal(new[] { 0, 1 }, new[] { bottom.Inputs, popup.Inputs });
            Assert.True(popup.IsActive);
            Assert.False(bottom.IsActive);
            Assert.Equal(ScreenState.Active, bottom.ScreenState);
            Assert.Equal(new[] { 1, 1 }, new[] { bottom.Draws, popup.Draws });

            // A full screen on top hides both; blocked, it takes the focus without input.
            TestScreen cover = new TestScreen { TransitionOffTime = TimeSpan.FromMilliseconds(250) };
            manager.AddScreen(cover);
            // Blocked after it is added, so the block stays: the cover takes the focus but neither
            // it nor the popup gets input.
            cover.InputBlocked = true;
            game.Frame();
            Assert.Equal(ScreenState.Hidden, bottom.ScreenState);
            Assert.Equal(new[] { 0, 1, 0 }, new[] { bottom.Inputs, popup.Inputs, cover.Inputs });
            // Covered screens are not drawn: bottom and popup keep their single draw from the
            // frame before.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { bottom.Draws, popup.Draws, cover.Draws });

            // Exiting: the event once, the focus passes down, the off-transition, then removal.
            int exiting = 0;
            cover.Exiting += (sender, e) => exiting++;
            cover.ExitScreen();
            // A second ExitScreen while already exiting raises no second Exiting event.
            cover.ExitScreen();
            Assert.Equal(1, exiting);
            game.Frame();
            Assert.Contains(cover, manager.GetScreens());
            Assert.Equal(ScreenState.TransitionOff, cover.ScreenState);
            // After one frame the cover is still listed and partway through its 250 ms fade, while
            // the popup under it already has the focus.
            Assert.Equal(0.6f, cover.TransitionAlpha, 3);
            Assert.Equal(2, popup.Inputs);
            game.Frame();
            game.Frame();
            // Two more frames end the fade; the screen is then removed and unloaded exactly once.
            Assert.DoesNotContain(cover, manager.GetScreens());
            Assert.Equal(1, cover.Unloads);
            game.Frame();
            Assert.Equal(ScreenState.Active, bottom.ScreenState);

            // With no off-transition the screen goes at once.
            popup.ExitScreen();
            Assert.Equal(new GameScreen[] { bottom }, manager.GetScreens());
        }
    }
}
