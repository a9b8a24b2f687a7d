/*
 * Shows the party inventory as seven tabbed lists (items, weapons, shields, armor, accessories,
 * crafting materials, key items) and lets usable non-combat items be applied to party members.
 * Column 0 of menuComponents holds the tabs, column 1 is swapped to the list of whichever tab is
 * highlighted, and column 2 is either null or the character picker, depending on the highlighted
 * list entry. The tab highlight handlers keep currentGear pointing at the list shown in column 1,
 * because highlightedGear indexes currentGear by column 1's highlighted position. Changing the
 * sort mode rebuilds every list from the party inventory and drops the picker, while using an item
 * removes one unit and rebuilds the lists. Draw renders the frames, item counts, party status
 * boxes and target cursors each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Builds on MultiMenu's menuComponents, lockedComponents, mouseOnlyComponent, activeComponent
    /// and switchToComponent; this class decides what sits in each of the three columns and reacts
    /// to highlight and select events.
    /// </summary>
    class ItemMenu : MultiMenu
    {
        /// <summary>
        /// Drawn first in Draw through CutsceneEngine, so every frame and text below is layered on
        /// top of it.
        /// </summary>
        private Cutscene backgroundCutscene;

        private Texture2D itemFrameTexture;
        private Texture2D itemListTexture;
        private Texture2D descriptionFrameTexture;
        private Texture2D statFrameTexture;
        private Texture2D miniCharacterTexture;

        /// <summary>
        /// Frame positions are absolute screen coordinates passed straight to SpriteBatch.Draw.
        /// </summary>
        private static readonly Vector2 descriptionFramePosition = new Vector2(126, 460);
        private static readonly Vector2 itemFramePosition = new Vector2(235, 158);
        private static readonly Vector2 statFramePosition = new Vector2(762, 133);

        private Texture2D itemsTabTexture;
        private Texture2D weaponsTabTexture;
        private Texture2D shieldsTabTexture;
        private Texture2D armorTabTexture;
        private Texture2D accessoriesTabTexture;
        private Texture2D craftingTabTexture;
        private Texture2D keyItemsTabTexture;
        /// <summary>
        /// Tab entries are placed at multiples of offsetToNextTab: seven tabs at 27 pixels each
        /// span 189 pixels, which fits inside the 190-pixel tabsSize height.
        /// </summary>
        private static readonly Vector2 tabsPosition = new Vector2(128, 158);
        private static readonly Vector2 tabsSize = new Vector2(108, 190);
        private static readonly Vector2 offsetToNextTab = new Vector2(0, 27);

        /// <summary>
        /// All seven list components share this position and size; only the one currently held in
        /// menuComponents[1] is shown.
        /// </summary>
        private static readonly Vector2 itemListStartPosition = new Vector2(240, 155);
        private static readonly Vector2 itemListSize = new Vector2(523, 297);

        private Texture2D titleTexture;
        private static readonly Vector2 titlePosition = new Vector2(1000, 77);

        private static readonly Vector2 descriptionPosition = new Vector2(130, 485);
        private static readonly int descriptionWidth = 626;
        private static readonly int descriptionHeight = 91;

        /// <summary>
        /// Used by DrawCharacterInfo for every status line.
        /// </summary>
        private SpriteFont font = Fonts.DescriptionFont;

        private Texture2D cursorTexture;

        private Texture2D sortDefaultActive;
        private Texture2D sortAbcActive;
        private Texture2D sortValueActive;
        private Texture2D sortDefaultInactive;
        private Texture2D sortAbcInactive;
        private Texture2D sortValueInactive;
        /// <summary>
        /// Screen positions of the three mouse-only sort buttons, left to right.
        /// </summary>
        private static readonly Vector2 sortDefaultPosition = new Vector2(236, 118);
        private static readonly Vector2 sortAbcPosition = new Vector2(301, 118);
        private static readonly Vector2 sortValuePosition = new Vector2(364, 118);

        /// <summary>
        /// Each party slot sits 96 pixels below the previous one, both for the drawn status boxes
        /// and for the picker entries; the Rel positions are offsets from a slot's top-left corner.
        /// </summary>
        private static readonly Vector2 miniCharacter1Position = new Vector2(787, 134);
        private static readonly Vector2 miniCharacterSize = new Vector2(359f, 93f);
        private static readonly Vector2 miniCharacterOffset = new Vector2(0, 96);
        private static readonly Vector2 miniCharactersSize = new Vector2(359, 479);
        private static readonly Vector2 miniCharacterRelLevelPosition = new Vector2(265, -2);
        private static readonly Vector2 miniCharacterRelNamePosition = new Vector2(104, -2);
        private static readonly Vector2 miniCharacterRelSHPosition = new Vector2(129, 26);
        private static readonly Vector2 miniCharacterRelHPPosition = new Vector2(262, 26);
        private static readonly Vector2 miniCharacterRelENPosition = new Vector2(129, 42);
        /// <summary>
        /// The target cursor for slot i is drawn at this point plus i * 96 in Y, so slot 2 gets a
        /// cursor at (987, 328).
        /// </summary>
        private static readonly Vector2 miniCharacter1CursorPosition = new Vector2(987, 136);

        /// <summary>
        /// Tab entries carry no text; they are only visible through the TextureSelected set in
        /// LoadContent.
        /// </summary>
        private MenuEntry itemsEntry = new MenuEntry("");
        private MenuEntry weaponsEntry = new MenuEntry("");
        private MenuEntry shieldsEntry = new MenuEntry("");
        private MenuEntry armorEntry = new MenuEntry("");
        private MenuEntry accessoriesEntry = new MenuEntry("");
        private MenuEntry craftingEntry = new MenuEntry("");
        private MenuEntry keyItemsEntry = new MenuEntry("");

        /// <summary>
        /// Sort buttons are registered with the mouse-only component, so they respond to the mouse
        /// and not to the tab or list navigation.
        /// </summary>
        private MenuEntry sortDefaultEntry = new MenuEntry();
        private MenuEntry sortByNameEntry = new MenuEntry();
        private MenuEntry sortByValueEntry = new MenuEntry();

        /// <summary>
        /// One list component per tab, each rebuilt from its matching list by fillMenuComponent.
        /// </summary>
        private ScrollableListComponent itemsComponent;
        private ScrollableListComponent weaponsComponent;
        private ScrollableListComponent shieldsComponent;
        private ScrollableListComponent armorComponent;
        private ScrollableListComponent accessoriesComponent;
        private ScrollableListComponent craftingComponent;
        private ScrollableListComponent keyItemsComponent;

        /// <summary>
        /// Character picker; it is placed into column 2 only while a usable non-combat item is
        /// highlighted or selected.
        /// </summary>
        private MenuComponent characterSelectComponent;

        /// <summary>
        /// Refers to the same List object as one of the seven lists below; because fillItemLists
        /// clears and refills those lists in place instead of replacing them, currentGear stays in
        /// step after a re-sort or an item use.
        /// </summary>
        private List<ContentEntry<Gear>> currentGear;

        private List<ContentEntry<Gear>> items = new List<ContentEntry<Gear>>();
        private List<ContentEntry<Gear>> weapons = new List<ContentEntry<Gear>>();
        private List<ContentEntry<Gear>> shields = new List<ContentEntry<Gear>>();
        private List<ContentEntry<Gear>> armor = new List<ContentEntry<Gear>>();
        private List<ContentEntry<Gear>> accessories = new List<ContentEntry<Gear>>();
        private List<ContentEntry<Gear>> crafting = new List<ContentEntry<Gear>>();
        private List<ContentEntry<Gear>> keyItems = new List<ContentEntry<Gear>>();

        /// <summary>
        /// Orders entries by Content.Name using String.CompareTo, which is culture-sensitive.
        /// </summary>
        public static Comparison<ContentEntry<Gear>> ByNameComparison = (e1, e2) => { return e1.Content.Name.CompareTo(e2.Content.Name); };
        /// <summary>
        /// Compares e2 against e1, so higher gold values come first: entries worth 50 and 200 end
        /// up as 200, then 50.
        /// </summary>
        public static Comparison<ContentEntry<Gear>> ByGoldValueComparison = (e1, e2) => { return e2.Content.GoldValue.CompareTo(e1.Content.GoldValue); };

        /// <summary>
        /// Starts as Default, the enum's zero value, until a sort button or the cycle key changes
        /// it.
        /// </summary>
        ItemSortMode sortMode;
        /// <summary>
        /// Count is not handled by any switch here; ChangeSortModeSelected does nothing while
        /// sortMode holds it.
        /// </summary>
        public enum ItemSortMode
        {
            Default,
            ByName,
            ByGoldValue,
            Count
        }

        /// <summary>
        /// Builds a label such as "Sort: By value"; any mode without its own case, including Count,
        /// yields "Sort: Undefined".
        /// </summary>
        private String getSortModeName(ItemSortMode mode)
        {
            String strMode = "Sort: ";
            switch (mode)
            {
                case ItemSortMode.Default: return strMode + "Default";
                case ItemSortMode.ByName: return strMode + "By name";
                case ItemSortMode.ByGoldValue: return strMode + "By value";
                default: return strMode + "Undefined";
            }
        }

        /// <summary>
        /// Reads Session.Party while building the picker and the lists, so the party must be set up
        /// before this menu is created.
        /// </summary>
        public ItemMenu(Cutscene backgroundCutscene)
        {
            this.backgroundCutscene = backgroundCutscene;
            // Three columns: 0 is the tabs, 1 the active list, 2 the character picker or null.
            menuComponents = new MenuComponent[3];
            lockedComponents = new bool[3];

            //initialize tabs component
            menuComponents[0] = new VerticalTabComponent();
            menuComponents[0].Position = tabsPosition;
            menuComponents[0].Size = tabsSize;

            //initialize mouse-only component
            mouseOnlyComponent = new MouseOnlyComponent();

            // Each sort button's Selected event switches the mode and rebuilds every list.
            sortDefaultEntry.Selected += new EventHandler<EventArgs>(SortDefaultSelected);
            sortDefaultEntry.Position = sortDefaultPosition;
            mouseOnlyComponent.AddToMenuEntries(sortDefaultEntry);

            sortByNameEntry.Selected += new EventHandler<EventArgs>(SortByNameSelected);
            sortByNameEntry.Position = sortAbcPosition;
            mouseOnlyComponent.AddToMenuEntries(sortByNameEntry);

            sortByValueEntry.Selected += new EventHandler<EventArgs>(SortByValueSelected);
            sortByValueEntry.Position = sortValuePosition;
            mouseOnlyComponent.AddToMenuEntries(sortByValueEntry);

            //initialize character selection
            characterSelectComponent = new ListComponent(Fonts.DescriptionFont);
            characterSelectComponent.Position = miniCharacter1Position;
            characterSelectComponent.Size = miniCharactersSize;
            characterSelectComponent.Active = false;

            // Slot positions start at (-1, -1) and step 96 pixels down per player: the first name
            // is drawn at (105, -1) and the second player's mouse-over area begins at (-1, 95).
            Vector2 position = new Vector2(-1, -1);
            MenuEntry entry;
            foreach (Player player in Session.Party.AllPlayers)
            {
                entry = new MenuEntry(player.Name);
                entry.Description = "";
                entry.MouseOverPosition = position;
                entry.MouseOverSize = miniCharacterSize;
                entry.Position = position + miniCharacterRelNamePosition + Vector2.One;
                // Highlighting a different player recomputes highlightedTargets, so the cursors
                // follow the picker; selecting one applies the highlighted item.
                entry.Highlighted += new EventHandler<EventArgs>(UpdateAdjacentTargets);
                entry.Selected += new EventHandler<EventArgs>(PlayerSelected);
                characterSelectComponent.AddToMenuEntries(entry);
                position += miniCharacterOffset;
            }

            // Column 2 stays empty until a usable item in the list is highlighted.
            menuComponents[2] = null;

            //initialize item components
            itemsComponent = new ScrollableListComponent(Fonts.DescriptionFont);
            itemsComponent.Position = itemListStartPosition;
            itemsComponent.Size = itemListSize;

            weaponsComponent = new ScrollableListComponent(Fonts.DescriptionFont);
            weaponsComponent.Position = itemListStartPosition;            
            weaponsComponent.Size = itemListSize;

            shieldsComponent = new ScrollableListComponent(Fonts.DescriptionFont);
            shieldsComponent.Position = itemListStartPosition;            
            shieldsComponent.Size = itemListSize;

            armorComponent = new ScrollableListComponent(Fonts.DescriptionFont);
            armorComponent.Position = itemListStartPosition;           
            armorComponent.Size = itemListSize;

            accessoriesComponent = new ScrollableListComponent(Fonts.DescriptionFont);
            accessoriesComponent.Position = itemListStartPosition;           
            accessoriesComponent.Size = itemListSize;

            craftingComponent = new ScrollableListComponent(Fonts.DescriptionFont);
            craftingComponent.Position = itemListStartPosition;            
            craftingComponent.Size = itemListSize;

            keyItemsComponent = new ScrollableListComponent(Fonts.DescriptionFont);
            keyItemsComponent.Position = itemListStartPosition;            
            keyItemsComponent.Size = itemListSize;

            //initialize tab entries
            itemsEntry.Description = "";
            itemsEntry.Highlighted += new EventHandler<EventArgs>(itemsEntryHighlighted);
            itemsEntry.Selected += new EventHandler<EventArgs>(tabSelected);
            itemsEntry.Position = Vector2.Zero;
            menuComponents[0].AddToMenuEntries(itemsEntry);
            
            weaponsEntry.Description = "";
            weaponsEntry.Highlighted += new EventHandler<EventArgs>(weaponsEntryHighlighted);
            weaponsEntry.Selected += new EventHandler<EventArgs>(tabSelected);
            weaponsEntry.Position = offsetToNextTab;
            menuComponents[0].AddToMenuEntries(weaponsEntry);
            
            shieldsEntry.Description = "";
            shieldsEntry.Highlighted += new EventHandler<EventArgs>(shieldsEntryHighlighted);
            shieldsEntry.Selected += new EventHandler<EventArgs>(tabSelected);
            shieldsEntry.Position = offsetToNextTab * 2;
            menuComponents[0].AddToMenuEntries(shieldsEntry);
            
            armorEntry.Description = "";
            armorEntry.Highlighted += new EventHandler<EventArgs>(armorEntryHighlighted);
            armorEntry.Selected += new EventHandler<EventArgs>(tabSelected);
            armorEntry.Position = offsetToNextTab * 3;
            menuComponents[0].AddToMenuEntries(armorEntry);
            
            accessoriesEntry.Description = "";
            accessoriesEntry.Highlighted += new EventHandler<EventArgs>(accessoriesEntryHighlighted);
            accessoriesEntry.Selected += new EventHandler<EventArgs>(tabSelected);
            accessoriesEntry.Position = offsetToNextTab * 4;
            menuComponents[0].AddToMenuEntries(accessoriesEntry);
            
            craftingEntry.Description = "";
            craftingEntry.Highlighted += new EventHandler<EventArgs>(craftingEntryHighlighted);
            craftingEntry.Selected += new EventHandler<EventArgs>(tabSelected);
            craftingEntry.Position = offsetToNextTab * 5;
            menuComponents[0].AddToMenuEntries(craftingEntry);

            keyItemsEntry.Description = "";
            keyItemsEntry.Highlighted += new EventHandler<EventArgs>(keyItemsEntryHighlighted);
            keyItemsEntry.Selected += new EventHandler<EventArgs>(tabSelected);
            keyItemsEntry.Position = offsetToNextTab * 6;
            menuComponents[0].AddToMenuEntries(keyItemsEntry);

            //fill item lists

            fillItemLists();
            fillMenuComponent(itemsComponent,items);
            fillMenuComponent(weaponsComponent, weapons);
            fillMenuComponent(shieldsComponent, shields);
            fillMenuComponent(armorComponent, armor);
            fillMenuComponent(accessoriesComponent, accessories);
            fillMenuComponent(craftingComponent, crafting);
            fillMenuComponent(keyItemsComponent, keyItems);

            //item components should have no focus
            itemsComponent.Active = false;
            weaponsComponent.Active = false;
            shieldsComponent.Active = false;
            armorComponent.Active = false;
            accessoriesComponent.Active = false;
            craftingComponent.Active = false;
            keyItemsComponent.Active = false;

            //trick the tab entry in highlight its items list
            itemsEntry.OnHighlightEntry();
        }

        /// <summary>
        /// Rebuilds all seven lists from the party inventory and sorts each by the current
        /// sortMode; list order here must match the entry order that fillMenuComponent creates,
        /// because highlightedGear maps a list index back to a gear entry.
        /// </summary>
        private void fillItemLists()
        {
            items.Clear();
            //Filter consumable items here.
            items.AddRange(Session.Party.InventoryFindAll(
                e =>
                {
                    // Entries with null content or content that is not an Item are skipped.
                    if (e.Content == null || !(e.Content is Item))
                        return false;
                    Item item = e.Content as Item;
                    // An Item is non-combat when every bit of the NonCombat flag is set in Usage;
                    // the combat filter below is the exact negation, so each Item lands in exactly
                    // one of the two groups.
                    return (item.Usage & Item.ItemUsage.NonCombat) == Item.ItemUsage.NonCombat;
                }
            ));

            // In Default mode each group is sorted by name on its own, so all non-combat items
            // stay listed before all combat items.
            if (sortMode == ItemSortMode.Default)
            {
                items.Sort((i1, i2) => { return i1.Content.Name.CompareTo(i2.Content.Name); });
            }

            //Filter combat items here
            List<ContentEntry<Gear>> combatItems = Session.Party.InventoryFindAll(
                e =>
                {
                    if (e.Content == null || !(e.Content is Item))
                        return false;
                    Item item = e.Content as Item;
                    return !((item.Usage & Item.ItemUsage.NonCombat) == Item.ItemUsage.NonCombat);
                }
            );

            // Same name sort as the non-combat group, applied only in Default mode.
            if (sortMode == ItemSortMode.Default)
            {
                combatItems.Sort((i1, i2) => { return i1.Content.Name.CompareTo(i2.Content.Name); });
            }

            // Appended after the non-combat group; in Default mode this keeps the two groups
            // apart.
            items.AddRange(combatItems);

            // In ByName or ByGoldValue mode the combined list is re-sorted as a whole, so combat
            // and non-combat items are mixed together.
            if (sortMode == ItemSortMode.ByName)
            {
                items.Sort(ByNameComparison);
            }
            else if (sortMode == ItemSortMode.ByGoldValue)
            {
                items.Sort(ByGoldValueComparison);
            }


            weapons.Clear();
            weapons.AddRange(Session.Party.InventoryFindAll(
                e =>
                {
                    return e.Content != null
                        && e.Content is Weapon;
                }
            ));

            // Equipment lists have no separate default order: Default and ByName both sort by
            // name.
            if (sortMode == ItemSortMode.ByGoldValue)
            {
                weapons.Sort(ByGoldValueComparison);
            }
            else
            {
                weapons.Sort(ByNameComparison);
            }

            shields.Clear();
            shields.AddRange(Session.Party.InventoryFindAll(
                e =>
                {
                    // Shields, armor and accessories all come from Armor content and are told
                    // apart only by Slot.
                    if (e.Content == null || !(e.Content is Armor))
                        return false;
                    Armor armor = e.Content as Armor;
                    return armor.Slot == Armor.ArmorSlot.Shield;
                }
            ));

            if (sortMode == ItemSortMode.ByGoldValue)
            {
                shields.Sort(ByGoldValueComparison);
            }
            else
            {
                shields.Sort(ByNameComparison);
            }

            armor.Clear();
            armor.AddRange(Session.Party.InventoryFindAll(
                e =>
                {
                    if (e.Content == null || !(e.Content is Armor))
                        return false;
                    Armor armor = e.Content as Armor;
                    return armor.Slot == Armor.ArmorSlot.Armor;
                }
            ));

            if (sortMode == ItemSortMode.ByGoldValue)
            {
                armor.Sort(ByGoldValueComparison);
            }
            else
            {
                armor.Sort(ByNameComparison);
            }

            accessories.Clear();
            accessories.AddRange(Session.Party.InventoryFindAll(
                e =>
                {
                    if (e.Content == null || !(e.Content is Armor))
                        return false;
                    Armor armor = e.Content as Armor;
                    return armor.Slot == Armor.ArmorSlot.Accessory;
                }
            ));

            if (sortMode == ItemSortMode.ByGoldValue)
            {
                accessories.Sort(ByGoldValueComparison);
            }
            else
            {
                accessories.Sort(ByNameComparison);
            }
            
            crafting.Clear();
            crafting.AddRange(Session.Party.InventoryFindAll(
                e =>
                {
                    // Crafting materials with a positive gold value form the crafting tab; a value
                    // of 0 or less moves the material to the key items tab instead.
                    return e.Content != null &&
                           e.Content is CraftingMaterial
                        && e.Content.GoldValue > 0;
                }
            ));

            if (sortMode == ItemSortMode.ByGoldValue)
            {
                crafting.Sort(ByGoldValueComparison);
            }
            else
            {
                crafting.Sort(ByNameComparison);
            }
            
            keyItems.Clear();
            keyItems.AddRange(Session.Party.InventoryFindAll(
                e =>
                {
                    // Key items are crafting materials worth 0 or less; any whose name contains
                    // "DataDisc" appear in neither this tab nor the crafting tab.
                    return e.Content != null &&
                           e.Content is CraftingMaterial
                        && e.Content.GoldValue <= 0
                        && !e.Content.Name.Contains("DataDisc");
                }
            ));
            
            // Key items are always sorted by name, whatever the sort mode.
            keyItems.Sort(ByNameComparison);
        }

        /// <summary>
        /// Clears the component and adds one entry per list element, in list order, so entry index
        /// i corresponds to list[i].
        /// </summary>
        private void fillMenuComponent(MenuComponent component, List<ContentEntry<Gear>> list)
        {
            Vector2 position = Vector2.Zero;
            component.Clear();
            MenuEntry entry;
            Item item;
            foreach (ContentEntry<Gear> gearEntry in list)
            {
                entry = new MenuEntry(gearEntry.Content.Name);
                entry.Description = gearEntry.Content.Description;
                // The inventory count is kept in ShortDescription, which Draw right-aligns beside
                // the name.
                entry.ShortDescription = gearEntry.Count.ToString();
                entry.Position = position;
                // Mouse-over area is 520 pixels wide and one line tall, matching the right edge
                // used for the count text in Draw.
                entry.MouseOverSize = new Vector2(520, Fonts.DescriptionFont.LineSpacing);
                if (gearEntry.Content is Item)
                {
                    item = gearEntry.Content as Item;
                    // Only Items with a positive count, a positive gold value and the NonCombat
                    // flag can be selected to open the picker; all other entries just clear column
                    // 2 when highlighted.
                    if (gearEntry.Count > 0 && item.GoldValue > 0 && ((item.Usage & Item.ItemUsage.NonCombat) == Item.ItemUsage.NonCombat))
                    {
                        entry.Highlighted += new EventHandler<EventArgs>(NonCombatItemHighlighted);
                        entry.Selected += new EventHandler<EventArgs>(NonCombatItemSelected);
                    }
                    else
                    {
                        entry.Highlighted += new EventHandler<EventArgs>(OtherItemHighlighted);
                    }
                }
                else
                {
                    entry.Highlighted += new EventHandler<EventArgs>(OtherItemHighlighted);
                }
                component.AddToMenuEntries(entry);
                // Entries are stacked one line apart starting at the component's origin.
                position.Y += component.Font.LineSpacing;
            }
        }

        /// <summary>
        /// Loads every texture from Session.MenuContent through localized asset names, then wires
        /// the sort and tab entries to their textures.
        /// </summary>
        public override void LoadContent()
        {
            ContentManager content = Session.MenuContent;

            itemFrameTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\item_menu\item_frame", content));
            descriptionFrameTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\skill_menu\description_frame", content));
            itemListTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\item_menu\item_list", content));
            statFrameTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\stat_frame", content));
            titleTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\item_menu\items", content));
            miniCharacterTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\mini_character", content));

            itemsTabTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\item_menu\items_items", content));
            weaponsTabTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\item_menu\items_weapons", content));
            shieldsTabTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\item_menu\items_shields", content));
            armorTabTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\item_menu\items_armor", content));
            accessoriesTabTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\item_menu\items_accessories", content));
            craftingTabTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\item_menu\items_crafting", content));
            keyItemsTabTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\item_menu\items_keyitems", content));

            cursorTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\cursor", content));

            sortDefaultActive = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\sort_auto_active", content));
            sortAbcActive = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\sort_abc_active", content));
            sortValueActive = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\sort_value_active", content));
            sortDefaultInactive = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\sort_auto_inactive", content));
            sortAbcInactive = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\sort_abc_inactive", content));
            sortValueInactive = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\sort_value_inactive", content));

            // Default is the initial sort mode, so its button shows the active texture in both
            // states; the other two show inactive until selected.
            sortDefaultEntry.Texture = sortDefaultActive;
            sortDefaultEntry.TextureSelected = sortDefaultActive;
            sortByNameEntry.Texture = sortAbcInactive;
            sortByNameEntry.TextureSelected = sortAbcActive;
            sortByValueEntry.Texture = sortValueInactive;
            sortByValueEntry.TextureSelected = sortValueActive;

            //MenuEntries don't have textures when they are not selected, leave them empty
            itemsEntry.TextureSelected = itemsTabTexture;
            weaponsEntry.TextureSelected = weaponsTabTexture;
            shieldsEntry.TextureSelected = shieldsTabTexture;
            armorEntry.TextureSelected = armorTabTexture;
            accessoriesEntry.TextureSelected = accessoriesTabTexture;
            craftingEntry.TextureSelected = craftingTabTexture;
            keyItemsEntry.TextureSelected = keyItemsTabTexture;

            // Runs after the entry textures are set, so the base class sees entries that already
            // carry them.
            base.LoadContent();
        }

        /// <summary>
        /// Each tab highlight handler swaps column 1 and currentGear together, clears column 2,
        /// then recomputes targets, which clears them because column 2 is null.
        /// </summary>
        private void itemsEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = itemsComponent;
            menuComponents[2] = null;
            currentGear = items;
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }

        private void weaponsEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = weaponsComponent;
            menuComponents[2] = null;
            currentGear = weapons;
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }
        
        private void shieldsEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = shieldsComponent;
            menuComponents[2] = null;
            currentGear = shields;
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }
        
        private void armorEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = armorComponent;
            menuComponents[2] = null;
            currentGear = armor;
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }
        
        private void accessoriesEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = accessoriesComponent;
            menuComponents[2] = null;
            currentGear = accessories;
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }
        
        private void craftingEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = craftingComponent;
            menuComponents[2] = null;
            currentGear = crafting;
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }

        private void keyItemsEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = keyItemsComponent;
            menuComponents[2] = null;
            currentGear = keyItems;
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shared by all seven tabs: moves focus from the tab column into whichever list column 1
        /// holds at that moment.
        /// </summary>
        private void tabSelected(object sender, EventArgs e)
        {
            switchToComponent(1, true);
        }

        /// <summary>
        /// Shows the picker beside the list while a usable item is highlighted, and recomputes
        /// targets so the cursors preview who the item would reach.
        /// </summary>
        private void NonCombatItemHighlighted(object sender, EventArgs e)
        {
            menuComponents[2] = characterSelectComponent;            
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }

        /// <summary>
        /// Like the highlight handler, but also moves focus into the picker column so a player can
        /// be chosen.
        /// </summary>
        private void NonCombatItemSelected(object sender, EventArgs e)
        {
            menuComponents[2] = characterSelectComponent;
            UpdateAdjacentTargets(this, EventArgs.Empty);
            switchToComponent(2, true);
        }

        /// <summary>
        /// Hides the picker and, through UpdateAdjacentTargets, clears all target cursors.
        /// </summary>
        private void OtherItemHighlighted(object sender, EventArgs e)
        {
            menuComponents[2] = null;            
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the list entry behind column 1's highlighted row, or null when the index is out
        /// of range (for example -1, or any index into an empty list) or when the content is not an
        /// Item.
        /// </summary>
        private ContentEntry<Gear> highlightedGear
        {
            get
            {
                // Relies on column 1 and currentGear having been switched together by the tab
                // handlers.
                int i = menuComponents[1].HighlightedEntryPosition;
                if (i < 0 || i >= currentGear.Count)
                    return null;
                if (currentGear[i].Content is Item)
                    return currentGear[i];
                return null;
            }
        }

        /// <summary>
        /// Party indices that would receive the highlighted item: the picker's highlighted slot
        /// first, then any neighbours.
        /// </summary>
        private List<int> highlightedTargets = new List<int>(4);
        /// <summary>
        /// Fills highlightedTargets only when an Item is highlighted and the picker is in column 2;
        /// otherwise the list stays empty and Draw shows no cursors.
        /// </summary>
        private void UpdateAdjacentTargets(object sender, EventArgs e)
        {
            highlightedTargets.Clear();
            ContentEntry<Gear> gear = highlightedGear;
            if (gear == null || menuComponents[2] == null)
                return;

            Item item = gear.Content as Item;
            // The highlighted player is always the first target, even when the item has no
            // adjacent targets.
            highlightedTargets.Add(menuComponents[2].HighlightedEntryPosition);
            if (item.AdjacentTargets > 0)
            {
                int i = menuComponents[2].HighlightedEntryPosition;
                int factor = 1;
                int limit = item.AdjacentTargets;
                int max = Session.Party.AllPlayersCount - 1;
                // Walks outward from the centre slot, taking up to AdjacentTargets neighbours that
                // exist; max counts how many other slots remain, so the loop stops once every
                // other party member has been added. With 4 players, slot 0 highlighted and
                // AdjacentTargets 2, it tries 1 (added), -1 (skipped), 2 (added) and stops with
                // targets 0, 1, 2.
                while (limit > 0 && max > 0)
                {
                    if ((i + factor) < Session.Party.AllPlayersCount && (i + factor) >= 0)
                    {
                        highlightedTargets.Add(i + factor);
                        limit--;
                        max--;
                    }
                    // The offset sequence is +1, -1, +2, -2, +3 and so on, alternating sides at
                    // growing distance.
                    if (factor > 0)
                        factor *= -1;
                    else
                        factor = factor * (-1) + 1;
                }
            }
        }

        /// <summary>
        /// Applies the highlighted item to every slot in highlightedTargets and consumes one unit
        /// if it changed at least one player.
        /// </summary>
        void PlayerSelected(object sender, EventArgs e)
        {
            ContentEntry<Gear> gear = highlightedGear;
            Item item = gear.Content as Item;
            bool worked = false;
            Player player;
            foreach (int i in highlightedTargets)
            {
                player = Session.Party.AllPlayersGet(i);
                if (player != null)
                    worked |= UseItemOnPlayer(player, item);
            }
            if (!worked)
                return;

            // Only one unit is removed per use; the lists are rebuilt and only the items component
            // is refilled, since items are the only entries that reach this handler.
            Session.Party.RemoveFromInventory(gear.Content, 1);
            fillItemLists();
            fillMenuComponent(itemsComponent, items);
            // When the used entry's count reads zero, focus goes back to the list, the picker
            // column is dropped and the list component is re-initialized.
            if (gear.Count == 0)
            {
                switchToComponent(1, false);
                menuComponents[2] = null;
                menuComponents[1].Initialize();
            }
        }

        /// <summary>
        /// Returns true only when the player's CurrentStatistics differ after the item's effect is
        /// added to the StatisticsModifiers.
        /// </summary>
        public static bool UseItemOnPlayer(Player player, Item item)
        {
            StatisticsValue oldValue = player.CurrentStatistics;
            StatisticsValue effect = item.TargetEffectRange.GenerateValue(Session.Random);
            // The percent range is scaled by one hundredth of the player's CharacterStatistics, so
            // a rolled 20 against a value of 300 adds 60 on top of the flat effect.
            effect += item.TargetEffectRangePercent.GenerateValue(Session.Random) * (player.CharacterStatistics / 100);
            // Both random rolls happen before these checks, so Session.Random advances even when
            // the item is rejected.
            if (item.IsUsableOnDeadCharacter && oldValue.HealthPoints > 0)
                return false; // If item is revive item only allow it being used on dead characters.
            if (!item.IsUsableOnDeadCharacter && oldValue.HealthPoints <= 0)
                return false; // Vice versa

            player.StatisticsModifiers += effect;
            // Modifiers are clamped at zero after the effect is added, so an effect can never push
            // a statistic past its maximum.
            player.StatisticsModifiers.ApplyMinimum(StatisticsValue.Zero);

            // An effect that leaves CurrentStatistics unchanged counts as a failure, so
            // PlayerSelected consumes nothing for this player.
            if (oldValue.Equals(player.CurrentStatistics))
                return false;
            return true;
        }

        /// <summary>
        /// Cycles Default, then ByName, then ByGoldValue, then back to Default, reusing the button
        /// handlers so textures and lists update the same way as a mouse click.
        /// </summary>
        private void ChangeSortModeSelected(object sender, EventArgs e)
        {
            switch (sortMode)
            {
                case ItemSortMode.Default: SortByNameSelected(this, EventArgs.Empty); break;
                case ItemSortMode.ByName: SortByValueSelected(this, EventArgs.Empty); break;
                case ItemSortMode.ByGoldValue: SortDefaultSelected(this, EventArgs.Empty); break;
            }
        }

        /// <summary>
        /// Each sort handler sets the mode, shows only its own button as active, rebuilds all seven
        /// lists and components, drops the picker and clears the target cursors.
        /// </summary>
        private void SortDefaultSelected(object sender, EventArgs e)
        {
            sortMode = ItemSortMode.Default;

            sortDefaultEntry.Texture = sortDefaultActive;
            sortByNameEntry.Texture = sortAbcInactive;
            sortByValueEntry.Texture = sortValueInactive;

            fillItemLists();
            fillMenuComponent(itemsComponent, items);
            fillMenuComponent(weaponsComponent, weapons);
            fillMenuComponent(shieldsComponent, shields);
            fillMenuComponent(armorComponent, armor);
            fillMenuComponent(accessoriesComponent, accessories);
            fillMenuComponent(craftingComponent, crafting);
            fillMenuComponent(keyItemsComponent, keyItems);

            // The picker is dropped because the rebuilt lists may put a different entry under the
            // highlighted row.
            menuComponents[2] = null;
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }

        private void SortByNameSelected(object sender, EventArgs e)
        {
            sortMode = ItemSortMode.ByName;

            sortDefaultEntry.Texture = sortDefaultInactive;
            sortByNameEntry.Texture = sortAbcActive;
            sortByValueEntry.Texture = sortValueInactive;

            fillItemLists();
            fillMenuComponent(itemsComponent, items);
            fillMenuComponent(weaponsComponent, weapons);
            fillMenuComponent(shieldsComponent, shields);
            fillMenuComponent(armorComponent, armor);
            fillMenuComponent(accessoriesComponent, accessories);
            fillMenuComponent(craftingComponent, crafting);
            fillMenuComponent(keyItemsComponent, keyItems);
            menuComponents[2] = null;
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }

        private void SortByValueSelected(object sender, EventArgs e)
        {
            sortMode = ItemSortMode.ByGoldValue;

            sortDefaultEntry.Texture = sortDefaultInactive;
            sortByNameEntry.Texture = sortAbcInactive;
            sortByValueEntry.Texture = sortValueActive;

            fillItemLists();
            fillMenuComponent(itemsComponent, items);
            fillMenuComponent(weaponsComponent, weapons);
            fillMenuComponent(shieldsComponent, shields);
            fillMenuComponent(armorComponent, armor);
            fillMenuComponent(accessoriesComponent, accessories);
            fillMenuComponent(craftingComponent, crafting);
            fillMenuComponent(keyItemsComponent, keyItems);
            menuComponents[2] = null;
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }

        /// <summary>
        /// The TriggerDesc action cycles the sort mode before the base class handles its own
        /// navigation input.
        /// </summary>
        public override void HandleInput()
        {
            if (InputManager.IsActionTriggered(AphelionData.Action.TriggerDesc))
            {
                ChangeSortModeSelected(this, EventArgs.Empty);
            }

            base.HandleInput();
        }

        /// <summary>
        /// Adds nothing to the base update; all state changes here are event-driven.
        /// </summary>
        public override void Update(GameTime gameTime, Boolean otherScreenHasFocus, Boolean coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draws inside one SpriteBatch.Begin/End pair, in back-to-front order, then calls
        /// base.Draw after the batch is ended.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;

            spriteBatch.Begin();
            CutsceneEngine.Draw(backgroundCutscene, spriteBatch, gameTime);

            spriteBatch.Draw(itemListTexture, tabsPosition, Color.White);

            spriteBatch.Draw(itemFrameTexture, itemFramePosition, Color.White);
            spriteBatch.Draw(statFrameTexture, statFramePosition, Color.White);
            spriteBatch.Draw(descriptionFrameTexture, descriptionFramePosition, Color.White);
            spriteBatch.Draw(titleTexture, titlePosition, Color.White);

            // The description of the highlighted list entry is shown only when focus is on column
            // 1 or beyond.
            if (activeComponent >= 1 && menuComponents[1].HighlightedMenuEntry != null)
            {
                Fonts.DrawText(menuComponents[1].HighlightedMenuEntry.Description,
                                spriteBatch, Fonts.DescriptionFont, Color.White, descriptionPosition,
                                descriptionWidth, descriptionHeight);
            }

            //item list
            foreach (MenuEntry entry in menuComponents[1].MenuEntries)
            {
                // Counts are right-aligned to a point 520 pixels right of the list origin: a count
                // measuring 18 pixels wide starts at x offset 502.
                spriteBatch.DrawString(Fonts.DescriptionFont, entry.ShortDescription,
                        menuComponents[1].Position + entry.Position + new Vector2(520 - Fonts.DescriptionFont.MeasureString(entry.ShortDescription).X, 0), Color.White);
            }

            int drawnMembers = 0;
            Vector2 position;
            //party members that are fighting first
            position = miniCharacter1Position;
            // Active players fill the first slots and inactive players follow, each slot 96 pixels
            // lower than the last.
            foreach (Player player in Session.Party.ActivePlayers)
            {
                DrawCharacterInfo(position, player);
                position += miniCharacterOffset;
                drawnMembers++;
            }

            //inactive members last
            foreach (Player player in Session.Party.InactivePlayers)
            {
                // Only inactive players are capped by Party.MaxMembers; the active players above
                // are always drawn.
                if (drawnMembers >= Party.MaxMembers)
                    break;

                DrawCharacterInfo(position, player);
                position += miniCharacterOffset;
                drawnMembers++;
                
            }

            // One cursor per target index, placed by slot index rather than by the order the
            // status boxes were drawn in.
            foreach (int i in highlightedTargets)
            {
                position = miniCharacter1CursorPosition;
                position += new Vector2(0, i * miniCharacterOffset.Y);
                spriteBatch.Draw(cursorTexture, position, Color.White);
            }

            spriteBatch.End();

            // Called after spriteBatch.End, so whatever the base class draws goes on top of this
            // screen's frames.
            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws one party slot: frame, level, shield, energy and HP as current/max rounded with
        /// Math.Round, the name and a 91x91 portrait offset 2 pixels into the frame.
        /// </summary>
        private void DrawCharacterInfo(Vector2 position, Player player)
        {
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;

            spriteBatch.Draw(miniCharacterTexture, position, Color.White);

            spriteBatch.DrawString(font, player.CharacterLevel.ToString(), position + miniCharacterRelLevelPosition, Color.White);
            spriteBatch.DrawString(font, Math.Round(player.CurrentStatistics.Shield).ToString() + "/" +
                                        Math.Round(player.CharacterStatistics.Shield).ToString(),
                                        position + miniCharacterRelSHPosition, Color.White);
            spriteBatch.DrawString(font, Math.Round(player.CurrentStatistics.Energy).ToString() + "/" +
                                        Math.Round(player.CharacterStatistics.Energy).ToString(),
                                        position + miniCharacterRelENPosition, Color.White);
            spriteBatch.DrawString(font, Math.Round(player.CurrentStatistics.HealthPoints).ToString() + "/" +
                                        Math.Round(player.CharacterStatistics.HealthPoints).ToString(),
                                        position + miniCharacterRelHPPosition, (player.CurrentStatistics.HealthPoints == 0) ? Color.Red : Color.White);

            spriteBatch.DrawString(font, player.Name, position + miniCharacterRelNamePosition, Color.White);

            spriteBatch.Draw(player.MenuPortraitTexture,
                              new Rectangle(Convert.ToInt32(position.X + 2), Convert.ToInt32(position.Y + 2),
                                            91, 91),
                              Color.White);
        }
    }
}
