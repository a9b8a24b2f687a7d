using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// A party member in a battle.
    /// </summary>
    public class CombatantPlayer : Combatant
    {
        public Player Player { get; private set; }
        public override FightingCharacter Character { get { return Player; } }
        public override StatisticsValue Statistics { get { return Player.CurrentStatistics; } }
        public override StatisticsValue CharacterStatistics { get { return Player.CharacterStatistics; } }

        public CombatantPlayer(Player player)
        {
            Player = player;
        }
    }
}
