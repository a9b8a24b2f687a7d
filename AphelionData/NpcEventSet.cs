using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// The events an NPC plays one after another. After the last entry the set starts again
    /// if Loop is set; otherwise the last entry repeats.
    /// </summary>
    public class NpcEventSet
    {
        public List<NpcEvent> Entries { get; set; } = new List<NpcEvent>();

        [ContentSerializer(Optional = true)]
        public bool Loop { get; set; }

        /// <summary>
        /// Index of the entry SwitchToNextEntry makes current.
        /// </summary>
        [ContentSerializerIgnore]
        public int NextEntryPos { get; set; }

        /// <summary>
        /// The entry at NextEntryPos; null when the set is empty.
        /// </summary>
        [ContentSerializerIgnore]
        public NpcEvent NextEntry
        {
            get { return NextEntryPos >= 0 && NextEntryPos < Entries.Count ? Entries[NextEntryPos] : null; }
            set { NextEntryPos = Entries.IndexOf(value); }
        }

        [ContentSerializerIgnore]
        public NpcEvent CurrentEntry { get; set; }

        public void SwitchToNextEntry()
        {
            CurrentEntry = NextEntry;
            if (NextEntryPos + 1 < Entries.Count)
                NextEntryPos++;
            else if (Loop)
                NextEntryPos = 0;
        }

        public void LoadContent(ContentManager contentManager)
        {
            foreach (NpcEvent entry in Entries)
                entry.LoadContent(contentManager);
        }
    }
}
