using VELNENEX.Core;
using System;
using System.Collections.Generic;
using Tools.Math.Ranges;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Maps stored rule IDs to the BoundsCombinationRule enum used when ranges of raw data are
    /// combined (stored combination settings, MeasurementCombination.Input.CombinerInput).
    /// </summary>
    public class RangeBoundsCombinationType : Singleton
    {
        public const string _ClassIDString = "842d7f37-749b-451d-853e-01649dbc95d9";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        public static readonly ObjectID Intersection = new ObjectID("c92c44a5-1217-41d6-b702-c3fca908531f");
        public static readonly ObjectID Union = new ObjectID("cafceb42-4b22-4fed-802a-5d83d88590bd");
        public static readonly ObjectID Ignore = new ObjectID("97b18ac3-b076-480a-8184-47a19ce4c503");

        private static readonly Dictionary<ObjectID, BoundsCombinationRule> Map =
            new Dictionary<ObjectID, BoundsCombinationRule>() {
                { Intersection, BoundsCombinationRule.Intersection },
                { Union, BoundsCombinationRule.Union },
                { Ignore, BoundsCombinationRule.Ignore }};

        /// <summary>
        /// Throws an ArgumentException for any ID other than the three above.
        /// </summary>
        public static BoundsCombinationRule Convert(ObjectID id)
        {
            if (Map.ContainsKey(id))
            {
                return Map[id];
            }
            throw new ArgumentException("Unknown ID");
        }

        public RangeBoundsCombinationType(IComplexProperty parent) : base(parent)
        {
        }
    }
}
