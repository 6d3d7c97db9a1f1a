using log4net;
using TORDAVAN.General;
using static TORDAVAN.General.Result;
using TORDAVAN.UserClient.MeasurementCombination;
using TORDAVAN.UserClient.MeasurementCombination.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Tools.Common;
using Tools.General;
using Tools.Lighting;
using Tools.Lighting.Quantities;
using Tools.Lighting.SignalProcessing;
using Tools.Math;
using Tools.Math.Ranges;

namespace TORDAVAN.UserClient.Data.Blocks
{
    /*
      t     T     
      ^    /|         <<-- is vertical (below is horizontal scan data)
      |   / |
      |  / H|        <<-- distance from photometer (center of CCD to cosine corrector) m unit
      | /   |
      |/    |    
      P-k---+------>  x
         D
    
    P   photometer and LDT-center
    k   optical axis of photometer
    D   distance photometer to measurement plane
    H   size of measurement field (from - to)

    */

    [BlockType(BlockType.Scan, "opto/scan")]
    [BlockTypeVersion(1, 0)]
    public class ScanData : BlockData
    {
        #region fields

        private static readonly ILog Log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        protected int m_ChannelCount;
        protected int m_MainChannel;

        #endregion

        #region properties

        /// <summary>
        /// Distance along <see cref="IsVertical"/>, in unit <see cref="Result.ResultUnit"/>
        /// </summary>
        public float From { get; protected set; }

        /// <summary>
        /// Distance along <see cref="IsVertical"/>, in unit <see cref="Result.ResultUnit"/>
        /// </summary>
        public float To { get; protected set; }

        /// <summary>
        /// Distance along <see cref="IsVertical"/>
        /// </summary>
        public float Step { get; protected set; }

        /// <summary>
        /// Orientation of <see cref="From"/> and <see cref="To"/>
        /// </summary>
        public bool IsVertical { get; protected set; }

        /// <summary>
        /// Distance of measurement field in metres (from camera below or besides LDT)
        /// </summary>
        public float Distance { get; protected set; }

        /// <summary>
        /// Values are measured (or calculated) at <see cref="Distance"/> in chosen unit
        /// </summary>
        public ResultUnit Unit { get; protected set; }

        protected bool IsReverse { get; set; }

        protected ScanLine Scan { get; set; }

        /// <summary>
        /// Count of possible colors / vector length of a sample
        /// </summary>
        public int ChannelCount
        {
            get { return m_ChannelCount; }
        }

        public FloatRange Range
        {
            get { return new FloatRange(From, To, Step); }
        }


        /// <summary>
        /// The enumerator's <see cref="FloatRangeEnumerator.At">At</see> method serves as <see cref="ScanLine.IndexOf"/> function
        /// </summary>
        public FloatRangeEnumerator RangeValues
        {
            get { return Range.GetEnumerator(true); }
        }

        /// <summary>
        /// For which value on <see cref="IsVertical"/> axis this scan is
        /// </summary>
        public float At
        {
            get { return (Scan == null) ? 0 : Scan.At; }
        }

        /// <summary>
        /// Minimum value
        /// </summary>
        public float MinValue
        {
            get { return (Scan == null) ? 0 : Scan.MinValue; }
        }

        /// <summary>
        /// Position of minimum value in opposite direction of orientation
        /// </summary>
        public float MinX
        {
            get { return IsVertical ? At : (float)Math.Round(From + this.IndexOfMinValue * Step, 2); }
        }

        /// <summary>
        /// Position of minimum value in orientation direction
        /// </summary>
        public float MinY
        {
            get { return IsVertical ? (float)Math.Round(From + this.IndexOfMinValue * Step, 2) : At; }
        }

        /// <summary>
        /// Position of maximum value in opposite direction of orientation
        /// </summary>
        public float MaxX
        {
            get { return IsVertical ? At : (float)Math.Round(From + this.IndexOfMaxValue * Step, 2); }
        }

        /// <summary>
        /// Position of maximum value in orientation direction
        /// </summary>
        public float MaxY
        {
            get { return IsVertical ? (float)Math.Round(From + this.IndexOfMaxValue * Step, 2) : At; }
        }

        /// <summary>
        /// Maximum value
        /// </summary>
        public float MaxValue
        {
            get { return (Scan == null) ? 0 : Scan.MaxValue; }
        }

        /// <summary>
        /// Index of minimum value
        /// </summary>
        public int IndexOfMinValue
        {
            get { return (Scan == null) ? 0 : Scan.IndexOfMinValue; }
        }
        /// <summary>
        /// Index of maximum value
        /// </summary>
        public int IndexOfMaxValue
        {
            get { return (Scan == null) ? 0 : Scan.IndexOfMaxValue; }
        }

        /// <summary>
        /// Count of values
        /// </summary>
        public int Length
        {
            get { return (Scan == null) ? 0 : Scan.ElementCount; }
        }

        public int Width { get { return (Scan == null) ? 0 : Scan.ChannelCount; } }

