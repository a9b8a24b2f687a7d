/*
 * Lets the player change one party member's equipped gear and previews the stat changes before
 * committing. The left list picks a slot, and highlighting a slot puts that slot's scrollable list
 * of inventory gear into the second component. Highlighting an item equips it only on
 * clonedPlayer, and Draw compares the clone's statistics against the real player's to show green
 * or red values. Selecting an item equips it on the real player, swaps the previous item back into
 * party inventory and calls initialize, which rereads gear, filters and sorts inventory, rebuilds
 * entries and re-clones the player. Tabs and the Next/Previous actions step through active
 * members, then inactive ones.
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
    /// menuComponents[0] is the fixed slot list built in the constructor; menuComponents[1] is not
    /// fixed and is reassigned to one of four per-slot lists whenever a slot entry is highlighted.
    /// </summary>
    class EquipmentMenu : MultiMenu
    {
        /// <summary>
        /// ChangeSortModeSelected cycles modes by adding one and taking the result modulo Count, so
        /// values must stay contiguous from 0 with Count last; for example ByEvasion (13) + 1 = 14,
        /// and 14 % 14 = 0 returns to Default.
        /// </summary>
        public enum EquipmentSortMode
        {
            Default = 0,
            ByName,
            ByGoldValue,
            ByShield,
            ByHP,
            ByEnergy,
            ByStrength,
            ByAgility,
            ByIntelligence,
            ByCrit,
            ByInitiative,
            ByArmor,
            ByDeflectors,
            ByEvasion,
            Count
        }

        /// <summary>
        /// The real party member being edited; nextPlayer and previousPlayer replace it, and every
        /// committed equip or unequip acts on it.
        /// </summary>
        private AphelionData.Player player
        {
            get;
            set;
        }

        /// <summary>
        /// Preview copy of player: highlight handlers equip and unequip on it, and Draw reads its
        /// statistics to show would-be values. initialize replaces it with a fresh clone, and
        /// switchToComponent(0) resets its gear to match player.
        /// </summary>
        private AphelionData.Player clonedPlayer
        {
            get;
            set;
        }

        #region textures

        private Texture2D equipmentSlotsTexture;
        private Texture2D equipmentStatsTexture;
        private Texture2D titleTexture;
        private Texture2D leftTabTexture;
        private Texture2D rightTabTexture;
        private Texture2D leftTabHighlightedTexture;
        private Texture2D rightTabHighlightedTexture;
        private Texture2D arrowTexture;

        #endregion

        /// <summary>
        /// Drawn first in Draw so the panels and text appear on top of it.
        /// </summary>
        private AphelionData.Cutscene backgroundCutscene;

        #region positions

        /// <summary>
        /// Screen pixel positions passed straight to SpriteBatch in Draw.
        /// </summary>
        static readonly Vector2 equipmentSlotsPosition = new Vector2(199, 179);
        static readonly Vector2 equipmentStatsPosition = new Vector2(559, 133);

        static readonly Vector2 titlePosition = new Vector2(1000, 77);

        static readonly Vector2 rightTabPosition = new Vector2(1152, 601);
        static readonly Vector2 leftTabPosition = new Vector2(98, 601);

        /// <summary>
        /// Preview value colours: GreenValue when the clone's stat is greater than the current one,
        /// RedValue for any lower value.
        /// </summary>
        public static readonly Color GreenValue = new Color(107, 255, 198);
        public static readonly Color RedValue = new Color(255, 93, 61);

        public static readonly Vector2 DescriptionPosition = new Vector2(571, 527);

        public static readonly int DescriptionWidth = 569;
        public static readonly int DescriptionHeight = 102;

        /// <summary>
        /// Subtracted from a slot entry's Position to get its mouse-over origin, so the hover box
        /// reaches 86 px left and 32 px up; the shield entry at (0,106) gets a hover origin of
        /// (-86,74) with the 302x55 size below.
        /// </summary>
        public static readonly Vector2 eqSlotsToListOffset = new Vector2(86, 32);
        public static readonly Vector2 eqSlotSize = new Vector2(302, 55);

        public static readonly Vector2 equipmentTypeListPosition = new Vector2(285, 211);
        public static readonly Vector2 equipmentTypeListSize = new Vector2(305, 315);

        public static readonly Vector2 changeSortModeButtonPosition = new Vector2(572, 262);

        public static readonly Vector2 weaponTexturePosition = new Vector2(204, 184);
        public static readonly Vector2 shieldsTexturePosition = new Vector2(204, 291);
        public static readonly Vector2 armorTexturePosition = new Vector2(204, 366);
        public static readonly Vector2 accessoryTexturePosition = new Vector2(204, 444);

        /// <summary>
        /// All four per-slot lists share this position and size because only one of them is in
        /// menuComponents[1] at a time.
        /// </summary>
        public static readonly Vector2 listStartPosition = new Vector2(572, 287);
        public static readonly Vector2 listSize = new Vector2(590, 210);





        /// <summary>
        /// Added to a stat's text position to place the preview arrow 46 px to the right of the
        /// current value.
        /// </summary>
        public static readonly Vector2 arrowOffset = new Vector2(46, 0);

        /// <summary>
        /// Stat text sits in three columns at x = 600, 779 and 959, with rows about 16 px apart.
        /// </summary>
        public static readonly Vector2 shPosition = new Vector2(600, 169 );
        public static readonly Vector2 hpPosition = new Vector2(600, 185 );
        public static readonly Vector2 enPosition = new Vector2(600, 202 );

        public static readonly Vector2 strPosition = new Vector2(779, 169 );
        public static readonly Vector2 agiPosition = new Vector2(779, 185 );
        public static readonly Vector2 intPosition = new Vector2(779, 202 );
        public static readonly Vector2 critPosition = new Vector2(779, 218 );

        public static readonly Vector2 armorPosition = new Vector2(959, 169 );
        public static readonly Vector2 deflectPosition = new Vector2(959, 185 );
        public static readonly Vector2 evasionPosition = new Vector2(959, 202 );

        public static readonly Vector2 expPosition = new Vector2(606, 234 );
        public static readonly Vector2 initPosition = new Vector2(779, 234 );

        #endregion position

        /// <summary>
        /// Index into a combined order of active players first, then inactive ones offset by the
        /// active count; with 3 active players, the second inactive player is 1 + 3 = 4.
        /// </summary>
        int playerPosInParty;

        /// <summary>
        /// Inventory gear the current player can use, split by slot; initialize clears and refills
        /// them.
        /// </summary>
        List<Equipment> weaponList = new List<Equipment>();
        List<Equipment> shieldList = new List<Equipment>();
        List<Equipment> armorList = new List<Equipment>();
        List<Equipment> accessoryList = new List<Equipment>();

        /// <summary>
        /// Items equipped when initialize last ran. The equip and unequip handlers clear the
        /// player's slot first, so they use these fields to know which item to return to inventory.
        /// </summary>
        Weapon equippedWeapon;
        Armor equippedShield;
        Armor equippedArmor;
        Armor equippedAccessory;

        /// <summary>
        /// One scrollable list per slot, rebuilt by each initialize; the slot highlight handlers
        /// copy one of them into menuComponents[1].
        /// </summary>
        MenuComponent weaponComponent;
        MenuComponent shieldComponent;
        MenuComponent armorComponent;
        MenuComponent accessoryComponent;

        MenuEntry weaponMenuEntry;
        MenuEntry WeaponModMenuEntry;
        MenuEntry shieldsMenuEntry;
        MenuEntry armorMenuEntry;
        MenuEntry accessoryMenuEntry;
        /// <summary>
        /// Created at declaration; the constructor only attaches its handler, position and text and
        /// adds it to mouseOnlyComponent.
        /// </summary>
        MenuEntry changeSortModeEntry = new MenuEntry();

        MenuEntry leftTabEntry;
        MenuEntry rightTabEntry;

        /// <summary>
        /// These indices follow the order entries are added to menuComponents[0] in the
        /// constructor: weapon, weapon mod, shield, armor, accessory.
        /// </summary>
        bool weaponEntrySelected { get { return selectedEntry == 0; } }
        bool weaponModEntrySelected { get { return selectedEntry == 1; } }
        bool shieldEntrySelected { get { return selectedEntry == 2; } }
        bool armorEntrySelected { get { return selectedEntry == 3; } }
        bool accessoryEntrySelected { get { return selectedEntry == 4; } }

        /// <summary>
        /// Starts at Default, the enum's 0 value, because fields default to zero.
        /// </summary>
        private EquipmentSortMode sortMode;



        #region sorting



        /// <summary>
        /// Builds the sort button label with a "Sort: " prefix; any value not listed, such as
        /// Count, falls back to the bare enum name.
        /// </summary>
        private string getSortModeName(EquipmentSortMode mode)
        {
            string ret = "Sort: ";

            switch (mode)
            {
                case EquipmentSortMode.Default: return ret + "Default";
                case EquipmentSortMode.ByName: return ret + "By name";
                case EquipmentSortMode.ByGoldValue: return ret + "By value";
                case EquipmentSortMode.ByShield: return ret + "By SH";
                case EquipmentSortMode.ByHP: return ret + "By HP";
                case EquipmentSortMode.ByEnergy: return ret + "By EN";
                case EquipmentSortMode.ByStrength: return ret + "By STR";
                case EquipmentSortMode.ByAgility: return ret + "By AGI";
                case EquipmentSortMode.ByIntelligence: return ret + "By INT";
                case EquipmentSortMode.ByCrit: return ret + "By CRIT";
                case EquipmentSortMode.ByInitiative: return ret + "By INIT";
                case EquipmentSortMode.ByArmor: return ret + "By armor";
                case EquipmentSortMode.ByDeflectors: return ret + "By deflect";
                case EquipmentSortMode.ByEvasion: return ret + "By evasion";
            }

            return mode.ToString();
        }


        /// <summary>
        /// Sort comparisons for List.Sort. Only the name comparison is ascending; the others
        /// compare e2 against e1 so larger values come first, e.g. gold values 50 and 200 sort as
        /// 200 then 50.
        /// </summary>
        public System.Comparison<Equipment> ByNameComparison = delegate(Equipment e1, Equipment e2)
        { return e1.Name.CompareTo(e2.Name); };

        public System.Comparison<Equipment> ByGoldValueComparison = delegate(Equipment e1, Equipment e2)
        { return e2.GoldValue.CompareTo(e1.GoldValue); };

        /// <summary>
        /// All stat comparisons from here on read the item's OwnerBuffStatistics rather than any
        /// player's statistics.
        /// </summary>
        public System.Comparison<Equipment> ByShieldComparison = delegate(Equipment e1, Equipment e2)
        { return e2.OwnerBuffStatistics.Shield.CompareTo(e1.OwnerBuffStatistics.Shield) ; };

        public System.Comparison<Equipment> ByHPComparison = delegate(Equipment e1, Equipment e2)
        { return e2.OwnerBuffStatistics.HealthPoints.CompareTo(e1.OwnerBuffStatistics.HealthPoints) ; };

        public System.Comparison<Equipment> ByEnergyComparison = delegate(Equipment e1, Equipment e2)
        { return e2.OwnerBuffStatistics.Energy.CompareTo(e1.OwnerBuffStatistics.Energy); };

        public System.Comparison<Equipment> ByStrengthComparison = delegate(Equipment e1, Equipment e2)
        { return e2.OwnerBuffStatistics.Strength.CompareTo(e1.OwnerBuffStatistics.Strength); };

        public System.Comparison<Equipment> ByAgilityComparison = delegate(Equipment e1, Equipment e2)
        { return e2.OwnerBuffStatistics.Agility.CompareTo(e1.OwnerBuffStatistics.Agility); };

        public System.Comparison<Equipment> ByIntelligenceComparison = delegate(Equipment e1, Equipment e2)
        { return e2.OwnerBuffStatistics.Intelligence.CompareTo(e1.OwnerBuffStatistics.Intelligence); };

        public System.Comparison<Equipment> ByCritComparison = delegate(Equipment e1, Equipment e2)
        { return e2.OwnerBuffStatistics.Crit.CompareTo(e1.OwnerBuffStatistics.Crit); };

        public System.Comparison<Equipment> ByInitiativeComparison = delegate(Equipment e1, Equipment e2)
        { return e2.OwnerBuffStatistics.Initiative.CompareTo(e1.OwnerBuffStatistics.Initiative); };

        public System.Comparison<Equipment> ByArmorComparison = delegate(Equipment e1, Equipment e2)
        { return e2.OwnerBuffStatistics.Armor.CompareTo(e1.OwnerBuffStatistics.Armor); };

        public System.Comparison<Equipment> ByDeflectorsComparison = delegate(Equipment e1, Equipment e2)
        { return e2.OwnerBuffStatistics.Deflectors.CompareTo(e1.OwnerBuffStatistics.Deflectors); };

        public System.Comparison<Equipment> ByEvasionComparison = delegate(Equipment e1, Equipment e2)
        { return e2.OwnerBuffStatistics.Evasion.CompareTo(e1.OwnerBuffStatistics.Evasion); };


        /// <summary>
        /// Maps a sort mode to its comparison; Default and any unlisted value fall back to name
        /// order, though setUpLists handles Default itself before calling this.
        /// </summary>
        private System.Comparison<Equipment> getComparison(EquipmentSortMode mode)
        {
            switch (mode)
            {
                case EquipmentSortMode.ByName: return ByNameComparison;
                case EquipmentSortMode.ByGoldValue: return ByGoldValueComparison;
                case EquipmentSortMode.ByShield: return ByShieldComparison;
                case EquipmentSortMode.ByHP: return ByHPComparison;
                case EquipmentSortMode.ByEnergy: return ByEnergyComparison;
                case EquipmentSortMode.ByStrength: return ByStrengthComparison;
                case EquipmentSortMode.ByAgility: return ByAgilityComparison;
                case EquipmentSortMode.ByIntelligence: return ByIntelligenceComparison;
                case EquipmentSortMode.ByCrit: return ByCritComparison;
                case EquipmentSortMode.ByInitiative: return ByInitiativeComparison;
                case EquipmentSortMode.ByArmor: return ByArmorComparison;
                case EquipmentSortMode.ByDeflectors: return ByDeflectorsComparison;
                case EquipmentSortMode.ByEvasion: return ByEvasionComparison;
                default: return ByNameComparison;
            };
        }



        #endregion











        /// <summary>
        /// Builds the two-slot component array and the slot entries, locates the player in the
        /// party order, then calls initialize; menuComponents[1] stays null until a slot entry is
        /// highlighted.
        /// </summary>
        public EquipmentMenu(AphelionData.Player player,
            AphelionData.Cutscene backgroundCutscene)
        {
            this.backgroundCutscene = backgroundCutscene;
            // lockedComponents is sized to match menuComponents, one flag per component.
            menuComponents = new MenuComponent[2];
            lockedComponents = new bool[2];
            menuComponents[0] = new ListComponent(Fonts.DescriptionFont);
            menuComponents[0].Position = equipmentTypeListPosition;
            menuComponents[0].Size = equipmentTypeListSize;

            this.player = player;
            // When the player is not active, its index becomes its inactive index plus the active
            // count. If it is in neither list both IndexOf calls return -1, so with 3 active
            // players the result is -1 + 3 = 2.
            playerPosInParty = Session.Party.ActivePlayers.IndexOf(player);
            if (playerPosInParty == -1)
                playerPosInParty = Session.Party.InactivePlayers.IndexOf(player)
                    + Session.Party.ActivePlayers.Count;

            #region entries positioning

            // Entry texts start empty; initialize fills them from the equipped items.
            weaponMenuEntry = new MenuEntry("");
            weaponMenuEntry.Description = "";
            weaponMenuEntry.Position = Vector2.Zero;
            // The weapon entry sits at the origin, so its hover box starts at the negated offset
            // (-86,-32).
            weaponMenuEntry.MouseOverPosition = -eqSlotsToListOffset;
            weaponMenuEntry.MouseOverSize = eqSlotSize;
            weaponMenuEntry.Font = Fonts.DescriptionFont;
            weaponMenuEntry.Highlighted +=
                new EventHandler<EventArgs>(WeaponEntryHighlighted);
            weaponMenuEntry.Selected +=
                new EventHandler<EventArgs>(EquipmentEntrySelected);

            menuComponents[0].AddToMenuEntries(weaponMenuEntry);

            // The mod entry sits just under the weapon name with its own smaller hover box: (4,35)
            // - (15,11) gives an origin of (-11,24), sized 215x26. Highlighting it shows the
            // weapon list, but selecting it opens ModScreen instead of locking into the list.
            WeaponModMenuEntry = new MenuEntry("");
            WeaponModMenuEntry.Description = "";
            WeaponModMenuEntry.Position = new Vector2(4, 35);
            WeaponModMenuEntry.MouseOverPosition = WeaponModMenuEntry.Position
                - new Vector2(15, 11);
            WeaponModMenuEntry.MouseOverSize = new Vector2(215, 26);
            WeaponModMenuEntry.Font = Fonts.DescriptionFont;
            WeaponModMenuEntry.Highlighted +=
                new EventHandler<EventArgs>(WeaponEntryHighlighted);
            WeaponModMenuEntry.Selected +=
                new EventHandler<EventArgs>(ModMenuEntrySelected);

            menuComponents[0].AddToMenuEntries(WeaponModMenuEntry);

            shieldsMenuEntry = new MenuEntry("");
            shieldsMenuEntry.Description = "";
            shieldsMenuEntry.Position = new Vector2(0, 106);
            shieldsMenuEntry.MouseOverPosition = shieldsMenuEntry.Position
                - eqSlotsToListOffset;
            shieldsMenuEntry.MouseOverSize = eqSlotSize;
            shieldsMenuEntry.Font = Fonts.DescriptionFont;
            shieldsMenuEntry.Highlighted +=
                new EventHandler<EventArgs>(ShieldEntryHighlighted);
            shieldsMenuEntry.Selected +=
                new EventHandler<EventArgs>(EquipmentEntrySelected);

            menuComponents[0].AddToMenuEntries(shieldsMenuEntry);

            armorMenuEntry = new MenuEntry("");
            armorMenuEntry.Description = "";
            armorMenuEntry.Position = new Vector2(0, 183);
            armorMenuEntry.MouseOverPosition = armorMenuEntry.Position
                - eqSlotsToListOffset;
            armorMenuEntry.MouseOverSize = eqSlotSize;
            armorMenuEntry.Font = Fonts.DescriptionFont;
            armorMenuEntry.Highlighted +=
                new EventHandler<EventArgs>(ArmorEntryHighlighted);
            armorMenuEntry.Selected +=
                new EventHandler<EventArgs>(EquipmentEntrySelected);

            menuComponents[0].AddToMenuEntries(armorMenuEntry);

            accessoryMenuEntry = new MenuEntry("");
            accessoryMenuEntry.Description = "";
            accessoryMenuEntry.Position = new Vector2(0, 259);
            accessoryMenuEntry.MouseOverPosition = accessoryMenuEntry.Position
                - eqSlotsToListOffset;
            accessoryMenuEntry.MouseOverSize = eqSlotSize;
            accessoryMenuEntry.Font = Fonts.DescriptionFont;
            accessoryMenuEntry.Highlighted +=
                new EventHandler<EventArgs>(AccessoryEntryHighlighted);
            accessoryMenuEntry.Selected +=
                new EventHandler<EventArgs>(EquipmentEntrySelected);

            menuComponents[0].AddToMenuEntries(accessoryMenuEntry);

            // The tabs and sort button go into mouseOnlyComponent, not the slot list, so
            // navigating component 0 never lands on them; HandleInput maps the Next/Previous
            // actions to the same tab handlers.
            leftTabEntry = new MenuEntry("");
            leftTabEntry.Position = leftTabPosition;
            leftTabEntry.Selected +=
                new EventHandler<EventArgs>(previousPlayer);

            rightTabEntry = new MenuEntry("");
            rightTabEntry.Position = rightTabPosition;
            rightTabEntry.Selected +=
                new EventHandler<EventArgs>(nextPlayer);

            mouseOnlyComponent = new MouseOnlyComponent();
            mouseOnlyComponent.AddToMenuEntries(leftTabEntry);
            mouseOnlyComponent.AddToMenuEntries(rightTabEntry);

            changeSortModeEntry.Selected += new EventHandler<EventArgs>(ChangeSortModeSelected);
            changeSortModeEntry.Position = changeSortModeButtonPosition;
            // sortMode is still Default here, so the label starts as "Sort: Default".
            changeSortModeEntry.Text = getSortModeName(sortMode);
            mouseOnlyComponent.AddToMenuEntries(changeSortModeEntry);

            #endregion

            // Must run last, because initialize writes into every slot entry and fires the
            // highlighted slot's handler.
            initialize();
        }

        /// <summary>
        /// Rebuilds all per-player state. It runs from the constructor, after every committed equip
        /// or unequip, after a player switch and, through InitializeHandler, when ModScreen
        /// finishes. Each call creates four new list components, discarding the previous ones and
        /// their entries.
        /// </summary>
        void initialize()
        {
            // Each list is created with Active set to false; only the one copied into
            // menuComponents[1] is ever shown.
            weaponComponent = new ScrollableListComponent(Fonts.DescriptionFont) { Position = listStartPosition, Size = listSize, Active = false };
            shieldComponent = new ScrollableListComponent(Fonts.DescriptionFont) { Position = listStartPosition, Size = listSize, Active = false };
            armorComponent = new ScrollableListComponent(Fonts.DescriptionFont) { Position = listStartPosition, Size = listSize, Active = false };
            accessoryComponent = new ScrollableListComponent(Fonts.DescriptionFont) { Position = listStartPosition, Size = listSize, Active = false };

            // Re-fires the current slot's highlight handler so menuComponents[1] points at one of
            // the lists just created. It must come after the assignments above, or
            // menuComponents[1] would keep a list from the previous call.
            menuComponents[0].HighlightedMenuEntry.OnHighlightEntry();
                
            // Cached here because the equip and unequip handlers clear the player's slots before
            // returning these items to inventory.
            equippedWeapon = player.GetEquippedWeapon();
            equippedShield = player.GetEquippedArmor(Armor.ArmorSlot.Shield);
            equippedArmor = player.GetEquippedArmor(Armor.ArmorSlot.Armor);
            equippedAccessory = player.GetEquippedArmor(Armor.ArmorSlot.Accessory);

            weaponMenuEntry.Text = equippedWeapon != null ? equippedWeapon.Name : "Empty";
            // An ActiveMod of 0 is treated as no mod, as is having no weapon at all; both show
            // "None".
            WeaponModMenuEntry.Text = (equippedWeapon == null || equippedWeapon.ActiveMod == 0) ? 
                "None" : equippedWeapon.GetActiveMod.Name;
            shieldsMenuEntry.Text = equippedShield != null ? equippedShield.Name : "Empty";
            armorMenuEntry.Text = equippedArmor != null ? equippedArmor.Name : "Empty";
            accessoryMenuEntry.Text = equippedAccessory != null ? equippedAccessory.Name : "Empty";

            // Cleared first because initialize runs many times and would otherwise append
            // duplicates.
            weaponList.Clear();
            armorList.Clear();
            shieldList.Clear();
            accessoryList.Clear();

            // Skips empty inventory entries and keeps gear whose SupportedClasses contains the
            // player's Name. Weapons go to one list and armor is split by Slot; armor with any
            // other slot value is dropped.
            foreach (ContentEntry<Gear> gearEntry in Session.Party.Inventory)
            {
                if (gearEntry.Content != null && gearEntry.Content.SupportedClasses.Contains(player.Name))
                {
                    if (gearEntry.Content is Weapon)
                        weaponList.Add(gearEntry.Content as Weapon);
                    else if (gearEntry.Content is Armor)
                    {
                        Armor armor = gearEntry.Content as Armor;
                        switch (armor.Slot)
                        {
                            case Armor.ArmorSlot.Shield:
                                shieldList.Add(armor);
                                break;
                            case Armor.ArmorSlot.Armor:
                                armorList.Add(armor);
                                break;
                            case Armor.ArmorSlot.Accessory:
                                accessoryList.Add(armor);
                                break;
                        }
                    }
                }
            }
            
            // Sorting and entry building happen before the clone is made, but they do not depend
            // on it.
            setUpLists();

            // Cloned after the equipped items are read, so the preview starts from exactly the
            // player's current gear.
            clonedPlayer = player.Clone() as AphelionData.Player;

            
            // Goes through the override below, which also re-syncs the clone's equipment with
            // player.
            switchToComponent(0, false);
        }

        /// <summary>
        /// In Default mode each list uses its own key: weapons by strength, shields by shield,
        /// armor by armor, accessories by name. Any other mode applies one comparison to all four
        /// lists. List.Sort is not stable, so items with equal keys may change order between calls.
        /// </summary>
        private void setUpLists()
        {
            if (sortMode == EquipmentSortMode.Default)
            {
                weaponList.Sort(ByStrengthComparison);
                shieldList.Sort(ByShieldComparison);
                armorList.Sort(ByArmorComparison);
                accessoryList.Sort(ByNameComparison);
            }
            else
            {
                weaponList.Sort(getComparison(sortMode));
                shieldList.Sort(getComparison(sortMode));
                armorList.Sort(getComparison(sortMode));
                accessoryList.Sort(getComparison(sortMode));
            }

            // Entries are rebuilt after sorting so the rows follow the new order.
            setUpEquipmentEntries(weaponComponent, equippedWeapon, weaponList);
            setUpEquipmentEntries(shieldComponent, equippedShield, shieldList);
            setUpEquipmentEntries(armorComponent, equippedArmor, armorList);
            setUpEquipmentEntries(accessoryComponent, equippedAccessory, accessoryList);
        }

        /// <summary>
        /// Clears the component, adds an "Unequip" row at the top when the slot holds an item, then
        /// one row per item stacked by font line spacing. With a line spacing of 20 and an item
        /// equipped, Unequip sits at y 0, the first item at 20 and the second at 40; with nothing
        /// equipped, the first item sits at 0.
        /// </summary>
        private void setUpEquipmentEntries(MenuComponent component,
            Equipment equippedEquipment, List<Equipment> equipmentList)
        {
            Vector2 nextPos = Vector2.Zero;

            component.Clear();

            if (equippedEquipment != null)
            {
                MenuEntry unequipEntry = new MenuEntry("Unequip");
                unequipEntry.Description = "";
                unequipEntry.Font = Fonts.DescriptionFont;
                unequipEntry.Position = Vector2.Zero;
                // The hover width is fixed at 580, just under the 590-wide list area.
                unequipEntry.MouseOverSize =
                    new Vector2(580, unequipEntry.Font.LineSpacing);

                // The unequip handlers are chosen by the equipped item's runtime type and, for
                // armor, its Slot. An armor slot not listed in the switch gets a row with no
                // handlers.
                if (equippedEquipment is Weapon)
                {
                    unequipEntry.Highlighted +=
                        new EventHandler<EventArgs>(UnequipWeaponHighlighted);
                    unequipEntry.Selected +=
                        new EventHandler<EventArgs>(UnequipWeaponSelected);
                }
                else if(equippedEquipment is Armor)
                {
                    switch((equippedEquipment as Armor).Slot)
                    {
                        case Armor.ArmorSlot.Shield:
                            unequipEntry.Highlighted +=
                                new EventHandler<EventArgs>(UnequipShieldHighlighted);
                            unequipEntry.Selected +=
                                new EventHandler<EventArgs>(UnequipShieldSelected);
                            break;
                        case Armor.ArmorSlot.Armor:
                            unequipEntry.Highlighted +=
                                new EventHandler<EventArgs>(UnequipArmorHighlighted);
                            unequipEntry.Selected +=
                                new EventHandler<EventArgs>(UnequipArmorSelected);
                            break;
                        case Armor.ArmorSlot.Accessory:
                            unequipEntry.Highlighted +=
                                new EventHandler<EventArgs>(UnequipAccessoryHighlighted);
                            unequipEntry.Selected +=
                                new EventHandler<EventArgs>(UnequipAccessorySelected);
                            break;
                    }
                }

                component.AddToMenuEntries(unequipEntry);
                nextPos.Y += unequipEntry.Font.LineSpacing;
            }

            MenuEntry entry;
            foreach (Equipment equip in equipmentList)
            {
                // The row text is the item name. Both the preview and the equip handler find the
                // inventory item by comparing this text with gear names, so items sharing a name
                // resolve to whichever InventoryFind returns.
                entry = new MenuEntry(equip.Name);
                entry.Description = equip.Description;
                entry.Font = Fonts.DescriptionFont;
                entry.Highlighted +=
                    new EventHandler<EventArgs>(UpdateHighlightedEquipment);
                entry.Selected +=
                    new EventHandler<EventArgs>(EquipHighlightedEquipment);

                entry.Position = nextPos;
                entry.MouseOverSize =
                    new Vector2(580, entry.Font.LineSpacing);
                component.AddToMenuEntries(entry);
                nextPos.Y += entry.Font.LineSpacing;
            }
        }

        /// <summary>
        /// Passed to ModScreen so this menu rebuilds from fresh data once mod changes are made
        /// there.
        /// </summary>
        void InitializeHandler(object sender, EventArgs e)
        {
            initialize();
        }

        /// <summary>
        /// Undoes any preview by emptying all four of the clone's slots and then equipping each
        /// item the real player has.
        /// </summary>
        protected void restoreOriginalClonedPlayer()
        {
            clonedPlayer.UnequipWeapon();
            clonedPlayer.UnequipArmor(Armor.ArmorSlot.Shield);
            clonedPlayer.UnequipArmor(Armor.ArmorSlot.Armor);
            clonedPlayer.UnequipArmor(Armor.ArmorSlot.Accessory);

            foreach (Equipment eq in player.EquippedEquipment)
                clonedPlayer.Equip(eq);
        }

        #region contentLoad

        /// <summary>
        /// Loads menu textures through localized asset names from MenuContent, attaches the tab
        /// textures, and loads each listed item's content from SessionContent. The item lists were
        /// filled by the constructor's initialize, which runs before this method.
        /// </summary>
        public override void LoadContent()
        {
            ContentManager content = Session.MenuContent;
            equipmentSlotsTexture =
                content.Load<Texture2D>(
                AphelionData.Localization.GetLocalizedAssetName("Textures\\Menus\\equipment_menu\\equipment_slots", content));
            equipmentStatsTexture =
                content.Load<Texture2D>(
                AphelionData.Localization.GetLocalizedAssetName("Textures\\Menus\\equipment_menu\\equipment_stats", content));
            titleTexture = content.Load<Texture2D>(
                AphelionData.Localization.GetLocalizedAssetName("Textures\\Menus\\equipment_menu\\equipment", content));
            rightTabTexture = content.Load<Texture2D>(
                AphelionData.Localization.GetLocalizedAssetName("Textures\\Menus\\right_tab", content));
            leftTabTexture = content.Load<Texture2D>(
                AphelionData.Localization.GetLocalizedAssetName("Textures\\Menus\\left_tab", content));
            rightTabHighlightedTexture = content.Load<Texture2D>(
                AphelionData.Localization.GetLocalizedAssetName("Textures\\Menus\\right_tab_highlighted", content));
            leftTabHighlightedTexture = content.Load<Texture2D>(
                AphelionData.Localization.GetLocalizedAssetName("Textures\\Menus\\left_tab_highlighted", content));
            // Assigned here because the tab entries exist from the constructor, but their textures
            // are only available once loaded.
            rightTabEntry.Texture = rightTabTexture;
            leftTabEntry.Texture = leftTabTexture;
            rightTabEntry.TextureSelected = rightTabHighlightedTexture;
            leftTabEntry.TextureSelected = leftTabHighlightedTexture;
            arrowTexture = content.Load<Texture2D>(
                AphelionData.Localization.GetLocalizedAssetName("Textures\\Menus\\equipment_menu\\stat_arrow", content));


            // The same load sequence repeats for each of the four lists; null items are skipped.
            foreach (Gear eq in weaponList)
                if (eq != null)
                {
                    eq.LoadContent(Session.SessionContent);
                    eq.LoadMapContent(Session.SessionContent);
                }
            foreach (Gear eq in shieldList)
                if (eq != null)
                {
                    eq.LoadContent(Session.SessionContent);
                    eq.LoadMapContent(Session.SessionContent);
                }
            foreach (Gear eq in armorList)
                if (eq != null)
                {
                    eq.LoadContent(Session.SessionContent);
                    eq.LoadMapContent(Session.SessionContent);
                }
            foreach (Gear eq in accessoryList)
                if (eq != null)
                {
                    eq.LoadContent(Session.SessionContent);
                    eq.LoadMapContent(Session.SessionContent);
                }

            // Called last, after this screen's own assets and entry textures are in place.
            base.LoadContent();
        }
        #endregion contentLoad

        #region handlers

        #region selectEquipmentEntry

        /// <summary>
        /// These handlers route a slot to its list. The weapon mod entry also uses
        /// WeaponEntryHighlighted, so the weapon list stays visible under it.
        /// </summary>
        void WeaponEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = weaponComponent;
        }

        void ShieldEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = shieldComponent;
        }

        void ArmorEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = armorComponent;
        }

        void AccessoryEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = accessoryComponent;
        }

        /// <summary>
        /// Opens ModScreen only when the real player has a weapon. It passes both the player and
        /// the clone, plus InitializeHandler to rebuild afterwards.
        /// </summary>
        void ModMenuEntrySelected(object sender, EventArgs e)
        {
            Weapon equipWeapon = player.GetEquippedWeapon();

            if (equipWeapon != null)
                ScreenManager.AddScreen(new ModScreen(player, clonedPlayer,
                    InitializeHandler));
        }

        /// <summary>
        /// Moves to the list and locks it, so input goes to item rows until switchToComponent(0) is
        /// called.
        /// </summary>
        void EquipmentEntrySelected(object sender, EventArgs e)
        {
            switchToComponent(1, true);
        }

        #endregion selectEquipmentEntry

        #region unequipEquipment

        /// <summary>
        /// Clears the slot on player, returns the old weapon to inventory with its mod reset to 0,
        /// rebuilds, adjusts the statistics modifiers, then returns to the slot list.
        /// </summary>
        void UnequipWeaponSelected(object sender, EventArgs e)
        {
            player.UnequipWeapon();

            Session.Party.AddToInventory(equippedWeapon, 1);

            // reset mods
            equippedWeapon.ActiveMod = 0;

            initialize();

            // Uses the player's statistics as they stand after the item was removed, negated, as
            // the argument to ApplyMaximum.
            player.StatisticsModifiers.ApplyMaximum(player.CharacterStatistics * -1.0f);

            switchToComponent(0, false);
        }

        /// <summary>
        /// Preview only: highlighting the Unequip row clears the slot on the clone, so Draw shows
        /// stats without the item.
        /// </summary>
        void UnequipWeaponHighlighted(object sender, EventArgs e)
        {
            clonedPlayer.UnequipWeapon();
        }

        /// <summary>
        /// Follows the same order as the weapon case, using the shield slot and the cached
        /// equippedShield.
        /// </summary>
        void UnequipShieldSelected(object sender, EventArgs e)
        {
            player.UnequipArmor(Armor.ArmorSlot.Shield);

            Session.Party.AddToInventory(equippedShield, 1);

            initialize();

            player.StatisticsModifiers.ApplyMaximum(player.CharacterStatistics * -1.0f);

            switchToComponent(0, false);
        }

        void UnequipShieldHighlighted(object sender, EventArgs e)
        {
            clonedPlayer.UnequipArmor(Armor.ArmorSlot.Shield);
        }

        /// <summary>
        /// Follows the same order as the weapon case, for the armor slot.
        /// </summary>
        void UnequipArmorSelected(object sender, EventArgs e)
        {
            player.UnequipArmor(Armor.ArmorSlot.Armor);

            Session.Party.AddToInventory(equippedArmor, 1);

            initialize();

            player.StatisticsModifiers.ApplyMaximum(player.CharacterStatistics * -1.0f);

            switchToComponent(0, false);
        }

        void UnequipArmorHighlighted(object sender, EventArgs e)
        {
            clonedPlayer.UnequipArmor(Armor.ArmorSlot.Armor);
        }

        /// <summary>
        /// Follows the same order as the weapon case, for the accessory slot.
        /// </summary>
        void UnequipAccessorySelected(object sender, EventArgs e)
        {
            player.UnequipArmor(Armor.ArmorSlot.Accessory);

            Session.Party.AddToInventory(equippedAccessory, 1);

            initialize();

            player.StatisticsModifiers.ApplyMaximum(player.CharacterStatistics * -1.0f);

            switchToComponent(0, false);
        }

        void UnequipAccessoryHighlighted(object sender, EventArgs e)
        {
            clonedPlayer.UnequipArmor(Armor.ArmorSlot.Accessory);
        }

        #endregion unequipEquipment

        #region equipEquipment

        /// <summary>
        /// Finds the inventory gear named by the highlighted row and returns quietly if none
        /// matches. Because each highlight replaces only the matching slot on the clone, moving
        /// through one list swaps the previewed item rather than stacking items.
        /// </summary>
        void UpdateHighlightedEquipment(object sender, EventArgs e)
        {
            ContentEntry<Gear> highlightedGear =
                Session.Party.InventoryFind(
                gearEntry => gearEntry.Content != null &&
                    menuComponents[1].HighlightedMenuEntry != null &&
                    gearEntry.Content.Name == menuComponents[1].HighlightedMenuEntry.Text);

            if (highlightedGear == null || highlightedGear.Content == null)
                return;

            Equipment equipment = highlightedGear.Content as Equipment;

            if (equipment is Weapon)
            {
                clonedPlayer.UnequipWeapon();

                // A copy, so the preview never resets the mod of a weapon another player holds.
                equipment = (Weapon)equipment.Clone();
                (equipment as Weapon).ActiveMod = 0;

                clonedPlayer.Equip(equipment);
            }
            else if (equipment is Armor)
            {
                // Only the slot the item belongs to is cleared before equipping it on the clone.
                switch ((equipment as Armor).Slot)
                {
                    case Armor.ArmorSlot.Shield:
                        clonedPlayer.UnequipArmor(Armor.ArmorSlot.Shield);
                        break;
                    case Armor.ArmorSlot.Armor:
                        clonedPlayer.UnequipArmor(Armor.ArmorSlot.Armor);
                        break;
                    case Armor.ArmorSlot.Accessory:
                        clonedPlayer.UnequipArmor(Armor.ArmorSlot.Accessory);
                        break;
                }

                clonedPlayer.Equip(equipment);
            }
        }

        /// <summary>
        /// Uses the same name lookup as the preview, but throws when nothing matches. It returns
        /// the current item in that slot to inventory, equips the new one, removes one unit from
        /// inventory, then goes back to the slot list and rebuilds.
        /// </summary>
        void EquipHighlightedEquipment(object sender, EventArgs e)
        {
            ContentEntry<Gear> highlightedGear =
                Session.Party.InventoryFind(gearEntry => gearEntry.Content != null &&
                    menuComponents[1].HighlightedMenuEntry != null &&
                    gearEntry.Content.Name == menuComponents[1].HighlightedMenuEntry.Text);

            if (highlightedGear == null || highlightedGear.Content == null)
                throw new ArgumentNullException("highlightedGear or highlightedGear.Content");

            Equipment equipment = highlightedGear.Content as Equipment;

            if (equipment is Weapon)
            {
                player.UnequipWeapon();
                if (equippedWeapon != null)
                {
                    // The old weapon's mod is reset to 0 before it goes back into inventory.
                    equippedWeapon.ActiveMod = 0;
                    Session.Party.AddToInventory(equippedWeapon, 1);
                }

                // The inventory entry's weapon is shared by every copy of it, so the player gets
                // its own copy and its own ActiveMod.
                equipment = (Weapon)equipment.Clone();
                (equipment as Weapon).ActiveMod = 0;

                player.Equip(equipment);
                // Removes one unit of the equipped weapon copy from party inventory.
                Session.Party.RemoveFromInventory(equipment, 1);

            }
            else if (equipment is Armor)
            {
                switch ((equipment as Armor).Slot)
                {
                    case Armor.ArmorSlot.Shield:
                        player.UnequipArmor(Armor.ArmorSlot.Shield);
                        if (equippedShield != null)
                            Session.Party.AddToInventory(equippedShield, 1);
                        break;
                    case Armor.ArmorSlot.Armor:
                        player.UnequipArmor(Armor.ArmorSlot.Armor);
                        if (equippedArmor != null)
                            Session.Party.AddToInventory(equippedArmor, 1);
                        break;
                    case Armor.ArmorSlot.Accessory:
                        player.UnequipArmor(Armor.ArmorSlot.Accessory);
                        if (equippedAccessory != null)
                            Session.Party.AddToInventory(equippedAccessory, 1);
                        break;
                }

                player.Equip(equipment);
                Session.Party.RemoveFromInventory(equipment, 1);

            }

            // switchToComponent(0) first syncs the clone to the player's new gear; initialize then
            // rereads the equipped items, rebuilds the lists without the item just equipped, and
            // re-clones.
            switchToComponent(0, false);

            initialize();
        }

        #endregion equipEquipment

        #region swapTabs

        /// <summary>
        /// Steps forward through active then inactive players and wraps to the first active one.
        /// With 3 active and 1 inactive, index 2 → 3 selects InactivePlayers[0], and 3 → 4 wraps to
        /// 0.
        /// </summary>
        void nextPlayer(object sender, EventArgs e)
        {
            playerPosInParty++;
            if (playerPosInParty < Session.Party.ActivePlayers.Count)
                player = Session.Party.ActivePlayers[playerPosInParty];
            else if (playerPosInParty - Session.Party.ActivePlayers.Count
                < Session.Party.InactivePlayers.Count)
                player = Session.Party.InactivePlayers[playerPosInParty
                    - Session.Party.ActivePlayers.Count];
            else
            {
                playerPosInParty = 0;
                player = Session.Party.ActivePlayers[0];
            }
            initialize();
        }

        /// <summary>
        /// Steps backward. Going below 0 wraps to the last overall index, which is the last
        /// inactive player or, if there are none, the last active one. With 3 active and 1
        /// inactive, 0 → -1 becomes index 3.
        /// </summary>
        void previousPlayer(object sender, EventArgs e)
        {
            playerPosInParty--;
            if (playerPosInParty < 0)
            {
                playerPosInParty = Session.Party.ActivePlayers.Count
                    + Session.Party.InactivePlayers.Count - 1;
                if (Session.Party.InactivePlayers.Count > 0)
                    player = Session.Party.InactivePlayers[Session.Party.InactivePlayers.Count - 1];
                else
                    player = Session.Party.ActivePlayers[Session.Party.ActivePlayers.Count - 1];
            }
            else if (playerPosInParty < Session.Party.ActivePlayers.Count)
                player = Session.Party.ActivePlayers[playerPosInParty];
            else
                player = Session.Party.InactivePlayers[playerPosInParty
                    - Session.Party.ActivePlayers.Count];

            initialize();
        }

        #endregion

        /// <summary>
        /// Advances to the next mode, relabels the button and re-sorts and rebuilds the lists. It
        /// then re-fires the highlight of the shown list so the preview matches whatever row is now
        /// highlighted.
        /// </summary>
        void ChangeSortModeSelected(object sender, EventArgs e)
        {
            sortMode = (EquipmentSortMode)(((int)sortMode + 1) % (int)EquipmentSortMode.Count);

            changeSortModeEntry.Text = getSortModeName(sortMode);

            setUpLists();

            if (menuComponents[1] != null)
                menuComponents[1].HighlightedMenuEntry.OnHighlightEntry();
        }

        #endregion handlers

        #region Update and Draw


        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
            bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Next and Previous switch players only while Session.IsActive. Each returns early so the
        /// base handling does not also process the same frame's input.
        /// </summary>
        public override void HandleInput()
        {
            if (InputManager.IsActionTriggered(AphelionData.Action.Next) &&
                Session.IsActive)
            {
                nextPlayer(this, EventArgs.Empty);
                return;
            }

            if (InputManager.IsActionTriggered(AphelionData.Action.Previous) &&
                Session.IsActive)
            {
                previousPlayer(this, EventArgs.Empty);
                return;
            }

            base.HandleInput();
        }

        /// <summary>
        /// Returning to the slot list always resets the clone, so a preview from a list that was
        /// left never lingers in the stats display.
        /// </summary>
        protected override void switchToComponent(int pos, bool lockComponent)
        {
            if (pos == 0)
                restoreOriginalClonedPlayer();
            base.switchToComponent(pos, lockComponent);
        }

        /// <summary>
        /// Draws, in order, the background cutscene, the panels, the name, level and stats, and the
        /// equipped icons. The stat preview follows when the item list is active, then the batch
        /// ends before base.Draw renders the components on top.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            // draw background
            CutsceneEngine.Draw(backgroundCutscene, spriteBatch, gameTime);

            // draw textures
            spriteBatch.Draw(equipmentSlotsTexture, equipmentSlotsPosition,
                Color.White);
            spriteBatch.Draw(equipmentStatsTexture, equipmentStatsPosition,
                Color.White);
            spriteBatch.Draw(titleTexture, titlePosition, Color.White);

            // tabs are drawn by base.Draw(gameTime)

            spriteBatch.DrawString(Fonts.CharaNamesFont, player.Name,
                new Vector2(608, 137), Color.White);

            #region draw statistics

            // Level is drawn as is, without rounding, unlike the statistics below.
            spriteBatch.DrawString(Fonts.DescriptionFont,
                player.CharacterLevel.ToString(), new Vector2(779, 138), Color.White);

            // Math.Round uses round-half-to-even by default, so a stat of 2.5 shows as 2 and 3.5
            // as 4.
            spriteBatch.DrawString(Fonts.DescriptionFont,
                Math.Round(player.CharacterStatistics.Shield).ToString() ,
                shPosition, Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont,
                Math.Round(player.CharacterStatistics.HealthPoints).ToString() ,
                hpPosition, Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont,
                Math.Round(player.CharacterStatistics.Energy).ToString() ,
                enPosition, Color.White);

            spriteBatch.DrawString(Fonts.DescriptionFont,
                Math.Round(player.CharacterStatistics.Strength).ToString() ,
                strPosition, Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont,
                Math.Round(player.CharacterStatistics.Agility).ToString() ,
                agiPosition, Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont,
                Math.Round(player.CharacterStatistics.Intelligence).ToString() ,
                intPosition, Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont,
                Math.Round(player.CharacterStatistics.Crit).ToString() ,
                critPosition, Color.White);

            spriteBatch.DrawString(Fonts.DescriptionFont,
                Math.Round(player.CharacterStatistics.Armor).ToString() ,
                armorPosition, Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont,
                Math.Round(player.CharacterStatistics.Deflectors).ToString() ,
                deflectPosition, Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont,
                Math.Round(player.CharacterStatistics.Evasion).ToString() ,
                evasionPosition, Color.White);

            // Experience is drawn without rounding.
            spriteBatch.DrawString(Fonts.DescriptionFont,
                player.Experience.ToString(),
                expPosition, Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont,
                Math.Round(player.CharacterStatistics.Initiative).ToString() ,
                initPosition, Color.White);

            #endregion

            #region equipment texture

            // An icon is drawn only when the slot holds an item and that item has a loaded
            // IconTexture.
            if (equippedWeapon != null && equippedWeapon.IconTexture != null)
                spriteBatch.Draw(equippedWeapon.IconTexture, weaponTexturePosition,
                    Color.White);
            if (equippedShield != null && equippedShield.IconTexture != null)
                spriteBatch.Draw(equippedShield.IconTexture, shieldsTexturePosition,
                    Color.White);
            if (equippedArmor != null && equippedArmor.IconTexture != null)
                spriteBatch.Draw(equippedArmor.IconTexture, armorTexturePosition,
                    Color.White);
            if (equippedAccessory != null && equippedAccessory.IconTexture != null)
                spriteBatch.Draw(equippedAccessory.IconTexture, accessoryTexturePosition,
                    Color.White);

            #endregion

            // The preview shows only while the item list is active and a row is highlighted; the
            // description text uses the fixed box width and height.
            if (activeComponent == 1 && menuComponents[1].HighlightedMenuEntry != null)
            {
                Fonts.DrawText(menuComponents[1].HighlightedMenuEntry.Description,
                    spriteBatch, Fonts.DescriptionFont, Color.White,
                    DescriptionPosition, DescriptionWidth, DescriptionHeight);
                // Every stat where the clone differs from the player gets an arrow and its new
                // value; equal stats show nothing. For example, agility 10 now and 12 on the clone
                // draws "12" in green.
                StatisticsValue newStats = clonedPlayer.CharacterStatistics;

                if (newStats.Agility != player.CharacterStatistics.Agility)
                    DrawStatChanges(spriteBatch, agiPosition + arrowOffset,
                        newStats.Agility,
                        newStats.Agility > player.CharacterStatistics.Agility);
                if (newStats.Armor != player.CharacterStatistics.Armor)
                    DrawStatChanges(spriteBatch, armorPosition + arrowOffset,
                        newStats.Armor,
                        newStats.Armor > player.CharacterStatistics.Armor);
                if (newStats.Crit != player.CharacterStatistics.Crit)
                    DrawStatChanges(spriteBatch, critPosition + arrowOffset,
                        newStats.Crit,
                        newStats.Crit > player.CharacterStatistics.Crit);
                if (newStats.Deflectors != player.CharacterStatistics.Deflectors)
                    DrawStatChanges(spriteBatch, deflectPosition + arrowOffset,
                        newStats.Deflectors,
                        newStats.Deflectors > player.CharacterStatistics.Deflectors);
                if (newStats.Energy != player.CharacterStatistics.Energy)
                    DrawStatChanges(spriteBatch, enPosition + arrowOffset,
                        newStats.Energy,
                        newStats.Energy > player.CharacterStatistics.Energy);
                if (newStats.Evasion != player.CharacterStatistics.Evasion)
                    DrawStatChanges(spriteBatch, evasionPosition + arrowOffset,
                        newStats.Evasion,
                        newStats.Evasion > player.CharacterStatistics.Evasion);
                if (newStats.HealthPoints != player.CharacterStatistics.HealthPoints)
                    DrawStatChanges(spriteBatch, hpPosition + arrowOffset,
                        newStats.HealthPoints,
                        newStats.HealthPoints > player.CharacterStatistics.HealthPoints);
                if (newStats.Intelligence != player.CharacterStatistics.Intelligence)
                    DrawStatChanges(spriteBatch, intPosition + arrowOffset,
                        newStats.Intelligence,
                        newStats.Intelligence > player.CharacterStatistics.Intelligence);
                if (newStats.Shield != player.CharacterStatistics.Shield)
                    DrawStatChanges(spriteBatch, shPosition + arrowOffset,
                        newStats.Shield,
                        newStats.Shield > player.CharacterStatistics.Shield);
                if (newStats.Strength != player.CharacterStatistics.Strength)
                    DrawStatChanges(spriteBatch, strPosition + arrowOffset,
                        newStats.Strength,
                        newStats.Strength > player.CharacterStatistics.Strength);
                if (newStats.Initiative != player.CharacterStatistics.Initiative)
                    DrawStatChanges(spriteBatch, initPosition + arrowOffset,
                        newStats.Initiative,
                        newStats.Initiative > player.CharacterStatistics.Initiative);
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws the arrow 4 px below pos, with the rounded value 3 px to its right. For agility,
        /// pos is (779,185) + (46,0) = (825,185), so the arrow sits at (825,189) and, for a 10 px
        /// wide arrow, the text at (838,185).
        /// </summary>
        private void DrawStatChanges(
            SpriteBatch spriteBatch, Vector2 pos,
            float newValue, bool newValueIsGreater)
        {
            spriteBatch.Draw(arrowTexture, pos +
                new Vector2(0, 4), Color.White);
            spriteBatch.DrawString(Fonts.DescriptionFont,
                Math.Round(newValue).ToString(),
                pos + new Vector2(arrowTexture.Width + 3, 0),
                newValueIsGreater ? GreenValue : RedValue);
        }

        #endregion
    }
}
