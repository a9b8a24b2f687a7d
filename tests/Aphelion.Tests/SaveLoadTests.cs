/*
 * Saves a running game to a temporary folder, loads it back through the load menu and checks that
 * map, leader position and facing, party, inventory, credits, looted chests and skill-tree boosts
 * come back as saved. Each test starts from a new game set up by the base class, then the
 * constructor empties the save folder, sets APHELION_SAVE_DIR to it and takes a storage device
 * that both SaveSession and SaveLoadMenu are given. Every load goes through LoadFirstSlot, and
 * WhileLoading then waits out the loading screen before the asserts. One test turns save-data
 * records straight into player positions, with no running game.
 */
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
        /// <summary>
        /// The device from the selector in the constructor; saves are written with it and the load
        /// menu lists slots from it.
        /// </summary>
        readonly StorageDevice device;

        public SaveLoadTests(GameFixture game)
            : base(game)
        {
            // The folder is deleted first so that a slot written by an earlier run cannot show up
            // as the first slot.
            string folder = Path.Combine(Path.GetTempPath(), "aphelion-save-test");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Environment.SetEnvironmentVariable("APHELION_SAVE_DIR", folder);
            // Begin and End are called back to back with no callback, so the selector's result is
            // taken at once.
            device = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(null, null));
        }

        /// <summary>
        /// Opens the load menu as Continue does and picks the first slot.
        /// </summary>
        void LoadFirstSlot()
        {
            // The running session is ended first, after its loading threads finish, so the load
            // starts with no session active, as it would from the title screen.
            EndSession();
            game.Clear();
            game.ScreenManager.AddScreen(new SaveLoadMenu(device));
            Press(Keys.Enter);
        }

        [Fact]
        public void SavedGameIsContinuedWhereItWasSaved()
        {
            // Same steps as the chest test: from (13,12), Up faces the chest, the first Enter
            // opens it and the second takes its gear.
            Leader.TilePosition = new Point(13, 12);
            Hold(Keys.Up, 3);
            Press(Keys.Enter);
            Press(Keys.Enter);
            Session.Party.PartyCredits = 123;
            // Holding Left for a single frame only turns the leader, so the saved tile stays
            // (15,16) and the saved facing is West, as asserted after loading.
            Leader.TilePosition = new Point(15, 16);
            Hold(Keys.Left, 1);
            // A null result would mean the save failed; the first savepoint of the map is recorded
            // with it.
            Assert.NotNull(Session.SaveSession(device, TileEngine.Map.Savepoints[0], "save0.sav"));
            // A damaged save in another slot leaves that slot empty.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("APHELION_SAVE_DIR"), Session.SaveGameContainerName, "save1.sav"), "damaged");

            LoadFirstSlot();
            WhileLoading();
            Assert.Equal("Town", Path.GetFileName(TileEngine.Map.AssetName));
            Assert.Equal(new Point(15, 16), Leader.TilePosition);
            Assert.Equal(Direction.West, Leader.Direction);
            Assert.Equal(new[] { "Savion", "Ashley", "Rita" }, Session.Party.ActivePlayers.Select(p => p.Name));
            Assert.Equal(new[] { "Medkit 2", "Forest Key 1" }, Session.Party.Inventory.Select(e => e.Content.Name + " " + e.Count));
            Assert.Equal(123, Session.Party.PartyCredits);
            // The chest looted before saving must still be gone, so looted chests are part of the
            // save.
            Assert.Empty(TileEngine.Map.ChestEntries);
        }

        [Fact]
        public void PartyWideSkillTreeBoostsAreLoadedWithTheGame()
        {
            // Abilities, Savion: the first two Vigor entries, the second boosting everyone's health.
            Press(Keys.Escape, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Enter);
            // Escape closes the menus and returns to the map before saving.
            Press(Keys.Right, Keys.Right, Keys.Enter, Keys.Escape, Keys.Escape);
            // Stats of every player are kept, not only the active ones, so the party-wide boost is
            // checked on members outside the active party too.
            StatisticsValue[] saved = Session.Party.AllPlayers.Select(p => p.CharacterStatistics).ToArray();
            Assert.NotNull(Session.SaveSession(device, TileEngine.Map.Savepoints[0], "save0.sav"));

            LoadFirstSlot();
            WhileLoading();
            Assert.Equal(saved, Session.Party.AllPlayers.Select(p => p.CharacterStatistics));
        }

        [Fact]
        public void SavedSpritesBecomeTheCharactersSprites()
        {
            PlayerPosition position = new PlayerPosition();
            // With saved index 0 the expected sprite is WalkingSprites[0], and with -1 it is
            // WalkingSprite; each character is first set to the other one, so the asserts only
            // pass if loading replaced it.
            foreach (int saved in new[] { 0, -1 })
            {
                Character[] characters = new Character[3];
                for (int i = 0; i < 3; i++)
                {
                    characters[i] = new Character { WalkingSprite = new AnimatingSprite(), WalkingSprites = { new AnimatingSprite() } };
                    characters[i].CurrentWalkingSprite = characters[i].CustomWalkingSprite = saved == 0 ? characters[i].WalkingSprite : characters[i].WalkingSprites[0];
                }
                // The three save-data kinds get the same position and indexes, so all three must
                // map the index to a sprite the same way.
                new PlayerPositionSaveData(position, saved, saved, null).ToPlayerPosition(null, characters[0]);
                new NpcPlayerPositionSaveData(position, @"Maps\Town", saved, saved, null).ToPlayerPosition(null, characters[1]);
                new ExtendedPlayerPositionSaveData(position, saved, saved, null).ToPlayerPosition(null, characters[2]);
                foreach (Character character in characters)
                {
                    AnimatingSprite expected = saved == 0 ? character.WalkingSprites[0] : character.WalkingSprite;
                    Assert.Same(expected, character.CustomWalkingSprite);
                    Assert.Same(expected, character.CurrentWalkingSprite);
                }
            }
        }

        [Fact]
        public void NewGamePlusKeepsThePartyAndDropsKeyItems()
        {
            // The item's asset path is under Gear, but the saved inventory names content without
            // that prefix, which is why the check below looks for Items\Badge.
            Item keyItem = new Item { Name = "Badge", AssetName = @"Gear\Items\Badge" };
            Session.Party.AddToInventory(keyItem, 1);
            Session.Party.ActivePlayers[0].CharacterLevel = 7;
            SavepointEntry savepoint = TileEngine.Map.Savepoints[0];
            // A New Game Plus savepoint makes the save record a finished game: NewGame true and
            // TimesGameFinished 1, with levels kept but key items dropped.
            savepoint.Savepoint.NewGamePlus = true;
            // Rita, a starting member, has left the party: she is kept, once.
            Player rita = Session.Party.ActivePlayers[2];
            Session.Party.ActivePlayers.Remove(rita);
            Session.Party.PlayersNotInParty.Add(rita);

            SaveGameData save = Session.SaveSession(device, savepoint, "save0.sav");
            // Rita is a starting member now listed outside the party, and she must appear exactly
            // once across the three saved lists.
            Assert.Single(save.Party.activePlayers.Concat(save.Party.inactivePlayers).Concat(save.Party.playersNotInParty), p => p.assetName.EndsWith("Rita"));
            Assert.True(save.NewGame);
            Assert.Equal(1, save.TimesGameFinished);
            Assert.Equal(7, save.Party.activePlayers[0].characterLevel);
            Assert.DoesNotContain(save.Party.inventory, item => item.ContentName == @"Items\Badge");

            LoadFirstSlot();
            // A finished-game save opens the New Game Plus menu instead of going straight to
            // loading.
            Assert.IsType<NewGamePlusMenu>(game.Top);
            // Down then Enter picks the second entry, which starts the Galaxy mode asserted below.
            Press(Keys.Down);
            Press(Keys.Enter);
            WhileLoading();
            Assert.Equal("Galaxy", Session.GameMode.Name);
            Assert.Equal(7, Session.Party.ActivePlayers[0].CharacterLevel);
            Assert.Equal(1, Session.TimesGameFinished);
        }
    }
}
