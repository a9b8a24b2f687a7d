#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AphelionData;
using Aphelion;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

#endregion

namespace Aphelion
{
    /// <summary>
    /// The menu that handles the player's interaction with the shop.
    /// </summary>
    class ShopMenu : MultiMenu
    {
        /// <summary>
        /// The index of the menu component holding the buy or sell list.
        /// </summary>
        private const int ITEM_LIST_COMPONENT = 1;

        #region Textures

        /// <summary>
        /// The background texture.
        /// </summary>
        Texture2D backgroundTexture;

        /// <summary>
        /// The texture of the part of the visual interface displaying the player's credits.
        /// </summary>
        Texture2D shopTexture;

        /// <summary>
        /// The texture of the part of the visual interface used in the Buy tab.
        /// </summary>
        Texture2D buyTexture;

        /// <summary>
        /// The texture of the part of the visual interface used in the Sell tab.
        /// </summary>
        Texture2D sellTexture;

        /// <summary>
        /// The texture of a single frame displaying a party member and whether they are eligible to receive a given piece of gear.
        /// </summary>
        Texture2D canEquipFrame;

        /// <summary>
        /// The texture of a single frame displaying the stats of a party member after potentially equipping the currently highlighted piece of gear.
        /// </summary>
        Texture2D statsFrame;

        /// <summary>
        /// The texture displaying the default sort mode as active.
        /// </summary>
        private Texture2D sortDefaultActive;

        /// <summary>
        /// The texture displaying the alphabetical sort mode as active.
        /// </summary>
        private Texture2D sortAbcActive;

        /// <summary>
        /// The texture displaying the sort by item value as active.
        /// </summary>
        private Texture2D sortValueActive;

        /// <summary>
        /// The texture displaying the default sort mode as inactive.
        /// </summary>
        private Texture2D sortDefaultInactive;

        /// <summary>
        /// The texture displaying the alphabetical sort mode as inactive.
        /// </summary>
        private Texture2D sortAbcInactive;

        /// <summary>
        /// The texture displaying the sort by item value as inactive.
        /// </summary>
        private Texture2D sortValueInactive;
        #endregion

        #region Fonts

        /// <summary>
        /// The font used for text across the shop menu.
        /// </summary>
        SpriteFont font = Fonts.DescriptionFont;

        #endregion

        #region Menu Entries and Lists

        /// <summary>
        /// The store displayed in this menu. The store itself is never changed.
        /// </summary>
        Store store;

        /// <summary>
        /// A list containing the gear copied from the store, so that the store object itself can't be changed.
        /// </summary>
        List<Gear> storeGearList;

        /// <summary>
        /// The component containing all gear the shop has to offer in a scrollable manner.
        /// </summary>
        ScrollableListComponent buyComponent = new ScrollableListComponent(Fonts.DescriptionFont);

        /// <summary>
        /// The component containing all gear that can potentially be sold to the shop.
        /// </summary>
        ScrollableListComponent sellComponent = new ScrollableListComponent(Fonts.DescriptionFont);

        /// <summary>
        /// The menu entry for the default sort mode.
        /// </summary>
        private MenuEntry sortDefaultEntry = new MenuEntry();

        /// <summary>
        /// The menu entry for the sort-by-name sort mode.
        /// </summary>
        private MenuEntry sortByNameEntry = new MenuEntry();

        /// <summary>
        /// The menu entry for the sort-by-value sort mode.
        /// </summary>
        private MenuEntry sortByValueEntry = new MenuEntry();

        /// <summary>
        /// The currently active sorting mode.
        /// </summary>
        private ItemMenu.ItemSortMode sortMode;

        /// <summary>
        /// A list of all copies of the original player objects so stats can be calculated without influencing the original player objects.
        /// </summary>
        List<Player> clonedPlayers = new List<Player>(Party.MaxMembers);

        /// <summary>
        /// An array determining whether the associated party member (by index) can use the currently highlighted piece of gear.
        /// </summary>
        bool[] clonedPlayersCanEquip = new bool[Party.MaxMembers];

        /// <summary>
        /// The menu entry for the Buy option at the top left of the shop interface.
        /// </summary>
        MenuEntry buyEntry;

        /// <summary>
        /// The menu entry for the Sell option at the top left of the shop interface.
        /// </summary>
        MenuEntry sellEntry;

        /// <summary>
        /// A filter copy of the global inventory, so all items that players can re-sell back to the shop can be grouped easily.
        /// </summary>
        List<ContentEntry<Gear>> currentGear = new List<ContentEntry<Gear>>(Session.Party.Inventory.Count);

        #endregion

        #region Menu entry positions of visual interface in shop screen

        /// <summary>
        /// The position of the horizontal tab component.
        /// </summary>
        static readonly Vector2 buySellPosition = new Vector2(143, 52);
        /// <summary>
        /// The size of the horizontal tab component.
        /// </summary>
        static readonly Vector2 buySellSize = new Vector2(216, 24);
        /// <summary>
        /// The offset of the "Sell" menu entry compared to the "Buy" menu entry.
        /// </summary>
        static readonly Vector2 sellPosition = new Vector2(109, 0);

        /// <summary>
        /// The position of the shop visual element.
        /// </summary>
        static readonly Vector2 shopPosition = new Vector2(143, 42);

        /// <summary>
        /// The position at which the text displaying the player's credits is shown.
        /// </summary>
        static readonly Vector2 creditsPosition = new Vector2(600, 54);

        /// <summary>
        /// The left-top corner of the component that contains the store's gear list or the player inventory subset that can be sold back to the shop.
        /// </summary>
        static readonly Vector2 listStartPosition = new Vector2(148, 84);
        /// <summary>
        /// The size of the component that contains the store's gear list or the player inventory subset tha can be sold back to the shop.
        /// </summary>
        static readonly Vector2 listSize = new Vector2(608, 460);

