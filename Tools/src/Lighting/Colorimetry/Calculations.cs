using System;
using System.Collections.Generic;
using Tools.Lighting.Colorimetry.ColorSpaces;

namespace Tools.Lighting.Colorimetry
{
    /// <summary>
    /// Colour calculations on measured tristimulus values: the correction of chromaticities that a
    /// tristimulus head reports just outside the CIE 1931 gamut, and the correlated colour
    /// temperature.
    /// </summary>
    public static class Calculations
    {
        /// <summary>
        /// CIE 1931 2° spectral locus (x, y) from 380 nm to 700 nm; the purple line closes it.
        /// </summary>
        private static readonly double[,] SpectralLocus =
        {
            { 0.1741, 0.0050 }, { 0.1738, 0.0049 }, { 0.1733, 0.0048 }, { 0.1726, 0.0048 }, { 0.1714, 0.0051 },
            { 0.1689, 0.0069 }, { 0.1644, 0.0109 }, { 0.1566, 0.0177 }, { 0.1440, 0.0297 }, { 0.1241, 0.0578 },
            { 0.1096, 0.0868 }, { 0.0913, 0.1327 }, { 0.0687, 0.2007 }, { 0.0454, 0.2950 }, { 0.0235, 0.4127 },
            { 0.0082, 0.5384 }, { 0.0039, 0.6548 }, { 0.0139, 0.7502 }, { 0.0389, 0.8120 }, { 0.0743, 0.8338 },
            { 0.1142, 0.8262 }, { 0.1547, 0.8059 }, { 0.2296, 0.7543 }, { 0.3016, 0.6923 }, { 0.3731, 0.6245 },
            { 0.4441, 0.5547 }, { 0.5125, 0.4866 }, { 0.5752, 0.4242 }, { 0.6270, 0.3725 }, { 0.6658, 0.3340 },
            { 0.6915, 0.3083 }, { 0.7079, 0.2920 }, { 0.7190, 0.2809 }, { 0.7260, 0.2740 }, { 0.7300, 0.2700 },
            { 0.7334, 0.2666 }, { 0.7347, 0.2653 },
        };

        /// <summary>
        /// Values whose chromaticity lies inside the CIE 1931 gamut are returned unchanged. A
        /// chromaticity outside it by at most uncertainty (distance in x,y) is moved onto the
        /// nearest point of the gamut border, keeping Y. Anything further outside, or values that
        /// give no chromaticity, give an invalid (all zero) result.
        /// </summary>
        public static CIEXYZ TristimulusGamutCorrection(CIEXYZ xyz, double uncertainty)
        {
            if (xyz == null || !xyz.IsValid())
                return new CIEXYZ();
            double sum = xyz.CIEX + xyz.CIEY + xyz.CIEZ;
            double x = xyz.CIEX / sum;
            double y = xyz.CIEY / sum;
            if (InsideGamut(x, y))
                return xyz;

            double bestDistance = double.MaxValue;
            double bx = x, by = y;
            int n = SpectralLocus.GetLength(0);
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;   // the last edge is the purple line
                NearestOnSegment(x, y, SpectralLocus[i, 0], SpectralLocus[i, 1], SpectralLocus[j, 0], SpectralLocus[j, 1], out double px, out double py);
                double d = System.Math.Sqrt((px - x) * (px - x) + (py - y) * (py - y));
                if (d < bestDistance)
                {
                    bestDistance = d;
                    bx = px;
                    by = py;
                }
            }
            if (bestDistance > uncertainty || by <= 0)
                return new CIEXYZ();
            double Y = xyz.CIEY;
            return new CIEXYZ(bx * Y / by, Y, (1 - bx - by) * Y / by);
        }

        /// <summary>
        /// Correlated colour temperature in K (1000 K .. 15000 K) and the signed distance duv of the
        /// chromaticity from the Planckian locus in the CIE 1960 uv diagram (positive above it).
        /// NaN when there is no CCT in that range.
        /// </summary>
        public static double GetCCT(CIEXYZ xyz, out double duv)
        {
            duv = double.NaN;
            if (xyz == null)
                return double.NaN;
            double cct = xyz.CalculateCCT(1000, 15000);
            if (double.IsNaN(cct))
                return cct;
            double d = xyz.CIEX + 15 * xyz.CIEY + 3 * xyz.CIEZ;
            double u = 4 * xyz.CIEX / d;
            double v = 6 * xyz.CIEY / d;
            PlanckUV(cct, out double pu, out double pv);
            duv = System.Math.Sqrt((u - pu) * (u - pu) + (v - pv) * (v - pv)) * System.Math.Sign(v - pv);
            return cct;
        }

        /// <summary>
        /// Correlated colour temperature in K of the chromaticity x, y (NaN when there is none).
        /// </summary>
        public static double GetCCT(double x, double y)
        {
            if (y <= 0)
                return double.NaN;
            return GetCCT(new CIEXYZ(x / y, 1, (1 - x - y) / y), out double duv);
        }

        /// <summary>
        /// True when x, y lies inside the spectral locus closed by the purple line (even-odd rule).
        /// </summary>
        public static bool InsideGamut(double x, double y)
        {
            bool inside = false;
            int n = SpectralLocus.GetLength(0);
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                double xi = SpectralLocus[i, 0], yi = SpectralLocus[i, 1];
                double xj = SpectralLocus[j, 0], yj = SpectralLocus[j, 1];
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                    inside = !inside;
            }
            return inside;
        }

        private static void NearestOnSegment(double x, double y, double ax, double ay, double bx, double by, out double px, out double py)
        {
            double dx = bx - ax, dy = by - ay;
            double len2 = dx * dx + dy * dy;
            double t = len2 > 0 ? ((x - ax) * dx + (y - ay) * dy) / len2 : 0;
            t = System.Math.Max(0, System.Math.Min(1, t));
            px = ax + t * dx;
            py = ay + t * dy;
        }

        /// <summary>
        /// Planckian locus in uv by Krystek's approximation (1000 K .. 15000 K).
        /// </summary>
        private static void PlanckUV(double T, out double u, out double v)
        {
            u = (0.860117757 + 1.54118254e-4 * T + 1.28641212e-7 * T * T) / (1 + 8.42420235e-4 * T + 7.08145163e-7 * T * T);
            v = (0.317398726 + 4.22806245e-5 * T + 4.20481691e-8 * T * T) / (1 - 2.89741816e-5 * T + 1.61456053e-7 * T * T);
        }
    }
}
