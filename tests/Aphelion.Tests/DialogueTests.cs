/*
 * Drives dialogues, cutscenes and a store through the shared game's real screen stack. Each test
 * builds a dialogue or store in code and pushes its screen. It then advances frames and key
 * presses. Finally it asserts on the session's party, inventory, credits, saved NPC positions and
 * topmost screen. Medkit helpers load entries from the session content and count them in the party
 * inventory, so the effects show up as whole item counts.
 */
using System;
using System.Linq;
using Aphelion;
using AphelionData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Aphelion.Tests
{
    /// <summary>
    /// Dialogues, cutscenes and the shop in a new game started from the title screen.
    /// </summary>
    [Collection("Game")]
    public class DialogueTests : NewGameTests
    {
        public DialogueTests(GameFixture game)
            : base(game)
        {
        }

        void Click(Vector2 at)
        {
            // A press then a release at the same point, as MouseState button 0 is
            // ButtonState.Released, makes one click. The frames after it let the screens act on
            // it.
            game.Frame(new MouseState((int)at.X, (int)at.Y, 0, ButtonState.Pressed, 0, 0, 0, 0));
            game.Frame(new MouseState((int)at.X, (int)at.Y, 0, 0, 0, 0, 0, 0));
            Frames(2);
        }

        static ContentEntry<Gear> Medkits(int count)
        {
            // The entry must load its content before a dialogue or inventory can use it. "Gear" is
            // the content folder the entry loads from.
            ContentEntry<Gear> entry = new ContentEntry<Gear> { ContentName = @"Items\Medkit", Count = count };
            entry.LoadContent(Session.SessionContent, "Gear");
            return entry;
        }

        static int MedkitCount
        {
            // Returns 0 when the party holds no medkit entry at all.
            get { ContentEntry<Gear> e = Session.Party.InventoryFind(g => g.Content.Name == "Medkit"); return e == null ? 0 : e.Count; }
        }

        /// <summary>
        /// Opens a store selling medkits at this buy multiplier, with these credits, and its
        /// how-many prompt for the first item of the buy list.
        /// </summary>
        void BuyMedkits(float buyMultiplier, int credits)
        {
            // The store sells only medkits and buys at half price. Its buy multiplier scales the
            // medkit price, so 0 makes them free.
            Store store = new Store { BuyMultiplier = buyMultiplier, SellMultiplier = 0.5f };
            store.GearContentNames.Add(@"Items\Medkit");
            store.LoadContent(Session.SessionContent);
            Session.Party.PartyCredits = credits;
            Session.EncounterStore(new MapEntry<Store> { Content = store });
            Frames(2);

            // The first Enter is expected to open the buy list and the second to pick its first
            // item. The assertion confirms the how-many prompt is on top.
            Press(Keys.Enter);
            Press(Keys.Enter);
            Assert.IsType<BuyHowManyScreen>(game.Top);
        }

        [Fact]
        public void DialogueGivesAndTakesItemsAndChangesTheParty()
        {
            Dialogue dialogue = new Dialogue();
            // The first entry gives 3 medkits as soon as it shows. The second takes one back and
            // moves Delith into the party and Rita out of it.
            dialogue.DialogueList.Add(new DialogueEntry { Text = "a", ItemToAdd = Medkits(3) });
            DialogueEntry second = new DialogueEntry { Text = "b", ItemToRemove = Medkits(1) };
            second.MovementEntries.Add(new MovementEntry { CharacterName = "Delith", AddToParty = true });
            second.MovementEntries.Add(new MovementEntry { CharacterName = "Rita", RemoveFromParty = true });
            dialogue.DialogueList.Add(second);
            // The party does not hold "Forest Key", so the test expects this entry to add no
            // medkits and the count to stay at 2.
            dialogue.DialogueList.Add(new DialogueEntry { Text = "c", RequiredItem = "Forest Key", ItemToAdd = Medkits(5) });
            dialogue.LoadContent(Session.SessionContent);
            game.ScreenManager.AddScreen(new CutsceneScreen(dialogue));
            Frames(2);
            Assert.Equal(3, MedkitCount);

            Press(Keys.Enter);
            Assert.Equal(2, MedkitCount);
            // After the second entry the active party is Savion, Ashley and Drake. Delith joins as
            // the only inactive member, and Rita is the only one outside the party.
            Assert.Equal(new[] { "Savion", "Ashley", "Drake" }, Session.Party.ActivePlayers.Select(p => p.Name));
            Assert.Equal("Delith", Assert.Single(Session.Party.InactivePlayers).Name);
            Assert.Equal("Rita", Assert.Single(Session.Party.PlayersNotInParty).Name);

            Press(Keys.Enter);
            Frames(2);
            Assert.Equal(2, MedkitCount);
            Assert.Same(Session.GameplayScreen, game.Top);
        }

        [Fact]
        public void JumpedToDialogueRunsItsFirstEntryOnce()
        {
            Dialogue dialogue = new Dialogue();
            // The entry continues on its own after one frame and jumps to the map's "TerminalOff"
            // dialogue. A count of exactly one medkit after four frames means that dialogue's
            // first entry took effect once.
            dialogue.DialogueList.Add(new DialogueEntry { AutoContinue = 1, JumpToDialogue = "TerminalOff" });
            dialogue.LoadContent(Session.SessionContent);
            game.ScreenManager.AddScreen(new CutsceneScreen(dialogue));
            Frames(4);
            Assert.Equal(1, MedkitCount);
        }

        [Fact]
        public void ReturnToMainMenuEndsTheSession()
        {
            Dialogue dialogue = new Dialogue();
            dialogue.DialogueList.Add(new DialogueEntry { Text = "end", ReturnToMainMenu = true });
            dialogue.LoadContent(Session.SessionContent);
            game.ScreenManager.AddScreen(new CutsceneScreen(dialogue));
            Frames(2);
            Press(Keys.Enter);
            // Ending on this entry closes the session and leaves the main menu as the only screen.
            Assert.False(Session.IsActive);
            Assert.IsType<MainMenuScreen>(Assert.Single(game.ScreenManager.GetScreens()));
        }

        [Fact]
        public void SpawnOnAnotherMapIsRecordedOnceUnderThatMapsName()
        {
            Dialogue dialogue = new Dialogue();
            foreach (int x in new[] { 4, 6 })
            {
                DialogueEntry entry = new DialogueEntry { Text = "s" };
                // Both entries spawn Guard on the Forest map, first at (4,4) and then at (6,4).
                entry.MovementEntries.Add(new MovementEntry { CharacterName = "Guard", OnMap = "Forest", SpawnMapPosition = new Point(x, 4) });
                dialogue.DialogueList.Add(entry);
            }
            // Guard is removed from the current map first, so the test sees only the records the
            // spawn entries leave for Forest.
            TileEngine.Map.NpcPositions.RemoveAll(p => p.CharacterName == "Guard");
            dialogue.LoadContent(Session.SessionContent);
            game.ScreenManager.AddScreen(new CutsceneScreen(dialogue));
            Frames(2);
            Press(Keys.Enter);

            // Two spawns of the same character on the same map leave one record holding the later
            // position, (6,4). The map is stored as the content path Maps/Forest, built with the
            // platform's path separator.
            NpcPlayerPositionSaveData record = Assert.Single(Session.PreviousNpcPositions);
            Assert.Equal(System.IO.Path.Combine("Maps", "Forest"), record.MapContentName);
            Assert.Equal(new Point(6, 4), record.TilePosition);
        }

        [Fact]
        public void CutsceneEventRunsItsStatesToTheEnd()
        {
            Cutscene cutscene = TileEngine.Map.Cutscenes.Find(c => c.Name == "TownOmen");
            // Walking left from (9,12) for eight frames triggers the TownOmen cutscene. Its event
            // is expected to be used up, leaving the map's event list empty.
            Leader.TilePosition = new Point(9, 12);
            Hold(Keys.Left, 8);
            Assert.IsType<CutsceneScreen>(game.Top);
            Assert.Empty(TileEngine.Map.CutsceneEvents);

            string states = "";
            // The 400-frame cap ends the loop even if the cutscene never finishes, so the
            // assertions fail instead of the test hanging. Enter is sent on every fourth frame,
            // and only while a dialogue is on the stack.
            for (int i = 0; i < 400 && game.Top is CutsceneScreen; i++)
            {
                if (cutscene.CurrentState != null && !states.EndsWith(cutscene.CurrentState.Name))
                    states += " " + cutscene.CurrentState.Name;
                Frames(1, i % 4 == 0 && cutscene.DialogueStack.Count > 0 ? new[] { Keys.Enter } : new Keys[0]);
            }
            // A state name is recorded only when it differs from the last one appended, and each
            // starts with a space. So the string lists each state once, in order, with a leading
            // space.
            Assert.Equal(" Darken Sky Talk Flash Clear", states);
            Assert.True(cutscene.Finished);
            Assert.Same(Session.GameplayScreen, game.Top);
        }

        [Fact]
        public void CutsceneImagesKeepTheirOrderAndATurnBackEnds()
        {
            // Images of equal level are drawn in the order they are listed.
            Texture2D pixel = new Texture2D(game.Game.GraphicsDevice, 1, 1);
            // Black and White get sprites with a 1x1 texture so the engine has something to draw.
            Cutscene layers = new Cutscene { Black = new Image { Sprite = new AnimatingSprite { Texture = pixel } }, White = new Image { Sprite = new AnimatingSprite { Texture = pixel } } };
            for (int i = 0; i < 40; i++)
                layers.Images.Add(new Image { Name = "image " + i, Level = i % 2 });
            // OrderBy is a stable sort, so byLevel lists the level 0 images (even i) first and
            // then the level 1 images, each group in insertion order. Draw is expected to leave
            // Images in exactly that order.
            Image[] byLevel = layers.Images.OrderBy(image => image.Level).ToArray();
            game.ScreenManager.SpriteBatch.Begin();
            CutsceneEngine.Draw(layers, false, game.ScreenManager.SpriteBatch, new GameTime());
            game.ScreenManager.SpriteBatch.End();
            Assert.Equal(byLevel, layers.Images);

            // The omen's ring turns back half a turn and the cutscene ends.
            Cutscene cutscene = TileEngine.Map.Cutscenes.Find(c => c.Name == "TownOmen");
            // The ring sits several levels deep in TownOmen. The path goes through state 1, its
            // second sub-cutscene, and that cutscene's first state and first sub-cutscene.
            Cutscene ring = cutscene.States[1].Cutscenes[1].States[0].Cutscenes[0];
            ring.RotationAngle = -180;
            Leader.TilePosition = new Point(9, 12);
            Hold(Keys.Left, 8);
            for (int i = 0; i < 400 && game.Top is CutsceneScreen; i++)
                Frames(1, i % 4 == 0 ? new[] { Keys.Enter } : new Keys[0]);
            Assert.True(cutscene.Finished);
            // RotationAngle is given in degrees and the image's Rotation is read in radians: -180
            // degrees becomes -Pi, compared to three decimals.
            Assert.Equal(-MathHelper.Pi, cutscene.Images.Find(image => image.Name == ring.ImageName).Rotation, 3);
        }

        [Fact]
        public void AFreeItemIsTakenWithNoCredits()
        {
            // At a multiplier of 0 the medkit costs nothing, so confirming with no credits still
            // adds one.
            BuyMedkits(0, 0);
            Press(Keys.Enter);
            Assert.Equal(1, MedkitCount);
        }

        [Fact]
        public void PurchaseAndSaleChangeCreditsAndInventoryByTheListedPrices()
        {
            // With the multiplier at 1.02 and 80 credits, the two Ups set the amount that Enter
            // then buys. The result is two medkits that use up all 80 credits, 40 each.
            BuyMedkits(1.02f, 80);
            Press(Keys.Up);
            Press(Keys.Up);
            Press(Keys.Enter);
            Assert.Equal(0, Session.Party.PartyCredits);
            Assert.Equal(2, MedkitCount);

            // Escape leaves the prompt, Right switches to the sell list, and the two Enters open
            // the how-many prompt for the medkit.
            Press(Keys.Escape);
            Press(Keys.Right);
            Press(Keys.Enter);
            Press(Keys.Enter);
            Assert.IsType<SellHowManyScreen>(game.Top);
            // A click at (100,100) is expected to do nothing, leaving the prompt open.
            Click(new Vector2(100, 100));
            Assert.IsType<SellHowManyScreen>(game.Top);
            // This click completes the sale: one medkit leaves, and credits rise from 0 to 20 at
            // the 0.5 sell multiplier.
            Click(new Vector2(539, 566));
            Assert.Equal(20, Session.Party.PartyCredits);
            Assert.Equal(1, MedkitCount);
        }
    }
}
