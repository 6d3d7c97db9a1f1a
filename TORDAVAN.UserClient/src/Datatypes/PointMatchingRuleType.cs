/*
 * Maps three static ObjectIDs to the PointMatchingRule values of the same names, so a stored
 * selection ID can be turned into a PointMatchingRule; the class itself holds no per-instance
 * data.
 */
using VELNENEX.Core;
using System;
using Tools.General;
using TORDAVAN.UserClient.MeasurementCombination.Matching;
using System.Collections.Generic;

namespace TORDAVAN.UserClient.Datatypes
{
    public class PointMatchingRuleType : Singleton
    {
        public const string _ClassIDString = "acd819ee-10fc-47b4-aa0f-2aef8b0ed9be";
        public static new readonly ObjectID _ClassID = new ObjectID("acd819ee-10fc-47b4-aa0f-2aef8b0ed9be");
        public static readonly ObjectID ByPosition = new ObjectID("9891b8b0-4fd7-4b5e-866d-f4b5288c0ffb");
        public static readonly ObjectID ByNameAndPosition = new ObjectID("1a5ada9d-e8bc-45e2-a8f9-2720bf2c80bd");
        public static readonly ObjectID ByName = new ObjectID("fc427620-ed9c-4cba-8b90-21b76613895e");
        // TOOLS
        private static readonly Dictionary<ObjectID, PointMatchingRule> Map =
            new Dictionary<ObjectID, PointMatchingRule>() {
                { ByPosition, PointMatchingRule.ByPosition },
                { ByNameAndPosition, PointMatchingRule.ByNameAndPosition },
                { ByName, PointMatchingRule.ByName }};

        /// <summary>
        /// Map's initializer runs after the three ID fields because static initializers run in
        /// textual order; placed above them, it would be built from unassigned IDs. Convert looks
        /// the ID up there: ByName returns PointMatchingRule.ByName, and any ID not among the three
        /// throws ArgumentException.
        /// </summary>
        public static PointMatchingRule Convert(ObjectID id)
        {
            if (Map.ContainsKey(id))
            {
                return Map[id];
            }
            else
            {
                throw new ArgumentException("Unknown ID");
            }
        }
        // CONSTRUCTION
        public PointMatchingRuleType(IComplexProperty parent) : base(parent)
        {
        }
    }
}
