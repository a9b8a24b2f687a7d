using System;
using System.Collections.Generic;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// A saved party member: the asset it is loaded from and what play has changed on it. Public
    /// fields and a parameterless constructor let the XML serializer save and restore it.
    /// </summary>
    public class PlayerSaveData
    {
        public string assetName;
        public int characterLevel;
        public int experience;
        public StatisticsValue statisticsModifiers;
        /// <summary>
        /// Asset names of the equipped gear, and the active mod of the equipped weapon.
        /// </summary>
        public List<string> equipment = new List<string>();
        public int activeMod;
        /// <summary>
        /// Number of activated entries in each skill tier, in tier order.
        /// </summary>
        public List<int> activatedEntries = new List<int>();

        public PlayerSaveData()
        {
        }

        public PlayerSaveData(Player player)
        {
            if (player == null)
                throw new ArgumentNullException("player");
            assetName = player.AssetName;
            characterLevel = player.CharacterLevel;
            experience = player.Experience;
            statisticsModifiers = player.StatisticsModifiers;
            foreach (Equipment gear in player.EquippedEquipment)
                equipment.Add(gear.AssetName);
            if (player.GetEquippedWeapon() != null)
                activeMod = player.GetEquippedWeapon().ActiveMod;
            foreach (SkillTier tier in player.CharacterSkillTree.SkillTiers)
                activatedEntries.Add(tier.SkillEntries.FindAll(entry => entry.Active).Count);
        }
    }
}
