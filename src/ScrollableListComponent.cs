#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using AphelionData;
using Action = AphelionData.Action;
#endregion

namespace Aphelion
{
    /// <summary>
    /// A simple vertical list of entries.
    /// </summary>
    class ScrollableListComponent : ListComponent
    {
        /// <summary>
        /// The Actions that scroll up and down
        /// </summary>
        protected Action scrollDownAction = Action.GameMenuScrollListDown;
        /// <summary>
        /// These move the view by one row without moving the highlight within the visible rows.
        /// </summary>
        protected Action scrollUpAction = Action.GameMenuScrollListUp;

        /// <summary>
        /// The Internal value for the offset of the list currently.
        /// </summary>
        protected int listOffsetInternal = 0;
        /// <summary>
        /// Gets and sets the offset index of the list currently but makes sure it is in the proper bounds (no negative values).
        /// </summary>
        protected int listOffset
        {
            get { return listOffsetInternal; }
            set 
            {
                listOffsetInternal = value;
                // The maximum offset is the total count minus the visible count. For example, 30
                // entries with 12 visible allows offsets 0 to 18. The caller must refresh
                // menuEntries for the clamp to use the current visible count.
                if (listOffsetInternal > allMenuEntries.Count - menuEntries.Count)
                {
                    listOffsetInternal = allMenuEntries.Count - menuEntries.Count;
                }
                if (listOffsetInternal < 0)
                {
                    listOffsetInternal = 0;
                }
            }
        }

        /// <summary>
        /// The Internal value for the maximum number of entries on the display.
        /// </summary>
        protected int maxEntriesInternal = 0;
        /// <summary>
        /// Gets the maximum number of MenuEntries on the display. Default behavior sets the maximum value based on the height of the Menu Component.
        /// </summary>
        protected int maxEntries
        {
            get
            {
                if (maxEntriesInternal > 0)
                {
                    return maxEntriesInternal;
                }
                else
                {
                    // A fixed count from the constructor takes priority; otherwise it is the
                    // height divided by line height, for example 499 / 17 = 29 rows.
                    return (int) (size.Y / font.LineSpacing);
                }   
            }
        }

        /// <summary>
        /// Refreshes the list of displayed MenuEntries.
        /// </summary>
        public void RefreshMenuEntries()
        {
            // A list that shrank keeps its offset and highlight within the entries left.
            if (listOffsetInternal > Math.Max(0, allMenuEntries.Count - maxEntries))
                listOffsetInternal = Math.Max(0, allMenuEntries.Count - maxEntries);
            menuEntries.Clear();
            for (int i = 0; i < maxEntries && (i + listOffset) < allMenuEntries.Count; i++)
            {
                // Visible rows are clones, so allMenuEntries keep their own layout. Each clone
                // takes the layout of slot i, so rows stay at fixed screen positions while the
                // content scrolls.
                MenuEntry refreshedEntry = allMenuEntries[i + listOffset].Clone() as MenuEntry;
                refreshedEntry.Position = allMenuEntries[i].Position;
                refreshedEntry.MouseOverPosition = allMenuEntries[i].MouseOverPosition;
                menuEntries.Add(refreshedEntry);
            }
            if (menuEntries.Count > 0 && currentlyHighlightedEntry >= menuEntries.Count)
                currentlyHighlightedEntry = menuEntries.Count - 1;
        }

        /// <summary>
        /// Fetches the position of the highlighted menu entry.
        /// </summary>
        public override int HighlightedEntryPosition
        {
            // Adds the scroll offset, so callers get the index into the full list, not the visible
            // row.
            get { return highlightedEntry + listOffset; }
        }

        /// <summary>
        /// Gets the position where the scrollable list starts in the menu.
        /// </summary>
        public override int CurrentListStartPosition
        {
            get
            {
                return listOffset;
            }
        }

        /// <summary>
        /// List containing all of the currently stored menu entries, but does not limit the numbers displayed like the other List uses.
        /// </summary>
        protected List<MenuEntry> allMenuEntries = new List<MenuEntry>();

        /// <summary>
        /// Constructor fills in the OkActions and BackActions lists.
        /// </summary>
        public ScrollableListComponent(SpriteFont font) : base (font)
        {
        }

        public ScrollableListComponent(SpriteFont font, int maxMenuEntries)
            : base(font)
        {
            this.maxEntriesInternal = maxMenuEntries;
        }

        /// <summary>
        /// Adds a MenuEntry into the MenuComponent.
        /// </summary>
        /// <param name="entry">The entry to add to the MenuComponent.</param>
        public override void AddToMenuEntries(MenuEntry entry)
        {
            entry.Font = font;
            allMenuEntries.Add(entry);
            RefreshMenuEntries();
        }

