/*
 * Shows and edits one party member's skill tree as a menu screen, with each tier drawn as a row: a
 * name entry followed by one diamond entry per skill entry. Points are first held as pending
 * counts per tier in SkillPointsSpent. Selecting a diamond sets how many inactive entries of that
 * tier the pending points cover, and highlighting one previews what the remaining points can
 * reach. Update redraws every row from the tree and the pending counts each time it runs.
 * LoadContent must run before the rows are built, because row layout reads texture widths, and
 * pending counts reach the tree only when switching players or leaving the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AphelionData;
using Action = AphelionData.Action;

namespace Aphelion
{
    class AbilityMenu : MultiMenu
    {
        #region membervariables
        //background image
        private Cutscene backgroundCutscene;
        //the list panel with lines and bullet points
        private Texture2D abilitiesListTexture;
        //box on the right for the description
        private Texture2D abilitiesDescriptionTexture;
        //title of the menu screen that goes in the top right
        private Texture2D titleTexture;
        //textures for the diamonds in each tier (active, inactive or highlighted)
        private Texture2D[] abilityActiveTextures;
        /// <summary>
        /// Shown for inactive entries that pending points do not cover. Every diamond array is
        /// indexed by position in the row and clamped to its last element, so a sixth or later
        /// entry reuses the fifth texture.
        /// </summary>
        private Texture2D[] abilityInactiveTextures;
        /// <summary>
        /// Used only by the highlight preview, for inactive entries up to the highlighted one that
        /// the available points cannot pay for.
        /// </summary>
        private Texture2D[] abilitySelectedTextures;
        /// <summary>
        /// These skill variants replace the plain sets whenever the skill entry has a non-empty
        /// SkillGivenName.
        /// </summary>
        private Texture2D[] abilityActiveSkillTextures;
        private Texture2D[] abilityInactiveSkillTextures;
        private Texture2D[] abilitySelectedSkillTextures;
        //this is a string shown at the side of the screen
        private string SkillDescription = "";
        //the rows on the screen with diamonds on each
        private List<SkillMenuEntry> TierSkillMenuEntries = new List<SkillMenuEntry>();
        /// <summary>
        /// Pixel positions of the panels drawn in Draw; the description text is placed relative to
        /// abilitiesDescriptionPosition.
        /// </summary>
        private static readonly Vector2 titlePosition = new Vector2(1000.0f, 77.0f);
        private static readonly Vector2 abilitiesListPosition = new Vector2(124.0f, 135.0f);
        private static readonly Vector2 abilitiesDescriptionPosition = new Vector2(562.0f, 139.0f);
        //tab on the right
        private static readonly Vector2 rightTabPosition = new Vector2(1127.0f, 601.0f);
        //tab on the left
        private static readonly Vector2 leftTabPosition = new Vector2(123.0f, 601.0f);

        /// <summary>
        /// The player whose tree is shown; initialize replaces it when switching players.
        /// </summary>
        private Player player;
        /// <summary>
        /// Points neither activated nor pending: floor(level / 3) minus activated entries minus
        /// every pending count, kept current by RecalculateAvailableSkillPoints.
        /// </summary>
        private int SkillPointsAvailable;
        /// <summary>
        /// Pending points per tier, indexed like the player's SkillTiers; a count of n covers the
        /// first n inactive entries of that tier, left to right, until ApplyChanges commits it.
        /// </summary>
        private int[] SkillPointsSpent;
        /// <summary>
        /// These tabs live in mouseOnlyComponent rather than the grid, and selecting one switches
        /// to the previous or next player.
        /// </summary>
        private MenuEntry leftTabEntry;
        private MenuEntry rightTabEntry;
        #endregion
        /// <summary>
        /// show the description of the highlighted entry
        /// and preview which inactive entries up to it the available points can pay for
        /// </summary>
        private void skillEntryHighlighted(object sender, EventArgs e)
        {
            // SkillTierID.X is the tier index and Y the entry index within that tier, or -1 for
            // the tier's name entry.
            if (((SkillTierBoxEntry)sender).SkillTierID.Y >= 0)
            {
                //set the description on the right
                SkillDescription = player.CharacterSkillTree.SkillTiers[(int)((SkillTierBoxEntry)sender).SkillTierID.X].SkillEntries[(int)((SkillTierBoxEntry)sender).SkillTierID.Y].Description;
                //set the name (on the left) colour to orange
                TierSkillMenuEntries[(int)((SkillTierBoxEntry)sender).SkillTierID.X].MenuEntries[0].TextColor = Color.Orange;
                // Only an inactive entry gets a preview. The textures set below last until
                // UpdateSkillMenuEntry next redraws this row, which also turns the orange name
                // back to white.
                if (!(player.CharacterSkillTree.SkillTiers[(int)((SkillTierBoxEntry)sender).SkillTierID.X].SkillEntries[(int)((SkillTierBoxEntry)sender).SkillTierID.Y].Active))
                {
                    // SkillIndex counts inactive entries that would need new points, while
                    // SkillSpentCount first skips the inactive entries already covered by the
                    // tier's pending points.
                    int SkillIndex = 0;
                    int SkillSpentCount = SkillPointsSpent[(int)((SkillTierBoxEntry)sender).SkillTierID.X];

                    // Example: pending 1, available 1, entry 0 active, entries 1 to 3 inactive,
                    // entry 3 highlighted. Entry 1 is covered by the pending point, entry 2
                    // becomes SkillIndex 1 and shows active, and entry 3 becomes SkillIndex 2 and
                    // shows the selected texture.
                    for (int SkillEntryIndex = 0; SkillEntryIndex < ((int)((SkillTierBoxEntry)sender).SkillTierID.Y + 1); SkillEntryIndex++)
                    {
                        if (!(player.CharacterSkillTree.SkillTiers[(int)((SkillTierBoxEntry)sender).SkillTierID.X].SkillEntries[SkillEntryIndex].Active))
                        {
                            if (SkillSpentCount == 0)
                            {
                                SkillIndex++;
                                // Affordable entries look active; the rest up to the highlighted
                                // one take the selected texture instead.
                                if (SkillIndex <= SkillPointsAvailable)
                                {
                                    if (String.IsNullOrEmpty(player.CharacterSkillTree.SkillTiers[(int)((SkillTierBoxEntry)sender).SkillTierID.X].SkillEntries[SkillEntryIndex].SkillGivenName))
                                    {
                                        // The menu entry index is SkillEntryIndex + 1 because
                                        // index 0 of every row is the tier name entry.
                                        TierSkillMenuEntries[(int)((SkillTierBoxEntry)sender).SkillTierID.X].MenuEntries[SkillEntryIndex + 1].Texture = abilityActiveTextures[Math.Min(SkillEntryIndex, abilityActiveTextures.Length - 1)];
                                        TierSkillMenuEntries[(int)((SkillTierBoxEntry)sender).SkillTierID.X].MenuEntries[SkillEntryIndex + 1].TextureSelected = abilityActiveTextures[Math.Min(SkillEntryIndex, abilityActiveTextures.Length - 1)];
                                    }
                                    else
                                    {
                                        TierSkillMenuEntries[(int)((SkillTierBoxEntry)sender).SkillTierID.X].MenuEntries[SkillEntryIndex + 1].Texture = abilityActiveSkillTextures[Math.Min(SkillEntryIndex, abilityActiveSkillTextures.Length - 1)];
                                        TierSkillMenuEntries[(int)((SkillTierBoxEntry)sender).SkillTierID.X].MenuEntries[SkillEntryIndex + 1].TextureSelected = abilityActiveSkillTextures[Math.Min(SkillEntryIndex, abilityActiveSkillTextures.Length - 1)];
                                    }
                                }
                                else
                                {
                                    if (String.IsNullOrEmpty(player.CharacterSkillTree.SkillTiers[(int)((SkillTierBoxEntry)sender).SkillTierID.X].SkillEntries[SkillEntryIndex].SkillGivenName))
                                    {
                                        TierSkillMenuEntries[(int)((SkillTierBoxEntry)sender).SkillTierID.X].MenuEntries[SkillEntryIndex + 1].Texture = abilitySelectedTextures[Math.Min(SkillEntryIndex, abilitySelectedTextures.Length - 1)];
                                        TierSkillMenuEntries[(int)((SkillTierBoxEntry)sender).SkillTierID.X].MenuEntries[SkillEntryIndex + 1].TextureSelected = abilitySelectedTextures[Math.Min(SkillEntryIndex, abilitySelectedTextures.Length - 1)];
                                    }
                                    else
                                    {
                                        TierSkillMenuEntries[(int)((SkillTierBoxEntry)sender).SkillTierID.X].MenuEntries[SkillEntryIndex + 1].Texture = abilitySelectedSkillTextures[Math.Min(SkillEntryIndex, abilitySelectedSkillTextures.Length - 1)];
                                        TierSkillMenuEntries[(int)((SkillTierBoxEntry)sender).SkillTierID.X].MenuEntries[SkillEntryIndex + 1].TextureSelected = abilitySelectedSkillTextures[Math.Min(SkillEntryIndex, abilitySelectedSkillTextures.Length - 1)];
                                    }
                                }                                
                            }

                            // Covered entries are skipped rather than counted, each one using up
                            // one pending point.
                            if (SkillSpentCount > 0)
                            {
                                SkillSpentCount--;
                            }
                        }
                    }
                }
            }
            else
            {
                // The name entry shows the tier's own description instead of an entry's.
                SkillDescription = player.CharacterSkillTree.SkillTiers[(int)((SkillTierBoxEntry)sender).SkillTierID.X].Description;
            }
        }
        /// <summary>
        /// spend (or take back) points in the tier up to the selected entry
        /// </summary>
        private void skillEntrySelected(object sender, EventArgs e)
        {
            // In initializeSkillMenuEntry only diamond entries subscribe to Selected; a Y of -1
            // just clears the description.
            if (((SkillTierBoxEntry)sender).SkillTierID.Y > -1)
            {
                SkillDescription = player.CharacterSkillTree.SkillTiers[(int)((SkillTierBoxEntry)sender).SkillTierID.X].SkillEntries[(int)((SkillTierBoxEntry)sender).SkillTierID.Y].Description;
                if (!(player.CharacterSkillTree.SkillTiers[(int)((SkillTierBoxEntry)sender).SkillTierID.X].SkillEntries[(int)((SkillTierBoxEntry)sender).SkillTierID.Y].Active))
                {
                    // Points needed to reach this entry: the number of inactive entries from the
                    // start of the tier up to and including it.
                    int SkillSpentCount = 0;
                    for (int SkillEntryIndex = 0; SkillEntryIndex < ((int)((SkillTierBoxEntry)sender).SkillTierID.Y + 1); SkillEntryIndex++)
                    {
                        if (!(player.CharacterSkillTree.SkillTiers[(int)((SkillTierBoxEntry)sender).SkillTierID.X].SkillEntries[SkillEntryIndex].Active))
                        {
                            SkillSpentCount++;
                        }
                    }

                    // A different target reprices the tier. Its pending points are released first,
                    // so the cap below counts them as available again.
                    if (SkillSpentCount != SkillPointsSpent[(int)((SkillTierBoxEntry)sender).SkillTierID.X])
                    {
                        SkillPointsSpent[(int)((SkillTierBoxEntry)sender).SkillTierID.X] = 0;
                        RecalculateAvailableSkillPoints();
                        // Example: entry 0 active, entries 1 and 2 inactive, 5 points free, entry
                        // 2 selected: pending becomes min(2, 5) = 2. Selecting it again matches
                        // and drops the count to 1, and a third time sets it back to 2. With only
                        // 1 point free, it stays at min(2, 1) = 1.
                        SkillPointsSpent[(int)((SkillTierBoxEntry)sender).SkillTierID.X] = Math.Min(SkillSpentCount, SkillPointsAvailable);
                    }
                    else
                    {
                        // Selecting the same target again takes back one point. Needed is at least
                        // 1 here, since the target itself is inactive, so the count does not fall
                        // below zero.
                        SkillPointsSpent[(int)((SkillTierBoxEntry)sender).SkillTierID.X]--;
                    }
                    // Available points are recomputed after each change to a pending count, so the
                    // highlight preview and the number drawn in Draw agree with it.
                    RecalculateAvailableSkillPoints();
                }
                else
                {
                    // Selecting an already active entry drops every pending point for the tier.
                    SkillPointsSpent[(int)((SkillTierBoxEntry)sender).SkillTierID.X] = 0;
                    RecalculateAvailableSkillPoints();
                }
            }
            else
            {
                SkillDescription = "";
            }
        }
        /// <summary>
        /// build the name entry and the diamond entries for one tier row
        /// </summary>
        private void initializeSkillMenuEntry(SkillMenuEntry skillMenuEntry)
        {
            // Row layout: index 0 is the tier name and index i is the diamond for skill entry i -
            // 1. Both event handlers and UpdateSkillMenuEntry rely on this.
            skillMenuEntry.MenuEntries = new List<SkillTierBoxEntry>();

            skillMenuEntry.MenuEntries.Add(new SkillTierBoxEntry());
            skillMenuEntry.MenuEntries[0].Font = Fonts.CriticalFont;
            skillMenuEntry.MenuEntries[0].Position = skillMenuEntry.Position;
            skillMenuEntry.MenuEntries[0].Text = skillMenuEntry.SkillTier.Name;
            // The tier index is looked up by name in the player's tier list, so it depends on tier
            // names telling the tiers apart.
            skillMenuEntry.MenuEntries[0].SkillTierID = new Vector2(XboxListHelper<SkillTier>.FindIndex(player.CharacterSkillTree.SkillTiers,
                skillTier => skillTier.Name == skillMenuEntry.SkillTier.Name), -1);

            // The name entry subscribes only to Highlighted, so it shows the tier description but
            // its handler set includes nothing that changes points.
            skillMenuEntry.MenuEntries[0].Highlighted += skillEntryHighlighted;
            this.menuComponents[0].AddToMenuEntries(skillMenuEntry.MenuEntries[0]);

            for (int boxIndex = 1; boxIndex < skillMenuEntry.SkillTier.SkillEntries.Count + 1; ++boxIndex)
            {
                skillMenuEntry.MenuEntries.Add(new SkillTierBoxEntry());
                // This is a provisional position; the UpdateSkillMenuEntry call at the end
                // recomputes it from texture widths.
                skillMenuEntry.MenuEntries[boxIndex].Position = skillMenuEntry.Position + skillMenuEntry.FirstBoxOffset + (boxIndex - 1) * skillMenuEntry.BoxOffset;
                skillMenuEntry.MenuEntries[boxIndex].SkillTierID = new Vector2(XboxListHelper<SkillTier>.FindIndex(player.CharacterSkillTree.SkillTiers,
                    skillTier => skillTier.Name == skillMenuEntry.SkillTier.Name), boxIndex - 1);

                skillMenuEntry.MenuEntries[boxIndex].Highlighted += skillEntryHighlighted;
                skillMenuEntry.MenuEntries[boxIndex].Selected += skillEntrySelected;
                this.menuComponents[0].AddToMenuEntries(skillMenuEntry.MenuEntries[boxIndex]);
            }

            // Sets textures and final positions. It reads Texture.Width, so the diamond textures
            // must already be loaded when a row is built.
            UpdateSkillMenuEntry(skillMenuEntry);
        }

        /// <summary>
        /// refresh every tier row: diamond textures by active state and spent points, and their positions
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Redrawing every row here undoes the highlight preview and the orange name colour,
            // and shows changes to pending counts.
            foreach (SkillMenuEntry skillMenuEntry in TierSkillMenuEntries)
            {
                UpdateSkillMenuEntry(skillMenuEntry);
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        private void UpdateSkillMenuEntry(SkillMenuEntry skillMenuEntry)
        {
            // Starts from the tier's pending count and is used up as inactive entries are passed,
            // so the first that many inactive entries show as active.
            int SkillPointsAvailableForTier = SkillPointsSpent[XboxListHelper<SkillTier>.FindIndex(player.CharacterSkillTree.SkillTiers, skillTier => skillTier.Name == skillMenuEntry.SkillTier.Name)];
            skillMenuEntry.MenuEntries[0].TextColor = Color.White;
            for (int boxIndex = 1; boxIndex < skillMenuEntry.MenuEntries.Count; ++boxIndex)
            {
                // Example: pending 2 with entries active, inactive, inactive, inactive. Entry 0 is
                // active, entries 1 and 2 use up the two points and look active, and entry 3 looks
                // inactive.
                if (skillMenuEntry.SkillTier.SkillEntries[boxIndex - 1].Active || SkillPointsAvailableForTier > 0)
                {
                    if (!String.IsNullOrEmpty(skillMenuEntry.SkillTier.SkillEntries[boxIndex - 1].SkillGivenName))
                    {
                        skillMenuEntry.MenuEntries[boxIndex].Texture = abilityActiveSkillTextures[Math.Min(boxIndex - 1, abilityActiveSkillTextures.Length - 1)];
                        skillMenuEntry.MenuEntries[boxIndex].TextureSelected = abilityActiveSkillTextures[Math.Min(boxIndex - 1, abilityActiveSkillTextures.Length - 1)];
                    }
                    else
                    {
                        skillMenuEntry.MenuEntries[boxIndex].Texture = abilityActiveTextures[Math.Min(boxIndex - 1, abilityActiveTextures.Length - 1)];
                        skillMenuEntry.MenuEntries[boxIndex].TextureSelected = abilityActiveTextures[Math.Min(boxIndex - 1, abilityActiveTextures.Length - 1)];
                    }
                }
                else
                {
                    if (!String.IsNullOrEmpty(skillMenuEntry.SkillTier.SkillEntries[boxIndex - 1].SkillGivenName))
                    {
                        skillMenuEntry.MenuEntries[boxIndex].Texture = abilityInactiveSkillTextures[Math.Min(boxIndex - 1, abilityInactiveSkillTextures.Length - 1)];
                        skillMenuEntry.MenuEntries[boxIndex].TextureSelected = abilityInactiveSkillTextures[Math.Min(boxIndex - 1, abilityInactiveSkillTextures.Length - 1)];
                    }
                    else
                    {
                        skillMenuEntry.MenuEntries[boxIndex].Texture = abilityInactiveTextures[Math.Min(boxIndex - 1, abilityInactiveTextures.Length - 1)];
                        skillMenuEntry.MenuEntries[boxIndex].TextureSelected = abilityInactiveTextures[Math.Min(boxIndex - 1, abilityInactiveTextures.Length - 1)];
                    }
                }

                // Active entries cost nothing, so only inactive ones use up the count.
                if (!skillMenuEntry.SkillTier.SkillEntries[boxIndex - 1].Active)
                {
                    SkillPointsAvailableForTier--;
                }

                // Each diamond starts where the earlier ones end, shifted by BoxOffset once per
                // earlier box. With the values from initialize and a row at (144, 208), box 1 sits
                // at (275, 210) and box 2 at 275 - 21 + the width of box 1, so neighbours overlap
                // by 21 pixels.
                Vector2 newPosition = skillMenuEntry.Position + skillMenuEntry.FirstBoxOffset + (boxIndex - 1) * skillMenuEntry.BoxOffset;
                for (int earlierBoxIndex = 1; earlierBoxIndex < boxIndex; ++earlierBoxIndex)
                {
                    // Earlier boxes already got their textures in this pass, so the widths follow
                    // their current active or inactive state.
                    newPosition.X += skillMenuEntry.MenuEntries[earlierBoxIndex].Texture.Width;
                }
                skillMenuEntry.MenuEntries[boxIndex].Position = newPosition;
            }
        }

        /// <summary>
        /// A menu entry that records which tier and skill entry it stands for.
        /// </summary>
        private class SkillTierBoxEntry : MenuEntry
        {
            /// <summary>
            /// X is the tier index; Y is the skill entry index, or -1 for the tier name entry.
            /// </summary>
            public Vector2 SkillTierID
            {
                get;
                set;
            }
        }

        /// <summary>
        /// One tier row: the tier, the row origin, the box spacing and the row's menu entries.
        /// </summary>
        private class SkillMenuEntry
        {
            public SkillTier SkillTier 
            { 
                get; 
                set; 
            }
            public Vector2 Position 
            { 
                get; 
                set; 
            }
            /// <summary>
            /// Added once per earlier box, on top of the earlier boxes' widths.
            /// </summary>
            public Vector2 BoxOffset 
            { 
                get; 
                set; 
            }
            /// <summary>
            /// Offset from the row origin to the first diamond.
            /// </summary>
            public Vector2 FirstBoxOffset 
            { 
                get; 
                set; 
            }
            public List<SkillTierBoxEntry> MenuEntries 
            { 
                get; 
                set; 
            }
        }

        /// <summary>
        /// Sets up only the tab entries and the player; LoadContent builds the tier rows through
        /// initialize.
        /// </summary>
        public AbilityMenu(Player SelectedPlayer, Cutscene backgroundCutscene)
        {
            this.backgroundCutscene = backgroundCutscene;

            leftTabEntry = new MenuEntry();
            leftTabEntry.Position = leftTabPosition;
            leftTabEntry.Selected += previousPlayer;

            rightTabEntry = new MenuEntry();
            rightTabEntry.Position = rightTabPosition;
            rightTabEntry.Selected += nextPlayer;

            // The tabs go into a mouse-only component, separate from the grid that holds the tier
            // rows.
            mouseOnlyComponent = new MouseOnlyComponent();
            mouseOnlyComponent.AddToMenuEntries(leftTabEntry);
            mouseOnlyComponent.AddToMenuEntries(rightTabEntry);

            this.player = SelectedPlayer;
        }

        /// <summary>
        /// Rebuilds the screen for a player: a fresh grid, zeroed pending counts and one row per
        /// tier. The player switchers call ApplyChanges first, since this discards any pending
        /// counts.
        /// </summary>
        private void initialize(Player SelectedPlayer)
        {
            this.player = SelectedPlayer;
            this.menuComponents = new MenuComponent[1];
            this.menuComponents[0] = new GridComponent(Fonts.DescriptionFont);
            // A new array, so every tier starts with no pending points.
            SkillPointsSpent = new int[player.CharacterSkillTree.SkillTiers.Count];
            RecalculateAvailableSkillPoints();

            TierSkillMenuEntries.Clear();
            this.menuComponents[0].Clear();
            // Rows start here and step down 41 pixels per tier.
            Vector2 skillMenuEntryPosition = new Vector2(144, 208);
            foreach (SkillTier skillTier in player.CharacterSkillTree.SkillTiers)
            {
                ((GridComponent)this.menuComponents[0]).NewLine();
                SkillMenuEntry skillMenuEntry = new SkillMenuEntry();
                skillMenuEntry.SkillTier = skillTier;
                skillMenuEntry.Position = skillMenuEntryPosition;

                // The negative X pulls each box 21 pixels left of where the previous box ends.
                skillMenuEntry.BoxOffset = new Vector2(-21, 0);
                skillMenuEntry.FirstBoxOffset = new Vector2(131, 2);
                initializeSkillMenuEntry(skillMenuEntry);
                TierSkillMenuEntries.Add(skillMenuEntry);
                skillMenuEntryPosition.Y += 41;
            }
        }

        private void RecalculateAvailableSkillPoints()
        {
            // Example: level 10 gives floor(10 / 3) = 3; with one activated entry and one pending
            // point, 1 point remains.
            SkillPointsAvailable = (int)Math.Floor(player.CharacterLevel / 3.0f);
            SkillPointsAvailable -= player.CharacterSkillTree.NumActivatedEntries;
            foreach (int skillPointsSpent in SkillPointsSpent)
            {
                SkillPointsAvailable -= skillPointsSpent;
            }
        }

        public override void LoadContent()
        {
            // All textures come from the menu content manager, with each asset name passed through
            // localization.
            ContentManager content = Session.MenuContent;

            //panels
            abilitiesListTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\abilities_list", content));
            //don't forget the menu title!
            titleTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\abilities", content));
            abilitiesDescriptionTexture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\abilities_description", content));
            
            //tabs
            rightTabEntry.Texture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\right_tab", content));
            leftTabEntry.Texture = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\left_tab", content));
            rightTabEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\right_tab_highlighted", content));
            leftTabEntry.TextureSelected = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\left_tab_highlighted", content));

            //ability diamonds
            abilityActiveTextures = new Texture2D[5];
            abilityActiveTextures[0] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_1a", content));
            abilityActiveTextures[1] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_2a", content));
            abilityActiveTextures[2] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_3a", content));
            abilityActiveTextures[3] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_4a", content));
            abilityActiveTextures[4] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_5a", content));

            abilityInactiveTextures = new Texture2D[5];
            abilityInactiveTextures[0] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_1b", content));
            abilityInactiveTextures[1] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_2b", content));
            abilityInactiveTextures[2] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_3b", content));
            abilityInactiveTextures[3] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_4b", content));
            abilityInactiveTextures[4] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_5b", content));

            abilitySelectedTextures = new Texture2D[5];
            abilitySelectedTextures[0] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_1over", content));
            abilitySelectedTextures[1] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_2over", content));
            abilitySelectedTextures[2] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_3over", content));
            abilitySelectedTextures[3] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_4over", content));
            abilitySelectedTextures[4] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_5over", content));

            //diamonds for entries that grant a named skill
            abilityActiveSkillTextures = new Texture2D[5];
            abilityActiveSkillTextures[0] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_1a", content));
            abilityActiveSkillTextures[1] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_2a", content));
            abilityActiveSkillTextures[2] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_3a", content));
            abilityActiveSkillTextures[3] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_4a", content));
            abilityActiveSkillTextures[4] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_5a", content));

            abilityInactiveSkillTextures = new Texture2D[5];
            abilityInactiveSkillTextures[0] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_1b", content));
            abilityInactiveSkillTextures[1] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_2b", content));
            abilityInactiveSkillTextures[2] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_3b", content));
            abilityInactiveSkillTextures[3] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_4b", content));
            abilityInactiveSkillTextures[4] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_5b", content));

            abilitySelectedSkillTextures = new Texture2D[5];
            abilitySelectedSkillTextures[0] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_1over", content));
            abilitySelectedSkillTextures[1] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_2over", content));
            abilitySelectedSkillTextures[2] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_3over", content));
            abilitySelectedSkillTextures[3] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_4over", content));
            abilitySelectedSkillTextures[4] = content.Load<Texture2D>(Localization.GetLocalizedAssetName(@"Textures\Menus\ability_menu\ability_skill_5over", content));

            // Rows are built only after the diamond textures exist, because UpdateSkillMenuEntry
            // reads their widths.
            initialize(player);

            base.LoadContent();
        }

        /// <summary>
        /// activate the entries the spent points pay for in each tier and reset the spent points
        /// </summary>
        private void ApplyChanges()
        {
            // Commits each tier's pending count to the tree and then zeroes it, so
            // RecalculateAvailableSkillPoints does not charge those points both as activated and
            // as pending.
            for (int skillTierIndex = 0; skillTierIndex < SkillPointsSpent.Length; ++skillTierIndex)
            {
                player.CharacterSkillTree.SkillTiers[skillTierIndex].ActivateAdditionalEntries(SkillPointsSpent[skillTierIndex]);
                SkillPointsSpent[skillTierIndex] = 0;
            }
        }

        /// <summary>
        /// Leaving the screen keeps the pending choices: they are applied before the party boosts
        /// are given and the screen exits.
        /// </summary>
        protected override void OnCancel()
        {
            ApplyChanges();
            Session.Party.GiveSkillTreeBoosts();
            ExitScreen();
        }

        /// <summary>
        /// switch between players
        /// </summary>
        public override void HandleInput()
        {
            // Because of the else-if, at most one player switch happens per call, and right wins
            // when both actions trigger.
            if (InputManager.IsActionTriggered(Action.RightSelect))
            {
                nextPlayer(this, EventArgs.Empty);
            }
            else if (InputManager.IsActionTriggered(Action.LeftSelect))
            {
                previousPlayer(this, EventArgs.Empty);
            }
            base.HandleInput();
        }

        private void previousPlayer(object sender, EventArgs e)
        {
            // Pending points are committed before initialize replaces the player and zeroes the
            // counts.
            ApplyChanges();
            int index = Session.Party.AllPlayers.IndexOf(player);
            // Wraps from the first player to the last.
            if (index > 0)
            {
                initialize(Session.Party.AllPlayers[index - 1]);
            }
            else
            {
                initialize(Session.Party.AllPlayers[Session.Party.AllPlayers.Count - 1]);
            }
        }

        private void nextPlayer(object sender, EventArgs e)
        {
            ApplyChanges();
            int index = Session.Party.AllPlayers.IndexOf(player);
            // Wraps from the last player to the first.
            if (index < Session.Party.AllPlayers.Count - 1)
            {
                initialize(Session.Party.AllPlayers[index + 1]);
            }
            else
            {
                initialize(Session.Party.AllPlayers[0]);
            }
        }

        private void DrawDescription(SpriteBatch spriteBatch)
        {
            // The text area sits inside the description panel, 4 pixels right and 54 down, and is
            // 518 by 118 pixels.
            Vector2 stringPosition = new Vector2(abilitiesDescriptionPosition.X + 4, abilitiesDescriptionPosition.Y + 54);
            int stringWidth = 510 + 8;
            int stringHeight = 110 + 8;
            Fonts.DrawText(SkillDescription, spriteBatch, Fonts.DescriptionFont, Color.White, stringPosition, stringWidth, stringHeight);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;

            // Everything is drawn in one batch, and later draws cover earlier ones, so the
            // background cutscene goes first.
            spriteBatch.Begin();

            CutsceneEngine.Draw(backgroundCutscene, spriteBatch, gameTime);

            spriteBatch.Draw(abilitiesListTexture, abilitiesListPosition, Color.White);

            spriteBatch.Draw(abilitiesDescriptionTexture, abilitiesDescriptionPosition, Color.White);

            spriteBatch.Draw(titleTexture, titlePosition, Color.White);

            //draw all the menu items.
            for (int entryIndex = 0; entryIndex < MenuEntries.Count; ++entryIndex)
            {
                MenuEntry menuEntry = MenuEntries[entryIndex];

                // An entry draws as selected only while this screen is active.
                bool isSelected = IsActive && (entryIndex == selectedEntry);

                menuEntry.Draw(spriteBatch, isSelected, gameTime);
            }

            //character name and available points
            spriteBatch.DrawString(Fonts.CharaNamesFont, player.Name, new Vector2(135, 136), Color.White);
            // The points left after pending points, drawn beside the character name.
            spriteBatch.DrawString(Fonts.DescriptionFont, SkillPointsAvailable.ToString(), new Vector2(135 + 921, 136 + 3), Color.White);

            DrawDescription(spriteBatch);

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
