using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.MeasurementCombination.CombinedData.Common;

namespace TORDAVAN.UserClient.MeasurementCombination.Matching
{
    /// <summary>
    /// Selects what attributes influence whether two grids are matching.
    /// </summary>
    public enum PointMatchingRule
    {
        /// <summary>
        /// Selects the grid in the way, that its positions are exact match
        /// of the positions in the other grid.
        /// 
        /// In other words, Position.X and Position.Y attributes are the only occasion
        /// for grids to not match.
        /// </summary>
        ByPosition,

        /// <summary>
        /// Selects points that have both that names AND the position match. Useful for discrete grids built from names only.
        /// <seealso cref="IGrid.Name"/>
        /// </summary>
        ByNameAndPosition,

        /// <summary>
        /// Matches on name only, without comparing positions.
        /// </summary>
        ByName
    }

}