        /// <summary>
        /// The area in which the gear item's description is displayed.
        /// </summary>
        static readonly Vector2 descriptionPosition = new Vector2(158, 580);

        /// <summary>
        /// Bounds the width of item descriptions displayed in the shop menu.
        /// </summary>
        static readonly int descriptionWidth = 601;

        /// <summary>
        /// Bounds the height of item descriptions displayed in the shop menu.
        /// </summary>
        static readonly int descriptionHeight = 80;

        /// <summary>
        /// Indicates the text preceding the number of owned items.
        /// </summary>
        static readonly string ownedText = "Owned: ";

        /// <summary>
        /// The coordinates indicating the right-bottom corner the text that shows the number of owned items.
        /// </summary>
        static readonly Vector2 ownedEndPosition = new Vector2(744, 646);
        #endregion

        #region Entry positions of graphics holding Sorting visual interface in shop screen

        /// <summary>
        /// The coordinates at which the default sorting menu entry is rendered.
        /// </summary>
        static readonly Vector2 sortDefaultPosition = new Vector2(380, 42);

        /// <summary>
        /// The coordinates at which the sort-by-name sort mode menu entry is rendered.
        /// </summary>
        static readonly Vector2 sortAbcPosition = new Vector2(445, 42);

        /// <summary>
        /// The coordinates at which the sort-by-value sort mode menu entry is rendered.
        /// </summary>
        static readonly Vector2 sortValuePosition = new Vector2(500, 42);
        #endregion

        #region Stat frame offsets and frame start

        /// <summary>
        /// Positions the top-left corner of the first frame that renders the party members' portraits, "can equip" status textures, and stats.
        /// </summary>
        static readonly Vector2 frame1Position = new Vector2(759, 78);

        /// <summary>
        /// Positions a party member's portrait texture relative to the top-left corner of a single frame.
        /// </summary>
        static readonly Vector2 frameToPortraitOffset = new Vector2(2, 2);
        /// <summary>
        /// Positions a frame relative to the previous frame.
        /// </summary>
        static readonly Vector2 frameToNextFrameOffset = new Vector2(0, 93);
        /// <summary>
        /// Positions the stat frame texture relative to the top-left corner of a single frame.
        /// </summary>
        static readonly Vector2 frameToStatsOffset = new Vector2(96, 40);
        /// <summary>
        /// Positions the Shield value relative to the top-left corner of the stat frame texture.
        /// </summary>
        static readonly Vector2 statsToSHOffset = new Vector2(27, -4);
        /// <summary>
        /// Positions the Health Point value relative to the top-left corner of the stat frame texture.
        /// </summary>
        static readonly Vector2 statsToHPOffset = new Vector2(27, 9);
        /// <summary>
        /// Positions the Energy value relative to the top-left corner of the stat frame texture.
        /// </summary>
        static readonly Vector2 statsToENOffset = new Vector2(27, 22);
        /// <summary>
        /// Positions the Deflectors value relative to the top-left corner of the stat frame texture.
        /// </summary>
        static readonly Vector2 statsToDEFOffset = new Vector2(27, 35);
        /// <summary>
        /// Positions the Strength value relative to the top-left corner of the stat frame texture.
        /// </summary>
        static readonly Vector2 statsToSTROffset = new Vector2(144, -4);
        /// <summary>
        /// Positions the Agility value relative to the top-left corner of the stat frame texture.
        /// </summary>
        static readonly Vector2 statsToAGIOffset = new Vector2(144, 9);
        /// <summary>
        /// Positions the Critical Chance value relative to the top-left corner of the stat frame texture.
        /// </summary>
        static readonly Vector2 statsToCRITOffset = new Vector2(144, 22);
        /// <summary>
        /// Positions the Armor value relative to the top-left corner of the stat frame texture.
        /// </summary>
        static readonly Vector2 statsToARMOffset = new Vector2(144, 35);
        #endregion

        #region Comparisons for store gear

        /// <summary>
        /// A comparer defining the order between two Gear instances, sorting by their names in alphabetical order.
        /// </summary>
        public static Comparison<Gear> ByNameComparison = delegate(Gear e1, Gear e2)
        {
            // This is an ordinal-or-culture string comparison as defined by string.CompareTo. A
            // null Name would throw.
            return e1.Name.CompareTo(e2.Name);
        };

        /// <summary>
        /// A comparer defining the order between two Gear instances, sorting by their gold value in descending order.
        /// </summary>
        public static Comparison<Gear> ByGoldValueComparison = delegate(Gear e1, Gear e2)
        {
            // e2 is compared to e1, which gives a descending order. For example, values 10, 50 and
            // 30 come out as 50, 30, 10.
            return e2.GoldValue.CompareTo(e1.GoldValue);
        };

        #endregion

