using System;
using System.Collections.Generic;
using System.Linq;

namespace Tools.Math.Ranges
{
    /// <summary>Ascending positions with arbitrary distances, e.g. the X or Y positions of a grid.</summary>
    public class IrregularAscendingFloatRange
    {
        private readonly float[] _values;

        public IrregularAscendingFloatRange(IEnumerable<float> values)
        {
            _values = values == null ? new float[0] : values.ToArray();
        }

        public float From
        {
            get { return _values.Length > 0 ? _values[0] : 0; }
        }

        public float To
        {
            get { return _values.Length > 0 ? _values[_values.Length - 1] : 0; }
        }

        /// <summary>Mean distance of neighbouring positions; 0 with fewer than two positions.</summary>
        public float AverageStep
        {
            get
            {
                if (_values.Length < 2)
                    return 0;
                return (To - From) / (_values.Length - 1);
            }
        }

        public float[] Values()
        {
            return (float[])_values.Clone();
        }

        /// <summary>
        /// The positions of both ranges, snapped to a grid of <paramref name="snapStep"/> and
        /// without duplicates, limited to the bounds that the rule gives. Throws
        /// <see cref="EmptyRangeException"/> if no position is left.
        /// </summary>
        public IrregularAscendingFloatRange Merge(IrregularAscendingFloatRange other, BoundsCombinationRule rule, float snapStep)
        {
            float from, to;
            switch (rule)
            {
                case BoundsCombinationRule.Intersection:
                    from = System.Math.Max(From, other.From);
                    to = System.Math.Min(To, other.To);
                    break;
                case BoundsCombinationRule.Union:
                    from = System.Math.Min(From, other.From);
                    to = System.Math.Max(To, other.To);
                    break;
                default:
                    from = From;
                    to = To;
                    break;
            }
            int lowest = Discretization.DiscretizeGrid(from, snapStep);
            int highest = Discretization.DiscretizeGrid(to, snapStep);

            IEnumerable<float> candidates = rule == BoundsCombinationRule.Ignore ? _values : _values.Concat(other._values);
            var discrete = new SortedSet<int>();
            foreach (float v in candidates)
            {
                int d = Discretization.DiscretizeGrid(v, snapStep);
                if (d >= lowest && d <= highest)
                    discrete.Add(d);
            }
            if (discrete.Count == 0)
                throw new EmptyRangeException(string.Format("The merged range {0} .. {1} is empty", from, to));
            return new IrregularAscendingFloatRange(discrete.Select(d => d * snapStep));
        }
    }
}
