using Microsoft.Xna.Framework;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// A player or monster taking part in a battle.
    /// </summary>
    public abstract class Combatant
    {
        public Vector2 Position { get; set; }
        public Vector2 OriginalPosition { get; set; }
        public abstract FightingCharacter Character { get; }
        public AnimatingSprite CombatSprite { get { return Character.CombatSprite; } }
        public abstract StatisticsValue Statistics { get; }
        public abstract StatisticsValue CharacterStatistics { get; }
        public StatisticsValueStack BuffEffects { get; } = new StatisticsValueStack();
        public StatisticsValueStack HoTStatistics { get; } = new StatisticsValueStack();
        public StatisticsValueStack DoTStatistics { get; } = new StatisticsValueStack();
        public bool IsDeadOrDying { get { return Statistics.HealthPoints <= 0; } }
        public bool IsTurnTaken { get; set; }
        public int AttacksAvailable { get; set; } = 1;
        public int AttacksTaken { get; set; }
        public CombatAction CombatAction { get; set; }

        public void PayCostForSkill(Skill skill)
        {
        }

        public void Damage(StatisticsValue damage, int duration, bool isBreakAttack, bool isCritical, StatusEffectType statusEffectType)
        {
        }

        public void Heal(StatisticsValue healing, int duration, bool isBreakAttack)
        {
        }

        public void AddBuffEffect(StatisticsValue buffStatistics, int duration)
        {
        }
    }
}
