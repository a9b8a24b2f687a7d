using System;

namespace AphelionData
{
    /// <summary>
    /// A range of statistics; each field is rolled between the matching fields of Minimum and Maximum.
    /// </summary>
    public class StatisticsRange
    {
        public StatisticsValue Minimum { get; set; }

        public StatisticsValue Maximum { get; set; }

        /// <summary>
        /// Rolls whole numbers, each field from its minimum to its maximum inclusive.
        /// </summary>
        public StatisticsValue GenerateValue(Random random)
        {
            return roll((min, max) => random.Next((int)min, (int)max + 1));
        }

        /// <summary>
        /// Rolls each field uniformly between its minimum and maximum.
        /// </summary>
        public StatisticsValue GenerateFloatValue(Random random)
        {
            return roll((min, max) => min + (float)random.NextDouble() * (max - min));
        }

        private StatisticsValue roll(Func<float, float, float> f)
        {
            return StatisticsValue.combine(Minimum, Maximum, f);
        }
    }
}
