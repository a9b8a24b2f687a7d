/*
 * Runs the title menu: a background cutscene behind three image buttons for new game, load game
 * and controls, with the selected entry's description below them. HandleInput keeps its own
 * previous and current snapshots of four gamepads, the keyboard and the mouse and turns them into
 * press edges; up and down wrap the selection, A or Enter selects the highlighted entry, and a
 * left click selects the button under the cursor. Update moves the selection to whichever entry
 * the mouse hovers and updates each entry. New game runs its setup through a LoadingScreen worker
 * thread, load game opens the storage device selector, and controls pushes another screen.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AphelionData;
#endregion

namespace Aphelion
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    class MainMenuScreen : GameScreen
    {
        #region Fields
        /// <summary>
        /// Stick deflection a push must cross to count: Y going from 0.3 to 0.7 is one press, while
        /// holding 0.7 adds no more.
        /// </summary>
        const float analogLimit = 0.5f;

        // List of menu entries in the main menu screen
        List<MenuEntry> menuEntries = new List<MenuEntry>();


        /// <summary>
        /// Index into menuEntries; the up and down handling wraps it within 0..Count-1 and mouse
        /// hover in Update also sets it.
        /// </summary>
        protected int selectedEntry = 0;

        /// <summary>
        /// Gets the list of menu entry objects, so derived classes can
        /// examine what menu entries are available.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        protected MenuEntry SelectedMenuEntry
        {
            get
            {
                // Out of range gives null, which Draw checks before drawing a description.
                if (selectedEntry < 0 || selectedEntry >= menuEntries.Count)
                {
                    return null;
                }
                return menuEntries[selectedEntry];
            }
        }

        Cutscene backgroundCutscene;
        Texture2D newGameButtonTexture;
        Texture2D newGameButtonLitTexture;
        Texture2D continueButtonTexture;
        Texture2D continueButtonLitTexture;
        Texture2D controlsButtonTexture;
        Texture2D controlsButtonLitTexture;

        MenuEntry newGameMenuEntry;
        MenuEntry continueMenuEntry;
        MenuEntry settingsMenuEntry;

        /// <summary>
        /// One slot per pad, index 0 to 3 matching PlayerIndex One to Four.
        /// </summary>
        GamePadState[] previousGamePadState = new GamePadState[4];
        GamePadState[] currentGamepadState = new GamePadState[4];

        KeyboardState previousKeyboardState = new KeyboardState();
        /// <summary>
        /// Seeded from the live keyboard, so a key already held when the menu is built is not a
        /// fresh press on the first HandleInput.
        /// </summary>
        KeyboardState currentKeyboardState = Keyboard.GetState();

        MouseState previousMouseState = new MouseState();
        MouseState currentMouseState = new MouseState();


        /// <summary>
        /// Filled by the GetDevice callback once the storage selector closes.
        /// </summary>
        Microsoft.Xna.Framework.Storage.StorageDevice storageDevice;

        /// <summary>
        /// Position handed to Fonts.DrawHorizontalCenteredText for the selected entry's
        /// description.
        /// </summary>
        static Vector2 descriptionTextPosition = new Vector2(632, 613);
        #endregion
        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainMenuScreen()
        {
            // Half a second each way for transitioning on and off.
            this.TransitionOnTime = TimeSpan.FromSeconds(0.5);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.5);


            // Create our menu entries.
            newGameMenuEntry = new MenuEntry("");
            // Text stays empty; the button's look comes from the textures assigned in LoadContent,
            // and Texture size is what the mouse tests use.
            newGameMenuEntry.Description = "Start a new game";
            newGameMenuEntry.Font = Fonts.DescriptionFont;
            // The three entries share x 486 and sit at y 420, 480 and 530, so list index order is
            // top-to-bottom order, which up and down walk.
            newGameMenuEntry.Position = new Vector2(486, 420);
            newGameMenuEntry.Selected += NewGameMenuEntrySelected;

            //---------------
            MenuEntries.Add(newGameMenuEntry);
            
            continueMenuEntry = new MenuEntry("");
            continueMenuEntry.Description = "Load a previously saved game";
            continueMenuEntry.Font = Fonts.DescriptionFont;
            continueMenuEntry.Position = new Vector2(486, 480);
            continueMenuEntry.Selected += LoadGameMenuEntrySelected;

            //---------------
            MenuEntries.Add(continueMenuEntry);

            settingsMenuEntry = new MenuEntry("");
            settingsMenuEntry.Description = "View game controls";
            settingsMenuEntry.Font = Fonts.DescriptionFont;
            settingsMenuEntry.Position = new Vector2(486, 530);
            settingsMenuEntry.Selected += SettingsMenuEntrySelected;

            //---------------
            MenuEntries.Add(settingsMenuEntry);

            // Title music starts as soon as the screen is built, before LoadContent.
            AudioManager.PushMusic("TitleScreen");
        }

        public override void LoadContent()
        {
            ContentManager content = ScreenManager.MainMenuContent;

            // The cutscene asset also loads its own content through the same main menu content
            // manager.
            backgroundCutscene = content.Load<Cutscene>(Localization.GetLocalizedAssetName(@"Cutscenes\TitlescreenBackground", content));
            backgroundCutscene.LoadContent(content);

            newGameButtonTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\title_menu\menu_newgame", content));
            newGameButtonLitTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\title_menu\menu_newgame_lit", content));
            continueButtonTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\title_menu\menu_continue", content));
            continueButtonLitTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\title_menu\menu_continue_lit", content));
            controlsButtonTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\title_menu\menu_controls", content));
            controlsButtonLitTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\title_menu\menu_controls_lit", content));

            // Until these are set the entries have no textures; the mouse click test in
            // HandleInput reads Texture.Width and Height directly.
            newGameMenuEntry.Texture = newGameButtonTexture;
            newGameMenuEntry.TextureSelected = newGameButtonLitTexture;
            continueMenuEntry.Texture = continueButtonTexture;
            continueMenuEntry.TextureSelected = continueButtonLitTexture;
            settingsMenuEntry.Texture = controlsButtonTexture;
            settingsMenuEntry.TextureSelected = controlsButtonLitTexture;


            // Now we create the black and white textures
            // So we can fade the cutscenes
            int w = 32;
            // Both solid textures are 32 by 32, so each fill loop below writes 1024 pixels.
            int h = 32;
            Texture2D blackTexture = new Texture2D(ScreenManager.GraphicsDevice, w, h);
            Color[] blackData = new Color[w * h];
            Color black = new Color(0, 0, 0, 255);

            Texture2D whiteTexture = new Texture2D(ScreenManager.GraphicsDevice, w, h);
            Color[] whiteData = new Color[w * h];
            Color white = new Color(255, 255, 255, 255);

            for (int i = 0; i < blackData.Length; i++)
            {
                blackData[i] = black;
                whiteData[i] = white;
            }
            blackTexture.SetData<Color>(blackData);
            // CutsceneEngine keeps these in static properties for its fades, so they are set
            // before Initialize below.
            CutsceneEngine.BlackTexture = blackTexture;
            whiteTexture.SetData<Color>(whiteData);
            CutsceneEngine.WhiteTexture = whiteTexture;

            CutsceneEngine.Initialize(backgroundCutscene, true);

            base.LoadContent();
        }
        #endregion

        #region Handle Input

        /// <summary>
        /// Returns true when up was just pushed on the left stick or the d-pad.
        /// </summary>
        private bool isUpTriggered(GamePadState previousGamePadState, GamePadState currentGamePadState)
        {
            // Did we move the left stick up?
            if ((previousGamePadState.ThumbSticks.Left.Y <= analogLimit) && (currentGamePadState.ThumbSticks.Left.Y > analogLimit))
            {
                return true;
            }

            // Did we press the d-pad up?
            if ((previousGamePadState.DPad.Up == ButtonState.Released) && (currentGamePadState.DPad.Up == ButtonState.Pressed))
            {
                return true;
            }

            return false;
        }

        private bool isUpOnKeyboardTriggered(KeyboardState previousKeyboardState, KeyboardState currentKeyboardState)
        {
            // A press is the key up at the previous poll and down now, so holding the key selects
            // only once.
            if (previousKeyboardState.IsKeyUp(Keys.Up) && currentKeyboardState.IsKeyDown(Keys.Up))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirrors isUpTriggered with Y negated: pulling the stick from -0.3 to -0.7 gives 0.3 then
        /// 0.7, which crosses analogLimit.
        /// </summary>
        private bool isDownTriggered(GamePadState previousGamePadState, GamePadState currentGamePadState)
        {
            // Did we move the left stick down?
            if ((-1 * previousGamePadState.ThumbSticks.Left.Y <= analogLimit) && (-1 * currentGamePadState.ThumbSticks.Left.Y > analogLimit))
            {
                return true;
            }

            // Did we press the d-pad down?
            if ((previousGamePadState.DPad.Down == ButtonState.Released) && (currentGamePadState.DPad.Down == ButtonState.Pressed))
            {
                return true;
            }

            return false;
        }

        private bool isDownOnKeyboardTriggered(KeyboardState previousKeyboardState, KeyboardState currentKeyboardState)
        {
            if (previousKeyboardState.IsKeyUp(Keys.Down) && currentKeyboardState.IsKeyDown(Keys.Down))
            {
                return true;
            }
            return false;
        }

        private bool isATriggered(GamePadState previousGamePadState, GamePadState currentGamePadState)
        {
            // Did we press A?
            if ((previousGamePadState.Buttons.A == ButtonState.Released) && (currentGamePadState.Buttons.A == ButtonState.Pressed))
            {
                return true;
            }
            return false;
        }

        private bool isEnterTriggered(KeyboardState previousKeyboardState, KeyboardState currentKeyboardState)
        {
            if (previousKeyboardState.IsKeyUp(Keys.Enter) && currentKeyboardState.IsKeyDown(Keys.Enter))
            {
                return true;
            }
            return false;
        }

        private bool isLeftMouseButtonTriggered(MouseState previousMouseState, MouseState currentMouseState)
        {
            // This fires on release, unlike the pad and key helpers, which fire on press.
            if ((previousMouseState.LeftButton == ButtonState.Pressed) && (currentMouseState.LeftButton == ButtonState.Released))
            {
                return true;
            }
            return false;
        }

        #region Update
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);


            // The background cutscene advances every frame, whether or not this screen has focus.
            CutsceneEngine.Update(backgroundCutscene, gameTime);

            // While a loading screen is current the keyboard and pad states follow the keys and
            // the pads, so the key or button that dismisses it is no press here.
            if (LoadingScreen.IsActive)
            {
                currentKeyboardState = Keyboard.GetState();
                for (int i = 0; i < currentGamepadState.Length; i++)
                    currentGamepadState[i] = GamePad.GetState((PlayerIndex)i);
            }

            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Hover selection happens only while this screen is active.
                if (IsActive)
                {
                    // Now deal with mouse inputs
                    if (InputManager.MouseStateHasChanged() &&
                                InputManager.MouseCursor.MousePosition.X > menuEntries[i].Position.X &&
                                InputManager.MouseCursor.MousePosition.Y > menuEntries[i].Position.Y)
                    {
                        // Lower bounds were checked above and upper bounds below, all strict: an
                        // entry at (486, 420) with a 200 by 50 texture is hovered by a cursor at
                        // (600, 440) but not at (486, 440).
                        int width = 0;
                        int height = 0;

                        // get width of menu item
                        if (menuEntries[i].Texture != null)
                        {
                            width = menuEntries[i].Texture.Width;
                            height = menuEntries[i].Texture.Height;
                        }
                        else
                        {
                            // Without a texture, the measured size of the entry's text stands in
                            // for the button size.
                            Vector2 textSize = menuEntries[i].Font.MeasureString(menuEntries[i].Text);
                            width = (int)textSize.X;
                            height = (int)textSize.Y;
                        }

                        if (InputManager.MouseCursor.MousePosition.X < (menuEntries[i].Position.X + width) &&
                                    InputManager.MouseCursor.MousePosition.Y < (menuEntries[i].Position.Y + height))
                        {
                            this.selectedEntry = i;
                        }
                    }
                }

                bool isSelected = IsActive &&
                    (i == selectedEntry);

                // Each entry is told every frame whether it is the highlighted one.
                menuEntries[i].Update(isSelected, gameTime);
            }
        }
        #endregion
        public override void HandleInput()
        {
            // While a loading screen is current the snapshots are not advanced here; Update
            // refreshes the current states instead, so the dismissing press is not seen later as
            // new.
            if (LoadingScreen.IsActive == false)
            {
                if (IsActive)
                {
                    // The previous snapshot takes the last current one before polling, so each
                    // helper compares two consecutive HandleInput calls.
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

                    if (isUpTriggered(previousGamePadState[0], currentGamepadState[0]) ||
                        isUpTriggered(previousGamePadState[1], currentGamepadState[1]) ||
                        isUpTriggered(previousGamePadState[2], currentGamepadState[2]) ||
                        isUpTriggered(previousGamePadState[3], currentGamepadState[3]) ||
                        isUpOnKeyboardTriggered(previousKeyboardState, currentKeyboardState))
                    {
                        // Wraps upward: with three entries, up from 0 gives -1, which becomes 2.
                        selectedEntry--;

                        if (selectedEntry < 0)
                        {
                            selectedEntry = MenuEntries.Count - 1;

                        }
                    }

                    if (isDownTriggered(previousGamePadState[0], currentGamepadState[0]) ||
                        isDownTriggered(previousGamePadState[1], currentGamepadState[1]) ||
                        isDownTriggered(previousGamePadState[2], currentGamepadState[2]) ||
                        isDownTriggered(previousGamePadState[3], currentGamepadState[3]) ||
                        isDownOnKeyboardTriggered(previousKeyboardState, currentKeyboardState))
                    {
                        selectedEntry++;

                        // Wraps downward: down from 2 gives 3, which becomes 0.
                        if (selectedEntry >= MenuEntries.Count)
                        {
                            selectedEntry = 0;
                        }
                    }

                    if (isATriggered(previousGamePadState[0], currentGamepadState[0]) ||
                        isATriggered(previousGamePadState[1], currentGamepadState[1]) ||
                        isATriggered(previousGamePadState[2], currentGamepadState[2]) ||
                        isATriggered(previousGamePadState[3], currentGamepadState[3]) ||
                        isEnterTriggered(previousKeyboardState, currentKeyboardState))
                    {
                        if (selectedEntry >= 0)
                        {
                            AudioManager.PlayCue("MenuSelect");

                            // The pads are checked in order and each match overwrites
                            // CurrentPlayer, so if several press A in the same frame the highest
                            // pad wins; Enter leaves CurrentPlayer unchanged.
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

                            OnSelectEntry(selectedEntry);
                        }
                    }

                    // A click hits only the first button whose texture rectangle contains the
                    // cursor, and it neither changes selectedEntry nor plays the select cue.
                    if (isLeftMouseButtonTriggered(previousMouseState, currentMouseState))
                    {
                        // Check if the user presses any button with a mouse
                        foreach (MenuEntry m in MenuEntries)
                        {
                            if (InputManager.MouseCursor.MousePosition.X > m.Position.X &&
                                InputManager.MouseCursor.MousePosition.Y > m.Position.Y &&
                                InputManager.MouseCursor.MousePosition.X < m.Position.X + m.Texture.Width &&
                                InputManager.MouseCursor.MousePosition.Y < m.Position.Y + m.Texture.Height)
                            {
                                m.OnSelectEntry();
                                break;
                            }
                        }
                    }                   
                }
            }
        }

        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex)
        {
            // Looks the entry up by the selectedEntry field.
            menuEntries[selectedEntry].OnSelectEntry();
        }


        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected void OnCancel()
        {
        }

        protected void OnCancel(object sender, EventArgs e)
        {
            OnCancel();
        }
        #endregion

        #region Event Handlers

        void NewGameMenuEntrySelected(object sender, EventArgs e)
        {
            // The menu removes itself before the loading screen is shown.
            ScreenManager.RemoveScreen(this);

            ContentManager content = ScreenManager.MainMenuContent;

            // Runs on the worker thread that LoadingScreen.Load starts: it loads the game start
            // description through the main menu content and adds the gameplay screen built from
            // it.
            LoadingScreen.VoidDelegate newGameDelegate = delegate
            {
                ScreenManager.AddScreen(new GameplayScreen(content.Load<GameStartDescription>(Localization.GetLocalizedAssetName("MainGameDescription",content))));
            };

            LoadingScreen.VoidDelegate onExitDelegate = delegate
            {
                // Runs on the update thread after the worker has ended, so it reads TileEngine.Map
                // after the gameplay setup has run.
                if (string.IsNullOrEmpty(TileEngine.Map.CutsceneOnFirstEnter) == false)
                {
                    // Path.Combine keeps the trailing separator, so a name such as Intro gives
                    // Cutscenes\Intro before localization.
                    Cutscene cut = content.Load<Cutscene>(Localization.GetLocalizedAssetName(Path.Combine(@"Cutscenes\", TileEngine.Map.CutsceneOnFirstEnter), content));
                    cut.LoadContent(content, Session.SessionContent);
                    Cutscene clonedCutscene = cut.Clone() as Cutscene;
                    ScreenManager.AddScreen(new CutsceneScreen(clonedCutscene));

                    if (TileEngine.Map.BlackScreenOnFirstEnter == true)
                    {
                        // Set after AddScreen, and it still applies because CutsceneScreen holds
                        // this same clonedCutscene object.
                        clonedCutscene.Black.Alpha = 1;
                    }
                }
            };

            // The two-delegate overload is used so the first-enter cutscene is queued only once
            // loading is done.
            LoadingScreen.Load(ScreenManager, newGameDelegate, onExitDelegate);
        }

        void LoadGameMenuEntrySelected(object sender, EventArgs e)
        {
            if (Session.IsActive)
            {
                // With a game session running, the menu exits before the load flow starts.
                ExitScreen();
            }

            // Input stays blocked while the selector is pending; every path that does not open the
            // selector clears it again.
            InputBlocked = true;

            if (Gamer.SignedInGamers.Count > 0)
            {
                try
                {
                    if (!Guide.IsVisible)
                    {
                        storageDevice = null;
                        // Passed as the async state; GetDevice does not read it.
                        object state = "GetDevice for Player";
                        Microsoft.Xna.Framework.Storage.StorageDevice.BeginShowSelector(GetDevice, state);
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
                // Nobody is signed in, so the sign-in guide opens with one pane and online
                // accounts not required, and input is freed at once since no callback will follow.
                Guide.ShowSignIn(1, false);
                InputBlocked = false;
            }
        }

        void SettingsMenuEntrySelected(object sender, EventArgs e)
        {
            ScreenManager.AddScreen(new ControlsScreen());
        }
        #endregion

        #region Right Storage Unit Stuff


        void GetDevice(IAsyncResult result)
        {
            storageDevice = Microsoft.Xna.Framework.Storage.StorageDevice.EndShowSelector(result);


            // A null or disconnected device leaves the menu usable again; on success InputBlocked
            // stays true here while SaveLoadMenu is on top.
            if (storageDevice != null && storageDevice.IsConnected)
            {
                try
                {
                    ScreenManager.AddScreen(new SaveLoadMenu(storageDevice));
                }
                catch (ArgumentNullException)
                {
                    InputBlocked = false;
                }
            }
            else
            {
                InputBlocked = false;
            }
        }

        #endregion
        #region Draw
        /// <summary>
        /// Draws the main menu screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin();

            // The cutscene is drawn first so the buttons and description appear over it.
            CutsceneEngine.Draw(backgroundCutscene, spriteBatch, gameTime);


            // Draw each menu entry in turn.

            for (int i = 0; i < MenuEntries.Count; i++)
            {
                MenuEntry menuEntry = MenuEntries[i];

                // Same selection rule as Update, so the lit texture matches the entry that was
                // updated as selected.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(spriteBatch, isSelected, gameTime);
            }

            // Draw menu entry info

            MenuEntry menuItem = SelectedMenuEntry;

            // Nothing is drawn when the selection is out of range or the entry has no description.
            if (menuItem != null && string.IsNullOrEmpty(menuItem.Description) == false)
            {
                Fonts.DrawHorizontalCenteredText(spriteBatch, Fonts.DescriptionFont, menuItem.Description, descriptionTextPosition, Color.White);
            }


            spriteBatch.End();
        }
        #endregion
    }
}
