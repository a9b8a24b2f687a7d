/*
 * Shows the pause menu: an animated cutscene background, a stats card for each party member, and a
 * two-slot menu where slot 0 is the main list and slot 1 holds one of three character lists, or
 * nothing, as chosen by the highlighted main entry. Several entries open sub-screens, most of
 * which are handed the same background cutscene. While a session is active the constructor stops
 * the crafting and combat preloader threads, and OnCancel replaces and starts both again under
 * Session.PreloaderLock. LoadContent must run before Update or Draw, since it loads every texture
 * and the cutscene and sets up the cutscene engine.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AphelionData;
using System.Threading;
namespace Aphelion
{
    internal class PauseGameMenu : MultiMenu
    {
        /// <summary>
        /// Positions and sizes are screen pixels for SpriteBatch. The character-select entries step
        /// down by characterInfoOffset (97 px), but Draw steps its cards down by the border texture
        /// height plus one, so the two line up only when that texture is 96 px tall.
        /// </summary>
        private static readonly Vector2 clockPosition = new Vector2(130.0F, 592.0F);
        private static readonly Vector2 creditPosition = new Vector2(130.0F, 544.0F);
        private static readonly Vector2 mainMenuPosition = new Vector2(318.0F, 142.0F);
        private static readonly Vector2 titlePosition = new Vector2(1000.0F, 77.0F);
        private static readonly Vector2 characterInfoPosition = new Vector2(297.0F, 143.0F);
        private static readonly Vector2 characterInfoSize = new Vector2(844.0F, 94.0F);
        private static readonly Vector2 characterInfoOffset = new Vector2(0.0F, 97.0F);
        private static readonly Vector2 characterInfosSize = new Vector2(844.0F, 479.0F);
        /// <summary>
        /// Offset from a card's top-left corner. DrawCharacterInfo adds it to the card origin for
        /// the name text, and createCharacterSelectComponent adds it, shifted by 97 px per row, to
        /// each entry's position.
        /// </summary>
        private static readonly Vector2 character1NameRelPosition = new Vector2(130.0F, -2.0F);
        /// <summary>
        /// Offset from a card's origin where the active label is drawn; Draw uses it only for
        /// active players and only while drawActiveLabels is set.
        /// </summary>
        private static readonly Vector2 characterActivePosition = new Vector2(725.0F, 42.0F);
        /// <summary>
        /// Loaded in LoadContent and passed to most sub-screens, so the same cutscene instance
        /// serves as their background.
        /// </summary>
        private Cutscene backgroundCutscene;
        private Texture2D mainMenu1Texture;
        private Texture2D mainMenu2Texture;
        private Texture2D characterborderTexture;
        private Texture2D titleTexture;
        private Texture2D clockTexture;
        private Texture2D creditTexture;
        /// <summary>
        /// Main entries sit menuListEntryOffset apart, so entry k is at Y = 32k relative to the
        /// list: items at 0, save at 8 × 32 = 256.
        /// </summary>
        private static readonly Vector2 menuListPosition = new Vector2(132f, 154f);
        private static readonly float menuListEntryOffset = 32f;
        private MenuEntry itemsMenuEntry;
        private MenuEntry skillsMenuEntry;
        private MenuEntry equipmentMenuEntry;
        private MenuEntry abilitiesMenuEntry;
        private MenuEntry databankMenuEntry;
        private MenuEntry craftingMenuEntry;
        private MenuEntry partyMenuEntry;
        private MenuEntry loadGameMenuEntry;
        private MenuEntry saveGameMenuEntry;
        /// <summary>
        /// Null means no savepoint was given; the save entry is then left out of the main list.
        /// </summary>
        private SavepointEntry spEntry;
        /// <summary>
        /// Three lists with the same layout, one per purpose; they differ only in the Selected
        /// handler of their entries. At most one sits in menuComponents[1] at a time.
        /// </summary>
        private MenuComponent equipmentSelectComponent = new ListComponent(Fonts.DescriptionFont);
        private MenuComponent skillTreeSelectComponent = new ListComponent(Fonts.DescriptionFont);
        private MenuComponent partyComponent = new ListComponent(Fonts.DescriptionFont);
        private Texture2D activeTexture;
        /// <summary>
        /// Set true only while the party entry is highlighted or selected; every other highlight
        /// handler clears it.
        /// </summary>
        private bool drawActiveLabels;

        public PauseGameMenu(SavepointEntry spEntry)
        {
            // With no active session the preloader dictionary is not touched at all.
            if (Session.IsActive)
            {
                // The lock is held while both threads are looked up and stopped, so no other code
                // can swap in a new thread between the lookup and the stop.
                lock (Session.PreloaderLock)
                {
                    // Stop Preloader
                    {
                        // A missing key and a null entry are both skipped. Only a thread stored
                        // under the key is stopped.
                        Thread t = null;
                        if (Session.Preloader.ContainsKey(Session.CraftingMenuContent))
                        {
                            t = Session.Preloader[Session.CraftingMenuContent];
                        }
                        if (t != null)
                        {
                            // Stopping only asks the thread (Session.StopPreloader): the game
                            // thread never waits for a preloader.
                            Session.StopPreloader(t);
                        }
                    }
                    {
                        // Same lookup for the combat preloader, done under the same lock right
                        // after the crafting one.
                        Thread t = null;
                        if (Session.Preloader.ContainsKey(Session.CombatContent))
                        {
                            t = Session.Preloader[Session.CombatContent];
                        }
                        if (t != null)
                        {
                            Session.StopPreloader(t);
                        }
                    }
                }
            }
            // Create the main menu component
            this.menuComponents = new MenuComponent[2];
            // Slot 0 holds the main list, and slot 1 holds the character list chosen by the
            // highlighted entry or null. The lock flags get one per slot.
            this.lockedComponents = new bool[2];
            menuComponents[0] = new ListComponent(Fonts.DescriptionFont);
            menuComponents[0].Position = menuListPosition;
            // Entries get empty text and descriptions; what shows on screen comes from the Texture
            // and TextureSelected assigned later in LoadContent.
            itemsMenuEntry = new MenuEntry("");
            itemsMenuEntry.Description = "";
            itemsMenuEntry.Font = Fonts.DescriptionFont;
            itemsMenuEntry.Position = Vector2.Zero;
            // The Highlighted handler decides what slot 1 holds. Items, skills, crafting,
            // databank, load and save all use OtherMenuEntryHighlighted, which empties that slot.
            itemsMenuEntry.Highlighted += OtherMenuEntryHighlighted;
            itemsMenuEntry.Selected += ItemMenuEntrySelected;
            menuComponents[0].AddToMenuEntries(itemsMenuEntry);
            skillsMenuEntry = new MenuEntry("");
            skillsMenuEntry.Description = "";
            skillsMenuEntry.Font = Fonts.DescriptionFont;
            skillsMenuEntry.Position = new Vector2(0.0f, menuListEntryOffset);
            skillsMenuEntry.Highlighted += OtherMenuEntryHighlighted;
            skillsMenuEntry.Selected += SkillMenuEntrySelected;
            menuComponents[0].AddToMenuEntries(skillsMenuEntry);
            equipmentMenuEntry = new MenuEntry("");
            equipmentMenuEntry.Description = "";
            equipmentMenuEntry.Font = Fonts.DescriptionFont;
            equipmentMenuEntry.Position = new Vector2(0.0f, menuListEntryOffset * 2);
            equipmentMenuEntry.Highlighted += EquipmentMenuEntryHighlighted;
            equipmentMenuEntry.Selected += EquipmentMenuEntrySelected;
            menuComponents[0].AddToMenuEntries(equipmentMenuEntry);
            abilitiesMenuEntry = new MenuEntry("");
            abilitiesMenuEntry.Description = "";
            abilitiesMenuEntry.Font = Fonts.DescriptionFont;
            abilitiesMenuEntry.Position = new Vector2(0.0f, menuListEntryOffset * 3);
            abilitiesMenuEntry.Highlighted += AbilitiesMenuEntryHighlighted;
            abilitiesMenuEntry.Selected += AbilitiesMenuEntrySelected;
            menuComponents[0].AddToMenuEntries(abilitiesMenuEntry);
            craftingMenuEntry = new MenuEntry("");
            craftingMenuEntry.Description = "";
            craftingMenuEntry.Font = Fonts.DescriptionFont;
            craftingMenuEntry.Position = new Vector2(0.0f, menuListEntryOffset * 4);
            craftingMenuEntry.Highlighted += OtherMenuEntryHighlighted;
            craftingMenuEntry.Selected += CraftingMenuEntrySelected;
            menuComponents[0].AddToMenuEntries(craftingMenuEntry);
            databankMenuEntry = new MenuEntry("");
            databankMenuEntry.Description = "";
            databankMenuEntry.Font = Fonts.DescriptionFont;
            databankMenuEntry.Position = new Vector2(0.0f, menuListEntryOffset * 5);
            databankMenuEntry.Highlighted += OtherMenuEntryHighlighted;
            databankMenuEntry.Selected += DatabankMenuEntrySelected;
            menuComponents[0].AddToMenuEntries(databankMenuEntry);
            partyMenuEntry = new MenuEntry("");
            partyMenuEntry.Description = "";
            partyMenuEntry.Font = Fonts.DescriptionFont;
            partyMenuEntry.Position = new Vector2(0.0f, menuListEntryOffset * 6);
            partyMenuEntry.Highlighted += PartyMenuEntryHighlighted;
            partyMenuEntry.Selected += PartyMenuEntrySelected;
            menuComponents[0].AddToMenuEntries(partyMenuEntry);
            loadGameMenuEntry = new MenuEntry("");
            loadGameMenuEntry.Description = "";
            loadGameMenuEntry.Font = Fonts.DescriptionFont;
            loadGameMenuEntry.Position = new Vector2(0.0f, menuListEntryOffset * 7);
            loadGameMenuEntry.Highlighted += OtherMenuEntryHighlighted;
            loadGameMenuEntry.Selected += LoadGameMenuEntrySelected;
            menuComponents[0].AddToMenuEntries(loadGameMenuEntry);
            saveGameMenuEntry = new MenuEntry("");
            saveGameMenuEntry.Description = "";
            saveGameMenuEntry.Font = Fonts.DescriptionFont;
            saveGameMenuEntry.Position = new Vector2(0.0f, menuListEntryOffset * 8);
            saveGameMenuEntry.Highlighted += OtherMenuEntryHighlighted;
            saveGameMenuEntry.Selected += SaveGameMenuEntrySelected;
            // The save entry is always built and its textures are loaded, but it joins the list
            // only with a savepoint, so the list has eight or nine entries.
            if (spEntry != null)
            {
                menuComponents[0].AddToMenuEntries(saveGameMenuEntry);
            }
            this.spEntry = spEntry;
            // The character lists are built from Session.Party here, so the party must already
            // exist when the menu is constructed.
            createCharacterSelectComponent();

            equipmentSelectComponent.Active = false;
            skillTreeSelectComponent.Active = false;
            partyComponent.Active = false;
        }

        /// <summary>
        /// Rebuilds all three character lists from the current party, one entry per player in
        /// AllPlayers order. Clear runs first, so calling this again after a party swap replaces
        /// the entries instead of adding duplicates. For row i = 1 the entry sits at (130, -2 + 97)
        /// = (130, 95) and its mouse-over box at (-1, 96), sized 844 × 94.
        /// </summary>
        private void createCharacterSelectComponent()
        {
            //Create the equipment select component
            equipmentSelectComponent.Position = characterInfoPosition;
            equipmentSelectComponent.Size = characterInfosSize;
            equipmentSelectComponent.Clear();
            skillTreeSelectComponent.Position = characterInfoPosition;
            skillTreeSelectComponent.Size = characterInfosSize;
            skillTreeSelectComponent.Clear();
            partyComponent.Position = characterInfoPosition;
            partyComponent.Size = characterInfosSize;
            partyComponent.Clear();
            // The loop index becomes the entry's position in each list, which the selection
            // handlers later pass to AllPlayersGet, so list order has to match AllPlayers order.
            for (int i = 0; i < Session.Party.AllPlayersCount; i++)
            {
                //Equipment
                MenuEntry playerEntry = new MenuEntry(Session.Party.AllPlayersGet(i).Name);
                playerEntry.Position = character1NameRelPosition + characterInfoOffset * i;
                playerEntry.MouseOverPosition = -Vector2.One + characterInfoOffset * i;
                playerEntry.MouseOverSize = characterInfoSize;
                playerEntry.Description = "";
                playerEntry.Font = Fonts.DescriptionFont;
                playerEntry.Selected += EquipmentPlayerSelected;
                equipmentSelectComponent.AddToMenuEntries(playerEntry);
                //Skill Trees
                MenuEntry skillTreePlayerEntry = new MenuEntry(Session.Party.AllPlayersGet(i).Name);
                skillTreePlayerEntry.Position = character1NameRelPosition + characterInfoOffset * i;
                skillTreePlayerEntry.MouseOverPosition = -Vector2.One + characterInfoOffset * i;
                skillTreePlayerEntry.MouseOverSize = characterInfoSize;
                skillTreePlayerEntry.Description = "";
                skillTreePlayerEntry.Font = Fonts.DescriptionFont;
                skillTreePlayerEntry.Selected += AbilitiesPlayerSelected;
                skillTreeSelectComponent.AddToMenuEntries(skillTreePlayerEntry);
                //Party
                MenuEntry partyPlayerEntry = new MenuEntry(Session.Party.AllPlayersGet(i).Name);
                partyPlayerEntry.Position = character1NameRelPosition + characterInfoOffset * i;
                partyPlayerEntry.MouseOverPosition = -Vector2.One + characterInfoOffset * i;
                partyPlayerEntry.MouseOverSize = characterInfoSize;
                partyPlayerEntry.Description = "";
                partyPlayerEntry.Font = Fonts.DescriptionFont;
                partyPlayerEntry.Selected += PartyPlayerSelected;
                partyComponent.AddToMenuEntries(partyPlayerEntry);
            }
        }

        public override void LoadContent()
        {
            // Every asset comes from Session.MenuContent through its localized asset name.
            ContentManager content = Session.MenuContent;
            // Create textures
            mainMenu1Texture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\main_menu1", content));
            mainMenu2Texture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\main_menu2", content));
            titleTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\menu", content));
            characterborderTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\main_menu_characterborder", content));
            clockTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\clock_icon", content));
            creditTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\credit_icon", content));
            // Create menu entries
            itemsMenuEntry.Texture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\i_items", content));
            itemsMenuEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\a_items", content));
            skillsMenuEntry.Texture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\i_skills", content));
            skillsMenuEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\a_skills", content));
            equipmentMenuEntry.Texture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\i_equipment", content));
            equipmentMenuEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\a_equipment", content));
            abilitiesMenuEntry.Texture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\i_abilities", content));
            abilitiesMenuEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\a_abilities", content));
            craftingMenuEntry.Texture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\i_crafting", content));
            craftingMenuEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\a_crafting", content));
            databankMenuEntry.Texture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\i_databank", content));
            databankMenuEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\a_databank", content));
            partyMenuEntry.Texture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\i_party", content));
            partyMenuEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\a_party", content));
            loadGameMenuEntry.Texture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\i_load", content));
            loadGameMenuEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\a_load", content));
            saveGameMenuEntry.Texture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\i_save", content));
            saveGameMenuEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\main_menu\a_save", content));
            activeTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\party_active", content));
            // The cutscene asset is loaded first and then loads its own content from the same
            // manager.
            backgroundCutscene = content.Load<Cutscene>(Localization.GetLocalizedAssetName(@"Cutscenes\MenuBackground", content));
            backgroundCutscene.LoadContent(content);
            // Builds two solid 32 × 32 textures, opaque black and opaque white, by filling one
            // colour array each and copying it in with SetData. They are assigned to the static
            // CutsceneEngine properties before Initialize runs with the background cutscene.
            int textureWidth = 32;
            int textureHeight = 32;
            Texture2D black = new Texture2D(ScreenManager.GraphicsDevice, textureWidth, textureHeight);
            Color[] blackData = new Color[textureWidth * textureHeight];
            Color blackColor = new Color(0, 0, 0, 255);
            Texture2D white = new Texture2D(ScreenManager.GraphicsDevice, textureWidth, textureHeight);
            Color[] whiteData = new Color[textureWidth * textureHeight];
            Color whiteColor = new Color(255, 255, 255, 255);
            for (int pixel = 0; pixel < blackData.Length; pixel++)
            {
                blackData[pixel] = blackColor;
                whiteData[pixel] = whiteColor;
            }
            black.SetData(blackData);
            CutsceneEngine.BlackTexture = black;
            white.SetData(whiteData);
            CutsceneEngine.WhiteTexture = white;
            CutsceneEngine.Initialize(backgroundCutscene, true);
            // base.LoadContent runs only after the menu's own assets and the cutscene engine are
            // ready.
            base.LoadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The background cutscene advances before the base update and whatever the focus and
            // cover flags say.
            CutsceneEngine.Update(backgroundCutscene, gameTime);
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Leaving the menu stops any old crafting and combat loaders, creates new threads for
        /// both, and then starts both; each new thread waits for the old one it replaces.
        /// </summary>
        protected override void OnCancel()
        {
            // Prepare for Crafting Screen
            lock (Session.PreloaderLock)
            {
                // Stop previous preloader
                {
                    Thread t = null;
                    if (Session.Preloader.ContainsKey(Session.CraftingMenuContent))
                    {
                        t = Session.Preloader[Session.CraftingMenuContent];
                    }
                    if (t != null)
                    {
                        Session.StopPreloader(t);
                    }
                    // t is either the old thread, now asked to stop, or null when none was stored.
                    // The new thread is written through the indexer, which adds the key or
                    // replaces the old entry.
                    t = Session.NewPreloader(Session.LoadCraftingScreenDelegate, t);
                    Session.Preloader[Session.CraftingMenuContent] = t;
                }
                // Stop Preloader
                {
                    Thread t = null;
                    if (Session.Preloader.ContainsKey(Session.CombatContent))
                    {
                        t = Session.Preloader[Session.CombatContent];
                    }
                    if (t != null)
                    {
                        Session.StopPreloader(t);
                    }
                    t = Session.NewPreloader(Session.loadCombatDelegate, t);
                    Session.Preloader[Session.CombatContent] = t;
                }
                // Both threads start only after both have been stored, and still inside the lock.
                Session.Preloader[Session.CraftingMenuContent].Start();
                Session.Preloader[Session.CombatContent].Start();
            }
            // The base cancel runs only after the preloaders have been started.
            base.OnCancel();
        }

        private void LoadGameMenuEntrySelected(object sender, EventArgs e)
        {
            // With no active session, choosing Load does nothing.
            if (Session.IsActive)
            {
                InputBlocked = true;
                Session.LoadGame();
            }
        }

        private void SaveGameMenuEntrySelected(object sender, EventArgs e)
        {
            // No session check is made here; the entry is only in the list when spEntry was given,
            // so spEntry is not null when this runs.
            InputBlocked = true;
            Session.EncounterSavepoint(spEntry);
        }

        /// <summary>
        /// Emptying slot 1 means no character list is shown or handled for these entries.
        /// </summary>
        private void OtherMenuEntryHighlighted(object sender, EventArgs e)
        {
            drawActiveLabels = false;
            menuComponents[1] = null;
        }

        private void EquipmentMenuEntryHighlighted(object sender, EventArgs e)
        {
            drawActiveLabels = false;
            // Highlighting only puts the equipment list in slot 1; selecting the entry below also
            // switches to that slot.
            menuComponents[1] = equipmentSelectComponent;
        }

        private void EquipmentMenuEntrySelected(object sender, EventArgs e)
        {
            drawActiveLabels = false;
            menuComponents[1] = equipmentSelectComponent;
            switchToComponent(1, true);
        }

        /// <summary>
        /// Ignored if slot 1 has been emptied. Otherwise the focus goes back to slot 0 and the
        /// highlighted row picks the player: with the third row highlighted,
        /// HighlightedEntryPosition is 2 and AllPlayersGet(2) is opened in the equipment screen.
        /// </summary>
        private void EquipmentPlayerSelected(object sender, EventArgs e)
        {
            if (menuComponents[1] == null)
            {
                return;
            }
            switchToComponent(0, false);
            this.ScreenManager.AddScreen(new Aphelion.EquipmentMenu(Session.Party.AllPlayersGet(menuComponents[1].HighlightedEntryPosition), backgroundCutscene));
        }

        private void CraftingMenuEntrySelected(object sender, EventArgs e)
        {
            // The crafting preloader is stopped and its key removed, so the crafting menu loads
            // its own content on this thread.
            Thread t = null;
            lock (Session.PreloaderLock)
            {
                if (Session.Preloader.ContainsKey(Session.CraftingMenuContent))
                {
                    t = Session.Preloader[Session.CraftingMenuContent];
                }
            }
            if (t != null)
            {
                Session.StopPreloader(t);
                // The stop is asked outside the lock, and the lock is taken again only to
                // remove the entry.
                lock (Session.PreloaderLock)
                {
                    Session.Preloader.Remove(Session.CraftingMenuContent);
                }
            }
            // The crafting menu loads its content here, on this thread, before it is added as a
            // screen; its background is set through a property rather than the constructor.
            CraftingMenu menu = new CraftingMenu();
            menu.BackgroundCutscene = backgroundCutscene;
            menu.LoadScreenContent();
            this.ScreenManager.AddScreen(menu);
        }

        private void DatabankMenuEntrySelected(object sender, EventArgs e)
        {
            this.ScreenManager.AddScreen(new DatabankMenu(backgroundCutscene));
        }

        private void PartyMenuEntryHighlighted(object sender, EventArgs e)
        {
            drawActiveLabels = true;
            menuComponents[1] = partyComponent;
            // The party list is initialized again on every highlight. If the cursor is outside its
            // bounds it is then made inactive; if inside, it keeps the state Initialize left it
            // in.
            menuComponents[1].Initialize();
            if (!partyComponent.IsMouseInsideBounds(InputManager.MouseCursor.MousePosition))
            {
                partyComponent.Active = false;
            }
        }

        private void PartyMenuEntrySelected(object sender, EventArgs e)
        {
            drawActiveLabels = true;
            menuComponents[1] = partyComponent;
            switchToComponent(1, true);
        }

        /// <summary>
        /// Passed to SwapPartyMembersMenu as a callback. It rebuilds all three character lists,
        /// since a swap changes player order, and then initializes the party list again.
        /// </summary>
        private void createAndInitializePartyComponent(object sender, EventArgs e)
        {
            createCharacterSelectComponent();
            partyComponent.Initialize();
        }

        private void PartyPlayerSelected(object sender, EventArgs e)
        {
            // The swap screen receives the party list itself and the rebuild callback; no player
            // index is passed here.
            this.ScreenManager.AddScreen(new SwapPartyMembersMenu(partyComponent, createAndInitializePartyComponent));
        }

        private void ItemMenuEntrySelected(object sender, EventArgs e)
        {
            this.ScreenManager.AddScreen(new ItemMenu(backgroundCutscene));
        }

        private void ConfirmExitMessageBoxAccepted(object sender, EventArgs e)
        {
            ScreenManager.Game.Exit();
        }

        private void SettingsMenuEntrySelected(object sender, EventArgs e)
        {
            this.ScreenManager.AddScreen(new Aphelion.ControlsScreen());
        }

        private void AbilitiesMenuEntryHighlighted(object sender, EventArgs e)
        {
            drawActiveLabels = false;
            // As with equipment, highlighting only shows the skill-tree list; selecting the entry
            // below also switches to slot 1.
            menuComponents[1] = skillTreeSelectComponent;
        }

        private void AbilitiesMenuEntrySelected(object sender, EventArgs e)
        {
            drawActiveLabels = false;
            menuComponents[1] = skillTreeSelectComponent;
            switchToComponent(1, true);
        }

        /// <summary>
        /// Mirrors EquipmentPlayerSelected, opening the ability screen for the player at the
        /// highlighted row instead.
        /// </summary>
        private void AbilitiesPlayerSelected(object sender, EventArgs e)
        {
            if (menuComponents[1] == null)
            {
                return;
            }
            switchToComponent(0, false);
            this.ScreenManager.AddScreen(new Aphelion.AbilityMenu(Session.Party.AllPlayersGet(menuComponents[1].HighlightedEntryPosition), backgroundCutscene));
        }

        private void SkillMenuEntrySelected(object sender, EventArgs e)
        {
            this.ScreenManager.AddScreen(new Aphelion.SkillMenu(backgroundCutscene));
        }

        /// <summary>
        /// Drawing order is background cutscene, then menu frames and icons, then the character
        /// cards, all in one batch; the menu components and any extra information follow. For a
        /// border texture H pixels tall, card k starts at Y = 143 + k × (H + 1).
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
            spriteBatch.Begin();
            CutsceneEngine.Draw(backgroundCutscene, spriteBatch, gameTime);
            spriteBatch.Draw(mainMenu1Texture, mainMenuPosition, Color.White);
            spriteBatch.Draw(mainMenu2Texture, new Vector2(mainMenuPosition.X + mainMenu1Texture.Width, mainMenuPosition.Y), Color.White);
            spriteBatch.Draw(titleTexture, titlePosition, Color.White);
            spriteBatch.Draw(clockTexture, clockPosition, Color.White);
            spriteBatch.Draw(creditTexture, creditPosition, Color.White);
            int i = 0;
            Vector2 charInfoPos = characterInfoPosition;
            // Active players are drawn first, each with the active label while drawActiveLabels is
            // set; every card still counts toward i.
            foreach (Player player in Session.Party.ActivePlayers)
            {
                DrawCharacterInfo(charInfoPos, player);

                if (drawActiveLabels)
                {
                    spriteBatch.Draw(activeTexture, charInfoPos + characterActivePosition, Color.White);
                }
                charInfoPos.Y += characterborderTexture.Height;
                charInfoPos.Y += 1;
                i++;
            }
            foreach (Player player in Session.Party.InactivePlayers)
            {
                // The Party.MaxMembers cap applies only here, so inactive players fill the slots
                // the active ones leave. With three active players and a cap of four, only one
                // inactive card is drawn.
                if (i >= Party.MaxMembers)
                {
                    break;
                }
                DrawCharacterInfo(charInfoPos, player);
                charInfoPos.Y += characterborderTexture.Height;
                charInfoPos.Y += 1;
                i++;
            }
            spriteBatch.End();
            // base.Draw runs after End, so the menu components draw over the cards;
            // DrawAdditionalInformation comes last.
            base.Draw(gameTime);
            DrawAdditionalInformation(gameTime);
        }

        /// <summary>
        /// Draws into the caller's open sprite batch without Begin or End, so it may only be called
        /// between them, as Draw does. Values pass through Math.Round, which rounds halves to even:
        /// a current shield of 2.5 out of 10 shows as "2/10". The current/max health text turns red
        /// once rounded current health is 0 or less, so 0.4 already shows in red. The portrait is
        /// scaled into a 91 × 91 square at (+26, +3) from the card origin.
        /// </summary>
        private void DrawCharacterInfo(Vector2 position, Player player)
        {
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
            spriteBatch.Draw(characterborderTexture, position, Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont, player.Name, position + character1NameRelPosition, Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont, System.Math.Round(player.CurrentStatistics.Shield).ToString() + "/" + System.Math.Round(player.CharacterStatistics.Shield).ToString(), new Vector2(position.X + 153.0F, position.Y + 26.0F), Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont, System.Math.Round(player.CurrentStatistics.Energy).ToString() + "/" + System.Math.Round(player.CharacterStatistics.Energy).ToString(), new Vector2(position.X + 153.0F, position.Y + 42.0F), Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont, player.Experience.ToString(), new Vector2(position.X + 163.0F, position.Y + 62.0F), Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont, System.Math.Round(player.CurrentStatistics.HealthPoints).ToString() + "/" + System.Math.Round(player.CharacterStatistics.HealthPoints).ToString(), new Vector2(position.X + 286.0F, position.Y + 26.0F), System.Math.Round(player.CurrentStatistics.HealthPoints) <= 0 ? Color.Red : Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont, player.ExperienceForNextLevel.ToString(), new Vector2(position.X + 727.0F, position.Y + 61.0F), Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont, player.CharacterLevel.ToString(), new Vector2(position.X + 293.0F, position.Y - 2.0F), Color.White);
            spriteBatch.Draw(player.MenuPortraitTexture, new Rectangle(Convert.ToInt32(position.X + 26.0F), Convert.ToInt32(position.Y + 3.0F), 91, 91), Color.White);
        }
    }
}
