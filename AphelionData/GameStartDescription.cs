using System;
using System.Collections.Generic;

namespace AphelionData
{
    /// <summary>
    /// Where a new game starts: the map (under Maps\) and the players (under Characters\Player\).
    /// </summary>
    public class GameStartDescription
    {
        public string MapContentName { get; set; }

        public List<string> PlayerContentNames { get; set; } = new List<string>();
    }
}
