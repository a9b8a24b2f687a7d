using System;
using System.IO;
using System.Linq;
using Aphelion;
using AphelionData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace Aphelion.Tests
{
    [Collection("Game")]
    public class SaveLoadTests : NewGameTests
    {
        readonly StorageDevice device;

        public SaveLoadTests(GameFixture game)
            : base(game)
        {
            string folder = Path.Combine(Path.GetTempPath(), "aphelion-save-test");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Environment.SetEnvironmentVariable("APHELION_SAVE_DIR", folder);
            device = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(null, null));
        }

        /// <summary>
        /// Opens the load menu as Continue does and picks the first slot.
        /// </summary>
        void LoadFirstSlot()
        {
            EndSession();
            game.Clear();
            game.ScreenManager.AddScreen(new SaveLoadMenu(device));
            Press(Keys.Enter);
        }

        [Fact]
        public void SavedGameIsContinuedWhereItWasSaved()
        {
            Leader.TilePosition = new Point(13, 12);
            Hold(Keys.Up, 3);
            Press(Keys.Enter);
            Press(Keys.Enter);
            Session.Party.PartyCredits = 123;
            Leader.TilePosition = new Point(15, 16);
            Hold(Keys.Left, 1);
            Assert.NotNull(Session.SaveSession(device, TileEngine.Map.Savepoints[0], "save0.sav"));

            LoadFirstSlot();
            WhileLoading();
            Assert.Equal("Town", Path.GetFileName(TileEngine.Map.AssetName));
            Assert.Equal(new Point(15, 16), Leader.TilePosition);
            Assert.Equal(Direction.West, Leader.Direction);
            Assert.Equal(new[] { "Savion", "Ashley", "Rita" }, Session.Party.ActivePlayers.Select(p => p.Name));
            Assert.Equal(new[] { "Medkit 2", "Forest Key 1" }, Session.Party.Inventory.Select(e => e.Content.Name + " " + e.Count));
            Assert.Equal(123, Session.Party.PartyCredits);
            Assert.Empty(TileEngine.Map.ChestEntries);
        }

        [Fact]
        public void PartyWideSkillTreeBoostsAreLoadedWithTheGame()
        {
            // Abilities, Savion: the first two Vigor entries, the second boosting everyone's health.
            Press(Keys.Escape, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Enter);
            Press(Keys.Right, Keys.Right, Keys.Enter, Keys.Escape, Keys.Escape);
            StatisticsValue[] saved = Session.Party.AllPlayers.Select(p => p.CharacterStatistics).ToArray();
            Assert.NotNull(Session.SaveSession(device, TileEngine.Map.Savepoints[0], "save0.sav"));

            LoadFirstSlot();
            WhileLoading();
            Assert.Equal(saved, Session.Party.AllPlayers.Select(p => p.CharacterStatistics));
        }

        [Fact]
        public void NewGamePlusKeepsThePartyAndDropsKeyItems()
        {
            Item keyItem = new Item { Name = "Badge", AssetName = @"Gear\Items\Badge" };
            Session.Party.AddToInventory(keyItem, 1);
            Session.Party.ActivePlayers[0].CharacterLevel = 7;
            SavepointEntry savepoint = TileEngine.Map.Savepoints[0];
            savepoint.Savepoint.NewGamePlus = true;

            SaveGameData save = Session.SaveSession(device, savepoint, "save0.sav");
            Assert.True(save.NewGame);
            Assert.Equal(1, save.TimesGameFinished);
            Assert.Equal(7, save.Party.activePlayers[0].characterLevel);
            Assert.DoesNotContain(save.Party.inventory, item => item.ContentName == @"Items\Badge");

            LoadFirstSlot();
            Assert.IsType<NewGamePlusMenu>(game.Top);
            Press(Keys.Down);
            Press(Keys.Enter);
            WhileLoading();
            Assert.Equal("Galaxy", Session.GameMode.Name);
            Assert.Equal(7, Session.Party.ActivePlayers[0].CharacterLevel);
            Assert.Equal(1, Session.TimesGameFinished);
        }
    }
}
