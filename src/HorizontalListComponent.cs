#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Action = AphelionData.Action;
#endregion

namespace Aphelion
{
    /// <summary>
    /// A simple horizontal list of entries.
    /// </summary>
    class HorizontalListComponent : MenuComponent
    {     
        /// <summary>
        /// Constructor fills in the OkActions and BackActions lists.
        /// </summary>
        public HorizontalListComponent(SpriteFont font)
        {
            okActions.Add(Action.ConfirmGameMenuSelection);
            backActions.Add(Action.CancelGameMenuSelection);
            // Same as the vertical list, but left and right move the highlight.
            nextEntryAction = Action.GameMenuScrollRight;
            previousEntryAction = Action.GameMenuScrollLeft;
            this.font = font;
        } 
    }
}
