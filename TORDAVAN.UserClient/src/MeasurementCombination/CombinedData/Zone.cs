/*
 * Represents a Zone, a kind of Area, in measurement combinations, adding only its own class
 * identity and type-filter flag. Copying from another Zone reuses Area's copy including raw data.
 * Multiply uses Area's implementation with the Zone class ID, so the scaled copy stays a Zone.
 */
namespace TORDAVAN.UserClient.MeasurementCombination.CombinedData
{
    using VELNENEX.Core;
    using static VELNENEX.Core.Object;

    using Datatypes;

    using Warnings;


    public class Zone : Area, ICommandTypeFilterTarget
    {
        public const string _ClassIDString = "03ff585c-7bc5-4c92-87e6-ee73e19dd6a8";
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("03ff585c-7bc5-4c92-87e6-ee73e19dd6a8");


        public Zone(VELNENEX.Core.IComplexProperty parent)
            : base(parent)
        {
        }


        public void CopyFrom(TORDAVAN.UserClient.Commands.Zone source)
        {
            base.CopyFrom(source);
        }

        public void CopyFrom(Zone source)
        {
            // The cast picks Area's CopyFrom overload and not this one, which avoids recursion;
            // raw data is copied explicitly.
            CopyFrom(source as Area, copyRawData: true);
        }


        internal override MeasureCommand Multiply(float factor, CombinationContext context)
        {
            // Passing Zone's class ID makes the shared Area routine create a Zone rather than a
            // plain Area.
            return Multiply(factor, Zone._ClassID, context);
        }


        #region ICommandFilterTarget Implementation

        /// <summary>
        /// Explicit implementation: Zones are filtered by their own IncludeZone flag, separately
        /// from Areas.
        /// </summary>
        bool ICommandTypeFilterTarget.IsIncludedInTypeFilter(CommandTypeFilter filter)
        {
            return filter.IncludeZone;
        }

        void ICommandTypeFilterTarget.IncludeTypeInFilter(CommandTypeFilter filter, bool isIncluded)
        {
            filter.IncludeZone = isIncluded;
        }

        #endregion
    }
}
