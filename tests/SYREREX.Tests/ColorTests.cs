/*
 * Covers CIE XYZ vectors, the fidelity-result wrapper and the interpolation lookup tables.
 * CalculateCCT is tried on illuminants A and D65, built from their chromaticities, then with a
 * search range too narrow for D65 and on an empty vector. CFIResult must pass the wrapped result's
 * values through. The two mapping dictionaries must resolve supported methods and throw
 * KeyNotFoundException on unsupported ones.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace SYREREX.Tests
{
    public class ColorTests
    {
        /// <summary>
        /// Builds XYZ with Y fixed at 100 from chromaticity as X = x/y·100 and Z = (1−x−y)/y·100; x
        /// = 0.31271, y = 0.32902 gives X ≈ 95.04 and Z ≈ 108.9.
        /// </summary>
        private static CIEXYZVector FromXy(double x, double y) => new CIEXYZVector(x / y * 100, 100, (1 - x - y) / y * 100);

        [Fact]
        public void CalculateCCTOfIlluminantsAAndD65()
        {
            // The accepted ranges are ±10 K around the well-known 2856 K of A and 6504 K of D65.
            Assert.InRange(FromXy(0.44757, 0.40745).CalculateCCT(1000, 20000), 2846, 2866);
            Assert.InRange(FromXy(0.31271, 0.32902).CalculateCCT(1000, 20000), 6494, 6514);
            // the CCT of D65 lies outside 1000..5000 K
            Assert.True(double.IsNaN(FromXy(0.31271, 0.32902).CalculateCCT(1000, 5000)));
            // the COM-creatable empty vector has no chromaticity
            Assert.True(double.IsNaN(new CIEXYZVector().CalculateCCT(1000, 20000)));
        }

        [Fact]
        public void CFIResultShowsTheWrappedResult()
        {
            // The first two arguments come back as Rf and Rg, the first array as Rfi and the sixth
            // argument as BinRfi.
            var r = new CFIResult(new Tools.Lighting.Colorimetry.ColorFidelity.CFIResult(91.5f, 102f,
                new[] { 90f, 93f }, new[] { 0.1f, -0.2f }, new[] { 0.3f, 0.0f }, new[] { 88f }, new[] { 0.05f }, new[] { -0.1f }));
            Assert.Equal(91.5f, r.Rf);
            Assert.Equal(102f, r.Rg);
            Assert.Equal(new[] { 90f, 93f }, r.Rfi);
            Assert.Equal(new[] { 88f }, r.BinRfi);
            // GetProperty reads the same value by name, boxed as float.
            Assert.Equal(102f, r.GetProperty("Rg"));
        }

        [Fact]
        public void InterpolationMethodMappingCoversEachBackend()
        {
            Assert.Equal(Tools.Lighting.Colorimetry.InterpolationMethod.Lagrange3rdOrder,
                InterpolationMethodMapping.Tools_Lighting_Colorimetry[InterpolationMethods.Lagrange3rdOrder]);
            // The Tools_Lighting_Colorimetry table has no cubic spline entry, so only the
            // SYREREXSystem table serves that method.
            Assert.Throws<KeyNotFoundException>(() => InterpolationMethodMapping.Tools_Lighting_Colorimetry[InterpolationMethods.CubicSpline]);
            // SYREREXSystem entries are factories that take x and y arrays and return an
            // interpolator.
            var spline = InterpolationMethodMapping.SYREREXSystem[InterpolationMethods.CubicSpline](new double[] { 0, 1, 2 }, new double[] { 0, 1, 0 });
            Assert.Equal(1.0, spline.Interpolate(1.0), 9);
            var linear = InterpolationMethodMapping.SYREREXSystem[InterpolationMethods.Linear](new double[] { 0, 1, 2 }, new double[] { 0, 1, 0 });
            // Linear interpolation between (1, 1) and (2, 0) at 1.5 gives 0.5.
            Assert.Equal(0.5, linear.Interpolate(1.5), 9);
            Assert.Throws<KeyNotFoundException>(() => InterpolationMethodMapping.SYREREXSystem[InterpolationMethods.Histogram]);
        }
    }
}
