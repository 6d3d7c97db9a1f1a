/*
 * Checks that CorrectAngles, run backward and forward for every AngularEncoder value, leaves the
 * angles unchanged when no tables are loaded, and that a direction other than -1 or +1 throws
 * ArgumentException.
 */
using System;
using Xunit;

namespace ZALDEDEX.IO.ELVIFEN.Tests
{
    public class AngleCorrectionTests
    {
        [Fact]
        public void EncodersWithoutTablesKeepTheirAngles()
        {
            // The code holds no table data, so no encoder has lookup tables.
            var angles = new[] { -12.34, 0.0, 45.5 };
            foreach (AngularEncoder encoder in Enum.GetValues(typeof(AngularEncoder)))
            {
                // The same array is passed by ref for each direction and encoder, so any change
                // would show in the final comparison.
                AngleCorrection.CorrectAngles(ref angles, -1, encoder);
                AngleCorrection.CorrectAngles(ref angles, +1, encoder);
            }
            Assert.Equal(new[] { -12.34, 0.0, 45.5 }, angles);
            Assert.Null(AngleCorrection.A16pm180_Pos);
        }

        [Fact]
        public void DirectionMustBePlusOrMinusOne()
        {
            var angles = new[] { 1.0 };
            Assert.Throws<ArgumentException>(() => AngleCorrection.CorrectAngles(ref angles, 0, AngularEncoder.A16pm180));
        }
    }
}
