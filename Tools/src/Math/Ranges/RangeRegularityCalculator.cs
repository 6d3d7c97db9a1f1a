using System.Collections.Generic;
using System.Linq;

namespace Tools.Math.Ranges
{
    /// <summary>Classifies the steps of a range.</summary>
    public static class RangeRegularityCalculator
    {
        /// <summary>
        /// Regularity of the given (discretized) steps: zero or negative steps are
        /// <see cref="RangeRegularity.TotallyErratic"/>; equal steps are <see cref="RangeRegularity.None"/>;
        /// equal inner steps with a different first or last step are
        /// <see cref="RangeRegularity.FirstOrLastStepIrregular"/>; anything else is
        /// <see cref="RangeRegularity.ArbitraryIrregularity"/>.
        /// </summary>
        public static RangeRegularity GetRegularityFromDiscreteSteps(IList<int> steps)
        {
            if (steps == null || steps.Count == 0)
                return RangeRegularity.None;
            if (steps.Any(s => s <= 0))
                return RangeRegularity.TotallyErratic;
            if (steps.All(s => s == steps[0]))
                return RangeRegularity.None;
            if (steps.Count <= 2)
                return RangeRegularity.FirstOrLastStepIrregular;
            var inner = steps.Skip(1).Take(steps.Count - 2).ToArray();
            if (inner.All(s => s == inner[0]))
                return RangeRegularity.FirstOrLastStepIrregular;
            return RangeRegularity.ArbitraryIrregularity;
        }
    }
}
