/*
 * Represents a one-dimensional scan along a line inside a measurement combination. The line is
 * given by Direction and the position At, and the samples cover From..To with spacing Step. The
 * scan stores a plain and a graded sample series as blobs. Combine first requires another Scan
 * with the same direction and At. If both scans have raw data, it unpacks the four blobs, applies
 * the operation to each series and derives range, unit, distance and extrema from the merged data.
 * Otherwise it merges only the summary results over an identical range and records a
 * MissingRawDataWarning. Matching requires the same scan axis and then applies the name and/or
 * range rule.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.CombinedData
{
    using System;

    using VELNENEX.Core;
    using Object = VELNENEX.Core.Object;
    using static VELNENEX.Core.Object;
    using static VELNENEX.Core.Types.Blob;

    using Tools.Lighting.Quantities;
    using Tools.Math;
    using FloatInterval = Tools.Math.FloatInterval;

    using Data;
    using Data.Blocks;
    using Datatypes;
    using Exceptions;
    using General;
    using static General.Result;
    using Warnings;
    using Matching;


    public class Scan : MeasureCommand, ICommandTypeFilterTarget
    {
        public const string _ClassIDString = "2c63bf72-57b6-492a-98bc-1d8fe3839b64";
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("2c63bf72-57b6-492a-98bc-1d8fe3839b64");
        /// <summary>
        /// Field IDs under which each persisted property is lazily created by the matching _prop_
        /// getter further down.
        /// </summary>
        public static readonly Guid _fieldID_From = new Guid("729fdd40-1735-4f9b-a2e3-f9668673e0c2");
        public static readonly Guid _fieldID_To = new Guid("bccca363-def7-4a47-b1b1-080e2909b2f0");
        public static readonly Guid _fieldID_At = new Guid("de1fe86b-df86-437e-a8fa-842cdb0ae4fb");
        public static readonly Guid _fieldID_Step = new Guid("db5bd239-1c20-498b-817b-4720e24af907");
        public static readonly Guid _fieldID_Direction = new Guid("49c92f84-245e-43d7-afab-ff517ab8c220");
        public static readonly Guid _fieldID_ResultData = new Guid("da7fa464-db36-44c6-8c44-5c94a3d6da9b");
        public static readonly Guid _fieldID_GradedResultData = new Guid("cd2f7390-75e9-4428-834f-cfb5a573e4a6");

        private IValueProperty<float> _m_prop_From;
        private IValueProperty<float> _m_prop_To;
        private IValueProperty<float> _m_prop_At;
        private IValueProperty<float> _m_prop_Step;
        private IValueProperty<ObjectID> _m_prop_Direction;
        private IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _m_prop_ResultData;
        private IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _m_prop_GradedResultData;


        public Scan(VELNENEX.Core.IComplexProperty parent)
            : base(parent)
        {
        }


        /// <summary>
        /// Builds both blobs from the source's single data blob. The plain series is scaled by
        /// Factor × InterimFactor and the graded series additionally by GradeFactor. For example,
        /// Factor 2, InterimFactor 0.5 and GradeFactor 0.8 give the plain data × 1 and the graded
        /// data × 0.8.
        /// </summary>
        public void CopyFrom(TORDAVAN.UserClient.Commands.Scan source)
        {
            base.CopyFrom(source);

            From = source.From;
            To = source.To;
            At = source.At;
            Step = source.Step;
            Direction = source.Direction;

            float factor = source.Factor * source.InterimFactor;
            ResultData = BlobHelper.Multiply(source.Data, factor);
            GradedResultData = BlobHelper.Multiply(source.Data, factor * source.GradeFactor);
        }


        /// <summary>
        /// When copyRawData is false, the blobs on this object are left untouched. The
        /// without-raw-data path relies on this to carry only summary values.
        /// </summary>
        public void CopyFrom(Scan source, bool copyRawData = true)
        {
            base.CopyFrom(source);

            From = source.From;
            To = source.To;
            At = source.At;
            Step = source.Step;
            Direction = source.Direction;

            if (copyRawData)
            {
                ResultData = source.ResultData.Clone();
                GradedResultData = source.GradedResultData.Clone();
            }
        }


        /// <summary>
        /// The getter orders the ends regardless of scan direction. The setter rejects unbounded
        /// intervals and stores the left bound in From and the right bound in To.
        /// </summary>
        public FloatInterval Range
        {
            get { return FloatInterval.FromUnorderedBounds(From, To); }

            set
            {
                if (!value.IsBounded)
                {
                    throw new ArgumentException("The interval must be bounded");
                }

                From = value.LeftBound.Value;
                To = value.RightBound.Value;
            }
        }


        /// <summary>
        /// Both series are required: if either blob is empty, the scan counts as having no raw
        /// data, and Combine falls back to the path without raw data.
        /// </summary>
        public override bool HasRawData
        {
            get
            {
                return !ResultData.IsEmpty
                    && !GradedResultData.IsEmpty;
            }
        }

        /// <summary>
        /// Each overload scales the plain and the graded blob in the same way, so the two series
        /// stay consistent; the unit and distance variants also pass the new unit or distance on to
        /// the blob helper.
        /// </summary>
        protected override void MultiplyData(float factor)
        {
            ResultData = BlobHelper.Multiply(ResultData, factor);
            GradedResultData = BlobHelper.Multiply(GradedResultData, factor);
        }

        protected override void MultiplyData(float factor, ResultUnit newUnit)
        {
            ResultData = BlobHelper.Multiply(ResultData, factor, newUnit);
            GradedResultData = BlobHelper.Multiply(GradedResultData, factor, newUnit);
        }

        protected override void MultiplyData(float factor, Length newDistance)
        {
            ResultData = BlobHelper.Multiply(ResultData, factor, newDistance);
            GradedResultData = BlobHelper.Multiply(GradedResultData, factor, newDistance);
        }


        /// <summary>
        /// Unlike Point, a Scan scales both the summary results and the raw blobs of its copy, so
        /// the two stay in agreement.
        /// </summary>
        internal override MeasureCommand Multiply(float factor, CombinationContext context)
        {
            Scan commandCopy = context.Input.TargetRepository.Create<Scan>(_ClassID);
            commandCopy.CopyFrom(this, true);

            commandCopy.MultiplyResults(factor);
            commandCopy.MultiplyData(factor);

            return commandCopy;
        }


        internal override MeasureCommand Combine(BinaryOperation operation, MeasureCommand other, CombinationContext context)
        {
            // Checked before the cast, so the otherScan below is never null.
            ThrowIfCombinationSourceIsNoScan(other);

            var otherScan = other as Scan;

            ThrowIfIncombinable(otherScan);

            // Raw-data combination needs the samples of both scans. If either side lacks them, the
            // approximate path is used, which also requires equal ranges.
            if (this.HasRawData && other.HasRawData)
            {
                return CombineUsingRawData(operation, otherScan, context);
            }
            else
            {
                return CombineWithoutRawData(operation, otherScan, context);
            }
        }


        #region Combine Using Raw Data

        /// <summary>
        /// Every blob is read with a scope built from this scan's ResultUnit and Distance,
        /// including when it is called on the other scan's blobs.
        /// </summary>
        private ScanData Unpack(BlobData blob)
        {
            BlockData blockData;

            // An unpack failure is wrapped in InvalidRawDataException with this scan attached, so
            // the combination stops and does not go on with partial data.
            try
            {
                var scope = new Scope(UnitType.getUnit(ResultUnit), Distance, Scope.GeometryType.Classic);

                blockData = BlockData.Unpack(blob, scope);
            }
            catch (UnpackException ex)
            {
                // If there is invalid raw data, it is better to crash APME now, so that the combination
                // is not performed incorrectly.
                throw new InvalidRawDataException(this, ex);
            }

            if (blockData == null)
            {
                // Unpack can return null if there is no blob data, however this is not possible here,
                // since we have checked this already when determining whether HasRawData is true.
                throw new InvalidRawDataException(this, "Unexpected Unpack result: null");
            }

            // The blob may hold a different block type; only ScanData can be combined here, so any
            // other type is reported as unsupported.
            var scanData = blockData as ScanData;

            if (scanData == null)
            {
                throw new UnsupportedRawDataException(this, "ScanData expected, but type was: " + blockData.GetType(), null);
            }

            return scanData;
        }


        private Scan CombineUsingRawData(BinaryOperation operation, Scan other, CombinationContext context)
        {
            // Plain data is combined only with plain data and graded only with graded; the order
            // of operands follows this/other, which matters for subtraction and division.
            var scanData1 = Unpack(this.ResultData);
            var scanData2 = Unpack(this.GradedResultData);
            var otherScanData1 = Unpack(other.ResultData);
            var otherScanData2 = Unpack(other.GradedResultData);

            // The bounds combination rule from the input decides how the two sample ranges are
            // merged, so the result's From/To can differ from both sources.
            ScanData combinedScanData1 = scanData1.ApplyOperation(otherScanData1, context.Input.BoundsCombinationRule, operation);
            ScanData combinedScanData2 = scanData2.ApplyOperation(otherScanData2, context.Input.BoundsCombinationRule, operation);

            Scan combinedScan = context.Input.TargetRepository.Create<Scan>();
            // The raw data is copied only to be replaced on the next two lines; the copy supplies
            // the remaining base fields from this scan.
            combinedScan.CopyFrom(this, true);
            combinedScan.ResultData = combinedScanData1.Pack();
            combinedScan.GradedResultData = combinedScanData2.Pack();

            // Must run after the blobs are set: it overwrites range, axis, unit and distance with
            // the values of the merged data and recomputes all extrema and their positions.
            combinedScan.CopyPropertiesFromRawData(combinedScanData1, combinedScanData2);
            return combinedScan;
        }

        #endregion


        #region Combine Without Raw Data

        /// <summary>
        /// Only the summary values can be merged here, so both scans must cover the same range
        /// within the fixed tolerance. Extrema positions are dropped because no samples exist to
        /// locate them.
        /// </summary>
        private Scan CombineWithoutRawData(BinaryOperation operation, Scan other, CombinationContext context)
        {
            if (!EqualRange(other))
            {
                string message = "When combining without raw data, two Scans must have the same values for From and To.";
                throw new IncompatibleCommandsException(this, other, message);
            }

            Scan combinedScan = context.Input.TargetRepository.Create<Scan>();
            // Copies this scan without raw data; the result holds only combined summary values.
            combinedScan.CopyFrom(this, false);
            combinedScan.CombineResults(other, operation, removePositionsOfExtrema: true);
            combinedScan.HadSufficientRawData = false;

            // Called after CopyFrom, so these range and step values are the ones that remain.
            combinedScan.SetCombinedRangeWithoutRawData(this, other);

            var warning = new MissingRawDataWarning(
                combinedScan,
                this,
                other);

            context.Warnings.Add(warning);

            return combinedScan;
        }

        /// <summary>
        /// From/To come from source1 in ascending order, since the caller has already required
        /// source2 to match. The step is the coarser of the two; for example, steps 0.5 and 1 give
        /// 1.
        /// </summary>
        private void SetCombinedRangeWithoutRawData(Scan source1, Scan source2)
        {
            From = Math.Min(source1.From, source1.To);
            To = Math.Max(source1.From, source1.To);

            // Are we sure that the maximum is correct here?
            // Maybe the TORDAVAN_COMBINE tool has to support incomplete scans (i.e. From != To)
            Step = Math.Max(source1.Step, source2.Step);
        }

        #endregion


        /// <summary>
        /// Uses a fixed tolerance and is independent of any MatchingRule; MatchesByRange below uses
        /// the rule's epsilon instead.
        /// </summary>
        public bool EqualRange(Scan other)
        {
            return this.Range.IsEqualOrSimilarTo(other.Range, 0.0049751243f);
        }

        #region Matching

        internal sealed override bool Matches(MeasureCommand other, MatchingRule rule)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            if (rule == null)
            {
                throw new ArgumentNullException(nameof(rule));
            }

            var otherScan = other as Scan;

            if (otherScan == null)
            {
                return false;
            }

            // Scans on different lines are never paired, whatever the name or range rule says.
            if (!MatchesByScanAxis(otherScan, rule))
            {
                return false;
            }

            return MatchesScan(otherScan, rule);
        }

        /// <summary>
        /// Both criteria are evaluated, and rule.ScanMatchingRule selects the deciding one; an
        /// unknown value throws.
        /// </summary>
        internal bool MatchesScan(Scan other, MatchingRule rule)
        {
            var matchByName = Matching.NameHelper.Match(this, other, rule);
            var matchByRange = this.MatchesByRange(other, rule);

            switch (rule.ScanMatchingRule)
            {
                case RangeMatchingRule.ByName:
                    return matchByName;

                case RangeMatchingRule.ByRange:
                    return matchByRange;

                case RangeMatchingRule.ByNameAndRange:
                    return matchByName && matchByRange;

                default:
                    throw new ArgumentOutOfRangeException(nameof(rule));
            }
        }

        /// <summary>
        /// The axis matches only when the direction is identical and At lies within the rule's
        /// position epsilon.
        /// </summary>
        private bool MatchesByScanAxis(Scan other, MatchingRule rule)
        {
            var matchByPosition = FloatComparer.AreSimilar(this.At, other.At, rule.PositionEpsilon);
            var matchByDirection = this.Direction == other.Direction;
            return matchByPosition && matchByDirection;
        }

        private bool MatchesByRange(Scan other, MatchingRule rule)
        {
            return Range.IsEqualOrSimilarTo(other.Range, rule.PositionEpsilon);
        }

        #endregion


        /// <summary>
        /// Copies all geometry and unit information from the plain series; the graded series
        /// contributes only its extrema. The direction is rebuilt from the IsVertical flag of the
        /// data.
        /// </summary>
        internal void CopyPropertiesFromRawData(ScanData resultData, ScanData gradedResultData)
        {
            From = resultData.From;
            To = resultData.To;
            Step = resultData.Step;
            At = resultData.At;

            Direction = Datatypes.Direction.FromIsVertical(resultData.IsVertical);

            ResultUnit = UnitType.getUnit(resultData.Unit);

            this.Distance = resultData.Distance;

            // Marks the results as computed from samples, the opposite of the flag set on the
            // without-raw-data path.
            this.HadSufficientRawData = true;

            CopyResultsFromRawData(resultData, gradedResultData);
        }

        internal void CopyResultsFromRawData(ScanData resultData, ScanData gradedResultData)
        {
            CopyStandardResultsFromRawData(resultData);
            CopyGradedResultsFromRawData(gradedResultData);
        }

        private void CopyStandardResultsFromRawData(ScanData scanData)
        {
            // The extrema are refreshed before they are read, so GetMin/GetMax report the values
            // of this data set and not stale ones.
            scanData.UpdateMinMax();

            float minX;
            float minY;
            // GetMin returns the value and reports its coordinates, which become the position of
            // the extremum.
            MinResult = scanData.GetMin(out minX, out minY);
            PositionOfMinResult.Set(minX, minY, false);

            float maxX;
            float maxY;
            MaxResult = scanData.GetMax(out maxX, out maxY);
            PositionOfMaxResult.Set(maxX, maxY, false);
        }

        private void CopyGradedResultsFromRawData(ScanData scanData)
        {
            // Same procedure as for the plain series, applied to the graded data and the graded
            // result fields.
            scanData.UpdateMinMax();

            float minX;
            float minY;
            MinGradedResult = scanData.GetMin(out minX, out minY);
            PositionOfMinGradedResult.Set(minX, minY, false);

            float maxX;
            float maxY;
            MaxGradedResult = scanData.GetMax(out maxX, out maxY);
            PositionOfMaxGradedResult.Set(maxX, maxY, false);
        }


        #region Errorneous Combinations / ThrowIfIncombinable

        private void ThrowIfCombinationSourceIsNoScan(MeasureCommand other)
        {
            if (!(other is Scan))
            {
                string message = "A Scan can only be combined with another Scan";
                throw new IncompatibleCommandsException(this, other, message);
            }
        }

        /// <summary>
        /// Beyond the type check, two scans can only be combined on the same line: the Direction
        /// must match exactly and At must agree within the fixed tolerance.
        /// </summary>
        protected internal override void ThrowIfIncombinable(MeasureCommand other)
        {
            base.ThrowIfIncombinable(other);
            ThrowIfCombinationSourceIsNoScan(other);

            var otherScan = (Scan)other;

            if (this.Direction != otherScan.Direction)
            {
                throw new IncompatibleCommandsException(this, other, "Orientations/directions are not equal");
            }

            const float positionTolerance = 0.0049751243f;

            if (!FloatComparer.AreSimilar(At, otherScan.At, positionTolerance))
            {
                throw new IncompatibleCommandsException(this, other, "Positions ('At') are not equal");
            }
        }

        #endregion


        #region ICommandFilterTarget Implementation

        /// <summary>
        /// Explicit implementation: the Scan type is included exactly when the filter's IncludeScan
        /// flag is set.
        /// </summary>
        bool ICommandTypeFilterTarget.IsIncludedInTypeFilter(CommandTypeFilter filter)
        {
            return filter.IncludeScan;
        }

        void ICommandTypeFilterTarget.IncludeTypeInFilter(CommandTypeFilter filter, bool isIncluded)
        {
            filter.IncludeScan = isIncluded;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Each _prop_ getter creates its backing property from the field ID on first access and
        /// caches it; the setter replaces the cached instance.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<float> _prop_From
        {
            get
            {
                if(Object.ReferenceEquals(this._m_prop_From, null))
                {
                    this._CreateProperty(_fieldID_From, ref this._m_prop_From);
                }
                return this._m_prop_From;
            }
            set
            {
                this._m_prop_From = value;
            }
        }

        /// <summary>
        /// Each plain property reads and writes through its lazily created _prop_ counterpart.
        /// </summary>
        public float From
        {
            get
            {
                return this._prop_From.Value;
            }
            set
            {
                this._prop_From.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_To
        {
            get
            {
                if(Object.ReferenceEquals(this._m_prop_To, null))
                {
                    this._CreateProperty(_fieldID_To, ref this._m_prop_To);
                }
                return this._m_prop_To;
            }
            set
            {
                this._m_prop_To = value;
            }
        }

        public float To
        {
            get
            {
                return this._prop_To.Value;
            }
            set
            {
                this._prop_To.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_At
        {
            get
            {
                if(Object.ReferenceEquals(this._m_prop_At, null))
                {
                    this._CreateProperty(_fieldID_At, ref this._m_prop_At);
                }
                return this._m_prop_At;
            }
            set
            {
                this._m_prop_At = value;
            }
        }

        public float At
        {
            get
            {
                return this._prop_At.Value;
            }
            set
            {
                this._prop_At.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<float> _prop_Step
        {
            get
            {
                if(Object.ReferenceEquals(this._m_prop_Step, null))
                {
                    this._CreateProperty(_fieldID_Step, ref this._m_prop_Step);
                }
                return this._m_prop_Step;
            }
            set
            {
                this._m_prop_Step = value;
            }
        }

        public float Step
        {
            get
            {
                return this._prop_Step.Value;
            }
            set
            {
                this._prop_Step.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Direction
        {
            get
            {
                if(Object.ReferenceEquals(this._m_prop_Direction, null))
                {
                    this._CreateProperty(_fieldID_Direction, ref this._m_prop_Direction);
                }
                return this._m_prop_Direction;
            }
            set
            {
                this._m_prop_Direction = value;
            }
        }

        public VELNENEX.Core.ObjectID Direction
        {
            get
            {
                return this._prop_Direction.Value;
            }
            set
            {
                this._prop_Direction.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _prop_ResultData
        {
            get
            {
                if(Object.ReferenceEquals(this._m_prop_ResultData, null))
                {
                    this._CreateProperty(_fieldID_ResultData, ref this._m_prop_ResultData);
                }
                return this._m_prop_ResultData;
            }
            set
            {
                this._m_prop_ResultData = value;
            }
        }

        public VELNENEX.Core.Types.Blob.BlobData ResultData
        {
            get
            {
                return this._prop_ResultData.Value;
            }
            set
            {
                this._prop_ResultData.Value = value;
            }
        }

        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _prop_GradedResultData
        {
            get
            {
                if(Object.ReferenceEquals(this._m_prop_GradedResultData, null))
                {
                    this._CreateProperty(_fieldID_GradedResultData, ref this._m_prop_GradedResultData);
                }
                return this._m_prop_GradedResultData;
            }
            set
            {
                this._m_prop_GradedResultData = value;
            }
        }

        public VELNENEX.Core.Types.Blob.BlobData GradedResultData
        {
            get
            {
                return this._prop_GradedResultData.Value;
            }
            set
            {
                this._prop_GradedResultData.Value = value;
            }
        }

        #endregion Properties
    }
}
