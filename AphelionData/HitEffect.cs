using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// One hit of a skill: fires at FrameNumber of the skill sprite (0: when the sprite finishes).
    /// </summary>
    public class HitEffect
    {
        [ContentSerializer(Optional = true)]
        public int FrameNumber { get; set; }

        [ContentSerializerIgnore]
        public bool Applied { get; set; }

        /// <summary>
        /// Damage (offensive skills) or healing per hit, before scaling by the use attribute.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public StatisticsRange TargetEffectRange { get; set; } = new StatisticsRange();

        /// <summary>
        /// Buff the hit gives, lasting the skill's TargetBuffDuration.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public StatisticsRange TargetBuffEffectRange { get; set; } = new StatisticsRange();
    }
}
