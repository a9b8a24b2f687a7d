/*
 * Tests of menu input on bare list components rather than the game's own menus. The constructor
 * empties the shared game's screen stack, so each test starts with no screens. Frames then feed
 * keys and mouse states into InputManager. The small nested classes stand in for real menus: one
 * forwards input to a list, one counts cancels, one records highlighting. Some tests push a screen
 * and let the screen manager update it. Others call HandleInput or Draw on a component directly
 * after a frame has set the input.
 */
using System.Collections.Generic;
using Aphelion;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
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
            /// <summary>
            /// Built with null, since these tests need no owning screen.
            /// </summary>
            public readonly ListComponent List = new ListComponent(null);

            public override void HandleInput()
            {
                List.HandleInput();
            }

            public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
            {
                // The list updates only while this screen is active, as the game's menus do.
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                if (IsActive)
                {
                    List.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// A scrollable list of three rows that counts its cancels.
        /// </summary>
        class ScrollList : ScrollableListComponent
        {
            /// <summary>
            /// Incremented by each OnCancel. The back-action test counts how many cancels its keys
            /// cause.
            /// </summary>
            public int Cancels;

            public ScrollList()
                : base(null, 3)
            {
            }

            public override void OnCancel()
            {
                Cancels++;
            }
        }

        /// <summary>
        /// An entry that records whether it was last drawn highlighted.
        /// </summary>
        class SeenEntry : MenuEntry
        {
            /// <summary>
            /// Set on every Draw, so it shows only the most recent highlight state.
            /// </summary>
            public bool DrawnHighlighted;

            public override void Draw(SpriteBatch spriteBatch, Vector2 origin, bool isHighlighted, GameTime gameTime)
            {
                DrawnHighlighted = isHighlighted;
            }
        }

        readonly GameFixture game;

        public MenuInputTests(GameFixture game)
        {
            this.game = game;
            // Clearing here removes screens left by earlier tests in the shared game.
            game.Clear();
        }

        static MouseState Mouse(int x, int y, bool pressed)
        {
            // Only the left button can be pressed. All other buttons stay released.
            return new MouseState(x, y, 0, pressed ? ButtonState.Pressed : ButtonState.Released,
                ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }

        [Fact]
        public void KeysAndClicksSelectEntries()
        {
            ListScreen screen = new ListScreen();
            screen.List.Position = new Vector2(100, 100);
            List<int> selected = new List<int>();
            List<int> highlighted = new List<int>();
            for (int i = 0; i < 3; i++)
            {
                int index = i;
                MenuEntry entry = new MenuEntry("entry " + i);
                // Entries sit 20 pixels apart, each with a 100x20 hover area. With the list at
                // (100,100), the third entry covers x 100 to 200 and y 140 to 160.
                entry.Position = new Vector2(0, 20 * i);
                entry.MouseOverSize = new Vector2(100, 20);
                entry.Selected += (sender, e) => selected.Add(index);
                entry.Highlighted += (sender, e) => highlighted.Add(index);
                screen.List.AddToMenuEntries(entry);
            }
            game.ScreenManager.AddScreen(screen);

            // Down held over two frames counts as one move, so the highlight goes only from entry
            // 0 to entry 1. The empty frame releases it so the next key press counts.
            game.Frame(Keys.Down);
            game.Frame(Keys.Down);
            game.Frame();
            game.Frame(Keys.Enter);
            Assert.Equal(new[] { 1 }, selected);
            // The highlight event fires once for the move, not in every frame after it.
            Assert.Equal(new[] { 1 }, highlighted);

            // Press over the third entry, release there: a click.
            game.Frame(Mouse(150, 145, true));
            // Pressing the button alone selects nothing, and the release over the same entry
            // completes the click. The point (150,145) falls in the third entry's area.
            Assert.Equal(new[] { 1 }, selected);
            game.Frame(Mouse(150, 145, false));
            Assert.Equal(new[] { 1, 2 }, selected);

            // Held arrows walk but trigger once.
            game.Frame(Keys.Up);
            // On the second frame Up is still held, so MenuUp no longer triggers, while
            // MoveCharacterUp still reports it pressed.
            game.Frame(Keys.Up);
            Assert.False(InputManager.IsActionTriggered(Action.MenuUp));
            Assert.True(InputManager.IsActionPressed(Action.MoveCharacterUp));

            // Emptied, a list selects nothing.
            screen.List.Clear();
            // With no entries, Enter adds nothing to the selections.
            game.Frame(Keys.Enter);
            Assert.Equal(new[] { 1, 2 }, selected);
        }

        [Fact]
        public void ScrollableListKeepsItsRowsAndHighlightWithinItsEntriesAndCancelsByItsBackActions()
        {
            ScrollList list = new ScrollList();
            for (int i = 0; i < 6; i++)
                list.AddToMenuEntries(new MenuEntry("entry " + i));
            // Up from the first row wraps to the last page, entries 3 to 5, on entry 5.
            game.Frame(Keys.Up);
            // The list is driven directly here: one frame sets the keys and HandleInput reads
            // them.
            list.HandleInput();
            Assert.Equal(5, list.HighlightedEntryPosition);

            // With entries 5 and 4 gone, the three rows shift back to show entries 1 to 3. The
            // highlight moves to entry 3, the last entry left.
            list.RemoveFromMenuEntries(list.GetMenuEntry(5));
            list.RemoveFromMenuEntries(list.GetMenuEntry(4));
            Assert.Equal(new[] { "entry 1", "entry 2", "entry 3" }, list.MenuEntries.ConvertAll(e => e.Text));
            Assert.Equal("entry 3", list.HighlightedMenuEntry.Text);

            list.Clear();
            list.AddToMenuEntries(new MenuEntry("new"));
            Assert.Equal("new", Assert.Single(list.MenuEntries).Text);

            list.AddToBackActions(Action.Previous);
            // Once Previous is a back action, the test expects Q to cause one cancel. Escape
            // causes another, so the default back action still works.
            game.Frame(Keys.Q);
            list.HandleInput();
            Assert.Equal(1, list.Cancels);
            game.Frame(Keys.Escape);
            list.HandleInput();
            Assert.Equal(2, list.Cancels);
        }

        [Fact]
        public void MouseOnlyComponentHighlightsTheEntryUnderTheMouseWhereItIsDrawn()
        {
            // Active is set so the component reacts to the mouse even though no screen owns it.
            MouseOnlyComponent component = new MouseOnlyComponent { Position = new Vector2(64, 168), Active = true };
            // The entry is drawn at (64,168)+(10,10)=(74,178), so its 100x20 area spans x 74 to
            // 174 and y 178 to 198.
            SeenEntry entry = new SeenEntry { Position = new Vector2(10, 10), MouseOverSize = new Vector2(100, 20) };
            component.AddToMenuEntries(entry);
            // The point (84,183) falls inside that area, so the next Draw highlights the entry.
            game.Frame(Mouse(84, 183, false));
            component.Draw(null, new GameTime());
            Assert.True(entry.DrawnHighlighted);
            // The point (20,15) lies within the entry's own offset and size, but not where it is
            // drawn, so no highlight follows.
            game.Frame(Mouse(20, 15, false));
            // Draw is given a null SpriteBatch, which SeenEntry never uses.
            component.Draw(null, new GameTime());
            Assert.False(entry.DrawnHighlighted);
        }
    }
}
