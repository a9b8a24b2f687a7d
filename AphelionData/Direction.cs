using System;

namespace AphelionData
{
    /// <summary>
    /// The direction a character faces on the map.
    /// </summary>
    public enum Direction
    {
        North,
        East,
        South,
        West,
        NorthEast,
        NorthWest,
        SouthEast,
        SouthWest,
    }
}
