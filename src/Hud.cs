/*
 * Draws the battle overlay and handles the battle menus for the combatant whose turn it is.
 * Outside battle it draws the minimap and a mouse cursor. LoadContent fills the texture fields
 * once. After that, Draw picks the combat or non-combat path each frame from
 * CombatEngine.IsActive, and Update turns menu input into highlight moves or a new combat action
 * on CombatEngine.HighlightedCombatant. The two menu flags, the highlighted indices and the
 * filtered Inventory list are state shared by both paths: Update writes them and Draw reads them
 * to place, scroll and colour entries. ActionText carries the latest message to the info strip,
 * and Reset clears the per-battle state between fights.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using AphelionData;
using Action = AphelionData.Action;

#endregion

namespace Aphelion
{
    /// <summary>
    /// Holds no game rules of its own beyond menu limits and selection checks. Everything it shows
    /// is read each frame from CombatEngine, Session.Party and the two combatant lists, so what it
    /// draws always matches their current values.
    /// </summary>
    class Hud
    {
        // Offset for status icons.
        static readonly Vector2 statusIconOffset = new Vector2(3, 0);

        // Positions for the Combat HUD components.
        static readonly Vector2 breakGaugePosition = new Vector2(436, 65);
        /// <summary>
        /// Top-left of the party plank. DrawCombatPlayerDetails draws the border 64 pixels to the
        /// left of this point, starts the rows 15 pixels below it, and anchors the action, skill
        /// and item menus to it.
        /// </summary>
        static readonly Vector2 playerCombatDetailsPosition = new Vector2(0, 536);
        /// <summary>
        /// DrawInitiativeBox draws the box here and then starts the first portrait 30 pixels to the
        /// right and 12 pixels down.
        /// </summary>
        static readonly Vector2 initiativeBoxPosition = new Vector2(840, 59);
        /// <summary>
        /// Corner of the combo background. The combo count is printed 102 pixels right and 20
        /// pixels down from this corner.
        /// </summary>
        static readonly Vector2 comboMeterPosition = new Vector2(1023, 114);
        /// <summary>
        /// Info strip. ActionText is anchored at the strip's horizontal midpoint, 18 pixels down
        /// from this point.
        /// </summary>
        static readonly Vector2 combatInfoPosition = new Vector2(443, 89);

        #region Properties

        // Monsters and Players
        public List<CombatantMonster> monsters { private get; set; }
        /// <summary>
        /// These are set from outside, and only this class can read them. DrawForCombat skips the
        /// turn strip unless both lists are set, and skips the monster icons while monsters is
        /// null.
        /// </summary>
        public List<CombatantPlayer> players { private get; set; }

        #endregion
        
        #region Declaration Section
        /// <summary>
        /// Supplies the shared SpriteBatch. Every draw method fetches the batch from here instead
        /// of keeping its own.
        /// </summary>
        private ScreenManager screenManager;

        // Textures
            //combat hud
        Texture2D initiativeBoxTexture;
        Texture2D attackOrderBoxTexture;
        Texture2D plankBorderTexture;
        Texture2D plankBorder2Texture;
        Texture2D plankActiveTexture;
        Texture2D plankInActiveTexture;
        Texture2D healthBarTexture;
        Texture2D shieldBarTexture;
        Texture2D breakBarTexture;
        Texture2D breakBorderTexture;
        Texture2D attackActionTexture;
        Texture2D skillActionTexture;
        Texture2D itemActionTexture;
        Texture2D donothingActionTexture;
        Texture2D skillMenuTexture;
        Texture2D itemMenuTexture;
        Texture2D comboTexture;
        Texture2D combatInfoTexture;

        // Statuses
        Texture2D statusOffenseUp;
        Texture2D statusOffenseDown;
        Texture2D statusDefenseUp;
        Texture2D statusDefenseDown;
        Texture2D statusSpeedUp;
        Texture2D statusSpeedDown;
        Texture2D statusCritUp;
        Texture2D statusCritDown;
        Texture2D statusDeflectorsDown;
        Texture2D statusDeflectorsUp;
        Texture2D statusEnergyUp;
        Texture2D statusOvershield;
        Texture2D statusStasis;
        Texture2D statusPoison;
        Texture2D statusFlame;

        //menus
        private bool SkillMenuActive = false;
        /// <summary>
        /// The shown code never sets both menu flags at once. Each flag is set only from the
        /// actions menu, and Update runs the actions menu only while both flags are false.
        /// </summary>
        private bool ItemMenuActive = false;
        /// <summary>
        /// Index into the combined list made of the character's skills followed by the special
        /// skills. It is reset to 0 whenever the skill menu closes.
        /// </summary>
        private int SkillMenuHighlightedEntry = 0;
        /// <summary>
        /// Index into Inventory. UpdateItemMenu keeps it between 0 and Inventory.Count - 1 and
        /// resets it to 0 when the item menu closes.
        /// </summary>
        private int ItemMenuHighlightedEntry = 0;

        /// <summary>
        /// Rebuilt each time the item menu opens. It holds only Items that restore health or
        /// energy, sorted by name.
        /// </summary>
        private List<ContentEntry<Gear>> Inventory = new List<ContentEntry<Gear>>();
        /// <summary>
        /// Indexed by highlightedAction, and UpdateActionsMenu switches on these exact strings.
        /// DrawCombatActionsMenu uses the same 0–3 order to choose the attack, skill, item or flee
        /// texture.
        /// </summary>
        private string[] actionList = { "Attack", "Skill", "Item", "Flee" };
        
        /// <summary>
        /// The message shown in the info strip. It stays until a later selection replaces it or
        /// Reset clears it.
        /// </summary>
        private string actionText = String.Empty;

        /// <summary>
        /// Reset does not clear this, so the last highlighted action carries over into the next
        /// battle.
        /// </summary>
        int highlightedAction = 0;
        #endregion
        
        #region Properties
        public string ActionText
        {
            get { return actionText; }
            set { actionText = value; }
        }
        #endregion

        /// <summary>
        /// Clears the per-battle state. Inventory becomes null here and is only rebuilt when the
        /// item menu opens. Both readers of Inventory run only while ItemMenuActive is true, and
        /// this method sets that flag to false.
        /// </summary>
        public void Reset()
        {
            ActionText = String.Empty;
            monsters = null;
            players = null;
            SkillMenuActive = false;
            ItemMenuActive = false;
            SkillMenuHighlightedEntry = 0;
            ItemMenuHighlightedEntry = 0;
            Inventory = null;
        }

        #region Initialize
        /// <summary>
        /// Only stores the screen manager. Textures are assigned in LoadContent, which must run
        /// before the first Draw.
        /// </summary>
        public Hud(ScreenManager screenManager)
        {
            if (screenManager == null)
                throw new ArgumentNullException("screenManager");

            this.screenManager = screenManager;
        }
        #endregion

        #region LoadContent
        /// <summary>
        /// Each asset path goes through Localization.GetLocalizedAssetName first, so the content
        /// manager loads whatever name that call returns. ContentManager.Load caches assets by
        /// name, so calling this again reuses the textures already loaded.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            //combat hud textures
            initiativeBoxTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\initiative_box", content));
            attackOrderBoxTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\attack_order_box", content));
            plankBorderTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\plank_border", content));
            plankBorder2Texture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\plank_border2", content));
            plankInActiveTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\plankinactive", content));
            plankActiveTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\plankactive", content));
            breakBorderTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\breakpopup", content));
            healthBarTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\health_bar", content));
            shieldBarTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\shield_bar", content));
            breakBarTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\break_bar", content));
            attackActionTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\AttackActionSelected", content));
            skillActionTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\SkillActionSelected", content));
            itemActionTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\ItemActionSelected", content));
            donothingActionTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\FleeActionSelected", content));
            skillMenuTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\skill_menu", content));
            itemMenuTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\item_menu", content));
            comboTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\combo", content));
            combatInfoTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\CombatStateInfoStrip", content));

            //texture for the combat stats icons
            statusOffenseUp = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\Attack_up", content));
            statusOffenseDown = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\Attack_Down", content));
            statusDefenseUp = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\Defense_up", content));
            statusDefenseDown = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\Defense_down", content));
            statusSpeedUp = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\speed_up", content));
            statusSpeedDown = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\speed_down", content));
            statusPoison = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\Poison", content));
            statusFlame = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\On_Fire", content));
            statusStasis = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\stasis", content));
            statusCritUp = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\crit_up", content));
            statusCritDown = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\crit_down", content));
            statusDeflectorsDown = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\deflectors_down", content));
            statusDeflectorsUp = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\deflectors_up", content));
            statusEnergyUp = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\energy_up", content));
            statusOvershield = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Combat\overshield", content));
        }
        #endregion

        #region Draw
        /// <summary>
        /// Combat drawing gets its own Begin/End in immediate mode, so each draw call inside
        /// reaches the screen in call order and later calls cover earlier ones. The non-combat path
        /// draws the minimap outside any batch opened here, and opens a batch only around the
        /// cursor.
        /// </summary>
        public void Draw()
        {
            //variables
            SpriteBatch spriteBatch = screenManager.SpriteBatch;

            if (CombatEngine.IsActive)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                DrawForCombat();
                spriteBatch.End();
            }
            else
            {
                DrawForNonCombat();
            }
        }
        #endregion

        #region DrawStatusIcons
        /// <summary>
        /// Lays icons out left to right from Position, with each icon starting 3 pixels past the
        /// right edge of the one before. Each buffed stat shows at most one icon, picked by the
        /// sign of its summed buff, and a zero buff shows none; shield has only an up icon. The
        /// order is fixed: offense, defense, speed, crit, deflectors, overshield, energy, then
        /// poison, flame and stasis. Example: two 20-pixel icons starting at X=100 land at 100 and
        /// 123, and a third would start at 146.
        /// </summary>
        private void DrawStatusIcons(Combatant combatant, Vector2 Position, SpriteBatch spriteBatch)
        {
            Vector2 iconPosition = Position;

            //custom stat change status draw logic
            if (combatant.BuffEffects.TotalStatistics.Strength > 0)
            {
                spriteBatch.Draw(statusOffenseUp, iconPosition, Color.White);
                // Steps past this icon's width, then statusIconOffset adds the 3-pixel gap. Every
                // branch below repeats these same two steps.
                iconPosition.X = iconPosition.X + statusOffenseUp.Width;
                iconPosition += statusIconOffset;
            }
            else if (combatant.BuffEffects.TotalStatistics.Strength < 0)
            {
                spriteBatch.Draw(statusOffenseDown, iconPosition, Color.White);
                iconPosition.X = iconPosition.X + statusOffenseDown.Width;
                iconPosition += statusIconOffset;
            }
            if (combatant.BuffEffects.TotalStatistics.Armor > 0)
            {
                spriteBatch.Draw(statusDefenseUp, iconPosition, Color.White);
                iconPosition.X = iconPosition.X + statusDefenseUp.Width;
                iconPosition += statusIconOffset;
            }
            else if (combatant.BuffEffects.TotalStatistics.Armor < 0)
            {
                spriteBatch.Draw(statusDefenseDown, iconPosition, Color.White);
                iconPosition.X = iconPosition.X + statusDefenseDown.Width;
                iconPosition += statusIconOffset;
            }
            if (combatant.BuffEffects.TotalStatistics.Initiative > 0)
            {
                spriteBatch.Draw(statusSpeedUp, iconPosition, Color.White);
                iconPosition.X = iconPosition.X + statusSpeedUp.Width;
                iconPosition += statusIconOffset;
            }
            else if (combatant.BuffEffects.TotalStatistics.Initiative < 0)
            {
                spriteBatch.Draw(statusSpeedDown, iconPosition, Color.White);
                iconPosition.X = iconPosition.X + statusSpeedDown.Width;
                iconPosition += statusIconOffset;
            }
            if (combatant.BuffEffects.TotalStatistics.Crit > 0)
            {
                spriteBatch.Draw(statusCritUp, iconPosition, Color.White);
                iconPosition.X = iconPosition.X + statusCritUp.Width;
                iconPosition += statusIconOffset;
            }
            else if (combatant.BuffEffects.TotalStatistics.Crit < 0)
            {
                spriteBatch.Draw(statusCritDown, iconPosition, Color.White);
                iconPosition.X = iconPosition.X + statusCritDown.Width;
                iconPosition += statusIconOffset;
            }
            if (combatant.BuffEffects.TotalStatistics.Deflectors > 0)
            {
                spriteBatch.Draw(statusDeflectorsUp, iconPosition, Color.White);
                iconPosition.X = iconPosition.X + statusDeflectorsUp.Width;
                iconPosition += statusIconOffset;
            }
            else if (combatant.BuffEffects.TotalStatistics.Deflectors < 0)
            {
                spriteBatch.Draw(statusDeflectorsDown, iconPosition, Color.White);
                iconPosition.X = iconPosition.X + statusDeflectorsDown.Width;
                iconPosition += statusIconOffset;
            }
            if (combatant.BuffEffects.TotalStatistics.Shield > 0)
            {
                spriteBatch.Draw(statusOvershield, iconPosition, Color.White);
                iconPosition.X = iconPosition.X + statusOvershield.Width;
                iconPosition += statusIconOffset;
            }

            // A single energy icon shows whenever the summed heal-over-time statistics do not
            // report IsZero, however many entries make up that sum.
            if (!combatant.HoTStatistics.TotalStatistics.IsZero)
            {
                spriteBatch.Draw(statusEnergyUp, iconPosition, Color.White);
                iconPosition.X = iconPosition.X + statusEnergyUp.Width;
                iconPosition += statusIconOffset;
            }

            //draw the DoT status icons
            if (combatant.DoTStatistics.EntryWithStatusEffectExists(StatusEffectType.Poison))
            {
                spriteBatch.Draw(statusPoison, iconPosition, Color.White);
                iconPosition.X = iconPosition.X + statusPoison.Width;
                iconPosition += statusIconOffset;
            }
            // Each damage-over-time type is tested on its own, so a combatant with both poison and
            // flame entries shows both icons side by side.
            if (combatant.DoTStatistics.EntryWithStatusEffectExists(StatusEffectType.Flame))
            {
                spriteBatch.Draw(statusFlame, iconPosition, Color.White);
                iconPosition.X = iconPosition.X + statusFlame.Width;
                iconPosition += statusIconOffset;
            }
            if (combatant.DoTStatistics.EntryWithStatusEffectExists(StatusEffectType.Stasis))
            {
                spriteBatch.Draw(statusStasis, iconPosition, Color.White);
                iconPosition.X = iconPosition.X + statusStasis.Width;
                iconPosition += statusIconOffset;
            }
        }
        #endregion

        #region DrawForCombat
        /// <summary>
        /// In immediate mode, the call order here is also the layering order. The turn strip goes
        /// first, then the party plank and its menus, the break gauge, the combo meter and the
        /// monster icons, with the info strip drawn last on top.
        /// </summary>
        private void DrawForCombat()
        {
            if (monsters != null && players != null)
                DrawInitiativeBox(initiativeBoxPosition);

            DrawCombatPlayerDetails(playerCombatDetailsPosition);
            DrawBreakGauge(breakGaugePosition);

            // The combo meter appears only while the combo count is positive, so a count of 0
            // hides it completely.
            if (CombatEngine.Combo > 0)
                DrawComboMeter(comboMeterPosition);

            // Monster status icons start exactly at each monster's Position, with no offset.
            if (monsters != null)
                foreach (CombatantMonster Combatant in monsters)
                    DrawStatusIcons(Combatant, Combatant.Position, screenManager.SpriteBatch);

            DrawCombatInfo(combatInfoPosition);
        }
        #endregion

        #region DrawCombatPlayerDetails
        /// <summary>
        /// Draws one row per CombatEngine.Players entry, not per entry of the players property.
        /// Rows are 35 pixels apart and begin 15 pixels below position. Example: at the default (0,
        /// 536), rows start at Y=551, 586 and 621. The action, skill and item menus are anchored to
        /// position itself, not to the row being drawn.
        /// </summary>
        private void DrawCombatPlayerDetails(Vector2 position)
        {
            #region Declaration
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            
            // The border sits 64 pixels left of position, and each row plank sits 62 pixels left
            // of its row, so each plank starts 2 pixels inside the border.
            spriteBatch.Draw(plankBorderTexture, new Vector2(position.X - 64, position.Y), Color.White);

            Vector2 tempposition = position;
            tempposition.Y += 15;

            // Assigned in every row before the menu test reads it. True means the player has not
            // yet taken a turn this round.
            bool isPortraitActive;
            #endregion

            CombatEngine.Players.ForEach(combatantPlayer =>
            {
                #region Draw Portrait Details
                //highlight portrait
                if (combatantPlayer.IsTurnTaken)
                {
                    // Players who have already acted get plankActiveTexture. Players still waiting
                    // get plankInActiveTexture and count as active for the action-menu test below.
                    isPortraitActive = false;
                    spriteBatch.Draw(plankActiveTexture, new Vector2(tempposition.X - 62, tempposition.Y), Color.White);
                }
                else
                {
                    isPortraitActive = true;
                    spriteBatch.Draw(plankInActiveTexture, new Vector2(tempposition.X - 62, tempposition.Y), Color.White);
                }
                // Draws the active plank again on top as a highlight. This happens for the waiting
                // player whose turn it is, and for any player who is the primary or a secondary
                // target.
                if ((CombatEngine.HighlightedCombatant == combatantPlayer && !combatantPlayer.IsTurnTaken) || CombatEngine.PrimaryTargetedCombatant == combatantPlayer || CombatEngine.SecondaryTargetedCombatants.Contains(combatantPlayer))
                    spriteBatch.Draw(plankActiveTexture, new Vector2(tempposition.X - 62, tempposition.Y), Color.White);
                #endregion
                #region Menus
                //active menu
                if (isPortraitActive && CombatEngine.HighlightedCombatant == combatantPlayer && CombatEngine.HighlightedCombatant.CombatAction == null && !CombatEngine.IsDelaying)
                    DrawCombatActionsMenu(new Vector2(position.X + 116, position.Y - 132));
                // These menu draws sit inside the per-row lambda, so an open skill or item menu is
                // drawn once for each party row at the same spot. The action menu needs the
                // highlighted player to be waiting, to have no action yet, and the engine not to
                // be delaying.
                if (SkillMenuActive == true)
                    DrawSkillSelection(new Vector2(position.X + 254, position.Y - 144));
                if (ItemMenuActive == true)
                    DrawItemSelection(new Vector2(position.X + 255, position.Y - 189));
                #endregion
                #region Draw Character Details
                //display character name
                spriteBatch.DrawString(Fonts.CharaNamesFont, combatantPlayer.Character.Name, new Vector2(tempposition.X + 128, tempposition.Y + 3), Color.White);

                //the shield bar
                DrawShieldBar(combatantPlayer, new Vector2(tempposition.X + 206, tempposition.Y + 7));

                //the health bar
                DrawHealthBar(combatantPlayer, new Vector2(tempposition.X + 342, tempposition.Y + 7));

                //hp value
                Vector2 healthTextSize = Fonts.HealthFont.MeasureString(Math.Round(combatantPlayer.Statistics.HealthPoints, 0).ToString());
                // Health is rounded to a whole number and right-aligned: the text width is
                // subtracted so the text ends 475 pixels from the row start. Example: a
                // 30-pixel-wide "250" starts at X+445.
                spriteBatch.DrawString(Fonts.HealthFont, Math.Round(combatantPlayer.Statistics.HealthPoints, 0).ToString(), new Vector2(tempposition.X - healthTextSize.X + 475, tempposition.Y + 6), Color.White);

                //ep value
                Vector2 energyTextSize = Fonts.EnergyFont.MeasureString(Math.Round(combatantPlayer.Statistics.Energy, 0).ToString());
                // Energy uses the same right alignment, ending 513 pixels from the row start and 2
                // pixels higher than the health text.
                spriteBatch.DrawString(Fonts.EnergyFont, Math.Round(combatantPlayer.Statistics.Energy, 0).ToString(), new Vector2(tempposition.X - energyTextSize.X + 513, tempposition.Y + 4), Color.White);

                //status effects
                DrawStatusIcons(combatantPlayer, new Vector2(tempposition.X+540, tempposition.Y), screenManager.SpriteBatch);
                #endregion
                // The lambda captures tempposition, so this shift carries over to the next
                // player's row instead of being lost at the end of each call.
                tempposition.Y += 35;
            });
        }
        #endregion

        #region DrawBreakGauge
        /// <summary>
        /// s is pixels per break point, so the bar reaches its full texture width at
        /// FullBreakValue. The source and destination rectangles have the same width, so the
        /// texture is cropped from the left, not stretched. Example: a 200-pixel bar with
        /// FullBreakValue 100 and a party BreakValue of 40 draws 80 pixels, starting 72 right and
        /// 10 down from the border.
        /// </summary>
        private void DrawBreakGauge(Vector2 position)
        {
            //variables
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            double s = Convert.ToDouble(breakBarTexture.Width) / CombatEngine.FullBreakValue;

            //draw items
            spriteBatch.Draw(breakBorderTexture, position, Color.White);
            spriteBatch.Draw(breakBarTexture, new Rectangle(Convert.ToInt32(position.X + 72), Convert.ToInt32(position.Y + 10), Convert.ToInt32(s * Session.Party.BreakValue), breakBarTexture.Height), new Rectangle(0, 0, Convert.ToInt32(s * Session.Party.BreakValue), breakBarTexture.Height), Color.White);
        }
        #endregion

        #region DrawHealthBar
        /// <summary>
        /// Scales the current HealthPoints in Statistics against the maximum in CharacterStatistics
        /// and crops the texture from the left, as the break gauge does. Example: a 120-pixel bar
        /// at 150 of 300 health gives s = 0.4 and a 60-pixel bar. Convert.ToInt32 rounds to the
        /// nearest whole number, with halves going to even.
        /// </summary>
        private void DrawHealthBar(CombatantPlayer combatantPlayer, Vector2 position)
        {
            //variables
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            double s = Convert.ToDouble(healthBarTexture.Width) / Convert.ToDouble(combatantPlayer.CharacterStatistics.HealthPoints);

            //draw health bar
            spriteBatch.Draw(healthBarTexture, new Rectangle(Convert.ToInt32(position.X), Convert.ToInt32(position.Y), Convert.ToInt32(s * combatantPlayer.Statistics.HealthPoints), healthBarTexture.Height), new Rectangle(0, 0, Convert.ToInt32(s * combatantPlayer.Statistics.HealthPoints), healthBarTexture.Height), Color.White);
        }
        #endregion

        #region DrawShieldBar
        /// <summary>
        /// Uses the same left-edge cropping as DrawHealthBar, but reads the Shield fields. Each row
        /// draws it 136 pixels to the left of the health bar.
        /// </summary>
        private void DrawShieldBar(CombatantPlayer combatantPlayer, Vector2 position)
        {
            //variables
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            // The shield bar is scaled the same way as the health bar, against the maximum Shield
            // in CharacterStatistics. A character whose max shield is 0 has no bar.
            double s = combatantPlayer.CharacterStatistics.Shield > 0 ? Convert.ToDouble(shieldBarTexture.Width) / Convert.ToDouble(combatantPlayer.CharacterStatistics.Shield) : 0;

            //draw shield bar
            spriteBatch.Draw(shieldBarTexture, new Rectangle(Convert.ToInt32(position.X), Convert.ToInt32(position.Y), Convert.ToInt32(s * combatantPlayer.Statistics.Shield), shieldBarTexture.Height), new Rectangle(0, 0, Convert.ToInt32(s * combatantPlayer.Statistics.Shield), shieldBarTexture.Height), Color.White);
        }
        #endregion

        #region DrawComboMeter
        /// <summary>
        /// Called only while CombatEngine.Combo is positive. The count is printed in the critical
        /// font over the background, at (102, 20) from its corner.
        /// </summary>
        private void DrawComboMeter(Vector2 position)
        {
            //variables
            SpriteBatch spriteBatch = screenManager.SpriteBatch;

            //draw items
            spriteBatch.Draw(comboTexture, position, Color.White);
            spriteBatch.DrawString(Fonts.CriticalFont, Convert.ToString(CombatEngine.Combo), new Vector2(position.X + 102, position.Y + 20), Color.White);
        }
        #endregion

        #region DrawCombatInfo
        /// <summary>
        /// The strip texture is drawn first. Its horizontal midpoint, 18 pixels down, is then
        /// passed as the anchor for ActionText.
        /// </summary>
        private void DrawCombatInfo(Vector2 position)
        {
            //variables
            SpriteBatch spriteBatch = screenManager.SpriteBatch;

            //drawitems
            spriteBatch.Draw(combatInfoTexture, position, Color.White);
            Fonts.DrawHorizontalCenteredText(spriteBatch, Fonts.DescriptionFont, actionText, new Vector2(position.X + combatInfoTexture.Width / 2, position.Y + 18), Color.White);
        }
        #endregion

        #region DrawForNonCombat
        /// <summary>
        /// Runs without the combat batch. The minimap gets a 168-pixel square whose corner is 239
        /// pixels in from the viewport's right and bottom edges, which leaves a 71-pixel margin.
        /// Example: a 1280x720 viewport places it at (1041, 481).
        /// </summary>
        private void DrawForNonCombat()
        {
            // Display minimap?
            if (TileEngine.Map.ShowMiniMap == true)
            {
                // Draw minimap
                Viewport viewport = TileEngine.Viewport;
                MiniMap.Draw(new Rectangle(viewport.Width - 239, TileEngine.Viewport.Height - 239, 168, 168));
            }

            // Display mouse cursor?
            if (TileEngine.MouseControlStart != Vector2.Zero)
            {
                // The cursor gets its own Begin/End and is drawn only while MouseControlStart is
                // not the zero vector. Its animation is drawn there at scale 1.
                SpriteBatch spriteBatch = screenManager.SpriteBatch;
                spriteBatch.Begin();
                InputManager.MouseCursor.CursorAnimation.Draw(spriteBatch, TileEngine.MouseControlStart, 1);
                spriteBatch.End();
            }
        }
        #endregion

        #region DrawInitiativeBox
        /// <summary>
        /// Builds a turn strip of at most six portraits, highest initiative first, from live
        /// combatants only. The first pass (j == 0) skips anyone whose turn is already taken and
        /// shows the attacks left this round; later passes list everyone again and show full
        /// AttacksAvailable, so the strip runs on into the next round. If no living combatant has
        /// positive initiative, a later pass draws nothing and the strip ends there.
        /// </summary>
        private void DrawInitiativeBox(Vector2 position)
        {
            //variables
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            // i counts portraits drawn, and the loop condition caps it at six. j counts completed
            // passes over the combatants.
            int i = 0, j = 0;
            // Per-pass marks recording who has been placed, so a combatant is drawn at most once
            // per pass.
            bool[] playerCheck = new bool[players.Count];
            bool[] monsterCheck = new bool[monsters.Count];

            //draw items
            spriteBatch.Draw(initiativeBoxTexture, position, Color.White);

            // The first portrait sits 30 pixels right and 12 pixels down from the box corner.
            position.Y += 12;
            position.X += 30;

            //initialize bools
            for (int k = 0; k <= (players.Count - 1); k++)
                playerCheck[k] = false;
            for (int l = 0; l <= (monsters.Count - 1); l++)
                monsterCheck[l] = false;
                
            //loop for drawing
            while (i <= 5)
            {
                // Stores the portrait count at the start of the pass, so the end of the pass can
                // tell whether it placed anyone.
                int drawnBefore = i;

                //check that the previous cycles make it through all of the combatants
                if (j == 0)
                {
                    //fill of bools based on previous turns taken
                    for (int k = 0; k <= (players.Count - 1); k++)
                    {
                        CombatantPlayer Combatant = players[k];
                        if (Combatant.IsTurnTaken == true)
                            playerCheck[k] = true; //mark combatant as drawn
                    }
                    for (int l = 0; l <= (monsters.Count - 1); l++)
                    {
                        CombatantMonster Combatant = monsters[l];
                        if (Combatant.IsTurnTaken == true)
                            monsterCheck[l] = true; //mark combatant as drawn
                    }
                }
                else
                {
                    //reset bools for each cycle
                    for (int k = 0; k <= (playerCheck.Length - 1); k++)
                        playerCheck[k] = false;
                    for (int l = 0; l <= (monsterCheck.Length - 1); l++)
                        monsterCheck[l] = false;
                }

                //loop to find highest initiative of remaining combatants
                for (int k = 0; k <= (Session.Party.ActivePlayers.Count + monsters.Count - 1); k++)
                {
                    // Each step looks for the highest unplaced, living initiative on each side.
                    // Both values start at 0, so only a positive initiative can be picked, and a
                    // side with no candidate reports 0 with key 0.
                    double monsterValue = 0;
                    int monsterKey = 0;
                    double playerValue = 0;
                    int playerKey = 0;

                    for (int l = 0; l <= (players.Count - 1); l++)
                    {
                        CombatantPlayer Combatant = players[l];
                        // Within one side a tie keeps the lower index, because only a strictly
                        // greater value replaces the current best.
                        if (Combatant.CharacterStatistics.Initiative > playerValue && playerCheck[l] == false && !Combatant.IsDeadOrDying)
                        {
                            playerValue = Combatant.CharacterStatistics.Initiative;
                            playerKey = l;
                        }
                    }
                    for (int l = 0; l <= (monsters.Count - 1); l++)
                    {
                        CombatantMonster Combatant = monsters[l];
                        if (Combatant.CharacterStatistics.Initiative > monsterValue && monsterCheck[l] == false && !Combatant.IsDeadOrDying)
                        {
                            monsterValue = Combatant.CharacterStatistics.Initiative;
                            monsterKey = l;
                        }
                    }

                    //check which value is greater and draw it if within bounds
                    if (monsterValue > playerValue)
                    {
                        if (i <= 5 && monsterValue > 0)
                        {
                            spriteBatch.Draw(monsters[monsterKey].Monster.PortraitTexture, position, Color.White);
                            monsterCheck[monsterKey] = true; //mark combatant as drawn
                            // The attack count is drawn 2 pixels right of the portrait's left
                            // edge, over the portrait. The next slot then starts after the
                            // portrait's width plus 3 more pixels.
                            position.X += 2;
                            
                            if (j == 0)
                                spriteBatch.DrawString(Fonts.DescriptionFont, Convert.ToString(monsters[monsterKey].AttacksAvailable - monsters[monsterKey].AttacksTaken), position, Color.White);
                            else
                                spriteBatch.DrawString(Fonts.DescriptionFont, Convert.ToString(monsters[monsterKey].AttacksAvailable), position, Color.White);
                            
                            position.X += monsters[monsterKey].Monster.PortraitTexture.Width + 3;

                            i++;
                        }
                    }
                    else
                    {
                        // A tie between the two sides lands here, so the player is drawn first.
                        // Example: a player and a monster both at 12 take this branch. When
                        // playerValue is 0, neither side had a candidate and nothing is drawn.
                        if (i <= 5 && playerValue > 0)
                        {
                            spriteBatch.Draw(players[playerKey].Player.PortraitTexture, position, Color.White);
                            playerCheck[playerKey] = true; //mark combatant as drawn
                            position.X += 2;
                            
                            if (j == 0)
                                spriteBatch.DrawString(Fonts.DescriptionFont, Convert.ToString(players[playerKey].AttacksAvailable - players[playerKey].AttacksTaken), position, Color.White);
                            else
                                spriteBatch.DrawString(Fonts.DescriptionFont, Convert.ToString(players[playerKey].AttacksAvailable), position, Color.White);

                            position.X += players[playerKey].Player.PortraitTexture.Width + 3;
                            i++;
                        }
                    }
                }

                //check which set has been drawn
                j++;
                // This test comes after j++, so it first applies once pass 0 and pass 1 have both
                // run. Pass 0 can legitimately place nobody when everyone has already acted, and
                // that alone must not end the strip.
                if (j > 1 && i == drawnBefore)
                    break;
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// Exactly one menu handler runs each frame: the actions menu while no submenu is open,
        /// otherwise the skill menu, and the item menu only when the skill menu is closed. The
        /// break check runs first, so a break press clears both flags and the actions branch can
        /// then act on input in that same frame.
        /// </summary>
        public void Update()
        {
            //update methods
            if (CombatEngine.HighlightedCombatant.CombatAction == null && !CombatEngine.IsDelaying)
                UpdateBreakStatus();

            if (SkillMenuActive == false && ItemMenuActive == false)
            {
                if (CombatEngine.HighlightedCombatant.CombatAction == null && !CombatEngine.IsDelaying)
                    UpdateActionsMenu();
            }
            else
            {
                if (SkillMenuActive == true)
                    UpdateSkillMenu();
                else if (ItemMenuActive == true)
                    UpdateItemMenu();
            }
        }
        #endregion

        #region UpdateBreakStatus
        /// <summary>
        /// Runs only while the highlighted combatant has no action yet and the engine is not
        /// delaying. Both menus are closed before the break attack starts, so neither is drawn over
        /// it.
        /// </summary>
        private void UpdateBreakStatus()
        {
            //begin break attack and deactivate menu
            if (InputManager.IsActionTriggered(Action.BreakAction))
            {
                SkillMenuActive = false;
                ItemMenuActive = false;
                CombatEngine.StartBreakAttack();
            }
        }
        #endregion

        #region UpdateItemMenu
        /// <summary>
        /// The four checks are independent, not chained with else. Up and down apply before select,
        /// so pressing down and select in one frame uses the entry below. Select and cancel in the
        /// same frame both just close the menu.
        /// </summary>
        private void UpdateItemMenu()
        {
            //move up on the item list
            if (InputManager.IsActionTriggered(Action.MenuUp) == true)
            {
                if (ItemMenuHighlightedEntry > 0)
                    ItemMenuHighlightedEntry--;
            }
            //move down on the item list
            if (InputManager.IsActionTriggered(Action.MenuDown) == true)
            {
                // Moves down only while another entry exists below the current one. Example: with
                // 3 items, the index stops at 2.
                if (Inventory.Count > ((ItemMenuHighlightedEntry) + (1)))
                    ItemMenuHighlightedEntry++;
            }
            //select the highlighted item, check for dead players, and close menu
            if (InputManager.IsActionTriggered(Action.MenuSelect) == true)
            {
                // The bounds test also covers an empty list. In that case select simply closes the
                // menu without using anything.
                if (Inventory.Count > 0 && ItemMenuHighlightedEntry >= 0 && ItemMenuHighlightedEntry < Inventory.Count)
                    GearSelected(Inventory[ItemMenuHighlightedEntry].Content);
                // The menu closes even when GearSelected sets no action. An example is an item
                // usable on dead characters while no player is dead or dying. With no action set,
                // the actions menu is offered again.
                ItemMenuActive = false;
                ItemMenuHighlightedEntry = 0;
            }
            //close item menu
            if (InputManager.IsActionTriggered(Action.MenuCancel) == true)
            {
                ItemMenuActive = false;
                ItemMenuHighlightedEntry = 0;
            }
        }
        #endregion

        #region UpdateSkillMenu
        /// <summary>
        /// Entries 0 to Skills.Count - 1 are the character's own skills, and the entries after them
        /// are special skills. Every path that closes the menu resets the highlight to 0.
        /// </summary>
        private void UpdateSkillMenu()
        {
            //move up the skill list
            if (InputManager.IsActionTriggered(Action.MenuUp) == true)
            {
                if (SkillMenuHighlightedEntry > 0)
                    SkillMenuHighlightedEntry--;
            }
            //move down the skill list
            if (InputManager.IsActionTriggered(Action.MenuDown) == true)
            {
                CombatantPlayer player = CombatEngine.HighlightedCombatant as CombatantPlayer;

                // The limit counts both lists. Example: with 4 skills and 2 special skills, the
                // index runs from 0 to 5.
                if (((player.Character.Skills.Count) + (player.Player.CharacterSkillTree.SpecialSkills.Count)) > (SkillMenuHighlightedEntry + 1))
                    SkillMenuHighlightedEntry++;
            }
            //select highlighted skill or special skill, check for dead players, and close menu
            CombatantPlayer highlightedPlayer = CombatEngine.HighlightedCombatant as CombatantPlayer;
            // Select needs at least one entry across both lists. When both lists are empty, select
            // is ignored and the menu stays open until cancel.
            if (InputManager.IsActionTriggered(Action.MenuSelect) == true && CombatEngine.HighlightedCombatant.Character.Skills.Count + highlightedPlayer.Player.CharacterSkillTree.SpecialSkills.Count > 0)
            {
                // Indices below Skills.Count pick a character skill. Higher indices pick special
                // skill number index minus Skills.Count, so entry 5 with 4 skills picks special
                // skill 1. Special skills go straight to SpecialSkillSelected, without the energy
                // or dead-player checks.
                if (SkillMenuHighlightedEntry < CombatEngine.HighlightedCombatant.Character.Skills.Count)
                {
                    //determine if Group skill cost decrease is in effect
                    float costDecrease = 0;
                    // Sums the group cost decrease over every party member, then truncates it to
                    // an int for the energy test. Example: a cost of 10 with a total decrease of
                    // 2.5 needs at least 8 Energy, because 2.5 becomes 2.
                    foreach (CombatantPlayer combatantPlayer in CombatEngine.Players)
                        costDecrease += combatantPlayer.Player.CharacterSkillTree.GroupENCostDecrease;

                    //check if there is an unconscious character in the party
                    CombatantPlayer unconsciousPlayer = players.Find(delegate(CombatantPlayer player) { return player.IsDeadOrDying == true; });

                    // A skill usable on dead characters is allowed only while some player in the
                    // players list is dead or dying. Skills without that flag always pass this
                    // test.
                    if ((CombatEngine.HighlightedCombatant.Character.Skills[SkillMenuHighlightedEntry].IsUsableOnDeadCharacter != true ||
                        (CombatEngine.HighlightedCombatant.Character.Skills[SkillMenuHighlightedEntry].IsUsableOnDeadCharacter == true && unconsciousPlayer != null)))
                    {
                        //check if character has enough ep to cast the skill
                        if (CombatEngine.HighlightedCombatant.Statistics.Energy >= (CombatEngine.HighlightedCombatant.Character.Skills[SkillMenuHighlightedEntry].EnergyCost - (int)costDecrease))
                            SkillSelected(CombatEngine.HighlightedCombatant.Character.Skills[SkillMenuHighlightedEntry]);
                        else
                            ActionText = "Not enough Energy";
                    }
                    else
                        ActionText = "No unconscious party members";
                }
                else
                    SpecialSkillSelected(highlightedPlayer.Player.CharacterSkillTree.SpecialSkills[SkillMenuHighlightedEntry - highlightedPlayer.Character.Skills.Count]);
                // The menu closes after any select that passes the entry-count test, including
                // refusals where only ActionText changes.
                SkillMenuActive = false;
                SkillMenuHighlightedEntry = 0;
            }
            //close skill menu
            if (InputManager.IsActionTriggered(Action.MenuCancel) == true)
            {
                SkillMenuActive = false;
                SkillMenuHighlightedEntry = 0;
            }
        }
        #endregion

        #region UpdateActionsMenu
        /// <summary>
        /// Directions jump straight to a fixed action instead of stepping through the list: up
        /// picks Attack, left Skill, right Item and down Flee, matching the actionList indices.
        /// Each direction returns at once, so a direction pressed in the same frame as select moves
        /// the highlight but does not select.
        /// </summary>
        private void UpdateActionsMenu()
        {
            //change action if up is hit
            if (InputManager.IsActionTriggered(Action.MenuUp) == true)
            {
                highlightedAction = 0;
                return;
            }
            //change action if down is hit
            if (InputManager.IsActionTriggered(Action.MenuDown) == true)
            {
                highlightedAction = 3;
                return;
            }
            //change action if left is hit
            if (InputManager.IsActionTriggered(Action.MenuLeft) == true)
            {
                highlightedAction = 1;
                return;
            }
            //change action if right is hit
            if (InputManager.IsActionTriggered(Action.MenuRight) == true)
            {
                highlightedAction = 2;
                return;
            }
            //choose action
            if (InputManager.IsActionTriggered(Action.MenuSelect) == true)
            {
                // The switch compares name strings, so renaming an actionList entry without
                // updating its case makes select do nothing for that action.
                switch (actionList[highlightedAction])
                {
                    case "Attack":
                        ActionText = "Performs an Attack";
                        // Attack needs no submenu. The action is created and immediately aimed at
                        // the engine's first enemy target.
                        CombatEngine.HighlightedCombatant.CombatAction = new MeleeCombatAction(CombatEngine.HighlightedCombatant);
                        CombatEngine.HighlightedCombatant.CombatAction.Target = CombatEngine.FirstEnemyTarget;
                        break;
                    case "Skill":
                        // The sort below reorders the character's own Skills list in place. The
                        // new order therefore persists, and SkillMenuHighlightedEntry indexes into
                        // that sorted list.
                        SkillMenuActive = true;

                        //sort skill names alphabetically
                        CombatEngine.HighlightedCombatant.Character.Skills.Sort(delegate(Skill skill1, Skill skill2)
                        {
                            // Places nulls after every named skill and orders the rest by Name
                            // with string.CompareTo, which is culture-sensitive.
                            if (skill1 == null)
                            {
                                if (skill2 == null)
                                    return 0;
                                else
                                    return 1;
                            }
                            else
                            {
                                if (skill2 == null)
                                    return -1;
                                else
                                    return skill1.Name.CompareTo(skill2.Name);
                            }
                        });
                        break;
                    case "Item":
                        // Inventory is rebuilt every time the menu opens, so the counts match the
                        // party's current inventory. The highlight is not reset here because
                        // closing the menu already reset it.
                        ItemMenuActive = true;

                        //fill inventory with items suitable for combat
                        Inventory = Session.Party.InventoryFindAll(delegate(ContentEntry<Gear> gear)
                        {
                            // An Item qualifies if its Usage flags include health restoration,
                            // energy restoration, or both. All other gear is left out.
                            return (gear.Content is Item) &&
                                (((Item)gear.Content).Usage & (Item.ItemUsage.HealthRestoration | Item.ItemUsage.EnergyRestoration)) != 0;
                        });

                        //sort item names alphebetically
                        Inventory.Sort(delegate(ContentEntry<Gear> item1, ContentEntry<Gear> item2)
                        {
                            // Uses the same ordering as the skill sort, nulls last and the rest by
                            // name, but compares each entry's Content name.
                            if (item1 == null)
                            {
                                if (item2 == null)
                                    return 0;
                                else
                                    return 1;
                            }
                            else
                            {
                                if (item2 == null)
                                    return -1;
                                else
                                    return item1.Content.Name.CompareTo(item2.Content.Name);
                            }
                        });
                        break;
                    case "Flee":
                        // Flee sets no action on the combatant. The whole attempt is handled by
                        // CombatEngine.
                        CombatEngine.AttemptFlee();
                        break;
                }

            }
        }
        #endregion

        #region SkillSelected
        /// <summary>
        /// Offensive skills target the first enemy, and all other skills target the user. A null
        /// skill leaves both the action and ActionText unchanged.
        /// </summary>
        private void SkillSelected(Skill skill)
        {
            //if skill is not self targeted, do skill; load next available skill
            if (skill != null)
            {
                ActionText = String.Format("Using {0}", skill.Name);
                CombatEngine.HighlightedCombatant.CombatAction = new SkillCombatAction(CombatEngine.HighlightedCombatant, skill);

                if (skill.IsOffensive)
                    CombatEngine.HighlightedCombatant.CombatAction.Target = CombatEngine.FirstEnemyTarget;
                else
                    CombatEngine.HighlightedCombatant.CombatAction.Target = CombatEngine.HighlightedCombatant;
            }
        }
        #endregion

        #region SpecialSkillSelected
        /// <summary>
        /// The info text uses SkillName, while the menu lists the name of the nested Skill. The two
        /// strings can differ.
        /// </summary>
        private void SpecialSkillSelected(SpecialSkill skill)
        {
            //special skills always target the first enemy
            if (skill != null)
            {
                ActionText = String.Format("Using {0}", skill.SkillName);
                CombatEngine.HighlightedCombatant.CombatAction = new SpecialSkillCombatAction(CombatEngine.HighlightedCombatant, skill);
                CombatEngine.HighlightedCombatant.CombatAction.Target = CombatEngine.FirstEnemyTarget;
            }
        }
        #endregion

        #region GearSelected
        /// <summary>
        /// Non-Item gear produces no action or message. Neither does an item usable on dead
        /// characters when no player is dead or dying. The skill path reports that same case
        /// through ActionText.
        /// </summary>
        private void GearSelected(Gear gear)
        {
            //use the item on an enemy if offensive, otherwise on the user
            if (gear is Item)
            {
                Item item = gear as Item;

                //check for existing dead characters
                if (item.IsUsableOnDeadCharacter != true ||	(item.IsUsableOnDeadCharacter == true && players.Find(delegate(CombatantPlayer player) { return player.IsDeadOrDying == true; }) != null))
                {
                    ActionText = String.Format("Using {0}", item.Name);
                    CombatEngine.HighlightedCombatant.CombatAction = new ItemCombatAction(CombatEngine.HighlightedCombatant, item);
                    
                    if (item.IsOffensive == true)
                        CombatEngine.HighlightedCombatant.CombatAction.Target = CombatEngine.FirstEnemyTarget;
                    else
                        CombatEngine.HighlightedCombatant.CombatAction.Target = CombatEngine.HighlightedCombatant;
                }
            }
        }
        #endregion

        #region DrawSkillSelection
        /// <summary>
        /// Shows a five-row window over the combined skill list, with energy costs 260 pixels to
        /// the right of the names. Costs subtract the group decrease without truncating it and are
        /// clamped at 0. A row is orange when highlighted, otherwise red when its cost exceeds
        /// current Energy, otherwise white.
        /// </summary>
        private void DrawSkillSelection(Vector2 position)
        {
            //variables
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            int i = 0; //position in skills list

            //draw items
            spriteBatch.Draw(skillMenuTexture, position, Color.White);

            position.X += 10;
            position.Y += 7;

            //set i based on the skill list position
            CombatantPlayer player = CombatEngine.HighlightedCombatant as CombatantPlayer;
            // The panel background is drawn before this check, so a highlighted combatant who is
            // not a player shows an empty panel.
            if (player == null)
                return;

            //determine if Group skill cost decrease is in effect
            float costDecrease = 0;
            foreach (CombatantPlayer combatantPlayer in CombatEngine.Players)
                costDecrease += combatantPlayer.Player.CharacterSkillTree.GroupENCostDecrease;

            // Near the end of a list longer than five entries, the window is pinned to the last
            // five. Otherwise it starts at the highlight minus 3, never below 0, which keeps the
            // highlight on the fourth row. Example: with 8 entries, highlight 5 gives rows 2–6,
            // highlight 6 pins to rows 3–7, and highlight 7 sits on the last row.
            if ((player.Character.Skills.Count + player.Player.CharacterSkillTree.SpecialSkills.Count) <= (SkillMenuHighlightedEntry + 2) && (player.Character.Skills.Count) + (player.Player.CharacterSkillTree.SpecialSkills.Count) > 5)
                i = player.Character.Skills.Count + player.Player.CharacterSkillTree.SpecialSkills.Count - 5;
            else
            {
                if (SkillMenuHighlightedEntry - 5 + 2 > 0)
                    i = SkillMenuHighlightedEntry - 5 + 2;
                else
                    i = 0;
            }

            //draw font to screen with highlight parameters
            for (int j = 0; j < 5; j++)
            {
                // Rows come from the character's skills first, then from the special skills,
                // offset by the skill count.
                if (CombatEngine.HighlightedCombatant.Character.Skills.Count - 1 >= i + j)
                {
                    if (i + j == SkillMenuHighlightedEntry)
                    {
                        spriteBatch.DrawString(Fonts.DescriptionFont, player.Player.Skills[(i) + j].Name.ToString(), position, Color.Orange);
                        spriteBatch.DrawString(Fonts.DescriptionFont, Math.Max(player.Player.Skills[(i) + j].EnergyCost - costDecrease, 0).ToString(), new Vector2(position.X + 260, position.Y), Color.Orange);
                    }
                    else
                    {
                        spriteBatch.DrawString(Fonts.DescriptionFont, player.Player.Skills[(i) + j].Name.ToString(), position, Math.Max(player.Player.Skills[(i) + j].EnergyCost - costDecrease, 0) > player.Statistics.Energy ? Color.Red : Color.White);
                        spriteBatch.DrawString(Fonts.DescriptionFont, Math.Max(player.Player.Skills[(i) + j].EnergyCost - costDecrease, 0).ToString(), new Vector2(position.X + 260, position.Y), Math.Max(player.Player.Skills[(i) + j].EnergyCost - costDecrease, 0) > player.Statistics.Energy ? Color.Red : Color.White);
                    }
                }
                else if (player.Player.CharacterSkillTree.SpecialSkills.Count - 1 >= i + j - player.Player.Skills.Count)
                {
                    if (i + j == SkillMenuHighlightedEntry)
                    {
                        spriteBatch.DrawString(Fonts.DescriptionFont, player.Player.CharacterSkillTree.SpecialSkills[(i) + j - player.Character.Skills.Count].Skill.Name.ToString(), position, Color.Orange);
                        spriteBatch.DrawString(Fonts.DescriptionFont, Math.Max(player.Player.CharacterSkillTree.SpecialSkills[(i) + j - player.Character.Skills.Count].Skill.EnergyCost - costDecrease, 0).ToString(), new Vector2(position.X + 260, position.Y), Color.Orange);
                    }
                    else
                    {
                        spriteBatch.DrawString(Fonts.DescriptionFont, player.Player.CharacterSkillTree.SpecialSkills[(i) + j - player.Character.Skills.Count].Skill.Name.ToString(), position, Math.Max(player.Player.CharacterSkillTree.SpecialSkills[(i) + j - player.Character.Skills.Count].Skill.EnergyCost - costDecrease, 0) > player.Statistics.Energy ? Color.Red : Color.White);
                        spriteBatch.DrawString(Fonts.DescriptionFont, Math.Max(player.Player.CharacterSkillTree.SpecialSkills[(i) + j - player.Character.Skills.Count].Skill.EnergyCost - costDecrease, 0).ToString(), new Vector2(position.X + 260, position.Y), Math.Max(player.Player.CharacterSkillTree.SpecialSkills[(i) + j - player.Character.Skills.Count].Skill.EnergyCost - costDecrease, 0) > player.Statistics.Energy ? Color.Red : Color.White);
                    }
                }
                // Rows are 25 pixels apart, and the position advances even when a row has nothing
                // to draw, which leaves a blank slot.
                position.Y += 25;
            }
        }
        #endregion

        #region DrawItemSelection
        private void DrawItemSelection(Vector2 position)
        {
            //variables
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            // i is the first inventory index shown in the eleven-row window. The highlight sits on
            // the tenth row, and the window pins to the last eleven entries near the end. Example:
            // with 15 items, highlight 10 shows rows 1–11 and highlight 13 shows rows 4–14.
            int i=0; //position in item list

            //draw items
            spriteBatch.Draw(itemMenuTexture, position, Color.White);

            position.X += 10;
            position.Y += 7;

            //set i based on the item list position
            if (Inventory.Count <= ((ItemMenuHighlightedEntry) + (2)) && Inventory.Count > 11)
                i = Inventory.Count - 11;
            else
            {
                if (((ItemMenuHighlightedEntry) - (11) + (2)) > 0)
                    i = ItemMenuHighlightedEntry - 11 + 2;
                else
                    i = 0;
            }

            //draw font to screen with highlight parameters
            for (int j = 0; j < 11; j++)
            {
                // Only rows that exist are drawn, and the position advances by 15 pixels only
                // after a drawn row. Each count is printed 350 pixels to the right with an "x"
                // prefix.
                if (Inventory.Count > (j) + (i))
                {
                    if (((j) + (i)) == ItemMenuHighlightedEntry)
                    {
                        spriteBatch.DrawString(Fonts.DescriptionFont, Inventory[(i) + j].Content.Name, position, Color.Orange);
                        spriteBatch.DrawString(Fonts.DescriptionFont, "x" + Inventory[((i) + j)].Count, new Vector2(position.X + 350, position.Y), Color.Orange);
                        position.Y += 15;
                    }
                    else
                    {
                        spriteBatch.DrawString(Fonts.DescriptionFont, Inventory[((i) + j)].Content.Name, position, Color.White);
                        spriteBatch.DrawString(Fonts.DescriptionFont, "x" + Inventory[((i) + j)].Count, new Vector2(position.X + 350, position.Y), Color.White);
                        position.Y += 15;
                    }
                }
            }
        }
        #endregion

        #region DrawCombatActionsMenu
        /// <summary>
        /// The whole menu is a single texture per highlighted action, and a highlightedAction
        /// outside 0–3 draws nothing.
        /// </summary>
        private void DrawCombatActionsMenu(Vector2 position)
        {
            //variables
            SpriteBatch spriteBatch = screenManager.SpriteBatch;

            //draw menu action highlight picture
            switch (highlightedAction)
            {
                case 0:
                    spriteBatch.Draw(attackActionTexture, position, Color.White);
                    break;
                case 1:
                    spriteBatch.Draw(skillActionTexture, position, Color.White);
                    break;
                case 2:
                    spriteBatch.Draw(itemActionTexture, position, Color.White);
                    break;
                case 3:
                    spriteBatch.Draw(donothingActionTexture, position, Color.White);
                    break;
            }
        }
        #endregion
    }
}
