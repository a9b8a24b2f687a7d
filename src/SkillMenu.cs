/*
 * Shows each party member's skills in a tabbed menu, lets a skill that is usable from the menu be
 * aimed at one or more party members, and applies its hit effects to them. MultiMenu's
 * menuComponents has three slots: slot 0 is the tab strip, slot 1 is the highlighted player's
 * skill list, which is swapped in when a tab is highlighted, and slot 2 is the character select.
 * Slot 2 is filled only while the highlighted skill is usable from the menu and affordable. Entry
 * events drive all state: highlighting recomputes highlightedTargets, and selecting a character
 * applies the skill to every target, charging energy once if any target changed. Draw reads the
 * same state to show the description, costs, character panels and one cursor per target.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Builds on MultiMenu and uses its menuComponents, lockedComponents, activeComponent and
    /// switchToComponent, so the slot indexes 0, 1 and 2 used throughout must stay in step with the
    /// three-slot arrays made in the constructor.
    /// </summary>
    class SkillMenu : MultiMenu
    {
        #region Variables

        /// <summary>
        /// Drawn first in every Draw call, so it sits behind all menu textures and text.
        /// </summary>
        private Cutscene backgroundCutscene;
        /// <summary>
        /// Used only by DrawCharacterInfo; the other text in this class reads Fonts.DescriptionFont
        /// directly.
        /// </summary>
        private SpriteFont font = Fonts.DescriptionFont;

        private Texture2D skillMenuTexture;
        private Texture2D statFrameTexture;
        private Texture2D descriptionFrameTexture;
        private Texture2D titleTexture;
        private Texture2D miniCharacterTexture;

        /// <summary>
        /// Active and inactive tab images come in pairs per character, and LoadContent matches them
        /// to players by name.
        /// </summary>
        private Texture2D savionActiveTabTexture;
        private Texture2D savionInactiveTabTexture;
        private Texture2D ashleyActiveTabTexture;
        private Texture2D ashleyInactiveTabTexture;
        private Texture2D ritaActiveTabTexture;
        private Texture2D ritaInactiveTabTexture;
        private Texture2D drakeActiveTabTexture;
        private Texture2D drakeInactiveTabTexture;
        private Texture2D delithActiveTabTexture;
        private Texture2D delithInactiveTabTexture;
        private Texture2D cursorTexture;

        /// <summary>
        /// Absolute screen positions in pixels for the fixed frame and title textures drawn in
        /// Draw.
        /// </summary>
        private static readonly Vector2 titlePosition = new Vector2(1000, 77);
        private static readonly Vector2 descriptionFramePosition = new Vector2(126, 460);
        private static readonly Vector2 statFramePosition = new Vector2(762, 133);
        private static readonly Vector2 skillMenuPosition = new Vector2(126, 133);
        private static readonly Vector2 skillMenuSize = new Vector2(638, 26);

        /// <summary>
        /// Tab i is placed at firstPlayerTabPosition + offsetToNextTab * i, so the third tab (i =
        /// 2) sits at (216, 2).
        /// </summary>
        private static readonly Vector2 firstPlayerTabPosition = new Vector2(2, 2);
        private static readonly Vector2 offsetToNextTab = new Vector2(107, 0);

        /// <summary>
        /// Position and size shared by every per-player skill list, because only one list occupies
        /// slot 1 at a time.
        /// </summary>
        private static readonly Vector2 skillListStartPosition = new Vector2(132, 163);
        private static readonly Vector2 skillListSize = new Vector2(528, 285);

        private static readonly Vector2 descriptionPosition = new Vector2(130, 485);
        /// <summary>
        /// Width and height of the box Fonts.DrawText fits the highlighted skill's description
        /// into.
        /// </summary>
        private static readonly int descriptionWidth = 626;
        private static readonly int descriptionHeight = 91;

        /// <summary>
        /// Character panel row i is drawn at this position plus miniCharacterOffset * i; the fifth
        /// row (i = 4) starts at Y = 134 + 4 * 96 = 518.
        /// </summary>
        private static readonly Vector2 miniCharacter1Position = new Vector2(787, 134);
        private static readonly Vector2 miniCharacterSize = new Vector2(359, 93);
        private static readonly Vector2 miniCharacterOffset = new Vector2(0, 96);
        private static readonly Vector2 miniCharactersSize = new Vector2(359, 479);
        /// <summary>
        /// Offsets inside one character panel, added to that row's top-left corner when drawing
        /// level, name, shield, health and energy.
        /// </summary>
        private static readonly Vector2 miniCharacterRelLevelPosition = new Vector2(265, -2);
        private static readonly Vector2 miniCharacterRelNamePosition = new Vector2(104, -2);
        private static readonly Vector2 miniCharacterRelSHPosition = new Vector2(129, 26);
        private static readonly Vector2 miniCharacterRelHPPosition = new Vector2(262, 26);
        private static readonly Vector2 miniCharacterRelENPosition = new Vector2(129, 42);

        /// <summary>
        /// Cursor for target index t is drawn at Y = 136 + t * 96, the same 96-pixel step the panel
        /// rows use.
        /// </summary>
        private static readonly Vector2 miniCharacter1CursorPosition = new Vector2(987, 136);

        /// <summary>
        /// One skill list per player, indexed like Session.Party.AllPlayersGet.
        /// </summary>
        private ScrollableListComponent[] playerComponents;
        /// <summary>
        /// A single shared instance; it is put into slot 2 only when the highlighted skill may be
        /// used and set back to null otherwise.
        /// </summary>
        private MenuComponent characterSelectComponent;
        private MenuEntry[] playerEntries;
        /// <summary>
        /// Entry k of playerComponents[i] was built from playerSkills[i][k], so the highlighted
        /// entry position can index this list directly.
        /// </summary>
        private List<Skill>[] playerSkills;
        /// <summary>
        /// The list belonging to the highlighted tab, set by tabHighlighted and read by
        /// highlightedSkill.
        /// </summary>
        private List<Skill> currentSkills;

        /// <summary>
        /// Indexes into Session.Party.AllPlayers; cleared and rebuilt by UpdateAdjacentTargets,
        /// applied by PlayerSelected and drawn as cursors by Draw.
        /// </summary>
        private List<int> highlightedTargets = new List<int>(4);

        #endregion Variables

        #region Initialization

        /// <summary>
        /// Needs Session.Party filled with at least one player, since playerEntries[0] is
        /// highlighted at the end.
        /// </summary>
        public SkillMenu(Cutscene backgroundCutscene)
        {
            this.backgroundCutscene = backgroundCutscene;

            // Slot 1 is filled by tabHighlighted and slot 2 by the skill handlers;
            // lockedComponents is sized to match.
            menuComponents = new MenuComponent[3];
            lockedComponents = new bool[3];

            // Top character selection
            menuComponents[0] = new HorizontalTabComponent();
            menuComponents[0].Position = skillMenuPosition;
            menuComponents[0].Size = skillMenuSize;

            // Mini character stats selection
            characterSelectComponent = new ListComponent(Fonts.DescriptionFont);
            characterSelectComponent.Position = miniCharacter1Position;
            characterSelectComponent.Size = miniCharactersSize;
            characterSelectComponent.Active = false;
            // The -1 start is cancelled by the Vector2.One added to each entry position, so a name
            // entry sits exactly at the name offset DrawCharacterInfo uses, while its mouse-over
            // box starts one pixel up and left of the panel.
            Vector2 relativePosition = new Vector2(-1, -1);
            // Entries are added in AllPlayers order, so the character select's highlighted
            // position is the same index PlayerSelected passes to AllPlayersGet.
            foreach (Player p in Session.Party.AllPlayers)
            {
                MenuEntry e = new MenuEntry(p.Name);
                e.Description = "";
                e.MouseOverPosition = relativePosition;
                e.MouseOverSize = miniCharacterSize;
                e.Position = relativePosition + miniCharacterRelNamePosition + Vector2.One;
                // Moving the selection between characters recomputes the target cursors; selecting
                // one applies the skill.
                e.Highlighted += new EventHandler<EventArgs>(UpdateAdjacentTargets);
                e.Selected += new EventHandler<EventArgs>(PlayerSelected);
                characterSelectComponent.AddToMenuEntries(e);

                relativePosition += miniCharacterOffset;
            }

            // Disable the character select at start.
            menuComponents[2] = null;

            // Skill list per character
            int playerCount = Session.Party.AllPlayersCount;
            // The three arrays share the party index, and the tab strip gets its entries in the
            // same order.
            playerComponents = new ScrollableListComponent[playerCount];
            playerEntries = new MenuEntry[playerCount];
            playerSkills = new List<Skill>[playerCount];

            for (int i = 0; i < playerCount; i++)
            {
                // Skill list
                ScrollableListComponent component = new ScrollableListComponent(Fonts.DescriptionFont);
                component.Position = skillListStartPosition;
                component.Size = skillListSize;
                component.Active = false;
                playerComponents[i] = component;

                // Character selection tabs
                MenuEntry entry = new MenuEntry("");
                // The tab entry carries no text; LoadContent gives it textures for its normal and
                // selected states.
                entry.Description = "";
                entry.Highlighted += new EventHandler<EventArgs>(tabHighlighted);
                entry.Selected += new EventHandler<EventArgs>(tabSelected);
                entry.Position = firstPlayerTabPosition + offsetToNextTab * i;
                playerEntries[i] = entry;
                menuComponents[0].AddToMenuEntries(entry);

                // Lists of skills
                playerSkills[i] = new List<Skill>();
                // Skills are ordered usable-from-menu first, then the other non-null skills, then
                // the skill tree's special skills.
                playerSkills[i].AddRange(XboxListHelper<Skill>.FindAll(Session.Party.AllPlayersGet(i).Skills, skill => skill != null && skill.IsUsableFromMenu));
                List<Skill> disabledSkills = new List<Skill>();
                disabledSkills.AddRange(XboxListHelper<Skill>.FindAll(Session.Party.AllPlayersGet(i).Skills, skill => skill != null && !skill.IsUsableFromMenu));
                playerSkills[i].AddRange(disabledSkills);

                // Special skills get handlers by their own IsUsableFromMenu flag when
                // fillMenuComponent builds the entries.
                foreach (SpecialSkill s in Session.Party.AllPlayersGet(i).CharacterSkillTree.SpecialSkills)
                    playerSkills[i].Add(s.Skill);

                fillMenuComponent(component, playerSkills[i]);
            }

            // Start at the first tab
            playerEntries[0].OnHighlightEntry();
            // The highlight call above runs tabHighlighted, which puts player 0's list into slot 1
            // before focus moves to slot 0.
            switchToComponent(0, false);
        }

        /// <summary>
        /// Rebuilds the component from the list, stacking one entry per skill a line apart. The
        /// energy cost goes into ShortDescription for Draw to right-align. Only usable skills get a
        /// Selected handler, so selecting any other skill does nothing here.
        /// </summary>
        private void fillMenuComponent(MenuComponent component, List<Skill> list)
        {
            Vector2 offset = Vector2.Zero;
            component.Clear();
            foreach (Skill s in list)
            {
                MenuEntry e = new MenuEntry(s.Name);
                e.Description = s.Description;
                e.ShortDescription = ENCost(s).ToString();
                e.Position = offset;
                // The mouse-over width is fixed at 527 pixels regardless of the name's length, so
                // the whole row responds.
                e.MouseOverSize = new Vector2(527, Fonts.DescriptionFont.LineSpacing);
                if (s.IsUsableFromMenu)
                {
                    e.Highlighted += new EventHandler<EventArgs>(UsableFromMenuSkillHighlighted);
                    e.Selected += new EventHandler<EventArgs>(UsableFromMenuSkillSelected);
                }
                else
                {
                    e.Highlighted += new EventHandler<EventArgs>(OtherSkillHighlighted);
                }
                component.AddToMenuEntries(e);
                // The entry steps come from the component's font, while the mouse-over height
                // above comes from Fonts.DescriptionFont; both are that same font because the
                // constructor builds every list with it.
                offset.Y += component.Font.LineSpacing;
            }
        }

        /// <summary>
        /// Must run after the constructor, since it writes textures into playerEntries;
        /// base.LoadContent is called once these are set.
        /// </summary>
        public override void LoadContent()
        {
            ContentManager Content = Session.MenuContent;

            miniCharacterTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\mini_character", Content));
            statFrameTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\Stat_Frame", Content));
            skillMenuTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\skill_menu\\skill_menu", Content));
            titleTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\Skill_menu\\skills", Content));
            descriptionFrameTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\skill_menu\\description_frame", Content));

            savionActiveTabTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\skill_menu\\savion_active", Content));
            savionInactiveTabTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\skill_menu\\savion_inactive", Content));
            ashleyActiveTabTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\skill_menu\\ashley_active", Content));
            ashleyInactiveTabTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\skill_menu\\ashley_inactive", Content));
            ritaActiveTabTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\skill_menu\\rita_active", Content));
            ritaInactiveTabTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\skill_menu\\rita_inactive", Content));
            drakeActiveTabTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\skill_menu\\drake_active", Content));
            drakeInactiveTabTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\skill_menu\\drake_inactive", Content));
            delithActiveTabTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\skill_menu\\delith_active", Content));
            delithInactiveTabTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\skill_menu\\delith_inactive", Content));
            cursorTexture = Content.Load<Texture2D>(Localization.GetLocalizedAssetName("Textures\\Menus\\cursor", Content));

            for (int i = 0; i < Session.Party.AllPlayersCount; i++)
            {
                // A player whose name matches none of these cases is given no tab textures here.
                switch (Session.Party.AllPlayersGet(i).Name)
                {
                    case "Savion": playerEntries[i].Texture = savionInactiveTabTexture;
                        playerEntries[i].TextureSelected = savionActiveTabTexture;
                        break;
                    case "Ashley": playerEntries[i].Texture = ashleyInactiveTabTexture;
                        playerEntries[i].TextureSelected = ashleyActiveTabTexture;
                        break;
                    case "Rita": playerEntries[i].Texture = ritaInactiveTabTexture;
                        playerEntries[i].TextureSelected = ritaActiveTabTexture;
                        break;
                    case "Drake": playerEntries[i].Texture = drakeInactiveTabTexture;
                        playerEntries[i].TextureSelected = drakeActiveTabTexture;
                        break;
                    case "Delith": playerEntries[i].Texture = delithInactiveTabTexture;
                        playerEntries[i].TextureSelected = delithActiveTabTexture;
                        break;
                }
            }

            base.LoadContent();
        }

        #endregion Initialization

        #region Update / Draw

        /// <summary>
        /// Adds nothing yet; all input handling happens in MultiMenu and the entry events.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        #endregion Update / Draw

        #region Tab functionality

        /// <summary>
        /// Takes the tab index from slot 0, puts that player's list into slot 1 and removes the
        /// character select, so a new tab always starts without targets.
        /// </summary>
        private void tabHighlighted(object sender, EventArgs e)
        {
            int index = menuComponents[0].HighlightedEntryPosition;
            // Activate the skill list
            menuComponents[1] = playerComponents[index];
            // Disable the character select
            menuComponents[2] = null;

            currentSkills = playerSkills[index];

            // On tab swap, update the target list
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }

        /// <summary>
        /// Moves focus from the tab strip into the highlighted player's skill list.
        /// </summary>
        private void tabSelected(object sender, EventArgs e)
        {
            switchToComponent(1, true);
        }

        #endregion Tab functionality

        #region Skill list functionality

        /// <summary>
        /// Offers the character select only when the highlighted player's energy covers the skill's
        /// cost. For example, with Energy 12 the select appears for an ENCost of 10 but not for 15.
        /// Either lookup returning null ends the handler with an ArgumentNullException.
        /// </summary>
        private void UsableFromMenuSkillHighlighted(object sender, EventArgs e)
        {
            Player playerUsingSkill = Session.Party.AllPlayersGet(menuComponents[0].HighlightedEntryPosition);
            Skill skill = highlightedSkill;        // Assured non-null, because the Component only sends this event when there's a skill to be highlighted.

            if (playerUsingSkill == null) throw new ArgumentNullException("playerUsingSkill");
            if (skill == null) throw new ArgumentNullException("skill");

            if (playerUsingSkill.CurrentStatistics.Energy >= ENCost(skill))
            {
                // Only activate the character select when there's enough energy
                // (quote: "Spells that cannot be cast because the character lacks energy are not selectable at all...") 
                menuComponents[2] = characterSelectComponent;
            }
            else
            {
                menuComponents[2] = null;
            }
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }

        /// <summary>
        /// Uses the same energy check as the highlight handler, and also moves focus into the
        /// character select; when energy is short, focus stays on the list.
        /// </summary>
        private void UsableFromMenuSkillSelected(object sender, EventArgs e)
        {
            Player playerUsingSkill = Session.Party.AllPlayersGet(menuComponents[0].HighlightedEntryPosition);
            Skill skill = highlightedSkill;        // Assured non-null, because the Component only sends this event when there's a skill to be highlighted.

            if (playerUsingSkill == null) throw new ArgumentNullException("playerUsingSkill");
            if (skill == null) throw new ArgumentNullException("skill");

            if (playerUsingSkill.CurrentStatistics.Energy >= ENCost(skill))
            {
                // Only activate the character select when there's enough energy
                // (quote: "Spells that cannot be cast because the character lacks energy are not selectable at all...") 
                menuComponents[2] = characterSelectComponent;
                switchToComponent(2, true);
            }
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }

        /// <summary>
        /// Skills not usable from the menu never open the character select, and their cursors are
        /// cleared.
        /// </summary>
        private void OtherSkillHighlighted(object sender, EventArgs e)
        {
            menuComponents[2] = null;
            UpdateAdjacentTargets(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns null when slot 1's highlighted position is outside currentSkills or the skill
        /// there is not usable from the menu, so a non-null result is always a usable skill.
        /// </summary>
        private Skill highlightedSkill
        {
            get
            {
                int index = menuComponents[1].HighlightedEntryPosition;
                if (index < 0 || index >= currentSkills.Count) return null;
                if (currentSkills[index].IsUsableFromMenu)
                    return currentSkills[index];
                else
                    return null;
            }
        }

        /// <summary>
        /// Clears first so stale cursors vanish even on the early return. The highlighted character
        /// is the main target, and up to AdjacentTargets more are added by trying offsets +1, -1,
        /// +2, -2 and so on around it, skipping offsets outside the party. With five players,
        /// target 2 and two adjacent gives {2, 3, 1}; target 0 gives {0, 1, 2}, because -1 is
        /// skipped.
        /// </summary>
        private void UpdateAdjacentTargets(object sender, EventArgs e)
        {
            highlightedTargets.Clear();
            Skill skill = highlightedSkill;
            if (skill == null || menuComponents[2] == null) return;

            highlightedTargets.Add(menuComponents[2].HighlightedEntryPosition);
            if (skill.AdjacentTargets > 0)
            {
                int start = menuComponents[2].HighlightedEntryPosition;
                int step = 1;
                int adjacentSteps = skill.AdjacentTargets;
                // remaining counts the other party members, so the loop stops once all of them are
                // added even if AdjacentTargets is larger.
                int remaining = Session.Party.AllPlayersCount - 1;

                while (adjacentSteps > 0 && remaining > 0)
                {
                    if (start + step < Session.Party.AllPlayersCount && start + step >= 0)
                    {
                        highlightedTargets.Add(start + step);
                        adjacentSteps--;
                        remaining--;
                    }

                    // Flips the sign after a positive step and widens it by one after a negative
                    // step: 1, -1, 2, -2, 3.
                    if (step > 0)
                        step *= -1;
                    else
                        step = (step * -1) + 1;
                }
            }
        }

        /// <summary>
        /// Applies the skill to each highlighted target. The |= keeps success true once any target
        /// changed while still processing the rest. Energy is charged once per selection, whatever
        /// the number of targets, and only if at least one target was affected.
        /// </summary>
        private void PlayerSelected(object sender, EventArgs e)
        {
            Skill skill = highlightedSkill;
            bool success = false;
            Player playerUsingSkill = Session.Party.AllPlayersGet(menuComponents[0].HighlightedEntryPosition);
            if (playerUsingSkill == null) throw new ArgumentNullException("playerUsingSkill");

            foreach (int target in highlightedTargets)
            {
                Player player = Session.Party.AllPlayersGet(target);
                if (player != null)
                {
                    success |= UseSkillOnPlayer(player, playerUsingSkill, skill);
                }
            }
            if (!success) return;

            // The cost is taken through the caster's StatisticsModifiers, and the next check reads
            // the result through CurrentStatistics.
            playerUsingSkill.StatisticsModifiers.Energy -= ENCost(skill);

            // When too little energy is left for another cast, focus returns to the skill list and
            // the character select is removed.
            if (playerUsingSkill.CurrentStatistics.Energy < ENCost(skill))
            {
                // Deactivate the character select
                switchToComponent(1, false);
                menuComponents[2] = null;
            }
        }

        /// <summary>
        /// Sums one modifier per hit effect, each scaled by the caster's statistic chosen by
        /// UseAttribute, adds the sum to the target's modifiers and returns whether the target's
        /// current statistics changed. Setting skill.Level to the caster's level changes the shared
        /// Skill object before the ranges are drawn.
        /// </summary>
        public static bool UseSkillOnPlayer(Player player, Player playerUsingSkill, Skill skill)
        {
            // Read before any modifier is added, for the comparison at the end.
            StatisticsValue playerStats = player.CurrentStatistics;
            StatisticsValue statisticsModifiersTotal = StatisticsValue.Zero;

            skill.Level = playerUsingSkill.CharacterLevel;
            foreach (HitEffect effect in skill.HitEffectList)
            {
                // A fresh Random is created for each hit effect to draw a value from its range.
                StatisticsValue modifier = effect.TargetEffectRange.GenerateFloatValue(new Random());
                modifier.ApplyMaximum(StatisticsValue.Zero);

                // Attack scales by Strength for melee skills and by Agility otherwise; None leaves
                // the drawn value unscaled. A drawn 0.5 scaled by Intelligence 40 adds 20.
                switch (skill.UseAttribute)
                {
                    case SkillStatistics.None:
                        break;
                    case SkillStatistics.Attack:
                        if (skill.IsMeleeAttack)
                            modifier *= playerUsingSkill.CurrentStatistics.Strength;
                        else
                            modifier *= playerUsingSkill.CurrentStatistics.Agility;
                        break;
                    case SkillStatistics.Shield:
                        modifier *= playerUsingSkill.CurrentStatistics.Shield;
                        break;
                    case SkillStatistics.HealthPoints:
                        modifier *= playerUsingSkill.CurrentStatistics.HealthPoints;
                        break;
                    case SkillStatistics.Energy:
                        modifier *= playerUsingSkill.CurrentStatistics.Energy;
                        break;
                    case SkillStatistics.Strength:
                        modifier *= playerUsingSkill.CurrentStatistics.Strength;
                        break;
                    case SkillStatistics.Armor:
                        modifier *= playerUsingSkill.CurrentStatistics.Armor;
                        break;
                    case SkillStatistics.Intelligence:
                        modifier *= playerUsingSkill.CurrentStatistics.Intelligence;
                        break;
                    case SkillStatistics.Crit:
                        modifier *= playerUsingSkill.CurrentStatistics.Crit;
                        break;
                    case SkillStatistics.Evasion:
                        modifier *= playerUsingSkill.CurrentStatistics.Evasion;
                        break;
                    case SkillStatistics.Initiative:
                        modifier *= playerUsingSkill.CurrentStatistics.Initiative;
                        break;
                    case SkillStatistics.Agility:
                        modifier *= playerUsingSkill.CurrentStatistics.Agility;
                        break;
                    case SkillStatistics.Deflectors:
                        modifier *= playerUsingSkill.CurrentStatistics.Deflectors;
                        break;
                }

                statisticsModifiersTotal += modifier;
            }

            // when the character's still alive, but won't be affected by the skill (usable on dead char) then skip the skill.
            if (skill.IsUsableOnDeadCharacter && playerStats.HealthPoints > 0)
                return false;

            // when the character's dead, but won't be affected by the skill (usable on live char) then skip the skill.
            if (!skill.IsUsableOnDeadCharacter && !(playerStats.HealthPoints > 0))
                return false;

            // The alive/dead checks above run after the values are drawn, so a skipped target
            // still uses those draws but receives nothing.
            player.StatisticsModifiers += statisticsModifiersTotal;
            // Keeps no statistic modifier below zero after the skill is added.
            player.StatisticsModifiers.ApplyMinimum(StatisticsValue.Zero);

            // An unchanged target returns false, which is how PlayerSelected avoids charging
            // energy when the skill had no effect on anyone.
            if (playerStats.Equals(player.CurrentStatistics))
                return false;

            return true;
        }
        #endregion Skill list functionality

        #region Character select functionality

        /// <summary>
        /// Subtracts the summed GroupENCostDecrease of every party member, active or not, and the
        /// int cast truncates. A cost of 20 with decreases of 1.5 and 2.25 gives 16.25, returned as
        /// 16. The same value is shown in the list and charged in PlayerSelected.
        /// </summary>
        public static int ENCost(Skill skill)
        {
            float extraCostDecrease = 0f;
            foreach (Player p in Session.Party.AllPlayers)
            {
                extraCostDecrease += p.CharacterSkillTree.GroupENCostDecrease;
            }
            return (int)(skill.EnergyCost - extraCostDecrease);
        }

        #endregion Character select functionality

        #region Drawing

        /// <summary>
        /// Draws the background, frames, description, cost column, character panels and target
        /// cursors in one sprite batch, then ends it before base.Draw.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin();

            CutsceneEngine.Draw(backgroundCutscene, spriteBatch, gameTime);

            spriteBatch.Draw(skillMenuTexture, skillMenuPosition, Color.White);
            spriteBatch.Draw(statFrameTexture, statFramePosition, Color.White);
            spriteBatch.Draw(descriptionFrameTexture, descriptionFramePosition, Color.White);
            spriteBatch.Draw(titleTexture, titlePosition, Color.White);

            // The description shows only once focus has left the tab strip and slot 1 has a
            // highlighted entry.
            if (activeComponent >= 1 && menuComponents[1].HighlightedMenuEntry != null)
                Fonts.DrawText(menuComponents[1].HighlightedMenuEntry.Description, spriteBatch, Fonts.DescriptionFont, Color.White, descriptionPosition, descriptionWidth, descriptionHeight);

            // Right-aligns each cost to 524 pixels from the list's left edge: a cost 30 pixels
            // wide starts at X 494 inside the list.
            foreach (MenuEntry e in menuComponents[1].MenuEntries)
            {
                spriteBatch.DrawString(Fonts.DescriptionFont, e.ShortDescription, menuComponents[1].Position + e.Position
                    + new Vector2(524 - Fonts.DescriptionFont.MeasureString(e.ShortDescription).X, 0), Color.White);
            }

            int count = 0;
            Vector2 position = miniCharacter1Position;
            foreach (Player activePlayer in Session.Party.ActivePlayers)
            {
                DrawCharacterInfo(position, activePlayer);
                position += miniCharacterOffset;
                count++;
            }
            foreach (Player inactivePlayer in Session.Party.InactivePlayers)
            {
                // Inactive players fill rows after the active ones until Party.MaxMembers panels
                // have been drawn.
                if (count >= Party.MaxMembers) break;
                DrawCharacterInfo(position, inactivePlayer);
                position += miniCharacterOffset;
                count++;
            }

            foreach (int target in highlightedTargets)
            {
                // The cursor row comes from the target's AllPlayers index times the 96-pixel row
                // step.
                Vector2 offset = new Vector2(0, target * miniCharacterOffset.Y);
                spriteBatch.Draw(cursorTexture, miniCharacter1CursorPosition + offset, Color.White);
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws one panel at the given top-left corner: frame, level, name, current/base shield,
        /// energy and health rounded to whole numbers, and the portrait scaled into 91 by 91
        /// pixels, two pixels inside the frame. Health is drawn in red only when it is exactly
        /// zero.
        /// </summary>
        private void DrawCharacterInfo(Vector2 position, Player player)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Draw(miniCharacterTexture, position, Color.White);
            spriteBatch.DrawString(font, player.CharacterLevel.ToString(), position + miniCharacterRelLevelPosition, Color.White);
            spriteBatch.DrawString(font, Math.Round(player.CurrentStatistics.Shield) + "/" + Math.Round(player.CharacterStatistics.Shield),
                position + miniCharacterRelSHPosition, Color.White);
            spriteBatch.DrawString(font, Math.Round(player.CurrentStatistics.Energy) + "/" + Math.Round(player.CharacterStatistics.Energy),
                position + miniCharacterRelENPosition, Color.White);
            spriteBatch.DrawString(font, Math.Round(player.CurrentStatistics.HealthPoints) + "/" + Math.Round(player.CharacterStatistics.HealthPoints),
                position + miniCharacterRelHPPosition, (player.CurrentStatistics.HealthPoints == 0) ? Color.Red : Color.White);
            spriteBatch.DrawString(font, player.Name, position + miniCharacterRelNamePosition, Color.White);
            spriteBatch.Draw(player.MenuPortraitTexture, new Rectangle(Convert.ToInt32(position.X + 2), Convert.ToInt32(position.Y + 2), 91, 91),
                Color.White);
        }

        #endregion Drawing
    }
}
