using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A set of character statistics. Used for base values, bonuses and the modifiers (damage
    /// taken, energy spent) that are added to them; assets list only the non-zero fields.
    /// </summary>
    public struct StatisticsValue
    {
        [ContentSerializer(Optional = true)]
        public float HealthPoints;
        [ContentSerializer(Optional = true)]
        public float Energy;
        [ContentSerializer(Optional = true)]
        public float Shield;
        [ContentSerializer(Optional = true)]
        public float Strength;
        [ContentSerializer(Optional = true)]
        public float Agility;
        [ContentSerializer(Optional = true)]
        public float Intelligence;
        [ContentSerializer(Optional = true)]
        public float Crit;
        [ContentSerializer(Optional = true)]
        public float Armor;
        [ContentSerializer(Optional = true)]
        public float Deflectors;
        [ContentSerializer(Optional = true)]
        public float Evasion;
        [ContentSerializer(Optional = true)]
        public float Initiative;

        public static StatisticsValue Zero
        {
            get { return new StatisticsValue(); }
        }

        [ContentSerializerIgnore]
        public bool IsZero
        {
            get { return Equals(Zero); }
        }

        internal static StatisticsValue combine(StatisticsValue a, StatisticsValue b, Func<float, float, float> f)
        {
            StatisticsValue r;
            r.HealthPoints = f(a.HealthPoints, b.HealthPoints);
            r.Energy = f(a.Energy, b.Energy);
            r.Shield = f(a.Shield, b.Shield);
            r.Strength = f(a.Strength, b.Strength);
            r.Agility = f(a.Agility, b.Agility);
            r.Intelligence = f(a.Intelligence, b.Intelligence);
            r.Crit = f(a.Crit, b.Crit);
            r.Armor = f(a.Armor, b.Armor);
            r.Deflectors = f(a.Deflectors, b.Deflectors);
            r.Evasion = f(a.Evasion, b.Evasion);
            r.Initiative = f(a.Initiative, b.Initiative);
            return r;
        }

        /// <summary>
        /// Raises every field below the matching field of the bound to it: the bound is the lowest
        /// value allowed. Example: damage.ApplyMaximum(Zero) drops negative damage; modifiers
        /// .ApplyMaximum(CharacterStatistics * -1) keeps current statistics from going below zero.
        /// </summary>
        public void ApplyMaximum(StatisticsValue minimum)
        {
            this = combine(this, minimum, Math.Max);
        }

        /// <summary>
        /// Lowers every field above the matching field of the bound to it: the bound is the highest
        /// value allowed. Example: modifiers.ApplyMinimum(Zero) stops healing past the maximum.
        /// </summary>
        public void ApplyMinimum(StatisticsValue maximum)
        {
            this = combine(this, maximum, Math.Min);
        }

        public static StatisticsValue operator +(StatisticsValue a, StatisticsValue b)
        {
            return combine(a, b, (x, y) => x + y);
        }

        /// <summary>
        /// Field by field product.
        /// </summary>
        public static StatisticsValue operator *(StatisticsValue a, StatisticsValue b)
        {
            return combine(a, b, (x, y) => x * y);
        }

        public static StatisticsValue operator *(StatisticsValue a, float b)
        {
            return combine(a, a, (x, y) => x * b);
        }

        public static StatisticsValue operator /(StatisticsValue a, float b)
        {
            return combine(a, a, (x, y) => x / b);
        }
    }
}
