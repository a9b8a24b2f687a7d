using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AphelionData
{
    /// <summary>
    /// A conversation, loaded from Dialogues\ or written inside a cutscene.
    /// </summary>
    public class Dialogue
    {
        /// <summary>
        /// Size of the text area of the text box, in pixels.
        /// </summary>
        public static int MaxWidth { get; set; } = 760;

        public static int MaxHeight { get; set; } = 100;

        [ContentSerializer(Optional = true)]
        public string DialogueName { get; set; }

        public List<DialogueEntry> DialogueList { get; set; } = new List<DialogueEntry>();

        /// <summary>
        /// Text box under Textures\Dialogue\.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string TextboxTextureName { get; set; } = "Textbox";

        [ContentSerializerIgnore]
        public Texture2D TextboxTexture { get; set; }

        [ContentSerializerIgnore]
        public SpriteFont DialogueFont { get; set; }

        /// <summary>
        /// Index of CurrentDialogueEntry; -1 before the first.
        /// </summary>
        [ContentSerializerIgnore]
        public int CurrentEntry { get; set; } = -1;

        [ContentSerializerIgnore]
        public DialogueEntry CurrentDialogueEntry { get; set; }

        [ContentSerializerIgnore]
        public DialogueEntry PreviousDialogueEntry { get; set; }

        [ContentSerializerIgnore]
        public bool Finished { get; set; }

        [ContentSerializerIgnore]
        public bool SwitchToNextEntryConfirmed { get; set; }

        [ContentSerializerIgnore]
        public bool MapChangeInProgress { get; set; }

        /// <summary>
        /// Loads the text box, portraits, the gear, chests and stores the entries name, and (as
        /// copies, without their content) the dialogues they jump to.
        /// </summary>
        public void LoadContent(ContentManager contentManager)
        {
            TextboxTexture = contentManager.Load<Texture2D>(Path.Combine(@"Textures\Dialogue", TextboxTextureName));
            foreach (DialogueEntry entry in DialogueList)
            {
                if (!String.IsNullOrEmpty(entry.CharacterPortraitName))
                    entry.CharacterPortrait = contentManager.Load<Texture2D>(Path.Combine(@"Textures\Dialogue\Portraits", entry.CharacterPortraitName));
                if (entry.ItemToAdd != null)
                    entry.ItemToAdd.LoadContent(contentManager, "Gear");
                if (entry.ItemToRemove != null)
                    entry.ItemToRemove.LoadContent(contentManager, "Gear");
                if (entry.ChestToEncounter != null)
                    entry.ChestToEncounter.LoadContent(contentManager);
                if (entry.StoreToEncounter != null)
                    entry.StoreToEncounter.LoadContent(contentManager);
                if (entry.Savepoint != null && entry.Savepoint.Savepoint != null)
                    entry.Savepoint.Savepoint.LoadContent(contentManager);
                if (!String.IsNullOrEmpty(entry.JumpToDialogue))
                    entry.DialogueToJumpTo = contentManager.Load<Dialogue>(Path.Combine("Dialogues", entry.JumpToDialogue)).Clone();
            }
        }

        /// <summary>
        /// A copy with its own entries (and so its own progress).
        /// </summary>
        public Dialogue Clone()
        {
            Dialogue dialogue = (Dialogue)MemberwiseClone();
            dialogue.DialogueList = DialogueList.ConvertAll(entry => entry.Clone());
            dialogue.CurrentDialogueEntry = CurrentEntry >= 0 && CurrentEntry < DialogueList.Count ? dialogue.DialogueList[CurrentEntry] : null;
            dialogue.PreviousDialogueEntry = null;
            return dialogue;
        }
    }
}
