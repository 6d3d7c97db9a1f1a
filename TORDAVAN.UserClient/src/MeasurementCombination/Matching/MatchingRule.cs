/*
 * Holds the options the matching code reads: how points, scans and grids are paired, whether area,
 * zone and maximum types count as interchangeable, the string comparison for names, and the
 * position tolerance used for range checks.
 */
using System;

namespace TORDAVAN.UserClient.MeasurementCombination.Matching
{
    public class MatchingRule
    {
        /// <summary>
        /// Defaults pair points by name and position and scans and grids by name. They allow all
        /// three area, zone and maximum pairings and compare names culture-invariantly.
        /// </summary>
        public MatchingRule()
        {
            PointMatchingRule = Matching.PointMatchingRule.ByNameAndPosition;
            ScanMatchingRule = RangeMatchingRule.ByName;
            GridMatchingRule = RangeMatchingRule.ByName;
            AreaIsMaximum = true;
            ZoneIsArea = true;
            NameComparison = StringComparison.InvariantCulture;
            PositionEpsilon = 0.0049751243f; // 1/201
        }

        public PointMatchingRule PointMatchingRule { get; set; }

        public RangeMatchingRule ScanMatchingRule { get; set; }

        public RangeMatchingRule GridMatchingRule { get; set; }

        public bool AreaIsMaximum { get; set; }

        public bool ZoneIsArea { get; set; }

        public StringComparison NameComparison { get; set; }

        /// <summary>
        /// Defines the treshold for the diffence of position values between points to seen them as matching
        /// </summary>
        public float PositionEpsilon { get; set; }
    }
}
