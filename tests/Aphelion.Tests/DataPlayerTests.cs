/*
 * Checks the player's statistics arithmetic: growth with level, modifiers, experience, equipment
 * slots, weapon mods, skill tree bonuses and cloning. NewPlayer gives each test a fresh player
 * with 100 health and 10 strength, who gains 10 health and 1 strength a level. The expected
 * numbers below are traced from those values.
 */
using System;
using AphelionData;
using Xunit;

namespace Aphelion.Tests
{
    public class DataPlayerTests
    {
        static Player NewPlayer() => new Player
        {
            Name = "Savion",
            BaseStatistics = new StatisticsValue { HealthPoints = 100, Strength = 10 },
            StatisticsPerLevel = new StatisticsValue { HealthPoints = 10, Strength = 1 },
        };

        static Armor NewArmor(Armor.ArmorSlot slot, float armor) =>
            new Armor { Slot = slot, OwnerBuffStatistics = new StatisticsValue { Armor = armor } };

        [Fact]
        public void StatisticsGrowWithLevel()
        {
            Player player = NewPlayer();
            // Level 3 is two levels of growth: 100 + 2 × 10 = 120 health and 10 + 2 × 1 = 12
            // strength.
            player.CharacterLevel = 3;
            Assert.Equal(120, player.CharacterStatistics.HealthPoints);
            Assert.Equal(12, player.CharacterStatistics.Strength);
        }

        [Fact]
        public void CurrentStatisticsAddModifiers()
        {
            Player player = NewPlayer();
            player.StatisticsModifiers.HealthPoints -= 30;
            // Current statistics add the modifiers to the character statistics: 100 − 30 = 70.
            Assert.Equal(70, player.CurrentStatistics.HealthPoints);
        }

        [Fact]
        public void ExperienceLevelsUpAndKeepsTheRest()
        {
            Player player = NewPlayer();
            // 99 falls short of the next level; 99 + 151 = 250 passes it, and the 150 left over
            // shows the level cost 100, with 200 needed for the one after.
            Assert.False(player.GainExperience(99));
            Assert.True(player.GainExperience(151));
            Assert.Equal(2, player.CharacterLevel);
            Assert.Equal(150, player.Experience);
            Assert.Equal(200, player.ExperienceForNextLevel);
        }

        [Fact]
        public void EquipReplacesOnlyTheSameSlot()
        {
            Player player = NewPlayer();
            Armor shield = NewArmor(Armor.ArmorSlot.Shield, 1), shield2 = NewArmor(Armor.ArmorSlot.Shield, 2);
            player.Equip(shield);
            player.Equip(NewArmor(Armor.ArmorSlot.Accessory, 4));
            // The second shield replaces the first in the Shield slot while the accessory stays:
            // armor is 2 + 4 = 6, then 4 once the shield is removed.
            player.Equip(shield2);
            Assert.Same(shield2, player.GetEquippedArmor(Armor.ArmorSlot.Shield));
            Assert.Equal(6, player.CharacterStatistics.Armor);
            player.UnequipArmor(Armor.ArmorSlot.Shield);
            Assert.Null(player.GetEquippedArmor(Armor.ArmorSlot.Shield));
            Assert.Equal(4, player.CharacterStatistics.Armor);
        }

        [Fact]
        public void ActiveWeaponModAddsItsBonus()
        {
            Player player = NewPlayer();
            Weapon weapon = new Weapon { OwnerBuffStatistics = new StatisticsValue { Strength = 5 }, Mod2 = new Mod { Name = "Edge", OwnerBuffStatistics = new StatisticsValue { Strength = 3 } } };
            player.Equip(weapon);
            // Weapon bonus: 10 + 5 = 15; choosing mod 2 adds its 3 for 18, read through the
            // equipped weapon after the change.
            Assert.Equal(15, player.CharacterStatistics.Strength);
            weapon.ActiveMod = 2;
            Assert.Equal("Edge", weapon.GetActiveMod.Name);
            Assert.Equal(18, player.CharacterStatistics.Strength);
            player.UnequipWeapon();
            Assert.Null(player.GetEquippedWeapon());
        }

        [Fact]
        public void CloneHasItsOwnEquipmentModifiersAndTree()
        {
            Player player = NewPlayer();
            player.CharacterSkillTree.SkillTiers.Add(new SkillTier { SkillEntries = { new SkillTierEntry() } });
            // The clone's equipment, modifiers and skill tree are its own, so changing them leaves
            // the original with no equipment, zero modifiers and no active entries.
            Player clone = (Player)player.Clone();
            clone.Equip(NewArmor(Armor.ArmorSlot.Armor, 9));
            clone.StatisticsModifiers.HealthPoints = -10;
            clone.CharacterSkillTree.SkillTiers[0].ActivateAdditionalEntries(1);
            Assert.Empty(player.EquippedEquipment);
            Assert.True(player.StatisticsModifiers.IsZero);
            Assert.Equal(0, player.CharacterSkillTree.NumActivatedEntries);
        }

        [Fact]
        public void SkillTreeTotalsActiveEntriesAndPartyPercent()
        {
            Player player = NewPlayer();
            SkillTier tier = new SkillTier();
            for (int i = 0; i < 3; i++)
                tier.SkillEntries.Add(new SkillTierEntry { GroupENCostDecrease = 1, StatisticsImprove = new StatisticsValue { Strength = 2 } });
            player.CharacterSkillTree.SkillTiers.Add(tier);
            // Two of the three entries become active: the cost decrease is 1 + 1 = 2 and strength
            // 10 + 2 × 2 = 14, and a 50% group increase then gives 14 × 1.5 = 21.
            tier.ActivateAdditionalEntries(2);
            Assert.Equal(2, player.CharacterSkillTree.NumActivatedEntries);
            Assert.Equal(2f, player.CharacterSkillTree.GroupENCostDecrease);
            Assert.Equal(14, player.CharacterStatistics.Strength);
            player.CharacterStatisticsGroupIncreasePercent = new StatisticsValue { Strength = 50 };
            Assert.Equal(21, player.CharacterStatistics.Strength);
        }
    }
}
