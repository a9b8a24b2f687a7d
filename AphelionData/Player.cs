using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace AphelionData
{
    /// <summary>
    /// A party member. CharacterStatistics is the level statistics plus skill-tree and equipment
    /// bonuses, raised by the party-wide percentages; StatisticsModifiers holds what was lost or
    /// spent (negative numbers), and CurrentStatistics is the two added.
    /// </summary>
    public class Player : FightingCharacter
    {
        /// <summary>
        /// Changes made to the statistics in play, such as damage taken (negative) and energy spent.
        /// A field, so callers can change one statistic in place.
        /// </summary>
        [ContentSerializerIgnore]
        public StatisticsValue StatisticsModifiers;

        /// <summary>
        /// Manager for this player's menu content; owned by the party.
        /// </summary>
        [ContentSerializerIgnore]
        public ContentManager Content { get; set; }

        /// <summary>
        /// Manager for this player's combat content; owned by the party.
        /// </summary>
        [ContentSerializerIgnore]
        public ContentManager CombatContent { get; set; }

        /// <summary>
        /// Experience gained within the current level.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int Experience { get; set; }

        /// <summary>
        /// Experience a level-up takes is this times the current level.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int ExperiencePerLevel { get; set; } = 100;

        [ContentSerializerIgnore]
        public int ExperienceForNextLevel
        {
            get { return ExperiencePerLevel * CharacterLevel; }
        }

        /// <summary>
        /// Party-wide percentage bonuses from every member's skill tree; set by the ability menu.
        /// </summary>
        [ContentSerializerIgnore]
        public StatisticsValue CharacterStatisticsGroupIncreasePercent { get; set; }

        [ContentSerializer(Optional = true)]
        public CharacterSkillTree CharacterSkillTree { get; set; } = new CharacterSkillTree();

        /// <summary>
        /// Menu portrait under Textures\Menus\.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string MenuPortraitTextureName { get; set; }

        [ContentSerializerIgnore]
        public Texture2D MenuPortraitTexture { get; set; }

        /// <summary>
        /// Equipment under Gear\ that LoadContent equips (the starting equipment, or the saved one).
        /// </summary>
        [ContentSerializer(Optional = true)]
        public List<string> EquipmentContentNames { get; set; } = new List<string>();

        [ContentSerializerIgnore]
        public List<Equipment> EquippedEquipment { get; set; } = new List<Equipment>();

        [ContentSerializerIgnore]
        public override StatisticsValue CharacterStatistics
        {
            get
            {
                StatisticsValue statistics = base.CharacterStatistics + CharacterSkillTree.StatisticsImprove;
                foreach (Equipment equipment in EquippedEquipment)
                    statistics += equipment.OwnerBuffStatistics;
                Weapon weapon = GetEquippedWeapon();
                if (weapon != null && weapon.GetActiveMod != null)
                    statistics += weapon.GetActiveMod.OwnerBuffStatistics;
                StatisticsValue factor = CharacterStatisticsGroupIncreasePercent / 100f;
                return statistics + statistics * factor;
            }
        }

        [ContentSerializerIgnore]
        public StatisticsValue CurrentStatistics
        {
            get { return CharacterStatistics + StatisticsModifiers; }
        }

        /// <summary>
        /// Adds experience and levels up as often as it allows (for Party.GiveExperience).
        /// Returns true if the player gained a level.
        /// </summary>
        public bool GainExperience(int experience)
        {
            bool levelUp = false;
            Experience += experience;
            while (Experience >= ExperienceForNextLevel && ExperienceForNextLevel > 0)
            {
                Experience -= ExperienceForNextLevel;
                CharacterLevel++;
                levelUp = true;
            }
            return levelUp;
        }

        public override Weapon GetEquippedWeapon()
        {
            return EquippedEquipment.Find(equipment => equipment is Weapon) as Weapon;
        }

        public Armor GetEquippedArmor(Armor.ArmorSlot slot)
        {
            return EquippedEquipment.Find(equipment => equipment is Armor && ((Armor)equipment).Slot == slot) as Armor;
        }

        /// <summary>
        /// Equips a weapon or armour, replacing what held its slot.
        /// </summary>
        public void Equip(Equipment equipment)
        {
            if (equipment is Weapon)
                UnequipWeapon();
            else if (equipment is Armor)
                UnequipArmor(((Armor)equipment).Slot);
            EquippedEquipment.Add(equipment);
        }

        public void UnequipWeapon()
        {
            EquippedEquipment.RemoveAll(equipment => equipment is Weapon);
        }

        public void UnequipArmor(Armor.ArmorSlot slot)
        {
            EquippedEquipment.RemoveAll(equipment => equipment is Armor && ((Armor)equipment).Slot == slot);
        }

        /// <summary>
        /// Loads skills, portraits, the skill tree's special skills and the named equipment,
        /// which it equips (with icons loaded).
        /// </summary>
        public override void LoadContent(ContentManager contentManager)
        {
            base.LoadContent(contentManager);
            if (!String.IsNullOrEmpty(MenuPortraitTextureName))
                MenuPortraitTexture = contentManager.Load<Texture2D>(Path.Combine(@"Textures\Menus", MenuPortraitTextureName));
            CharacterSkillTree.LoadContent(contentManager);
            foreach (string name in EquipmentContentNames)
            {
                Equipment equipment = contentManager.Load<Gear>(Path.Combine("Gear", name)) as Equipment;
                equipment.AssetName = Path.Combine("Gear", name);
                Equip(equipment);
            }
            foreach (Equipment equipment in EquippedEquipment)
                equipment.LoadContent(contentManager);
        }

        /// <summary>
        /// Also loads the special skills' sprites and the equipment's combat content.
        /// </summary>
        public override void LoadCombatContent(ContentManager contentManager)
        {
            base.LoadCombatContent(contentManager);
            foreach (SkillTier tier in CharacterSkillTree.SkillTiers)
                foreach (SkillTierEntry entry in tier.SkillEntries)
                    if (entry.SpecialSkill != null)
                        entry.SpecialSkill.Skill.LoadCombatContent(contentManager);
            foreach (Equipment equipment in EquippedEquipment)
                equipment.LoadCombatContent(contentManager);
        }

        /// <summary>
        /// A copy with its own equipment list, skill tree and sprites; the equipment objects are shared.
        /// </summary>
        public override object Clone()
        {
            Player player = (Player)base.Clone();
            player.EquippedEquipment = new List<Equipment>(EquippedEquipment);
            player.EquipmentContentNames = new List<string>(EquipmentContentNames);
            player.CharacterSkillTree = CharacterSkillTree.Clone();
            return player;
        }
    }
}
