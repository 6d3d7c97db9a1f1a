using System;
using System.Globalization;

namespace Tools.Math
{
    /// <summary>
    /// Interval of floats whose ends may be open (null = unbounded on that side). Bounds are
    /// inclusive. An interval whose left bound lies above its right bound is empty.
    /// </summary>
    public struct FloatInterval
    {
        private readonly float? _leftBound;
        private readonly float? _rightBound;

        public FloatInterval(float? leftBound, float? rightBound)
        {
            _leftBound = leftBound;
            _rightBound = rightBound;
        }

        /// <summary>The interval without any bound.</summary>
        public static FloatInterval All
        {
            get { return new FloatInterval(null, null); }
        }

        public float? LeftBound
        {
            get { return _leftBound; }
        }

        public float? RightBound
        {
            get { return _rightBound; }
        }

        public bool IsLeftBounded
        {
            get { return _leftBound.HasValue; }
        }

        public bool IsRightBounded
        {
            get { return _rightBound.HasValue; }
        }

        /// <summary>Both sides bounded.</summary>
        public bool IsBounded
        {
            get { return IsLeftBounded && IsRightBounded; }
        }

        public bool IsAll
        {
            get { return !IsLeftBounded && !IsRightBounded; }
        }

        public bool IsEmpty
        {
            get { return IsBounded && _leftBound.Value > _rightBound.Value; }
        }

        /// <summary>The interval holding exactly one value.</summary>
        public static FloatInterval FromValue(float value)
        {
            return new FloatInterval(value, value);
        }

        /// <summary>
        /// Interval from two bounds in the given order. Bounds that are not inclusive are moved
        /// inwards by one float step, so the stored bounds are always inclusive.
        /// </summary>
        public static FloatInterval FromBounds(float leftBound, float rightBound, bool boundsAreInclusive)
        {
            if (!boundsAreInclusive)
            {
                leftBound = NextUp(leftBound);
                rightBound = NextDown(rightBound);
            }
            return new FloatInterval(leftBound, rightBound);
        }

        /// <summary>Interval from two bounds in any order; the smaller one becomes the left bound.</summary>
        public static FloatInterval FromUnorderedBounds(float bound1, float bound2)
        {
            return new FloatInterval(System.Math.Min(bound1, bound2), System.Math.Max(bound1, bound2));
        }

        /// <summary>True if every value of <paramref name="other"/> lies in this interval. The empty interval is a subset of every interval.</summary>
        public bool IsSupersetOf(FloatInterval other)
        {
            if (other.IsEmpty)
                return true;
            if (IsEmpty)
                return false;
            if (IsLeftBounded && (!other.IsLeftBounded || other._leftBound.Value < _leftBound.Value))
                return false;
            if (IsRightBounded && (!other.IsRightBounded || other._rightBound.Value > _rightBound.Value))
                return false;
            return true;
        }

        /// <summary>True if <paramref name="value"/> lies in the interval (bounds included).</summary>
        public bool Contains(float value)
        {
            if (IsEmpty)
                return false;
            if (IsLeftBounded && value < _leftBound.Value)
                return false;
            if (IsRightBounded && value > _rightBound.Value)
                return false;
            return true;
        }

        /// <summary>The interval moved by <paramref name="offset"/>; unbounded sides stay unbounded.</summary>
        public FloatInterval Shift(float offset)
        {
            return new FloatInterval(_leftBound + offset, _rightBound + offset);
        }

        /// <summary>True if the two intervals share no value.</summary>
        public bool AreDisjoint(FloatInterval other)
        {
            if (IsEmpty || other.IsEmpty)
                return true;
            if (IsRightBounded && other.IsLeftBounded && other._leftBound.Value > _rightBound.Value)
                return true;
            if (IsLeftBounded && other.IsRightBounded && other._rightBound.Value < _leftBound.Value)
                return true;
            return false;
        }

        /// <summary>
        /// Same boundedness on each side and bounds that differ by at most <paramref name="epsilon"/>.
        /// </summary>
        public bool IsEqualOrSimilarTo(FloatInterval other, float epsilon)
        {
            return BoundIsSimilar(_leftBound, other._leftBound, epsilon)
                && BoundIsSimilar(_rightBound, other._rightBound, epsilon);
        }

        private static bool BoundIsSimilar(float? a, float? b, float epsilon)
        {
            if (a.HasValue != b.HasValue)
                return false;
            if (!a.HasValue)
                return true;
            return FloatComparer.AreSimilar(a.Value, b.Value, epsilon);
        }

        /// <summary>
        /// Scales both bounds. A negative factor mirrors the interval, so the bounds change sides.
        /// </summary>
        public static FloatInterval operator *(FloatInterval interval, float factor)
        {
            float? left = interval._leftBound * factor;
            float? right = interval._rightBound * factor;
            if (factor < 0)
                return new FloatInterval(right, left);
            return new FloatInterval(left, right);
        }

        private static float NextUp(float value)
        {
            if (float.IsNaN(value) || float.IsPositiveInfinity(value))
                return value;
            if (value == 0)
                return float.Epsilon;
            int bits = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
            bits += value > 0 ? 1 : -1;
            return BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
        }

        private static float NextDown(float value)
        {
            return -NextUp(-value);
        }

        public override string ToString()
        {
            string left = IsLeftBounded ? _leftBound.Value.ToString(CultureInfo.InvariantCulture) : "-inf";
            string right = IsRightBounded ? _rightBound.Value.ToString(CultureInfo.InvariantCulture) : "+inf";
            return "[" + left + "; " + right + "]";
        }
    }
}
