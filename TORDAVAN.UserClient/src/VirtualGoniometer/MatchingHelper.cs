using System;
using Tools.Math;

namespace TORDAVAN.UserClient.VirtualGoniometer
{
    /// <summary>
    /// Range and resolution checks shared by the CanConvert, Convert and Measure methods of the
    /// commands. The relative zero holds the horizontal offset at index 0 and the vertical one at
    /// index 1; it is added to the target's angles.
    /// </summary>
    public static class MatchingHelper
    {
        /// <summary>Relative tolerance under which two step sizes or positions count as equal.</summary>
        private const float Tolerance = 1e-4f;

        /// <summary>
        /// True if the target's horizontal and vertical intervals, shifted by the relative zero,
        /// lie inside the source's intervals.
        /// </summary>
        public static bool Contains(IHaveAreaInterval source, IHaveAreaInterval target, float[] relativezero = null)
        {
            if (source == null || target == null)
                return false;
            float h0 = relativezero != null && relativezero.Length > 0 ? relativezero[0] : 0F;
            float v0 = relativezero != null && relativezero.Length > 1 ? relativezero[1] : 0F;
            return Contains(source.GetHorizontalInterval(), Shift(target.GetHorizontalInterval(), h0))
                && Contains(source.GetVerticalInterval(), Shift(target.GetVerticalInterval(), v0));
        }

        private static FloatInterval Shift(FloatInterval interval, float offset)
        {
            if (offset == 0F || interval.IsEmpty)
                return interval;
            return new FloatInterval(interval.LeftBound + offset, interval.RightBound + offset);
        }

        private static bool Contains(FloatInterval outer, FloatInterval inner)
        {
            if (outer.IsSupersetOf(inner))
                return true;
            // float noise from the offsets must not throw a target out of the range
            if (inner.IsEmpty || outer.IsEmpty || !outer.IsBounded || !inner.IsBounded)
                return false;
            float eps = Tolerance * Math.Max(1F, Math.Max(Math.Abs(outer.LeftBound.Value), Math.Abs(outer.RightBound.Value)));
            return inner.LeftBound.Value >= outer.LeftBound.Value - eps && inner.RightBound.Value <= outer.RightBound.Value + eps;
        }

        /// <summary>
        /// Compares the grid of the first step size (the target) with the one of the second (the
        /// source): a smaller step is a higher resolution. "Matching" means one step is a whole
        /// multiple of the other.
        /// </summary>
        public static ResolutionCompareResults CompareResolutions(float targetStep, float sourceStep)
        {
            targetStep = Math.Abs(targetStep);
            sourceStep = Math.Abs(sourceStep);
            if (targetStep == 0F || sourceStep == 0F || float.IsNaN(targetStep) || float.IsNaN(sourceStep))
                return ResolutionCompareResults.Unknown;
            if (AreSimilar(targetStep, sourceStep))
                return ResolutionCompareResults.Equal;
            if (targetStep < sourceStep)
                return IsWholeNumber(sourceStep / targetStep) ? ResolutionCompareResults.HigherAndMatching : ResolutionCompareResults.Higher;
            return IsWholeNumber(targetStep / sourceStep) ? ResolutionCompareResults.LowerAndMatching : ResolutionCompareResults.Lower;
        }

        /// <summary>
        /// Checks whether a position lies on the grid from/to/step of the source: Equal if it is
        /// a grid point, Higher if it lies between grid points (it needs interpolation), Unknown
        /// if it lies outside the grid or the step is zero.
        /// </summary>
        public static ResolutionCompareResults CheckResolution(float from, float to, float step, float position)
        {
            float min = Math.Min(from, to);
            float max = Math.Max(from, to);
            float eps = Tolerance * Math.Max(1F, Math.Max(Math.Abs(min), Math.Abs(max)));
            if (position < min - eps || position > max + eps)
                return ResolutionCompareResults.Unknown;
            if (step == 0F)
                return AreSimilar(position, from) ? ResolutionCompareResults.Equal : ResolutionCompareResults.Unknown;
            return IsWholeNumber((position - from) / step) ? ResolutionCompareResults.Equal : ResolutionCompareResults.Higher;
        }

        /// <summary>
        /// The rating a resolution comparison leads to: a grid point or a whole multiple of the
        /// source step is Exact, a coarser target SufficientResolution, a finer one
        /// InsufficientResolution.
        /// </summary>
        public static MatchRatings GetResolutionMatchRating(ResolutionCompareResults resolutionCompareResults)
        {
            switch (resolutionCompareResults)
            {
                case ResolutionCompareResults.Equal:
                case ResolutionCompareResults.LowerAndMatching:
                    return MatchRatings.Exact;
                case ResolutionCompareResults.SlightlyLower:
                case ResolutionCompareResults.Lower:
                    return MatchRatings.SufficientResolution;
                case ResolutionCompareResults.Higher:
                case ResolutionCompareResults.HigherAndMatching:
                    return MatchRatings.InsufficientResolution;
                default:
                    return MatchRatings.Unknown;
            }
        }

        private static bool AreSimilar(float a, float b)
        {
            return Math.Abs(a - b) <= Tolerance * Math.Max(1F, Math.Max(Math.Abs(a), Math.Abs(b)));
        }

        private static bool IsWholeNumber(double value)
        {
            return Math.Abs(value - Math.Round(value)) <= Tolerance * Math.Max(1.0, Math.Abs(value));
        }
    }
}
