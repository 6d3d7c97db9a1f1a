/*
 * Declares eight shared read-only two-dimensional tables of doubles, grouped in Neg and Pos pairs.
 */
using System.Collections.Generic;

namespace ZALDEDEX.IO.ELVIFEN
{
    using log4net;

    public static partial class AngleCorrection
    {
        /// <summary>
        /// Readonly fixes only each array reference after static initialization, so callers can
        /// still change the elements.
        /// </summary>
        public static readonly double[,] A16pm180_Neg;
        public static readonly double[,] A16pm180_Pos;
        public static readonly double[,] A20pm220_Neg;
        public static readonly double[,] A20pm220_Pos;
        public static readonly double[,] A17pm288_Neg;
        public static readonly double[,] A17pm288_Pos;
        public static readonly double[,] A18pm288_Neg;
        public static readonly double[,] A18pm288_Pos;
    }
}
