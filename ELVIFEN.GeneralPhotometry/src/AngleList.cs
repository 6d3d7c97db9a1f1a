using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// Ascending list of angles in degrees, as the axis of an intensity distribution.
    /// </summary>
    public class AngleList : IEnumerable<double>
    {
        private readonly double[] _angles;

        public AngleList(IEnumerable<double> angles)
        {
            _angles = angles.OrderBy(a => a).ToArray();
        }

        /// <summary>
        /// count angles evenly from start to stop, both included (one angle: start), to 10 decimals
        /// (so that an angle meant to be 0 is 0 and not a rounding rest like 1E-17).
        /// </summary>
        public AngleList(double start, double stop, int count)
            : this(Enumerable.Range(0, count).Select(i => Math.Round(count > 1 ? start + i * (stop - start) / (count - 1) : start, 10)))
        {
        }

        public int Count => _angles.Length;

        public double this[int index] => _angles[index];

        public double Min => _angles.Length > 0 ? _angles[0] : double.NaN;

        public double Max => _angles.Length > 0 ? _angles[_angles.Length - 1] : double.NaN;

        /// <summary>
        /// Mean spacing of neighbouring angles (0 for fewer than two angles).
        /// </summary>
        public double StepSize => _angles.Length > 1 ? (Max - Min) / (_angles.Length - 1) : 0;

        /// <summary>
        /// Index i with this[i] &lt;= angle &lt;= this[i + 1] and the fraction between them; false
        /// when the angle lies outside the list.
        /// </summary>
        public bool TryLocate(double angle, out int index, out double fraction)
        {
            index = 0;
            fraction = 0;
            if (_angles.Length == 0 || double.IsNaN(angle) || angle < Min || angle > Max)
                return false;
            if (_angles.Length == 1)
                return true;
            int i = Array.BinarySearch(_angles, angle);
            if (i < 0)
                i = ~i - 1;
            i = Math.Max(0, Math.Min(_angles.Length - 2, i));
            index = i;
            double span = _angles[i + 1] - _angles[i];
            fraction = span > 0 ? (angle - _angles[i]) / span : 0;
            return true;
        }

        public IEnumerator<double> GetEnumerator()
        {
            return ((IEnumerable<double>)_angles).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2} ({3})", Min, StepSize, Max, Count);
        }
    }
}
