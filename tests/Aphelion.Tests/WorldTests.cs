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
    [Collection("Game")]
    public class WorldTests : IDisposable
    {
        class TitleScreen : MainMenuScreen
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

        readonly GameFixture game;

        public WorldTests(GameFixture game)
        {
            this.game = game;
            game.Clear();
            TitleScreen title = new TitleScreen();
            game.ScreenManager.AddScreen(title);
            title.Choose(0);
            WhileLoading();
            for (int i = 0; i < 50 && !(game.Top is GameplayScreen); i++)
                Frames(1);
        }

        /// <summary>
        /// Frames until the loading screen is gone: Enter answers its continue prompt.
        /// </summary>
        void WhileLoading()
        {
            for (int i = 0; LoadingScreen.IsActive && i < 5000; i++)
            {
                Frames(1, i % 2 == 0 ? new[] { Keys.Enter } : new Keys[0]);
                Thread.Sleep(1);
            }
            Assert.False(LoadingScreen.IsActive);
        }

        void Frames(int count, params Keys[] keys)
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
        void Hold(Keys key, int frames)
        {
            Frames(frames, key);
            Frames(1);
        }

        void Press(Keys key)
        {
            Frames(1, key);
            Frames(2);
        }

        static PlayerPosition Leader
        {
            get { return TileEngine.PartyLeaderPosition; }
        }

        /// <summary>
        /// Ends the session once its loading threads are done (they wait for the frames' device work).
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < 5000 && Session.Preloader.Values.Any(t => t.IsAlive); i++)
            {
                runQueuedDeviceWork.Invoke(null, null);
                Thread.Sleep(1);
            }
            Session.EndSession();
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
        }

        [Fact]
        public void StepIntoBlockedTileLeavesLeaderInPlace()
        {
            Hold(Keys.Left, 10);
            Assert.Equal(new Point(10, 14), Leader.TilePosition);
            Assert.Equal(Direction.West, Leader.Direction);
            Assert.False(Leader.IsMoving);

            Hold(Keys.Right, 8);
            Assert.Equal(new Point(11, 14), Leader.TilePosition);
        }

        [Fact]
        public void PortalsChangeTheMapBothWays()
        {
            Leader.TilePosition = new Point(41, 14);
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
            Hold(Keys.Right, 3);
            Press(Keys.Enter);
            Hold(Keys.Right, 8);
            Assert.False(TileEngine.Map.DoorEntries[0].Content.IsOpen);
            Assert.Equal(new Point(21, 14), Leader.TilePosition);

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
            Session.Party.ActivePlayers[1].StatisticsModifiers.HealthPoints = -50;
            Leader.TilePosition = new Point(15, 21);
            Hold(Keys.Up, 8);
            Assert.Equal(new Point(15, 20), Leader.TilePosition);
            Assert.Equal(0, Session.Party.ActivePlayers[1].StatisticsModifiers.HealthPoints);
        }

        [Fact]
        public void ActionKeyReachesWhatTheLeaderFaces()
        {
            Assert.True(Session.PlayerIsLookingAtObject(Direction.West, new Point(5, 5), new Point(4, 5), 1));
            Assert.False(Session.PlayerIsLookingAtObject(Direction.East, new Point(5, 5), new Point(4, 5), 1));
            Assert.True(Session.PlayerIsLookingAtObject(Direction.East, new Point(5, 5), new Point(6, 4), new Point(7, 6), 1));
            Assert.False(Session.PlayerIsLookingAtObject(Direction.West, new Point(5, 5), new Point(6, 4), new Point(7, 6), 1));
        }

        [Fact]
        public void ScriptedMovesGoTileByTileAndEndOnTheTarget()
        {
            PlayerPosition guard = TileEngine.Map.NpcPositions.Find(p => p.CharacterName == "Guard");
            Point target = new Point(guard.TilePosition.X, guard.TilePosition.Y + 2);
            int steps = 0;
            while (TileEngine.MoveCharacter(guard, (target - guard.TilePosition).ToVector2(), 16) && steps < 10)
                steps++;
            Assert.Equal(target, guard.TilePosition);
            Assert.Equal(4, steps);
            Assert.Equal(Direction.South, guard.Direction);
        }
    }
}