        /// <summary>
        /// Constructs a new shop menu.
        /// </summary>
        /// <param name="store">The shop to display in this menu.</param>
        public ShopMenu(Store store)
            : base()
        {
            // The store must not be null, because its gear list and multipliers are read
            // throughout the menu.
            if (store == null)
                throw new ArgumentNullException("store");

            #region Initializing store members

            this.store = store;

            // Clone the gear list of the input store into the local storeGearList, as the store itself may not be altered once it is loaded.
            storeGearList = new List<Gear>(store.GearList.Count);
            // The list is copied so that sorting reorders the copy while the store's own GearList
            // keeps its order.
            storeGearList.AddRange(store.GearList);
            #endregion

            const int MENU_COMPONENT_COUNT = 2;

            // Initialize the main menu component array.
            menuComponents = new MenuComponent[MENU_COMPONENT_COUNT];

            lockedComponents = new bool[MENU_COMPONENT_COUNT];

            /* 
             * Initialize the component displaying the Buy and Sell tabs.
             */
            menuComponents[0] = new HorizontalTabComponent();
            menuComponents[0].Position = buySellPosition;

            menuComponents[0].Size = buySellSize;

            // Initialize the Buy Entry of the HorizontalTabComponent
            buyEntry = new MenuEntry(string.Empty);
            buyEntry.Description = string.Empty;
            buyEntry.Position = Vector2.Zero;
            buyEntry.Highlighted += new EventHandler<EventArgs>(buyHighlighted);
            buyEntry.Selected += new EventHandler<EventArgs>(buySelected);
            menuComponents[0].AddToMenuEntries(buyEntry);

            // Initialize the Sell Entry of the HorizontalTabComponent
            sellEntry = new MenuEntry(string.Empty);
            sellEntry.Description = string.Empty;
            sellEntry.Position = sellPosition;
            sellEntry.Highlighted += new EventHandler<EventArgs>(sellHighlighted);
            sellEntry.Selected += new EventHandler<EventArgs>(sellSelected);
            menuComponents[0].AddToMenuEntries(sellEntry);

            // Create the mouseOnlyEntries
            mouseOnlyComponent = new MouseOnlyComponent();

            sortDefaultEntry.Selected += SortDefaultSelected;
            sortDefaultEntry.Position = sortDefaultPosition;
            mouseOnlyComponent.AddToMenuEntries(sortDefaultEntry);

            sortByNameEntry.Selected += SortByNameSelected;
            sortByNameEntry.Position = sortAbcPosition;
            mouseOnlyComponent.AddToMenuEntries(sortByNameEntry);

            sortByValueEntry.Selected += SortByValueSelected;
            sortByValueEntry.Position = sortValuePosition;
            mouseOnlyComponent.AddToMenuEntries(sortByValueEntry);

            // Initialize the BUYLIST component.
            buyComponent.Position = listStartPosition;
            buyComponent.Size = listSize;
            buyComponent.Active = false;

            // Initialize the SELLLIST Component
            sellComponent.Position = listStartPosition;
            sellComponent.Size = listSize;
            sellComponent.Active = false;
            #region Initializing players and frame toggles

            // Clone the party members into clonedPlayers so the stats can be displayed that the party member would get if they equipped the piece of gear they selected.
            foreach (Player player in Session.Party.AllPlayers)
            {
                // The clones receive temporary equipment for the stat preview, while the real
                // party members are left unchanged.
                clonedPlayers.Add(player.Clone() as Player);
            }

            // Make all "can equip" possibility flags false until the user considers a specific item.
            for (int i = 0; i < clonedPlayersCanEquip.Length; i++)
            {
                clonedPlayersCanEquip[i] = false;
            }
            #endregion

            #region Selecting and displaying content to be bought / to be sold

            // Initialize the order Gear content will be sorted with
            fillCurrentGearList();

            // Fill the BuyComponent with entries for all Gear in the store gear list
            fillBuyComponent();

            // Fill the sellComponent with entries for all Gear stored in the Player.Inventory
            fillSellComponent();

            // Highlight the BuyEntry so the frames at the right are displayed and the list below TAB is set.
            buyEntry.OnHighlightEntry();
            #endregion
        }

        /// <summary>
        /// Fills the currentGear list with a copy of the player's inventory and re-orders it according to the currently active sorting mode.
        /// </summary>
        private void fillCurrentGearList()
        {
            // Make the current list of sellable gear empty, so that fillCurrentGearList() can restart with a ready-to-go list.
            currentGear.Clear();

            List<ContentEntry<Gear>> tempGear;

            #region Filling current equipment list

            // Filter for Gear of the type Item flagged as Ability, sort it by name in the default sorting mode and add it to the list of all gear the player can sell to the store.
            tempGear = Session.Party.InventoryFindAll(e =>
            {
                if (e.Content == null || !(e.Content is Item)) return false;
                Item item = e.Content as Item;
                return ((item.Usage & Item.ItemUsage.Ability) == Item.ItemUsage.Ability);
            });
            // In the default mode each category is sorted by name on its own, and categories are
            // appended in a fixed order: abilities, other items, weapons, head, body, feet, then
            // crafting materials. In the other modes the categories are left unsorted here,
            // because the whole list is re-sorted below.
            if (sortMode == ItemMenu.ItemSortMode.Default)
                tempGear.Sort((i1, i2) => i1.Content.Name.CompareTo(i2.Content.Name));

            currentGear.AddRange(tempGear);
            tempGear.Clear();

            // Filter for Gear of the type Item that is not an Ability, sort it by name in the default sorting mode and add it to the list of all gear the player can sell to the store.
            tempGear = Session.Party.InventoryFindAll(e =>
            {
                if (e.Content == null || !(e.Content is Item)) return false;
                Item item = e.Content as Item;
                return ((item.Usage & Item.ItemUsage.Ability) != Item.ItemUsage.Ability);
            });
            if (sortMode == ItemMenu.ItemSortMode.Default)
                tempGear.Sort((i1, i2) => i1.Content.Name.CompareTo(i2.Content.Name));

            currentGear.AddRange(tempGear);
            tempGear.Clear();

            // Filter for Gear of the type Weapon, sort it by name in the default sorting mode and add it to the list of all weapons the player can sell to the store.
            tempGear = Session.Party.InventoryFindAll(e => e.Content != null && e.Content is Weapon);
            if (sortMode == ItemMenu.ItemSortMode.Default)
                tempGear.Sort((i1, i2) => i1.Content.Name.CompareTo(i2.Content.Name));

            currentGear.AddRange(tempGear);
            tempGear.Clear();

            // Filter for Gear of the type Armor with the Slot Shield, sort it by name in the default sorting mode and add it to the list of all shields the player can sell to the store.
            tempGear = Session.Party.InventoryFindAll(e =>
            {
                if (e.Content == null || !(e.Content is Armor)) return false;
                Armor armor = e.Content as Armor;
                return (armor.Slot == Armor.ArmorSlot.Shield);
            });
            if (sortMode == ItemMenu.ItemSortMode.Default)
                tempGear.Sort((i1, i2) => i1.Content.Name.CompareTo(i2.Content.Name));

            currentGear.AddRange(tempGear);
            tempGear.Clear();

            // Filter for Gear of the type Armor with the Slot Armor, sort it by name in the default sorting mode and add it to the list of all body armor the player can sell to the store.
            tempGear = Session.Party.InventoryFindAll(e =>
            {
                if (e.Content == null || !(e.Content is Armor)) return false;
                Armor armor = e.Content as Armor;
                return (armor.Slot == Armor.ArmorSlot.Armor);
            });
            if (sortMode == ItemMenu.ItemSortMode.Default)
                tempGear.Sort((i1, i2) => i1.Content.Name.CompareTo(i2.Content.Name));

            currentGear.AddRange(tempGear);
            tempGear.Clear();

            // Filter for Gear of the type Armor with the Slot Accessory, sort it by name in the default sorting mode and add it to the list of all accessories the player can sell to the store.
            tempGear = Session.Party.InventoryFindAll(e =>
            {
                if (e.Content == null || !(e.Content is Armor)) return false;
                Armor armor = e.Content as Armor;
                return (armor.Slot == Armor.ArmorSlot.Accessory);
            });
            if (sortMode == ItemMenu.ItemSortMode.Default)
                tempGear.Sort((i1, i2) => i1.Content.Name.CompareTo(i2.Content.Name));

            currentGear.AddRange(tempGear);
            tempGear.Clear();

            // Filter for Gear of the type CraftingMaterial with a gold value, sort it by name in the default sorting mode and add it to the list of all crafting materials the player can sell to the store.
            tempGear = Session.Party.InventoryFindAll(e => e.Content != null && e.Content is CraftingMaterial && e.Content.GoldValue > 0);
            if (sortMode == ItemMenu.ItemSortMode.Default)
                tempGear.Sort((i1, i2) => i1.Content.Name.CompareTo(i2.Content.Name));

            currentGear.AddRange(tempGear);
            tempGear.Clear();

            #endregion

            #region Filling store equipment list

            // storeGearList is always rebuilt from store.GearList, so the default mode restores
            // the store's own order after a name or value sort.
            if (sortMode == ItemMenu.ItemSortMode.Default)
            {
                storeGearList.Clear();
                storeGearList.AddRange(store.GearList);
            }
            else if (sortMode == ItemMenu.ItemSortMode.ByName)
            {
                storeGearList.Clear();
                storeGearList.AddRange(store.GearList);
                storeGearList.Sort(ByNameComparison);
                // Sorting the whole currentGear list here discards the category grouping and mixes
                // all categories into a single order.
                currentGear.Sort(ItemMenu.ByNameComparison);
            }
            else if (sortMode == ItemMenu.ItemSortMode.ByGoldValue)
            {
                storeGearList.Clear();
                storeGearList.AddRange(store.GearList);
                storeGearList.Sort(ByGoldValueComparison);
                currentGear.Sort(ItemMenu.ByGoldValueComparison);
            }
            #endregion
        }

