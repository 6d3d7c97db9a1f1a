using System;

namespace Tools.Lighting.Colorimetry.ColorSpaces
{
    /// <summary>
    /// CIE 1931 XYZ tristimulus values.
    /// </summary>
    public class CIEXYZ
    {
        public double CIEX { get; }
        public double CIEY { get; }
        public double CIEZ { get; }

        public CIEXYZ() { }

        public CIEXYZ(double cieX, double cieY, double cieZ)
        {
            CIEX = cieX;
            CIEY = cieY;
            CIEZ = cieZ;
        }

        /// <summary>
        /// True for finite, non-negative values that are not all zero, i.e. values that give a
        /// chromaticity.
        /// </summary>
        public bool IsValid()
        {
            foreach (double v in new[] { CIEX, CIEY, CIEZ })
                if (double.IsNaN(v) || double.IsInfinity(v) || v < 0) return false;
            return CIEX + CIEY + CIEZ > 0;
        }

        /// <summary>
        /// CIE 1960 UCS chromaticity (u, v).
        /// </summary>
        private static void ToUV(double X, double Y, double Z, out double u, out double v)
        {
            double d = X + 15 * Y + 3 * Z;
            u = 4 * X / d;
            v = 6 * Y / d;
        }

        /// <summary>
        /// Chromaticity (u, v) of a Planckian radiator at T kelvin, by Krystek's rational
        /// approximation of the Planckian locus (1000 K to 15000 K, |duv| below 1e-4).
        /// </summary>
        private static void PlanckUV(double T, out double u, out double v)
        {
            u = (0.860117757 + 1.54118254e-4 * T + 1.28641212e-7 * T * T) / (1 + 8.42420235e-4 * T + 7.08145163e-7 * T * T);
            v = (0.317398726 + 4.22806245e-5 * T + 4.20481691e-8 * T * T) / (1 - 2.89741816e-5 * T + 1.61456053e-7 * T * T);
        }

        private double DistanceToLocus(double u, double v, double T)
        {
            PlanckUV(T, out double pu, out double pv);
            return (u - pu) * (u - pu) + (v - pv) * (v - pv);
        }

        /// <summary>
        /// Correlated colour temperature in K: the temperature of the Planckian radiator nearest to
        /// this chromaticity in the CIE 1960 uv diagram, searched between startTemperature and
        /// endTemperature. Returns NaN when the values give no chromaticity or when the nearest
        /// point lies at an end of the range (the CCT is outside it).
        /// </summary>
        public double CalculateCCT(int startTemperature, int endTemperature)
        {
            if (!IsValid() || endTemperature <= startTemperature || startTemperature <= 0) return double.NaN;
            ToUV(CIEX, CIEY, CIEZ, out double u, out double v);

            // coarse scan in 1 K steps, then golden section search around the best step
            int best = startTemperature;
            double bestD = double.MaxValue;
            for (int T = startTemperature; T <= endTemperature; T++)
            {
                double d = DistanceToLocus(u, v, T);
                if (d < bestD) { bestD = d; best = T; }
            }
            if (best == startTemperature || best == endTemperature) return double.NaN;

            double a = best - 1, b = best + 1;
            double g = (System.Math.Sqrt(5) - 1) / 2;
            double c = b - g * (b - a), e = a + g * (b - a);
            for (int i = 0; i < 40; i++)
            {
                if (DistanceToLocus(u, v, c) < DistanceToLocus(u, v, e)) b = e; else a = c;
                c = b - g * (b - a);
                e = a + g * (b - a);
            }
            return (a + b) / 2;
        }
    }
}
