using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AphelionData
{
    /// <summary>
    /// A character that fights (player or monster). Its statistics grow with its level:
    /// BaseStatistics at level 1 plus StatisticsPerLevel for every level above.
    /// </summary>
    public class FightingCharacter : Character
    {
        [ContentSerializer(Optional = true)]
        public int CharacterLevel { get; set; } = 1;

        [ContentSerializer(Optional = true)]
        public StatisticsValue BaseStatistics { get; set; }

        [ContentSerializer(Optional = true)]
        public StatisticsValue StatisticsPerLevel { get; set; }

        /// <summary>
        /// The full statistics before damage and spending.
        /// </summary>
        [ContentSerializerIgnore]
        public virtual StatisticsValue CharacterStatistics
        {
            get { return BaseStatistics + StatisticsPerLevel * (CharacterLevel - 1); }
        }

        /// <summary>
        /// Skill assets under Skills\; LoadContent loads them into Skills.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public List<string> SkillNames { get; set; } = new List<string>();

        [ContentSerializerIgnore]
        public List<Skill> Skills { get; set; } = new List<Skill>();

        /// <summary>
        /// How much this character adds to the party's break gauge per hit.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public float BreakFactor { get; set; }

        [ContentSerializer(Optional = true)]
        public bool UsesRangedAutoAttack { get; set; }

        /// <summary>
        /// Combat portrait under Textures\Characters\Portraits\.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string PortraitTextureName { get; set; }

        [ContentSerializerIgnore]
        public Texture2D PortraitTexture { get; set; }

        /// <summary>
        /// The sprite drawn in combat, with animations such as "Combat-Idle", "Run-To-Enemy",
        /// "SpecialCast".
        /// </summary>
        [ContentSerializer(Optional = true)]
        public AnimatingSprite CombatSprite { get; set; }

        public virtual Weapon GetEquippedWeapon()
        {
            return null;
        }

        /// <summary>
        /// Loads the skills and the portrait.
        /// </summary>
        public virtual void LoadContent(ContentManager contentManager)
        {
            Skills = SkillNames.ConvertAll(name => contentManager.Load<Skill>(Path.Combine("Skills", name)));
            if (!String.IsNullOrEmpty(PortraitTextureName))
                PortraitTexture = contentManager.Load<Texture2D>(Path.Combine(@"Textures\Characters\Portraits", PortraitTextureName));
        }

        /// <summary>
        /// Loads the combat sprite and the skills' sprites.
        /// </summary>
        public virtual void LoadCombatContent(ContentManager contentManager)
        {
            if (CombatSprite != null)
                CombatSprite.LoadContent(contentManager);
            foreach (Skill skill in Skills)
                skill.LoadCombatContent(contentManager);
        }

        public override object Clone()
        {
            FightingCharacter character = (FightingCharacter)base.Clone();
            character.Skills = new List<Skill>(Skills);
            character.CombatSprite = CombatSprite == null ? null : CombatSprite.Clone();
            return character;
        }
    }
}
