/*
 * Runs the databank screen: a tab strip of four categories in slot 0 and, in slot 1, a scrollable
 * list that changes with the highlighted tab. LoadScreenContent loads the textures and takes the
 * party's inventory gear whose names start with "DataDisc". It sorts that gear by name, splits it
 * into four lists by name prefix and fills one list component per category. Each tab handler sets
 * displayList and menuComponents[1] together, so list indices match. Draw then reads the list's
 * highlighted position to show that entry's name and description.
 */
#region Using Statements

using System;

using System.Collections.Generic;


using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Content;

using AphelionData;

#endregion

namespace Aphelion

{
    /// <summary>

    /// The Databank Menu that shows up when clicking on Databank in game menu.

    /// </summary>

    internal class DatabankMenu : MultiMenu

    {
        #region CONSTANTS

        /// <summary>
        /// Pixel positions on screen. The tab area is used both to draw its background texture and
        /// as the tab component's bounds.
        /// </summary>
        static readonly Vector2 databankSelectionPosition = new Vector2(150, 133);

        static readonly Vector2 databankSelectionSize = new Vector2(96, 71);

        static readonly Vector2 MenuPosition = new Vector2(488, 133);

        static readonly Vector2 listPosition = new Vector2(270, 133);

        static readonly Vector2 titlePosition = new Vector2(1000, 77);

        /// <summary>
        /// These are the bounds every category list gets in fillMenuComponent. Visible rows are
        /// listSize.Y divided by the font's line spacing, truncated. For example, 499 / 20 gives 24
        /// rows.
        /// </summary>
        static readonly Vector2 listStartPosition = new Vector2(276, 134);
        static readonly Vector2 listSize = new Vector2(183, 499);



        static readonly Vector2 descriptionPosition = new Vector2(497, 276);

        static readonly Vector2 datadiscNamePosition = new Vector2(500, 145);

        static readonly Vector2 descriptionTextPosition = new Vector2(510, 186);

        static readonly float lineSpacing = 17;
        #endregion

        /// <summary>
        /// This is drawn first each frame, behind every menu texture.
        /// </summary>
        public Cutscene BackgroundCutscene;

        private Texture2D databankSelectionTexture, MenuTexture, titleTexture, listTexture;

        private MenuEntry datadiscsMenuEntry, biosMenuEntry, locationsMenuEntry, eventsMenuEntry;
        /// <summary>
        /// There is one list per category. Each starts empty and LoadScreenContent replaces it with
        /// a filtered list.
        /// </summary>
        private List<ContentEntry<Gear>> datadiscsList = new List<ContentEntry<Gear>>(), biosList = new List<ContentEntry<Gear>>(),
            locationsList = new List<ContentEntry<Gear>>(), eventsList = new List<ContentEntry<Gear>>();

        /// <summary>
        /// This is the list that slot 1 currently shows. It must change together with
        /// menuComponents[1], or Draw would index the wrong list.
        /// </summary>
        private List<ContentEntry<Gear>> displayList;

        /// <summary>
        /// Each category has its own scrollable list component, which keeps its scroll offset while
        /// another tab is shown.
        /// </summary>
        private ScrollableListComponent datadiscsComponent = new ScrollableListComponent(Fonts.DescriptionFont),
            biosComponent = new ScrollableListComponent(Fonts.DescriptionFont),
            locationsComponent = new ScrollableListComponent(Fonts.DescriptionFont),
            eventsComponent = new ScrollableListComponent(Fonts.DescriptionFont);

        /// <summary>
        /// Constructor 
        /// </summary>
        public DatabankMenu(Cutscene backgroundCutscene)

