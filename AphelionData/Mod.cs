using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A weapon modification; while active its bonus is added to the wielder's statistics.
    /// </summary>
    public class Mod
    {
        public string Name { get; set; }

        [ContentSerializer(Optional = true)]
        public string Description { get; set; }

        [ContentSerializer(Optional = true)]
        public StatisticsValue OwnerBuffStatistics { get; set; }
    }
}
