using System;
using Tools.Lighting.Stitching;

namespace ELVIFEN.GeneralPhotometry
{
    /// <summary>
    /// Photometric evaluations of stitched camera scans (intensities in cd over H and V in
    /// degrees, Data[h index, v index]).
    /// </summary>
    public static class DUTScanDataExtensions
    {
        /// <summary>
        /// Total luminous flux in lm of the scan in the V-H system (V the plane angle, H the angle
        /// in the plane): a solid angle dV * (sin H2 - sin H1). UseCaliSystem weights every value
        /// with the cell around it (borders half way to the neighbours), byUsingMeanLuminance
        /// weights the mean of the four corners of every cell between the grid points. 0 without
        /// data.
        /// </summary>
        public static double CalculateFlux(this DUTScanData scan, LuminousFluxComputations computation)
        {
            float[,] data = scan?.Data;
            if (data == null || data.Length == 0)
                return 0;
            int nh = data.GetLength(0), nv = data.GetLength(1);
            double[] h = Angles(scan.ScanArea.Start.HDegree, scan.ScanArea.Stop.HDegree, nh);
            double[] v = Angles(scan.ScanArea.Start.VDegree, scan.ScanArea.Stop.VDegree, nv);
            const double rad = Math.PI / 180.0;
            double flux = 0;
            if (computation == LuminousFluxComputations.byUsingMeanLuminance)
            {
                for (int i = 0; i + 1 < nh; i++)
                    for (int j = 0; j + 1 < nv; j++)
                    {
                        double mean = (data[i, j] + data[i + 1, j] + data[i, j + 1] + data[i + 1, j + 1]) / 4.0;
                        flux += mean * Math.Abs(v[j + 1] - v[j]) * rad * Math.Abs(Math.Sin(h[i + 1] * rad) - Math.Sin(h[i] * rad));
                    }
                return flux;
            }
            for (int i = 0; i < nh; i++)
            {
                double h1 = Border(h, i, -1), h2 = Border(h, i, 1);
                for (int j = 0; j < nv; j++)
                {
                    double dv = Math.Abs(Border(v, j, 1) - Border(v, j, -1)) * rad;
                    flux += data[i, j] * dv * Math.Abs(Math.Sin(h2 * rad) - Math.Sin(h1 * rad));
                }
            }
            return flux;
        }

        private static double[] Angles(double start, double stop, int count)
        {
            var angles = new double[count];
            for (int i = 0; i < count; i++)
                angles[i] = count < 2 ? start : start + i * (stop - start) / (count - 1);
            return angles;
        }

        private static double Border(double[] angles, int index, int side)
        {
            int neighbour = index + side;
            if (neighbour < 0 || neighbour >= angles.Length)
                return angles[index];
            return (angles[index] + angles[neighbour]) / 2;
        }
    }
}
