/*
 * Builds a crafting screen from recipe assets in the Crafting content folder and sorts them into
 * tab lists by the prefix of the crafted item's asset name. Slot 0 of menuComponents is a fixed
 * tab strip, and slot 1 is swapped to the list component of the highlighted or selected tab, with
 * craftingList switched in step so a highlighted position indexes the right recipe.
 * LoadScreenContent must run before Draw shows anything. Selecting a recipe checks inventory and
 * party property, then opens a confirm screen whose callback, craft, spends ingredients and adds
 * one crafted item.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AphelionData;
using System.IO;

namespace Aphelion
{
    class CraftingMenu : MultiMenu
    {
        /// <summary>
        /// Screen positions and sizes in pixels for the menu's textures and text, shared by the
        /// constructor, fillMenuComponent, Draw and DrawCraftInfo.
        /// </summary>
        static readonly Vector2 craftingSelectionPosition = new Vector2(129, 133);
        static readonly Vector2 craftingSelectionSize = new Vector2(96, 71);
        static readonly Vector2 craftingCorePosition = new Vector2(488, 133);
        static readonly Vector2 listPosition = new Vector2(270, 133);
        static readonly Vector2 titlePosition = new Vector2(1000, 77);
        static readonly Vector2 listStartPosition = new Vector2(276, 134);
        static readonly Vector2 listSize = new Vector2(183, 499);
        static readonly Vector2 itemNamePosition = new Vector2(497, 137);
        static readonly Vector2 craftingLevelPosition = new Vector2(500, 181);
        static readonly Vector2 mod1Position = new Vector2(497, 228);
        static readonly Vector2 mod2Position = new Vector2(649, 228);
        static readonly Vector2 mod3Position = new Vector2(804, 228);
        static readonly Vector2 descriptionPosition = new Vector2(497, 276);
        /// <summary>
        /// The required and owned ingredient columns start on the same row, 253 pixels apart, and
        /// both grow downward by lineSpacing, so row n of one column lines up with row n of the
        /// other.
        /// </summary>
        static readonly Vector2 materialsRequiredPosition = new Vector2(497, 450);
        static readonly Vector2 materialsAvailablePosition = new Vector2(750, 450);
        static readonly Vector2 craftPosition = new Vector2(859, 561);
        /// <summary>
        /// Vertical step between ingredient lines in DrawCraftInfo; for example the third
        /// ingredient is drawn at Y = 450 + 2 × 17 = 484.
        /// </summary>
        static readonly Single lineSpacing = 17;

        /// <summary>
        /// Drawn first each frame, behind the menu textures; it is public and not assigned in this
        /// class, so whoever creates the screen sets it.
        /// </summary>
        public Cutscene BackgroundCutscene;

        Texture2D craftingSelectionTexture;
        Texture2D craftingCoreTexture;
        Texture2D titleTexture;
        Texture2D listTexture;
        Texture2D craftTexture;
        /// <summary>
        /// Set only once the Crafting folder is found and its recipes are sorted; until then Draw
        /// skips all its own drawing and only calls base.Draw.
        /// </summary>
        Boolean ready;

        MenuEntry weaponsMenuEntry;
        MenuEntry shieldsMenuEntry;
        MenuEntry armorMenuEntry;
        MenuEntry accessoriesMenuEntry;

        /// <summary>
        /// One recipe list per tab; each list's order matches the entry order of its list
        /// component, which is what lets HighlightedEntryPosition index straight into it.
        /// </summary>
        List<CraftingItem> craftingWeaponsList = new List<CraftingItem>();
        List<CraftingItem> craftingShieldsList = new List<CraftingItem>();
        List<CraftingItem> craftingArmorList = new List<CraftingItem>();
        List<CraftingItem> craftingAccessoryList = new List<CraftingItem>();
        /// <summary>
        /// Points at whichever recipe list matches the component now in menuComponents[1]; every
        /// tab handler changes both together.
        /// </summary>
        List<CraftingItem> craftingList;

        /// <summary>
        /// List components for the four tabs, filled once by fillMenuComponent and swapped into
        /// slot 1 by the tab handlers.
        /// </summary>
        ScrollableListComponent weaponsComponent = new ScrollableListComponent(Fonts.DescriptionFont);
        ScrollableListComponent shieldsComponent = new ScrollableListComponent(Fonts.DescriptionFont);
        ScrollableListComponent armorComponent = new ScrollableListComponent(Fonts.DescriptionFont);
        ScrollableListComponent accessoriesComponent = new ScrollableListComponent(Fonts.DescriptionFont);

        // Constructor
        public CraftingMenu()
        {
            // Slot 0 holds the tab strip; slot 1 is left empty here and is filled by a tab
            // Highlighted or Selected handler.
            menuComponents = new MenuComponent[2];
            lockedComponents = new Boolean[2];

            // The four tab entries are stacked 23 pixels apart (Y = 0, 23, 46, 69) inside the tab
            // strip; their highlight textures are loaded later in LoadScreenContent.
            menuComponents[0] = new VerticalTabComponent();
            menuComponents[0].Position = craftingSelectionPosition;
            menuComponents[0].Size = craftingSelectionSize;

            weaponsMenuEntry = new MenuEntry();
            weaponsMenuEntry.Description = "";
            weaponsMenuEntry.Font = Fonts.DescriptionFont;
            weaponsMenuEntry.Position = Vector2.Zero;
            weaponsMenuEntry.Highlighted += WeaponsMenuEntryHighlighted;
            weaponsMenuEntry.Selected += WeaponsMenuEntrySelected;
            menuComponents[0].AddToMenuEntries(weaponsMenuEntry);

            shieldsMenuEntry = new MenuEntry();
            shieldsMenuEntry.Description = "";
            shieldsMenuEntry.Font = Fonts.DescriptionFont;
            shieldsMenuEntry.Position = new Vector2(0, 23);
            shieldsMenuEntry.Highlighted += ShieldsMenuEntryHighlighted;
            shieldsMenuEntry.Selected += ShieldsMenuEntrySelected;
            menuComponents[0].AddToMenuEntries(shieldsMenuEntry);

            armorMenuEntry = new MenuEntry();
            armorMenuEntry.Description = "";
            armorMenuEntry.Font = Fonts.DescriptionFont;
            armorMenuEntry.Position = new Vector2(0, 46);
            armorMenuEntry.Highlighted += armorMenuEntryHighlighted;
            armorMenuEntry.Selected += armorMenuEntrySelected;
            menuComponents[0].AddToMenuEntries(armorMenuEntry);

            accessoriesMenuEntry = new MenuEntry();
            accessoriesMenuEntry.Description = "";
            accessoriesMenuEntry.Font = Fonts.DescriptionFont;
            accessoriesMenuEntry.Position = new Vector2(0, 69);
            accessoriesMenuEntry.Highlighted += AccessoriesMenuEntryHighlighted;
            accessoriesMenuEntry.Selected += AccessoriesMenuEntrySelected;
            menuComponents[0].AddToMenuEntries(accessoriesMenuEntry);
        }

        /// <summary>
        /// Rebuilds a list component from a recipe list: one entry per recipe, showing its display
        /// name, each placed one font line below the last and wired to entrySelected. The component
        /// is left inactive; the tab Selected handlers move focus to it with switchToComponent.
        /// </summary>
        private void fillMenuComponent(MenuComponent component, List<CraftingItem> list)
        {
            // Clearing first keeps entries from piling up if a component is filled more than once.
            component.Clear();

            component.Position = listStartPosition;
            component.Size = listSize;
            component.Active = false;

            Vector2 nextEntryPosition = Vector2.Zero;

            MenuEntry entry;
            foreach (CraftingItem item in list)
            {
                entry = new MenuEntry(item.ItemDisplayName);
                entry.Description = "";
                // The mouse area of each row spans the whole list width and one text line.
                entry.MouseOverSize = new Vector2(listSize.X, component.Font.LineSpacing);
                entry.Selected += entrySelected;
                entry.Position = nextEntryPosition;

                component.AddToMenuEntries(entry);
                // With a LineSpacing of 20, for example, entries land at Y = 0, 20, 40 and so on,
                // relative to the component's position.
                nextEntryPosition.Y += component.Font.LineSpacing;
            }
        }

        /// <summary>
        /// Highlighting a tab only shows its list in slot 1; the matching Selected handler also
        /// moves focus there with switchToComponent. The same pair of handlers exists for each of
        /// the four tabs.
        /// </summary>
        private void ShieldsMenuEntryHighlighted(Object sender, EventArgs e)
        {
            menuComponents[1] = shieldsComponent;
            craftingList = craftingShieldsList;
        }

        private void ShieldsMenuEntrySelected(Object sender, EventArgs e)
        {
            menuComponents[1] = shieldsComponent;
            craftingList = craftingShieldsList;
            switchToComponent(1, true);
        }

        private void WeaponsMenuEntryHighlighted(Object sender, EventArgs e)
        {
            menuComponents[1] = weaponsComponent;
            craftingList = craftingWeaponsList;
        }

        private void WeaponsMenuEntrySelected(Object sender, EventArgs e)
        {
            menuComponents[1] = weaponsComponent;
            craftingList = craftingWeaponsList;
            switchToComponent(1, true);
        }

        private void armorMenuEntryHighlighted(Object sender, EventArgs e)
        {
            menuComponents[1] = armorComponent;
            craftingList = craftingArmorList;
        }

        private void armorMenuEntrySelected(Object sender, EventArgs e)
        {
            menuComponents[1] = armorComponent;
            craftingList = craftingArmorList;
            switchToComponent(1, true);
        }

        private void AccessoriesMenuEntryHighlighted(Object sender, EventArgs e)
        {
            menuComponents[1] = accessoriesComponent;
            craftingList = craftingAccessoryList;
        }

        private void AccessoriesMenuEntrySelected(Object sender, EventArgs e)
        {
            menuComponents[1] = accessoriesComponent;
            craftingList = craftingAccessoryList;
            switchToComponent(1, true);
        }

        /// <summary>
        /// Checks whether the highlighted recipe can be crafted and, if so, opens a confirm screen;
        /// when it cannot, nothing happens.
        /// </summary>
        private void entrySelected(Object sender, EventArgs e)
        {
            Boolean canCraft = true;
            // Usable as an index because craftingList and slot 1 are always switched together and
            // entries were added in list order.
            Int32 selection = menuComponents[1].HighlightedEntryPosition;

            ContentEntry<Gear> inventoryEntry;
            // Once canCraft is false it stays false, since the canCraft != false test stops a
            // later ingredient that is in stock from resetting it. For example, needing 3 of one
            // item with 2 owned and 1 of another with 5 owned gives false, then false again.
            foreach (CraftingIngredient entry in craftingList[selection].ItemsRequired)
            {
                // An ingredient is matched to the inventory by asset name against ContentName; no
                // matching entry counts as none owned.
                inventoryEntry = Session.Party.InventoryFind(i => i.ContentName == entry.ItemName);
                if (inventoryEntry != null && inventoryEntry.Count >= entry.Quantity && canCraft != false)
                {
                    canCraft = true;
                }
                else
                {
                    canCraft = false;
                }
            }

            // On top of every ingredient being in stock, the party must also have the recipe's
            // required property.
            if (Session.Party.PartyHasProperty(craftingList[selection].PropertyRequired) && canCraft != false)
            {
                canCraft = true;
            }
            else
            {
                canCraft = false;
            }

            if (canCraft)
            {
                // craft is handed to the confirm screen, which is where the ingredients get spent;
                // this method itself changes no inventory.
                this.ScreenManager.AddScreen(new ConfirmMenu(craft, craftPosition, craftTexture));
            }
        }

        /// <summary>
        /// Loads every compiled recipe in the Crafting folder, keeps those whose required property
        /// the party has, resolves ingredient and result gear, sorts them into the tab lists, then
        /// loads textures and fills the list components. Because the property filter runs here, the
        /// lists match the party as it is when this method runs.
        /// </summary>
        public void LoadScreenContent()
        {
            ContentManager content = Session.CraftingMenuContent;

            DirectoryInfo di = new DirectoryInfo(Path.Combine(content.RootDirectory, "Crafting"));

            if (di.Exists)
            {
                // ContentManager asset names are the file names without the .xnb extension, placed
                // under the Crafting subfolder.
                FileInfo[] recipeFiles = di.GetFiles("*.xnb");
                for (int i = 0; i < recipeFiles.Length; i++)
                {
                    CraftingItem crafting_item = content.Load<CraftingItem>(Path.Combine("Crafting", Path.GetFileNameWithoutExtension(recipeFiles[i].Name)));

                    // Recipes whose property the party lacks are dropped here and never appear in
                    // any list.
                    if (Session.Party.PartyHasProperty(crafting_item.PropertyRequired))
                    {
                        Gear item;

                        // Each ingredient's gear is loaded so its display name can be shown, and
                        // AssetName is set to its path relative to Gear.
                        foreach (CraftingIngredient ingredient in crafting_item.ItemsRequired)
                        {
                            item = content.Load<Gear>(Path.Combine("Gear", ingredient.ItemName));
                            item.AssetName = Path.Combine("Gear", ingredient.ItemName);
                            ingredient.ItemDisplayName = item.Name;
                            ingredient.Item = item;
                        }

                        // The prefix of the crafted item's asset name picks its tab. Each branch
                        // loads the item through its specific type to read the name, and for
                        // weapons the mod names, then loads it as Gear for Item.
                        if (crafting_item.ItemName.StartsWith("Accessory"))
                        {
                            Armor craftItem = content.Load<Armor>(Path.Combine("Gear", crafting_item.ItemName));
                            crafting_item.ItemDisplayName = craftItem.Name;
                            crafting_item.Item = content.Load<Gear>(Path.Combine("Gear", crafting_item.ItemName));
                            crafting_item.Item.AssetName = Path.Combine("Gear", crafting_item.ItemName);

                            craftingAccessoryList.Add(crafting_item);
                        }
                        else if (crafting_item.ItemName.StartsWith("Items\\CraftingMaterials"))
                        {
                            CraftingMaterial craftItem = content.Load<CraftingMaterial>(Path.Combine("Gear", crafting_item.ItemName));
                            crafting_item.ItemDisplayName = craftItem.Name;
                            crafting_item.Item = content.Load<Gear>(Path.Combine("Gear", crafting_item.ItemName));
                            crafting_item.Item.AssetName = Path.Combine("Gear", crafting_item.ItemName);

                            craftingAccessoryList.Add(crafting_item);
                        }
                        else if (crafting_item.ItemName.StartsWith("Weapons"))
                        {
                            
                            Weapon craftItem = content.Load<Weapon>(Path.Combine("Gear", crafting_item.ItemName));
                            crafting_item.ItemDisplayName = craftItem.Name;
                            // A null mod name leaves the recipe's mod text unset, and
                            // DrawCraftInfo skips null mod text.
                            if (craftItem.Mod1Name != null)
                                crafting_item.Mod1Text = craftItem.Mod1Name;

                            if (craftItem.Mod2Name != null)
                                crafting_item.Mod2Text = craftItem.Mod2Name;

                            if (craftItem.Mod3Name != null)
                                crafting_item.Mod3Text = craftItem.Mod3Name;

                            crafting_item.Item = content.Load<Gear>(Path.Combine("Gear", crafting_item.ItemName));
                            crafting_item.Item.AssetName = Path.Combine("Gear", crafting_item.ItemName);

                            craftingWeaponsList.Add(crafting_item);
                        }
                        else if (crafting_item.ItemName.StartsWith("Shields"))
                        {
                            Armor craftItem = content.Load<Armor>(Path.Combine("Gear", crafting_item.ItemName));
                            crafting_item.ItemDisplayName = craftItem.Name;
                            crafting_item.Item = content.Load<Gear>(Path.Combine("Gear", crafting_item.ItemName));
                            crafting_item.Item.AssetName = Path.Combine("Gear", crafting_item.ItemName);

                            craftingShieldsList.Add(crafting_item);
                        }
                        else if (crafting_item.ItemName.StartsWith("Armor"))
                        {
                            Armor craftItem = content.Load<Armor>(Path.Combine("Gear", crafting_item.ItemName));
                            crafting_item.ItemDisplayName = craftItem.Name;
                            crafting_item.Item = content.Load<Gear>(Path.Combine("Gear", crafting_item.ItemName));
                            crafting_item.Item.AssetName = Path.Combine("Gear", crafting_item.ItemName);

                            craftingArmorList.Add(crafting_item);
                        }
                        else
                        {
                            crafting_item.ItemDisplayName = crafting_item.ItemName;
                            crafting_item.Item = content.Load<Gear>(Path.Combine("Gear", crafting_item.ItemName));
                            crafting_item.Item.AssetName = Path.Combine("Gear", crafting_item.ItemName);

                            craftingShieldsList.Add(crafting_item);
                        }
                    }
                }

                // When the folder is missing, ready stays false and Draw skips the menu's own
                // drawing, although the textures below are still loaded.
                ready = true;
            }
        
            // Weapons is the default list, matching the weapons tab highlighted at the end of this
            // method.
            craftingList = craftingWeaponsList;
            craftingCoreTexture = content.Load<Texture2D>(
                Localization.GetLocalizedAssetName(@"Textures\Menus\crafting_menu\crafting_core", content));

            titleTexture = content.Load<Texture2D>(
                Localization.GetLocalizedAssetName(@"Textures\Menus\crafting_menu\crafting", content));

            craftingSelectionTexture = content.Load<Texture2D>(
                Localization.GetLocalizedAssetName(@"Textures\Menus\crafting_menu\crafting_selection", content));

            listTexture = content.Load<Texture2D>(
                Localization.GetLocalizedAssetName(@"Textures\Menus\list", content));

            weaponsMenuEntry.TextureSelected = content.Load<Texture2D>(
                Localization.GetLocalizedAssetName(@"Textures\Menus\crafting_menu\crafting_weapons_highlight", content));

            shieldsMenuEntry.TextureSelected = content.Load<Texture2D>(
                Localization.GetLocalizedAssetName(@"Textures\Menus\crafting_menu\crafting_shields_highlight", content));

            armorMenuEntry.TextureSelected = content.Load<Texture2D>(
                Localization.GetLocalizedAssetName(@"Textures\Menus\crafting_menu\crafting_armor_highlight", content));

            accessoriesMenuEntry.TextureSelected = content.Load<Texture2D>(
                Localization.GetLocalizedAssetName(@"Textures\Menus\crafting_menu\crafting_accessories_highlight", content));

            craftTexture = content.Load<Texture2D>(
               Localization.GetLocalizedAssetName(@"Textures\Menus\crafting_menu\craft", content));

            // Components are filled only after all four lists are complete, so each gets its whole
            // list in load order.
            fillMenuComponent(weaponsComponent, craftingWeaponsList);
            fillMenuComponent(shieldsComponent, craftingShieldsList);
            fillMenuComponent(armorComponent, craftingArmorList);
            fillMenuComponent(accessoriesComponent, craftingAccessoryList);

            // The menu opens with the weapons tab highlighted.
            weaponsMenuEntry.OnHighlightEntry();

        }

        /// <summary>
        /// Removes each ingredient's quantity from the inventory and adds one crafted item. The
        /// recipe is found again from the highlighted entry in slot 1 rather than from a stored
        /// selection.
        /// </summary>
        void craft(Object sender, EventArgs e)
        {
            Int32 selection = menuComponents[1].HighlightedEntryPosition;

            foreach (CraftingIngredient entry in craftingList[selection].ItemsRequired)
            {
                Session.Party.RemoveFromInventory(entry.ItemName, entry.Quantity);
            }

            Session.Party.AddToInventory(craftingList[selection].Item, 1);

            AudioManager.PlayCue("MenuCraftingComplete");
        }

        /// <summary>
        /// Draws the background cutscene, the four frame textures and, when the list slot has
        /// focus, the highlighted recipe's details; base.Draw runs in every case, outside this
        /// Begin and End pair.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (ready)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

                spriteBatch.Begin();
                CutsceneEngine.Draw(BackgroundCutscene, spriteBatch, gameTime);

                spriteBatch.Draw(craftingSelectionTexture, craftingSelectionPosition, Color.White);
                spriteBatch.Draw(listTexture, listPosition, Color.White);
                spriteBatch.Draw(craftingCoreTexture, craftingCorePosition, Color.White);
                spriteBatch.Draw(titleTexture, titlePosition, Color.White);

                Int32 selection = menuComponents[1].HighlightedEntryPosition;
                // The Count test keeps an empty tab from indexing into its list, so such a tab
                // shows no details.
                if (activeComponent == 1 && craftingList.Count > 0)
                {
                    DrawCraftInfo(spriteBatch, craftingList[selection]);
                }

                spriteBatch.End();
            }
            
            base.Draw(gameTime);
        }

        /// <summary>
        /// Lays out the recipe details: required and owned amounts in two columns, then the name,
        /// level, up to three mod texts and the crafted item's description.
        /// </summary>
        public void DrawCraftInfo(SpriteBatch spriteBatch, CraftingItem craftingItem)
        {

            Vector2 nextStatPosition = materialsRequiredPosition;
            foreach (CraftingIngredient entry in craftingItem.ItemsRequired)
            {
                // Each line reads like "2 x Name", using the quantity and the display name stored
                // during loading.
                spriteBatch.DrawString(Fonts.DescriptionFont, entry.Quantity + " x " + entry.ItemDisplayName, nextStatPosition, Color.White);
                nextStatPosition.Y += lineSpacing;
            }

            nextStatPosition = materialsAvailablePosition;

            ContentEntry<Gear> inventoryEntry;
            foreach (CraftingIngredient entry in craftingItem.ItemsRequired)
            {
                // The same lookup as in entrySelected, so a white row here means that ingredient
                // passes the stock check made there.
                inventoryEntry = Session.Party.InventoryFind(i => i.ContentName == entry.ItemName);
                // The owned count: white when enough is owned, red when some but too few are
                // owned, and red with a count of 0 when none is owned.
                if (inventoryEntry != null && inventoryEntry.Count >= entry.Quantity)
                {
                    spriteBatch.DrawString(Fonts.DescriptionFont, inventoryEntry.Count + " x " + inventoryEntry.Content.Name, nextStatPosition, Color.White);
                }
                else if (inventoryEntry != null)
                {
                    spriteBatch.DrawString(Fonts.DescriptionFont, inventoryEntry.Count + " x " + inventoryEntry.Content.Name, nextStatPosition, Color.Red);
                }
                else
                {
                    // With no inventory entry there is no Content to read, so the name comes from
                    // the recipe's ingredient instead.
                    spriteBatch.DrawString(Fonts.DescriptionFont, 0 + " x " + entry.ItemDisplayName, nextStatPosition, Color.Red);
                }
                nextStatPosition.Y += lineSpacing;
            }

            spriteBatch.DrawString(Fonts.DescriptionFont, craftingItem.ItemDisplayName, itemNamePosition, Color.White);

            // The level turns red when the party lacks the recipe's property; since
            // LoadScreenContent drops such recipes, red appears only if the party's properties
            // changed after loading.
            if (Session.Party.PartyHasProperty(craftingItem.PropertyRequired))
            {
                spriteBatch.DrawString(Fonts.DescriptionFont, craftingItem.ItemLevel.ToString(), craftingLevelPosition, Color.White);
            }
            else
            {
                spriteBatch.DrawString(Fonts.DescriptionFont, craftingItem.ItemLevel.ToString(), craftingLevelPosition, Color.Red);
            }

            if (craftingItem.Mod1Text != null)
                spriteBatch.DrawString(Fonts.DescriptionFont, craftingItem.Mod1Text, mod1Position, Color.White);

            if (craftingItem.Mod2Text != null)
                spriteBatch.DrawString(Fonts.DescriptionFont, craftingItem.Mod2Text, mod2Position, Color.White);

            if (craftingItem.Mod3Text != null)
                spriteBatch.DrawString(Fonts.DescriptionFont, craftingItem.Mod3Text, mod3Position, Color.White);

            // A null description draws nothing; otherwise Fonts.DrawText draws the text at
            // descriptionPosition.
            if (craftingItem.Item.Description != null)
                Fonts.DrawText(craftingItem.Item.Description, spriteBatch, Fonts.DescriptionFont, Color.White, descriptionPosition, 455, 192);
        }
    }
}
