/*
 * The tests check FloatRange enumeration in descending order and its fractional index lookups, the
 * combination of two ranges by intersection or union with snapping, the merge of irregular ranges,
 * intervals with open or unordered bounds and scaling, and the helpers for linear interpolation,
 * clamping, binary search and classifying step regularity. Each expected value follows from small
 * inputs worked by hand.
 */
using System.Linq;
using Tools.Math;
using Tools.Math.Ranges;
using Tools.Math.Searching;
using Xunit;

namespace Tools.Tests
{
    // Interpolation, ranges and intervals behind 011's grid/scan maths and measurement combination.
    public class MathRangesTests
    {
        [Fact]
        public void DescendingRange_EnumeratesAndFindsIndices()
        {
            // 10 down to 0 in steps of 2.5 gives 5 values.
            var range = new FloatRange(10, 0, 2.5f);
            FloatRangeEnumerator e = range.GetEnumerator(true);
            Assert.Equal(5, e.Count());
            Assert.Equal(new[] { 10f, 7.5f, 5f, 2.5f, 0f }, e.ToArray());
            Assert.Equal(2f, e.IndexOfValue(5));
            // 6.25 lies halfway between 7.5 at index 1 and 5 at index 2, so the index is 1.5.
            Assert.Equal(1.5f, e.IndexOfValue(6.25f));
            // -3 is below every value; the closest is 0 at index 4.
            Assert.Equal(4, e.IndexOfClosestValue(-3));
            Assert.False(e.Encloses(-0.1f));
            // With To as NaN it follows from the count: 0 + (5 - 1) * 0.5 = 2.
            Assert.Equal(2f, new FloatRange(0, float.NaN, 0.5f, 5).To);
            // From equals To, so there is exactly one value.
            Assert.Equal(1, new FloatRange(3, 3, float.NaN, 1).GetEnumerator(true).Count());
        }

        [Fact]
        public void RangeCombiner_FollowsTheBoundsRule()
        {
            var a = new FloatRange(0, 10, 1);
            var b = new FloatRange(20, 5, 0.5f);
            // 0..10 and 5..20 overlap on 5..10; the finer step 0.5 gives 11 values.
            FloatRange intersection = new FloatRangeCombiner(BoundsCombinationRule.Intersection, 0.01f).CombineToSnappedAscendingRange(a, b);
            Assert.Equal(5f, intersection.From);
            Assert.Equal(10f, intersection.To);
            Assert.Equal(0.5f, intersection.Step);
            Assert.Equal(11, intersection.Count);
            FloatRange union = new FloatRangeCombiner(BoundsCombinationRule.Union, 0.01f).CombineToSnappedAscendingRange(a, b);
            Assert.Equal(0f, union.From);
            Assert.Equal(20f, union.To);
            // 11..12 does not overlap 0..10, so the intersection is empty and throws.
            Assert.Throws<EmptyRangeException>(() =>
                new FloatRangeCombiner(BoundsCombinationRule.Intersection, 0.01f).CombineToSnappedAscendingRange(a, new FloatRange(11, 12, 1)));

            // Values from both ranges inside the overlap 1..4 are kept; 1.004 is within 0.01 of 1
            // and merges with it, and 0 and 6 fall outside.
            var merged = new IrregularAscendingFloatRange(new[] { 0f, 1f, 2f, 4f })
                .Merge(new IrregularAscendingFloatRange(new[] { 1.004f, 3f, 6f }), BoundsCombinationRule.Intersection, 0.01f);
            Assert.Equal(new[] { 1f, 2f, 3f, 4f }, merged.Values());
        }

        [Fact]
        public void Intervals_RateContainmentAndScale()
        {
            FloatInterval valid = new FloatInterval(null, 500);
            Assert.True(valid.IsSupersetOf(FloatInterval.FromValue(499)));
            // 400..600 reaches past 500, so it overlaps the interval without being contained in
            // it.
            Assert.False(valid.IsSupersetOf(FloatInterval.FromBounds(400, 600, true)));
            Assert.False(valid.AreDisjoint(FloatInterval.FromBounds(400, 600, true)));
            Assert.True(valid.AreDisjoint(FloatInterval.FromValue(501)));
            // A left bound above the right bound makes the interval empty.
            Assert.True(new FloatInterval(10, 5).IsEmpty);
            // The bounds are ordered to 2..4, and multiplying by -2 gives -8..-4 with the ends
            // swapped.
            FloatInterval scaled = FloatInterval.FromUnorderedBounds(4, 2) * -2;
            Assert.Equal(-8f, scaled.LeftBound);
            Assert.Equal(-4f, scaled.RightBound);
            Assert.True(FloatInterval.All.IsSupersetOf(scaled));
        }

        [Fact]
        public void Interpolation_SearchAndRegularity()
        {
            // Crossing of the 500 level between (1, 800) and (2, 200), as CutoffTypeISO asks it.
            Assert.Equal(1.5f, Interpolation.Linear(500, 800, 200, 1, 2));
            // (3 - 2) / (6 - 2) = 0.25.
            Assert.Equal(0.25f, Interpolation.LinearInverse(2, 6, 3));
            Assert.Equal(1f, Limits.Clamp(0f, 1f, 3f));
            Assert.Equal(0, Limits.Clamp(-2, 0, 7));
            var times = new[] { 0f, 100f, 200f, 300f };
            // The result is the index of the last value not above the key: 100 at index 1 for 150,
            // and 3 for an exact match at 300.
            Assert.Equal(1, BinarySearch.LeftIndex(times, 150));
            Assert.Equal(3, BinarySearch.LeftIndex(times, 300));
            Assert.Equal(1.5f, times.VirtualIndexOfValue(150));
            // A value past the last entry has no index, so null is returned.
            Assert.Null(times.VirtualIndexOfValue(301));
            Assert.Equal(RangeRegularity.None, RangeRegularityCalculator.GetRegularityFromDiscreteSteps(new[] { 50, 50, 50 }));
            // Only the first and the last step differ from 50.
            Assert.Equal(RangeRegularity.FirstOrLastStepIrregular, RangeRegularityCalculator.GetRegularityFromDiscreteSteps(new[] { 30, 50, 50, 20 }));
            Assert.Equal(RangeRegularity.ArbitraryIrregularity, RangeRegularityCalculator.GetRegularityFromDiscreteSteps(new[] { 50, 30, 50, 50 }));
            // A step of 0 counts as totally erratic.
            Assert.Equal(RangeRegularity.TotallyErratic, RangeRegularityCalculator.GetRegularityFromDiscreteSteps(new[] { 50, 0, 50 }));
        }
    }
}
