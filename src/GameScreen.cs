#region Using Statements
using System;
using Microsoft.Xna.Framework;
#endregion

namespace Aphelion
{
    /// <summary>
    /// A layer of the game (menu, gameplay, popup) held by the ScreenManager. It transitions on when
    /// added or uncovered, off when covered or exiting, and is removed once its exit transition ends.
    /// </summary>
    public abstract class GameScreen
    {
        #region Properties
        /// <summary>
        /// A popup lets the screens below it stay visible.
        /// </summary>
        public bool IsPopup { get; set; }

        public TimeSpan TransitionOnTime { get; set; }

        public TimeSpan TransitionOffTime { get; set; }

        /// <summary>
        /// 0 when fully on, 1 when fully off.
        /// </summary>
        public float TransitionPosition { get; protected set; } = 1;

        /// <summary>
        /// Alpha to draw with: 1 when fully on, 0 when fully off.
        /// </summary>
        public float TransitionAlpha
        {
            get { return 1f - TransitionPosition; }
        }

        public ScreenState ScreenState { get; protected set; }

        /// <summary>
        /// Set by ExitScreen: the screen transitions off and is then removed.
        /// </summary>
        public bool IsExiting { get; set; }

        /// <summary>
        /// True when the screen is on (or coming on) and has the input focus.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !otherScreenHasFocus &&
                    (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active);
            }
        }

        /// <summary>
        /// A blocked screen gets no HandleInput. The ScreenManager lifts the block when a screen is
        /// added over it (the screen the blocked one was waiting for).
        /// </summary>
        public bool InputBlocked { get; set; }

        public ScreenManager ScreenManager { get; set; }
        #endregion

        bool otherScreenHasFocus;

        /// <summary>
        /// Raised when the screen starts exiting.
        /// </summary>
        public event EventHandler<EventArgs> Exiting;

        #region Content
        public virtual void LoadContent() { }

        public virtual void UnloadContent() { }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Runs the transitions; called every frame, whether the screen has the focus or not.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                {
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        /// <summary>
        /// Moves TransitionPosition towards on (-1) or off (1); returns false once it is there.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float delta = time == TimeSpan.Zero ? 1 :
                (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            TransitionPosition = MathHelper.Clamp(TransitionPosition + delta * direction, 0, 1);
            return direction < 0 ? TransitionPosition > 0 : TransitionPosition < 1;
        }

        public virtual void HandleInput() { }

        public virtual void Draw(GameTime gameTime) { }
        #endregion

        /// <summary>
        /// Starts the exit: the screen transitions off and is then removed, or is removed at once
        /// when TransitionOffTime is zero.
        /// </summary>
        public void ExitScreen()
        {
            if (IsExiting)
            {
                return;
            }
            IsExiting = true;
            if (Exiting != null)
            {
                Exiting(this, EventArgs.Empty);
            }
            if (TransitionOffTime == TimeSpan.Zero)
            {
                ScreenManager.RemoveScreen(this);
            }
        }
    }
}