        #endregion
        #region other methods

        public IEnumerable<float> GetAllValues()
        {
            return Scan.GetAllValues();
        }

        #endregion


        #region constructors

        /// <summary>
        /// Create empty container for 1 or more brightnesses or radiances,
        /// identified by channel position.
        /// Use <see cref="Init"/> or call the more specialized constructor
        /// </summary>
        /// <param name="channelcount">
        /// Number of channels per sample
        /// </param>
        /// <param name="mainchannel">
        /// The channel containing the reference LDT data.
        /// </param>
        public ScanData(int channelcount = 1, int mainchannel = 0)
        {
            m_ChannelCount = channelcount;
            // A main channel outside 1..channelcount-1 falls back to 0, so channel 0 is used for
            // zero, negative or too large values.
            if (0 < mainchannel && mainchannel < m_ChannelCount)
                m_MainChannel = mainchannel;
            else
                m_MainChannel = 0;
            IsReverse = false;
            Init();
        }

        /// <summary>
        /// Create container for one single brightness or radiance values
        /// </summary>
        /// <param name="from"><see cref="From"/></param>
        /// <param name="to"><see cref="To"/></param>
        /// <param name="at"><see cref="At"/></param>
        /// <param name="step"><see cref="Step"/></param>
        /// <param name="isVertical"><see cref="IsVertical"/></param>
        /// <param name="distance"><see cref="Distance"/></param>
        /// <param name="unit"><see cref="Unit"/></param>
        public ScanData(float from, float to, float at, float step, bool isVertical, float distance, ResultUnit unit)
            : this()
        {
            // Initialize must run first: it normalises From below To and returns the sample count
            // that sizes the line.
            int count = Initialize(from, to, step, isVertical, distance, unit);
            Scan = new ScanLine(at, count);
        }

        /// <summary>
        /// Create container for one single brightness or radiance values
        /// </summary>
        /// <param name="range">
        /// <see cref="Range"/> : <see cref="From"/>,<see cref="To"/>, <see cref="Step"/>
        /// </param>
        /// <param name="at"><see cref="At"/></param>
        /// <param name="isVertical"><see cref="IsVertical"/></param>
        /// <param name="distance"><see cref="Distance"/></param>
        /// <param name="unit"><see cref="Unit"/></param>
        public ScanData(FloatRange range, float at, bool isVertical, float distance, ResultUnit unit)
            : this(range.From, range.To, at, range.Step, isVertical, distance, unit)
        {
        }

        /// <summary>
        /// Create container for one single brightness or radiance values
        /// </summary>
        /// <param name="from"><see cref="From"/></param>
        /// <param name="to"><see cref="To"/></param>
        /// <param name="at"><see cref="At"/></param>
        /// <param name="step"><see cref="Step"/></param>
        /// <param name="isVertical"><see cref="IsVertical"/></param>
        /// <param name="distance"><see cref="Distance"/></param>
        /// <param name="unit"><see cref="Unit"/></param>
        /// <param name="fa">Values</param>
        public ScanData(float from, float to, float at, float step, bool isVertical, float distance, ResultUnit unit, FloatArray fa)
            : this()
        {
            int count = Initialize(from, to, step, isVertical, distance, unit);
            Scan = new ScanLine(at, count, fa, 1);
        }

        /// <summary>
        /// Create a variation of <paramref name="source"/> with the distance and unit of <paramref name="scope"/>
        /// </summary>
        /// <param name="source">
        /// The source ScanData object
        /// </param>
        /// <param name="scope">
        /// The target scope, or null for an unchanged copy
        /// </param>
        public ScanData(ScanData source, Scope scope)
            : this()
        {
            if (source == null)
                return;

            float distance = source.Distance;
            ResultUnit unit = source.Unit;

            if (scope != null)
            {
                distance = scope.TargetDistance;
                unit = scope.TargetUnit;
            }

            // From and To are passed back in ascending order, so a copy never carries IsReverse
            // and is always ascending.
            int count = Initialize(source.From, source.To, source.Step, source.IsVertical, distance, unit);

            if (scope != null)
            {

                // With a scope each value is rescaled by a factor that depends on the sample's
                // horizontal and vertical position, so positions are walked along the scan axis.
                Scan = new ScanLine(source.At, count);

                float fromX, fromY, changeX, changeY;

                if (IsVertical)
                {
                    fromX = At;
                    changeX = 0;
                    fromY = From;
                    changeY = Step;
                }
                else
                {
                    fromX = From;
                    changeX = Step;
                    fromY = At;
                    changeY = 0;
                }

                for (int i = 0; i < count; i++)
                {
                    // The factor uses the source distance and unit, because Distance and Unit
                    // already hold the target values.
                    Scan[i] = source[i] * scope.UnitFactor(source.Distance, source.Unit, fromX, fromY);
                    fromX += changeX;
                    fromY += changeY;
                }
            }
            else
                Scan = new ScanLine(source.At, source.Scan.ElementCount, source.Scan, 1);

            UpdateMinMax();
        }

