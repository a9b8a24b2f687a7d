using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A non-player character, loaded from Characters\Npcs\. Clicking it plays its next on-click
    /// event; its concurrent events are played by the tile engine while enabled.
    /// </summary>
    public class Npc : Character
    {
        [ContentSerializer(Optional = true)]
        public NpcEventSet EventsOnClickSet { get; set; }

        [ContentSerializer(Optional = true)]
        public NpcEventSet ConcurrentEventsSet { get; set; }

        [ContentSerializer(Optional = true)]
        public bool ConcurrentEventsEnabled { get; set; } = true;

        /// <summary>
        /// Whether the NPC's position, sprites and event progress are kept when the map is left.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public bool SaveCharacterState { get; set; } = true;

        /// <summary>
        /// Also loads the event cutscenes.
        /// </summary>
        public override void LoadMapContent(ContentManager contentManager)
        {
            base.LoadMapContent(contentManager);
            if (EventsOnClickSet != null)
                EventsOnClickSet.LoadContent(contentManager);
            if (ConcurrentEventsSet != null)
                ConcurrentEventsSet.LoadContent(contentManager);
        }
    }
}