        /// <summary>
        /// Fills the buyComponent with entries consisting of the gear from the store, the store buy price and the number of items owned.
        /// </summary>
        private void fillBuyComponent()
        {
            buyComponent.Clear();

            // Add a MenuEntry for each gear entry in the store gear list
            for (int i = 0; i < storeGearList.Count; i++)
            {
                MenuEntry entry = new MenuEntry(storeGearList[i].Name);
                ContentEntry<Gear> playerGearContent = Session.Party.InventoryFind(gearEntry => gearEntry.Content != null && gearEntry.Content.Name == entry.Text);
                // Owned count comes from the first inventory entry whose content has the same
                // name. It is 0 when none is found.
                int ownedCount = (playerGearContent == null) ? 0 : playerGearContent.Count;

                // The gold entry field is going to be changed based on the store's multiplier for the amount displayed next to the gear.
                entry.AdditionalInfo.Add(((int)(storeGearList[i].GoldValue * store.BuyMultiplier)).ToString());
                entry.AdditionalInfo.Add(ownedCount.ToString());
                entry.Description = storeGearList[i].Description;
                // Entries are stacked one font line apart. For example, entry 3 is placed at 3 ×
                // LineSpacing.
                entry.Position = new Vector2(0, buyComponent.Font.LineSpacing * i);
                entry.MouseOverSize = new Vector2(614, buyComponent.Font.LineSpacing);
                entry.Selected += buyItem;
                entry.Highlighted += UpdateHighlightedEquipment;
                buyComponent.AddToMenuEntries(entry);
            }
        }

        /// <summary>
        /// Fills the sellComponent with entries consisting of the gear copied from the player's global inventory, the store's sell value and the number of items owned.
        /// </summary>
        private void fillSellComponent()
        {
            sellComponent.Clear();

            for (int i = 0; i < currentGear.Count; i++)
            {
                MenuEntry entry = new MenuEntry(currentGear[i].Content.Name);
                // This null check comes after currentGear[i].Content has already been read on the
                // line above.
                int gearCount = (currentGear[i] == null) ? 0 : currentGear[i].Count;

                // The gold entry field is going to be changed based on the store's multiplier for the amount displayed next to the gear in the SELL tab.
                entry.AdditionalInfo.Add(((int)(currentGear[i].Content.GoldValue * store.SellMultiplier)).ToString());
                entry.AdditionalInfo.Add(gearCount.ToString());
                entry.Description = currentGear[i].Content.Description;
                entry.Position = new Vector2(0, sellComponent.Font.LineSpacing * i);
                entry.MouseOverSize = new Vector2(614, sellComponent.Font.LineSpacing);
                entry.Selected += sellItem;
                entry.Highlighted += UpdateHighlightedEquipment;
                sellComponent.AddToMenuEntries(entry);
            }
        }

        #region Loading textures