        #endregion

        #region storage

        protected int Initialize(float from, float to, float step, bool isVertical, float distance, ResultUnit unit)
        {
            // Equal from and to count as reversed; From and To are then the same, so only
            // IsReverse changes.
            if (from < to)
            {
                From = from;
                To = to;
                IsReverse = false;
            }
            else
            {
                From = to;
                To = from;
                IsReverse = true;
            }

            Step = Math.Abs(step);
            IsVertical = isVertical;
            Distance = distance;
            Unit = unit;

            // The count comes from the range enumerator over From, To and Step; for 0 to 10 with
            // step 0.5 it would include both ends if the enumerator is inclusive.
            return RangeValues.Count();
        }

        public void Init()
        {
            From = 0;
            To = 0;
            Step = 0;
            Distance = 0;
            IsVertical = false;
            Unit = ResultUnit.lx;

            Scan = null;
            UpdateMinMax();
        }

        /// <summary>
        /// Pack self into a binary writer
        /// </summary>
        /// <exception cref="IOException">An I/O error occurs during write.</exception>
        /// <exception cref="ObjectDisposedException">The writer is closed.</exception>
        public override void Pack(BinaryWriter writer)
        {
            WriteTypeVersion(writer);
            WriteScanMetadata(writer);
            WriteScanValues(writer);
        }

        /// <summary>
        /// Unpack self from a binary reader.
        /// </summary>
        /// <param name="targetScope">
        /// The scope, which the luminance values will be converted to
        /// </param>
        /// <exception cref="NotEnoughDataException">
        /// The stream is empty or was unexpectetly closed.
        /// </exception>
        /// <exception cref="UnpackException">
        /// An unexpected error occured while unpacking.
        /// Inner exception may be relevant.
        /// </exception>
        public static ScanData Unpack(BinaryReader reader, Scope targetScope)
        {
            ScanData sd = new ScanData();
            sd.ReadTypeVersion(reader);
            float at;
            sd.SetScanMetadata(reader, out at);
            sd.SetScanValues(reader, at, targetScope);
            sd.UpdateMinMax();

            return sd;
        }

        /// <summary>
        /// Write the ScanData's properties to binary writer.
        /// </summary>
        /// <exception cref="IOException">An I/O error occured while writing.</exception>
        protected void WriteScanMetadata(BinaryWriter writer)
        {
            // The order here must match SetScanMetadata exactly, and the unit is stored as one
            // byte.
            writer.Write(From);
            writer.Write(To);
            writer.Write(At);
            writer.Write(Step);
            writer.Write(IsVertical);
            writer.Write(Distance);
            writer.Write((byte)Unit);
        }

        /// <summary>
        /// Set the ScanData's metadata from a reader.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="at">
        /// A value receiving <see cref="ScanLine.At"/>
        /// </param>
        /// <exception cref="NotEnoughDataException">
        /// End of stream
        /// </exception>
        /// <exception cref="UnpackException">IO exception</exception>
        protected void SetScanMetadata(BinaryReader reader, out float at)
        {
            try
            {
                From = reader.ReadSingle();
                To = reader.ReadSingle();
                at = reader.ReadSingle();
                Step = reader.ReadSingle();
                IsVertical = reader.ReadBoolean();
                Distance = reader.ReadSingle();
                Unit = ReadResultUnit(reader);
            }
            catch (EndOfStreamException endEx)
            {
                throw new NotEnoughDataException(endEx);
            }
            catch (IOException ioex)
            {
                throw new UnpackException("Unexpected IO exception", ioex);
            }
        }

        /// <summary>
        /// Write all the scan values to the binary writer.
        /// </summary>
        /// <exception cref="IOException">An I/O error occurs during write.</exception>
        protected void WriteScanValues(BinaryWriter writer)
        {
            // The count is written before the values; SetScanValues rejects a count of zero, so an
            // empty scan packs data that cannot be unpacked.
            writer.Write(Length);
            for (int i = 0; i < Length; i++)
                writer.Write(Scan[i]);
        }

