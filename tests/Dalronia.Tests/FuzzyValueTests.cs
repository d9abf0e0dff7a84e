/*
 * Tests fuzzy values made of min, mid and max bounds, each carrying a priority. The tests cover
 * the builder, length lookup by two flags and a fraction, and pooling of identical data. They also
 * cover merging by priority, then by size, with forced values summed, both for whole values and
 * slot by slot within groups.
 */
using Dalronia.Collections;
using Xunit;

namespace Dalronia.Tests
{
    public class FuzzyValueTests
    {
        [Fact]
        public void BuildersCreateValuesThatResolve()
        {
            FuzzyValue.Data.FuzzyNumberBuilder builder = new FuzzyValue.Data.FuzzyNumberBuilder(null, new FuzzyValue.Data(0, 0));
            builder.ApplyMin(10, 1);
            builder.ApplyMid(20, 1);
            builder.ApplyMax(40, 1);
            // The 99 given with 0 does not replace the 40 given with 1, as the expected text
            // shows.
            builder.ApplyMax(99, 0);
            FuzzyValue.Data data = builder.Create();
            Assert.Equal("10.00;20.00;40.00[0]", data.ToString());
            Assert.Equal(0, builder.Max);

            FuzzyValue value = FuzzyValue.Create(data, false, false);
            // The fraction picks a point between the bounds: −0.5 is halfway from mid 20 to min
            // 10, giving 15; 0.5 is halfway to max 40, giving 30; 3 goes past the range and stays
            // at 40.
            Assert.Equal(15, value.GetLength(true, true, -0.5));
            Assert.Equal(30, value.GetLength(false, true, 0.5));
            Assert.Equal(40, value.GetLength(false, false, 3));

            // An inverted value holds only for (false, false).
            FuzzyValue inverted = FuzzyValue.Create(5, 1, true);
            Assert.Equal(5, inverted.GetLength(false, false, 0));
            Assert.Equal(0, inverted.GetLength(true, false, 0));

            // Only Mid set: min and max follow it.
            Set<FuzzyValue.Data> pool = new Set<FuzzyValue.Data>();
            FuzzyValue.Data.FuzzyNumberBuilder pooled = new FuzzyValue.Data.FuzzyNumberBuilder(pool, FuzzyValue.ZeroNumber);
            pooled.ApplyMid(12, 1);
            FuzzyValue.Data first = pooled.Create();
            pooled.Reset();
            pooled.ApplyMid(12, 1);
            // Identical data taken from the pool comes back as the same instance.
            Assert.Same(first, pooled.Create());
            Assert.Equal("12.00[-2147483648]", first.ToString());
            // The pool's first entry holds 2 after both Create calls returned it.
            Assert.Equal(2, pool.entries[0].value);
        }

        [Fact]
        public void MergePicksByPriorityThenSizeAndSumsForcedValues()
        {
            FuzzyValue low = FuzzyValue.Create(1, 5, 9, 1, false);
            FuzzyValue high = FuzzyValue.Create(2, 3, 4, 2, false);
            // high's priority 2 beats low's 1, so the merge yields high's mid, 3.
            Assert.Equal(3, FuzzyValue.Merge(low, high).GetLength(true, true, 0));
            // Values at ForcePriority are summed instead of chosen: 3 + 4 = 7.
            Assert.Equal(7, FuzzyValue.Merge(FuzzyValue.Create(3, FuzzyValue.ForcePriority, false), FuzzyValue.Create(4, FuzzyValue.ForcePriority, false)).GetLength(false, false, 0));

            FuzzyValue.Data wide = new FuzzyValue.Data(5, 20, 30, 1);
            FuzzyValue.Data narrow = new FuzzyValue.Data(10, 20, 25, 1);
            FuzzyValue.Data merged = FuzzyValue.Data.Merge(wide, narrow);
            // Both have priority 1, so size decides: narrow spans 10 to 25, 15 units against
            // wide's 25, and is returned itself.
            Assert.Same(narrow, merged);

            FuzzyValue union = FuzzyValue.Union(FuzzyValue.Create(6, 1, true), FuzzyValue.Create(8, 1, false));
            // The union yields the uninverted value's 8.
            Assert.Equal(8, union.GetLength(true, true, 0));
            Assert.Same(FuzzyValue.Empty, FuzzyValue.Merge(null, FuzzyValue.Empty));

            // A group with shared slots joined with one whose slots differ: each slot merges the
            // group's own value with the other's.
            FuzzyValue.Data a = new FuzzyValue.Data(5, 5, 5, 1), b = new FuzzyValue.Data(10, 10, 10, 3), c = new FuzzyValue.Data(7, 7, 7, 2);
            FuzzyValue.Group united = new FuzzyValue.Group(a);
            united.UnionWith(new FuzzyValue.Group(b) { FalseTrue = c, TrueTrue = c });
            // In the FalseTrue slot the other group holds c, priority 2, which outranks a,
            // priority 1, so the result is c's 7; b's priority 3 never meets that slot.
            Assert.Equal(7, united.GetLength(false, true, 0));
            FuzzyValue.Group crossed = new FuzzyValue.Group(a);
            crossed.IntersectWith(new FuzzyValue.Group(b) { TrueFalse = c, TrueTrue = c });
            // Intersection also works slot by slot: in TrueFalse, c again outranks a.
            Assert.Equal(7, crossed.GetLength(true, false, 0));
        }
    }
}
