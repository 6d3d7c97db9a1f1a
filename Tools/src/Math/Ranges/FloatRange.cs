using System;
using System.Globalization;

namespace Tools.Math.Ranges
{
    /// <summary>
    /// Evenly spaced values from <see cref="From"/> to <see cref="To"/> with distance
    /// <see cref="Step"/>. From may be larger than To (descending range); Step is the distance and
    /// is used without sign.
    /// </summary>
    public struct FloatRange
    {
        private const float CountEpsilon = 1e-4f;

        public float From { get; private set; }
        public float To { get; private set; }
        public float Step { get; private set; }
        public int Count { get; private set; }

        /// <summary>Range from, to and step; the number of values follows from them.</summary>
        public FloatRange(float from, float to, float step)
            : this()
        {
            From = from;
            To = to;
            Step = step;
            Count = CountOf(from, to, step);
        }

        /// <summary>
        /// Range of <paramref name="count"/> values. A NaN <paramref name="to"/> is computed from
        /// from, step and count, e.g. (0, NaN, 0.5, 5) ends at 2.
        /// </summary>
        public FloatRange(float from, float to, float step, int count)
            : this()
        {
            if (float.IsNaN(to))
                to = count > 1 ? from + step * (count - 1) : from;
            From = from;
            To = to;
            Step = step;
            Count = count;
        }

        private static int CountOf(float from, float to, float step)
        {
            if (float.IsNaN(from) || float.IsNaN(to))
                return 0;
            float span = System.Math.Abs(to - from);
            if (span == 0 || float.IsNaN(step) || step == 0)
                return 1;
            return (int)System.Math.Floor(span / System.Math.Abs(step) + CountEpsilon) + 1;
        }

        public float Min
        {
            get { return System.Math.Min(From, To); }
        }

        public float Max
        {
            get { return System.Math.Max(From, To); }
        }

        /// <summary>
        /// Enumerator over the values. With <paramref name="includeTo"/> the end value is part of
        /// the range; <paramref name="epsilon"/> is the tolerance for position comparisons.
        /// </summary>
        public FloatRangeEnumerator GetEnumerator(bool includeTo, float epsilon = 1e-5f)
        {
            return new FloatRangeEnumerator(this, includeTo, epsilon);
        }

        public string ToString(string format)
        {
            return From.ToString(format, CultureInfo.InvariantCulture) + " .. " + To.ToString(format, CultureInfo.InvariantCulture)
                + " / " + Step.ToString(format, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return ToString("G");
        }
    }
}
