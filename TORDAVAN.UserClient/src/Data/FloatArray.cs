using System;
using System.Collections.Generic;
using Tools.Math;

namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    /// Channel-by-element float table whose "main" channel drives min/max, indexing and
    /// interpolation. Storage may be absent when constructed with non-positive sizes or a null
    /// source.
    /// </summary>
    public class FloatArray
    {
        #region Variables

        private readonly static log4net.ILog Log = log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private float _minValue;
        private float _maxValue;
        private int _indexOfMinValue;
        private int _indexOfMaxValue;

        private readonly int _indexOfMainChannel;
        private readonly float[,] _values;

        public float MinValue { get { return _minValue; } }
        public float MaxValue { get { return _maxValue; } }
        public int IndexOfMinValue { get { return _indexOfMinValue; } }
        public int IndexOfMaxValue { get { return _indexOfMaxValue; } }
        public int IndexOfMainChannel { get { return _indexOfMainChannel; } }

        public int ElementCount
        {
            get
            {
                // With no storage the element count is -1, so loops over ElementCount simply do
                // not run.
                if (null != _values)

                { return _values.GetLength(1); }
                {
                    // The braces after the if form a plain block with no else, reached only when
                    // _values is null.
                    return -1;
                }
            }
        }
        public int ChannelCount
        {
            get
            {
                if (null != _values)
                { return _values.GetLength(0); }
                {
                    // With no storage the channel count is reported as 1, not 0. This keeps a main
                    // channel index of 0 within range in the indexer checks.
                    return 1;
                }
            }
        }

        /// <summary>
        /// Copies one channel into array starting at startindex and returns false on missing
        /// storage, a bad channel or too little room. For example, with 10 elements and startindex
        /// 5, array.Length must be at least 15.
        /// </summary>
        public bool IntoArray(float[] array, int startindex, int channel = 0)
        {
            if (null == _values)
            { return false; }
            if (channel < 0 || ChannelCount <= channel)
            { return false; }
            // The check passes exactly when startindex + ElementCount <= array.Length. A negative
            // startindex is not rejected here.
            if (array.Length <= (startindex - 1 + ElementCount))
            { return false; }
            var k = startindex;
            for (int i = 0, n = _values.GetLength(1); i < n; i++)
            {
                array[k++] = _values[channel, i];
            }
            // Min/max is recomputed even though this method only reads from the table.
            UpdateMinMax();
            return true;
        }

        #endregion

        #region Construction

        /// <summary>
        /// elementCount - the number of elements of the FloatArray.
        /// channelCount - the number of FloatArrays bundled within this structure. Defaults to one.
        /// You may set a non-zero (and non-first) main channel.
        /// </summary>
        public FloatArray(int elementCount, int channelCount = 1, int mainChannel = 0)
        {
            // A main channel outside 1..channelCount-1 silently falls back to 0. Channel 0 is also
            // the default.
            if (0 < mainChannel && mainChannel < channelCount)
            {
                _indexOfMainChannel = mainChannel;
            }
            else
            {
                _indexOfMainChannel = 0;
            }
            // Zero or negative sizes leave _values null rather than throwing, and the accessors
            // then report the empty state.
            if (0 < elementCount && 0 < channelCount)
            {
                _values = new float[channelCount, elementCount];
                for (int i = 0; i < ChannelCount; i++)
                {
                    for (int j = 0; j < ElementCount; j++)
                    {
                        _values[i, j] = 0.0f;
                    }
                }
            }
            // With no elements, min stays float.MaxValue and max stays float.MinValue, so IsFilled
            // returns false.
            UpdateMinMax();
        }

        /// <summary>
        /// Returns a FloatArray object that is a copy of the (scaled) FloatArray fa.
        /// </summary>
        /// <param name="esize">The number of elements</param>
        /// <param name="fa">The original FloatArray object</param>
        /// <param name="factor">The scale of the new FloatArray object</param>
        public FloatArray(int esize, FloatArray fa, float factor = 1.0f)
        {
            // The channel count and the main channel are taken from fa.
            if ((null != fa) && (0 < esize))
            {
                _indexOfMainChannel = fa.IndexOfMainChannel;
                _values = new float[fa.ChannelCount, esize];
                for (int i = 0; i < ChannelCount; i++)
                {
                    for (int j = 0; j < esize; j++)
                    {
                        // The copy is truncated or zero-padded to esize. For example, copying 3
                        // elements into esize 5 gives v0*f, v1*f, v2*f, 0, 0.
                        if (j < fa.ElementCount)
                        {
                            _values[i, j] = fa[i, j] * factor;
                        }
                        else
                        {
                            _values[i, j] = (float)0.0;
                        }
                    }
                }
            }
            UpdateMinMax();
        }

        /// <summary>
        /// Constructs a FloatArray object by using the contents of the float array \a fa.
        /// </summary>
        /// <param name="fa">the float array to use for initialization</param>
        public FloatArray(float[] fa)
        {
            if (null != fa)
            {
                _values = new float[1, fa.Length];
                for (int i = 0; i < fa.Length; i++)
                {
                    _values[0, i] = fa[i];
                }
            }
            UpdateMinMax();
        }

        /// <summary>
        /// Constructs a FloatArray object by using the contents of the float arrays in the array \a fa.
        /// Each sub-array of \a fa holds the values of all channels for one element.
        /// </summary>
        /// <param name="fa">the float array to use for initialization</param>
        public FloatArray(float[][] fa)
        {
            if (null != fa)
            {
                // fa is treated as element-major, and its first row sets the channel count. An
                // empty outer array throws here, and shorter rows throw during the copy.
                int n = fa[0].Length;
                _values = new float[n, fa.Length];
                for (int i = 0; i < fa.Length; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        // The table is transposed into channel-major storage, so fa[i][j] becomes
                        // channel j, element i.
                        _values[j, i] = fa[i][j];
                    }
                }
            }
            UpdateMinMax();
        }

        #endregion

        #region Public and Protected Methods

        /// <summary>
        /// Retrieves the value at index \a index by linear interpolation between the element at \v index
        /// an the neighbouring element at the next higher position \a index+1, depending on the position \a t with
        /// respect to the interpolation interval.
        /// </summary>
        /// <param name="index">The index of the (virtual) interpolation interval.</param>
        /// <param name="t">The actual interpolation position with respect to the interpolation interval.</param>
        /// <param name="extrapolateOutOfBounds">False, if the value of \a t is clamped into the range [0,1] before the
        /// calculation, so the returned value is within the limits of the array. True, if extrapolation is used beyond
        /// the first or last, but one interpolation range, if \a t is negative or greater than one.</param>
        /// <returns>The interpolated value.</returns>
        public float InterpolatedValueAt(int index, float t, bool extrapolateOutOfBounds = false)
        {
            // An empty table returns 0 without checking index. When storage is absent,
            // ElementCount is -1, which is treated as empty as well.
            if (ElementCount <= 0)
            { return 0.0f; }
            var value0 = _values[_indexOfMainChannel, index];
            // With a single element, the lone value is returned for any t.
            if (1 == ElementCount)
            { return value0; }
            if (!extrapolateOutOfBounds)
            {
                // When clamping is on, the result stays between the two neighbouring values.
                t = Limits.Clamp(0.0f, 1.0f, t);
            }
            var elementindex = index + 1;
            // index must leave a following element. For example, with 4 elements the valid
            // intervals are 0..2.
            if (ElementCount <= elementindex)
                throw new ArgumentOutOfRangeException("index cannot refer to the last item");

            var value1 = _values[_indexOfMainChannel, elementindex];
            var result = Interpolation.Linear(value0, value1, t);

            return result;
        }

        /// <summary>
        /// Returns an interpolated value that is derived from the original FloatArray object.
        /// </summary>
        /// <param name="virtualIndex">The index position of the interpolated element of the FloatArray object,
        /// after interpolation. The integer part of the index selects the interpolation interval. The fractional
        /// part of the index selects the interpolated position within the interval.</param>
        /// <param name="extrapolateOutOfBounds">Also see the overload that takes the interval index and position.</param>
        /// <returns>The interpolated value.</returns>
        public float InterpolatedValueAt(float virtualIndex, bool extrapolateOutOfBounds = false)
        {
            // Splits virtualIndex into interval and position, pinned to intervals
            // 0..ElementCount-2. For example, with 5 elements and virtualIndex 3.7 the interval is
            // vi=3 and t=0.7. With virtualIndex 6.2 the interval is vi=3 and t=3.2, and t is
            // clamped to 1 unless extrapolating.
            int vi = (int)Math.Floor(virtualIndex);
            int li = ElementCount - 1;
            int li0 = li - 1;
            int mi = 0;
            if (li0 < vi) { vi = li0; }
            // This clamp runs after the upper clamp, so with fewer than two elements vi becomes 0.
            if (vi < mi) { vi = mi; }
            var t = virtualIndex - vi;
            return InterpolatedValueAt(vi, t, extrapolateOutOfBounds);
        }

        public float this[int elementIndex]
        {
            get
            {
                // Out-of-range reads return 0 and out-of-range writes are ignored. No exception is
                // thrown.
                if (0 <= elementIndex && elementIndex < ElementCount && 0 <= _indexOfMainChannel && _indexOfMainChannel < ChannelCount)
                {
                    return _values[_indexOfMainChannel, elementIndex];
                }
                else
                {
                    return 0.0F;
                }
            }
            set
            {
                if (0 <= elementIndex && elementIndex < ElementCount && 0 <= _indexOfMainChannel && _indexOfMainChannel < ChannelCount)
                {
                    // Writes do not refresh MinValue or MaxValue. Call UpdateMinMax afterwards if
                    // they are needed.
                    _values[_indexOfMainChannel, elementIndex] = value;
                }
            }
        }

        public float this[int channelIndex, int elementIndex]
        {
            get
            {
                if (0 <= elementIndex && elementIndex < ElementCount && 0 <= channelIndex && channelIndex < ChannelCount)
                {
                    return _values[channelIndex, elementIndex];
                }
                else
                {
                    return 0.0f;
                }
            }
            set
            {
                if (0 <= elementIndex && elementIndex < ElementCount && 0 <= channelIndex && channelIndex < ChannelCount)
                {
                    _values[channelIndex, elementIndex] = value;
                }
            }
        }

        /// <summary>
        /// Scans only the main channel. When the table is empty, both indices stay -1 and the
        /// method returns false. Ties keep the first index found.
        /// </summary>
        public bool UpdateMinMax()
        {
            _minValue = float.MaxValue;
            _maxValue = float.MinValue;
            _indexOfMinValue = -1;
            _indexOfMaxValue = -1;
            for (int i = 0; i < ElementCount; i++)
            {
                if (_values[_indexOfMainChannel, i] < _minValue)
                {
                    _minValue = _values[_indexOfMainChannel, i];
                    _indexOfMinValue = i;
                }
                if (_maxValue < _values[_indexOfMainChannel, i])
                {
                    _maxValue = _values[_indexOfMainChannel, i];
                    _indexOfMaxValue = i;
                }
            }
            return (ElementCount > 0);
        }

        /// <summary>
        /// Returns float.MaxValue if no element is positive, and 0 only when there are no elements.
        /// </summary>
        public float LowestValueAboveZero()
        {
            if (ElementCount <= 0)
                return 0.0f;
            float result = float.MaxValue;
            for (int i = 0; i < ElementCount; i++)
            {
                var cv = _values[_indexOfMainChannel, i];
                if (0.0 < cv && cv < result)
                {
                    result = cv;
                }
            }
            return result;
        }

        /// <summary>
        /// A constant non-empty series has min equal to max and counts as not filled.
        /// </summary>
        public bool IsFilled()
        {
            return (null != _values) && (_minValue < _maxValue);
        }

        /// <summary>
        /// Values pass through double precision and are rounded back to float. Min/max is not
        /// updated.
        /// </summary>
        public void Multiply(double factor)
        {
            if (null == _values)
            { return; }
            for (int i = 0; i < _values.GetLength(0); i++)
            {
                for (int j = 0; j < _values.GetLength(1); j++)
                {
                    var newValue = _values[i, j] * factor;
                    _values[i, j] = (float)newValue;
                }
            }
        }

        /// <summary>
        /// Finds, on the given channel, the offsets from the peak element to where the curve falls
        /// to weight*peak. The results are in element units, with the left one negative.
        /// </summary>
        public void HalfValueAngle(int channel, out float halfValueAngleLeft, out float halfValueAngleRight, float verticalWeight)
        {
            halfValueAngleLeft = 0.0f;
            halfValueAngleRight = 0.0f;
            float weight = verticalWeight;
            // Weights outside (0.0001, 99.9999) fall back to 0.5. Weights above 1 are accepted but
            // put the threshold above the peak.
            if (0.0001f > weight || 99.9999f < weight)
            { weight = 0.5f; }
            if (null == _values)
            { return; }
            int i = 0;
            float maxValue = 0.0f;
            // Only positive values can become the peak. If every value is <= 0, maxIndex stays -1.
            int maxIndex = -1;
            while (i < ElementCount)
            {
                if (maxValue < _values[channel, i])
                {
                    maxValue = _values[channel, i];
                    maxIndex = i;
                }
                i++;
            }
            bool foundLeft = false;
            bool foundRight = false;
            int indexLeft = 0;
            int indexRight = ElementCount;
            float halfValue = maxValue * weight;
            i = 0;
            int j = ElementCount;
            // Scans from both ends at once for the first element strictly above the threshold.
            while ((!foundLeft || !foundRight) && i < ElementCount)
            {
                if (!foundLeft)
                {
                    if (halfValue < _values[channel, i])
                    {
                        indexLeft = i;
                        foundLeft = true;
                    }
                }
                i++;
                // j is decremented before use, so the right scan starts at the last element.
                j--;
                if (!foundRight)
                {
                    if (halfValue < _values[channel, j])
                    {
                        indexRight = j;
                        foundRight = true;
                    }
                }
            }
            float hvaL;
            if (0 < indexLeft)
            {
                i = indexLeft - 1;
                // Linear crossing between elements i and i+1. For example, with peak index 5,
                // indexLeft 3 and Fraction 0.4, hvaL = 3 - 5 - 0.6 = -2.6.
                hvaL = (i + 1) - maxIndex - (1.0f - Fraction(channel, i , halfValue));
            }
            else
            {
                // If the curve already exceeds the threshold at element 0, the left offset is the
                // distance to the array start.
                hvaL = -maxIndex;
            }
            float hvaR;
            if (indexRight < ElementCount - 1)
            {
                i = indexRight;
                // For example, with peak index 5, indexRight 8 and Fraction 0.5, hvaR = 3.5.
                hvaR = i - maxIndex + Fraction(channel, i, halfValue);
            }
            else
            {
                // If the threshold is still exceeded at the last element, or no crossing is found,
                // the result is the distance to the array end.
                hvaR = (ElementCount - 1 - maxIndex);
            }
            halfValueAngleLeft = (float)hvaL;
            halfValueAngleRight = (float)hvaR;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the position of halfValue between elements index and index+1 as a fraction of
        /// their difference. Returns 0 for an index without a successor or for equal neighbours.
        /// </summary>
        private float Fraction(int channel, int index, float halfValue)
        {
            if (0 > index || (ElementCount - 2) < index)
            { return 0.0f; }
            float val0 = _values[channel, index];
            float val1 = _values[channel, index + 1];
            float hVdiff = halfValue - val0;
            float val1diff = val1 - val0;
            // Squaring tests for a non-zero difference regardless of sign.
            if (0.0f < (val1diff * val1diff))
            {
                var result = hVdiff / val1diff;
                return result;
            }
            return 0.0f;
        }



        public IEnumerable<float> GetAllValues()
        {
            return GetAllValues(IndexOfMainChannel);
        }

        /// <summary>
        /// Elements are read lazily through the indexer, so an invalid channel yields zeros rather
        /// than throwing.
        /// </summary>
        public IEnumerable<float> GetAllValues(int channelIndex)
        {
            for (int i = 0; i < ElementCount; i++)
            {
                yield return this[channelIndex, i];
            }
        }

        #endregion
    }
}
