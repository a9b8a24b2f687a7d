/*
 * A popup list menu that copies the entries of a party menu component and lets the player pick a
 * second slot to swap with the slot highlighted there. The constructor rebuilds each entry with
 * the same text and layout, at the component's position and size, and marks the first pick yellow.
 * Choosing an entry within the player count swaps the two players in the session party when they
 * differ, then closes the popup and calls the exit callback.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using AphelionData;

namespace Aphelion 
{
    class SwapPartyMembersMenu : ListMenu {

        private MenuComponent partyComponent;
        private EventHandler<EventArgs> onExit;

        public SwapPartyMembersMenu(MenuComponent partyComponent, EventHandler<EventArgs> onExit) {
            IsPopup = true;

            this.partyComponent = partyComponent;
            this.onExit = onExit;
            // Zero transition times make the popup appear and vanish at once over the party
            // component.
            TransitionOffTime = TimeSpan.Zero;
            TransitionOnTime = TimeSpan.Zero;

            menuList = new ListComponent(Fonts.DescriptionFont);
            menuList.Position = partyComponent.Position;
            menuList.Size = partyComponent.Size;
            menuList.Clear();
            menuList.Initialize();

            for (int i = 0; i < partyComponent.MenuEntries.Count; i++)
            {
                MenuEntry me = partyComponent.MenuEntries[i];

                MenuEntry newMe = new MenuEntry(me.Text);
                newMe.Position = me.Position;
                newMe.MouseOverPosition = me.MouseOverPosition;
                newMe.MouseOverSize = me.MouseOverSize;
                newMe.Description = "";
                newMe.Font = Fonts.DescriptionFont;

                // Both normal and highlighted colours are yellow, so the first pick stays marked
                // while the cursor moves.
                if (i == partyComponent.HighlightedEntryPosition) {
                    newMe.TextColor = Color.Yellow;
                    newMe.HighlightedTextColor = Color.Yellow;
                }

                newMe.Selected += SecondPartyPlayerSelected;
                menuList.AddToMenuEntries(newMe);
            }
        }

        private void SecondPartyPlayerSelected(object sender, EventArgs e) {
            // Positions at or beyond the player count are ignored, and the popup stays open.
            if (menuList.HighlightedEntryPosition >= Session.Party.AllPlayersCount) 
                return;

            int selectedPlayerIndex = menuList.HighlightedEntryPosition;
            Player selectedPlayer = Session.Party.AllPlayersGet(selectedPlayerIndex);

            if (selectedPlayer != null) {
                int highlightedPlayerIndex = partyComponent.HighlightedEntryPosition;
                Player highlightedPlayer = Session.Party.AllPlayersGet(highlightedPlayerIndex);

                // Both players are read before either write, so the two puts exchange them; e.g.
                // first pick 0 and second pick 2 put player 2 in slot 0 and player 0 in slot 2.
                if (selectedPlayerIndex != highlightedPlayerIndex) {
                    Session.Party.AllPlayersPut(highlightedPlayerIndex, selectedPlayer);
                    Session.Party.AllPlayersPut(selectedPlayerIndex, highlightedPlayer);
                }
            }

            // This runs even when no swap happened, so the caller is notified either way.
            ExitScreen();
            onExit(this, EventArgs.Empty);
        }
    }
}
