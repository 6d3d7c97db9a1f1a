/*
 * Translates the InterpolationMethods enum into two interpolation backends.
 * Tools_Lighting_Colorimetry maps it to the colorimetry library's own enum. SYREREXSystem maps it
 * to MathNet.Numerics factory functions that build an IInterpolation from x and y sample arrays.
 */
using ZALDEDEX.Logging;
using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;

namespace SYREREX
{
    static class InterpolationMethodMapping
    {
        /// <summary>
        /// Has no CubicSpline entry, so an indexer lookup for that key throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<InterpolationMethods, Tools.Lighting.Colorimetry.InterpolationMethod> Tools_Lighting_Colorimetry = new Dictionary<InterpolationMethods, Tools.Lighting.Colorimetry.InterpolationMethod>()
        {
            { InterpolationMethods.Linear, Tools.Lighting.Colorimetry.InterpolationMethod.Linear },
            { InterpolationMethods.Lagrange2ndOrder, Tools.Lighting.Colorimetry.InterpolationMethod.Lagrange2ndOrder },
            { InterpolationMethods.Lagrange3rdOrder, Tools.Lighting.Colorimetry.InterpolationMethod.Lagrange3rdOrder },
            { InterpolationMethods.Histogram, Tools.Lighting.Colorimetry.InterpolationMethod.Histogram },
        };

        /// <summary>
        /// Holds only Linear and CubicSpline. CubicSpline uses the natural spline, whose second
        /// derivative is zero at both ends.
        /// </summary>
        public static readonly Dictionary<InterpolationMethods, Func<double[], double[], IInterpolation>> SYREREXSystem = new Dictionary<InterpolationMethods, Func<double[], double[], IInterpolation>>()
        {
            { InterpolationMethods.Linear, MathNet.Numerics.Interpolation.LinearSpline.Interpolate},
            { InterpolationMethods.CubicSpline, MathNet.Numerics.Interpolation.CubicSpline.InterpolateNatural},
        };
    }
}
