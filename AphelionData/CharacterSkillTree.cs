using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A player's skill tree. Its totals add up the active entries of every tier.
    /// </summary>
    public class CharacterSkillTree
    {
        [ContentSerializer(Optional = true)]
        public List<SkillTier> SkillTiers { get; set; } = new List<SkillTier>();

        private IEnumerable<SkillTierEntry> activeEntries
        {
            get
            {
                foreach (SkillTier tier in SkillTiers)
                    foreach (SkillTierEntry entry in tier.SkillEntries)
                        if (entry.Active)
                            yield return entry;
            }
        }

        /// <summary>
        /// Skill points spent: the number of active entries.
        /// </summary>
        [ContentSerializerIgnore]
        public int NumActivatedEntries
        {
            get { int count = 0; foreach (SkillTierEntry entry in activeEntries) count++; return count; }
        }

        [ContentSerializerIgnore]
        public List<SpecialSkill> SpecialSkills
        {
            get
            {
                List<SpecialSkill> skills = new List<SpecialSkill>();
                foreach (SkillTierEntry entry in activeEntries)
                    if (entry.SpecialSkill != null)
                        skills.Add(entry.SpecialSkill);
                return skills;
            }
        }

        /// <summary>
        /// Flat bonus to the owner's statistics.
        /// </summary>
        [ContentSerializerIgnore]
        public StatisticsValue StatisticsImprove
        {
            get { StatisticsValue total = StatisticsValue.Zero; foreach (SkillTierEntry entry in activeEntries) total += entry.StatisticsImprove; return total; }
        }

        /// <summary>
        /// Percentage bonus this tree gives every party member.
        /// </summary>
        [ContentSerializerIgnore]
        public StatisticsValue StatisticsImprovePercentParty
        {
            get { StatisticsValue total = StatisticsValue.Zero; foreach (SkillTierEntry entry in activeEntries) total += entry.StatisticsImprovePercentParty; return total; }
        }

        /// <summary>
        /// Energy every party member's skills cost less.
        /// </summary>
        [ContentSerializerIgnore]
        public float GroupENCostDecrease
        {
            get { float total = 0f; foreach (SkillTierEntry entry in activeEntries) total += entry.GroupENCostDecrease; return total; }
        }

        [ContentSerializerIgnore]
        public float BreakFactorIncreaseCharacter
        {
            get { float total = 0f; foreach (SkillTierEntry entry in activeEntries) total += entry.BreakFactorIncreaseCharacter; return total; }
        }

        /// <summary>
        /// Loads the special skill of every entry that names one, active or not.
        /// </summary>
        public void LoadContent(ContentManager contentManager)
        {
            foreach (SkillTier tier in SkillTiers)
                foreach (SkillTierEntry entry in tier.SkillEntries)
                    if (!String.IsNullOrEmpty(entry.SkillGivenName))
                        entry.SpecialSkill = new SpecialSkill
                        {
                            SkillName = entry.SkillGivenName,
                            Skill = contentManager.Load<Skill>(Path.Combine("Skills", entry.SkillGivenName)),
                        };
        }

        /// <summary>
        /// A copy with its own tiers and entries, so activations do not reach the original.
        /// </summary>
        public CharacterSkillTree Clone()
        {
            return new CharacterSkillTree { SkillTiers = SkillTiers.ConvertAll(tier => tier.Clone()) };
        }
    }
}