        /// <summary>
        /// Read all the scan values from the binary reader.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="at">
        /// The scan's reference value
        /// </param>
        /// <param name="targetScope">
        /// The scope, which the luminance values will be converted to
        /// </param>
        /// <exception cref="InvalidDataException">
        /// The valuecount is not positive
        /// </exception>
        /// <exception cref="NotEnoughDataException">End of stream</exception>
        /// <exception cref="UnpackException">IO exception</exception>
        protected void SetScanValues(BinaryReader reader, float at, Scope targetScope)
        {
            try
            {
                int valueCount = reader.ReadInt32();
                if (valueCount <= 0)
                    throw new InvalidDataException(
                        string.Format("Invalid value count {0}. Positive number expected", valueCount), null);

                // Source distance and unit are kept before the scope overwrites them, since
                // UnitFactor needs the values the data was recorded with.
                float sourceDistance = Distance;
                ResultUnit sourceUnit = Unit;

                // The line is sized from the stored count, not from From, To and Step, so the two
                // may disagree.
                Scan = new ScanLine(at, valueCount);

                float fromX, fromY, changeX, changeY;

                if (IsVertical)
                {
                    fromX = at;
                    changeX = 0;
                    fromY = From;
                    changeY = Step;
                }
                else
                {
                    fromX = From;
                    changeX = Step;
                    fromY = at;
                    changeY = 0;
                }

                if (targetScope != null)
                {
                    // change distance and result unit if asked by scope
                    Distance = targetScope.TargetDistance;
                    Unit = targetScope.TargetUnit;

                    for (int i = 0; i < valueCount; i++)
                    {
                        Scan[i] = reader.ReadSingle() * targetScope.UnitFactor(sourceDistance, sourceUnit, fromX, fromY);
                        fromX += changeX;
                        fromY += changeY;
                    }
                }
                else
                {
                    for (int i = 0; i < valueCount; i++)
                        Scan[i] = reader.ReadSingle();
                }
            }
            catch (EndOfStreamException endEx)
            {
                throw new NotEnoughDataException(endEx);
            }
            catch (IOException ioex)
            {
                throw new UnpackException("Unexpected IO exception", ioex);
            }
        }

        #endregion

        /// <summary> Set values using a <see cref="Result"/></summary>
        /// <remarks>Nothing is set if the result holds no float list.</remarks>
        public void Set(Tools.General.Result result)
        {
            var data = (result as ResultData)?.Data as List<float>;

            if (data == null)
            {
                Log.Debug("ScanData.Set(Tools.General.Result result) FloatList is null");
                return;
            }

            Set(data);
        }

        /// <summary> Set values using a list of floats</summary>
        /// <remarks>Nothing is set if the list is null.</remarks>
        public void Set(List<float> ex)
        {
            if (ex == null)
                return;

            Set(ex.ToArray());
        }

        /// <summary>
        /// Set internal values and calculate min and max
        /// </summary>
        /// <param name="ex">float array received from device</param>
        public void Set(float[] ex)
        {
            if (ex == null)
            {
                Log.Warn("ScanData.Set float[] is null");
                return;
            }

            // Integer division drops a trailing incomplete sample; 7 floats with 3 channels give 2
            // samples.
            int dataCount = ex.Length / m_ChannelCount;

            if (Scan == null)
            {
                Scan = new ScanLine(At, dataCount, m_ChannelCount, m_MainChannel);
            }

            // Only as many samples as both the line and the input hold are copied; the rest is
            // zeroed below.
            int minCount = Scan.ElementCount < dataCount ? Scan.ElementCount : dataCount;

            int ie, id;
            if (IsReverse)
            {
                // For a reversed scan the input is read from its last sample backwards, since From
                // and To were swapped to ascending order.
                ie = (minCount - 1) * m_ChannelCount;
                id = -m_ChannelCount;
            }
            else
            {
                ie = 0;
                id = m_ChannelCount;
            }

            int i = -1, j = -1;
            try
            {
                for (i = 0; i < minCount; i++)
                {
                    for (j = 0; j < ChannelCount; j++)
                        Scan[j, i] = ex[ie + j];

                    ie += id;
                }
            }
            catch (Exception ex2)
            {
                Log.Error(ex2.Message);
                Log.ErrorFormat("IndexOutOfRange in ScanData.Set(list<float> ex): reverse={0} ex[{1}] -> Scan[{2},{3}] ms={4} "
                                + " i={5} j={6} id={7} ie={8} ", IsReverse,
                                ex.Length, Scan.ChannelCount, Scan.ElementCount, minCount, i, j, id, ie);
            }

            // When the input filled the whole line no padding is needed, so min and max are
            // refreshed before returning.
            if (Scan.ElementCount <= minCount)
            {
                UpdateMinMax();
                return;
            }

            for (i = minCount; i < Scan.ElementCount; i++)
            {
                for (j = 0; j < m_ChannelCount; j++)
                    Scan[j, i] = 0f;
            }

            UpdateMinMax();
        }

        public void Shift(float shift)
        {
            From += shift;
            To += shift;
        }

        /// <summary>
        /// Set internal min- and maxvalues
        /// </summary>
        public bool UpdateMinMax()
        {
            return Scan != null && Scan.UpdateMinMax();
        }

        public float this[int i]
        {
            get
            {
                if (Scan == null)
                    return 0;

                // Reads use the main channel only; out of range reads return 0, and -1 and Length
                // are not logged.
                if (0 <= i && i <= Length - 1)
                    return Scan[m_MainChannel, i];

                if (i < -1 || Length < i)
                    Log.ErrorFormat("get ScanData[{0}] L={1}", i, Length);

                return 0;
            }
            set
            {
                if (Scan == null)
                    return;

                if (i < 0 || Length - 1 < i)
                {
                    Log.ErrorFormat("set ScanData[{0}] L={1}", i, Length);
                }
                else
                    Scan[m_MainChannel, i] = value;
            }
        }

