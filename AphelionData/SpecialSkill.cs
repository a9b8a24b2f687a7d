using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A skill given by an active skill-tree entry; Skill is loaded from Skills\SkillName.
    /// </summary>
    public class SpecialSkill
    {
        public string SkillName { get; set; }

        [ContentSerializerIgnore]
        public Skill Skill { get; set; }
    }
}
