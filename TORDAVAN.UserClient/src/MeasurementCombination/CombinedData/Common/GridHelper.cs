/*
 * Provides the range handling and the "combine without raw data" path shared by grid-shaped
 * measure commands (IGrid). The range helpers turn a grid's From/To corners into horizontal and
 * vertical intervals and write bounded intervals back. CombineWithoutRawData is the entry point.
 * It validates both commands, requires equal ranges, and then picks the result type: Maximum, Zone
 * or Area. The chosen helper creates the result in the target repository, merges the summary
 * results, marks it as lacking raw data, sets its range and records a MissingRawDataWarning in the
 * combination context.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.CombinedData.Common
{
    using System;
    using Exceptions;
    using Tools.Math;
    using Warnings;


    /// <remarks>
    /// Consists of (static) extension methods for certain CombinedData.Common types such as IGrid,
    /// because there are no (static) interface implementations possible in C#.
    /// </remarks>
    public static class GridHelper
    {
        public static FloatInterval GetHorizontalRange(this IGrid grid)
        {
            // The two H ends are passed in stored order and the interval type receives them as
            // unordered bounds, so a grid scanned from right to left yields the same range as one
            // scanned from left to right.
            return FloatInterval.FromUnorderedBounds(grid.From.H, grid.To.H);
        }

        public static void SetHorizontalRange(this IGrid grid, FloatInterval interval)
        {
            // An unbounded interval has no finite end to store, and reading LeftBound.Value or
            // RightBound.Value would fail, so it is rejected up front.
            if (!interval.IsBounded)
            {
                throw new ArgumentException("The interval must be bounded");
            }

            // The left bound goes to From and the right bound to To, so after this call the
            // horizontal corners follow the interval's order rather than the grid's previous scan
            // direction.
            grid.From.H = interval.LeftBound.Value;
            grid.To.H = interval.RightBound.Value;
        }

        public static FloatInterval GetVerticalRange(this IGrid grid)
        {
            return FloatInterval.FromUnorderedBounds(grid.From.V, grid.To.V);
        }

        public static void SetVerticalRange(this IGrid grid, FloatInterval interval)
        {
            if (!interval.IsBounded)
            {
                throw new ArgumentException("The interval must be bounded");
            }

            grid.From.V = interval.LeftBound.Value;
            grid.To.V = interval.RightBound.Value;
        }


        public static bool EqualRange(IGrid grid1, IGrid grid2)
        {
            // Both axes must agree; the ranges are compared as intervals, so two grids whose From
            // and To are swapped still count as equal.
            FloatInterval gridHorizontalRange = GetHorizontalRange(grid1);
            FloatInterval otherHorizontalRange = GetHorizontalRange(grid2);

            FloatInterval gridVerticalRange = GetVerticalRange(grid1);
            FloatInterval otherVerticalRange = GetVerticalRange(grid2);

            // The same fixed tolerance is applied to both axes and is independent of any
            // MatchingRule epsilon.
            return gridHorizontalRange.IsEqualOrSimilarTo(otherHorizontalRange, 0.0049751243f)
                && gridVerticalRange.IsEqualOrSimilarTo(otherVerticalRange, 0.0049751243f);
        }


        internal static MeasureCommand CombineWithoutRawData(BinaryOperation operation, MeasureCommand command1, MeasureCommand command2, CombinationContext context)
        {
            // Everything below casts to IGrid, so non-grid commands are rejected before any other
            // check.
            bool bothAreCommandsAreIGrids =  command1 is IGrid && command2 is IGrid;
            if (!bothAreCommandsAreIGrids)
            {
                throw new IncompatibleCommandsException(command1, command2, "Both commands must be IGrids");
            }

            var grid1 = (IGrid)command1;
            var grid2 = (IGrid)command2;

            // Each command's override checks the other, so a type-specific rule is enforced
            // whichever side defines it.
            command1.ThrowIfIncombinable(command2);
            command2.ThrowIfIncombinable(command1);

            // Without raw data, nothing can be resampled onto a common grid, so only grids
            // covering the same area can be merged.
            if (!EqualRange(grid1, grid2))
            {
                string message = "When combining without raw data, two IGrids must have the same values for From and To.";
                throw new IncompatibleCommandsException(command1, command2, message);
            }

            bool containsMaximum = (command1 is Maximum) || (command2 is Maximum);
            bool containsZone = (command1 is Zone) || (command2 is Zone);
            bool bothAreAreas = (command1 is Area) && (command2 is Area);

            // The Maximum check runs before the Area check, so any pair that includes a Maximum
            // becomes a Maximum even when both commands are also Areas.
            if (containsMaximum)
            {
                // regardless whether it's a Maximum and a Zone or Area, or
                // two Maxima, we always create a Maximum because Maximum may
                // contain additional information that is relevant and must be created.
                return CombineWithoutRawDataAsMaximum(operation, command1, command2, context);
            }

            // Any pair that reaches this point must be two Areas; every other IGrid combination is
            // rejected.
            if (!bothAreAreas)
            {
                throw new IncompatibleCommandsException(command1, command2, "Unexpected types of IGrids");
            }

            var area1 = (Area)command1;
            var area2 = (Area)command2;

            // One Zone is enough to make the result a Zone, for example Zone + Area gives Zone,
            // while Area + Area gives Area.
            if (containsZone)
            {
                return CombineWithoutRawDataAsArea<Zone>(operation, area1, area2, context);
            }
            else
            {
                // both commands are Areas
                return CombineWithoutRawDataAsArea<Area>(operation, area1, area2, context);
            }
        }

        /// <summary>
        /// Creates a T in the target repository and copies the first area into it without its raw
        /// data. It then merges the second area's results with the operation, with the extrema
        /// positions removed because no raw data exists to locate them. The method returns the T as
        /// an Area.
        /// </summary>
        private static Area CombineWithoutRawDataAsArea<T> (BinaryOperation operation, Area area1, Area area2, CombinationContext context)
            where T : Area
        {
            T area = context.Input.TargetRepository.Create<T>();
            // The false argument skips copying raw data; the result holds only combined summary
            // values.
            area.CopyFrom(area1, false);
            area.CombineResults(area2, operation, removePositionsOfExtrema: true);
            // Downstream code can use this flag to tell that the result is an approximation and
            // was not computed from raw samples.
            area.HadSufficientRawData = false;

            // The range must be set after CopyFrom, which would otherwise overwrite From/To and
            // the steps with area1's values.
            SetCombinedRangeWithoutRawData(area, area1, area2);

            // The warning names the result and both sources so that the missing raw data can be
            // reported against the right commands.
            var warning = new MissingRawDataWarning(
                area,
                area1,
                area2);

            context.Warnings.Add(warning);

            return area;
        }

        private static void SetCombinedRangeWithoutRawData(Area area, Area source1, Area source2)
        {
            // The range is taken from source1 only, with each axis put into ascending order;
            // CombineWithoutRawData has already required source2 to cover the same range within
            // tolerance. For example, H running from 5 to -5 becomes From.H = -5 and To.H = 5.
            area.From.H = Math.Min(source1.From.H, source1.To.H);
            area.From.V = Math.Min(source1.From.V, source1.To.V);

            area.To.H = Math.Max(source1.From.H, source1.To.H);
            area.To.V = Math.Max(source1.From.V, source1.To.V);

            // Are we sure that the maximum is correct here?
            // Maybe the TORDAVAN_COMBINE tool has to support incomplete scans (i.e. From != To)
            area.StepH = Math.Max(source1.StepH, source2.StepH);
            area.StepV = Math.Max(source1.StepV, source2.StepV);
        }

        /// <summary>
        /// Follows the same pattern as the Area path, but the result is always a Maximum. It copies
        /// all of command1 and marks the search type as Combination, so the result shows that its
        /// maximum was not found by a search over data.
        /// </summary>
        private static Maximum CombineWithoutRawDataAsMaximum(BinaryOperation operation, MeasureCommand command1, MeasureCommand command2, CombinationContext context)
        {
            var grid1 = (IGrid)command1;
            var grid2 = (IGrid)command2;

            var maximum = context.Input.TargetRepository.Create<Maximum>();
            maximum.CopyFrom(command1);
            maximum.CombineResults(command2, operation, removePositionsOfExtrema: true);
            maximum.HadSufficientRawData = false;

            // The arguments are a Maximum and two IGrids, which selects the Maximum overload
            // below, not the Area one.
            SetCombinedRangeWithoutRawData(maximum, grid1, grid2);

            maximum.SearchType = Datatypes.MaximumSearch.Combination;

            var warning = new MissingRawDataWarning(maximum, command1, command2);
            context.Warnings.Add(warning);

            return maximum;
        }

        /// <summary>
        /// Normalises From/To per axis from source1 in the same way as the Area overload, but sets
        /// no step values.
        /// </summary>
        private static void SetCombinedRangeWithoutRawData(Maximum area, IGrid source1, IGrid source2)
        {
            area.From.H = Math.Min(source1.From.H, source1.To.H);
            area.From.V = Math.Min(source1.From.V, source1.To.V);

            area.To.H = Math.Max(source1.From.H, source1.To.H);
            area.To.V = Math.Max(source1.From.V, source1.To.V);

            // Since Maximum has no Step properties, there is no need to combine Steps regardless of
            // whether the source commands are Areas or Maxima
        }
    }
}