        /// <summary>
        /// Loads the textures required to properly display the shop menu.
        /// </summary>
        public override void LoadContent()
        {
            ContentManager menuContent = Session.MenuContent;
            backgroundTexture = menuContent.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\shop_menu\shop_bg", menuContent));
            shopTexture = menuContent.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\shop_menu\shop", menuContent));
            buyTexture = menuContent.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\shop_menu\shop_buy", menuContent));
            sellTexture = menuContent.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\shop_menu\shop_sell", menuContent));
            canEquipFrame = menuContent.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\shop_menu\shop_can_equip", menuContent));
            statsFrame = menuContent.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\shop_menu\shop_stats", menuContent));
            sortDefaultActive = menuContent.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\sort_auto_active", menuContent));
            sortAbcActive = menuContent.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\sort_abc_active", menuContent));
            sortValueActive = menuContent.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\sort_value_active", menuContent));
            sortDefaultInactive = menuContent.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\sort_auto_inactive", menuContent));
            sortAbcInactive = menuContent.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\sort_abc_inactive", menuContent));
            sortValueInactive = menuContent.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\sort_value_inactive", menuContent));

            #region Initializing buy / sell button textures
            buyEntry.TextureSelected = buyTexture;

            sellEntry.TextureSelected = sellTexture;
            #endregion

            #region Initializing sorting button textures
            // Default is the initial sort mode, because sortMode starts at the enum's default
            // value, so its button starts with the active texture.
            sortDefaultEntry.Texture = sortDefaultActive;
            sortDefaultEntry.TextureSelected = sortDefaultActive;

            sortByNameEntry.Texture = sortAbcInactive;
            sortByNameEntry.TextureSelected = sortAbcActive;

            sortByValueEntry.Texture = sortValueInactive;
            sortByValueEntry.TextureSelected = sortValueActive;

            #endregion
            #region Creating gear preview rendering

            // Have the shop's store gear list load the sprites in its content manager.
            foreach (Gear g in storeGearList)
            {
                g.LoadContent(Session.SessionContent);
                g.LoadMapContent(Session.SessionContent);
            }
            #endregion
            base.LoadContent();
        }

        #endregion

        #region Stat change calculations

