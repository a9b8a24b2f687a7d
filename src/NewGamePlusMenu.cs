using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Aphelion
{
    /// <summary>
    /// Offers the new-round game modes as picture buttons. The chosen mode goes to the callback
    /// given to the constructor, and the screen then removes itself.
    /// </summary>
    class NewGamePlusMenu : ListMenu
    {
        // The positions and sizes used internally in this class
        static readonly Vector2 listStartPosition = new Vector2(64, 168);
        /// <summary>
        /// Offsets for each entry within the list. With an 80-pixel-high entry, the hover areas
        /// span 0-80, 101-181 and 192-272, so they never overlap.
        /// </summary>
        static readonly Vector2 positionNormalEntry = Vector2.Zero;
        static readonly Vector2 positionGalaxyEntry = new Vector2(0, 101);
        static readonly Vector2 positionUniverseEntry = new Vector2(0, 192);
        /// <summary>
        /// Both the hover area and the vertical spacing above depend on this 80-pixel height.
        /// Making it taller than 91 would overlap the galaxy and universe hover areas.
        /// </summary>
        static readonly Vector2 menuEntrySize = new Vector2(1020, 80);

        // MenuEntires for the different game modes
        MenuEntry normalEntry;
        MenuEntry worldEntry;
        MenuEntry galaxyEntry;
        MenuEntry universeEntry;

        // Textures and GameModes for the different game modes
        Texture2D backgroundTexture;
        AphelionData.GameMode normal;
        AphelionData.GameMode world;
        AphelionData.GameMode galaxy;
        AphelionData.GameMode universe;

        // The delegate called when a game mode has been chosen
        LoadGameDelegate callOnExit;

        /// <summary>
        /// Initializes a new instance of the NewGamePlusMenu class.
        /// </summary>
        public NewGamePlusMenu(LoadGameDelegate callOnExit)
        {
            // Initializes the menu list for holding the menu entries
            menuList = new ListComponent(Fonts.DescriptionFont);
            // Anchors the list. The per-entry offsets above are applied against this point.
            menuList.Position = listStartPosition;

            // Creates the menu entry used for new game
            normalEntry = new MenuEntry("");
            // Text and description stay empty because the entry is shown only through the textures
            // set in LoadContent.
            normalEntry.Description = "";
            normalEntry.Font = Fonts.DescriptionFont; 
            normalEntry.Position = positionNormalEntry;
            normalEntry.MouseOverSize = menuEntrySize;
                // Register the event that is fired when the menu entry is selected.
            normalEntry.Selected += normalEntrySelected;
                // Add the menu entry to the menu list
            menuList.AddToMenuEntries(normalEntry);

            // Creates the menu entry for galaxy mode
            galaxyEntry = new MenuEntry("");
            galaxyEntry.Description = "";
            galaxyEntry.Font = Fonts.DescriptionFont; 
            galaxyEntry.Position = positionGalaxyEntry;
            galaxyEntry.MouseOverSize = menuEntrySize;
                // Register the event that is fired when the menu entry is selected.
            galaxyEntry.Selected += galaxyEntrySelected;
                // Add the menu entry to the menu list
            menuList.AddToMenuEntries(galaxyEntry);

            // Creates the menu entry for universe mode
            universeEntry = new MenuEntry("");
            universeEntry.Description = "";
            universeEntry.Font = Fonts.DescriptionFont; 
            universeEntry.Position = positionUniverseEntry;
            universeEntry.MouseOverSize = menuEntrySize;
                // Register the event that is fired when the menu entry is selected.
            universeEntry.Selected += universeEntrySelected;
                // Add the menu entry to the menu list
            menuList.AddToMenuEntries(universeEntry);

            // Create the normal game mode on the fly
            normal = new AphelionData.GameMode("Normal", 1, 1, 1, 1);
            
            // Stores the supplied onExit delegate to be called later
            this.callOnExit = callOnExit;
        }

        /// <summary>
        /// Load graphics content for the menu.
        /// </summary>
        public override void LoadContent()
        {
            // Stores the content manager for future use and makes sure it's the correct one
            ContentManager content = ScreenManager.MainMenuContent;

            // Loads the background texture
            backgroundTexture = content.Load<Texture2D>(AphelionData.Localization.GetLocalizedAssetName(@"Textures\Menus\newgame_menu\newgame_background", content));
            
            // Loads the menu entry textures
            normalEntry.Texture = content.Load<Texture2D>(AphelionData.Localization.GetLocalizedAssetName(@"Textures\Menus\newgame_menu\new_i_normal", content));
            // Each entry has one texture for its normal state and one for its selected state. Both
            // must be set for the button to show a visible change on hover.
            normalEntry.TextureSelected = content.Load<Texture2D>(AphelionData.Localization.GetLocalizedAssetName(@"Textures\Menus\newgame_menu\new_a_normal", content));
            galaxyEntry.Texture = content.Load<Texture2D>(AphelionData.Localization.GetLocalizedAssetName(@"Textures\Menus\newgame_menu\new_i_galaxy", content));
            galaxyEntry.TextureSelected = content.Load<Texture2D>(AphelionData.Localization.GetLocalizedAssetName(@"Textures\Menus\newgame_menu\new_a_galaxy", content));
            universeEntry.Texture = content.Load<Texture2D>(AphelionData.Localization.GetLocalizedAssetName(@"Textures\Menus\newgame_menu\new_i_universe", content));
            universeEntry.TextureSelected = content.Load<Texture2D>(AphelionData.Localization.GetLocalizedAssetName(@"Textures\Menus\newgame_menu\new_a_universe", content));
            
            // Loades the game modes from file
            galaxy = content.Load<AphelionData.GameMode>(AphelionData.Localization.GetLocalizedAssetName(@"GameModes\Galaxy", content));
            universe = content.Load<AphelionData.GameMode>(AphelionData.Localization.GetLocalizedAssetName(@"GameModes\Universe", content));

            // Call the base menu LoadContent method to load remaining content
            base.LoadContent();
        }

        /// <summary>
        /// Gets called when the player backs out of this menu screen.
        /// </summary>
        protected override void OnCancel()
        {
            // We didn't choose to exit from this screen, hence doing nothing
        }

        /// <summary>
        /// Event handler for normal mode being selected.
        /// </summary>
        void normalEntrySelected(object sender, EventArgs e)
        {
            // The callback runs before this screen is removed, so the caller receives the mode
            // while the menu is still managed by the screen manager.
            callOnExit(normal);
            ScreenManager.RemoveScreen(this);
        }

        /// <summary>
        /// Event handler for world mode being selected.
        /// </summary>
        void worldEntrySelected(object sender, EventArgs e)
        {
            callOnExit(world);
            ScreenManager.RemoveScreen(this);
        }

        /// <summary>
        /// Event handler for galaxy mode being selected.
        /// </summary>
        void galaxyEntrySelected(object sender, EventArgs e)
        {
            callOnExit(galaxy);
            ScreenManager.RemoveScreen(this);
        }

        /// <summary>
        /// Event handler for universe mode being selected.
        /// </summary>
        void universeEntrySelected(object sender, EventArgs e)
        {
            callOnExit(universe);
            ScreenManager.RemoveScreen(this);
        }

        /// <summary>
        /// Draws the background first, then lets the base menu draw the entries over it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Begins the sprite batch from the screen manager
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            // The background uses its own batch, which is ended before base.Draw. This keeps the
            // begin/end calls from nesting and makes the entries draw on top of the background.
            spriteBatch.Begin();

            // Draws the background graphics
            spriteBatch.Draw(backgroundTexture, Vector2.Zero, Color.White);
  
            // Ends the sprite batch
            spriteBatch.End();

            // Lets the base draw method draw all the menu entries and content
            base.Draw(gameTime);
        }

        // Define the delegate type used in conjunction with an exit level
        public delegate void LoadGameDelegate(AphelionData.GameMode gameMode);

    }
}
