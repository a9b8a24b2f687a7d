/*
 * Plays a new game with keys and checks the start state, blocked steps, portals between Town and
 * Forest, chest loot, a locked door, savepoint healing, defeat returning to the title, facing
 * checks and scripted moves. Most tests place the leader by setting TilePosition and then hold
 * keys to move or face. Two tests reach private members by reflection: the loading screen's
 * loadingFinished flag and Keyboard.SetKeys, the latter for the title screen that reads the
 * keyboard itself.
 */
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
    [Collection("Game")]
    public class WorldTests : NewGameTests
    {
        public WorldTests(GameFixture game)
            : base(game)
        {
        }

        [Fact]
        public void NewGameReachesTheTownWithTheParty()
        {
            Assert.Same(Session.GameplayScreen, game.Top);
            Assert.Equal("Town", System.IO.Path.GetFileName(TileEngine.Map.AssetName));
            Assert.Equal(new[] { "Savion", "Ashley", "Rita" }, Session.Party.ActivePlayers.Select(p => p.Name));
            Assert.Equal("Drake", Assert.Single(Session.Party.InactivePlayers).Name);
            Assert.Same(Session.Party.ActivePlayers[0], Leader.Character);
            Assert.Equal(new Point(10, 14), Leader.TilePosition);
            Assert.Contains(Leader, TileEngine.Map.NpcPositions);

            // A door and a savepoint with no sprite show nothing.
            TileEngine.Map.DoorEntries[0].Content.Sprite = null;
            TileEngine.Map.Savepoints[0].Savepoint.Sprite = null;
            // Passes if two frames draw the map without throwing for the null sprites.
            Frames(2);
        }

        [Fact]
        public void StepIntoBlockedTileLeavesLeaderInPlace()
        {
            // The tile west of the start (10,14) is blocked: ten frames of Left only turn the
            // leader West and leave it standing.
            Hold(Keys.Left, 10);
            Assert.Equal(new Point(10, 14), Leader.TilePosition);
            Assert.Equal(Direction.West, Leader.Direction);
            Assert.False(Leader.IsMoving);

            // Eight frames of Right move exactly one tile, to (11,14).
            Hold(Keys.Right, 8);
            Assert.Equal(new Point(11, 14), Leader.TilePosition);
        }

        [Fact]
        public void PortalsChangeTheMapBothWays()
        {
            Leader.TilePosition = new Point(41, 14);
            // The step east from (41,14) is a portal to the Forest, arriving at (3,18); going back
            // West lands at (40,14), one tile west of where the first walk began.
            Hold(Keys.Right, 8);
            WhileLoading();
            Assert.Equal("Forest", System.IO.Path.GetFileName(TileEngine.Map.AssetName));
            Assert.Equal(new Point(3, 18), Leader.TilePosition);

            Hold(Keys.Left, 16);
            WhileLoading();
            Assert.Equal("Town", System.IO.Path.GetFileName(TileEngine.Map.AssetName));
            Assert.Equal(new Point(40, 14), Leader.TilePosition);
        }

        [Fact]
        public void ChestGearGoesIntoTheInventory()
        {
            Leader.TilePosition = new Point(13, 12);
            // Three frames of Up from (13,12) face the chest, so Enter opens the chest screen and
            // a second Enter takes its gear.
            Hold(Keys.Up, 3);
            Press(Keys.Enter);
            Assert.IsType<ChestScreen>(game.Top);
            Press(Keys.Enter);

            Assert.Same(Session.GameplayScreen, game.Top);
            Assert.Empty(TileEngine.Map.ChestEntries);
            Assert.Equal(new[] { "Medkit 2", "Forest Key 1" }, Session.Party.Inventory.Select(e => e.Content.Name + " " + e.Count));
        }

        [Fact]
        public void LockedDoorOpensOnlyWithItsItem()
        {
            Leader.TilePosition = new Point(21, 14);
            // Right faces the door from (21,14); the first Enter finds no key, so walking right
            // leaves the leader in place.
            Hold(Keys.Right, 3);
            Press(Keys.Enter);
            Hold(Keys.Right, 8);
            Assert.False(TileEngine.Map.DoorEntries[0].Content.IsOpen);
            Assert.Equal(new Point(21, 14), Leader.TilePosition);

            // The key is taken from the unopened chest's entries and added directly, without
            // looting the chest.
            Gear key = TileEngine.Map.ChestEntries[0].Content.Entries.Find(e => e.Content.Name == "Forest Key").Content;
            Session.Party.AddToInventory(key, 1);
            Press(Keys.Enter);
            Hold(Keys.Right, 8);
            Assert.True(TileEngine.Map.DoorEntries[0].Content.IsOpen);
            Assert.Equal(new Point(22, 14), Leader.TilePosition);
        }

        [Fact]
        public void SavepointRestoresTheActivePlayers()
        {
            // Ashley's health modifier is lowered; stepping north onto the savepoint at (15,20)
            // resets it to 0.
            Session.Party.ActivePlayers[1].StatisticsModifiers.HealthPoints = -50;
            Leader.TilePosition = new Point(15, 21);
            Hold(Keys.Up, 8);
            Assert.Equal(new Point(15, 20), Leader.TilePosition);
            Assert.Equal(0, Session.Party.ActivePlayers[1].StatisticsModifiers.HealthPoints);
        }

        [Fact]
        public void DefeatEndsOnTheTitleScreenAndTheEnterClosingThePromptStartsNothing()
        {
            foreach (Player player in Session.Party.ActivePlayers)
                player.StatisticsModifiers.HealthPoints = -player.CharacterStatistics.HealthPoints;
            CombatEngine.StartNewCombat(TileEngine.Map.RandomCombat);
            // Frames until the loading screen shows its prompt.
            FieldInfo finished = typeof(LoadingScreen).GetField("loadingFinished", BindingFlags.Instance | BindingFlags.NonPublic);
            // Up to 500 frames, until the loading screen is active and its private loadingFinished
            // flag shows the prompt.
            for (int i = 0; i < 500 && !(LoadingScreen.IsActive && (bool)finished.GetValue(LoadingScreen.CurrentLoadingScreen)); i++)
            {
                Frames(1);
                Thread.Sleep(1);
            }
            // Defeat has already ended the session.
            Assert.False(Session.IsActive);

            // The title screen reads the keyboard itself.
            MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);
            // SetKeys makes the keyboard report Enter as held for three frames, then released, so
            // the title screen sees the same Enter that closes the prompt.
            setKeys.Invoke(null, new object[] { new System.Collections.Generic.List<Keys> { Keys.Enter } });
            Frames(3, Keys.Enter);
            setKeys.Invoke(null, new object[] { new System.Collections.Generic.List<Keys>() });
            Frames(3);
            Assert.False(LoadingScreen.IsActive);
            Assert.False(Session.IsActive);
            // Only the title screen remains and no session started, so that Enter did not also
            // choose a title entry.
            Assert.IsType<MainMenuScreen>(Assert.Single(game.ScreenManager.GetScreens()));
        }

        [Fact]
        public void ActionKeyReachesWhatTheLeaderFaces()
        {
            // With a range of 1, (4,5) is reached only when facing West from (5,5).
            Assert.True(Session.PlayerIsLookingAtObject(Direction.West, new Point(5, 5), new Point(4, 5), 1));
            Assert.False(Session.PlayerIsLookingAtObject(Direction.East, new Point(5, 5), new Point(4, 5), 1));
            // The two-point form checks points east of the leader, which are reached facing East
            // but not West.
            Assert.True(Session.PlayerIsLookingAtObject(Direction.East, new Point(5, 5), new Point(6, 4), new Point(7, 6), 1));
            Assert.False(Session.PlayerIsLookingAtObject(Direction.West, new Point(5, 5), new Point(6, 4), new Point(7, 6), 1));
        }

        [Fact]
        public void ScriptedMovesGoTileByTileAndEndOnTheTarget()
        {
            PlayerPosition guard = TileEngine.Map.NpcPositions.Find(p => p.CharacterName == "Guard");
            Point target = new Point(guard.TilePosition.X, guard.TilePosition.Y + 2);
            int steps = 0;
            // MoveCharacter returns true while the guard is still moving; ten calls at most, and
            // four returns of true cover the two tiles south.
            while (TileEngine.MoveCharacter(guard, (target - guard.TilePosition).ToVector2(), 16) && steps < 10)
                steps++;
            Assert.Equal(target, guard.TilePosition);
            Assert.Equal(4, steps);
            Assert.Equal(Direction.South, guard.Direction);
        }
    }
}