        /// <summary>
        /// Set maximum value and positions
        /// </summary>
        /// <param name="maxH">
        /// Position of max value on <see cref="Orientation.Horizontal"/> axis
        /// </param>
        /// <param name="maxV">
        /// Position of max value on <see cref="Orientation.Vertical"/> axis
        /// </param>
        /// <returns>LDT max value</returns>
        public float GetMax(out float maxH, out float maxV)
        {
            if (Scan != null)
            {
                if (IsVertical)
                {
                    maxH = At;
                    maxV = From + Scan.IndexOfMaxValue * Step;
                }
                else
                {
                    maxH = From + Scan.IndexOfMaxValue * Step;
                    maxV = At;
                }
            }
            else
                maxH = maxV = 0;

            return MaxValue;
        }

        /// <summary>
        /// Set minimum value and positions
        /// </summary>
        /// <param name="minH">
        /// Position of min value on <see cref="Orientation.Horizontal"/> axis
        /// </param>
        /// <param name="minV">
        /// Position of min value on <see cref="Orientation.Vertical"/> axis
        /// </param>
        /// <returns>LDT min value</returns>
        public float GetMin(out float minH, out float minV)
        {
            if (Scan != null)
            {
                if (IsVertical)
                {
                    minH = At;
                    minV = From + Scan.IndexOfMinValue * Step;
                }
                else
                {
                    minH = From + Scan.IndexOfMinValue * Step;
                    minV = At;
                }
            }
            else
                minH = minV = 0;

            return MinValue;
        }

        /// <summary>
        /// Create a complete <see cref="BlinkSignal"/> instance from the curveData
        /// </summary>
        /// <param name="samplingTimeHz">
        /// The sampling frequency of the curveData
        /// </param>
        /// <returns>
        /// The complete <see cref="BlinkSignal"/> instance or null if there are no values.
        /// </returns>
        public virtual BlinkSignal GetBlinkSignal(double samplingTimeHz)
        {
            if (Scan != null)
            {
                double[] sVals = new double[Scan.ElementCount];
                for (int i = 0; i < Scan.ElementCount; i++)
                    sVals[i] = Scan[i];

                return new BlinkSignal(sVals, samplingTimeHz);
            }

            return null;
        }


        /// <summary>
        /// Return true if all values for <see cref="From"/>, <see cref="To"/>, 
        /// <see cref="Step"/> and Values set are not default
        /// </summary>
        public bool IsFilled()
        {
            return (Scan != null) && (Scan.IsFilled());
        }

        /// <summary>
        /// Returns the Non-interpolating value closest to the specified position
        /// </summary>
        /// <param name="at">The position where the value should be returned</param>
        /// <returns>The value closest to the given position</returns>
        public float GetClosestValueAt(float at)
        {
            int i = RangeValues.IndexOfClosestValue(at);

            return Scan[i];
        }

        /// <summary>
        /// Returns the interpolated value at the specified position
        /// </summary>
        /// <param name="at">The position where the value should be interpolated</param>
        /// <returns>The given value, 0 if out of range</returns>
        public float GetInterpolatedValueAt(float at)
        {
            if (RangeValues.Encloses(at))
            {
                float index = RangeValues.IndexOfValue(at);

                return Scan.InterpolatedValueAt(index, false);
            }

            return 0;
        }

        /// <summary>
        /// Return lowest value > 0
        /// </summary>
        public float LowestValueAboveZero()
        {
            return (Scan != null) ? Scan.LowestValueAboveZero() : 0f;
        }

        public override void Multiply(double factor)
        {
            if (factor == 1.0)
                return;

            Scan.Multiply(factor);
        }
        public override void SetUnit(ResultUnit newUnit)
        {
            Unit = newUnit;
        }
        public override void SetDistance(Length newDistance)
        {
            Distance = (float)newDistance.Meters;
        }

        /// <summary>
        /// Calculate half value angles on, by default, vertical center plane
        /// </summary>
        public void HalfValueAngle(out float halfValueAngleLeft, out float halfValueAngleRight, float verticalWeight = 0.5f)
        {
            halfValueAngleLeft = halfValueAngleRight = 0;
            if (Scan != null)
            {
                // When the minimum is a large fraction of the maximum, the weight is raised in
                // 0.05 steps up to about 0.95 so that the threshold stays above the floor of the
                // curve; a ratio of 0.62 turns 0.5 into about 0.65.
                if ((1.0e-10 < MinValue) && (1.0e-10 < MaxValue))
                {
                    float frac = MinValue / MaxValue;

                    while (verticalWeight < 0.95f && verticalWeight < frac)
                        verticalWeight += 0.05f;
                }

                Scan.HalfValueAngle(Scan.IndexOfMainChannel, out halfValueAngleLeft, out halfValueAngleRight, verticalWeight);
            }
        }