        {

            BackgroundCutscene = backgroundCutscene;

            // Slot 0 is the tab strip and slot 1 is the category list. Slot 1 stays null until one
            // of the highlight or select handlers below assigns it.
            menuComponents = new MenuComponent[2];

            lockedComponents = new bool[2];
            menuComponents[0] = new VerticalTabComponent();
            menuComponents[0].Position = databankSelectionPosition;
            menuComponents[0].Size = databankSelectionSize;
            datadiscsMenuEntry = new MenuEntry();
            datadiscsMenuEntry.Description = "";
            datadiscsMenuEntry.Font = Fonts.DescriptionFont;
            // Entry positions are offsets from the tab component, 23 pixels apart: 0, 23, 46 and
            // 69. They are drawn at the component position plus these offsets, so bios lands at
            // (172, 156).
            datadiscsMenuEntry.Position = Vector2.Zero;
            datadiscsMenuEntry.Highlighted += new EventHandler<EventArgs>(datadiscsMenuEntryHighlighted);
            datadiscsMenuEntry.Selected += new EventHandler<EventArgs>(datadiscsMenuEntrySelected);
            menuComponents[0].AddToMenuEntries(datadiscsMenuEntry);
            biosMenuEntry = new MenuEntry();
            biosMenuEntry.Description = "";
            biosMenuEntry.Font = Fonts.DescriptionFont;
            biosMenuEntry.Position = new Vector2(22, 23);
            biosMenuEntry.Highlighted += new EventHandler<EventArgs>(biosMenuEntryHighlighted);
            biosMenuEntry.Selected += new EventHandler<EventArgs>(biosMenuEntrySelected);
            menuComponents[0].AddToMenuEntries(biosMenuEntry);
            locationsMenuEntry = new MenuEntry();
            locationsMenuEntry.Description = "";
            locationsMenuEntry.Font = Fonts.DescriptionFont;
            locationsMenuEntry.Position = new Vector2(22, 46);
            locationsMenuEntry.Highlighted += new EventHandler<EventArgs>(locationsMenuEntryHighlighted);
            locationsMenuEntry.Selected += new EventHandler<EventArgs>(locationsMenuEntrySelected);
            menuComponents[0].AddToMenuEntries(locationsMenuEntry);
            eventsMenuEntry = new MenuEntry();
            eventsMenuEntry.Description = "";
            eventsMenuEntry.Font = Fonts.DescriptionFont;
            eventsMenuEntry.Position = new Vector2(22, 69);
            eventsMenuEntry.Highlighted += new EventHandler<EventArgs>(eventsMenuEntryHighlighted);
            eventsMenuEntry.Selected += new EventHandler<EventArgs>(eventsMenuEntrySelected);
            menuComponents[0].AddToMenuEntries(eventsMenuEntry);
        }
        /// <summary>
        /// This rebuilds a category list from scratch. Clear runs first, so calling it again on
        /// reload does not duplicate entries.
        /// </summary>
        private void fillMenuComponent(MenuComponent component, List<ContentEntry<Gear>> list)
        {
            component.Clear();
            component.Position = listStartPosition;
            component.Size = listSize;
            // The list starts inactive. An inactive component skips hover handling in Update and
            // draws no highlight until the list is switched to.
            component.Active = false;
            Vector2 currpos = Vector2.Zero;
            foreach(ContentEntry<Gear> datadisc in list)
            {
                string[] nameParts = datadisc.Content.Name.Split('.');
                string newName = datadisc.Content.Name;
                // Names of four or more dot-separated parts drop the first part and anything past
                // the fourth, so a.b.c.d.e shows as b.c.d. Shorter names are shown whole.
                if (nameParts.Length >= 4)
                 newName = nameParts[1] + "." + nameParts[2] + "." + nameParts[3];
                MenuEntry menuentry = new MenuEntry(newName);
                menuentry.Description = "";
                // The hit area covers the full list width and one text line of height.
                menuentry.MouseOverSize = new Vector2(listSize.X, component.Font.LineSpacing);
                menuentry.Position = currpos;
                component.AddToMenuEntries(menuentry);
                // Rows stack one line apart. ScrollableListComponent reuses the stored position of
                // row i for the i-th visible row, so these act as row slots.
                currpos.Y += component.Font.LineSpacing;
            }
        }

        /// <summary>
        /// Highlighting a tab only swaps which list is shown, without giving it focus.
        /// </summary>
        void biosMenuEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = biosComponent;
            displayList = biosList;
        }

        void biosMenuEntrySelected(object sender, EventArgs e)
        {
            menuComponents[1] = biosComponent;
            displayList = biosList;
            // Selecting a tab also moves focus into slot 1 via switchToComponent.
            switchToComponent(1, true);
        }

