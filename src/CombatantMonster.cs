using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// A monster in a battle.
    /// </summary>
    public class CombatantMonster : Combatant
    {
        private StatisticsValue statistics;

        public Monster Monster { get; private set; }
        public override FightingCharacter Character { get { return Monster; } }
        public override StatisticsValue Statistics { get { return statistics; } }
        public override StatisticsValue CharacterStatistics { get { return Monster.CharacterStatistics; } }

        public CombatantMonster(Monster monster)
        {
            Monster = monster;
            statistics = monster.CharacterStatistics;
        }
    }
}