        /// <summary>
        /// Dump the contents of scanline to Log
        /// </summary>
        public override void Dump()
        {
            if (Scan == null || Scan.ElementCount <= 0)
            {
                Log.InfoFormat("!!! Dump Scan is empty ");
                return;
            }
            Log.InfoFormat(">>> Start Dump Scan at={0} >>>", At);
            for (int i = 0; i < Scan.ElementCount; i++)
                Log.InfoFormat("{0}:{1}", i, Scan[i]);

            Log.InfoFormat("<<< End Dump Scan");
        }

        public ScanData Add(ScanData other, BoundsCombinationRule boundsCombinationRule)
        {
            return ApplyOperation(other, boundsCombinationRule, BinaryOperation.Addition);
        }

        public ScanData Subtract(ScanData other, BoundsCombinationRule boundsCombinationRule)
        {
            return ApplyOperation(other, boundsCombinationRule, BinaryOperation.Subtraction);
        }

        public ScanData Divide(ScanData other, BoundsCombinationRule boundsCombinationRule)
        {
            return ApplyOperation(other, boundsCombinationRule, BinaryOperation.Division);
        }

        public ScanData ApplyOperation(ScanData other, BoundsCombinationRule boundsCombinationRule,
                                       BinaryOperation operation)
        {
            Func<float, float, float> operationFunction = ValueOperations.Get(operation);

            ScanData result = CombineRange(other, boundsCombinationRule);

            FloatRangeEnumerator resultEnumerator = result.RangeValues;

            // A quotient of two scans is given the percent unit regardless of the input unit.
            if (operation == BinaryOperation.Division)
            {
                result.Unit = ResultUnit.percent;
            }


            // Both operands are interpolated at each position of the combined range; positions
            // outside either range give 0 for that operand.
            for (int i = 0; i < resultEnumerator.Count(); i++)
            {
                float pos = resultEnumerator.At(i);
                var x = GetInterpolatedValueAt(pos);
                var y = other.GetInterpolatedValueAt(pos);

                var v = operationFunction(x, y);

                result.Scan[i] = v;
            }
            return result;
        }

        public ScanData CombineRange(ScanData other, BoundsCombinationRule boundsCombinationRule)
        {
            CheckCombinability(other);

            // Combined bounds are snapped to a 0.01 grid.
            var rangeCombiner = new FloatRangeCombiner(boundsCombinationRule, 0.01f);

            try
            {
                FloatRange combinedRange = rangeCombiner.CombineToSnappedAscendingRange(Range, other.Range);

                return new ScanData(combinedRange, At, IsVertical, Distance, Unit);
            }
            catch (EmptyRangeException ex)
            {
                throw new IncompatibleRawDataException("The combined range is empty", ex);
            }
        }

        private void CheckCombinability(ScanData other)
        {
            if (IsVertical != other.IsVertical)
            {
                throw new IncompatibleRawDataException("Orientations are not equal", null);
            }

            // Positions may differ by just under 0.005, so values that round to the same second
            // decimal still match.
            if (!FloatComparer.AreSimilar(At, other.At, 0.0049751243f))
            {
                throw new IncompatibleRawDataException("Positions are not equal", null);
            }

            // The comparison tolerance passed is 0.001 relative, which is 0.1 percent despite the
            // variable name.
            bool isDistanceWithin1Percent = RelativeFloatComparer.AreSimilar(Distance, other.Distance, 0.001f);

            if (!isDistanceWithin1Percent)
            {
                throw new IncompatibleRawDataException("Distances are not equal", null);
            }

            if (Unit != other.Unit)
            {
                throw new IncompatibleRawDataException("Units are not equal", null);
            }
        }

        public static ScanData ReadFromFile(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            string ext = Path.GetExtension(fileName).ToUpperInvariant();

            if (ext == ".SFN")
                return ReadFromSFNFile(fileName);

            // Any other extension yields null rather than an exception.
            return null;
        }

        private enum scanparttype
        {
            header,
            data
        }

        /// <summary>
        /// Parser state is static, so ReadFromSFNFile is not safe to run on several threads at
        /// once.
        /// </summary>
        private static int _directionSet;
        private static string _fileName;
        private static int _lineNumber;

