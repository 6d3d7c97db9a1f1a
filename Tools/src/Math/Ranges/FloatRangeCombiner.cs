using System;

namespace Tools.Math.Ranges
{
    /// <summary>
    /// Combines two ranges by a <see cref="BoundsCombinationRule"/>; the bounds of the result are
    /// snapped to a grid of <c>snapStep</c>.
    /// </summary>
    public class FloatRangeCombiner
    {
        private readonly BoundsCombinationRule _rule;
        private readonly float _snapStep;

        public FloatRangeCombiner(BoundsCombinationRule rule, float snapStep)
        {
            _rule = rule;
            _snapStep = snapStep;
        }

        /// <summary>
        /// The ascending range whose bounds the rule gives, with the finer of both steps. Throws
        /// <see cref="EmptyRangeException"/> if the bounds leave no value.
        /// </summary>
        public FloatRange CombineToSnappedAscendingRange(FloatRange range1, FloatRange range2)
        {
            float from, to;
            switch (_rule)
            {
                case BoundsCombinationRule.Intersection:
                    from = System.Math.Max(range1.Min, range2.Min);
                    to = System.Math.Min(range1.Max, range2.Max);
                    break;
                case BoundsCombinationRule.Union:
                    from = System.Math.Min(range1.Min, range2.Min);
                    to = System.Math.Max(range1.Max, range2.Max);
                    break;
                default:
                    from = range1.Min;
                    to = range1.Max;
                    break;
            }
            from = Snap(from);
            to = Snap(to);
            if (from > to)
                throw new EmptyRangeException(string.Format("The combined range {0} .. {1} is empty", from, to));

            float step = FinerStep(range1.Step, range2.Step);
            return new FloatRange(from, to, step);
        }

        internal static float FinerStep(float step1, float step2)
        {
            bool valid1 = !float.IsNaN(step1) && step1 != 0;
            bool valid2 = !float.IsNaN(step2) && step2 != 0;
            if (valid1 && valid2)
                return System.Math.Min(System.Math.Abs(step1), System.Math.Abs(step2));
            if (valid1)
                return System.Math.Abs(step1);
            if (valid2)
                return System.Math.Abs(step2);
            return float.NaN;
        }

        internal float Snap(float value)
        {
            if (_snapStep <= 0)
                return value;
            return Discretization.DiscretizeGrid(value, _snapStep) * _snapStep;
        }
    }
}
