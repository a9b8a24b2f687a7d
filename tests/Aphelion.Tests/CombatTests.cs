/*
 * Drives the static CombatEngine through whole battles and through single combatant calls,
 * checking damage, turn order, timed effects, rewards and the break gauge. xUnit builds the class
 * anew for each test, so each test gets a fresh Session: it is made without its constructor, given
 * its fields by reflection and installed as the private static singleton, and Dispose removes it
 * again. Tests make players, who join the party kept in a field, and monsters, and hand them to
 * Battle. They then advance the engine with Frame, RunUntil and Press, which feed a keyboard state
 * to InputManager before each 100 ms engine update.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Aphelion;
using AphelionData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Aphelion.Tests
{
    /// <summary>
    /// Battles built from players and monsters made here, on a session holding just a party, a
    /// game mode, the HUD and the game's content; keys reach the HUD as a player presses them.
    /// </summary>
    [Collection("Game")]
    public class CombatTests : IDisposable
    {
        readonly GameFixture game;
        /// <summary>
        /// The party written into the session; NewPlayer adds to it, and the reward tests read
        /// credits, inventory and kills from it.
        /// </summary>
        readonly Party party;

        public CombatTests(GameFixture game)
        {
            this.game = game;
            game.Clear();
            ContentManager content = new ContentManager(game.Game.Services, "Content");
            Fonts.LoadContent(content);
            // GetUninitializedObject skips Session's constructor, so every field stays null or
            // zero until a Set call below writes it.
            Session session = (Session)RuntimeHelpers.GetUninitializedObject(typeof(Session));
            party = new Party(new GameStartDescription(), content);
            Set(session, "party", party);
            Set(session, "gameMode", new GameMode("Normal", 1, 1, 1, 1));
            Set(session, "hud", new Hud(game.ScreenManager));
            Set(session, "screenManager", game.ScreenManager);
            // Menu and session content share one content manager, so an asset loaded through
            // either comes from the same cache.
            Set(session, "menuContent", content);
            Set(session, "sessionContent", content);
            // Writing the private static singleton means code that reads the session through that
            // field gets this object.
            typeof(Session).GetField("singleton", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, session);
        }

        public void Dispose()
        {
            // Clearing the singleton keeps a later test from running against this session and its
            // party.
            typeof(Session).GetField("singleton", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Writes a private instance field by name; if no field has that name, GetField returns
        /// null and SetValue then throws, failing the constructor.
        /// </summary>
        static void Set(Session session, string field, object value)
        {
            typeof(Session).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(session, value);
        }

        /// <summary>
        /// Each player has 100 health, 20 energy and 20 strength and joins the session's party;
        /// only initiative varies between tests.
        /// </summary>
        Player NewPlayer(float initiative)
        {
            Player player = new Player
            {
                Name = "Savion",
                BaseStatistics = new StatisticsValue { HealthPoints = 100, Energy = 20, Strength = 20, Initiative = initiative },
                CombatSprite = new AnimatingSprite(),
            };
            party.JoinParty(player);
            return player;
        }

        /// <summary>
        /// Monsters stay out of the party and have 10 strength; health and initiative vary per
        /// test.
        /// </summary>
        static Monster NewMonster(float health, float initiative)
        {
            return new Monster
            {
                Name = "Drone",
                BaseStatistics = new StatisticsValue { HealthPoints = health, Strength = 10, Initiative = initiative },
                CombatSprite = new AnimatingSprite(),
            };
        }

        /// <summary>
        /// Starts the engine on one list and returns a separate list of the same combatants, so
        /// changes the engine makes to its own list do not show in the caller's copy.
        /// </summary>
        static List<Combatant> Battle(params Combatant[] combatants)
        {
            CombatEngine.Begin(new List<Combatant>(combatants));
            return new List<Combatant>(combatants);
        }

        /// <summary>
        /// One 100 ms battle frame with these keys held.
        /// </summary>
        static void Frame(params Keys[] keys)
        {
            // Each call replaces the held keys, so a key passed to one frame is released in the
            // next frame that omits it.
            InputManager.Update(new KeyboardState(keys), new MouseState(), new GamePadState());
            // The engine updates only while a battle is active, so frames after a flight or a win
            // still feed input without advancing combat; each update has 100 ms elapsed and zero
            // total time.
            if (CombatEngine.IsActive)
                CombatEngine.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(100)));
        }

        /// <summary>
        /// Runs frames, pressing nothing, until the condition holds (at most 20 s of battle).
        /// </summary>
        static void RunUntil(Func<bool> condition)
        {
            // At 100 ms a frame, 200 frames cap the wait at 20 s; the condition is checked before
            // each frame, so a condition that already holds runs no frame.
            for (int i = 0; i < 200 && !condition(); i++)
                Frame();
            Assert.True(condition());
        }

        /// <summary>
        /// Waits for the player's turn, then presses the keys one frame each.
        /// </summary>
        static void Press(params Keys[] keys)
        {
            // Waiting until the highlighted combatant has no action chosen and no delay is running
            // makes the keys reach the player's choice, not a pending or delayed action.
            RunUntil(() => CombatEngine.IsPlayersTurn && CombatEngine.HighlightedCombatant.CombatAction == null && !CombatEngine.IsDelaying);
            foreach (Keys key in keys)
            {
                // The empty frame after each key releases it before the next key is held.
                Frame(key);
                Frame();
            }
        }

        [Fact]
        public void AttackLowersTheFirstMonstersHealth()
        {
            CombatantMonster monster = new CombatantMonster(NewMonster(100, 1));
            Battle(new CombatantPlayer(NewPlayer(10)), monster, new CombatantMonster(NewMonster(100, 1)));
            Press(Keys.Up, Keys.Enter);
            RunUntil(() => monster.Statistics.HealthPoints < 100);
            // With strength 20 the hit is expected to take between 18 and 22.5, leaving health
            // between 77.5 and 82; Monsters[1], the other monster, stays at full health.
            Assert.InRange(monster.Statistics.HealthPoints, 100 - 22.5f, 100 - 18);
            Assert.Equal(100, CombatEngine.Monsters[1].Statistics.HealthPoints);
        }

        [Fact]
        public void HudShowsAPlayerWithNoShield()
        {
            // The HUD loads its content from the session's menu content before drawing; the test
            // passes when Draw throws nothing for a player whose shield statistic is zero.
            Session.Hud.LoadContent(Session.MenuContent);
            Texture2D portrait = new Texture2D(game.Game.GraphicsDevice, 1, 1);
            Player player = NewPlayer(10);
            Monster monster = NewMonster(100, 1);
            player.PortraitTexture = monster.PortraitTexture = portrait;
            Battle(new CombatantPlayer(player), new CombatantMonster(monster));
            RunUntil(() => CombatEngine.IsPlayersTurn);
            Session.Hud.Draw();
        }

        [Fact]
        public void MonsterTurnHitsAPlayer()
        {
            Player player = NewPlayer(6);
            // Initiative 10 against the player's 6 lets the monster act first, so waiting for the
            // player's turn runs its attack: strength 10 takes 9 to 11 health, and the combo stays
            // at 0.
            Battle(new CombatantPlayer(player), new CombatantMonster(NewMonster(100, 10)));
            RunUntil(() => CombatEngine.IsPlayersTurn);
            Assert.InRange(player.CurrentStatistics.HealthPoints, 100 - 11, 100 - 9);
            Assert.Equal(0, CombatEngine.Combo);
        }

        [Fact]
        public void WinningGrantsExperienceCreditsAndGear()
        {
            Player player = NewPlayer(10);
            // One health point lets a single attack, Enter on the player's turn, end the battle.
            Monster monster = NewMonster(1, 1);
            monster.ExperienceReward = 40;
            monster.CreditReward = 25;
            // As the only drop, with weight 100, the gel is expected to be the first inventory
            // item.
            monster.GearDrops.Add(new WeightedContentEntry<Gear> { ContentName = @"Drops\RepairGel", Weight = 100 });
            Battle(new CombatantPlayer(player), new CombatantMonster(monster));
            Press(Keys.Enter);
            RunUntil(() => !CombatEngine.IsActive);
            Assert.Equal(40, player.Experience);
            Assert.Equal(25, party.PartyCredits);
            Assert.Equal("Repair Gel", party.Inventory[0].Content.Name);
            Assert.Equal(1, party.MonsterKills["Drone"]);
            // Winning leaves a VictoryScreen among the screen manager's screens.
            Assert.Contains(game.ScreenManager.GetScreens(), screen => screen is VictoryScreen);
        }

        [Fact]
        public void FleeingEndsTheBattleWithoutRewards()
        {
            // Initiative 0 gives the player the first turn; Down then Enter flees, and the battle
            // is already over when Press returns.
            Battle(new CombatantPlayer(NewPlayer(10)), new CombatantMonster(NewMonster(100, 0)));
            Press(Keys.Down, Keys.Enter);
            Assert.False(CombatEngine.IsActive);
            Assert.Equal(0, party.PartyCredits);
            Assert.DoesNotContain(game.ScreenManager.GetScreens(), screen => screen is VictoryScreen);
        }

        [Fact]
        public void TurnsGoByInitiativeWithTheQuickestTwice()
        {
            // Initiatives 3, 0, 6 and 3: the quickest, at 6, gets two attacks and the others one
            // each.
            CombatantPlayer slow = new CombatantPlayer(NewPlayer(3));
            CombatantPlayer still = new CombatantPlayer(NewPlayer(0));
            CombatantMonster quick = new CombatantMonster(NewMonster(100, 6));
            CombatantMonster tie = new CombatantMonster(NewMonster(100, 3));
            Battle(slow, still, quick, tie);
            Assert.Equal(2, quick.AttacksAvailable);
            Assert.Equal(1, tie.AttacksAvailable);
            List<Combatant> order = new List<Combatant>();
            // The loop does the turn bookkeeping by hand: each pick counts one attack and marks
            // the turn taken once attacks taken reach attacks available, so quick is picked twice
            // before it is done.
            for (int i = 0; i < 5; i++)
            {
                Combatant next = CombatEngine.NextCombatant();
                order.Add(next);
                next.IsTurnTaken = ++next.AttacksTaken >= next.AttacksAvailable;
            }
            // After quick's two turns, the player slow goes before the monster tie at the same
            // initiative 3, and still, at 0, goes last; once every turn is taken NextCombatant
            // returns null.
            Assert.Equal(new Combatant[] { quick, quick, slow, tie, still }, order);
            Assert.Null(CombatEngine.NextCombatant());
        }

        [Fact]
        public void DamageAndHealingStayWithinBounds()
        {
            Player player = NewPlayer(1);
            player.BaseStatistics = new StatisticsValue { HealthPoints = 100, Shield = 20, Armor = 100, Initiative = 1 };
            CombatantPlayer combatant = new CombatantPlayer(player);
            Battle(combatant, new CombatantMonster(NewMonster(100, 1)));
            // The mode is swapped after Battle, and the expected numbers below use its doubling.
            Set(GetSession(), "gameMode", new GameMode("Galaxy", 1, 1, 1, 2));

            // 30 doubled by the game mode, halved by 100 armor; the shield takes 20 of it.
            combatant.Damage(new StatisticsValue { HealthPoints = 30 }, 0, false, false, StatusEffectType.None);
            // Trace: 30 × 2 = 60, halved to 30 by the armor; 20 empties the shield and the other
            // 10 leaves health at 90.
            Assert.Equal(new[] { 0f, 90f }, new[] { player.CurrentStatistics.Shield, player.CurrentStatistics.HealthPoints });
            // A critical break attack passes armor and shield: 30 * 2 * 1.5.
            combatant.Damage(new StatisticsValue { HealthPoints = 30 }, 0, true, true, StatusEffectType.None);
            // 30 × 2 × 1.5 = 90 equals the remaining health, so health reaches 0 and the combatant
            // counts as dead or dying.
            Assert.Equal(0, player.CurrentStatistics.HealthPoints);
            Assert.True(combatant.IsDeadOrDying);
            // A heal of 500 is capped at the 100 base health, and the shield refills to 5, below
            // its 20 maximum; the heal applies even though the combatant is dead or dying.
            combatant.Heal(new StatisticsValue { HealthPoints = 500, Shield = 5 }, 0, false);
            Assert.Equal(new[] { 5f, 100f }, new[] { player.CurrentStatistics.Shield, player.CurrentStatistics.HealthPoints });
        }

        Session GetSession()
        {
            // Reads back the session the constructor installed, so Set can change its fields
            // during a test.
            return (Session)typeof(Session).GetField("singleton", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        [Fact]
        public void TimedEffectsActAtTheStartOfTurns()
        {
            CombatantMonster monster = new CombatantMonster(NewMonster(100, 1));
            Battle(new CombatantPlayer(NewPlayer(1)), monster);
            // Damage over two turns with poison and a one-turn heal change nothing yet, while the
            // one-turn buff raises strength from 10 to 15 at once.
            monster.Damage(new StatisticsValue { HealthPoints = 10 }, 2, false, false, StatusEffectType.Poison);
            monster.Heal(new StatisticsValue { HealthPoints = 4 }, 1, false);
            monster.AddBuffEffect(new StatisticsValue { Strength = 5 }, 1);
            Assert.Equal(new[] { 100f, 15f }, new[] { monster.Statistics.HealthPoints, monster.Statistics.Strength });
            Assert.True(monster.DoTStatistics.EntryWithStatusEffectExists(StatusEffectType.Poison));

            // First turn start: 100 − 10 poison + 4 heal = 94, and the buff expires, returning
            // strength to 10.
            monster.StartTurn();
            Assert.Equal(new[] { 94f, 10f }, new[] { monster.Statistics.HealthPoints, monster.Statistics.Strength });
            // Second turn start: another full 10 of poison gives 84, after which the poison entry
            // is gone.
            monster.StartTurn();
            Assert.Equal(84, monster.Statistics.HealthPoints);
            Assert.False(monster.DoTStatistics.EntryWithStatusEffectExists(StatusEffectType.Poison));
        }

        [Fact]
        public void StasisHoldsAMonsterForItsTurn()
        {
            Player player = NewPlayer(1);
            CombatantMonster monster = new CombatantMonster(NewMonster(100, 10));
            Battle(new CombatantPlayer(player), monster);
            // Zero damage for one turn with Stasis; the monster's initiative 10 would otherwise
            // let it attack before the player's turn.
            monster.Damage(StatisticsValue.Zero, 1, false, false, StatusEffectType.Stasis);
            RunUntil(() => CombatEngine.IsPlayersTurn);
            // Its turn is marked taken without an attack, so the player keeps all 100 health.
            Assert.True(monster.IsTurnTaken);
            Assert.Equal(100, player.CurrentStatistics.HealthPoints);
        }

        [Fact]
        public void HitsBuildComboAndBreakAndABreakHitsEveryMonster()
        {
            Player player = NewPlayer(10);
            player.BreakFactor = 1;
            CombatantMonster first = new CombatantMonster(NewMonster(1000, 1));
            CombatantMonster second = new CombatantMonster(NewMonster(1000, 1));
            CombatantPlayer combatant = new CombatantPlayer(player);
            Battle(combatant, first, second);
            // Pressing B with an empty gauge does nothing to the monsters, and the HUD text says
            // why.
            Press(Keys.B);
            Assert.Equal("The break gauge is not full", Session.Hud.ActionText);
            // Up then Enter hits the first monster; the next Press waits for the player's second
            // action in the same turn, and Enter hits again.
            Press(Keys.Up, Keys.Enter);
            Press(Keys.Enter);
            RunUntil(() => combatant.IsTurnTaken);
            Assert.Equal(2, CombatEngine.Combo);
            // Two hits of about 20 (level 1): 20 / 0.5 each.
            Assert.InRange(party.BreakValue, 70, 90);
            // Plain attacks strike a single monster, so the second one is untouched.
            Assert.Equal(1000, second.Statistics.HealthPoints);

            // The gauge is filled by hand; by the player's next turn the combo has reset to 0.
            party.BreakValue = 100;
            RunUntil(() => CombatEngine.IsPlayersTurn && !CombatEngine.IsDelaying);
            Assert.Equal(0, CombatEngine.Combo);
            Press(Keys.B);
            // With a full gauge, B triggers the break, which strikes the second monster too and
            // empties the gauge.
            RunUntil(() => second.Statistics.HealthPoints < 1000);
            Assert.Equal(0, party.BreakValue);
        }
    }
}
