/*
 * Builds the title screen: three menu entries with plain and lit textures, title music, and a
 * background with a centered description of the highlighted entry. Each frame HandleInput saves
 * the last keyboard, mouse and four-gamepad states, reads new ones, and compares the two to find
 * fresh presses that move or accept the selection. Accepting calls OnSelectEntry, which ends in
 * one of the three Selected handlers: start a new game through the loading screen, open the
 * controls screen, or ask for a storage device and open the save/load menu from the GetDevice
 * callback. LoadContent also makes the solid black and white textures that CutsceneEngine uses.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System;
using System.Linq;
using AphelionData;

#endregion

namespace Aphelion
{
    /// <summary>
    /// The main menu screen is the first screen displayed when the game starts.
    /// </summary>
    class MainMenu : ListMenu
    {

        #region Constants

        /// <summary>
        /// Thumbstick Y value a stick must cross to count as one up or down step. With 0.5, a move
        /// from 0.3 to 0.7 gives one step, and holding the stick at 0.7 gives no more.
        /// </summary>
        private const float analogLimit = 0.5f;

        #endregion

        #region Fields

        /// <summary>
        /// Filled in LoadContent and given to the entries there. The constructor only creates the
        /// entries, so they have no textures until content loads.
        /// </summary>
        Texture2D backgroundTexture, newGameButtonTexture, newGameButtonLitTexture,
            continueButtonTexture, continueButtonLitTexture, controlsButtonTexture, controlsButtonLitTexture;

        MenuEntry newGameMenuEntry, continueMenuEntry, settingsMenuEntry;

        /// <summary>
        /// Screen point where the highlighted entry's description is drawn, centered horizontally
        /// on X = 632. Static, so every MainMenu instance shares it.
        /// </summary>
        static Vector2 descriptionTextPosition = new Vector2(632.0f, 613.0f);
        static Vector2 backgroundPosition = new Vector2(0, 0);

        /// <summary>
        /// Index 0 to 3 holds PlayerIndex One to Four. HandleInput copies current into previous
        /// before reading new states, so each pair spans one update.
        /// </summary>
        GamePadState[] previousGamePadState = new GamePadState[4];
        GamePadState[] currentGamepadState = new GamePadState[4];

        KeyboardState previousKeyboardState = new KeyboardState();
        KeyboardState currentKeyboardState = new KeyboardState();

        MouseState previousMouseState = new MouseState();
        MouseState currentMouseState = new MouseState();

        /// <summary>
        /// Set by GetDevice from the storage selector result and passed to SaveLoadMenu.
        /// </summary>
        StorageDevice storageDevice;
        
        #endregion


        #region Initialization

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenu()
        {
            // Each entry gets its own Position below (Y of 0, 80 and 150). Entries are added in
            // the order New Game, Continue, Controls.
            menuList.Position = new Vector2(486.0f, 380f);

            // Create our menu entries.
            newGameMenuEntry = new MenuEntry(string.Empty);
            newGameMenuEntry.Description = "Start a new game";
            newGameMenuEntry.Font = Fonts.DescriptionFont;
            newGameMenuEntry.Position = new Vector2(0.0f, 0.0f);
            newGameMenuEntry.Selected += NewGameMenuEntrySelected;
            menuList.AddToMenuEntries(newGameMenuEntry);

            continueMenuEntry = new MenuEntry(string.Empty);
            continueMenuEntry.Description = "Load a previously saved game";
            continueMenuEntry.Font = Fonts.DescriptionFont;
            continueMenuEntry.Position = new Vector2(0.0f, 80.0f);
            continueMenuEntry.Selected += LoadGameMenuEntrySelected;
            menuList.AddToMenuEntries(continueMenuEntry);

            settingsMenuEntry = new MenuEntry(string.Empty);
            settingsMenuEntry.Description = "View game controls";
            settingsMenuEntry.Font = Fonts.DescriptionFont;
            settingsMenuEntry.Position = new Vector2(0.0f, 150.0f);
            settingsMenuEntry.Selected += SettingsMenuEntrySelected;
            menuList.AddToMenuEntries(settingsMenuEntry);

            // Title music starts when the screen is constructed, not when its content loads.
            AudioManager.PushMusic("TitleScreen");
        }

        /// <summary>
        /// Loads graphics content for this screen. This uses the shared ContentManager
        /// provided by the Game class, so the content will remain loaded forever.
        /// Whenever a subsequent MainMenuScreen tries to load this same content,
        /// it will just get back another reference to the already loaded data.
        /// </summary>
        public override void LoadContent()
        {
            // MainMenuContent is also the ContentManager used to load the GameStartDescription
            // when a new game starts.
            ContentManager content = ScreenManager.MainMenuContent;
            backgroundTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\title_menu\titlescreen", content));
            newGameButtonTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\title_menu\menu_newgame", content));
            newGameButtonLitTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\title_menu\menu_newgame_lit", content));
            continueButtonTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\title_menu\menu_continue", content));
            continueButtonLitTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\title_menu\menu_continue_lit", content));
            controlsButtonTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\title_menu\menu_controls", content));
            controlsButtonLitTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\title_menu\menu_controls_lit", content));

            newGameMenuEntry.Texture = newGameButtonTexture;
            newGameMenuEntry.TextureSelected = newGameButtonLitTexture;
            continueMenuEntry.Texture = continueButtonTexture;
            continueMenuEntry.TextureSelected = continueButtonLitTexture;
            settingsMenuEntry.Texture = controlsButtonTexture;
            settingsMenuEntry.TextureSelected = controlsButtonLitTexture;

            // Builds two 32×32 solid textures (1024 pixels each), one opaque black and one opaque
            // white. Both are filled in one loop and given to CutsceneEngine.
            int textureWidth = 32;
            int textureHeight = 32;
                       
            Texture2D blackTemp = new Texture2D(ScreenManager.GraphicsDevice, textureWidth, textureHeight);
            Color[] blackData = new Color[textureWidth * textureHeight];
            Color currentBlack = new Color(0, 0, 0, 255);

            Texture2D whiteTemp = new Texture2D(ScreenManager.GraphicsDevice, textureWidth, textureHeight);
            Color[] whiteData = new Color[textureWidth * textureHeight];
            Color currentWhite = new Color(255, 255, 255, 255);

            for (int pixel = 0; pixel < blackData.Length; pixel++)
            {
                blackData[pixel] = currentBlack;
                whiteData[pixel] = currentWhite;
            }
                
            // SetData runs before each texture is assigned, so CutsceneEngine never gets a texture
            // without its pixels.
            blackTemp.SetData(blackData);

            CutsceneEngine.BlackTexture = blackTemp;
            
            whiteTemp.SetData(whiteData);

            CutsceneEngine.WhiteTexture = whiteTemp;

            // Called last, after every entry has its textures.
            base.LoadContent();

        }


        #endregion

        #region Handle Input

        /// <summary>
        /// True only on the update where the stick's Y first rises above analogLimit or D-pad Up
        /// changes from released to pressed. Holding either never repeats.
        /// </summary>
        bool isUpTriggered(GamePadState previousGamePadState, GamePadState currentGamePadState)
        {
            if (previousGamePadState.ThumbSticks.Left.Y <= analogLimit && currentGamePadState.ThumbSticks.Left.Y > analogLimit)
            {
                return true;
            }
            if (previousGamePadState.DPad.Up == ButtonState.Released && currentGamePadState.DPad.Up == ButtonState.Pressed)
            {
                return true;
            }
            return false;
        }
        bool isUpOnKeyboardTriggered(KeyboardState previousKeyboardState, KeyboardState currentKeyboardState)
        {
            if (previousKeyboardState.IsKeyUp(Keys.Up) && currentKeyboardState.IsKeyDown(Keys.Up))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Negates Y so a downward push counts as positive. Y going from -0.2 to -0.8 gives 0.2
        /// &lt;= 0.5 and 0.8 &gt; 0.5, so one step down.
        /// </summary>
        bool isDownTriggered(GamePadState previousGamePadState, GamePadState currentGamePadState)
        {
            if (-1f * previousGamePadState.ThumbSticks.Left.Y <= analogLimit && -1f * currentGamePadState.ThumbSticks.Left.Y > analogLimit)
            {
                return true;
            }
            if (previousGamePadState.DPad.Down == ButtonState.Released && currentGamePadState.DPad.Down == ButtonState.Pressed)
            {
                return true;
            }
            return false;
        }
        bool isDownOnKeyboardTriggered(KeyboardState previousKeyboardState, KeyboardState currentKeyboardState)
        {
            if (previousKeyboardState.IsKeyUp(Keys.Down) && currentKeyboardState.IsKeyDown(Keys.Down))
            {
                return true;
            }
            return false;
        }
        bool isATriggered(GamePadState previousGamePadState, GamePadState currentGamePadState)
        {
            if (previousGamePadState.Buttons.A == ButtonState.Released && currentGamePadState.Buttons.A == ButtonState.Pressed)
            {
                return true;
            }
            return false;
        }
        bool isEnterTriggered(KeyboardState previousKeyboardState, KeyboardState currentKeyboardState)
        {
            if (previousKeyboardState.IsKeyUp(Keys.Enter) && currentKeyboardState.IsKeyDown(Keys.Enter))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Unlike the other checks, this one fires when the button goes from pressed to released,
        /// so a click is accepted on release. The pointer position is not used here.
        /// </summary>
        bool isLeftMouseButtonTriggered(MouseState previousMouseState, MouseState currentMouseState)
        {
            if (previousMouseState.LeftButton == ButtonState.Pressed && currentMouseState.LeftButton == ButtonState.Released)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// the menu.
        /// </summary>
        public override void HandleInput()
        {
            // State arrays are refreshed only inside this branch. While a loading screen is
            // active, the saved states stay as they were at the last refresh.
            if (!LoadingScreen.IsActive) //Do not do inputs for the menu when something is loading (end exceptions)
            {
                // Must run before the new reads. Otherwise previous and current would hold the
                // same snapshot and no edge would ever be seen.
                previousGamePadState[0] = currentGamepadState[0];
                previousGamePadState[1] = currentGamepadState[1];
                previousGamePadState[2] = currentGamepadState[2];
                previousGamePadState[3] = currentGamepadState[3];
                currentGamepadState[0] = GamePad.GetState(PlayerIndex.One);
                currentGamepadState[1] = GamePad.GetState(PlayerIndex.Two);
                currentGamepadState[2] = GamePad.GetState(PlayerIndex.Three);
                currentGamepadState[3] = GamePad.GetState(PlayerIndex.Four);

                previousKeyboardState = currentKeyboardState;
                currentKeyboardState = Keyboard.GetState();

                previousMouseState = currentMouseState;
                currentMouseState = Mouse.GetState();

                // Move to the previous menu entry?
                if (isUpTriggered(previousGamePadState[0], currentGamepadState[0])
                    || isUpTriggered(previousGamePadState[1], currentGamepadState[1])
                    || isUpTriggered(previousGamePadState[2], currentGamepadState[2])
                    || isUpTriggered(previousGamePadState[3], currentGamepadState[3])
                    || isUpOnKeyboardTriggered(previousKeyboardState, currentKeyboardState))
                {
                    selectedEntry--;

                    // Wraps around. With three entries, Up on index 0 gives -1 and then 2, the
                    // last entry.
                    if (selectedEntry < 0)
                    {
                        selectedEntry = MenuEntries.Count - 1;
                    }
                }

                // Move to the next menu entry?
                if (isDownTriggered(previousGamePadState[0], currentGamepadState[0])
                    || isDownTriggered(previousGamePadState[1], currentGamepadState[1])
                    || isDownTriggered(previousGamePadState[2], currentGamepadState[2])
                    || isDownTriggered(previousGamePadState[3], currentGamepadState[3])
                    || isDownOnKeyboardTriggered(previousKeyboardState, currentKeyboardState))
                {
                    selectedEntry++;

                    if (selectedEntry >= MenuEntries.Count)
                    {
                        selectedEntry = 0;
                    }
                }

                // Accept the menu? The gamepad that pressed A becomes the current player.
                if (isATriggered(previousGamePadState[0], currentGamepadState[0])
                    || isATriggered(previousGamePadState[1], currentGamepadState[1])
                    || isATriggered(previousGamePadState[2], currentGamepadState[2])
                    || isATriggered(previousGamePadState[3], currentGamepadState[3])
                    || isEnterTriggered(previousKeyboardState, currentKeyboardState)
                    || isLeftMouseButtonTriggered(previousMouseState, currentMouseState))
                {
                    // Keeps OnSelectEntry from getting a negative index.
                    if (selectedEntry >= 0)
                    {
                        AudioManager.PlayCue("MenuSelect");
                        // Checked in pad order with no else, so when several pads press A in the
                        // same update the highest-numbered one becomes CurrentPlayer. For Enter or
                        // a mouse click, CurrentPlayer keeps its earlier value.
                        if (isATriggered(previousGamePadState[0], currentGamepadState[0]))
                        {
                            ScreenManager.CurrentPlayer = PlayerIndex.One;
                        }
                        if (isATriggered(previousGamePadState[1], currentGamepadState[1]))
                        {
                            ScreenManager.CurrentPlayer = PlayerIndex.Two;
                        }
                        if (isATriggered(previousGamePadState[2], currentGamepadState[2]))
                        {
                            ScreenManager.CurrentPlayer = PlayerIndex.Three;
                        }
                        if (isATriggered(previousGamePadState[3], currentGamepadState[3]))
                        {
                            ScreenManager.CurrentPlayer = PlayerIndex.Four;
                        }
                        // Goes through the base ListMenu selection, which ends in one of the
                        // Selected handlers wired in the constructor.
                        OnSelectEntry(selectedEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Cancelling the main menu does nothing.
        /// </summary>
        protected override void OnCancel()
        {
        }

        #endregion
        
        #region Event Handler Methods for Selected Entries

        void NewGameMenuEntrySelected(object sender, EventArgs e)
        {
            // The menu is removed before the loading screen is pushed, so the menu takes no more
            // input or draws while gameplay loads.
            ScreenManager.RemoveScreen(this);

            // Create an instance of a new GameScreen and load it.
            ContentManager content = this.ScreenManager.MainMenuContent;
            // Loads the game start description asset through the localized asset name and gives it
            // to a new GameplayScreen, which LoadingScreen.Load then brings up.
            LoadingScreen.Load(this.ScreenManager, new GameScreen[] { new GameplayScreen(content.Load<GameStartDescription>(Localization.GetLocalizedAssetName("MainGameDescription", content))) });
        }

        void LoadGameMenuEntrySelected(object sender, EventArgs e)
        {
            // When a game session is already running, this screen exits before the load flow
            // starts.
            if (Session.IsActive)
            {
                ExitScreen();
            }
            // Input stays blocked while the storage selector is pending. GetDevice, or this method
            // when no selector starts, clears it when no load menu opens.
            InputBlocked = true;
            // With no signed-in gamer, no storage selector is started. The sign-in guide is opened
            // instead (one pane, onlineOnly false) and input is unblocked, so the player must
            // choose Continue again after signing in.
            if (Gamer.SignedInGamers.Count > 0)
            {
                try
                {
                    // Only one Guide UI can show at a time. If it is already up, nothing starts
                    // and input is unblocked straight away.
                    if (!Guide.IsVisible)
                    {
                        // Cleared so that a device from an earlier selection can't reach GetDevice
                        // if this selector returns nothing.
                        storageDevice = null;

                        // This string is only the async state object handed to the selector.
                        // GetDevice never reads it.
                        object state = "GetDevice for Player";
                        Guide.BeginShowStorageDeviceSelector(new AsyncCallback(GetDevice), state);
                    }
                    else
                    {
                        InputBlocked = false;
                    }
                }
                catch (Exception)
                {
                    InputBlocked = false;
                }
            }
            else
            {
                Guide.ShowSignIn(1, false);
                InputBlocked = false;
            }
        }

        void SettingsMenuEntrySelected(object sender, EventArgs e)
        {
            this.ScreenManager.AddScreen(new ControlsScreen());
        }

        /// <summary>
        /// Callback of the storage selector started above. EndShowStorageDeviceSelector completes
        /// the async call. Only a non-null, connected device opens a SaveLoadMenu.
        /// </summary>
        void GetDevice(IAsyncResult result)
        {
            storageDevice = Guide.EndShowStorageDeviceSelector(result);
            if ((storageDevice != null) && (storageDevice.IsConnected))
            {
                try
                {
                    // InputBlocked stays true on this path while the save/load menu opens on top.
                    ScreenManager.AddScreen(new SaveLoadMenu(storageDevice));
                }
                catch (ArgumentNullException)
                {
                    InputBlocked = false;
                }
            }
            else
            {
                // A null or disconnected device opens no menu, so input is unblocked here.
                InputBlocked = false;
            }
        }


        #endregion

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            
            // Draw order sets layering: background first, then the menu entries, then the
            // description text on top.
            spriteBatch.Begin();
            spriteBatch.Draw(backgroundTexture, backgroundPosition, Color.White);
            menuList.Draw(spriteBatch, gameTime);
            MenuEntry me = menuList.HighlightedMenuEntry;
            // Text is drawn only when an entry is highlighted and its Description has text. All
            // three entries set one in the constructor.
            if (me != null && !string.IsNullOrEmpty(me.Description))
            {                
                Fonts.DrawHorizontalCenteredText(spriteBatch, Fonts.DescriptionFont, me.Description, descriptionTextPosition, Color.White);
            }
            spriteBatch.End();
        }


    }
}
