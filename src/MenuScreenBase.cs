#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Action = AphelionData.Action;
#endregion

namespace Aphelion
{
    /// <summary>
    /// A screen with a list of menu entries: MenuUp/MenuDown move the selection (wrapping round),
    /// MenuSelect chooses the selected entry, MenuCancel calls OnCancel.
    /// </summary>
    internal abstract class MenuScreen : GameScreen
    {
        readonly List<MenuEntry> menuEntries = new List<MenuEntry>();

        /// <summary>
        /// Index of the selected entry in MenuEntries.
        /// </summary>
        protected int selectedEntry = 0;

        /// <summary>
        /// The entries; derived classes add theirs in the constructor.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        /// <summary>
        /// The selected entry, or null when there is none.
        /// </summary>
        protected MenuEntry SelectedMenuEntry
        {
            get
            {
                if (selectedEntry < 0 || selectedEntry >= menuEntries.Count)
                {
                    return null;
                }
                return menuEntries[selectedEntry];
            }
        }

        public override void HandleInput()
        {
            if (InputManager.IsActionTriggered(Action.MenuUp) && menuEntries.Count > 0)
            {
                selectedEntry--;
                if (selectedEntry < 0)
                {
                    selectedEntry = menuEntries.Count - 1;
                }
            }
            if (InputManager.IsActionTriggered(Action.MenuDown) && menuEntries.Count > 0)
            {
                selectedEntry++;
                if (selectedEntry >= menuEntries.Count)
                {
                    selectedEntry = 0;
                }
            }
            if (InputManager.IsActionTriggered(Action.MenuSelect) && SelectedMenuEntry != null)
            {
                AudioManager.PlayCue("MenuSelect");
                OnSelectEntry(selectedEntry);
            }
            else if (InputManager.IsActionTriggered(Action.MenuCancel))
            {
                OnCancel();
            }
        }

        /// <summary>
        /// Raises the Selected event of the chosen entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex)
        {
            menuEntries[entryIndex].OnSelectEntry();
        }

        /// <summary>
        /// Leaves the menu.
        /// </summary>
        protected virtual void OnCancel()
        {
            ExitScreen();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            for (int i = 0; i < menuEntries.Count; i++)
            {
                menuEntries[i].Update(IsActive && i == selectedEntry, gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (menuEntries.Count == 0)
            {
                return;
            }
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();
            for (int i = 0; i < menuEntries.Count; i++)
            {
                menuEntries[i].Draw(spriteBatch, IsActive && i == selectedEntry, gameTime);
            }
            spriteBatch.End();
        }
    }
}
