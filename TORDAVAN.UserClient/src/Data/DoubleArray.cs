namespace TORDAVAN.UserClient.Data
{
    /// <summary>
    /// Double twin of FloatArray as DoubleData uses it: a channel-by-element table whose main
    /// channel drives min/max and indexing. Non-positive sizes or a null source leave the storage
    /// absent.
    /// </summary>
    public class DoubleArray
    {
        private double _minValue;
        private double _maxValue;
        private int _indexOfMinValue;
        private int _indexOfMaxValue;

        private readonly int _indexOfMainChannel;
        private readonly double[,] _values;

        public double MinValue { get { return _minValue; } }
        public double MaxValue { get { return _maxValue; } }
        public int IndexOfMinValue { get { return _indexOfMinValue; } }
        public int IndexOfMaxValue { get { return _indexOfMaxValue; } }

        /// <summary>-1 without storage, as in FloatArray.</summary>
        public int ElementCount { get { return _values != null ? _values.GetLength(1) : -1; } }

        /// <summary>1 without storage, as in FloatArray.</summary>
        public int ChannelCount { get { return _values != null ? _values.GetLength(0) : 1; } }

        public DoubleArray(int elementCount, int channelCount = 1, int mainChannel = 0)
        {
            _indexOfMainChannel = (0 < mainChannel && mainChannel < channelCount) ? mainChannel : 0;
            if (0 < elementCount && 0 < channelCount)
            {
                _values = new double[channelCount, elementCount];
            }
            UpdateMinMax();
        }

        /// <summary>
        /// A copy of da scaled by factor, truncated or zero-padded to esize elements.
        /// </summary>
        public DoubleArray(int esize, DoubleArray da, double factor = 1.0)
        {
            if ((null != da) && (0 < esize))
            {
                _values = new double[da.ChannelCount, esize];
                for (int i = 0; i < ChannelCount; i++)
                {
                    for (int j = 0; j < esize && j < da.ElementCount; j++)
                    {
                        _values[i, j] = da[i, j] * factor;
                    }
                }
            }
            UpdateMinMax();
        }

        /// <summary>Main channel; out-of-range reads give 0 and out-of-range writes are ignored.</summary>
        public double this[int elementIndex]
        {
            get { return this[_indexOfMainChannel, elementIndex]; }
            set { this[_indexOfMainChannel, elementIndex] = value; }
        }

        public double this[int channelIndex, int elementIndex]
        {
            get
            {
                if (0 <= elementIndex && elementIndex < ElementCount && 0 <= channelIndex && channelIndex < ChannelCount)
                    return _values[channelIndex, elementIndex];
                return 0.0;
            }
            set
            {
                if (0 <= elementIndex && elementIndex < ElementCount && 0 <= channelIndex && channelIndex < ChannelCount)
                    _values[channelIndex, elementIndex] = value;
            }
        }

        /// <summary>
        /// Scans the main channel; an empty table leaves both indices -1 and returns false. Ties
        /// keep the first index.
        /// </summary>
        public bool UpdateMinMax()
        {
            _minValue = double.MaxValue;
            _maxValue = double.MinValue;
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

        /// <summary>A constant series counts as not filled, as in FloatArray.</summary>
        public bool IsFilled()
        {
            return (null != _values) && (_minValue < _maxValue);
        }

        /// <summary>Scales every value; min/max is not updated.</summary>
        public void Multiply(double factor)
        {
            if (_values == null)
                return;
            for (int i = 0; i < _values.GetLength(0); i++)
                for (int j = 0; j < _values.GetLength(1); j++)
                    _values[i, j] *= factor;
        }
    }
}
