/*
 * Loads the cutscene named by CutsceneName from Cutscenes\, records that path as its AssetName,
 * then loads the cutscene's own content.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// One event of an NPC: a cutscene under Cutscenes\.
    /// </summary>
    public class NpcEvent
    {
        public string CutsceneName { get; set; }

        /// <summary>
        /// Not serialized; LoadContent fills it from CutsceneName.
        /// </summary>
        [ContentSerializerIgnore]
        public Cutscene Cutscene { get; set; }

        public void LoadContent(ContentManager contentManager)
        {
            Cutscene = contentManager.Load<Cutscene>(Path.Combine("Cutscenes", CutsceneName));
            Cutscene.AssetName = Path.Combine("Cutscenes", CutsceneName);
            Cutscene.LoadContent(contentManager);
        }
    }
}