        void datadiscsMenuEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = datadiscsComponent;
            displayList = datadiscsList;
        }

        void datadiscsMenuEntrySelected(object sender, EventArgs e)
        {
            menuComponents[1] = datadiscsComponent;
            displayList = datadiscsList;
            switchToComponent(1, true);
        }

        void locationsMenuEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = locationsComponent;
            displayList = locationsList;
        }

        void locationsMenuEntrySelected(object sender, EventArgs e)
        {
            menuComponents[1] = locationsComponent;
            displayList = locationsList;
            switchToComponent(1, true);
        }

        void eventsMenuEntryHighlighted(object sender, EventArgs e)
        {
            menuComponents[1] = eventsComponent;
            displayList = eventsList;
        }

        void eventsMenuEntrySelected(object sender, EventArgs e)
        {
            menuComponents[1] = eventsComponent;
            displayList = eventsList;
            switchToComponent(1, true);
        }

        /// <summary>

        /// Loads the content and updates the stored values accordingly.

        /// </summary>

        public void LoadScreenContent()
        {
            ContentManager content = Session.CraftingMenuContent;
            // Data discs are the category shown first after loading.
            displayList = datadiscsList;
            MenuTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\Main_Menu\main_menu2", content));
            titleTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\Databank_menu\databank", content));
            databankSelectionTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\Databank_menu\databank_selection", content));
            listTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\list", content));
            datadiscsMenuEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\Databank_Menu\data_discs", content));
            biosMenuEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\Databank_Menu\bios", content));
            locationsMenuEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\Databank_menu\locations", content));
            eventsMenuEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\Databank_menu\events", content));

            // Entries with null Content are matched here and removed on the next line, because the
            // sort and the prefix filters read Content.Name.
            List<ContentEntry<Gear>> datadiscs = Session.Party.InventoryFindAll(delegate(ContentEntry<Gear> entry) { return entry.Content == null || entry.Content.Name.StartsWith("DataDisc"); });
            XboxListHelper<ContentEntry<Gear>>.RemoveAll(datadiscs, delegate(ContentEntry<Gear> datadisc) { return datadisc.Content == null; });
            // Sorting uses the culture-sensitive string comparison. It is done once here, before
            // the split into categories.
            datadiscs.Sort(delegate(ContentEntry<Gear> disc1, ContentEntry<Gear> disc2) { return disc1.Content.Name.CompareTo(disc2.Content.Name); });
            // Gear whose name starts with "DataDisc" but matches none of these four prefixes lands
            // in no list.
            datadiscsList = XboxListHelper<ContentEntry<Gear>>.FindAll(datadiscs, delegate(ContentEntry<Gear> entry) { return entry.Content.Name.StartsWith("DataDisc.DataDisc"); });
            biosList = XboxListHelper<ContentEntry<Gear>>.FindAll(datadiscs, delegate(ContentEntry<Gear> entry) { return entry.Content.Name.StartsWith("DataDisc.Bio"); });
            locationsList = XboxListHelper<ContentEntry<Gear>>.FindAll(datadiscs, delegate(ContentEntry<Gear> entry) { return entry.Content.Name.StartsWith("DataDisc.Location"); });
            eventsList = XboxListHelper<ContentEntry<Gear>>.FindAll(datadiscs, delegate(ContentEntry<Gear> entry) { return entry.Content.Name.StartsWith("DataDisc.Event"); });
            fillMenuComponent(datadiscsComponent, datadiscsList);
            fillMenuComponent(biosComponent, biosList);
            fillMenuComponent(locationsComponent, locationsList);
            fillMenuComponent(eventsComponent, eventsList);
            // This leaves the data discs tab highlighted when the screen opens.
            datadiscsMenuEntry.OnHighlightEntry();
            base.LoadContent();


        }

        public override void LoadContent()
        {
            LoadScreenContent();
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // The background layers are drawn in back-to-front order: cutscene, tab panel, list
            // panel, main panel, title.
            spriteBatch.Begin();
            CutsceneEngine.Draw(BackgroundCutscene, spriteBatch, gameTime);
            spriteBatch.Draw(databankSelectionTexture, databankSelectionPosition, Color.White);
            spriteBatch.Draw(listTexture, listPosition, Color.White);
            spriteBatch.Draw(MenuTexture, MenuPosition, Color.White);
            spriteBatch.Draw(titleTexture, titlePosition, Color.White);
            // For a scrollable list, this is the visible row plus the scroll offset, so it indexes
            // the full displayList. For example, offset 5 with row 2 highlighted reads
            // displayList[7].
            int index = menuComponents[1].HighlightedEntryPosition;
            // The description shows only while the list has focus. The count check keeps an empty
            // category from indexing past its end.
            if (activeComponent == 1 && displayList.Count > 0)
            {
                DrawDatadiscDescription(spriteBatch, displayList[index]);
            }
            spriteBatch.End();
            
            base.Draw(gameTime);
        }

        public void DrawDatadiscDescription(SpriteBatch spriteBatch, ContentEntry<Gear> datadisc)
        {
            // The full content name is drawn here, not the shortened one shown in the list.
            spriteBatch.DrawString(Fonts.DescriptionFont, datadisc.Content.Name, datadiscNamePosition, Color.White);
            // A null description leaves only the name drawn.
            if (datadisc.Content.Description != null)
            {
                Fonts.DrawText(datadisc.Content.Description, spriteBatch, Fonts.DialogueFont, Color.White, descriptionTextPosition, 690, 512);
            }
        } 
    }
}
