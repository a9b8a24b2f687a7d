using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// A monster in a battle, with its own copy of the statistics it starts with.
    /// </summary>
    public class CombatantMonster : Combatant
    {
        private StatisticsValue statistics;

        public Monster Monster { get; private set; }
        public override FightingCharacter Character { get { return Monster; } }

        protected override StatisticsValue CurrentStatistics
        {
            get { return statistics; }
            set { statistics = value; }
        }

        public CombatantMonster(Monster monster)
        {
            Monster = monster;
            statistics = monster.CharacterStatistics;
        }
    }
}
