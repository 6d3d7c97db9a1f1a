/*
 * Replaces each raw encoder angle in place with a value read from per-encoder lookup tables. The
 * angle's sign picks the table and the movement direction picks the column. Angles are rounded to
 * hundredths to form the row index. An angle beyond the table's rows raises an error after earlier
 * entries were already replaced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using log4net;

namespace ZALDEDEX.IO.ELVIFEN
{
    public static partial class AngleCorrection
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Per encoder, two tables whose rows are indexed by |angle|×100 and whose column 0 or 1 is
        /// the direction.
        /// </summary>
        private static readonly Dictionary<AngularEncoder, (double[,] Positive, double[,] Negative)> encoderLookupDict =
            new Dictionary<AngularEncoder, (double[,], double[,])>();


        public static void CorrectAngles(ref double[] angles, int direction, AngularEncoder encoder)
        {
            if (direction != +1 && direction != -1)
                throw new ArgumentException($"Direction (={direction}) must be ±1!");

            // An encoder without tables leaves the angles unchanged.
            if (!encoderLookupDict.ContainsKey(encoder))
            {
                Log.Warn($"No Lookup-tables for {encoder} defined");
                return;
            }

            var negAngle = encoderLookupDict[encoder].Negative;
            var posAngle = encoderLookupDict[encoder].Positive;

            // Starts nonzero, so a leading zero is handled like a zero that follows a nonzero
            // angle.
            var lastAngle = int.MaxValue;
            var index = 0;

            // Converts ±1 to a column index: +1 becomes 0 and −1 becomes 1.
            direction = direction == +1 ? 0 : 1;

            for (var i = 0; i < angles.Length; i++)
            {
                try
                {
                    // For example, -12.345 gives -1234.5, which Math.Round rounds to even as
                    // -1234, so the index is 1234.
                    index = (int)Math.Abs(Math.Round(angles[i] * 100));
                    if (index == 0) // 0 and -0 are the same, but index should be identical to previous index
                    {
                        // A zero after a nonzero row uses the positive table when moving +1 and
                        // the negative table when moving −1; a zero right after another zero swaps
                        // them.
                        if (lastAngle != 0) angles[i] = direction == 0 ? posAngle[index, direction] : negAngle[index, direction];
                        else angles[i] = direction == 0 ? negAngle[index, direction] : posAngle[index, direction];
                    }
                    else angles[i] = angles[i] < 0 ? posAngle[index, direction] : negAngle[index, direction];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.Error($"No value in lookuptable - CorrectAngles(ref double[{angles.Length}], {direction}, {encoder}): " +
                              $"{e.GetType()},{e.Message} at i={i}, angles[i]={angles[i]}, index={index}");
                    // Entries before i have already been corrected when this is thrown.
                    throw new IndexOutOfRangeException($"Angle {angles[i]} outside encoder {encoder} range");
                }

                // Keeps the row so the next zero angle can tell whether it follows a zero.
                lastAngle = index;
            }
        }
    }
}
