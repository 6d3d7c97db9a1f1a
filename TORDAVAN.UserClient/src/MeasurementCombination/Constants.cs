using System;
using System.Linq;

using TORDAVAN.UserClient.MeasurementCombination.Formulas;

namespace TORDAVAN.UserClient.MeasurementCombination
{
    /// <summary>
    /// generic and docuementation purposes constants 
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Two distances count as equal when their relative difference is at most 1e-3; for example
        /// 100.0 and 100.05 differ by 0.05%.
        /// </summary>
        public const Single MaxRelativeDifferenceOfEqualDistances = (Single) 1e-3; //0.1%

        /// <summary>
        /// Smallest value rounded down to zero.
        /// 
        /// The lowest value to be accepted as different from zero.
        /// Every smaller value is rounded down to zero.
        /// </summary>
        public const Double LargestZeroTermOfFormula = (Double) 1e-8; //10nano
    }

}
