using System;

namespace AphelionData
{
    /// <summary>
    /// The status a damage or buff entry puts on a combatant; shown by the combat HUD.
    /// </summary>
    public enum StatusEffectType
    {
        None,
        Poison,
        Flame,
        Stasis,
    }
}
