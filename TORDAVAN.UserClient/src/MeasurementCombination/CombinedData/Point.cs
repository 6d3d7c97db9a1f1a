/*
 * Represents a single-position measurement inside a measurement combination. It has no raw data,
 * so its values are a min and graded-min result plus a Position. A Point is copied from a source
 * command or another Point, and its extrema positions are always reset to that Position. Combine
 * accepts only another Point. It first checks compatibility, then merges positions and only after
 * that merges results with the operation. Matches decides by name, by position or by both, as the
 * MatchingRule selects, and the filter interface maps the type to the filter's IncludePoint flag.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.CombinedData
{
    using System;

    using VELNENEX.Core;
    using Object = VELNENEX.Core.Object;

    using Datatypes;

    using Exceptions;
    using Warnings;
    using Matching;


    public class Point : MeasureCommand, ICommandTypeFilterTarget
    {
        public const string _ClassIDString = "f3bcf381-30f0-4fb5-aadc-e8c50fe21e26";
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("f3bcf381-30f0-4fb5-aadc-e8c50fe21e26");
        /// <summary>
        /// Field ID under which the Position property is created, used by the lazy _prop_Position
        /// getter.
        /// </summary>
        public static readonly Guid _fieldID_Position = new Guid("d8d6282a-9d8e-4621-b210-5c2b796b98ed");

        private IValueProperty<Position> _m_prop_Position;

        public Point(VELNENEX.Core.IComplexProperty parent)
            : base(parent)
        {
        }


        /// <summary>
        /// This overload copies from a command-side Point, whose coordinates are stored as separate
        /// H and V values.
        /// </summary>
        public void CopyFrom(TORDAVAN.UserClient.Commands.Point source)
        {
            base.CopyFrom(source);
            Position.Set(source.H, source.V, false);

            // Must run after Position is set, because all four extrema positions are copied from
            // it.
            CopyResultPositionsFromPosition();
        }

        public void CopyFrom(Point source)
        {
            base.CopyFrom(source);
            Position.Set(source.Position);

            CopyResultPositionsFromPosition();
        }


        /// <summary>
        /// A Point has a single location, so its minimum and maximum, both plain and graded, are
        /// all located there.
        /// </summary>
        private void CopyResultPositionsFromPosition()
        {
            PositionOfMinResult.Set(Position);
            PositionOfMaxResult.Set(Position);
            PositionOfMinGradedResult.Set(Position);
            PositionOfMaxGradedResult.Set(Position);
        }


        /// <summary>
        /// Because this is always false, Scan-style raw-data merging never applies to Points, and
        /// the MultiplyData overloads below have nothing to scale.
        /// </summary>
        public override bool HasRawData
        {
            get { return false; }
        }

        protected override void MultiplyData(float factor)
        {
            // Point doesn't contain any raw data, so do nothing
        }

        protected override void MultiplyData(float factor, TORDAVAN.General.Result.ResultUnit newUnit)
        {
            // Point doesn't contain any raw data, so do nothing
        }

        protected override void MultiplyData(float factor, Tools.Lighting.Quantities.Length newDistance)
        {
            // Point doesn't contain any raw data, so do nothing
        }


        /// <summary>
        /// Works on a fresh copy in the target repository, so the source Point is left unchanged;
        /// only the summary results are scaled.
        /// </summary>
        internal override MeasureCommand Multiply(float factor, CombinationContext context)
        {
            Point commandCopy = context.Input.TargetRepository.Create<Point>(Point._ClassID);
            commandCopy.CopyFrom(this);

            commandCopy.MultiplyResults(factor);

            return commandCopy;
        }


        internal override MeasureCommand Combine(BinaryOperation operation, MeasureCommand other, CombinationContext context)
        {
            // The type check comes before the cast, so a non-Point fails with
            // IncompatibleCommandsException and not with InvalidCastException.
            ThrowIfCombinationSourceIsNoPoint(other);

            var otherPoint = (Point)other;

            ThrowIfIncombinable(otherPoint);

            Point combinedPoint = context.Input.TargetRepository.Create<Point>(Point._ClassID);
            // The combined Point starts as a copy of this one, so name, unit and position come
            // from the left operand unless they are overridden later.
            combinedPoint.CopyFrom(this);

            combinedPoint.CombinePositions(otherPoint, context);  // must come first, overrides more stuff
            // operation.Get() turns the BinaryOperation into the float function that is applied to
            // each pair of results.
            combinedPoint.CombineResults(otherPoint, operation.Get());

            if (operation == BinaryOperation.Division)
            {
                // Dividing two [PW] doesn't result in a unit [PW]/[PW].
                // So we may as well take the easy road and use None as the new unit.
                combinedPoint.ResultUnit = Datatypes.UnitType.None;
            }

            return combinedPoint;
        }


        #region CombineResults

        /// <summary>
        /// Only the Min values are combined, because a Point carries just those. For example, with
        /// an adding operation, MinResult 4 and 2 give 6 and MinGradedResult 3 and 1.5 give 4.5, so
        /// LocalGradeFactor = 4.5 / 6 = 0.75.
        /// </summary>
        private void CombineResults(Point other, Func<float, float, float> operation)
        {
            var newResult = operation(this.MinResult, other.MinResult);
            this.MinResult = newResult;

            var combinedGradedResult = operation(this.MinGradedResult, other.MinGradedResult);
            this.MinGradedResult = combinedGradedResult;

            // Guards the division below: when the combined result is within 1e-10 of zero, the
            // grade factor is not recomputed and keeps its previous value and validity.
            const double minAllowed = 1.0e-10;
            if (minAllowed < Math.Abs(newResult))
            {
                LocalGradeFactor = (combinedGradedResult / newResult);
                LocalGradeFactorValid = true;
            }

            // The Min and Max values may have to be different, but currently the only information
            // we have is the Min values from the Points and therefore cannot know the real Max value.

            this.MaxResult = this.MinResult;
            this.MaxGradedResult = this.MinGradedResult;
        }

        #endregion

        #region CombinePositions

        /// <summary>
        /// When the positions differ by more than the tolerance, the result has no single valid
        /// location. Position is then cleared and a warning is raised; the combination itself
        /// continues.
        /// </summary>
        private void CombinePositions(Point other, CombinationContext context)
        {
            const float positionTolerance = 0.0049751243f;

            if (!this.Position.IsEqualOrSimilarTo(other.Position, positionTolerance))
            {
                Position.Clear();
                context.Warnings.Add(new IncompatiblePointPositionsWarning(this));
            }
        }

        #endregion


        /// <summary>
        /// A null argument is a caller error and throws, while a command of another type simply
        /// does not match.
        /// </summary>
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

            var otherPoint = other as Point;

            if (otherPoint == null)
            {
                return false;
            }

            return MatchesPoint(otherPoint, rule);
        }

        /// <summary>
        /// Both criteria are computed every time, and the rule only selects which of them decides.
        /// An unknown PointMatchingRule value throws and does not silently fail to match.
        /// </summary>
        internal bool MatchesPoint(Point other, MatchingRule rule)
        {
            // This epsilon comes from the matching rule, unlike the fixed tolerance used when
            // combining positions.
            var matchByPosition = this.Position.IsEqualOrSimilarTo(other.Position, rule.PositionEpsilon);
            var matchByName = Matching.NameHelper.Match(this, other, rule);

            switch (rule.PointMatchingRule)
            {
                case PointMatchingRule.ByName:
                    return matchByName;

                case PointMatchingRule.ByPosition:
                    return matchByPosition;

                case PointMatchingRule.ByNameAndPosition:
                    return matchByName && matchByPosition;

                default:
                    throw new ArgumentOutOfRangeException(nameof(rule));
            }
        }


        #region Errorneous Combinations

        private void ThrowIfCombinationSourceIsNoPoint(MeasureCommand other)
        {
            if (!(other is Point))
            {
                string message = "A Point can only be combined with another Point";
                throw new IncompatibleCommandsException(this, other, message);
            }
        }

        /// <summary>
        /// Runs the base checks first and then requires the other command to be a Point; no further
        /// field comparison is needed for Points.
        /// </summary>
        protected internal override void ThrowIfIncombinable(MeasureCommand other)
        {
            base.ThrowIfIncombinable(other);

            ThrowIfCombinationSourceIsNoPoint(other);

            // it's a Point, so nothing special to compare
        }

        #endregion


        #region ICommandFilterTarget Implementation

        /// <summary>
        /// Explicit implementation: the Point type is included exactly when the filter's
        /// IncludePoint flag is set.
        /// </summary>
        bool ICommandTypeFilterTarget.IsIncludedInTypeFilter(CommandTypeFilter filter)
        {
            return filter.IncludePoint;
        }

        void ICommandTypeFilterTarget.IncludeTypeInFilter(CommandTypeFilter filter, bool isIncluded)
        {
            filter.IncludePoint = isIncluded;
        }

        #endregion


        /// <summary>
        /// The backing property is created on first access from its field ID and cached; the setter
        /// replaces the cached instance.
        /// </summary>
        public virtual VELNENEX.Core.IValueProperty<TORDAVAN.UserClient.Datatypes.Position> _prop_Position
        {
            get
            {
                if(Object.ReferenceEquals(this._m_prop_Position, null))
                {
                    this._CreateProperty(_fieldID_Position, ref this._m_prop_Position);
                }
                return this._m_prop_Position;
            }
            set
            {
                this._m_prop_Position = value;
            }
        }

        /// <summary>
        /// Reads and writes go through the lazily created property, so the first access also
        /// creates it.
        /// </summary>
        public TORDAVAN.UserClient.Datatypes.Position Position
        {
            get
            {
                return this._prop_Position.Value;
            }
            set
            {
                this._prop_Position.Value = value;
            }
        }
    }
}