        public static ScanData ReadFromSFNFile(string filename)
        {
            ScanData sd = null;
            char decSep = '.';
            char sep = ';';

            _fileName = filename;
            _lineNumber = 0;


            using (TextReader tr = new StreamReader(filename, Encoding.GetEncoding(1252)))
            {
                string strLine = tr.ReadLine();
                _lineNumber = 1;
                // A first line of exactly two characters sets the decimal separator and the field
                // separator; otherwise '.' and ';' are used.
                if (!string.IsNullOrEmpty(strLine) && strLine.Length == 2)
                {
                    decSep = strLine[0];
                    sep = strLine[1];
                }

                float from = 0f;
                float to = 0f;
                float at = 0f;
                float step = 0f;
                float distance = 0f;
                ResultUnit unit = ResultUnit.lx;
                _directionSet = 0;
                int dataIdx = 0;

                // Lines are upper-cased, so keys and the unit value are matched in upper case.
                while ((strLine = tr.ReadLine()?.ToUpper()) != null)
                {
                    _lineNumber++;
                    string[] sa = strLine.Split(sep);

                    // Two fields, or a third empty field, mark a header key and value; more fields
                    // are data rows.
                    if (sa.Length == 2 || (2 < sa.Length && string.IsNullOrEmpty(sa[2])))
                    {
                        string key = sa[0];

                        int direction = 0;

                        if (key.StartsWith("HOR"))
                            direction = 1;
                        else if (key.StartsWith("VER"))
                            direction = 2;
                        else if (key.StartsWith("C."))
                            direction = 3;
                        else if (key.StartsWith("G."))
                            direction = 4;

                        if (key.StartsWith("TYPE"))
                        {

                        }
                        else if (key.StartsWith("UNIT"))
                        {
                            if (sa[1] == "LX")
                                unit = ResultUnit.lx;
                            else if (sa[1] == "CD")
                                unit = ResultUnit.cd;
                            else
                                unit = ResultUnit.lx;
                        }
                        else
                        {
                            string s = sa[1].Replace(decSep, '.');
                            // A value that fails to parse becomes 0 without an error.
                            float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f);

                            if (key.EndsWith("START"))
                            {
                                from = f;
                                _SetDirection(direction);
                            }
                            else if (key.EndsWith("STOP"))
                            {
                                to = f;
                                _SetDirection(direction);
                            }
                            else if (key.EndsWith("STEP"))
                            {
                                step = f;
                                _SetDirection(direction);
                            }
                            else if (key.EndsWith("POS"))
                            {
                                at = f;
                            }
                            else if (key.StartsWith("DIST"))
                            {
                                distance = f;
                            }
                        }
                    }
                    else if (2 < sa.Length)
                    {

                        // The first row whose third field is RESULT creates the scan from the
                        // header read so far; every header key must come before it.
                        if (sd == null && sa[2] == "RESULT")
                        {
                            // Vertical is taken when the first direction seen is VER or G.
                            bool s1Vertical = (_directionSet == 2) || (_directionSet == 4);
                            sd = new ScanData(from, to, at, step, s1Vertical, distance, unit);
                            dataIdx = 0;
                        }
                        else
                        {
                            string sx = sa[0].Replace(decSep, '.');
                            string sy = sa[1].Replace(decSep, '.');
                            string sz = sa[2].Replace(decSep, '.');

                            float.TryParse(sx, NumberStyles.Float, CultureInfo.InvariantCulture, out float x);
                            float.TryParse(sy, NumberStyles.Float, CultureInfo.InvariantCulture, out float y);
                            float.TryParse(sz, NumberStyles.Float, CultureInfo.InvariantCulture, out float z);

                            // Only the third column is stored, in file order (mirrored for a
                            // reversed range); rows before the
                            // RESULT row would fail because sd is still null.
                            sd[sd.IsReverse ? sd.Length - 1 - dataIdx : dataIdx] = z;
                            dataIdx++;
                        }
                    }
                }
            }

            sd?.UpdateMinMax();

            return sd;
        }

