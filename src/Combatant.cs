using System;
using Microsoft.Xna.Framework;
using AphelionData;

namespace Aphelion
{
    /// <summary>
    /// A player or monster taking part in a battle: where it stands, its statistics as they
    /// stand now, the timed effects on it and its turn.
    /// </summary>
    public abstract class Combatant
    {
        /// <summary>
        /// A critical hit deals this many times the damage.
        /// </summary>
        public const float CriticalFactor = 1.5f;

        public Vector2 Position { get; set; }
        public Vector2 OriginalPosition { get; set; }
        public abstract FightingCharacter Character { get; }
        public AnimatingSprite CombatSprite { get { return Character.CombatSprite; } }

        /// <summary>
        /// Health, energy and shield as they stand now, without the buffs.
        /// </summary>
        protected abstract StatisticsValue CurrentStatistics { get; set; }

        /// <summary>
        /// The statistics now, buffs included.
        /// </summary>
        public StatisticsValue Statistics { get { return CurrentStatistics + BuffEffects.TotalStatistics; } }
        public StatisticsValue CharacterStatistics { get { return Character.CharacterStatistics; } }
        public StatisticsValueStack BuffEffects { get; } = new StatisticsValueStack();
        public StatisticsValueStack HoTStatistics { get; } = new StatisticsValueStack();
        public StatisticsValueStack DoTStatistics { get; } = new StatisticsValueStack();
        public bool IsDeadOrDying { get { return CurrentStatistics.HealthPoints <= 0; } }
        public bool IsTurnTaken { get; set; }
        public int AttacksAvailable { get; set; } = 1;
        public int AttacksTaken { get; set; }
        public CombatAction CombatAction { get; set; }

        /// <summary>
        /// Takes a skill's energy cost, less the party's group decrease for players.
        /// </summary>
        public void PayCostForSkill(Skill skill)
        {
            float decrease = 0;
            if (this is CombatantPlayer)
                foreach (CombatantPlayer player in CombatEngine.Players)
                    decrease += player.Player.CharacterSkillTree.GroupENCostDecrease;
            StatisticsValue current = CurrentStatistics;
            current.Energy = Math.Max(current.Energy - Math.Max(skill.EnergyCost - decrease, 0), 0);
            CurrentStatistics = current;
        }

        /// <summary>
        /// Damage from monsters (every player is hit by monsters only) is scaled by the game mode. With a
        /// duration the damage is dealt at the start of each of that many turns instead of now.
        /// </summary>
        public void Damage(StatisticsValue damage, int duration, bool isBreakAttack, bool isCritical, StatusEffectType statusEffectType)
        {
            if (this is CombatantPlayer)
                damage = damage * Session.GameMode.DamageModifier;
            if (isCritical)
                damage = damage * CriticalFactor;
            if (duration > 0)
                DoTStatistics.AddStatistics(damage, duration, statusEffectType);
            else
                ApplyDamage(damage, isBreakAttack, isCritical);
        }

        /// <summary>
        /// Armor lowers health damage (100 armor halves it) and the shield takes it before health
        /// does; a break attack passes both. Nothing falls below zero.
        /// </summary>
        private void ApplyDamage(StatisticsValue damage, bool isBreakAttack, bool isCritical)
        {
            StatisticsValue current = CurrentStatistics;
            float health = damage.HealthPoints;
            if (!isBreakAttack)
            {
                health = health * 100 / (100 + Math.Max(Statistics.Armor, 0));
                float absorbed = MathHelper.Clamp(current.Shield, 0, health);
                current.Shield -= absorbed;
                health -= absorbed;
            }
            current.Shield = Math.Max(current.Shield - damage.Shield, 0);
            current.Energy = Math.Max(current.Energy - damage.Energy, 0);
            current.HealthPoints = Math.Max(current.HealthPoints - health, 0);
            CurrentStatistics = current;
            CombatEngine.AddCombatEffect(this, (isCritical ? "Critical " : "") + Math.Round(damage.HealthPoints),
                isCritical ? Color.Yellow : Color.White);
        }

        /// <summary>
        /// Restores health, energy and shield up to the character's full statistics; with a
        /// duration, at the start of each of that many turns instead.
        /// </summary>
        public void Heal(StatisticsValue healing, int duration, bool isBreakAttack)
        {
            if (duration > 0)
            {
                HoTStatistics.AddStatistics(healing, duration, StatusEffectType.None);
                return;
            }
            StatisticsValue current = CurrentStatistics;
            current.HealthPoints = Math.Min(current.HealthPoints + healing.HealthPoints, CharacterStatistics.HealthPoints);
            current.Energy = Math.Min(current.Energy + healing.Energy, CharacterStatistics.Energy);
            current.Shield = Math.Min(current.Shield + healing.Shield, CharacterStatistics.Shield);
            CurrentStatistics = current;
            CombatEngine.AddCombatEffect(this, "+" + Math.Round(healing.HealthPoints + healing.Energy + healing.Shield), Color.LightGreen);
        }

        public void AddBuffEffect(StatisticsValue buffStatistics, int duration)
        {
            BuffEffects.AddStatistics(buffStatistics, duration, StatusEffectType.None);
        }

        /// <summary>
        /// Starts the combatant's turn: damage and healing over time are dealt and every timed
        /// effect loses a turn.
        /// </summary>
        public void StartTurn()
        {
            if (DoTStatistics.Entries.Count > 0)
                ApplyDamage(DoTStatistics.TotalStatistics, false, false);
            if (HoTStatistics.Entries.Count > 0)
                Heal(HoTStatistics.TotalStatistics, 0, false);
            DoTStatistics.Advance();
            HoTStatistics.Advance();
            BuffEffects.Advance();
        }
    }
}
