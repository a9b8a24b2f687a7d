using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// A party member in a battle. Its health, energy and shield are the player's, so damage
    /// taken stays after the battle.
    /// </summary>
    public class CombatantPlayer : Combatant
    {
        public Player Player { get; private set; }
        public override FightingCharacter Character { get { return Player; } }

        protected override StatisticsValue CurrentStatistics
        {
            get { return Player.CurrentStatistics; }
            set { Player.StatisticsModifiers = value + Player.CharacterStatistics * -1; }
        }

        public CombatantPlayer(Player player)
        {
            Player = player;
        }
    }
}
