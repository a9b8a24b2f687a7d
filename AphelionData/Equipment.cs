using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// Gear a player can equip; OwnerBuffStatistics is added to the wearer's statistics.
    /// </summary>
    public class Equipment : Gear
    {
        [ContentSerializer(Optional = true)]
        public StatisticsValue OwnerBuffStatistics { get; set; }
    }
}
