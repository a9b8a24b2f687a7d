using System.Collections.Generic;
using Aphelion;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Action = AphelionData.Action;

namespace Aphelion.Tests
{
    [Collection("Game")]
    public class MenuInputTests
    {
        /// <summary>
        /// A screen that hands its input to a list component, as the game's menus do.
        /// </summary>
        class ListScreen : GameScreen
        {
            public readonly ListComponent List = new ListComponent(null);

            public override void HandleInput()
            {
                List.HandleInput();
            }

            public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
            {
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                if (IsActive)
                {
                    List.Update(gameTime);
                }
            }
        }

        readonly GameFixture game;

        public MenuInputTests(GameFixture game)
        {
            this.game = game;
            game.Clear();
        }

        static MouseState Mouse(int x, int y, bool pressed)
        {
            return new MouseState(x, y, 0, pressed ? ButtonState.Pressed : ButtonState.Released,
                ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }

        [Fact]
        public void KeysAndClicksSelectEntries()
        {
            ListScreen screen = new ListScreen();
            screen.List.Position = new Vector2(100, 100);
            List<int> selected = new List<int>();
            for (int i = 0; i < 3; i++)
            {
                int index = i;
                MenuEntry entry = new MenuEntry("entry " + i);
                entry.Position = new Vector2(0, 20 * i);
                entry.MouseOverSize = new Vector2(100, 20);
                entry.Selected += (sender, e) => selected.Add(index);
                screen.List.AddToMenuEntries(entry);
            }
            game.ScreenManager.AddScreen(screen);

            game.Frame(Keys.Down);
            game.Frame(Keys.Down);
            game.Frame();
            game.Frame(Keys.Enter);
            Assert.Equal(new[] { 1 }, selected);

            // Press over the third entry, release there: a click.
            game.Frame(Mouse(150, 145, true));
            Assert.Equal(new[] { 1 }, selected);
            game.Frame(Mouse(150, 145, false));
            Assert.Equal(new[] { 1, 2 }, selected);

            // Held arrows walk but trigger once.
            game.Frame(Keys.Up);
            game.Frame(Keys.Up);
            Assert.False(InputManager.IsActionTriggered(Action.MenuUp));
            Assert.True(InputManager.IsActionPressed(Action.MoveCharacterUp));
        }
    }
}
