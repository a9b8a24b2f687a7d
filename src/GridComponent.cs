#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Action = AphelionData.Action;
#endregion

namespace Aphelion
{
    /// <summary>
    /// Entries in rows: NewLine starts a row and the entries added after it belong to it. Up and
    /// down move between rows (keeping the column where the row is long enough), left and right
    /// within the row; both wrap round.
    /// </summary>
    class GridComponent : MenuComponent
    {
        /// <summary>
        /// Index in menuEntries of the first entry of each row.
        /// </summary>
        readonly List<int> rowStarts = new List<int>();

        public GridComponent(SpriteFont font)
        {
            okActions.Add(Action.ConfirmGameMenuSelection);
            backActions.Add(Action.CancelGameMenuSelection);
            this.font = font;
        }

        /// <summary>
        /// Starts a new row.
        /// </summary>
        public void NewLine()
        {
            rowStarts.Add(menuEntries.Count);
        }

        public override void Clear()
        {
            base.Clear();
            rowStarts.Clear();
        }

        int RowStart(int row)
        {
            return rowStarts.Count == 0 ? 0 : rowStarts[row];
        }

        int RowLength(int row)
        {
            return (row + 1 < rowStarts.Count ? rowStarts[row + 1] : menuEntries.Count) - RowStart(row);
        }

        public override void HandleInput()
        {
            if (menuEntries.Count == 0 || currentlyHighlightedEntry < 0)
            {
                return;
            }
            int rows = Math.Max(1, rowStarts.Count);
            int row = rowStarts.FindLastIndex(start => start <= currentlyHighlightedEntry);
            row = Math.Max(0, row);
            int column = currentlyHighlightedEntry - RowStart(row);

            if (InputManager.IsActionTriggered(Action.GameMenuScrollLeft))
            {
                column = (column + RowLength(row) - 1) % RowLength(row);
            }
            if (InputManager.IsActionTriggered(Action.GameMenuScrollRight))
            {
                column = (column + 1) % RowLength(row);
            }
            if (InputManager.IsActionTriggered(Action.GameMenuScrollUp))
            {
                row = (row + rows - 1) % rows;
            }
            if (InputManager.IsActionTriggered(Action.GameMenuScrollDown))
            {
                row = (row + 1) % rows;
            }
            int entry = RowStart(row) + Math.Min(column, Math.Max(0, RowLength(row) - 1));
            if (entry != currentlyHighlightedEntry)
            {
                currentlyHighlightedEntry = entry;
            }

            foreach (Action okAction in okActions)
            {
                if (InputManager.IsActionTriggered(okAction))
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
    }
}
