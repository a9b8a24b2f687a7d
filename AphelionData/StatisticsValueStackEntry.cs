using System;

namespace AphelionData
{
    /// <summary>
    /// One effect on a StatisticsValueStack: its statistics, the turns it has left and its status.
    /// </summary>
    public class StatisticsValueStackEntry
    {
        public StatisticsValue Statistics { get; set; }

        public int RemainingDuration { get; set; }

        public StatusEffectType StatusEffectType { get; set; }
    }
}