        public static ScanData ReadFromLogFile(string filename, int index)
        {
            ScanData sd = null;

            Log.Info(
                string.Format("================= Read from file {0} index {1} =================", filename, index));

            SimpleTextFileContext file = new SimpleTextFileContext(filename);
            if (!file.FileOpen)
                return null;

            if (!file.SkipUntil(" - scan ", index, false))
                return null;

            float hStart;
            if (!file.ReadFloat("/", false, out hStart))
                return null;
            float vStart;
            if (!file.ReadFloat(" > ", false, out vStart))
                return null;
            float step;
            if (!file.ReadFloat(" >> ", false, out step))
                return null;

            bool isHor = file.CompareCurrentPosition("hor", false);
            bool isVer = file.CompareCurrentPosition("ver", false);

            if (!(isHor || isVer))
            {
                file.Close();
                return null;
            }

            // Skips the three letters of the matched hor or ver tag.
            file.MovePosition(3);

            float hEnd;
            if (!file.ReadFloat("R", false, out hEnd))
                return null;

            // For a vertical scan the one end read is the vertical end, and the horizontal
            // position stays fixed at hStart.
            float vEnd;
            if (isVer)
            {
                vEnd = hEnd;
                hEnd = hStart;
            }
            else
                vEnd = vStart;

            // scan runs backwards if an end lies before its start
            int signum = 1;
            if (vEnd < vStart || hEnd < hStart)
                signum = -1;

            float lastPos = 0f;
            float prevH = 0f;
            float prevV = 0f;
            float prevValue = 0f;

            bool firstSet = false;
            float signedStep = 0f;
            bool collecting = false;

            // direction in which the positions move, 0 while unknown
            int direction = 0;
            // count of values written
            int count = 0;

            while (true)
            {
                // A failed search keeps looping while the file is still open and stops once it is
                // closed.
                if (!file.SkipUntil(".R16|", index, false))
                {
                    if (file.FileOpen)
                        continue;

                    break;
                }
                float value;
                if (!file.ReadFloat(";", false, out value))
                    return null;

                if (!file.SkipUntil(";", 0, false))
                    return null;
                float hPos;
                if (!file.ReadFloat(";", false, out hPos))
                    return null;
                float vPos;
                if (!file.ReadFloat("<", false, out vPos))
                    return null;

                bool inside;
                if (signum < 0)
                    inside = (hEnd <= hPos && hPos <= hStart) &&
                             (vEnd <= vPos && vPos <= vStart);
                else
                    inside = (hStart <= hPos && hPos <= hEnd) &&
                             (vStart <= vPos && vPos <= vEnd);

                // The motion direction is fixed from the first move larger than 0.01 and kept only
                // if it matches the expected sign of the scan.
                if (firstSet && direction == 0)
                {
                    if (isVer)
                    {
                        if (0.01 < Math.Abs(prevV - vPos))
                        {
                            if (vPos < prevV)
                                direction = -1;
                            else
                                direction = 1;
                        }
                    }
                    else if (0.01 < Math.Abs(prevH - hPos))
                    {
                        if (hPos < prevH)
                            direction = -1;
                        else
                            direction = 1;
                    }

                    if (direction != signum)
                        direction = 0;
                }

                float pos;
                if (isVer)
                    pos = vPos;
                else
                    pos = hPos;

                // only on change in/out of the measurement field
                if (inside != collecting && direction != 0)
                {
                    if (!inside)
                    {
                        // On leaving, the remaining grid points up to the current position are
                        // filled by linear interpolation before reading stops.
                        float interpolateAt = (signum < 0 ? sd.To : sd.From) + (count - 1) * signedStep;
                        while (count < sd.Length && 0.009 < Math.Abs(pos - interpolateAt))
                        {
                            interpolateAt += signedStep;

                            sd[count] = prevValue + (interpolateAt - lastPos) / (pos - lastPos) * (value - prevValue);
                            count++;
                        }
                        break;
                    }

                    collecting = inside;
                }

                if (collecting)
                {
                    if (sd == null)
                    {
                        float scanFrom, scanTo, scanAt;
                        if (isVer)
                        {
                            scanFrom = vStart;
                            scanTo = vEnd;
                            scanAt = hStart;
                            lastPos = prevV;
                        }
                        else
                        {
                            scanFrom = hStart;
                            scanTo = hEnd;
                            scanAt = vStart;
                            lastPos = prevH;
                        }

                        // Log scans carry no distance or unit, so 10 and cd are set.
                        sd = new ScanData(scanFrom, scanTo, scanAt, step, isVer, 10f, ResultUnit.cd);

                        signedStep = step * signum;

                        // Starting one step before scanFrom makes the first interpolated point
                        // land on scanFrom itself.
                        float interpolateAt = scanFrom - signedStep;

                        // Grid points are filled by linear interpolation between the previous and
                        // current reading until the next grid point would pass the current
                        // position by more than 0.009.
                        while ((pos - interpolateAt - signedStep) * signum >= -0.009)
                        {
                            interpolateAt += signedStep;

                            sd[count] = prevValue + (interpolateAt - lastPos) / (pos - lastPos) * (value - prevValue);
                            count++;
                        }
                    }
                    else
                    {
                        // The next grid point follows the last one written, not the last reading.
                        float interpolateAt = (signum < 0 ? sd.To : sd.From) + (count - 1) * signedStep;

                        while ((pos - interpolateAt - signedStep) * signum >= -0.009)
                        {
                            interpolateAt += signedStep;

                            sd[count] = prevValue + (interpolateAt - lastPos) / (pos - lastPos) * (value - prevValue);
                            count++;
                        }
                    }

                    lastPos = pos;
                    prevValue = value;
                }

                // Reading stops once every sample of the scan is filled.
                if (sd != null && sd.Length <= count)
                    break;
                prevH = hPos;
                prevV = vPos;

                if (!firstSet)
                    firstSet = true;
            }

            // values were written in scan order; a backward scan is stored ascending
            if (sd != null && signum < 0)
            {
                for (int i = 0, k = sd.Length - 1; i < k; i++, k--)
                {
                    float t = sd[i];
                    sd[i] = sd[k];
                    sd[k] = t;
                }
            }

            sd?.UpdateMinMax();

            return sd;
        }

        /// <summary>
        /// Only the first non-zero direction is kept; a later differing one, including a zero, is
        /// logged and ignored.
        /// </summary>
        private static void _SetDirection(int direction)
        {
            if (_directionSet == 0 && direction != 0)
            {
                _directionSet = direction;
                return;
            }

            if (_directionSet == 0 || _directionSet != direction)
            {
                Log.ErrorFormat("Wrong Orientation change {0}=>{1} in ScanData {2} at line {3}",
                                _directionSet, direction, _fileName, _lineNumber);
            }
        }
    }
}
