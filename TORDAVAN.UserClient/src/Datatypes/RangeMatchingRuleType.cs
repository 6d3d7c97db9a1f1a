using VELNENEX.Core;
using System;
using System.Collections.Generic;
using TORDAVAN.UserClient.MeasurementCombination.Matching;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Maps stored rule IDs to the RangeMatchingRule enum used by the matching of scans and grids
    /// (stored MeasurementCombination.Input.MatchingRule).
    /// </summary>
    public class RangeMatchingRuleType : Singleton
    {
        public const string _ClassIDString = "e5947761-c336-4948-bd55-0d92dfd82996";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        public static readonly ObjectID ByName = new ObjectID("48930867-86ef-4747-a913-0a31693c570b");
        public static readonly ObjectID ByRange = new ObjectID("d0032728-9596-4ed6-8c26-920caacac837");
        public static readonly ObjectID ByNameAndRange = new ObjectID("8e1d1d2c-5f0e-4c55-9a43-2f1e6f0b7a61");

        private static readonly Dictionary<ObjectID, RangeMatchingRule> Map =
            new Dictionary<ObjectID, RangeMatchingRule>() {
                { ByName, RangeMatchingRule.ByName },
                { ByRange, RangeMatchingRule.ByRange },
                { ByNameAndRange, RangeMatchingRule.ByNameAndRange }};

        /// <summary>
        /// Throws an ArgumentException for any ID other than the three above.
        /// </summary>
        public static RangeMatchingRule Convert(ObjectID id)
        {
            if (Map.ContainsKey(id))
            {
                return Map[id];
            }
            throw new ArgumentException("Unknown ID");
        }

        public RangeMatchingRuleType(IComplexProperty parent) : base(parent)
        {
        }
    }
}
