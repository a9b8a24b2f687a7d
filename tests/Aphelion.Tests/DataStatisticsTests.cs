/*
 * Unit tests of the statistics value types. They cover field-by-field arithmetic, clamping, zero
 * checks and random rolls within a range. They also cover a stack of timed modifiers that expire
 * as turns advance. The Stats helper fills only health and energy and leaves every other field at
 * zero, so whole values can be compared with Assert.Equal.
 */
using System;
using AphelionData;
using Xunit;

namespace Aphelion.Tests
{
    public class DataStatisticsTests
    {
        static StatisticsValue Stats(float hp, float en) => new StatisticsValue { HealthPoints = hp, Energy = en };

        [Fact]
        public void OperatorsWorkFieldByField()
        {
            // Every operator works per field: 10+2=12 and 4+3=7, 10*2=20 and 4*3=12, scaling by -1
            // negates both, and halving gives 5 and 2.
            StatisticsValue a = Stats(10, 4), b = Stats(2, 3);
            Assert.Equal(Stats(12, 7), a + b);
            Assert.Equal(Stats(20, 12), a * b);
            Assert.Equal(Stats(-10, -4), a * -1f);
            Assert.Equal(Stats(5, 2), a / 2f);
        }

        [Fact]
        public void ApplyMaximumIsALowerBound()
        {
            // ApplyMaximum raises fields to the given floor: health -50 rises to -30, while energy
            // 5, already above -30, stays.
            StatisticsValue v = Stats(-50, 5);
            v.ApplyMaximum(Stats(-30, -30));
            Assert.Equal(Stats(-30, 5), v);
        }

        [Fact]
        public void ApplyMinimumIsAnUpperBound()
        {
            // ApplyMinimum caps fields at the given ceiling: energy 15 drops to 0, while health
            // -20, already below 0, stays.
            StatisticsValue v = Stats(-20, 15);
            v.ApplyMinimum(StatisticsValue.Zero);
            Assert.Equal(Stats(-20, 0), v);
        }

        [Fact]
        public void IsZeroOnlyForAllZero()
        {
            Assert.True(StatisticsValue.Zero.IsZero);
            Assert.False(new StatisticsValue { Crit = 1 }.IsZero);
        }

        [Fact]
        public void RangesRollWithinBounds()
        {
            // Health may vary from 2 to 4, while energy has equal bounds and must come out as
            // exactly 5.
            StatisticsRange range = new StatisticsRange { Minimum = Stats(2, 5), Maximum = Stats(4, 5) };
            // A fixed seed makes the 50 rolls the same on every run.
            Random random = new Random(1);
            for (int i = 0; i < 50; i++)
            {
                StatisticsValue v = range.GenerateValue(random), f = range.GenerateFloatValue(random);
                Assert.InRange(v.HealthPoints, 2, 4);
                // GenerateValue gives whole numbers, while GenerateFloatValue may give any value
                // in range.
                Assert.Equal(Math.Round(v.HealthPoints), v.HealthPoints);
                Assert.InRange(f.HealthPoints, 2, 4);
                Assert.Equal(5, f.Energy);
            }
            Assert.InRange(new Int32Range { Minimum = 3, Maximum = 3 }.GenerateValue(random), 3, 3);
        }

        [Fact]
        public void StackSumsEntriesAndExpiresThemByTurn()
        {
            // Poison lasts one turn and Flame two, so after one Advance only Flame remains, and
            // after the second the total returns to zero.
            StatisticsValueStack stack = new StatisticsValueStack();
            stack.AddStatistics(Stats(-5, 0), 1, StatusEffectType.Poison);
            stack.AddStatistics(Stats(-2, 0), 2, StatusEffectType.Flame);
            Assert.Equal(-7, stack.TotalStatistics.HealthPoints);
            stack.Advance();
            Assert.False(stack.EntryWithStatusEffectExists(StatusEffectType.Poison));
            Assert.True(stack.EntryWithStatusEffectExists(StatusEffectType.Flame));
            stack.Advance();
            Assert.True(stack.TotalStatistics.IsZero);
        }
    }
}