        /// <summary>
        /// Updates whether a given Player as a whole can equip the currently highlighted gear to a boolean flag, and in case of can-equip, updates a new equipment's stats.
        /// </summary>
        private void UpdateHighlightedEquipment(object sender, EventArgs e)
        {
            // Set each player's flag that states whether they can currently equip the highlighted gear entry to false.
            for (int i = 0; i < clonedPlayersCanEquip.Length; i++)
            {
                clonedPlayersCanEquip[i] = false;
            }

            // Restore every cloned character to their original equipment so the accurate stat difference will be displayed.
            foreach (Player player in clonedPlayers)
            {
                restoreOriginalClonedPlayer(player);
            }

            /* 
             * Find the equipment the user highlighted, either in the inventory or in the store. Then iterate through each player currently 
             * displayed in the eligible frames and check whether the selected equipment is eligible for the player according to the SupportedClasses attribute of the selected 
             * piece of equipment.
             */
            ContentEntry<Gear> inventoryGearAndCount = Session.Party.InventoryFind(gearEntry => gearEntry.Content != null && menuComponents[ITEM_LIST_COMPONENT].HighlightedMenuEntry != null && gearEntry.Content.Name == menuComponents[ITEM_LIST_COMPONENT].HighlightedMenuEntry.Text);
            // An inventory match that is not Equipment ends the update here with every flag false
            // and every clone restored, so the frames show unchanged stats for items and crafting
            // materials.
            if (inventoryGearAndCount != null)
            {
                if (inventoryGearAndCount.Content == null || !(inventoryGearAndCount.Content is Equipment))
                {
                    // Since all side-effects have been set appropriately, return before attempting to update the values actually displayed to the user in the frame renderer.
                    return;
                }
            }

            // When the highlighted name is not in the party inventory, the equipment is looked up
            // in the store's gear list by the same entry text. Names are the only link between a
            // list entry and its gear, so two pieces of gear sharing a name resolve to whichever
            // is found first.
            Equipment eligibleEquipment = (inventoryGearAndCount == null) ? XboxListHelper<Gear>.Find(storeGearList, gear => menuComponents[ITEM_LIST_COMPONENT].HighlightedMenuEntry != null && gear.Name == menuComponents[ITEM_LIST_COMPONENT].HighlightedMenuEntry.Text) as Equipment : inventoryGearAndCount.Content as Equipment;
            if (eligibleEquipment != null)
            {
                foreach (Player player in clonedPlayers)
                {
                    // Check whether the cloned player is eligible for the equipment selected by checking if their name is in the SupportedClasses-attribute of the selected gear.
                    if (eligibleEquipment.SupportedClasses.Contains(player.Name))
                    {
                        // IndexOf keeps the flag index aligned with the clone's position, which
                        // matches the party order used by Draw. The flag array holds five slots,
                        // so a party larger than five would overflow it.
                        clonedPlayersCanEquip[clonedPlayers.IndexOf(player)] = true;

                        if (eligibleEquipment is Weapon)
                        {
                            // The current weapon is removed first so the preview replaces it
                            // rather than stacking with it. ActiveMod is reset to 0 on a copy,
                            // so the party's own weapon keeps its mod.
                            player.UnequipWeapon();
                            Weapon previewWeapon = (Weapon)eligibleEquipment.Clone();
                            previewWeapon.ActiveMod = 0;
                            player.Equip(previewWeapon);
                        }
                        else if (eligibleEquipment is Armor)
                        {
                            // Only the slot matching the highlighted armor is emptied, so the
                            // other armor pieces keep contributing to the previewed stats.
                            switch ((eligibleEquipment as Armor).Slot)
                            {
                                case Armor.ArmorSlot.Shield:
                                    player.UnequipArmor(Armor.ArmorSlot.Shield);
                                    break;

                                case Armor.ArmorSlot.Armor:
                                    player.UnequipArmor(Armor.ArmorSlot.Armor);
                                    break;

                                case Armor.ArmorSlot.Accessory:
                                    player.UnequipArmor(Armor.ArmorSlot.Accessory);
                                    break;
                            }
                            player.Equip(eligibleEquipment);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes each piece of equipment that has been temporarily equipped by highlighting an item in the shop.
        /// </summary>
        protected void restoreOriginalClonedPlayer(Player clonedPlayer)
        {
            // Unequip all equipped equipment so the temporary stats can be correctly displayed again.
            clonedPlayer.UnequipWeapon();
            // Every slot is emptied before the original equipment is re-applied, so a preview from
            // an earlier highlight never survives into the next comparison.
            clonedPlayer.UnequipArmor(Armor.ArmorSlot.Shield);
            clonedPlayer.UnequipArmor(Armor.ArmorSlot.Armor);
            clonedPlayer.UnequipArmor(Armor.ArmorSlot.Accessory);

            // Find the corresponding original party member for the cloned player by granting both PlayerLists are always in the same order.
            int playerIndex = clonedPlayers.IndexOf(clonedPlayer);
            // This relies on clonedPlayers having been built in the same order as
            // Session.Party.AllPlayers in the constructor. If the party is reordered while the
            // menu is open, the wrong member's equipment would be copied.
            Player originalPlayer = Session.Party.AllPlayersGet(playerIndex);

            // Re-equip the formerly equipped equipment bounded to the cloned player.
            foreach (Equipment equipment in originalPlayer.EquippedEquipment)
            {
                clonedPlayer.Equip(equipment);
            }
        }
        #endregion

        #region Event handlers for Buy / Sell

        /// <summary>
        /// Sets the highlighted menu component to be the Buying list when the "Buy" tab is active.
        /// </summary>
        void buyHighlighted(object sender, EventArgs e)
        {
            menuComponents[ITEM_LIST_COMPONENT] = buyComponent;

            // Restore the clonedPlayers to their original, unequipped state, so that the "can equip" calculations take place in a clean slate.
            foreach (Player clonedPlayer in clonedPlayers)
            {
                restoreOriginalClonedPlayer(clonedPlayer);
            }

            for (int i = 0; i < clonedPlayersCanEquip.Length; i++)
            {
                clonedPlayersCanEquip[i] = false;
            }
        }

        /// <summary>
        /// Sets the highlighted menu component to be the Buying list and prompts the player to buy an item when the "Buy" tab is active and the player presses Enter on the wanted item.
        /// </summary>
        void buySelected(object sender, EventArgs e)
        {
            menuComponents[ITEM_LIST_COMPONENT] = buyComponent;
            switchToComponent(ITEM_LIST_COMPONENT, true);
        }

        /// <summary>
        /// Sets the highlighted menu component to be the Selling list when the "Sell" tab is active.
        /// </summary>
        void sellHighlighted(object sender, EventArgs e)
        {
            menuComponents[ITEM_LIST_COMPONENT] = sellComponent;

            // Restore the clonedPlayers to their original, unequipped state, so that the "can equip" calculations take place in a clean slate.
            foreach (Player clonedPlayer in clonedPlayers)
            {
                restoreOriginalClonedPlayer(clonedPlayer);
            }

            for (int i = 0; i < clonedPlayersCanEquip.Length; i++)
            {
                clonedPlayersCanEquip[i] = false;
            }
        }

        /// <summary>
        /// Sets the highlighted menu component to be the Selling list and prompts the player to sell an item when the "Sell" tab is active and the player presses Enter on the wanted item.
        /// </summary>
        void sellSelected(object sender, EventArgs e)
        {
            menuComponents[ITEM_LIST_COMPONENT] = sellComponent;
            switchToComponent(ITEM_LIST_COMPONENT, true);
        }
        #endregion

        #region Initializing buy / sell prompts based on gear in list box

        /// <summary>
        /// Prompts the user to enter an amount they wish to purchase from the store, then calls ItemSoldOrBought after a successful transaction.
        /// </summary>
        void buyItem(object sender, EventArgs e)
        {
            // The highlighted position indexes storeGearList directly, so the buy list entries
            // must stay in the same order as storeGearList. This holds because fillBuyComponent
            // builds them in that order.
            Gear gear = storeGearList[menuComponents[ITEM_LIST_COMPONENT].HighlightedEntryPosition];
            // Unit price is the gold value scaled by the store's buy multiplier and truncated
            // toward zero, matching the price shown in the list. For example, 150 × 1.5 = 225.
            int unitPrice = (int)(store.BuyMultiplier * gear.GoldValue);
            if (Session.Party.PartyCredits >= unitPrice)
            {
                // Integer division gives the largest affordable quantity. For example, 1000
                // credits at a unit price of 300 allows 3. The check above guarantees at least 1.
                // A unit price that truncates to 0 sets no limit.
                int maxBuyingPower = unitPrice > 0 ? Session.Party.PartyCredits / unitPrice : int.MaxValue;
                ScreenManager.AddScreen(new BuyHowManyScreen(gear, store.BuyMultiplier, maxBuyingPower, new EventHandler<EventArgs>(itemSoldOrBought)));
            }
        }

        /// <summary>
        /// Prompts the user to enter an amount they wish to sell to the store, then calls ItemSoldOrBought after a successful transaction.
        /// </summary>
        void sellItem(object sender, EventArgs e)
        {
            // This relies on the sell list entries being built in currentGear order, so it must be
            // refilled whenever currentGear changes.
            ContentEntry<Gear> playerEntry = currentGear[menuComponents[ITEM_LIST_COMPONENT].HighlightedEntryPosition];
            Gear gear = playerEntry.Content;
            int playerGearCount = playerEntry.Count;
            ScreenManager.AddScreen(new SellHowManyScreen(gear, store.SellMultiplier, playerGearCount, new EventHandler<EventArgs>(itemSoldOrBought)));
        }

        /// <summary>
        /// Refreshes buy- and sell lists and adjusts temporary stat increases and decreases.
        /// </summary>
        void itemSoldOrBought(object sender, EventArgs e)
        {
            // currentGear must be rebuilt before the sell list, because the sell entries are built
            // from it. The buy list is rebuilt too, because its owned counts come from the
            // inventory.
            fillCurrentGearList();

            fillSellComponent();
            sellComponent.RefreshMenuEntries();
            sellComponent.Initialize();

            fillBuyComponent();
            buyComponent.RefreshMenuEntries();
            buyComponent.Initialize();

            // Re-highlighting recomputes the eligibility flags and the cloned stats against the
            // refreshed lists.
            if (menuComponents[ITEM_LIST_COMPONENT].HighlightedMenuEntry != null)
                menuComponents[ITEM_LIST_COMPONENT].HighlightedMenuEntry.OnHighlightEntry();
        }
        #endregion

        #region Event handlers for sort mode selection

        /// <summary>
        /// Iterates the current sorting mode of the shop menu and updates the rendering and sorting callbacks accordingly.
        /// </summary>
        private void ChangeSortModeSelected(object sender, EventArgs e)
        {
            // The right arrow cycles through the modes in order: default, name, value, and back to
            // default.
            switch (sortMode)
            {
                case ItemMenu.ItemSortMode.Default:
                    SortByNameSelected(this, EventArgs.Empty);
                    return;

                case ItemMenu.ItemSortMode.ByName:
                    SortByValueSelected(this, EventArgs.Empty);
                    return;

                case ItemMenu.ItemSortMode.ByGoldValue:
                    SortDefaultSelected(this, EventArgs.Empty);
                    return;
            }
        }

        /// <summary>
        /// Sets the sorting mode of the shop menu to the default sorting mode, then re-fills the gear lists.
        /// </summary>
        private void SortDefaultSelected(object sender, EventArgs e)
        {
            sortMode = ItemMenu.ItemSortMode.Default;

            sortDefaultEntry.Texture = sortDefaultActive;
            sortByNameEntry.Texture = sortAbcInactive;
            sortByValueEntry.Texture = sortValueInactive;

            fillCurrentGearList();
            fillSellComponent();
            fillBuyComponent();
        }

        /// <summary>
        /// Sets the sorting mode of the shop menu to the sort-by-name sorting mode, then re-fills the gear lists.
        /// </summary>
        private void SortByNameSelected(object sender, EventArgs e)
        {
            sortMode = ItemMenu.ItemSortMode.ByName;

            sortDefaultEntry.Texture = sortDefaultInactive;
            sortByNameEntry.Texture = sortAbcActive;
            sortByValueEntry.Texture = sortValueInactive;

            fillCurrentGearList();
            fillSellComponent();
            fillBuyComponent();
        }

        /// <summary>
        /// Sets the sorting mode of the shop menu to the sort-by-value sorting mode, then re-fills the gear lists.
        /// </summary>
        private void SortByValueSelected(object sender, EventArgs e)
        {
            sortMode = ItemMenu.ItemSortMode.ByGoldValue;

            sortDefaultEntry.Texture = sortDefaultInactive;
            sortByNameEntry.Texture = sortAbcInactive;
            sortByValueEntry.Texture = sortValueActive;

            fillCurrentGearList();
            fillSellComponent();
            fillBuyComponent();
        }
        #endregion

        #region Game Loop Methods

        /// <summary>
        /// Handles user inputs.
        /// </summary>
        public override void HandleInput()
        {
            if (InputManager.IsActionTriggered(AphelionData.Action.PlayerRightArrow))
            {
                ChangeSortModeSelected(this, EventArgs.Empty);
            }

            base.HandleInput();
        }

        /// <summary>
        /// Draw additional graphics for the store menu, including the store background and stat badges. Also calls the base game Draw() method.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();

            // Draw the background texture.
            spriteBatch.Draw(backgroundTexture, new Rectangle(0, 0, 1280, 720), Color.White);
            spriteBatch.Draw(shopTexture, shopPosition, Color.White);

            // Draw string containing info about the player's credits.
            spriteBatch.DrawString(font, Session.Party.PartyCredits.ToString(), creditsPosition, Color.White);

            // Draw the amount of gold for which each menu entry taght as a prefix in AdditionalInfo is sold.
            foreach (MenuEntry entry in menuComponents[ITEM_LIST_COMPONENT].MenuEntries)
            {
                // Prices are right-aligned so their right edge sits 607 pixels from the entry's
                // left edge, whatever their width.
                spriteBatch.DrawString(Fonts.DescriptionFont, entry.AdditionalInfo[0], menuComponents[ITEM_LIST_COMPONENT].Position + entry.Position + new Vector2(607 - (Fonts.DescriptionFont.MeasureString(entry.AdditionalInfo[0]).X), 0), Color.White);
            }

            // The description and owned count are shown only while the item list, not the tab bar,
            // has focus.
            if (activeComponent >= ITEM_LIST_COMPONENT)
            {
                if (menuComponents[ITEM_LIST_COMPONENT].HighlightedMenuEntry != null)
                {

                    // Draw the text of the highlighted entry, as well as the number of currently owned equipment items.
                    Fonts.DrawText(menuComponents[ITEM_LIST_COMPONENT].HighlightedMenuEntry.Description, spriteBatch, Fonts.DescriptionFont, Color.White, descriptionPosition, descriptionWidth, descriptionHeight);
                    // The owned text is right-aligned by subtracting its measured width from the
                    // end X position.
                    spriteBatch.DrawString(Fonts.DescriptionFont, ownedText + menuComponents[ITEM_LIST_COMPONENT].HighlightedMenuEntry.AdditionalInfo[1], new Vector2(ownedEndPosition.X - Fonts.DescriptionFont.MeasureString(ownedText + menuComponents[ITEM_LIST_COMPONENT].HighlightedMenuEntry.AdditionalInfo[1]).X, ownedEndPosition.Y), Color.White);
                }
            }

            for (int i = 0; i < clonedPlayers.Count; i++)
            {
                // Frames are stacked 93 pixels apart. For example, the third frame (i = 2) starts
                // at Y = 78 + 186 = 264.
                Vector2 framePosition = frame1Position + i * frameToNextFrameOffset;
                Player origPlayer = Session.Party.AllPlayersGet(i);

                // Draw the player portrait
                spriteBatch.Draw(origPlayer.MenuPortraitTexture, framePosition + frameToPortraitOffset, Color.White);

                // Draw the stat frame texture
                spriteBatch.Draw(statsFrame, framePosition + frameToStatsOffset, Color.White);

                // Draw the eligible frame if the highlighted gear can be equipped by this character
                if (clonedPlayersCanEquip[i])
                {
                    spriteBatch.Draw(canEquipFrame, framePosition, Color.White);
                }

                // Calculate the position on screen where the values for the stats of the cloned party member will be drawn
                Vector2 statsPosition = framePosition + frameToStatsOffset;

                // Since cloned players are equipped with temporary stats, on can differentiate between the chosen stat:
                // New stat greater?
                // New stat lower?
                // New stat same?
                var clonedStats = clonedPlayers[i].CharacterStatistics;

                // Draw the agility
                if (clonedStats.Agility != origPlayer.CharacterStatistics.Agility)
                    DrawStatChanges(spriteBatch, statsPosition + statsToAGIOffset, clonedStats.Agility, (clonedStats.Agility > origPlayer.CharacterStatistics.Agility));
                else
                    spriteBatch.DrawString(Fonts.DescriptionFont, Math.Round(origPlayer.CharacterStatistics.Agility).ToString(), statsPosition + statsToAGIOffset, Color.White);

                // Draw the armor
                if (clonedStats.Armor != origPlayer.CharacterStatistics.Armor)
                    DrawStatChanges(spriteBatch, statsPosition + statsToARMOffset, clonedStats.Armor, (clonedStats.Armor > origPlayer.CharacterStatistics.Armor));
                else
                    spriteBatch.DrawString(Fonts.DescriptionFont, Math.Round(origPlayer.CharacterStatistics.Armor).ToString(), statsPosition + statsToARMOffset, Color.White);

                // Draw the crit
                if (clonedStats.Crit != origPlayer.CharacterStatistics.Crit)
                    DrawStatChanges(spriteBatch, statsPosition + statsToCRITOffset, clonedStats.Crit, (clonedStats.Crit > origPlayer.CharacterStatistics.Crit));
                else
                    spriteBatch.DrawString(Fonts.DescriptionFont, Math.Round(origPlayer.CharacterStatistics.Crit).ToString(), statsPosition + statsToCRITOffset, Color.White);

                // Draw the deflectors
                if (clonedStats.Deflectors != origPlayer.CharacterStatistics.Deflectors)
                    DrawStatChanges(spriteBatch, statsPosition + statsToDEFOffset, clonedStats.Deflectors, (clonedStats.Deflectors > origPlayer.CharacterStatistics.Deflectors));
                else
                    spriteBatch.DrawString(Fonts.DescriptionFont, Math.Round(origPlayer.CharacterStatistics.Deflectors).ToString(), statsPosition + statsToDEFOffset, Color.White);

                // Draw the energy
                if (clonedStats.Energy != origPlayer.CharacterStatistics.Energy)
                    DrawStatChanges(spriteBatch, statsPosition + statsToENOffset, clonedStats.Energy, (clonedStats.Energy > origPlayer.CharacterStatistics.Energy));
                else
                    spriteBatch.DrawString(Fonts.DescriptionFont, Math.Round(origPlayer.CharacterStatistics.Energy).ToString(), statsPosition + statsToENOffset, Color.White);

                // Draw the health points
                if (clonedStats.HealthPoints != origPlayer.CharacterStatistics.HealthPoints)
                    DrawStatChanges(spriteBatch, statsPosition + statsToHPOffset, clonedStats.HealthPoints, (clonedStats.HealthPoints > origPlayer.CharacterStatistics.HealthPoints));
                else
                    spriteBatch.DrawString(Fonts.DescriptionFont, Math.Round(origPlayer.CharacterStatistics.HealthPoints).ToString(), statsPosition + statsToHPOffset, Color.White);

                // Draw the shield
                if (clonedStats.Shield != origPlayer.CharacterStatistics.Shield)
                    DrawStatChanges(spriteBatch, statsPosition + statsToSHOffset, clonedStats.Shield, (clonedStats.Shield > origPlayer.CharacterStatistics.Shield));
                else
                    spriteBatch.DrawString(Fonts.DescriptionFont, Math.Round(origPlayer.CharacterStatistics.Shield).ToString(), statsPosition + statsToSHOffset, Color.White);

                // Draw the strength
                if (clonedStats.Strength != origPlayer.CharacterStatistics.Strength)
                    DrawStatChanges(spriteBatch, statsPosition + statsToSTROffset, clonedStats.Strength, (clonedStats.Strength > origPlayer.CharacterStatistics.Strength));
                else
                    spriteBatch.DrawString(Fonts.DescriptionFont, Math.Round(origPlayer.CharacterStatistics.Strength).ToString(), statsPosition + statsToSTROffset, Color.White);
            }

            spriteBatch.End();
            base.Draw(gameTime);
        }

        private void DrawStatChanges(SpriteBatch spriteBatch, Vector2 pos, float newValue, bool newValueIsGreater)
        {
            // The value is rounded for display only. Math.Round rounds half to even, so 2.5 is
            // shown as 2.
            spriteBatch.DrawString(Fonts.DescriptionFont, Math.Round(newValue).ToString(), pos, (newValueIsGreater) ? EquipmentMenu.GreenValue : EquipmentMenu.RedValue);
        }
        #endregion
    }
}
