using System;
using System.Collections.Generic;

namespace AphelionData
{
    /// <summary>
    /// The timed effects on a combatant (buffs, heals over time, damage over time). Each entry
    /// lasts a number of turns; the combat engine applies TotalStatistics and calls Advance
    /// once per turn.
    /// </summary>
    public class StatisticsValueStack
    {
        public List<StatisticsValueStackEntry> Entries { get; } = new List<StatisticsValueStackEntry>();

        /// <summary>
        /// The sum of all entries.
        /// </summary>
        public StatisticsValue TotalStatistics
        {
            get
            {
                StatisticsValue total = StatisticsValue.Zero;
                foreach (StatisticsValueStackEntry entry in Entries)
                    total += entry.Statistics;
                return total;
            }
        }

        /// <summary>
        /// Adds an effect lasting duration turns; a duration below 1 adds nothing.
        /// </summary>
        public void AddStatistics(StatisticsValue statistics, int duration, StatusEffectType statusEffectType)
        {
            if (duration > 0)
                Entries.Add(new StatisticsValueStackEntry { Statistics = statistics, RemainingDuration = duration, StatusEffectType = statusEffectType });
        }

        public bool EntryWithStatusEffectExists(StatusEffectType statusEffectType)
        {
            return Entries.Exists(entry => entry.StatusEffectType == statusEffectType);
        }

        /// <summary>
        /// Ends one turn: every entry loses a turn and those with none left are removed.
        /// </summary>
        public void Advance()
        {
            foreach (StatisticsValueStackEntry entry in Entries)
                entry.RemainingDuration--;
            Entries.RemoveAll(entry => entry.RemainingDuration <= 0);
        }

        public void Clear()
        {
            Entries.Clear();
        }
    }
}
