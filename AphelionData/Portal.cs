using System;
using Microsoft.Xna.Framework;

namespace AphelionData
{
    /// <summary>
    /// A way to another map. The party arriving through the destination portal lands on that
    /// portal's LandingMapPosition.
    /// </summary>
    public class Portal : ContentObject
    {
        public string Name { get; set; }

        public Point LandingMapPosition { get; set; }

        /// <summary>
        /// The map it leads to, under Maps\.
        /// </summary>
        public string DestinationMapContentName { get; set; }

        public string DestinationMapPortalName { get; set; }
    }
}
