/*
 * Holds a rectangular sample grid as rows of scan lines, each with its own y position, all sharing
 * one array of x positions. The grid can be filled several ways: laid out from bounds and steps by
 * Initialize, built from explicit position lists, copied, or unpacked from a binary stream. Rows
 * can then be written by the SetLine overloads or by the indexer. Values at arbitrary coordinates
 * are read by bilinear interpolation over virtual (fractional) indices, and that same path drives
 * line extraction, resampling, grid arithmetic and regularization. A per-instance local offset
 * shifts every reported coordinate, and it is subtracted again before any lookup. Min/max
 * statistics are cached and are refreshed only by UpdateMinMax.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Tools.Common.Enumerables;
using Tools.General.Geometry;
using Tools.Math;
using Tools.Math.Ranges;
using Tools.Math.Searching;
using ELVIFEN.Tools.Data;
using TORDAVAN.UserClient.Datatypes;
using System.IO;
using TORDAVAN.General;
using static TORDAVAN.General.Result;

namespace TORDAVAN.UserClient.Data.Blocks
{
    /// <summary>
    /// represents analyzed data with grid optomation
    /// </summary>
    [BlockTypeAttribute(BlockType.Grid, "opto/grid")]
    [BlockTypeVersion(1, 0)]
    public class GridData : BlockData
    {
        #region Fields
        /// <summary>
        /// One entry per grid row in ascending index order; each holds the row's y position (At)
        /// and its values, indexed by column.
        /// </summary>
        protected ScanLine[] ScanLines;
        /// <summary>
        /// Column positions shared by every row, without the local offset; Initialize and the
        /// explicit-positions constructor keep them ascending.
        /// </summary>
        protected float[] _xPositions;
        /// <summary>
        /// Completion flags per row for SetLine(float, float[]); null until ResetLines runs on a
        /// non-empty grid.
        /// </summary>
        private bool[] _linesDone;
        /// <summary>
        /// Added to every coordinate reported outward and subtracted from coordinates passed into
        /// InterpolatedValueAt.
        /// </summary>
        private float _localOffsetX = 0;
        private float _localOffsetY = 0;
        /// <summary>
        /// Static and mutable, so a change affects all instances: it sets the rounding of generated
        /// positions and, through minstep, the smallest allowed step.
        /// </summary>
        public static int anglerounddecimals = 3;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The CSV fields here are set by WriteToCSVfile before the WriteHeaderLine helpers run,
        /// and those helpers only work through them.
        /// </summary>
        private char _columnSeparator;
        private StringBuilder sb;
        private TextWriter tw;
        const string _positionFormat = "0.00";
        private CultureInfo Cinfo;
        #endregion

        /// <summary>
        /// With the default of 3 decimals this gives 10^-3 = 0.001, which Initialize uses as the
        /// lower limit for both steps.
        /// </summary>
        public static float minstep
        {
            get
            {
                float minstep = (float)Math.Pow(10, -anglerounddecimals);
                return minstep;
            }
        }

        public string Name { get; set; }
        public DateTime DateTime { get; set; }

        #region Properties

        // x range statistics
		public float XMin {
			// The first column position plus the offset; an empty grid reports just the offset.
			get {
                if (_xPositions == null || _xPositions.Length == 0)
                    return _localOffsetX;
                return _xPositions.First() + _localOffsetX;
            }
        }
		/// <summary>
		/// XRange is rebuilt from _xPositions on each access; with no columns only the offset is
		/// returned.
		/// </summary>
		public float XMax {
			get {
                if (XCount < 1)
                    return _localOffsetX;
                return XRange.To + _localOffsetX;
            }
        }
        public float XStep { get; protected set; }
        /// <summary>
        /// Zero for fewer than two columns; otherwise the average is taken from the irregular
        /// range, so it can differ from XStep, which is the maximum or the first step depending on
        /// how the grid was built.
        /// </summary>
        public float AverageXStep
        {
            get
            {
                if (XCount < 2)
                    return 0;
                return XRange.AverageStep;
            }
        }

        // y range statistics
		public float YMin {
			get {
                if (YCount < 1)
                    return _localOffsetY;
                return YRange.From + _localOffsetY;
            }
        }
		public float YMax {
			get {
                if (YCount < 1)
                    return _localOffsetY;
                return YRange.To + _localOffsetY;
            }
        }
        public float YStep { get; protected set; }
        public float AverageYStep
        {
            get
            {
                if (YCount < 2)
                    return 0;
                return YRange.AverageStep;
            }
        }

        // diameter / angle statistics
        public float Width { get { return XMax - XMin; } }
        /// <summary>
        /// The offsets cancel in both Width and Height, so these are the raw spans of the
        /// positions.
        /// </summary>
        public float Height { get { return YMax - YMin; } }

        /// <summary>
        /// Rows are concatenated in row-major order: row i starts at the sum of the element counts
        /// of the rows before it, in an array sized XCount * YCount.
        /// </summary>
        public float[] AsFloatArray()
        {
            var floatarray = new float[XCount * YCount];
            int pos = 0;
            for (int i = 0; i < YCount; i++)
            {
                ScanLines[i].IntoArray(floatarray, pos, 0);
                pos += ScanLines[i].ElementCount;
            }
            return floatarray;
        }

        public bool IsSphere { get; protected set; }
        public float Distance { get; protected set; }
        public ResultUnit Unit { get; set; }

        #region min, max values
        public float MinValue { get; private set; }
        public float MaxValue { get; private set; }

        public float MinX
        {
            get
            {
                // XMin already includes _localOffsetX, so the offset is not added again here.
                // The position is also derived from the step rather than from _xPositions, so
                // it is exact only on regular grids.
                return (float)Math.Round(XMin + XIndexOfMinValue * XStep, anglerounddecimals);
            }
        }
        public float MinY
        {
             get { return (float)Math.Round(YMin + YIndexOfMinValue * YStep, anglerounddecimals); }
        }
        public float MaxX
        {
            get
            {
                return (float)Math.Round(XMin + XIndexOfMaxValue * XStep, anglerounddecimals);
            }
        }
        public float MaxY
        {
            get { return (float)Math.Round(YMin + YIndexOfMaxValue * YStep, anglerounddecimals); }
        }

        /// <summary>
        /// All four index properties are -1 after UpdateMinMax on an empty grid, and the Min/Max
        /// position properties then step back from the minimum by one step.
        /// </summary>
        public int XIndexOfMinValue { get; private set; }
        public int XIndexOfMaxValue { get; private set; }
        public int YIndexOfMinValue { get; private set; }
        public int YIndexOfMaxValue { get; private set; }
        #endregion

        #region points
        /// <summary>
        /// Wraps the live array read-only without the local offset, so it reflects later changes to
        /// the positions.
        /// </summary>
        public IList<float> XPositions
        {
            get
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<float>(_xPositions);
            }
        }

        /// <summary>
        /// A new range object is built from the current positions on every access; callers in loops
        /// may want to cache it.
        /// </summary>
        public IrregularAscendingFloatRange XRange
        {
            get { return new IrregularAscendingFloatRange(_xPositions); }
        }

        /// <summary>
        /// Four-star-operator :-)
        /// </summary>
        /// <returns>the differences of adjacent XPositions</returns>
        public IEnumerable<float> XSteps()
        {
            // For n positions this yields n - 1 differences; for example [0, 3, 6, 9, 10] gives 3,
            // 3, 3, 1.
            return _xPositions.Pairwise((x1,x2) => (x2-x1));
        }

        public IEnumerable<int> DiscreteXPositions()
        {
            return XPositions.Select(DiscretizePosition);
        }

        public IList<float> YPositions
        {
            get
            {
                // Projects each scan line's At into a list, so the y positions, like the x
                // positions, carry no local offset.
                var values = new ListSelect<ScanLine, float>(ScanLines, (scanLine => scanLine.At));
                return new System.Collections.ObjectModel.ReadOnlyCollection<float>(values);
            }
        }

        public IrregularAscendingFloatRange YRange
        {
            get { return new IrregularAscendingFloatRange(YPositions); }
        }

        /// <summary>
        /// Four-star-operator :-)
        /// </summary>
        /// <returns>the differences of adjacent YPositions</returns>
        public IEnumerable<float> YSteps()
        {
            return YPositions.Pairwise((y1, y2) => (y2 - y1));
        }

        public IEnumerable<int> DiscreteYPositions()
        {
            return YPositions.Select(DiscretizePosition);
        }
        #endregion
        #endregion

        #region Sampling

        /// <summary>
        /// Gets or sets the data point at the given grid position.
        /// Indexing is Y,X.
        /// </summary>
		public float this[int y, int x]
		{
			// The column bound is checked against the row's own element count, and any
			// out-of-range read yields 0 instead of throwing.
			get
			{
				if (0 <= y && y < YCount &&
					0 <= x && x < ScanLines[y].ElementCount)
				{
					return ScanLines[y][x];
				}
				return 0;
			}
			// Writes outside the grid are silently ignored.
			set
			{
				if (0 <= y && y < YCount &&
					0 <= x && x < ScanLines[y].ElementCount)
				{
					ScanLines[y][x] = value;
				}
			}
		}

        /// <summary>
        /// Gets the data point at the given index, either from the data set or from the edge if there are not enough elements.
        /// </summary>
        public float GetDataPoint(int xIndex, int yIndex, bool extendEdges)
        {
            // Without edge extension an out-of-range index falls through to the indexer and reads
            // 0.
            if (extendEdges)
            {
                // The indices are clamped to the last valid column and row, so convolution edges
                // repeat the edge values.
                xIndex = Tools.Math.Limits.Clamp(xIndex, 0, Math.Max(0, XCount - 1));
                yIndex = Tools.Math.Limits.Clamp(yIndex, 0, Math.Max(0, YCount - 1));
            }
            return this[yIndex, xIndex];
        }

		/// <summary>
		/// Raw column position without the local offset; 0 for an invalid index or a missing array.
		/// </summary>
		public float XPos(int indexX)
		{
            if (_xPositions != null && 0 <= indexX && indexX < _xPositions.Length)
			{
                return _xPositions[indexX];
			}
            return 0;
		}

		/// <summary>
		/// Raw row position without the local offset; 0 for an invalid index.
		/// </summary>
		public float YPos(int indexY)
		{
			if (0 <= indexY && indexY < YCount)
			{
                return ScanLines[indexY].At;
			}
			return 0;
		}
        #endregion

        #region Public methods

        public int XCount
        {
            get
            {
                // The column count is taken from row 0 only, so it assumes every row has the same
                // length.
                if (ScanLines != null && 0 < ScanLines.Length)
                {
                    return ScanLines[0].ElementCount;
                }
                return 0;
            }
        }

        public int YCount
        {
            get
            {
                if (ScanLines != null)
                {
                    return ScanLines.Length;
                }
                return 0;
            }
        }

        public int Count
        {
            get { return XCount * YCount; }
        }

        /// <summary>
        /// Initializes an empty grid
        /// </summary>
        public GridData()
        {
            // Init leaves no rows or columns, so every count is 0 and the indexer returns 0 until
            // one of the Initialize or Set paths fills the grid.
            Init();
        }

        /// <summary>
        /// Initializes an empty grid with specified bounds
        /// </summary>
        public GridData(FloatRange xRange, FloatRange yRange, float distance, ResultUnit unit)
            : this(xRange.From, xRange.To, xRange.Step, yRange.From, yRange.To, yRange.Step, false, distance, unit)
        {
        }

        /// <summary>
        /// Initializes an empty grid with specified bounds
        /// </summary>
        public GridData(float fromH, float toH, float stepH, float fromV, float toV, float stepV, bool starttop, float distance, ResultUnit unit)
            : this()
        {
            // ResetLines must follow Initialize, because the completion flags are sized from the
            // freshly created rows; without it SetLine(float, float[]) writes nothing.
            Initialize(fromH, toH, stepH, fromV, toV, stepV, starttop, distance, unit);
            ResetLines();
        }

        /// <summary>
        /// Creates a grid of regular steps from a list of positions.
        /// </summary>
        /// <param name="xPositions">Strictly monotonically increasing</param>
        /// <param name="yPositions">Strictly monotonically increasing</param>
        public GridData(IList<float> xPositions, IList<float> yPositions, float distance, ResultUnit unit)
            : this()
        {
            // Both checks happen before any state changes, so a rejected list leaves the instance
            // as Init left it.
            if (!xPositions.IsStrictlyIncreasing())
            {
                throw new ArgumentException("The x values must be strictly monotonically increasing");
            }
            if (!yPositions.IsStrictlyIncreasing())
            {
                throw new ArgumentException("The y values must be strictly monotonically increasing");
            }

            // The positions are copied as given, with no rounding, and each row gets
            // xPositions.Count zero values; ResetLines is not called here.
            _xPositions = xPositions.ToArray();
            ScanLines = new ScanLine[yPositions.Count];
            for (int i = 0; i < yPositions.Count; i++)
            {
                ScanLines[i] = new ScanLine(yPositions[i], xPositions.Count);
            }

            Distance = distance;
            Unit = unit;

            // The largest adjacent difference becomes the step; a single position gives 0. For
            // example, positions 0, 1, 3 give XStep 2.
            XStep = XSteps().Any() ? XSteps().Max() : 0;
            YStep = YSteps().Any() ? YSteps().Max() : 0;
        }

        /// <summary>
        /// Initializes this instance as a copy of the <paramref name="source"/> object. 
        /// If a measurement <paramref name="scope"/> is provided, a unit and distance
        /// conversion is performed
        /// </summary>
        public GridData(GridData source, Scope scope)
        {
            // set target unit and distance from source data...
            float targetDistance = source.Distance;
            ResultUnit targetUnit = source.Unit;
            // The target distance and unit are used only for the new metadata; the stored values
            // are converted below with factors computed from the source's distance and unit.
            if (scope != null)
            {
                targetDistance = scope.TargetDistance;
                targetUnit = scope.TargetUnit;
            }
            // The grid is initialized from the average steps, then the source positions and
            // offsets are copied, so the copy loops below see the same counts as the source.
            Initialize(source.XMin, source.XMax, source.AverageXStep,
                       source.YMin, source.YMax, source.AverageYStep,
                       false, targetDistance, targetUnit);
            _xPositions = source._xPositions.ToArray();
            ScanLines = new ScanLine[source.ScanLines.Length];
            _localOffsetX = source._localOffsetX;
            _localOffsetY = source._localOffsetY;
            IsSphere = source.IsSphere;
            Name = source.Name;
            DateTime = source.DateTime;
            // With a scope, each value is scaled by a factor that may depend on its own x and y
            // position, so every cell gets its own factor.
            if (scope != null)
            {
                for (int i = 0; i < source.ScanLines.Length; i++)
                {
                    float yAt = source.ScanLines[i].At;
                    ScanLines[i] = new ScanLine(yAt, source.ScanLines[i].ElementCount);
                    int xVal = 0;
                    foreach (float xAt in _xPositions)
                    {
                        ScanLines[i][xVal] = source.ScanLines[i][xVal] * scope.UnitFactor(source.Distance, source.Unit, xAt, yAt);
                        xVal++;
                    }
                }
            }
            else
            {
                // Without a scope, each row is built from the source row by the ScanLine copy
                // constructor with factor 1.0.
                for (int i = 0; i < source.ScanLines.Length; i++)
                {
                    ScanLines[i] = new ScanLine(source.ScanLines[i], 1.0f);
                }
            }
            UpdateMinMax();
        }

        /// <summary>
        /// Initializes all members to their default values. This makes this instance invalid and shouldn't be used without first initializing it using one of the other constructors.
        /// </summary>
        public void Init()
        {
            // IsSphere true and Unit Lux are the defaults that SetGridMetadata later overwrites
            // when unpacking.
            XStep = 0.0f;
            YStep = 0.0f;
            Distance = 0.0f;
            IsSphere = true;
            Unit = ResultUnit.Lux;
            ScanLines = null;
            _xPositions = null;

            UpdateMinMax();
        }

        /// <summary>
        /// Initializes the grid with the given dimensions, but no actual scan data. Note that steps of zero are actually set to the minimal step. This is intentional.
        /// </summary>
        public void Initialize(float fromX, float toX, float stepX,
                               float fromY, float toY, float stepY,
                               bool startAtTop,
                               float distance, ResultUnit unit)
        {
            // calculate steps and counts
            XStep = Math.Max(Math.Abs(stepX), minstep);
            // Negative steps are made positive and zero steps become minstep; with from == to,
            // this still yields two equal positions.
            YStep = Math.Max(Math.Abs(stepY), minstep);

            // Step count: floor(length/step), at least 1, plus one more if the rest exceeds 10% of
            // a step, then plus one because positions are one more than intervals. For 0..10 step
            // 3: floor(3.33)=3, 3*3.1=9.3<10 gives 4, then 5 positions.
            double length = Math.Abs(fromX - toX);
            int steps = (int)Math.Floor(length / XStep);
            if (steps < 1)
            {
                steps = 1;
            }
            // The 0.1 slack folds a small remainder into the last interval: 0..9.2 step 3 gives
            // floor 3, and 9.3 < 9.2 fails, so the positions are 0, 3, 6, 9.2.
            if (XStep * (steps + 0.1) < length)
            {
                steps++; // make sure we are including the endpoint
            }
            // After this increment, steps is the number of positions, not intervals.
            steps++; // one more step because it's positions, not steps
            _xPositions = new float[steps];

            // increasing or decreasing?
            float pos;
            int i = 0;
            // Both branches fill from the lower bound upward, clamp at the upper bound and force
            // the last slot to it exactly. For 0..10 step 3 the result is 0, 3, 6, 9, 10, so any
            // irregular interval is the last one.
            if (fromX < toX)
            {
                pos = fromX;

                for (; i < steps - 1;)
                {
                    _xPositions[i] = (float)Math.Round(pos, anglerounddecimals);
                    pos = _xPositions[i] + XStep;
                    if (toX < pos)
                    {
                        pos = toX;
                    }

                    i++;
                }
                _xPositions[steps - 1] = toX;
            }
            else
            {
                // The reversed case swaps the roles of the bounds, so _xPositions stays ascending
                // whichever way the range was given.
                pos = toX;

                for (; i < steps - 1;)
                {
                    _xPositions[i] = (float)Math.Round(pos, anglerounddecimals);
                    pos = _xPositions[i] + XStep;
                    if (fromX < pos)
                    {
                        pos = fromX;
                    }

                    i++;
                }
                _xPositions[steps - 1] = fromX;
            }

            /** y **/

            length = Math.Abs(fromY - toY);
            steps = (int)Math.Floor(length / YStep);
            if (steps < 1)
            {
                steps = 1;
            }
            if (YStep * (steps + 0.1) < length)
            {
                steps++; // make sure we are including the endpoint
            }
            steps++; // one more step because it's positions, not steps
            ScanLines = new ScanLine[steps];

            // Rows are always stored ascending. With startAtTop they are generated downward from
            // the upper bound, so 0..10 step 3 gives 0, 1, 4, 7, 10 and the short interval sits at
            // the bottom; otherwise it is 0, 3, 6, 9, 10.
            if (startAtTop)
            {
                if (fromY < toY)
                {
                    pos = toY;
                    toY = fromY; // reuse toY as limit
                }
                else
                {
                    pos = fromY;
                    toY = toY; // reuse toY as limit
                }

                for (i = steps - 1; 0 < i;)
                {
                    ScanLines[i] = new ScanLine(pos, _xPositions.Length);

                    pos = (float)Math.Round(ScanLines[i].At - YStep, anglerounddecimals);
                    if (pos < toY)
                    {
                        pos = toY;
                    }

                    i--;
                }
                if (fromY < toY)
                {
                    pos = fromY;
                }
                else
                {
                    pos = toY;
                }
                ScanLines[i] = new ScanLine(pos, _xPositions.Length);
            }
            else
            {
                // Rows are generated upward from the lower bound and clamped at the upper one, and
                // the last row is forced to the upper bound exactly.
                if (fromY < toY)
                {
                    pos = fromY;
                    toY = toY; // reuse toY as limit
                }
                else
                {
                    pos = toY;
                    toY = fromY; // reuse toY as limit
                }

                for (i = 0; i < steps - 1;)
                {
                    ScanLines[i] = new ScanLine(pos, _xPositions.Length);

                    pos = (float)Math.Round(ScanLines[i].At + YStep, anglerounddecimals);
                    if (toY < pos)
                    {
                        pos = toY;
                    }

                    i++;
                }
                if (fromY < toY)
                {
                    pos = toY;
                }
                else
                {
                    pos = fromY;
                }
                ScanLines[i] = new ScanLine(pos, _xPositions.Length);
            }

            // Distance and unit are only stored here; no existing values are scaled.
            Distance = distance;
            Unit = unit;
        }

        /// <summary>
        /// Resets the data tracking for scan lines.
        /// </summary>
        public void ResetLines()
        {
            // Every row starts as not done, and SetLine(float, float[]) reports completion only
            // once each flag has been set.
            if (0 < YCount)
            {
                _linesDone = new bool[YCount];
                for (int i = 0; i < YCount; i++)
                {
                    _linesDone[i] = false;
                }
            }
            else
            {
                _linesDone = null;
            }
        }

        /// <summary>
        /// Gets a scanned line of data.
        /// </summary>
        /// <param name="direction">Specify either "opto/direction/vertical" or "opto/direction/horizontal".</param>
        /// <returns>A ScanData instance.</returns>
        public ScanData GetLine(VELNENEX.Core.ObjectID direction, float at)
		{
			float from = 0;
			float to = 0;
			float step = 0; // times
			float startX = 0; // start position for every step
			float startY = 0;
			float incrX = 0; // size of increment on every step
			float incrY = 0;
			bool isVertical;
			int valueCount;

			// Starts at the minimum of the chosen axis and advances by the fixed step, one sample
			// per row or column. The samples come from InterpolatedValueAt, so on irregular grids
			// they need not fall exactly on stored positions.
			if (direction.Equals(Datatypes.Direction.Vertical))
			{
				from    = YMin;
				to      = YMax;
				step    = YStep;
				startX  = at;
				incrX   = 0;

				startY  = from;
				incrY   = YStep;

				isVertical = true;
				valueCount = YCount;
			}
			else
			{
				from    = XMin;
				to      = XMax;
				step    = XStep;
				startX  = from;
				incrX   = XStep;

				startY  = at;
				incrY   = 0;

				isVertical = false;
				valueCount = XCount;
			}

            // `at` and the start coordinates include the local offset, which InterpolatedValueAt
            // subtracts again.
            var scan = new ScanData(from, to, at, step, isVertical, Distance, Unit);

			// Each point is interpolated without extrapolation, so a point that steps past the
			// last position reads 0.
			for (int i = 0; i < valueCount; i++)
			{
				scan[i] = InterpolatedValueAt(startX, startY);
				startX += incrX;
				startY += incrY;
			}

			return scan;
		}

		/// <summary>
		/// Sets a scanned line of data.
		/// </summary>
		public bool SetLine(float y, List<float> values)
		{
			return SetLine(y, values.ToArray());
		}

		/// <summary>
		/// Sets a scanned line of data.
		/// </summary>
		/// <returns>True if all lines are done, false if there are still missing values.</returns>
		public bool SetLine(float y, float[] values)
		{
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

			// Picks the row whose position is nearest to y; on a tie the lower index wins because
			// the comparison is strict. y is compared against raw positions without the local
			// offset.
			float distance = float.MaxValue;
			int yIndex = -1;
			for (int i = 0; i < YCount; i++)
			{
				float scanDist = Math.Abs(ScanLines[i].At - y);
				if (scanDist < distance)
				{
					distance = scanDist;
					yIndex = i;
				}
			}

			// With no rows, or when ResetLines was never called, nothing is written and the method
			// reports completion.
			if (yIndex < 0 || _linesDone == null)
			{
				return true;
			}

			// Extra values beyond XCount are dropped, and missing ones are zero-filled below, so
			// the row always ends fully defined.
			int valueCount = values.Length;
			if (XCount < valueCount)
			{
				valueCount = XCount;
            }

			for (int i = 0; i < valueCount; i++)
			{
                ScanLines[yIndex][i] = values[i];
			}

			if (valueCount < XCount)
			{
				// sanity: if the scan has fewer values than specified in x range, pad the missing ones with zero...
				for (int i = valueCount; i < XCount; i++)
				{
                    ScanLines[yIndex][i] = 0.0f;
				}
			}

			// Writing the same row twice just sets the flag again; completion counts distinct
			// rows, not calls.
			_linesDone[yIndex] = true;

			// Returns false at the first row still missing, so true means every row has been
			// written since the last ResetLines.
			for (int i = 0; i < YCount; i++)
			{
				if (_linesDone[i] == false)
				{
					// not done
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Sets a scanned line of data.
		/// </summary>
		public void SetLine(ScanData scan)
		{
			float distance = float.MaxValue;
			float dist;
			int pos = 0;
			// A vertical scan replaces the nearest column and a horizontal scan the nearest row,
			// with ties going to the lower index. This overload does not touch the completion
			// flags.
			if (scan.IsVertical)
			{
				for (int i = 0; i < XCount; i++)
				{
					dist = Math.Abs(_xPositions[i] - scan.At);
					if (dist < distance)
					{
						distance = dist;
						pos = i;
					}
				}
				SetLine(scan, pos);
			}
			else
			{
				for (int i = 0; i < YCount; i++)
				{
					dist = Math.Abs(ScanLines[i].At - scan.At);
					if (dist < distance)
					{
						distance = dist;
						pos = i;
					}
				}
				SetLine(scan, pos);
			}
		}

        public virtual void SetLine(ScanData scan, int index)
        {
            // An index outside the grid makes this a no-op, and the scan is read for exactly as
            // many entries as the target axis has.
            if (scan.IsVertical)
            {
                if (0 <= index && index < XCount)
                {
                    for (int i = 0; i < YCount; i++)
                    {
                        ScanLines[i][index] = scan[i];
                    }
                }
            }
            else
            {
                if (0 <= index && index < YCount)
                {
                    for (int i = 0; i < XCount; i++)
                    {
                        ScanLines[index][i] = scan[i];
                    }
                }
            }
        }

        /// <summary>
        /// Searches for the minimum and maximum values and saves their location
        /// </summary>
        public bool UpdateMinMax()
        {
            // Sentinels mean an empty grid keeps MinValue float.MaxValue, MaxValue float.MinValue
            // and all indices -1.
            MinValue = float.MaxValue;
            MaxValue = float.MinValue;
            XIndexOfMinValue = -1;
            XIndexOfMaxValue = -1;
            YIndexOfMinValue = -1;
            YIndexOfMaxValue = -1;
            if(ScanLines != null)
            {
                // Each row refreshes its own extremes first. Strict comparisons keep the first row
                // reaching an extreme, and the x index comes from that row's own IndexOfMinValue
                // or IndexOfMaxValue.
                for (int i = 0; i < YCount; i++)
                {
                    ScanLine scanLine = ScanLines[i];
                    scanLine.UpdateMinMax();
                    if (scanLine.MinValue < MinValue)
                    {
                        MinValue = scanLine.MinValue;
                        XIndexOfMinValue = scanLine.IndexOfMinValue;
                        YIndexOfMinValue = i;
                    }
                    if (MaxValue < scanLine.MaxValue)
                    {
                        MaxValue = scanLine.MaxValue;
                        XIndexOfMaxValue = scanLine.IndexOfMaxValue;
                        YIndexOfMaxValue = i;
                    }
                }
            }
            // Reports whether the grid has any cells at all, not whether it holds non-zero data.
            return Count > 0;
        }
        #endregion

        #region Local offset
        /// <summary>
        /// Horizontal coordinate offset to be added to values at pixel level, for example
        /// used by ILDA analysis. Do not use, if global coordinate transformations happened.
        /// </summary>
        public float LocalOffsetX
        {
            get { return _localOffsetX; }
        }

        /// <summary>
        /// Vertical coordinate offset to be added to values at pixel level, for example
        /// used by ILDA analysis. Do not use, if global coordinate transformations happened.
        /// </summary>
        public float LocalOffsetY
        {
            get { return _localOffsetY; }
        }

        /// <summary>
        /// Checks if both local offsets are below 0.01 in magnitude.
        /// </summary>
        public bool OffsetIsZero()
        {
            // The 0.01 threshold matches the discretization grid used for positions elsewhere in
            // this class.
            return Math.Abs(_localOffsetX) < 0.01 && Math.Abs(_localOffsetY) < 0.01;
        }

        /// <summary>
        /// Sets local offset to be added to coordinates of values at pixel level, as
        /// for example used by ILDA analysis. Do not use, if global coordinate
        /// transformations happened.
        /// </summary>
        /// <param name="offsetX">Local horizontal offset.</param>
        /// <param name="offsetY">Local vertical offset.</param>
        public void SetLocalOffset(float offsetX, float offsetY)
        {
            // Only the offsets change; the stored positions and values are untouched, and every
            // position getter reflects the new offset at once.
            _localOffsetX = offsetX; _localOffsetY = offsetY;
        }

        /// <summary>
        /// Sets back local offset to zero.
        /// </summary>
        public void ResetLocalOffset()
        {
            SetLocalOffset(0, 0);
        }
        #endregion

        #region Interpolation

        public float InterpolatedValueAt(float x, float y, bool extrapolateOutOfBounds=false)
        {
            if (XCount <= 0 || YCount <= 0)
                return 0;

            // Callers pass offset coordinates, and the stored positions are raw, so the offset is
            // removed before the index lookup.
            float xPos = x - _localOffsetX;
            float yPos = y - _localOffsetY;

            // Both coordinates become fractional indices; a coordinate outside its axis yields
            // null, and the result is then 0 unless extrapolation is on.
            float? virtualX = VirtualIndex(xPos, XPositions, extrapolateOutOfBounds);
            float? virtualY = VirtualIndex(yPos, YPositions, extrapolateOutOfBounds);
            if (virtualX == null || virtualY == null)
                return 0;

            // The lower row is clamped into [0, YCount - 2] so that low + 1 always exists. With 4
            // rows and virtualY 3.0, low becomes 2 and the factor is 1, which selects row 3
            // exactly.
            int globalLowIndexY = (int)Math.Floor(virtualY.Value);
            if (globalLowIndexY < 0)
                globalLowIndexY = 0;
            int globalHighIndexY = YPositions.Count - 1;
            int globalClampIndexY = globalHighIndexY - 1;
            if (globalLowIndexY > globalClampIndexY)
                globalLowIndexY = globalClampIndexY;
            int globalClampIndexY1 = globalLowIndexY + 1;
            // A single row is used as both neighbours, so y has no effect and only x is
            // interpolated.
            if (YCount == 1)
            {
                globalLowIndexY = 0;
                globalClampIndexY1 = 0;
            }

            ScanLine lowLine = ScanLines[globalLowIndexY];
            ScanLine highLine = ScanLines[globalClampIndexY1];

            float lowValue = lowLine.InterpolatedValueAt(virtualX.Value, extrapolateOutOfBounds);
            float highValue = highLine.InterpolatedValueAt(virtualX.Value, extrapolateOutOfBounds);

            // For virtualY 2.25 the factor is 0.25 between rows 2 and 3. When extrapolating, the
            // factor can leave [0, 1], for example -0.5 below the first row.
            float factor = virtualY.Value - globalLowIndexY;
            float interp = Interpolation.Linear(lowValue, highValue, factor);

            return interp;
        }

        private float? VirtualIndex(float value, IList<float> values, bool extrapolateOutOfBound)
        {
            // An exact or in-range lookup returns directly; the remaining steps only handle values
            // outside the positions.
            float? virtual_index = values.VirtualIndexOfValue( value);
            if (virtual_index != null)
                return virtual_index.Value;
            // Values that round, on the 0.01 grid, to the first or last position snap to that end
            // index. This absorbs float noise just outside the range.
            int pos = DiscretizePosition(value);
            int lower_limit = DiscretizePosition(values[0]);
            int upper_limit = DiscretizePosition(values.Last());
            if (pos == lower_limit)
                return 0;
            if (pos == upper_limit)
                return values.Count - 1;

            // Without extrapolation, any other out-of-range value yields null, which the caller
            // turns into 0.
            if (!extrapolateOutOfBound)
                return null;

            if (values.Count == 0)
                return null;
            if (values.Count == 1)
                return 0;

            // Below the range the first pair of positions is used, otherwise the last pair. The
            // inverse-linear factor then goes negative or above 1, for example a value one step
            // below the first position gives roughly -1.
            int low_index;
            if (pos < lower_limit)
            {
                low_index = 0;
            }
            else
            {
                low_index = values.Count - 2;
            }

            float low_value = values[low_index];
            float high_value = values[low_index + 1];
            // The factor places the value relative to the pair, and adding low_index turns it into
            // a fractional index along the whole axis.
            float factor = Interpolation.LinearInverse(low_value, high_value, value);
            virtual_index= low_index + factor;
            return virtual_index;
        }
        #endregion

        #region getter functions
        /// <summary>
        /// Checks if there is data other than all zero
        /// </summary>
        public bool IsFilled()
        {
            // Recomputes the extremes, so the answer is current. A constant grid, all zeros or any
            // single value, counts as not filled, and so does an empty one.
            UpdateMinMax();
            return MinValue < MaxValue;
        }
        /// <summary>
        /// Reads the position and value of the maximum
        /// </summary>
        public float GetMax(out float maxX, out float maxY)
        {
            // Uses the cached indices from the last UpdateMinMax and adds the local offsets; an
            // invalid index contributes position 0 before the offset.
            if (_xPositions != null && 0 <= XIndexOfMaxValue && XIndexOfMaxValue < _xPositions.Length)
            {
                maxX = _xPositions[XIndexOfMaxValue];
            }
            else
            {
                maxX = 0;
            }
            maxX += _localOffsetX;
            if (ScanLines != null && 0 <= YIndexOfMinValue && YIndexOfMinValue < ScanLines.Length)
            {
                maxY = ScanLines[YIndexOfMaxValue].At;
            } else
            {
                maxY = 0;
            }
            maxY += _localOffsetY;
            return MaxValue;
        }

        /// <summary>
        /// Reads the position and value of the minimum
        /// </summary>
        public float GetMin(out float minX, out float minY)
        {
            if (_xPositions != null && 0 <= XIndexOfMinValue && XIndexOfMinValue < _xPositions.Length)
            {
                minX = _xPositions[XIndexOfMinValue];
            }
            else
            {
                minX = 0;
            }
            minX += _localOffsetX;
            if (ScanLines != null && 0 <= YIndexOfMinValue && YIndexOfMinValue < ScanLines.Length)
            {
                minY = ScanLines[YIndexOfMinValue].At;
            }
            else
            {
                minY = 0;
            }
            minY += _localOffsetY;
            return MinValue;
        }
        /// <summary>
        /// Search for the smallest sample inside the polygon clip area
        /// </summary>
        public float GetMin(Tools.General.Geometry.Polygon clippedContour, out float minX, out float minY)
        {
            // A null contour searches the whole grid. If no cell lies inside, min stays
            // float.MaxValue and the position stays (0, 0). Positions are tested and returned
            // without the local offset.
            minX=0;
            minY = 0;
            float min=float.MaxValue;
            for (int i = 0; i < YCount; i++)
            {
                float yPos = ScanLines[i].At;
                for (int j = 0; j < XCount; j++)
                {
                    float xPos = _xPositions[j];
                    if (clippedContour == null || clippedContour.Inside(xPos, yPos))
                    {
                        if (ScanLines[i][j] < min)
                        {
                            min = ScanLines[i][j];
                            minX = xPos;
                            minY = yPos;
                        }
                    }
                }
            }
            return min;
        }
        /// <summary>
        /// Search for the largest sample inside the polygon clip area
        /// </summary>
        public float GetMax(Tools.General.Geometry.Polygon clippedContour, out float maxX, out float maxY)
        {
            maxX = 0;
            maxY=0;
            // The running maximum starts at 0 rather than at float.MinValue, so only values above
            // 0 replace it; otherwise 0 and position (0, 0) come back.
            float max = 0;
            for (int i = 0; i < YCount; i++)
            {
                float yPos = ScanLines[i].At;
                for (int j = 0; j < XCount; j++)
                {
                    float xPos = _xPositions[j];
                    if (clippedContour == null || clippedContour.Inside(xPos, yPos))
                    {
                        if (max < ScanLines[i][j])
                        {
                            max = ScanLines[i][j];
                            maxX = xPos;
                            maxY = yPos;
                        }
                    }
                }
            }
            return max;
        }
        #endregion

        public virtual bool IsMultiScan
        {
            get { return false; }
        }

        public override void Multiply(double factor)
        {
            // A factor of exactly 1 skips the pass over all rows.
            if (factor == 1.0)
                return;

            foreach (var scanLine in ScanLines)
                scanLine.Multiply(factor);
        }

        public override void SetUnit(ResultUnit newUnit)
        {
            Unit = newUnit;
        }

        public override void SetDistance(Tools.Lighting.Quantities.Length newDistance)
        {
            // Only the stored number changes, in meters; the values are not rescaled.
            Distance = (float) newDistance.Meters ;
        }

        public IEnumerable<float> GetAllValues()
        {
            // Row-major order, matching SetAllValues and the binary and KRS value layouts.
            for(int y=0;y<YCount;y++)
                for (int x = 0; x < XCount; x++)
                    yield return this[y, x]; 
        }

        public void SetAllValues(IList<float> values)
        {
            if (values == null)
                throw new ArgumentNullException("values");
            if (values.Count != Count)
                throw new ArgumentException("Invalid number of values");
            // The inverse of GetAllValues: x wraps to 0 and y advances after XCount values. With
            // XCount 3, values 0 to 2 fill row 0 and value 3 starts row 1.
            int x = 0;
            int y = 0;
            for (int i = 0; i < Count; i++)
            {
                this[y, x] = values[i];
                x = x + 1;
                if (x >= XCount)
                {
                    x = 0;
                    y++;
                }
            }
        }
        #region Dump()


        public override void Dump()
        {
            // Only the row count is logged; the values themselves are not written.
            if ((ScanLines == null) || (ScanLines.Length == 0)) 
            {
                Log.InfoFormat("!!! Dump Grid is empty ");
                return;
            }
            Log.InfoFormat(">>> Start Dump Grid Length={0} >>>", ScanLines.Length);
        }

        #endregion Dump()

        #region BinaryPacker         

        public override void Pack(BinaryWriter writer)
        {
            // The write order here must match the read order in Unpack: type version, metadata,
            // then values.
            WriteTypeVersion(writer);
            WriteGridMetadata(writer);
            WriteGridValues(writer);
        }

        public static GridData Unpack(BinaryReader reader,Scope targetScope)
        {
            // Starts from Init defaults, so an empty value block leaves no rows or columns. Local
            // offsets are not part of the format and stay 0.
            var data = new GridData();

            data.ReadTypeVersion(reader);
            data.SetGridMetadata(reader);
            data.SetGridValues(reader,targetScope);
            return data;
        }

        protected void WriteGridMetadata(BinaryWriter writer)
        {
            // A null name is written as an empty string, so it reads back as "" rather than null.
            writer.Write(Name??"");
            // The date goes out as the 64-bit value of DateTime.ToBinary, and Unit as a single
            // byte.
            writer.Write(DateTime.ToBinary());
            writer.Write(IsSphere);
            writer.Write(Distance);
            writer.Write((Byte)Unit);
        }

        protected void SetGridMetadata(BinaryReader reader)
        {
            try
            {
                // Fields are read in exactly the order WriteGridMetadata writes them; a truncated
                // stream becomes NotEnoughDataException.
                Name = reader.ReadString();
                DateTime = ReadDateTime(reader);
                IsSphere = reader.ReadBoolean();
                Distance = reader.ReadSingle();
                Unit = ReadResultUnit(reader);
            }
            catch (EndOfStreamException e)
            {
                throw new NotEnoughDataException(e);
            }
            catch (IOException e)
            {
                throw new UnpackException("Unexpected IO exception", e);
            }
        }

        protected void WriteGridValues(BinaryWriter writer)
        {
            // Layout: column count and row count as Int32, then all x positions, all y positions,
            // and finally the values row by row.
            writer.Write(XCount);
            writer.Write(YCount);
            for (int i = 0; i < XCount; i++)
                writer.Write(_xPositions[i]);
            for (int j = 0; j < YCount; j++)
                writer.Write(ScanLines[j].At);
            for (int j = 0; j < YCount; j++)
                for (int i = 0; i < XCount; i++)
                    writer.Write(ScanLines[j][i]);
        }

        protected void SetGridValues(BinaryReader reader, Scope targetScope)
        {
            try
            {
                // Counts are read before the positions, so the arrays can be sized exactly.
                int pixelCountX = reader.ReadInt32();
                int pixelCountY = reader.ReadInt32();
                // Either count being 0 returns before UpdateMinMax and the step updates, so the
                // instance keeps its empty Init state.
                if( pixelCountX==0 || pixelCountY==0) 
                    return;
                // InvalidDataException is not an IOException, so it passes the catch blocks below
                // unwrapped.
                if (pixelCountX < 0 || pixelCountY < 0)
                    throw new InvalidDataException("Positive number expected");
                _xPositions = ReadSingles(reader, pixelCountX).ToArray();
                var yValues = ReadSingles(reader, pixelCountY).ToArray();
                ScanLines = new ScanLine[pixelCountY];
                // With a target scope, the stored distance and unit act as the source for each
                // per-cell factor, and the target's values then replace them in the metadata.
                if (targetScope != null)
                {
                    float origDistance = Distance;
                    ResultUnit unit = Unit;
                    Distance = targetScope.TargetDistance;
                    Unit = targetScope.TargetUnit;
                    for (int j = 0; j < pixelCountY; j++)
                    {
                        float yVal = yValues[j];
                        ScanLines[j] = new ScanLine(yVal, pixelCountX);
                        for (int i = 0; i < pixelCountX; i++)
                            ScanLines[j][i] = reader.ReadSingle() * targetScope.UnitFactor( origDistance, unit, _xPositions[i], yVal);
                    }
                }
                else
                {
                    for (int j = 0; j < pixelCountY; j++)
                    {
                        ScanLines[j] = new ScanLine(yValues[j], pixelCountX);
                        for (int i = 0; i < pixelCountX; i++)
                            ScanLines[j][i] = reader.ReadSingle();
                    }
                }
            }
            catch (EndOfStreamException e)
            {
                throw new NotEnoughDataException(e);
            }
            catch (IOException e)
            {
                throw new UnpackException("Unexpected IO exception", e);
            }
            // Extremes are refreshed only after all values are read. The steps are then taken from
            // the first interval, unlike the positions constructor, which uses the largest one.
            UpdateMinMax();
            XStep = XSteps().FirstOrDefault();
            YStep = YSteps().FirstOrDefault();
        }
        #endregion

        #region Addition, subtraction, division
        /// <summary>
        /// Adds another grid data set
        /// </summary>
        /// <param name="other">Other grid to be added</param>
        /// <param name="boundsCombinationRule">Combination mode for different grid bounds</param>
        /// <returns>Result of addition</returns>
        public GridData Add(GridData other, BoundsCombinationRule boundsCombinationRule)
        {
            return ApplyOperation(other, boundsCombinationRule, MeasurementCombination.BinaryOperation.Addition);
        }

        /// <summary>
        /// Subtracts another grid data set
        /// </summary>
        /// <param name="other">Other grid to be subtracted</param>
        /// <param name="boundsCombinationRule">Combination mode for different grid bounds</param>
        /// <returns>Result of subtraction</returns>
        public GridData Subtract(GridData other, BoundsCombinationRule boundsCombinationRule)
        {
            return ApplyOperation(other, boundsCombinationRule, MeasurementCombination.BinaryOperation.Subtraction);
        }

        /// <summary>
        /// Divides by another grid data set
        /// </summary>
        /// <param name="other">Other grid by which the division is performed</param>
        /// <param name="boundsCombinationRule">Combination mode for different grid bounds</param>
        /// <returns>Result of division</returns>
        public GridData Divide(GridData other, BoundsCombinationRule boundsCombinationRule)
        {
            return ApplyOperation(other, boundsCombinationRule, MeasurementCombination.BinaryOperation.Division);
        }

        public GridData ApplyOperation(GridData other, BoundsCombinationRule boundsCombinationRule, MeasurementCombination.BinaryOperation operation)
        {
            // Each output cell is combined from the two grids' values interpolated at the merged
            // position.
            Func<float, float, float> valueCombineFunc = MeasurementCombination.ValueOperations.Get(operation);
            GridData result = CombinePositions(other, boundsCombinationRule);
            for (int x = 0; x < result.XCount; x++)
                for (int y = 0; y < result.YCount; y++)
                {
                    float posx = result.XPositions[x];
                    float posy = result.YPositions[y];
                    // No extrapolation here: where one grid does not cover a merged position, its
                    // side reads 0 before combining.
                    float value1 = InterpolatedValueAt(posx, posy);
                    float value2 = other.InterpolatedValueAt(posx, posy);
                    float combinedValue = valueCombineFunc(value1, value2);
                    result[y, x] = combinedValue;
                }

            // Division yields a ratio, so the result unit is replaced; addition and subtraction
            // keep this grid's unit.
            if (operation == MeasurementCombination.BinaryOperation.Division)
                result.Unit = ResultUnit.NoneNormalized;

            return result;
        }

        /// <summary>
        /// Creates a new GridData object with x/y positions merged according to the combination rule.
        /// </summary>
        public GridData CombinePositions(GridData other, BoundsCombinationRule boundsCombinationRule)
        {
            // Both grids must agree on coordinate type, distance and unit, and both must be
            // spherical, before the ranges are merged.
            CheckCombinability(other);
            CheckForSphereCoordinates();
            other.CheckForSphereCoordinates();

            try
            {
                // Positions are merged per axis with a 0.01 tolerance according to the rule, and
                // the result goes through the strictly-increasing constructor with this grid's
                // distance and unit.
                IrregularAscendingFloatRange mergedX = XRange.Merge(other.XRange, boundsCombinationRule, 0.01f);
                IrregularAscendingFloatRange mergedY = YRange.Merge(other.YRange, boundsCombinationRule, 0.01f);
                return new GridData(mergedX.Values(), mergedY.Values(), Distance, Unit);
            }
            catch (EmptyRangeException cause)
            {
                throw new MeasurementCombination.Exceptions.IncompatibleRawDataException("The combined range is empty", cause);
            }
        }

        private void CheckCombinability(GridData other)
        {
            // Distances are compared with a relative tolerance of 0.001, and units must match
            // exactly.
            if (IsSphere != other.IsSphere)
            {
                throw new MeasurementCombination.Exceptions.IncompatibleRawDataException(
                    "Coordinate types (sphere vs. plane/projection) are not equal", null);
            }
            bool areSimilar = RelativeFloatComparer.AreSimilar(Distance, other.Distance, 0.001f);
            if (!areSimilar)
            {
                throw new MeasurementCombination.Exceptions.IncompatibleRawDataException("Distances are not equal", null);
            }
            if (Unit != other.Unit)
            {
                throw new MeasurementCombination.Exceptions.IncompatibleRawDataException("Units are not equal", null);
            }
        }

        private void CheckForSphereCoordinates()
        {
            // Combination is supported only for spherical coordinates, even when both grids are
            // planar.
            if (!IsSphere)
            {
                throw new MeasurementCombination.Exceptions.UnsupportedRawDataException(
                    null, "Sphere coordinates expected", null);
            }
        }
        #endregion

        #region CSV Export

        /// <summary>
        /// Write the content into a CSV file
        /// columns are separated by the given char 'columnseparator'.
        /// </summary>
        /// <returns>true: CSV file is valid, false: process was canceled</returns>
        public bool WriteToCSVfile(string filepath, char columnseparator, CultureInfo cultureInfo = null)
        {
            // The culture chooses the number format, for example the decimal mark; the separator
            // is passed separately so that it can differ from the decimal mark.
            if (cultureInfo != null)
            {
                Cinfo = cultureInfo;
            }
            else
            {
                Cinfo = CultureInfo.CurrentCulture;
            }
            _columnSeparator = columnseparator;

            // The helpers below append into this shared builder and write through tw, so both must
            // be set before any header row.
            sb = new StringBuilder();
            bool success = false;
            // StreamWriter replaces an existing file. An exception while writing leaves the using
            // block, so the method then throws instead of returning false.
            using (TextWriter _tw = this.tw = new StreamWriter(filepath))
            {
                // write the headers
                WriteHeaderLine("Name", Name);
                // Name and creation date go through the params-string overload, which quotes both
                // label and value. An unset date is written as the current time.
                var creationDate = DateTime;
                if (creationDate.Equals(default(DateTime)))
                    creationDate = DateTime.Now;
                WriteHeaderLine("Creation Date", string.Format("{0} {1}", creationDate.ToShortDateString(), creationDate.ToShortTimeString()));
                WriteHeaderLine("X min", XMin, _positionFormat);
                WriteHeaderLine("X max", XMax, _positionFormat);
                WriteHeaderLine("X step", XStep, _positionFormat);
                WriteHeaderLine("X count", XCount);
                WriteHeaderLine("Y min", YMin, _positionFormat);
                WriteHeaderLine("Y max", YMax, _positionFormat);
                WriteHeaderLine("Y step", YStep, _positionFormat);
                WriteHeaderLine("Y count", YCount);
                WriteHeaderLine("Distance", Distance, _positionFormat);
                tw.WriteLine();

                // write the header line with the x positions 
                WriteHeaderLine("Data", _xPositions, _positionFormat);

                // write the scanlines
                for (int i = 0; i < YCount; i++)
                {
                    // Each data row starts with its y position in two decimals, followed by the
                    // row values in four decimals; every cell, including the last, ends with the
                    // separator.
                    WriteHeaderLine(ScanLines[i].At, _positionFormat, ScanLines[i].GetAllValues(), "0.0000");
                }
                success = true;
            }
            return success;
        }

        private void WriteHeaderLine(string label, int value)
        {
            // Integers use ToString without the chosen culture, unlike the float overloads.
            sb.Clear();
            sb.Append('"').Append(label).Append('"').Append(_columnSeparator);
            sb.Append(value.ToString()).Append(_columnSeparator);
            tw.WriteLine(sb.ToString());
        }

        private void WriteHeaderLine(string label, float value, string format)
        {
            sb.Clear();
            sb.Append('"').Append(label).Append('"').Append(_columnSeparator);
            sb.Append(value.ToString(format, Cinfo)).Append(_columnSeparator);
            tw.WriteLine(sb.ToString());
        }

        private void WriteHeaderLine(float firstvalue, string firstformat, IEnumerable<float> values, string format)
        {
            sb.Clear();
            // The first cell is unquoted, so data rows can be told from the quoted label rows.
            sb.Append(firstvalue.ToString(firstformat, Cinfo)).Append(_columnSeparator);
            foreach (var value in values)
            {
                sb.Append(value.ToString(format, Cinfo)).Append(_columnSeparator);
            }
            tw.WriteLine(sb.ToString());
        }

        private void WriteHeaderLine(string label, IEnumerable<float> values, string format)
        {
            sb.Clear();
            sb.Append('"').Append(label).Append('"').Append(_columnSeparator);
            foreach (var value in values)
            {
                sb.Append(value.ToString(format, Cinfo)).Append(_columnSeparator);
            }
            tw.WriteLine(sb.ToString());
        }

        private void WriteHeaderLine(params string[] values)
        {
            // Each value is quoted without escaping, so quotes inside a value appear as they are.
            sb.Clear();
            foreach (var value in values)
            {
                sb.Append('"').Append(value).Append('"').Append(_columnSeparator);
            }
            tw.WriteLine(sb.ToString());
        }
        #endregion

        #region KRS future methods

        public bool WriteToKRSfile(string filepath)
        {
            // FileMode.Create replaces any existing file.
            using (FileStream fs = new FileStream(filepath, FileMode.Create))
            {
                using (BinaryWriter writer = new BinaryWriter(fs))
                {
                    // write file data
                    // write preliminary KRS header details
                    UInt16 version = 1;
                    // Header layout: two UInt16 values (version 1 and 0), the counts as UInt16,
                    // then seven floats: x min/max, y min/max, both steps and distance.
                    UInt16 zero = 0;
                    UInt16 count_x = (UInt16)XCount;
                    UInt16 count_y = (UInt16)YCount;
                    float xmin = XMin;
                    float xmax = XMax;
                    float ymin = YMin;
                    float ymax = YMax;
                    float step_x = XStep;
                    float step_y = YStep;
                    float distance = Distance;
                    writer.Write(version);
                    writer.Write(zero);
                    writer.Write(count_x);
                    writer.Write(count_y);
                    writer.Write(xmin);
                    writer.Write(xmax);
                    writer.Write(ymin);
                    writer.Write(ymax);
                    writer.Write(step_x);
                    writer.Write(step_y);
                    writer.Write(distance);
                    // write grid data
                    for (int ypos = 0; ypos < YCount; ypos++)
                    {
                        // Values follow the header row by row, four bytes each, with no positions,
                        // so irregular spacing is not stored.
                        for (int xpos = 0; xpos < XCount; xpos++)
                        {
                            writer.Write(ScanLines[ypos][xpos]);
                        }
                    }
                }
            }
            // The only result is true; failures surface as exceptions from the file stream.
            return true;
        }
        #endregion

        public void ConvertToCandela()
        {
            // Already-candela data returns before any check, so it needs neither Lux nor a
            // distance.
            if (Unit == ResultUnit.Candela)
            {
                return;
            }

            if (!IsSphere)
            {
                throw new InvalidOperationException("Candela conversion for flat coordinates not yet implemented");
            }

            if (Unit != ResultUnit.Lux)
            {
                throw new InvalidOperationException($"Candela conversion requires Lux data, but unit is '{Unit}'");
            }

            if (Distance <= 0)
            {
                throw new InvalidOperationException($"Candela conversion requires a known distance. Invalid value: {Distance}");
            }

            // One scalar factor from the distance alone is applied to every cell, then the unit is
            // switched, so calling it twice is a no-op the second time.
            var distanceLength = Tools.Lighting.Quantities.Length.FromMeters(Distance);
            float factor = (float) Tools.Lighting.Quantities.Illuminance.LuxToCandelaFactor(distanceLength);
            Multiply(factor);

            Unit = ResultUnit.Candela;
        }

        public void Resample(GridData source, bool extrapolateOutOfBounds = false)
        {
            // Source and target must agree on unit, coordinate type and distance (absolute
            // tolerance 0.0001); only the sample positions may differ.
            if (Unit != source.Unit)
            {
                throw new System.InvalidOperationException("Resampling source and target must have the same Unit value");
            }
            if (IsSphere != source.IsSphere)
            {
                throw new System.InvalidOperationException("Resampling source and target must have the same IsSphere value");
            }
            if (!FloatComparer.AreSimilar(Distance, source.Distance, 0.0001f))
            {
                throw new System.InvalidOperationException("Resampling source and target must have the same Distance value");
            }
            // Every cell of this grid is overwritten with the source interpolated at this grid's
            // raw positions. Without extrapolation, cells outside the source read 0.
            for (int x = 0; x < XCount; x++)
            {
                for (int y = 0; y < YCount; y++)
                {
                    float xPos = XPositions[x];
                    float yPos = YPositions[y];

                    float mValue = source.InterpolatedValueAt(xPos, yPos, extrapolateOutOfBounds);
                    this[y, x] = mValue;
                }
            }
        }

        /// <summary>
        /// Only shallow copy, to avoid additional memory consumption.
        /// </summary>
        private void ShallowCopyFrom(GridData source)
        {
            // Rows and positions become shared with the source, so later writes through either
            // instance show up in both. Name, offsets and cached extremes stay as they were.
            Unit = source.Unit;
            Distance = source.Distance;
            IsSphere = source.IsSphere;
            ScanLines = source.ScanLines;
            _xPositions = source._xPositions;
        }

        /// <summary>
        /// Step correction of value positions for regularity, but step sizes may differ.
        /// Disregarding regularity allows avoiding resampling and introducing noise in data.
        /// </summary>
        public void Regularize()
        {
            // Positions are turned into integers on a 0.01 grid, so steps compare exactly; for
            // example 1.5 becomes 150.
            var xSteps = GetDiscreteSteps(DiscreteXPositions()).ToArray();
            var ySteps = GetDiscreteSteps(DiscreteYPositions()).ToArray();

            RangeRegularity xr = RangeRegularityCalculator.GetRegularityFromDiscreteSteps(xSteps);
            RangeRegularity yr = RangeRegularityCalculator.GetRegularityFromDiscreteSteps(ySteps);

            // When neither axis needs correcting, nothing changes; any irregularity the calculator
            // cannot correct raises an exception instead.
            if (xr == RangeRegularity.None && yr == RangeRegularity.None)
            {
                return;
            }

            if (xr == RangeRegularity.ArbitraryIrregularity || yr == RangeRegularity.ArbitraryIrregularity)
            {
                throw new System.InvalidOperationException("Regularization of arbitrary irregular steps not implemented");
            }
            if (xr == RangeRegularity.TotallyErratic || yr == RangeRegularity.TotallyErratic)
            {
                throw new System.InvalidOperationException("Invalid X/Y steps");
            }
            // Only the first and last positions of each axis are moved, and the values are then
            // resampled onto the new positions.
            RegularizeFirstAndLastStep(xSteps, ySteps);
        }

        private int GetRegularStep(int[] discreteSteps)
        {
            // One step is the regular one; with two, the larger; with more, the second step,
            // because only the first and last may be off. Steps 50, 100, 100, 70 give 100.
            if (discreteSteps.Length == 1)
            {
                return discreteSteps[0];
            }
            if (discreteSteps.Length == 2)
            {
                return Math.Max(discreteSteps[0], discreteSteps[1]);
            }
            return discreteSteps[1];
        }

        private void RegularizeFirstAndLastStep(int[] xSteps, int[] ySteps)
        {
            // The regular step is taken separately for each axis.
            var regularXStep = GetRegularStep(xSteps);
            var regularYStep = GetRegularStep(ySteps);
            var first_xStep = xSteps.First();
            var last_xStep = xSteps.Last();
            var first_yStep = ySteps.First();
            var last_yStep = ySteps.Last();
            // The offsets measure how far the outer steps fall short of the regular one; with
            // steps 50, 100, 100, 70 they are 50 and 30 in 0.01 units.
            var first_xOffset = (regularXStep - first_xStep);
            var last_xOffset = (regularXStep - last_xStep);
            var first_yOffset = (regularYStep - first_yStep);
            var last_yOffset = (regularYStep - last_yStep);
            // The first position moves down and the last one up by their offsets. With no local
            // offset, positions 0, 0.5, 1.5, 2.5, 3.2 become -0.5, 0.5, 1.5, 2.5, 3.5.
            var xMinergebnis = (XMin - UndiscretizePosition(first_xOffset));
            var xMaxergebnis = (XMax + UndiscretizePosition(last_xOffset));
            var yMinergebnis = (YMin - UndiscretizePosition(first_yOffset));
            var yMaxergebnis = (YMax + UndiscretizePosition(last_yOffset));
            var xPositions = XPositions.ToArray();
            var yPositions = YPositions.ToArray();
            xPositions[0] = xMinergebnis;
            xPositions[xPositions.Length - 1] = xMaxergebnis;
            yPositions[0] = yMinergebnis;
            yPositions[yPositions.Length - 1] = yMaxergebnis;

            // The new end positions lie outside the old range, so the resample must extrapolate;
            // the new arrays then replace this instance's arrays.
            GridData tmp = new GridData(xPositions, yPositions, Distance, Unit);
            tmp.Resample(this,true);
            ShallowCopyFrom(tmp);
        }

        /// <summary>
        /// Checks if the grid has regularly spaced data points
        /// </summary>
        public bool IsRegular()
        {
            // True when each axis has only one discrete step size on the 0.01 grid, so float
            // jitter under half a hundredth does not count as irregular.
            var xSteps = GetDiscreteSteps(DiscreteXPositions());
            var ySteps = GetDiscreteSteps(DiscreteYPositions());

            return xSteps.AllAreEqual() && ySteps.AllAreEqual();
        }

        private static IEnumerable<int> GetDiscreteSteps(IEnumerable<int> positions)
        {
            // Gives one step fewer than there are positions, in the same integer units.
            var xSteps = positions.Pairwise((left, right) => (right - left));
            return xSteps;
        }

        private static int DiscretizePosition(float x)
        {
            // Snaps to multiples of 0.01; UndiscretizePosition below reverses it, so 150 maps back
            // to 1.5.
            return Tools.Math.Discretization.DiscretizeGrid(x, 0.01f);
        }

        private static float UndiscretizePosition(int x)
        {
            return x * 0.01f;
        }
        #region Internal

        public double[,] GetDoubleData()
        {
            // The result is indexed [x, y], the reverse of this class's [y, x] indexer.
            double[,] data = new double[XCount, YCount];
            for (int y = 0; y < YCount; y++)
            {
                var scanLineData = ScanLines[y].GetAllValues().ToArray();
                for (int x = 0; x < XCount; x++)
                {
                    data[x, y] = scanLineData[x];
                }
            }
            return data;
        }

        internal float GetValue(int h_step, int v_step)
        {
            float value = 0;
            // Row first, then column, so h_step picks the column within row v_step.
            value = ScanLines[v_step].GetValue(h_step);
            return value;
        }

        #endregion
        #region Convolution

        public GridData Convolve(float[,] kernel)
        {
            // The kernel is checked before summing, so an empty or even-sized kernel fails with
            // ArgumentException rather than producing output.
            VerifyKernel(kernel);
            // Dividing by the kernel sum normalizes the weights; a kernel summing to 0 makes the
            // float division give infinity or NaN.
            float divisor = Arrays.Sum(kernel);

            // For performance, resampling to regular grid would be useful, but uncertainty allowed in this process is
            // a complicated topic that would need standardization. So we resample to identical grid only.
            var returnValue = new GridData(XPositions, YPositions, Distance, Unit);
            // The output uses the same positions, distance and unit as this grid, and each cell is
            // computed from the unchanged source values.
            for (int y = 0; y < returnValue.YCount; y++)
            {
                for (int x = 0; x < returnValue.XCount; x++)
                {
                    returnValue[y, x] = Convolve(x, y, kernel, divisor);
                }
            }
            return returnValue;
        }

        private static void VerifyKernel(float[,] kernel)
        {
            if (kernel == null)
                throw new ArgumentNullException(nameof(kernel));
            // Both lengths must be positive and odd, so that length/2 is the exact centre offset.
            int length1 = kernel.GetLength(0);
            int length2 = kernel.GetLength(1);
            if (length1 == 0 || length2 == 0)
                throw new ArgumentException("Kernel cannot be empty");
            // An even length fails the check; for example a 4-wide kernel has no single centre
            // cell.
            bool isEven1 = length1 % 2 == 0;
            bool isEven2 = length2 % 2 == 0;
            if (isEven1 || isEven2)
                throw new ArgumentException("Length of kernel must be odd to have a well-defined center");
        }

        private float Convolve(int xIndex, int yIndex, float[,] kernel, float divisor)
        {
            int length1 = kernel.GetLength(0);
            int length2 = kernel.GetLength(1);

            // A 3-wide kernel gives offset 1, so its cells reach neighbours -1, 0 and +1 around
            // the centre.
            int centerOffset1 = length1 / 2;
            int centerOffset2 = length2 / 2;

            // Convolution is symmetric in computational cost, so we keep it simple
            float sum = 0;
            // The first kernel dimension runs along x and the second along y, matching
            // GetDataPoint's parameter order.
            for (int x = 0; x < length1; x++)
            {
                for (int y = 0; y < length2; y++)
                {
                    int xOffset = x - centerOffset1;
                    int yOffset = y - centerOffset2;
                    // Edge extension repeats the border values, so cells near the edge average
                    // over copies of the edge rather than over zeros.
                    float value = GetDataPoint(xIndex + xOffset, yIndex + yOffset, true);
                    float kernelValue = kernel[x, y];
                    sum += value * kernelValue;
                }
            }
            // The weighted sum is divided by the full kernel sum, which keeps a constant grid
            // unchanged.
            return sum / divisor;
        }

        public GridData BoxBlur(int radius = 1)
        {
            // Zero or negative radii are rejected because they would give an empty or inverted
            // kernel.
            if (radius <= 0)
                throw new ArgumentException("Radius must be >= 1");

            // Radius r gives a (2r+1)-square kernel of ones, so the divisor is its cell count:
            // radius 1 means 9 cells and a plain 3x3 mean.
            int size = (2 * radius + 1);
            float[,] kernel = new float[size, size];
            // uniform weights
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    kernel[x, y] = 1;
                }
            }
            return Convolve(kernel);
        }

        public GridData GaussianBlur(int radius = 1)
        {
            float[,] kernel;
            // Only radii 1 and 2 are supported. Their weights sum to 16 and 256, and Convolve
            // divides by those sums.
            if (radius == 1)
            {
                kernel = new float[3, 3]
                {
                    { 1, 2, 1 },
                    { 2, 4, 2 },
                    { 1, 2, 1 }
                };
            }
            else if (radius == 2)
            {
                kernel = new float[5, 5]
                {
                    {  1,  4,  6,  4,  1 },
                    {  4, 16, 24, 16,  4 },
                    {  6, 24, 36, 24,  6 },
                    {  4, 16, 24, 16,  4 },
                    {  1,  4,  6,  4,  1 }
                };
            }
            else
            {
                throw new ArgumentException("Unsupported radius");
            }
            return Convolve(kernel);
        }
        #endregion
    }
}
