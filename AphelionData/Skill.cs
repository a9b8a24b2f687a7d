using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A skill, loaded from Skills\. SkillSprite holds the "Creation", "Traveling" and "Impact"
    /// animations; Overlay is drawn over the targets.
    /// </summary>
    public class Skill
    {
        public string Name { get; set; }

        [ContentSerializer(Optional = true)]
        public string Description { get; set; }

        /// <summary>
        /// Level of the character using the skill; set before each use.
        /// </summary>
        [ContentSerializerIgnore]
        public int Level { get; set; } = 1;

        [ContentSerializer(Optional = true)]
        public int EnergyCost { get; set; }

        [ContentSerializer(Optional = true)]
        public bool IsOffensive { get; set; }

        [ContentSerializer(Optional = true)]
        public bool IsMeleeAttack { get; set; }

        [ContentSerializer(Optional = true)]
        public bool IsBreakAttack { get; set; }

        [ContentSerializer(Optional = true)]
        public bool IsUsableFromMenu { get; set; }

        [ContentSerializer(Optional = true)]
        public bool IsUsableOnDeadCharacter { get; set; }

        /// <summary>
        /// How many combatants next to the target are hit too.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int AdjacentTargets { get; set; }

        [ContentSerializer(Optional = true)]
        public Int32Range CombatPriority { get; set; } = new Int32Range();

        [ContentSerializer(Optional = true)]
        public SkillStatistics UseAttribute { get; set; }

        [ContentSerializer(Optional = true)]
        public StatusEffectType StatusEffectType { get; set; }

        /// <summary>
        /// Turns the damage or healing goes on.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int TargetDuration { get; set; }

        [ContentSerializer(Optional = true)]
        public int TargetBuffDuration { get; set; }

        public List<HitEffect> HitEffectList { get; set; } = new List<HitEffect>();

        /// <summary>
        /// Animation of the user's combat sprite played instead of "SpecialCast".
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string UseSpecialCastAnimation { get; set; }

        public AnimatingSprite SkillSprite { get; set; }

        [ContentSerializer(Optional = true)]
        public AnimatingSprite Overlay { get; set; }

        [ContentSerializer(Optional = true)]
        public string CreatingCueName { get; set; }

        [ContentSerializer(Optional = true)]
        public string TravelingCueName { get; set; }

        [ContentSerializer(Optional = true)]
        public string ImpactCueName { get; set; }

        public void LoadCombatContent(ContentManager contentManager)
        {
            if (SkillSprite != null)
                SkillSprite.LoadContent(contentManager);
            if (Overlay != null)
                Overlay.LoadContent(contentManager);
        }
    }
}
