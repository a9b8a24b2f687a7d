/*
 * End-to-end tests of the world menu's screens in a running new game. They cover items, skills,
 * equipment, ability points, crafting and party swaps. Helpers add gear to the shared inventory,
 * count it and look up party members by name. Each test then navigates with a fixed key sequence,
 * so the exact order of menu entries matters. Tests assert on the session's party and inventory,
 * or read private menu fields by reflection where no public member shows the result.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Aphelion;
using AphelionData;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Aphelion.Tests
{
    /// <summary>
    /// Each test starts a new game from the title screen, opens the world menu with Escape and
    /// drives its screens with keys, as a player does.
    /// </summary>
    [Collection("Game")]
    public class MenuTests : NewGameTests
    {
        public MenuTests(GameFixture game)
            : base(game)
        {
        }

        static Gear Give(string name, int count)
        {
            // AssetName is set to the same content path that Count compares against ContentName.
            // Without it, the added gear would not be found by that path.
            Gear gear = Session.SessionContent.Load<Gear>(@"Gear\" + name);
            gear.AssetName = @"Gear\" + name;
            Session.Party.AddToInventory(gear, count);
            return gear;
        }

        static int Count(string name)
        {
            ContentEntry<Gear> entry = Session.Party.InventoryFind(e => e.ContentName == name);
            // Returns 0 when the inventory holds no entry with that content name.
            return entry == null ? 0 : entry.Count;
        }

        static Player Member(string name)
        {
            return Session.Party.AllPlayersFind(p => p.Name == name);
        }

        [Fact]
        public void UsingAnItemChangesTheTargetAndTakesOneFromTheInventory()
        {
            Give(@"Items\Stimpack", 2);
            // Savion starts 50 health below his maximum.
            Member("Savion").StatisticsModifiers.HealthPoints = -50;
            Press(Keys.Escape);
            Assert.IsType<PauseGameMenu>(game.Top);
            // The four Enters are expected to open the item menu, choose the stimpack and use it
            // on Savion.
            Press(Keys.Enter, Keys.Enter, Keys.Enter, Keys.Enter);
            Assert.IsType<ItemMenu>(game.Top);
            // One stimpack raises Savion's health modifier from -50 to -10, and the inventory
            // drops from two to one.
            Assert.Equal(-10, Member("Savion").StatisticsModifiers.HealthPoints);
            Assert.Equal(1, Count(@"Items\Stimpack"));

            // On Ashley, at full health, it does nothing and stays; the last one heals Savion.
            Press(Keys.Down, Keys.Enter);
            Assert.Equal(1, Count(@"Items\Stimpack"));
            Press(Keys.Up, Keys.Enter);
            // The second stimpack lifts the modifier only to 0, not to 30, so healing stops at
            // full health.
            Assert.Equal(0, Member("Savion").StatisticsModifiers.HealthPoints);
            Assert.Equal(0, Count(@"Items\Stimpack"));
        }

        [Fact]
        public void MendHealsTheTargetAndItsNeighbourAndCostsTheUserEnergy()
        {
            // Both members start 60 below full health.
            Member("Savion").StatisticsModifiers.HealthPoints = -60;
            Member("Ashley").StatisticsModifiers.HealthPoints = -60;
            Press(Keys.Escape, Keys.Down, Keys.Enter, Keys.Right, Keys.Enter, Keys.Enter, Keys.Enter);
            Assert.IsType<SkillMenu>(game.Top);
            // Mend leaves each of them between 30 and 20 below full, so the healing falls in a
            // range rather than a fixed amount. It costs the user, Ashley, 6 energy.
            Assert.InRange(Member("Savion").StatisticsModifiers.HealthPoints, -30, -20);
            Assert.InRange(Member("Ashley").StatisticsModifiers.HealthPoints, -30, -20);
            Assert.Equal(-6, Member("Ashley").StatisticsModifiers.Energy);
        }

        [Fact]
        public void ASkillTheUserCannotAffordOffersNoTargets()
        {
            // Revive costs 100 energy, more than Ashley is expected to have.
            Member("Ashley").Skills.Add(new Skill { Name = "Revive", EnergyCost = 100, IsUsableFromMenu = true });
            // Ashley's Mend, then Revive below it.
            Press(Keys.Escape, Keys.Down, Keys.Enter, Keys.Right, Keys.Enter, Keys.Down);
            Assert.IsType<SkillMenu>(game.Top);
            // The private menuComponents field is read by reflection: component 1 holds the skill
            // list and component 2 the target list.
            MenuComponent[] components = (MenuComponent[])typeof(MultiMenu).GetField("menuComponents", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.Top);
            Assert.Equal("Revive", components[1].HighlightedMenuEntry.Text);
            // With Revive highlighted, the target list is null, since Ashley cannot pay for it.
            Assert.Null(components[2]);
        }

        [Fact]
        public void EquippingMovesGearBetweenInventoryAndPlayerAndTheModIsTheWearersOwn()
        {
            Give(@"Weapons\Rifle", 1);
            Press(Keys.Escape, Keys.Down, Keys.Down, Keys.Enter, Keys.Enter);
            Assert.IsType<EquipmentMenu>(game.Top);
            // Weapon slot, then Rifle below Unequip.
            Press(Keys.Enter, Keys.Down, Keys.Enter);
            Player savion = Member("Savion");
            // The rifle leaves the inventory for Savion, and the pistol it replaces goes back into
            // the inventory.
            Assert.Equal("Rifle", savion.GetEquippedWeapon().Name);
            Assert.Equal(0, Count(@"Weapons\Rifle"));
            Assert.Equal(1, Count(@"Weapons\Pistol"));

            // Mod screen: Stock (mod 2) adds 5 Armor to Savion, not to Ashley's rifle.
            float armor = savion.CharacterStatistics.Armor;
            Press(Keys.Down, Keys.Enter, Keys.Down, Keys.Enter);
            // Choosing the Stock mod sets ActiveMod to 2 and adds 5 to Savion's armor. Ashley's
            // rifle keeps ActiveMod 0, so the choice stays with the wearer.
            Assert.Equal(2, savion.GetEquippedWeapon().ActiveMod);
            Assert.Equal(armor + 5, savion.CharacterStatistics.Armor);
            Assert.Equal(0, Member("Ashley").GetEquippedWeapon().ActiveMod);

            // Unequip the shield: back to the inventory.
            Press(Keys.Down, Keys.Enter, Keys.Enter);
            Assert.Null(savion.GetEquippedArmor(Armor.ArmorSlot.Shield));
            Assert.Equal(1, Count(@"Shields\Deflector"));
        }

        [Fact]
        public void AbilityPointsAreCommittedOnLeavingAndRaiseThePartyStatistics()
        {
            float ashleyHealth = Member("Ashley").CharacterStatistics.HealthPoints;
            Press(Keys.Escape, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Enter);
            Assert.IsType<AbilityMenu>(game.Top);
            // Savion, level 6, has two points: the second entry of Vigor costs both. Switching to
            // the next member commits them.
            Press(Keys.Right, Keys.Right, Keys.Enter, Keys.E);
            // Only Vigor's first two entries are active after committing. Both were bought with
            // Savion's two points.
            SkillTier vigor = Member("Savion").CharacterSkillTree.SkillTiers[0];
            Assert.Equal(new[] { true, true, false, false }, vigor.SkillEntries.Select(e => e.Active));
            Press(Keys.Escape);
            // Committing the Vigor entries raises Ashley's health by 5%, compared to three
            // decimals.
            Assert.Equal(ashleyHealth * 1.05f, Member("Ashley").CharacterStatistics.HealthPoints, 3);
        }

        [Fact]
        public void ChoosingAnActiveAbilityGivesBackItsTiersReservedPoints()
        {
            // Level 9 gives three points, one of them spent on Vigor's first entry.
            Member("Savion").CharacterLevel = 9;
            Member("Savion").CharacterSkillTree.SkillTiers[0].SkillEntries[0].Active = true;
            Press(Keys.Escape, Keys.Down, Keys.Down, Keys.Down, Keys.Enter, Keys.Enter);
            // The private SkillPointsAvailable field of AbilityMenu is read by reflection, since
            // no public member exposes it.
            FieldInfo available = typeof(AbilityMenu).GetField("SkillPointsAvailable", BindingFlags.NonPublic | BindingFlags.Instance);
            Press(Keys.Right, Keys.Right, Keys.Enter);
            // Of three points with one already spent, choosing the next entry leaves one
            // available.
            Assert.Equal(1, available.GetValue(game.Top));
            Press(Keys.Left, Keys.Enter);
            // Choosing the active first entry gives back the points reserved in its tier, bringing
            // the count to two.
            Assert.Equal(2, available.GetValue(game.Top));
        }

        [Fact]
        public void CraftingTakesTheIngredientsAndAddsTheItem()
        {
            Give(@"Items\CraftingMaterials\Scrap", 3);
            Press(Keys.Escape, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
            Assert.IsType<CraftingMenu>(game.Top);
            // Armor tab, Plating, Yes.
            Press(Keys.Down, Keys.Down, Keys.Enter, Keys.Enter, Keys.Right, Keys.Enter);
            // Crafting Plating uses two of the three scrap and adds one Plating to the inventory.
            Assert.Equal(1, Count(@"Items\CraftingMaterials\Scrap"));
            Assert.Equal(1, Count(@"Armor\Plating"));
        }

        [Fact]
        public void SwappingMembersChangesTheActivePartyAndLeavingRestartsTheLoaders()
        {
            Press(Keys.Escape);
            // Six Downs move the highlight to the entry that opens the party swap screen.
            Press(Enumerable.Repeat(Keys.Down, 6).ToArray());
            // Savion, then Drake in the swap popup (its highlight starts before the first row).
            Press(Keys.Enter, Keys.Enter, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
            // Drake takes Savion's place at the head of the active party, and Savion becomes the
            // only inactive member.
            Assert.Equal(new[] { "Drake", "Ashley", "Rita" }, Session.Party.ActivePlayers.Select(p => p.Name));
            Assert.Equal("Savion", Assert.Single(Session.Party.InactivePlayers).Name);

            Press(Keys.Escape, Keys.Escape);
            Assert.IsType<GameplayScreen>(game.Top);
            // Leaving the menu is expected to restart both preloaders, so neither thread is still
            // Unstarted.
            Assert.NotEqual(ThreadState.Unstarted, Session.Preloader[Session.CraftingMenuContent].ThreadState);
            Assert.NotEqual(ThreadState.Unstarted, Session.Preloader[Session.CombatContent].ThreadState);
        }

        [Fact]
        public void WorldMenuOpensRightAfterAMapChangeWhileTheCombatPreloaderLoads()
        {
            // Walking right from (41,14) changes the map. WhileLoading returns while the combat
            // preloader is still running.
            Leader.TilePosition = new Microsoft.Xna.Framework.Point(41, 14);
            Hold(Keys.Right, 8);
            WhileLoading();
            // The menu must open and close while that loader is alive.
            Assert.True(Session.Preloader[Session.CombatContent].IsAlive);

            Press(Keys.Escape);
            Assert.IsType<PauseGameMenu>(game.Top);
            Press(Keys.Escape);
            Assert.IsType<GameplayScreen>(game.Top);
        }

        [Fact]
        public void ItemsAreUsedOnTheLivingAndRevivesOnTheFallen()
        {
            Player rita = Member("Rita");
            Item stimpack = (Item)Give(@"Items\Stimpack", 1);
            Item reviver = (Item)Give(@"Items\Reviver", 1);
            // Setting the modifier to minus her full health drops Rita's current health to zero,
            // so she counts as fallen.
            rita.StatisticsModifiers.HealthPoints = -rita.CharacterStatistics.HealthPoints;
            // A stimpack fails on a fallen member, while a reviver succeeds and brings Rita back
            // at 30 health.
            Assert.False(ItemMenu.UseItemOnPlayer(rita, stimpack));
            Assert.True(ItemMenu.UseItemOnPlayer(rita, reviver));
            Assert.Equal(30, rita.CurrentStatistics.HealthPoints);
            // A second reviver fails now that Rita is alive again.
            Assert.False(ItemMenu.UseItemOnPlayer(rita, reviver));
        }
    }
}
