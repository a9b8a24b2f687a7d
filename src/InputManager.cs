#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Action = AphelionData.Action;
#endregion

namespace Aphelion
{
    /// <summary>
    /// Reads the keyboard, the mouse and the first gamepad once per frame and tells which actions
    /// are held or were just pressed. Arrows move, Enter selects, Escape cancels.
    /// </summary>
    public static class InputManager
    {
        static readonly List<Keys>[] keyMap = new List<Keys>[System.Enum.GetValues(typeof(Action)).Length];
        static readonly List<Buttons>[] buttonMap = new List<Buttons>[keyMap.Length];

        static KeyboardState currentKeyboardState, previousKeyboardState;
        static GamePadState currentGamePadState, previousGamePadState;
        static readonly MouseCursor mouseCursor = new MouseCursor();

        public static MouseState CurrentMouseState { get; private set; }

        public static MouseState PreviousMouseState { get; private set; }

        public static MouseCursor MouseCursor
        {
            get { return mouseCursor; }
        }

        static InputManager()
        {
            for (int i = 0; i < keyMap.Length; i++)
            {
                keyMap[i] = new List<Keys>();
                buttonMap[i] = new List<Buttons>();
            }
            Map(Keys.Up, Buttons.DPadUp, Action.MenuUp, Action.GameMenuScrollUp, Action.MoveCharacterUp);
            Map(Keys.Down, Buttons.DPadDown, Action.MenuDown, Action.GameMenuScrollDown, Action.MoveCharacterDown);
            Map(Keys.Left, Buttons.DPadLeft, Action.MenuLeft, Action.MenuLeft6, Action.GameMenuScrollLeft, Action.MoveCharacterLeft);
            Map(Keys.Right, Buttons.DPadRight, Action.MenuRight, Action.MenuRight6, Action.GameMenuScrollRight, Action.MoveCharacterRight);
            Map(Keys.Up, Buttons.LeftThumbstickUp, Action.MenuUp, Action.GameMenuScrollUp, Action.MoveCharacterUp);
            Map(Keys.Down, Buttons.LeftThumbstickDown, Action.MenuDown, Action.GameMenuScrollDown, Action.MoveCharacterDown);
            Map(Keys.Left, Buttons.LeftThumbstickLeft, Action.MenuLeft, Action.MenuLeft6, Action.GameMenuScrollLeft, Action.MoveCharacterLeft);
            Map(Keys.Right, Buttons.LeftThumbstickRight, Action.MenuRight, Action.MenuRight6, Action.GameMenuScrollRight, Action.MoveCharacterRight);
            Map(Keys.PageUp, Buttons.LeftTrigger, Action.MenuUp10, Action.GameMenuPageUp);
            Map(Keys.PageDown, Buttons.RightTrigger, Action.MenuDown10, Action.GameMenuPageDown);
            Map(Keys.Home, Buttons.RightThumbstickUp, Action.GameMenuScrollListUp);
            Map(Keys.End, Buttons.RightThumbstickDown, Action.GameMenuScrollListDown);
            Map(Keys.Enter, Buttons.A, Action.MenuSelect, Action.MenuConfirm, Action.Select, Action.Action,
                Action.Talk, Action.ConfirmGameMenuSelection);
            Map(Keys.Escape, Buttons.B, Action.MenuCancel, Action.Cancel, Action.CancelGameMenuSelection);
            Map(Keys.Q, Buttons.LeftShoulder, Action.Previous, Action.LeftSelect);
            Map(Keys.E, Buttons.RightShoulder, Action.Next, Action.RightSelect);
            Map(Keys.S, Buttons.Y, Action.TriggerDesc, Action.PlayerRightArrow);
            Map(Keys.B, Buttons.X, Action.BreakAction);
        }

        static void Map(Keys key, Buttons button, params Action[] actions)
        {
            foreach (Action action in actions)
            {
                keyMap[(int)action].Add(key);
                buttonMap[(int)action].Add(button);
            }
        }

        /// <summary>
        /// Reads the devices; the game calls this once per frame before the screens update.
        /// </summary>
        public static void Update()
        {
            Update(Keyboard.GetState(), Mouse.GetState(), GamePad.GetState(PlayerIndex.One));
        }

        /// <summary>
        /// Takes this frame's device states (Update() passes the real ones).
        /// </summary>
        public static void Update(KeyboardState keyboard, MouseState mouse, GamePadState gamePad)
        {
            previousKeyboardState = currentKeyboardState;
            currentKeyboardState = keyboard;
            previousGamePadState = currentGamePadState;
            currentGamePadState = gamePad;
            PreviousMouseState = CurrentMouseState;
            CurrentMouseState = mouse;
            mouseCursor.Update(new Vector2(mouse.X, mouse.Y));
        }

        /// <summary>
        /// True while a key or button of the action is held (walking).
        /// </summary>
        public static bool IsActionPressed(Action action)
        {
            return keyMap[(int)action].Exists(currentKeyboardState.IsKeyDown) ||
                buttonMap[(int)action].Exists(currentGamePadState.IsButtonDown);
        }

        /// <summary>
        /// True in the frame a key or button of the action goes down; the mouse wheel also
        /// triggers the list scroll actions.
        /// </summary>
        public static bool IsActionTriggered(Action action)
        {
            int wheel = CurrentMouseState.ScrollWheelValue - PreviousMouseState.ScrollWheelValue;
            return keyMap[(int)action].Exists(key => currentKeyboardState.IsKeyDown(key) && previousKeyboardState.IsKeyUp(key)) ||
                buttonMap[(int)action].Exists(button => currentGamePadState.IsButtonDown(button) && previousGamePadState.IsButtonUp(button)) ||
                (action == Action.GameMenuScrollListUp && wheel > 0) ||
                (action == Action.GameMenuScrollListDown && wheel < 0);
        }

        public static bool MouseStateHasChanged()
        {
            return CurrentMouseState != PreviousMouseState;
        }

        /// <summary>
        /// True in the frame the left button is released, so a click counts once it is complete
        /// (MenuComponent latches the press and selects on the release).
        /// </summary>
        public static bool IsMouseLeftButtonTriggered()
        {
            return PreviousMouseState.LeftButton == ButtonState.Pressed && CurrentMouseState.LeftButton == ButtonState.Released;
        }

        /// <summary>
        /// True in the frame the right button is released.
        /// </summary>
        public static bool IsMouseRightButtonTriggered()
        {
            return PreviousMouseState.RightButton == ButtonState.Pressed && CurrentMouseState.RightButton == ButtonState.Released;
        }
    }
}
