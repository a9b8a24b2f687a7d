using System;

namespace AphelionData
{
    /// <summary>
    /// The statistic of the user that scales a skill's rolled effect. None leaves it unscaled;
    /// Attack means Strength for melee skills and Agility for others.
    /// </summary>
    public enum SkillStatistics
    {
        None,
        Attack,
        Shield,
        HealthPoints,
        Energy,
        Strength,
        Armor,
        Intelligence,
        Crit,
        Evasion,
        Initiative,
        Agility,
        Deflectors,
    }
}
