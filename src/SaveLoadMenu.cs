/*
 * Shows a save and load screen with twenty slots read from the game's storage container.
 * Construction opens the container asynchronously and blocks until the callback has read the slot
 * files, added one menu entry per slot and set the initialized flag. Given a savepoint entry, the
 * screen saves: choosing a slot opens a ConfirmMenu, and yes writes the session to that slot and
 * rebuilds its entry. Without one, it loads: choosing a filled slot removes every screen and
 * starts gameplay from that data. Each entry's Description carries the slot's details as
 * newline-separated fields, and Draw splits them back out, with portraits looked up by player
 * asset name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Threading;

using AphelionData;

namespace Aphelion
{
    class SaveLoadMenu : ListMenu
    {
        /// <summary>
        /// These offsets are relative to a slot's top-left corner, which Draw gets by subtracting
        /// descriptionRelPosition from the entry's position.
        /// </summary>
        private static readonly Vector2 descriptionRelPosition = new Vector2(28, 7);
        private static readonly Vector2 levelRelPosition = new Vector2(280, 7);
        private static readonly Vector2 saveSlotNumberRelPosition = new Vector2(411, 7);
        private static readonly Vector2 timesGameFinishedRelPosition = new Vector2(62, 46);
        private static readonly Vector2 timePlayedRelPosition = new Vector2(62, 87);
        private static readonly Vector2 creditsRelPosition = new Vector2(330, 87);
        private static readonly Vector2 firstPortraitRelPosition = new Vector2(455, 12);
        private static readonly Vector2 offsetToNextPortrait = new Vector2(97, 0);
        private static readonly Vector2 saveConfirmRelPosition = new Vector2(711, 65);
        /// <summary>
        /// 124 pixels between slots, matching the spacing of the four tab positions from 138 down
        /// to 510.
        /// </summary>
        private static readonly Vector2 offsetToNextSlot = new Vector2(0, 124);
        private static readonly Vector2 titlePosition = new Vector2(1000, 77);
        private static readonly Vector2 scrollPosition = new Vector2(1070, 139);
        private static readonly Vector2 saveTab1Position = new Vector2(222, 138);
        private static readonly Vector2 saveTab2Position = new Vector2(222, 262);
        private static readonly Vector2 saveTab3Position = new Vector2(222, 386);
        private static readonly Vector2 saveTab4Position = new Vector2(222, 510);
        private static readonly Vector2 saveTabsSize = new Vector2(848, 488);
        private static readonly Vector2 saveTabSize = new Vector2(848, 116);
        /// <summary>
        /// Slot i maps to baseFilename + i + extension, so slot 0 is save0.sav and the last slot is
        /// save19.sav.
        /// </summary>
        private static readonly int maxNumberOfSaves = 20;
        private static readonly string baseFilename = "save";
        private static readonly string extension = ".sav";

        private Cutscene backgroundCutscene;

        private Texture2D titleTexture;
        private Texture2D scrollTexture;
        private Texture2D tabTexture;
        private Texture2D confirm;

        private StorageDevice device;
        private SavepointEntry spEntry;
        /// <summary>
        /// Null both for an empty slot and for a highlighted position past the end of the array.
        /// </summary>
        private SaveGameData currentSavegame
        {
            get
            {
                if (menuList.HighlightedEntryPosition < existingSavegames.Length)
                    return existingSavegames[menuList.HighlightedEntryPosition];
                else
                    return null;
            }
        }
        private SaveGameData[] existingSavegames;
        /// <summary>
        /// Keyed by player asset name; Draw indexes it directly, so each name written into a
        /// description must have been added in LoadContent.
        /// </summary>
        private Dictionary<string, Texture2D> portraits = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Set by the container callback as its last step; initialize spins until then.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Supplying a savepoint entry puts the screen in save mode; the other constructor gives
        /// load mode.
        /// </summary>
        public SaveLoadMenu(StorageDevice device, SavepointEntry spEntry)
        {
            if (spEntry == null)
                throw new ArgumentNullException("spEntry");

            if (device == null)
                throw new ArgumentNullException("device");

            this.spEntry = spEntry;
            // With no transition-off time the screen leaves at once, e.g. when a load removes
            // every screen.
            TransitionOffTime = TimeSpan.Zero;
            this.device = device;

            initialize();
        }

        public SaveLoadMenu(StorageDevice device)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            spEntry = null;
            TransitionOffTime = TimeSpan.Zero;
            this.device = device;

            initialize();
        }

        private StorageContainer container;
        private void initialize()
        {
            // make save slots
            menuList = new ScrollableListComponent(Fonts.DescriptionFont, 4);
            menuList.Position = saveTab1Position;
            menuList.Size = saveTabsSize;
            // Any exception from starting the open is rethrown as ArgumentNullException carrying
            // the original message.
            try { device.BeginOpenContainer(Session.SaveGameContainerName, new AsyncCallback(openContainer), "container"); }
            catch (Exception e) { throw new ArgumentNullException("device or container", e.Message); }
            
            // wait to make sure saves have been loaded
            while (!initialized)
                Thread.Sleep(0); // give away our timeslice
        }

        /// <summary>
        /// Callback for BeginOpenContainer. Slot i maps to file "save" + i + ".sav" for i from 0 to
        /// 19; a missing or unreadable file leaves the slot null, and initialized is set only after
        /// every entry is added.
        /// </summary>
        void openContainer(IAsyncResult result)
        {
            // Runs when the open completes; the constructor is still waiting on initialized
            // meanwhile.
            container = device.EndOpenContainer(result);

            // load all existing saves in the savegame directory.
            existingSavegames = new SaveGameData[maxNumberOfSaves];
            ICollection<string> filenames = container.GetFileNames();
            for (int i = 0; i < maxNumberOfSaves; i++)
            {
                string saveName = baseFilename + i + extension;
                if (filenames.Contains(saveName))
                {
                    // Read the data from the file.
                    Stream saveFile = container.OpenFile(saveName, FileMode.Open);
                    // XmlSerializer reports a malformed file as InvalidOperationException, which
                    // leaves that slot empty; the finally closes the stream in either case.
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                        existingSavegames[i] = serializer.Deserialize(saveFile) as SaveGameData;
                    }
                    catch (InvalidOperationException)
                    {
                        existingSavegames[i] = null;
                    }
                    finally
                    {
                        saveFile.Close();
                    }
                }
                else
                {
                    existingSavegames[i] = null;
                }
            }
            // Every save is now in memory, so the container can be released before the entries are
            // built.
            container.Dispose();
            // show description
            for (int i = 0; i < existingSavegames.Length; i++)
            {
                MenuEntry entry = new MenuEntry("");
                setUpMenuEntryDescription(entry, i);
                entry.Font = Fonts.DescriptionFont;
                entry.Selected += new EventHandler<EventArgs>(SaveSlotSelected);
                // Slot i sits at (28, 7 + 124 × i); slot 2, for example, is at (28, 255), and its
                // mouse area starts 3 pixels up and left of the tab.
                entry.Position = descriptionRelPosition + offsetToNextSlot * i;
                entry.MouseOverPosition = new Vector2(-3, -3) + offsetToNextSlot * i;
                entry.MouseOverSize = saveTabSize;
                menuList.AddToMenuEntries(entry);
            }
            // Set only after all twenty entries exist, so the constructor never returns with a
            // partly filled list.
            initialized = true;
        }
        /// <summary>
        /// Text is the save's description or "Empty", and ShortDescription is the 1-based slot
        /// number. Description holds level, play time, times finished and gold, followed by up to
        /// four player asset names. Description is reset first so a rewritten slot does not append
        /// to its old text.
        /// </summary>
        private void setUpMenuEntryDescription(MenuEntry entry, int i)
        {
            SaveGameData savedata = existingSavegames[i];
            entry.Text = (savedata == null)? "Empty" : savedata.Description;
            entry.ShortDescription = (i + 1).ToString();
            entry.Description = "";

            if (savedata != null)
            {
                // Requires at least one active player in the saved party.
                entry.Description += "Lvl. " + savedata.Party.activePlayers[0].characterLevel + "\n";

                // Pads each part to two digits, so 1 h 5 min 9 s gives 01:05:09; values over 99
                // print in full.
                string hrs = savedata.HoursPlayed.ToString().PadLeft(2, '0');
                string mins = savedata.MinutesPlayed.ToString().PadLeft(2, '0');
                string sec = savedata.SecondsPlayed.ToString().PadLeft(2, '0');
                entry.Description += hrs + ":" + mins + ":" + sec + "\n";
                entry.Description += savedata.TimesGameFinished + "\n";
                // No trailing newline here, because each name below begins with its own.
                entry.Description += savedata.Party.partyGold;
                // At most four names, with active players first: three active and two inactive
                // give the three active names and the first inactive one.
                for (int n = 0; n < savedata.Party.activePlayers.Count + savedata.Party.inactivePlayers.Count && n < 4; n++)
                {
                    PlayerSaveData data;
                    if (n < savedata.Party.activePlayers.Count)
                        data = savedata.Party.activePlayers[n];
                    else
                        data = savedata.Party.inactivePlayers[n - savedata.Party.activePlayers.Count];
                    entry.Description += "\n" + data.assetName;
                }
            }
        }

        public override void LoadContent()
        {
            ContentManager content = this.ScreenManager.MainMenuContent;
            // The save point entry also decides which title image is shown.
            if (spEntry != null)
                titleTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\save_load_menu\\save", content));
            else
                titleTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\save_load_menu\\load", content));
            scrollTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\save_load_menu\\save_scroll", content));
            tabTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\save_load_menu\\save_tab", content));
            confirm = content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\save_load_menu\\save_confirm", content));

            // Portraits from the running session go in first; names from save data are added only
            // when not already present.
            if (Session.IsActive)
            {
                foreach (Player player in Session.Party.ActivePlayers)
                    if (!portraits.ContainsKey(player.AssetName))
                        portraits[player.AssetName] = player.MenuPortraitTexture;
                foreach (Player player in Session.Party.InactivePlayers)
                    if (!portraits.ContainsKey(player.AssetName))
                        portraits[player.AssetName] = player.MenuPortraitTexture;
            }
            foreach (SaveGameData savedata in existingSavegames)
            {
                if (savedata != null)
                {
                    foreach (PlayerSaveData playerData in savedata.Party.activePlayers)
                    {
                        Player player = content.Load<Player>(playerData.assetName);
                        if (!portraits.ContainsKey(playerData.assetName))
                            portraits[playerData.assetName] = content.Load<Texture2D>(Path.Combine("Textures\\Menus\\",player.MenuPortraitTextureName));
                    }
                    foreach (PlayerSaveData playerData in savedata.Party.inactivePlayers)
                    {
                        Player player = content.Load<Player>(playerData.assetName);
                        if (!portraits.ContainsKey(playerData.assetName))
                            portraits[playerData.assetName] = content.Load<Texture2D>(Path.Combine("Textures\\Menus\\", player.MenuPortraitTextureName));
                    }
                }
            }

            // The menu background is a looping cutscene, and the engine gets solid 32×32 black and
            // white textures built here.
            backgroundCutscene = content.Load<Cutscene>(Localization.GetLocalizedAssetName("Cutscenes\\MenuBackground", content));
            backgroundCutscene.LoadContent(content);
            
            // set up cutscene engine
            const int width = 32;
            const int height = 32;
            Texture2D blanktexture = new Texture2D(this.ScreenManager.GraphicsDevice, width, height);
            Color[] blank = new Color[height * width];
            // black
            Color blankColor = new Color(0, 0, 0, 255);

            Texture2D whitetexture = new Texture2D(this.ScreenManager.GraphicsDevice, width, height);
            Color[] whitecolors = new Color[height * width];
            Color whiteColor = new Color(255, 255, 255, 255);
            // One loop fills both colour arrays because they have the same size.
            for (int i = 0; i < blank.Length; i++)
            {
                blank[i] = blankColor;
                whitecolors[i] = whiteColor;
            }
            blanktexture.SetData(blank);
            CutsceneEngine.BlackTexture = blanktexture;
            whitetexture.SetData(whitecolors);
            CutsceneEngine.WhiteTexture = whitetexture;
            CutsceneEngine.Initialize(backgroundCutscene, true);

            base.LoadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            CutsceneEngine.Update(backgroundCutscene, gameTime);

            if (device == null)
                ExitScreen();

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        #region Saving procedure

        /// <summary>
        /// Raised by a slot entry, either by keyboard select or by a click on its mouse area.
        /// </summary>
        private void SaveSlotSelected(object sender, EventArgs e)
        {
            if (spEntry != null)
            {
                // The popup goes at the slot's top-left plus (711, 65); for slot 0 at list
                // position (222, 138) that is (933, 203).
                this.ScreenManager.AddScreen(new ConfirmMenu(new EventHandler<EventArgs>(SaveGameConfirm),
                    menuList.Position + menuList.HighlightedMenuEntry.Position - descriptionRelPosition + saveConfirmRelPosition, confirm));
            }
            else
            {
                // Load procedure
                try
                {
                    // In load mode an empty slot does nothing.
                    if (currentSavegame != null)
                    {
                        // Every screen is removed before gameplay starts; any exception on the way
                        // drops back to a fresh main menu instead.
                        ExitScreen();
                        foreach (GameScreen screen in ScreenManager.GetScreens())
                        {
                            ScreenManager.RemoveScreen(screen);
                        }
                        if (currentSavegame.NewGame)
                        {
                            // A save flagged as a new game first asks for a mode through
                            // NewGamePlusMenu, then loads with that choice instead of the saved
                            // one.
                            ScreenManager.AddScreen(new NewGamePlusMenu((mode) =>
                            {
                                LoadingScreen.Load(ScreenManager, new GameplayScreen(currentSavegame, mode));
                            }));
                        }
                        else
                            LoadingScreen.Load(ScreenManager, new GameplayScreen(currentSavegame, currentSavegame.GameMode));
                    }
                }
                catch (Exception)
                {
                    ExitScreen();
                    ScreenManager.AddScreen(new MainMenuScreen());

                }
            }
        }

        /// <summary>
        /// Writes the session to the highlighted slot's file, e.g. slot 3 to save3.sav. The array
        /// keeps its old data unless SaveSession returns a result, and the entry text is then
        /// rebuilt from the array.
        /// </summary>
        private void SaveGameConfirm(object sender, EventArgs e)
        {
            int selected = menuList.HighlightedEntryPosition;
            string filename = baseFilename + selected + extension;
            SaveGameData savedata = Session.SaveSession(device, spEntry, filename);
            if (savedata != null)
                existingSavegames[selected] = savedata;
            setUpMenuEntryDescription(menuList.GetMenuEntry(selected), selected);
            setUpMenuEntryDescription(menuList.HighlightedMenuEntry, selected);
            AudioManager.PlayCue("MenuSave");
        }
        #endregion

        /// <summary>
        /// Layers, back to front: the background cutscene, the title and scroll images, the four
        /// tab backgrounds, the menu entries, then each visible slot's details.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            // Draw backgroundcutscene
            CutsceneEngine.Draw(backgroundCutscene, spriteBatch, gameTime);

            spriteBatch.Draw(titleTexture, titlePosition, Color.White);
            spriteBatch.Draw(scrollTexture, scrollPosition, Color.White);

            spriteBatch.Draw(tabTexture, saveTab1Position, Color.White);
            spriteBatch.Draw(tabTexture, saveTab2Position, Color.White);
            spriteBatch.Draw(tabTexture, saveTab3Position, Color.White);
            spriteBatch.Draw(tabTexture, saveTab4Position, Color.White);

            // Draw menuentries first, they go behind the description
            menuList.Draw(spriteBatch, gameTime);

            // Only visible entries are drawn; row indexes MenuEntries, which holds the visible page
            // rather than all twenty slots.
            for (int i = menuList.CurrentListStartPosition; i < menuList.CurrentListStartPosition + menuList.MenuEntries.Count; i++)
            {
                int row = i - menuList.CurrentListStartPosition;
                Vector2 savePosition = menuList.Position + menuList.MenuEntries[row].Position - descriptionRelPosition;
                string[] data = menuList.MenuEntries[row].Description.Split('\n');
                // More than four fields only occurs for a filled slot: four detail lines plus at
                // least one name. An empty slot's blank Description splits into a single field.
                if (data.Length > 4)
                {
                    spriteBatch.DrawString(Fonts.DescriptionFont, data[0], savePosition + levelRelPosition,
                    Color.White);
                    spriteBatch.DrawString(Fonts.DescriptionFont, data[1], savePosition + timePlayedRelPosition,
                        Color.White);
                    spriteBatch.DrawString(Fonts.DescriptionFont, data[2], savePosition + timesGameFinishedRelPosition,
                        Color.White);
                    spriteBatch.DrawString(Fonts.DescriptionFont, data[3], savePosition + creditsRelPosition,
                        Color.White);
                    Vector2 portraitPosition = savePosition + firstPortraitRelPosition;
                    // Portraits are drawn at 91×91, 97 pixels apart; a null texture is skipped
                    // without leaving a gap.
                    for (int n = 4; n < data.Length; n++)
                    {
                        Texture2D texture = portraits[data[n]];

                        if (texture != null)
                        {
                            spriteBatch.Draw(texture, new Rectangle(Convert.ToInt32(portraitPosition.X), Convert.ToInt32(portraitPosition.Y), 91, 91), Color.White);
                            portraitPosition += offsetToNextPortrait;
                        }
                    }
                }
                // The slot number is drawn for empty and filled slots alike.
                spriteBatch.DrawString(Fonts.DescriptionFont, menuList.MenuEntries[row].ShortDescription, savePosition + saveSlotNumberRelPosition,
                    Color.LightGray);
            }
            spriteBatch.End();
        }
    }
}
