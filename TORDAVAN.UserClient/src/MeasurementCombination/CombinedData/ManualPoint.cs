/*
 * Models a manually entered point in a combined measurement, which has no raw data and no fields
 * of its own. Multiply and Combine create a new ManualPoint in the target repository, copy this
 * point into it, and then scale or combine the inherited results. Combining requires another
 * ManualPoint that ThrowIfIncombinable accepts.
 */
using static TORDAVAN.General.Result;
using TORDAVAN.UserClient.MeasurementCombination.Exceptions;
using TORDAVAN.UserClient.MeasurementCombination.Matching;
using VELNENEX.Core;
using Tools.Lighting.Quantities;


namespace TORDAVAN.UserClient.MeasurementCombination.CombinedData
{
    public class ManualPoint : MeasureCommand
    {
        public const string _ClassIDString = "a94e9cf3-13fc-4449-8483-b0363d97b43a";
        public new static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public ManualPoint(IComplexProperty parent) : base(parent)
        {
        }

        public override bool HasRawData
        {
            get { return false; }
        }

        /// <summary>
        /// Nothing to transform, since a manual point carries no raw data; the same holds for the
        /// two overloads below.
        /// </summary>
        protected override void MultiplyData(float factor)
        {
        }

        protected override void MultiplyData(float factor, ResultUnit newUnit)
        {
        }

        protected override void MultiplyData(float factor, Length newDistance)
        {
        }

        internal override MeasureCommand Multiply(float factor, CombinationContext context)
        {
            var result = context.Input.TargetRepository.Create<ManualPoint>(_ClassID);

            result.CopyFrom(this);
            // The copy is made first, so the scaling acts on the new point's results.
            result.MultiplyResults(factor);

            return result;
        }

        internal override MeasureCommand Combine(BinaryOperation operation, MeasureCommand other, CombinationContext context)
        {
            ThrowIfCombinationSourceIsNoManualPoint(other);
            ThrowIfIncombinable(other);

            var result = context.Input.TargetRepository.Create<ManualPoint>(_ClassID);

            result.CopyFrom(this);
            result.CombineResults(other, operation, true);

            return result;
        }

        internal override bool Matches(MeasureCommand other, Matching.MatchingRule rule)
        {
            // A null other fails the type test, so && returns false before NameHelper is called;
            // unlike Group, no argument check throws here.
            return other is ManualPoint && Matching.NameHelper.Match(this, other, rule);
        }

        private void ThrowIfCombinationSourceIsNoManualPoint(MeasureCommand other)
        {
            // A null other also throws here, because null is not a ManualPoint.
            if (!(other is ManualPoint))
            {
                throw new IncompatibleCommandsException(this, other,
                                                        "A ManualPoint can only be combined with another ManualPoint");
            }
        }
    }

}
