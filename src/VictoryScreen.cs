/*
 * Shows the results of a won fight as a popup over an animated background cutscene, then hands
 * back to the game. The constructor scales the experience and credit rewards by the game mode,
 * grants credits, gear and experience to the party at once, records which players levelled up, and
 * switches the music. LoadContent loads the banner textures and the background cutscene and
 * prepares the cutscene engine; Update advances that cutscene, and Draw renders it beneath the
 * rewards and one panel per active player. Pressing Action or Cancel exits, which pops the music
 * and queues the follow-up cutscene screen if one was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using AphelionData;
using Action = AphelionData.Action;

namespace Aphelion
{
    class VictoryScreen : GameScreen
    {
        // Vars for the images
        Texture2D itemsFoundTexture;
        Texture2D levelUpBorderTexture;
        Texture2D levelUpTexture;
        Texture2D expGainTexture;

        // Vars for the text
        int experienceReward;
        int creditReward;
        /// <summary>
        /// The gear list passed in is kept for drawing the names of the items found.
        /// </summary>
        List<Gear> gearReward;
        /// <summary>
        /// Players returned by GiveExperience; Draw checks each active player against this list to
        /// mark level-ups.
        /// </summary>
        List<Player> levelUpPlayers;
        Cutscene backgroundCutscene;

        // Other vars
        int gearRewardLineSpacing = 22;

        // Position vars
        static readonly Vector2 xpAwardPosition = new Vector2( 289, 144 );
        static readonly Vector2 creditAwardPosition = new Vector2( 327, 176 );
        static readonly Vector2 itemsFoundPosition = new Vector2( 130, 252 );
        static readonly Vector2 itemAwardPosition = new Vector2( 136, 272 );
        static readonly Vector2 characterInfoPosition = new Vector2( 554, 160 );
        /// <summary>
        /// Offset added to a levelled-up player's panel, shifting it 24 px to the right.
        /// </summary>
        static readonly Vector2 characterLevelUpInfoPosition = new Vector2( 24, 0 );
        static readonly Vector2 topBorderPosition = new Vector2( 0, 0 );
        static readonly Vector2 bottomBorderPosition = new Vector2( 1, 638 );
        static readonly Vector2 expGainPosition = new Vector2( 129, 147 );

        /// <summary>
        /// Optional screen added to the screen manager when this screen exits; null means nothing
        /// follows.
        /// </summary>
        CutsceneScreen cutsceneScreen;

        public VictoryScreen( int experienceReward, int creditReward, List<Gear> gearReward, CutsceneScreen screen )
        {
            this.IsPopup = true;

            // Rewards are multiplied by the game mode's integer modifiers before being granted and
            // displayed; for example, 150 experience with ExpModifier 2 becomes 300.
            this.experienceReward = ( experienceReward * Session.GameMode.ExpModifier );
            this.creditReward = ( creditReward * Session.GameMode.CreditModifier );
            this.gearReward = gearReward;
            this.cutsceneScreen = screen;

            // The win theme pushed here is popped in VictoryScreen_Exiting, so the two calls are
            // paired over this screen's lifetime.
            AudioManager.PushMusic( "WinTheme" );
            this.Exiting += VictoryScreen_Exiting;

            // Give gold away
            Session.Party.PartyCredits += this.creditReward;

            // Give items away
            foreach( Gear gear in gearReward )
            {
                // Each list element adds one unit, so repeated entries in the gear list stack in
                // the inventory.
                Session.Party.AddToInventory( gear, 1 );
            }

            // Make players gain experience
            levelUpPlayers = Session.Party.GiveExperience( this.experienceReward );
            // The cue plays once, however many players levelled up.
            if( levelUpPlayers.Count > 0 )
            {
                AudioManager.PlayCue( "LevelUp" );
            }
        }

        void VictoryScreen_Exiting( object sender, EventArgs e )
        {
            AudioManager.PopMusic( );

            // The follow-up screen is added only on exit, so it starts after the results have been
            // dismissed.
            if( this.cutsceneScreen != null )
                Session.ScreenManager.AddScreen( this.cutsceneScreen );
        }

        #region XNA methods

        public override void LoadContent( )
        {
            // Get the content manager from the screen manager
            ContentManager content = Session.MenuContent;

            // Load the textures
            itemsFoundTexture = content.Load<Texture2D>( Localization.GetLocalizedAssetName( @"Textures\Menus\victory_menu\items_found", content ) );
            levelUpBorderTexture = content.Load<Texture2D>( Localization.GetLocalizedAssetName( @"Textures\Menus\victory_menu\level_up_border", content ) );
            levelUpTexture = content.Load<Texture2D>( Localization.GetLocalizedAssetName( @"Textures\Menus\victory_menu\level_up", content ) );
            expGainTexture = content.Load<Texture2D>( Localization.GetLocalizedAssetName( @"Textures\Menus\victory_menu\victory_exp", content ) );

            // Load the cutscene
            backgroundCutscene = content.Load<Cutscene>( Localization.GetLocalizedAssetName( @"Cutscenes\MenuBackground", content ) );
            backgroundCutscene.LoadContent( content );

            // Create the White and Black textures
            int size = 32;
            // 32 x 32 gives 1024 pixels per texture.
            int pixels = size * size;

            // The black one
            Texture2D blackTexture = new Texture2D( this.ScreenManager.GraphicsDevice, size, size );
            Color[] blackPixels = new Color[pixels];
            Color blackColor = new Color( 0, 0, 0, 255 );

            // The white one
            Texture2D whiteTexture = new Texture2D( this.ScreenManager.GraphicsDevice, size, size );
            Color[] whitePixels = new Color[pixels];
            Color whiteColor = new Color( 255, 255, 255, 255 );

            // Both arrays have the same length, so one loop fills them both.
            for( int i = 0; i < blackPixels.Length; ++i )
            {
                blackPixels[i] = blackColor;
                whitePixels[i] = whiteColor;
            }

            // Set the texture
            blackTexture.SetData( blackPixels );
            // The engine's shared black and white textures are replaced each time this screen
            // loads its content.
            CutsceneEngine.BlackTexture = blackTexture;

            // Set the texture
            whiteTexture.SetData( whitePixels );
            CutsceneEngine.WhiteTexture = whiteTexture;

            // Initialize the cutscene engine
            CutsceneEngine.Initialize( backgroundCutscene, true );
        }

        public override void Update( GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen )
        {
            // The background cutscene advances before the base update and is not gated on focus or
            // cover.
            CutsceneEngine.Update( backgroundCutscene, gameTime );

            // Update the base
            base.Update( gameTime, otherScreenHasFocus, coveredByOtherScreen );
        }

        public override void HandleInput( )
        {
            // Either confirm or cancel closes the screen; no other input is handled.
            if( InputManager.IsActionTriggered( Action.Action ) ||
                    InputManager.IsActionTriggered( Action.Cancel ) )
            {
                ExitScreen( );
            }
        }

        public override void Draw( GameTime gameTime )
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin( );

            // Draw the cutscene
            CutsceneEngine.Draw( backgroundCutscene, spriteBatch, gameTime );

            // Draw the "EXP Gained" banner
            spriteBatch.Draw( expGainTexture, expGainPosition, Color.White );
            // Draw the experience awarded
            spriteBatch.DrawString( Fonts.DescriptionFont, experienceReward.ToString( ), xpAwardPosition, Color.White );

            // Draw the credits awarded
            spriteBatch.DrawString( Fonts.DescriptionFont, creditReward.ToString( ), creditAwardPosition, Color.White );

            // Draw the items found banner
            spriteBatch.Draw( itemsFoundTexture, itemsFoundPosition, Color.White );

            // Draw the party member info
            Vector2 characterPosition = characterInfoPosition;
            // Panels stack 114 px apart from y 160, so the second player's panel starts at y 274
            // and the third at y 388.
            foreach( Player player in Session.Party.ActivePlayers )
            {
                // Find returns null when no entry in levelUpPlayers matches this player, which
                // selects the plain panel.
                if( this.levelUpPlayers.Find( lvlupplayer => lvlupplayer == player ) != null )
                    DrawCharacterInfo( player, true, spriteBatch, characterPosition + characterLevelUpInfoPosition );
                else
                    DrawCharacterInfo( player, false, spriteBatch, characterPosition );

                // Increment the y
                characterPosition.Y += 114;
            }

            // Draw the gear rewards
            Vector2 gearPosition = itemAwardPosition;
            // Item names stack 22 px apart from y 272, so the third item sits at y 316.
            foreach( Gear gear in gearReward )
            {
                spriteBatch.DrawString( Fonts.DescriptionFont, gear.Name, gearPosition, Color.White );
                gearPosition.Y += gearRewardLineSpacing;
            }

            spriteBatch.End( );
        }

        #endregion

        /// <summary>
        /// Values are drawn as current/maximum, rounded with Math.Round's default
        /// round-half-to-even, so 12.5 shows as 12. The HP text turns red once its rounded value is
        /// 0 or less; for example, 0.4 HP rounds to 0 and shows in red.
        /// </summary>
        private void DrawCharacterInfo( Player player, bool hasLevelUp, SpriteBatch spriteBatch, Vector2 position )
        {
            // Draw the border
            spriteBatch.Draw( this.levelUpBorderTexture, position, Color.White );

            // Draw the player's name
            spriteBatch.DrawString( Fonts.DescriptionFont, player.Name, new Vector2( position.X + 8, ( position.Y - 2 ) ), Color.White );

            // Draw the level string
            if( hasLevelUp )
            {
                // The level text goes in the same spot in both branches; only the level-up icon
                // differs.
                spriteBatch.DrawString( Fonts.DescriptionFont, player.CharacterLevel.ToString( ), new Vector2( position.X + 55, position.Y + 18 ), Color.White );

                // Draw level up icon
                spriteBatch.Draw( this.levelUpTexture, new Vector2( position.X + 175, position.Y - 3 ), Color.White );
            }
            else
                spriteBatch.DrawString( Fonts.DescriptionFont, player.CharacterLevel.ToString( ), new Vector2( position.X + 55, position.Y + 18 ), Color.White );

            // draw Armor String
            spriteBatch.DrawString( Fonts.DescriptionFont, Math.Round( player.CurrentStatistics.Shield ) + "/" +
                Math.Round( player.CharacterStatistics.Shield ), new Vector2( position.X + 55, position.Y + 45 ), Color.White );

            // Draw HP string
            spriteBatch.DrawString( Fonts.DescriptionFont, Math.Round( player.CurrentStatistics.HealthPoints ) + "/" +
                Math.Round( player.CharacterStatistics.HealthPoints ), new Vector2( position.X + 187, position.Y + 45 ),
                Math.Round( player.CurrentStatistics.HealthPoints ) <= 0 ? Color.Red : Color.White );

            // Draw SPU string
            spriteBatch.DrawString( Fonts.DescriptionFont, Math.Round( player.CurrentStatistics.Energy ) + "/" +
                Math.Round( player.CharacterStatistics.Energy ), new Vector2( position.X + 55, position.Y + 62 ), Color.White );

            // Draw the experience and next level up strings
            spriteBatch.DrawString( Fonts.DescriptionFont, player.Experience.ToString( ), new Vector2( position.X + 65, position.Y + 80 ), Color.White );

            // Drawn 460 px from the panel's left, on the same row as the current experience.
            spriteBatch.DrawString( Fonts.DescriptionFont, player.ExperienceForNextLevel.ToString( ), new Vector2( position.X + 460, position.Y + 80 ), Color.White );
        }
    }
}
