using System;

namespace AphelionData
{
    /// <summary>
    /// A map entry that also names the map it lies on.
    /// </summary>
    public class WorldEntry<T> : MapEntry<T> where T : ContentObject
    {
        public string MapContentName { get; set; }
    }
}
