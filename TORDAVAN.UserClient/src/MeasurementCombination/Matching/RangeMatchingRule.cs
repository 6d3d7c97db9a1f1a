using System.Linq;

using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData.Common;

namespace TORDAVAN.UserClient.MeasurementCombination.Matching
{
    /// <summary>
    /// Selects what attributes influence whether two grids are matching.
    /// </summary>
    public enum RangeMatchingRule
    {
        /// <summary>
        /// Selects points in the grid based on having the same name as in the other grid and the position between first and last being the same or between.
        /// </summary>
        ByName,

        /// <summary>
        /// Selects the grid in the way, that its resolution and scan range is exact match
        /// of the resolution and scan range in the other grid.
        /// </summary>
        ByRange,

        /// <summary>
        /// Selects points that have both that names AND the position match. Useful for discrete grids built from names only.
        /// <seealso cref="IGrid.Name"/>
        /// </summary>
        ByNameAndRange
    }
}
