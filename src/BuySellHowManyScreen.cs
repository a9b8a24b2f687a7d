/*
 * Shows a popup for choosing how many units of one piece of gear to buy or sell. The abstract base
 * keeps the chosen amount between 1 and a given maximum and shows it as the only entry of a list.
 * It also draws the total price beside it. Keyboard steps of 1 or 10 change the amount, and the
 * select action or a mouse click fires the entry's Selected event. Each subclass subscribes to
 * that event in its constructor, changes the party's inventory and credits, calls onExit and
 * closes the popup.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using AphelionData;
using Action = AphelionData.Action;


namespace Aphelion
{
    abstract class BuySellHowManyScreen : ListMenu
    {
        /// <summary>
        /// Callers must pass a non-null handler, since both subclasses invoke it without a check
        /// once the transaction is done.
        /// </summary>
        protected EventHandler<EventArgs> onExit;

        protected Texture2D howMany;

        protected MenuEntry menuEntry;
        /// <summary>
        /// Backing field for amount; the constructor assigns it directly because the amount setter
        /// writes to menuEntry, which does not exist yet at that point.
        /// </summary>
        protected int amountInternal;

        protected Gear gear;
        /// <summary>
        /// The setter tests this bound before the lower bound of 1, so a maximum below 1 becomes
        /// the amount.
        /// </summary>
        protected int maximum;
        protected float multiplier;

        /// <summary>
        /// Right-aligns the amount: the rendered width of the number is subtracted from the end X
        /// of 546, so the digits always finish at the same spot.
        /// </summary>
        protected Vector2 amountStartPosition(int amount)
        {
            return new Vector2(amountEndPosition.X - Fonts.DescriptionFont.MeasureString(amount.ToString()).X, amountEndPosition.Y);
        }

        /// <summary>
        /// Right-aligns the total price the same way against the end X of 755.
        /// </summary>
        protected Vector2 totalPriceStartPosition(int amount)
        {
            return new Vector2(totalPriceEndPosition.X - Fonts.DescriptionFont.MeasureString(totalPrice(amount).ToString()).X, totalPriceEndPosition.Y);
        }

        protected int amount
        {
            get
            {
                return amountInternal;
            }
            set
            {
                // Clamps instead of rejecting, e.g. with maximum 25 an amount of 20 plus 10
                // becomes 25, and 5 minus 10 becomes 1.
                if (value > maximum)
                {
                    amountInternal = maximum;
                }
                else if (value < 1)
                {
                    amountInternal = 1;
                }
                else
                {
                    amountInternal = value;
                }
                // Text and position are both refreshed because a change in digit count changes the
                // right-aligned start point.
                menuEntry.Text = amountInternal.ToString();
                menuEntry.Position = amountStartPosition(amountInternal);
            }
        }

        public BuySellHowManyScreen(Gear gear, float multiplier, int maximum, EventHandler<EventArgs> onExit)
        {
            if (gear == null)
            {
                throw new ArgumentNullException("gear");
            }
            IsPopup = true;
            amountInternal = 1;
            this.gear = gear;
            this.multiplier = multiplier;
            this.maximum = maximum;
            this.onExit = onExit;
            // The list holds just the one amount entry, so selecting always confirms the amount.
            menuList = new ListComponent(Fonts.DescriptionFont);
            menuEntry = new MenuEntry(amount.ToString());
            menuEntry.Description = "";
            menuEntry.Position = amountStartPosition(amountInternal);
            menuEntry.Font = Fonts.DescriptionFont;
            menuList.AddToMenuEntries(menuEntry);
        }

        public override void LoadContent()
        {
            ContentManager content = Session.MenuContent;
            howMany = content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\shop_menu\\amount_submenu", content));
        }

        /// <summary>
        /// The unit price as the shop list shows it (truncated toward zero) times the amount; e.g.
        /// 3 items at GoldValue 15 with multiplier 0.5 cost 3 x 7 = 21.
        /// </summary>
        protected int totalPrice(int amount)
        {
            return amount * (int)(multiplier * gear.GoldValue);
        }

        public override void HandleInput()
        {
            // The first matching action wins and returns, so at most one change happens per frame;
            // the horizontal actions step by 1 like up and down.
            if (InputManager.IsActionTriggered(Action.MenuUp10))
            {
                amount += 10;
                return;
            }
            if (InputManager.IsActionTriggered(Action.MenuDown10))
            {
                amount -= 10;
                return;
            }
            if (InputManager.IsActionTriggered(Action.MenuUp) || InputManager.IsActionTriggered(Action.MenuRight6))
            {
                amount += 1;
                return;
            }
            if (InputManager.IsActionTriggered(Action.MenuDown) || InputManager.IsActionTriggered(Action.MenuLeft6))
            {
                amount -= 1;
                return;
            }

            if (InputManager.IsActionTriggered(Action.MenuSelect))
            {
                AudioManager.PlayCue("MenuSelect");
                // Raises Selected, which runs the buy or sell handler that the subclass attached.
                menuEntry.OnSelectEntry();
                return;
            }
            if (InputManager.IsActionTriggered(Action.MenuCancel))
            {
                // Cancelling closes the popup without touching inventory, credits or onExit.
                OnCancel();
            }
        }

        /// <summary>
        /// A click on the entry's mouse-over area confirms the amount with the same sound and
        /// selection as the keyboard select action, unless the list's own click handling has
        /// already confirmed it (the screen is then exiting).
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // handle mouse input
            if (InputManager.MouseStateHasChanged())
            {
                // The bounds tests are strict, so a click exactly on the edge of the area does not
                // count.
                Vector2 entryPos = menuEntry.MouseOverPosition;
                if (InputManager.IsMouseLeftButtonTriggered() && !IsExiting)
                {
                    // check position & fire event
                    if (InputManager.MouseCursor.MousePosition.X > entryPos.X &&
                    InputManager.MouseCursor.MousePosition.Y > entryPos.Y &&
                    InputManager.MouseCursor.MousePosition.X < entryPos.X + menuEntry.MouseOverSize.X &&
                    InputManager.MouseCursor.MousePosition.Y < entryPos.Y + menuEntry.MouseOverSize.Y)
                    {
                        AudioManager.PlayCue("MenuSelect");
                        menuEntry.OnSelectEntry();
                    }
                }
            }
        }

        /// <summary>
        /// Fixed screen coordinates: the popup image's top-left and the right edges the amount and
        /// total are aligned to.
        /// </summary>
        protected static readonly Vector2 position = new Vector2(365, 558);
        protected static readonly Vector2 amountEndPosition = new Vector2(546, 555);
        protected static readonly Vector2 totalPriceEndPosition = new Vector2(755, 555);

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            spriteBatch.Draw(howMany, position, Color.White);
            // The total is recomputed every frame from the current amount, so it follows each step
            // immediately.
            spriteBatch.DrawString(Fonts.DescriptionFont, totalPrice(amount).ToString(), totalPriceStartPosition(amount), Color.White);

            spriteBatch.End();

            // The popup image and price are drawn before the base class draws, so the amount entry
            // goes on top of the image.
            base.Draw(gameTime);
        }
    }

    class BuyHowManyScreen : BuySellHowManyScreen
    {
        private void buySelected(object sender, EventArgs e)
        {
            // Inventory is changed before credits are taken; onExit then runs while the popup is
            // still open, and OnCancel closes it last.
            Session.Party.AddToInventory(gear, amount);
            Session.Party.PartyCredits -= totalPrice(amount);
            onExit(this, EventArgs.Empty);
            OnCancel();
        }

        public BuyHowManyScreen(Gear gear, float multiplier, int maximum, EventHandler<EventArgs> onExit)
            : base(gear, multiplier, maximum, onExit)
        {
            menuEntry.Selected += buySelected;
        }
    }

    class SellHowManyScreen : BuySellHowManyScreen
    {
        private void sellSelected(object sender, EventArgs e)
        {
            // Mirrors the buy handler: the items leave the inventory and the same total price is
            // added to the party's credits.
            Session.Party.RemoveFromInventory(gear, amount);
            Session.Party.PartyCredits += totalPrice(amount);
            onExit(this, EventArgs.Empty);
            OnCancel();
        }

        public SellHowManyScreen(Gear gear, float multiplier, int maximum, EventHandler<EventArgs> onExit)
            : base(gear, multiplier, maximum, onExit)
        {
            menuEntry.Selected += sellSelected;
        }
    }
}