        /// <summary>
        /// Gets a MenuEntry in the list based on its position in the list. Note menuEntries are rearranged in the list.
        /// </summary>
        /// <param name="pos">Position in the list where a MenuEnytry will be retrieved from.</param>
        /// <returns>The MenuEntry in the proper position in the list.</returns>
        public override MenuEntry GetMenuEntry(int pos)
        {
            // This indexes the full list, unlike the base class, which indexes only the visible
            // rows.
            if (pos < 0 || pos > allMenuEntries.Count - 1)
            {
                return null;
            }
            return allMenuEntries[pos];
        }

        /// <summary>
        /// Clears all MenuEntries from the MenuComponent.
        /// </summary>
        public override void Clear()
        {
            allMenuEntries.Clear();
            RefreshMenuEntries();
        }

        /// <summary>
        /// Removes all MenuEntries from the MenuComponent that return the Predicate condition.
        /// </summary>
        public override void RemoveAllFromMenuEntries(Predicate<MenuEntry> match)
        {
            XboxListHelper<MenuEntry>.RemoveAll(allMenuEntries, match);
            RefreshMenuEntries();
        }

        /// <summary>
        /// Removes a MenuEntry from the MenuComponent.
        /// </summary>
        /// <param name="entry">The MenuEntry to remove.</param>
        public override void RemoveFromMenuEntries(MenuEntry entry)
        {
            allMenuEntries.Remove(entry);
            RefreshMenuEntries();
        }
        #region Handle Input

        public override void HandleInput()
        {
            if (InputManager.IsActionTriggered(previousEntryAction))
            {
                if(menuEntries.Count == 0)
                {
                    return;
                }
                // At the top row the view scrolls instead of the highlight moving; at offset 0 it
                // wraps to the last page and the last row.
                if (currentlyHighlightedEntry == 0)
                {
                    if (listOffset == 0)
                    {
                        listOffset = allMenuEntries.Count - menuEntries.Count;
                        currentlyHighlightedEntry = menuEntries.Count - 1;
                    }
                    else
                    {
                        listOffset -= 1;
                    }
                    RefreshMenuEntries();
                }
                else
                {
                    currentlyHighlightedEntry--;
                }
            }
            if (InputManager.IsActionTriggered(nextEntryAction))
            {
                if (menuEntries.Count == 0)
                {
                    return;
                }
                // At the bottom row the view scrolls; at the maximum offset it wraps to the start.
                if (currentlyHighlightedEntry == menuEntries.Count - 1)
                {
                    if (listOffset == allMenuEntries.Count - menuEntries.Count)
                    {
                        listOffset = 0;
                        currentlyHighlightedEntry = 0;
                    }
                    else
                    {
                        listOffset += 1;
                    }
                    RefreshMenuEntries();
                }
                else
                {
                    currentlyHighlightedEntry ++;
                }
            }
            if (InputManager.IsActionTriggered(Action.GameMenuPageUp))
            {
                if (MenuEntries.Count == 0)
                {
                    return;
                }
                if (listOffset == 0 && currentlyHighlightedEntry == 0)
                {
                    return;
                }
                if (listOffset == 0)
                {
                    currentlyHighlightedEntry = 0;
                }
                else if (listOffset > 0)
                {
                    // Pages up by the visible count; the setter clamps at 0, and the highlight
                    // stays on the same visible row.
                    listOffset -= menuEntries.Count;
                    RefreshMenuEntries();
                }
            }
            if (InputManager.IsActionTriggered(Action.GameMenuPageDown))
            {
                if (MenuEntries.Count == 0)
                {
                    return;
                }
                // The page-down check uses the current visible count, while the step below uses
                // maxEntries. Both are clamped by the listOffset setter.
                if (listOffset == allMenuEntries.Count - menuEntries.Count && currentlyHighlightedEntry == MenuEntries.Count - 1)
                {
                    return;
                }
                if (listOffset == allMenuEntries.Count - menuEntries.Count)
                {
                    currentlyHighlightedEntry = menuEntries.Count - 1;
                }
                else if (listOffset < allMenuEntries.Count - menuEntries.Count)
                {
                    listOffset += maxEntries;
                    RefreshMenuEntries();
                }
            }
            if (InputManager.IsActionTriggered(scrollDownAction))
            {
                if (MenuEntries.Count == 0)
                {
                    return;
                }
                listOffset += 1;
                RefreshMenuEntries();
            }
            if (InputManager.IsActionTriggered(scrollUpAction))
            {
                if (MenuEntries.Count == 0)
                {
                    return;
                }
                listOffset -= 1;
                RefreshMenuEntries();
            }
            foreach (Action okAction in okActions)
            {
                if (InputManager.IsActionTriggered(okAction) && currentlyHighlightedEntry > -1 && currentlyHighlightedEntry < menuEntries.Count)
                {
                    AudioManager.PlayCue("MenuSelect");
                    OnSelectEntry(currentlyHighlightedEntry);
                }
            }
            foreach (Action backAction in backActions)
            {
                if (InputManager.IsActionTriggered(backAction))
                {
                    OnCancel();
                }
            }
        }
        #endregion
    }
}
