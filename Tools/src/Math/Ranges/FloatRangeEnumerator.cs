using System;
using System.Collections;
using System.Collections.Generic;

namespace Tools.Math.Ranges
{
    /// <summary>
    /// Values of a <see cref="FloatRange"/> by index, and the (fractional) index of a value. The
    /// i-th value is From + i * Step in the direction from From to To.
    /// </summary>
    public class FloatRangeEnumerator : IEnumerable<float>
    {
        private readonly float _from;
        private readonly float _signedStep;
        private readonly int _count;
        private readonly float _epsilon;

        public FloatRangeEnumerator(FloatRange range, bool includeTo, float epsilon)
        {
            _from = range.From;
            float step = float.IsNaN(range.Step) ? 0 : System.Math.Abs(range.Step);
            _signedStep = range.To < range.From ? -step : step;
            _count = range.Count;
            // Without the end value one value less belongs to the range, unless the range is a single point.
            if (!includeTo && _count > 1)
                _count--;
            _epsilon = epsilon;
        }

        public int Count()
        {
            return _count;
        }

        /// <summary>The value at index <paramref name="i"/>.</summary>
        public float At(int i)
        {
            return _from + i * _signedStep;
        }

        private float First
        {
            get { return _from; }
        }

        private float Last
        {
            get { return At(System.Math.Max(_count - 1, 0)); }
        }

        /// <summary>True if the value lies between the first and the last value (within epsilon).</summary>
        public bool Encloses(float value)
        {
            if (_count < 1)
                return false;
            float min = System.Math.Min(First, Last);
            float max = System.Math.Max(First, Last);
            return value >= min - _epsilon && value <= max + _epsilon;
        }

        /// <summary>
        /// Fractional index of a value, e.g. 1.5 lies at index 0.5 in 1, 2, 3; 0 for a range
        /// without step.
        /// </summary>
        public float IndexOfValue(float value)
        {
            if (_signedStep == 0)
                return 0;
            float index = (value - _from) / _signedStep;
            float rounded = (float)System.Math.Round(index);
            if (System.Math.Abs(index - rounded) * System.Math.Abs(_signedStep) <= _epsilon)
                return rounded;
            return index;
        }

        /// <summary>Index of the value nearest to the given one, limited to the valid indices.</summary>
        public int IndexOfClosestValue(float value)
        {
            int index = (int)System.Math.Round(IndexOfValue(value), MidpointRounding.AwayFromZero);
            return Limits.Clamp(index, 0, System.Math.Max(_count - 1, 0));
        }

        public IEnumerator<float> GetEnumerator()
        {
            for (int i = 0; i < _count; i++)
                yield return At(i);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
