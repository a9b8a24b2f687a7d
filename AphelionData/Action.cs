#region Using Statements
using System;
#endregion

namespace AphelionData
{
    /// <summary>
    /// The actions that the player can trigger; the InputManager maps each one to keys, mouse
    /// buttons and gamepad buttons.
    /// </summary>
    public enum Action
    {
        MenuUp,
        MenuDown,
        MenuLeft,
        MenuRight,
        MenuUp10,
        MenuDown10,
        MenuLeft6,
        MenuRight6,
        MenuSelect,
        MenuConfirm,
        MenuCancel,
        Select,
        Cancel,
        Action,
        Talk,
        Next,
        Previous,
        LeftSelect,
        RightSelect,
        PlayerRightArrow,
        TriggerDesc,
        BreakAction,
        ConfirmGameMenuSelection,
        CancelGameMenuSelection,
        GameMenuScrollUp,
        GameMenuScrollDown,
        GameMenuScrollLeft,
        GameMenuScrollRight,
        GameMenuScrollListUp,
        GameMenuScrollListDown,
        GameMenuPageUp,
        GameMenuPageDown,
        MoveCharacterUp,
        MoveCharacterDown,
        MoveCharacterLeft,
        MoveCharacterRight,
    }
}
