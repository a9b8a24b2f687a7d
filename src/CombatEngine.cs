using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// Runs a battle: the combatants, their turns and actions, and its end.
    /// </summary>
    static class CombatEngine
    {
        private static object combatSingletonLock = new object();
        private static List<CombatantPlayer> players = new List<CombatantPlayer>();
        private static List<CombatantMonster> monsters = new List<CombatantMonster>();
        private static List<Combatant> secondaryTargetedCombatants = new List<Combatant>();

        public static object CombatSingletonLock { get { return combatSingletonLock; } }
        public static bool IsActive { get; private set; }
        public static bool IsPlayersTurn { get; private set; }
        public static bool IsDelaying { get; private set; }
        public static int Combo { get; set; }
        public static Cutscene UnderneathLayer { get; private set; }
        public static Cutscene TopmostLayer { get; private set; }
        public static Texture2D CombatTexture { get; private set; }
        public static List<CombatantPlayer> Players { get { return players; } }
        public static List<CombatantMonster> Monsters { get { return monsters; } }
        public static Combatant HighlightedCombatant { get; private set; }
        public static Combatant PrimaryTargetedCombatant { get; private set; }
        public static List<Combatant> SecondaryTargetedCombatants { get { return secondaryTargetedCombatants; } }
        public static Combatant FirstEnemyTarget { get; private set; }

        public static void StartNewCombat(RandomCombat randomCombat)
        {
        }

        public static void StartNewCombat(MapEntry<FixedCombat> fixedCombatEntry)
        {
        }

        public static void StartNewCombat(MapEntry<FixedCombat> fixedCombatEntry, CutsceneScreen cutsceneScreen)
        {
        }

        public static void Update(GameTime gameTime)
        {
        }

        public static void Draw(GameTime gameTime)
        {
        }

        public static void StartBreakAttack()
        {
        }

        public static void AttemptFlee()
        {
        }
    }
}
