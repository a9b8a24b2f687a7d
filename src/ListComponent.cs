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
    /// A simple vertical list of entries.
    /// </summary>
    class ListComponent : MenuComponent
    {
        /// <summary>
        /// Constructor fills in the OkActions and BackActions lists.
        /// </summary>
        public ListComponent(SpriteFont font)
        {
            // The font is stored in the field directly, so the fontUsed setter, which updates
            // every entry's font, does not run here.
            okActions.Add(Action.ConfirmGameMenuSelection);
            backActions.Add(Action.CancelGameMenuSelection);
            nextEntryAction = Action.GameMenuScrollDown;
            previousEntryAction = Action.GameMenuScrollUp;
            this.font = font;
        } 
    }
}
