/*
 * Defines two abstract layers over MenuScreen. InGameMenuScreen adds an optional mouse-only
 * component, which is updated while the screen is active and drawn after the base, plus a helper
 * that draws party credits and play time. MultiMenu manages an array of panels in which index 0 is
 * the root and activeComponent marks the deepest open panel. Keyboard cancel and right-click step
 * back a panel or close the screen, moving the mouse out of a panel returns to the root, and
 * hovering over a later panel opens it through switchToComponent. Per-panel lock flags change how
 * leaving a panel with the mouse is handled.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AphelionData;
using Action = AphelionData.Action;

namespace Aphelion
{
    /// <summary>
    /// Base for menu screens shown during play, layering an optional mouse-driven component and
    /// session information over MenuScreen.
    /// </summary>
    abstract class InGameMenuScreen : MenuScreen
    {
        /// <summary>
        /// Fixed screen coordinates where DrawAdditionalInformation places the credit count and the
        /// play time.
        /// </summary>
        public static readonly Vector2 partyGoldPosition = new Vector2( 170, 551 );
        public static readonly Vector2 timePlayedPosition = new Vector2( 170, 599 );

        protected MenuComponent mouseOnlyComponent;

        public InGameMenuScreen( )
            : base( )
        {
        }

        public override void Update( GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen )
        {
            base.Update( gameTime, otherScreenHasFocus, coveredByOtherScreen );

            // The mouse-only component updates only while this screen is active, but Draw renders
            // it regardless.
            if( this.IsActive && mouseOnlyComponent != null )
                mouseOnlyComponent.Update( gameTime );
        }

        public override void Draw( GameTime gameTime )
        {
            base.Draw( gameTime );

            if( mouseOnlyComponent != null )
            {
                SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
                spriteBatch.Begin( );
                mouseOnlyComponent.Draw( spriteBatch, gameTime );
                spriteBatch.End( );
            }
        }

        /// <summary>
        /// Does nothing when no session is active. It runs in its own sprite batch and is not
        /// called from Draw here, so a derived screen must call it itself.
        /// </summary>
        public void DrawAdditionalInformation( GameTime gameTime )
        {
            if( Session.IsActive )
            {
                SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
                spriteBatch.Begin( );

                // Draw the gold count
                spriteBatch.DrawString( Fonts.DescriptionFont, Session.Party.PartyCredits.ToString( ), partyGoldPosition, Color.White );

                // Calculate Time played
                string hours = ((int)Session.TimePlayed.TotalHours).ToString( ).PadLeft( 2, '0' );
                string minutes = Session.TimePlayed.Minutes.ToString( ).PadLeft( 2, '0' );
                string seconds = Session.TimePlayed.Seconds.ToString( ).PadLeft( 2, '0' );
                // Hours come from TotalHours, so they keep counting past a day instead of wrapping
                // and can exceed two digits; minutes and seconds are the 0–59 parts, each padded
                // to two digits. For 26 h 5 min 9 s the result is "26:05:09".
                string timePlayed = hours + @":" + minutes + @":" + seconds;

                // Draw the time played
                spriteBatch.DrawString( Fonts.DescriptionFont, timePlayed, timePlayedPosition, Color.White );

                spriteBatch.End( );
            }
        }
    }

    /// <summary>
    /// Menu screen built from a row of nested panels, where only the deepest open panel and the
    /// root take input.
    /// </summary>
    abstract class MultiMenu : InGameMenuScreen
    {
        /// <summary>
        /// Panels in depth order. Index 0 is the root and is used without a null check; higher
        /// entries may be null.
        /// </summary>
        protected MenuComponent[] menuComponents;
        /// <summary>
        /// Index of the deepest open panel; 0 means only the root is in use.
        /// </summary>
        protected int activeComponent = 0;
        /// <summary>
        /// Parallel to menuComponents. A set flag changes how Update reacts when the mouse leaves
        /// the panel and when the right button is pressed.
        /// </summary>
        protected bool[] lockedComponents;

        #region Input handling
        public override void HandleInput( )
        {
            // While a deeper panel is open only that panel receives input; otherwise the root
            // does.
            if( this.activeComponent > 0 && this.menuComponents[activeComponent] != null )
            {
                this.menuComponents[activeComponent].HandleInput( );
                if( InputManager.IsActionTriggered( Action.Cancel ) )
                {
                    // A cancel that comes with a change of mouse state closes the whole screen
                    // instead of stepping back one panel.
                    if( InputManager.MouseStateHasChanged( ) == true )
                    {
                        OnCancel( );
                        return;
                    }

                    this.switchToComponent( this.activeComponent - 1, false );
                }
            }
            else
            {
                this.menuComponents[0].HandleInput( );
                if( InputManager.IsActionTriggered( Action.Cancel ) )
                    OnCancel( );
            }
        }
        #endregion

        /// <summary>
        /// An out-of-range pos is ignored. Panels after pos are deactivated. Moving forward
        /// activates every present panel from the current one through pos and re-raises each one's
        /// highlight. All locks are cleared, pos is locked only on request, and pos is
        /// re-initialised on every switch.
        /// </summary>
        protected virtual void switchToComponent( int pos, bool lockComponent )
        {
            if( pos < 0 || pos >= this.menuComponents.Length )
                return;
            for( int i = this.menuComponents.Length - 1; i > pos; i-- )
            {
                if( this.menuComponents[i] != null )
                    this.menuComponents[i].Active = false;
            }
            // Example: with three panels and activeComponent 0, switching to 2 deactivates
            // nothing, then activates panels 0, 1 and 2 in order, raising each one's highlighted
            // entry. Switching from 2 back to 0 deactivates panels 1 and 2 and skips this loop.
            if( pos >= this.activeComponent )
            {
                for( int i = this.activeComponent; i <= pos; i++ )
                {
                    if( this.menuComponents[i] == null )
                        continue;
                    if( this.menuComponents[i].HighlightedMenuEntry != null )
                        this.menuComponents[i].HighlightedMenuEntry.OnHighlightEntry( );
                    this.menuComponents[i].Active = true;
                }
            }
            for( int i = 0; i < this.lockedComponents.Length; i++ )
                this.lockedComponents[i] = false;

            // The root is never locked.
            if( lockComponent && pos != 0 )
                this.lockedComponents[pos] = true;

            // Requires a panel at pos; it is re-initialised even when it was already the active
            // one.
            this.menuComponents[pos].Initialize( );
            this.activeComponent = pos;
        }

        #region Update
        public override void Update( GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen )
        {
            base.Update( gameTime, otherScreenHasFocus, coveredByOtherScreen );

            if( this.IsActive == true )
            {
                if( this.activeComponent > 0 && this.menuComponents[activeComponent] != null )
                {
                    MenuComponent selectedComponent = this.menuComponents[activeComponent];
                    selectedComponent.Update( gameTime );

                    // Closes the open panel and returns to the root when the mouse state changed
                    // and the cursor is now outside the panel, provided the panel is unlocked or
                    // the cursor was inside it on the previous frame. A locked panel opened while
                    // the cursor was elsewhere therefore stays open until the cursor has entered
                    // it once.
                    if( ( this.lockedComponents[activeComponent] == false ||
                            selectedComponent.IsMouseInsideBounds( InputManager.MouseCursor.PreviousMousePosition ) == true ) &&
                        InputManager.MouseStateHasChanged( ) == true &&
                            selectedComponent.IsMouseInsideBounds( InputManager.MouseCursor.MousePosition ) == false )
                    {
                        selectedComponent.OnCancel( );
                        this.switchToComponent( 0, false );
                    }
                    else if( this.lockedComponents[activeComponent] == true &&
                            selectedComponent.IsMouseInsideBounds( InputManager.MouseCursor.PreviousMousePosition ) == false &&
                            selectedComponent.IsMouseInsideBounds( InputManager.MouseCursor.MousePosition ) == true )
                    {
                        // The cursor has just entered a locked panel, so the lock is dropped and
                        // leaving afterwards closes the panel.
                        this.lockedComponents[activeComponent] = false;
                    }
                    else if( InputManager.IsMouseRightButtonTriggered( ) == true )
                    {
                        // A right-click from a locked panel steps back one level; from an unlocked
                        // one it cancels the whole screen.
                        if( this.lockedComponents[activeComponent] == true )
                        {
                            selectedComponent.OnCancel( );
                            this.switchToComponent( activeComponent - 1, false );
                        }
                        else
                            OnCancel( );
                    }
                }
                else
                {
                    this.menuComponents[0].Update( gameTime );
                    if( InputManager.IsMouseRightButtonTriggered( ) == true )
                    {
                        OnCancel( );
                        // Returning skips the hover check below once the screen has been
                        // cancelled.
                        return;
                    }
                }

                // Detect if the user has moved his mouse in range of a button and switch to that component
                for( int i = this.activeComponent + 1; i < this.menuComponents.Length; i++ )
                {
                    // A later panel opens when the mouse state changed and the cursor lies
                    // strictly inside its bounds, so edge pixels do not count. The loop keeps
                    // running after a switch, so if several later panels are hit in one pass, the
                    // last one ends up active.
                    if( this.menuComponents[i] != null && InputManager.MouseStateHasChanged( ) == true &&
                            InputManager.MouseCursor.MousePosition.X > this.menuComponents[i].Position.X &&
                            InputManager.MouseCursor.MousePosition.X < this.menuComponents[i].Position.X + this.menuComponents[i].Size.X &&
                            InputManager.MouseCursor.MousePosition.Y > this.menuComponents[i].Position.Y &&
                            InputManager.MouseCursor.MousePosition.Y < this.menuComponents[i].Position.Y + this.menuComponents[i].Size.Y )
                    {
                        this.switchToComponent( i, false );
                    }
                }
            }
        }
        #endregion

        #region Draw
        public override void Draw( GameTime gameTime )
        {
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
            spriteBatch.Begin( );
            // Panels are drawn in array order, so deeper panels appear over shallower ones.
            // base.Draw runs afterwards in its own batches, which puts InGameMenuScreen's
            // mouse-only component on top.
            foreach( MenuComponent menuComponent in this.menuComponents )
            {
                if( menuComponent != null )
                    menuComponent.Draw( spriteBatch, gameTime );
            }
            spriteBatch.End( );

            base.Draw( gameTime );
        }
        #endregion
    }
}
