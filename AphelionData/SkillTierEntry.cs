using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// One point of a skill tier. While active it adds its bonuses to the character's skill tree,
    /// and gives the special skill named SkillGivenName (a skill under Skills\).
    /// </summary>
    public class SkillTierEntry
    {
        [ContentSerializer(Optional = true)]
        public string Description { get; set; }

        [ContentSerializer(Optional = true)]
        public bool Active { get; set; }

        [ContentSerializer(Optional = true)]
        public string SkillGivenName { get; set; }

        /// <summary>
        /// Flat bonus to this character's statistics.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public StatisticsValue StatisticsImprove { get; set; }

        /// <summary>
        /// Percentage bonus to every party member's statistics.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public StatisticsValue StatisticsImprovePercentParty { get; set; }

        [ContentSerializer(Optional = true)]
        public float GroupENCostDecrease { get; set; }

        [ContentSerializer(Optional = true)]
        public float BreakFactorIncreaseCharacter { get; set; }

        /// <summary>
        /// The skill SkillGivenName names; loaded by CharacterSkillTree.LoadContent.
        /// </summary>
        [ContentSerializerIgnore]
        public SpecialSkill SpecialSkill { get; set; }

        public SkillTierEntry Clone()
        {
            return (SkillTierEntry)MemberwiseClone();
        }
    }
}
