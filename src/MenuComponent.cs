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
    /// A base class for any component that uses MenuEntries. 
    /// </summary>
    internal abstract class MenuComponent
    {
        #region Fields
        /// <summary>
        /// Flag on whether the MenuScreen is active.
        /// </summary>
        protected bool active = true;
        /// <summary>
        /// List containing information about all MenuEntries on the MenuComponent.
        /// </summary>
        protected List<MenuEntry> menuEntries = new List<MenuEntry>();
        /// <summary>
        /// Current entry the MenuComponent is highlighted at.
        /// </summary>
        protected int highlightedEntry = 0;
        /// <summary>
        /// Last entry the MenuComponent was highlighted at.
        /// </summary>       
        protected int previouslyHighlightedEntry = 0;
        /// <summary>
        /// Font used for the MenuComponent.
        /// </summary>
        protected SpriteFont font = Fonts.DescriptionFont;
        /// <summary>
        /// List containing information about all Actions that select an entry.
        /// </summary>        
        protected List<Action> okActions = new List<Action>();
        /// <summary>
        /// List containing information about all Actions that select backwards on a MenuComponent.
        /// </summary>        
        protected List<Action> backActions = new List<Action>();
        /// <summary>
        /// The Action that triggers that the entry below the currently highlighted one will be highlighted.
        /// </summary>
        protected Action nextEntryAction;
        /// <summary>
        /// The Action that triggers that the entry above the currently highlighted one will be highlighted.
        /// </summary>
        protected Action previousEntryAction;
        /// <summary>
        /// The Position on the screen of the MenuComponent (upper left corner of component).
        /// </summary>
        protected Vector2 position = Vector2.Zero;
        /// <summary>
        /// The Size of the MenuComponent.
        /// </summary>
        protected Vector2 size = Vector2.Zero;
        /// <summary>
        /// Whether the mouse has clicked on a menu entry.
        /// </summary>
        protected bool mouseClickedOverMenuEntry = false;
        #endregion

        #region Properties
        /// <summary>
        /// Accesses the currentlyHighlightedEntry variable and sets the previousHighlightedEntry as needed.
        /// </summary>
        protected int currentlyHighlightedEntry
        {
            get { return highlightedEntry; }
            // Every write records the old value, so two writes in one frame leave only the last
            // pair for highlight-change detection.
            set { previouslyHighlightedEntry = highlightedEntry; highlightedEntry = value; }
        }

        /// <summary>
        /// Gets and sets the active flag that determines if this MenuScreen is currently active.
        /// </summary>
        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        /// <summary>
        /// Gets a list of the menu entries in this menu. The derived class
        /// adds menu entries in the constructor.
        /// </summary>
        public List<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }
        /// <summary>
        /// Gets and sets the Position of the MenuComponent.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set { position = value;}
        }
        /// <summary>
        /// Gets and sets the Size of the MenuComponent.
        /// </summary>
        public Vector2 Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// Accesses the font variable and ensures that all menu entries in the MenuComponent have the proper font assigned to them.
        /// </summary>
        protected SpriteFont fontUsed
        {
            get { return font; }
            set 
            { 
                font = value;
                foreach(MenuEntry entry in menuEntries)
                {
                    entry.Font = font;
                }
            }
        }

        /// <summary>
        /// Gets the SpriteFont used by the MenuComponent.
        /// </summary>
        public SpriteFont Font
        {
            get { return font; }
        }

        /// <summary>
        /// Gets the position of the highlighted menu entry.
        /// </summary>
        public virtual int HighlightedEntryPosition
        {
            get { return highlightedEntry; }
        }

        /// <summary>
        /// Gets the position in the list where the first visible menu entry starts.
        /// </summary>
        public virtual int CurrentListStartPosition
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the currently highlighted MenuEntry.
        /// </summary>
        public MenuEntry HighlightedMenuEntry
        {
            get
            {
                // Gives null instead of throwing when the index is -1, which happens after
                // Initialize on an empty list, or is otherwise out of range.
                if (currentlyHighlightedEntry < 0 || currentlyHighlightedEntry >= menuEntries.Count)
                {
                    return null;
                }
                return menuEntries[currentlyHighlightedEntry];
            }
        }

        /// <summary>
        /// Returns the previously highlighted MenuEntry.
        /// </summary>
        public MenuEntry PreviouslyHighlightedMenuEntry
        {
            get
            {
                if (previouslyHighlightedEntry < 0 || previouslyHighlightedEntry >= menuEntries.Count)
                {
                    return null;
                }
                return menuEntries[previouslyHighlightedEntry];
            }
        }

        /// <summary>
        /// Returns true if the mouse clicks over a MenuEntry, and then the MenuEntry selected is chosen.
        /// </summary>
        public bool MouseClickedOverMenuEntry
        {
            get { return mouseClickedOverMenuEntry; }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Keeps the highlighted entry within the range of the menu entries.
        /// </summary>
        public void Initialize()
        {
            // On an empty list the second check sets the index to -1, and the first check does not
            // run again.
            if (currentlyHighlightedEntry < 0)
            {
                currentlyHighlightedEntry = 0;
            }
            if (currentlyHighlightedEntry >= menuEntries.Count)
            {
                currentlyHighlightedEntry = menuEntries.Count - 1;
            }
        }

        #endregion

        #region Handle Input
        
        /// <summary>
        /// Adds an additional action that can select an entry.
        /// </summary>
        /// <param name="okAction">Action that selects an entry.</param>
        public void AddToOkActions(Action okAction)
        {
            okActions.Add(okAction);
        }

        /// <summary>
        /// Adds an additional action that can select backwards on a MenuComponent.
        /// </summary>
        /// <param name="backAction">Action that selects backwards.</param>
        public void AddToBackActions(Action backAction)
        {
            backActions.Add(backAction);
        }

        /// <summary>
        /// Checks whether the mouse is located within the MenuComponent.
        /// </summary>
        /// <param name="mousePosition">Position of the mouse on the screen.</param>
        /// <returns>True if the mouse is within the MenuComponent.</returns>
        public bool IsMouseInsideBounds(Vector2 mousePosition)
        {
            // Bounds are exclusive, so a point exactly on an edge counts as outside.
            return ((mousePosition.X > Position.X) &&
                    (mousePosition.X < Position.X + Size.X) && 
                    (mousePosition.Y > Position.Y) &&
                    (mousePosition.Y < Position.Y + Size.Y));
        }

        /// <summary>
        /// Checks whether the mouse is located over a MenuEntry.
        /// </summary>
        /// <param name="mousePosition">Position of the mouse on the screen.</param>
        /// <returns>True if the mouse is over a MenuEntry.</returns>
        public virtual bool IsMouseOverMenuEntry(Vector2 mousePosition)
        {
            foreach(MenuEntry entry in menuEntries)
            {
                if ((mousePosition.X > Position.X + entry.MouseOverPosition.X) &&
                    (mousePosition.Y > Position.Y + entry.MouseOverPosition.Y) &&
                    (mousePosition.X < Position.X + entry.MouseOverPosition.X + entry.MouseOverSize.X) &&
                    (mousePosition.Y < Position.Y + entry.MouseOverPosition.Y + entry.MouseOverSize.Y))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a MenuEntry to the MenuComponent.
        /// </summary>
        /// <param name="entry">The entry that will be added to this MenuComponent.</param>
        public virtual void AddToMenuEntries(MenuEntry entry)
        {
            entry.Font = font;
            menuEntries.Add(entry);
        }

        /// <summary>
        /// Gets a MenuEntry in the list based on its position in the list. Note loaded MenuEntries are rearranged in the list
        /// </summary>
        /// <param name="pos">Position in the list where a MenuEnytry will be retrieved from.</param>
        /// <returns>The MenuEntry in the proper position in the list.</returns>
        public virtual MenuEntry GetMenuEntry(int pos)
        {
            if (pos >= 0 && pos < menuEntries.Count)
            {
                return menuEntries[pos];
            }
            return null;
        }

        /// <summary>
        /// Clears all MenuEntries from the MenuComponent.
        /// </summary>
        public virtual void Clear()
        {
            menuEntries.Clear();
        } 

        /// <summary>
        /// Removes all MenuEntries from the MenuComponent that return the Predicate condition.
        /// </summary>
        public virtual void RemoveAllFromMenuEntries(Predicate<MenuEntry> match)
        {
            XboxListHelper<MenuEntry>.RemoveAll(menuEntries, match);
        }

        /// <summary>
        /// Removes the selected MenuEntry from the MenuComponent.
        /// </summary>
        /// <param name="entry">The entry to remove.</param>
        public virtual void RemoveFromMenuEntries(MenuEntry entry)
        {
            menuEntries.Remove(entry);
        }

        

        /// <summary>
        /// Handles input and highlights the next MenuEntry on the MenuComponent. Cycles to the top if highlighting below the last MenuEntry.
        /// </summary>
        public virtual void HandleInput()
        {
            // Moving past either end wraps around. With no entries, moving up sets the index to -1
            // and moving down sets it to 0.
            if (InputManager.IsActionTriggered(previousEntryAction))
            {
                currentlyHighlightedEntry--;
                if (currentlyHighlightedEntry < 0)
                {
                    currentlyHighlightedEntry = (menuEntries.Count - 1);
                }
            }
            if (InputManager.IsActionTriggered(nextEntryAction))
            {
                currentlyHighlightedEntry++;
                if (currentlyHighlightedEntry >= menuEntries.Count)
                {
                    currentlyHighlightedEntry = 0;
                }
            }
            foreach (Action okAction in okActions)
            {
                // An index of -1, or one past the entries left, means nothing is highlighted, so
                // the select action is ignored.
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

        /// <summary>
        /// Selects an entry in the MenuComponent. Fires the Selected event on the highlighted entry.
        /// </summary>
        /// <param name="entryIndex">The number of the entry to select.</param>
        public virtual void OnSelectEntry(int entryIndex)
        {
            // The entryIndex argument is not used; the current highlight is always the entry
            // selected.
            menuEntries[currentlyHighlightedEntry].OnSelectEntry();
        }

        /// <summary>
        /// Fires when the menu cancel action is triggered. Does nothing by default.
        /// </summary>
        public virtual void OnCancel()
        {
        }

        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected void OnCancel(object sender, EventArgs e)
        {
            OnCancel();
        }
        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the MenuComponent. Handles mouse input if the mouse state has changed.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            if (!Active)
            {
                // An inactive component still clears its click latch on a left click, so a press
                // begun elsewhere cannot select later.
                if (InputManager.IsMouseLeftButtonTriggered())
                {
                    mouseClickedOverMenuEntry = false;
                }
                return;
            }
            
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Hover is tested only on frames where the mouse changed, so a mouse that stands
                // still does not override keyboard highlighting.
                if(InputManager.MouseStateHasChanged())
                {
                    Vector2 entryPosition = position + menuEntries[i].MouseOverPosition;
                    if (InputManager.MouseCursor.MousePosition.X > entryPosition.X && 
                        InputManager.MouseCursor.MousePosition.Y > entryPosition.Y &&
                        InputManager.MouseCursor.MousePosition.X < entryPosition.X + menuEntries[i].MouseOverSize.X &&
                        InputManager.MouseCursor.MousePosition.Y < entryPosition.Y + menuEntries[i].MouseOverSize.Y)
                    {
                        currentlyHighlightedEntry = i;
                        // A click selects only when the press began over an entry, which is
                        // tracked by mouseClickedOverMenuEntry.
                        if (mouseClickedOverMenuEntry && InputManager.IsMouseLeftButtonTriggered())
                        {
                            AudioManager.PlayCue("MenuSelect");
                            OnSelectEntry(currentlyHighlightedEntry);
                        }
                    }
                }
                // Highlighted fires once when the highlight changes, not every frame; it runs for
                // the new entry when the loop reaches its index.
                if (currentlyHighlightedEntry == i && previouslyHighlightedEntry != currentlyHighlightedEntry)
                {
                    previouslyHighlightedEntry = currentlyHighlightedEntry;
                    menuEntries[i].OnHighlightEntry();
                }
            }

            MouseState prevMouseState = InputManager.PreviousMouseState;

            // Left button going from released to pressed over an entry starts the click latch.
            if (prevMouseState.LeftButton == ButtonState.Released)
            {
                if (InputManager.CurrentMouseState.LeftButton == ButtonState.Pressed)
                {
                    if (IsMouseOverMenuEntry(InputManager.MouseCursor.MousePosition))
                    {
                        mouseClickedOverMenuEntry = true;
                    }
                }
            }

            // Cleared after the loop, so a selection this frame has already seen the latch set.
            if (InputManager.IsMouseLeftButtonTriggered())
            {
                mouseClickedOverMenuEntry = false;
            }
        }

        /// <summary>
        /// Draws all included MenuEntries. Highlights the currentlyHighlightedEntry field.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            for(int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry entry = menuEntries[i];
                // Inactive components draw no highlight, so only the component with focus shows
                // one.
                bool isHighlighted = (i == currentlyHighlightedEntry) && Active;
                entry.Draw(spriteBatch, position, isHighlighted, gameTime);
            }
        }
        #endregion
    }
}
