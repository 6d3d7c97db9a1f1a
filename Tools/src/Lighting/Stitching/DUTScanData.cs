using System;
using Tools.Lighting.Coordinates;

namespace Tools.Lighting.Stitching
{
    /// <summary>
    /// A regular grid of values over a DUT range: <see cref="Data"/>[h, v] with index 0 at
    /// <see cref="ScanArea"/>.Start and the last index at ScanArea.Stop. NaN marks points without
    /// a value.
    /// </summary>
    public class DUTScanData
    {
        public DUTScanData(DUTRange scanArea, float[,] data)
        {
            ScanArea = scanArea;
            Data = data;
        }

        public DUTRange ScanArea { get; private set; }

        public float[,] Data { get; private set; }

        /// <summary>Horizontal angle (degrees) of column index i.</summary>
        internal double HDegreeAt(int i)
        {
            int n = Data.GetLength(0);
            return n < 2 ? ScanArea.Start.HDegree : ScanArea.Start.HDegree + i * (ScanArea.Stop.HDegree - ScanArea.Start.HDegree) / (n - 1);
        }

        /// <summary>Vertical angle (degrees) of row index j.</summary>
        internal double VDegreeAt(int j)
        {
            int n = Data.GetLength(1);
            return n < 2 ? ScanArea.Start.VDegree : ScanArea.Start.VDegree + j * (ScanArea.Stop.VDegree - ScanArea.Start.VDegree) / (n - 1);
        }

        /// <summary>
        /// The same range sampled with <paramref name="hCount"/> × <paramref name="vCount"/> points
        /// by bilinear interpolation; null without data or with a count below 1.
        /// </summary>
        public DUTScanData Resample(int hCount, int vCount)
        {
            if (Data == null || hCount < 1 || vCount < 1)
                return null;
            int nH = Data.GetLength(0);
            int nV = Data.GetLength(1);
            if (nH == 0 || nV == 0)
                return null;
            var result = new float[hCount, vCount];
            for (int i = 0; i < hCount; i++)
            {
                double x = hCount < 2 ? 0 : (double)i * (nH - 1) / (hCount - 1);
                for (int j = 0; j < vCount; j++)
                {
                    double y = vCount < 2 ? 0 : (double)j * (nV - 1) / (vCount - 1);
                    result[i, j] = Bilinear(Data, x, y);
                }
            }
            return new DUTScanData(ScanArea, result);
        }

        /// <summary>Smallest value (NaN ignored) and its position in degrees; NaN if there is none.</summary>
        public float FindMinimum(ref float h, ref float v)
        {
            return FindExtreme(ref h, ref v, (a, b) => a < b);
        }

        /// <summary>Largest value (NaN ignored) and its position in degrees; NaN if there is none.</summary>
        public float FindMaximum(ref float h, ref float v)
        {
            return FindExtreme(ref h, ref v, (a, b) => a > b);
        }

        private float FindExtreme(ref float h, ref float v, Func<float, float, bool> better)
        {
            float best = float.NaN;
            int bestI = -1, bestJ = -1;
            if (Data != null)
            {
                for (int i = 0; i < Data.GetLength(0); i++)
                {
                    for (int j = 0; j < Data.GetLength(1); j++)
                    {
                        float value = Data[i, j];
                        if (float.IsNaN(value))
                            continue;
                        if (bestI < 0 || better(value, best))
                        {
                            best = value;
                            bestI = i;
                            bestJ = j;
                        }
                    }
                }
            }
            if (bestI >= 0)
            {
                h = (float)HDegreeAt(bestI);
                v = (float)VDegreeAt(bestJ);
            }
            return best;
        }

        /// <summary>Bilinear interpolation at the fractional index (x, y) of a [h, v] array.</summary>
        internal static float Bilinear(float[,] data, double x, double y)
        {
            int nH = data.GetLength(0);
            int nV = data.GetLength(1);
            int x0 = System.Math.Min((int)System.Math.Floor(x), nH - 1);
            int y0 = System.Math.Min((int)System.Math.Floor(y), nV - 1);
            int x1 = System.Math.Min(x0 + 1, nH - 1);
            int y1 = System.Math.Min(y0 + 1, nV - 1);
            double fx = x - x0;
            double fy = y - y0;
            double top = data[x0, y0] + (data[x1, y0] - data[x0, y0]) * fx;
            double bottom = data[x0, y1] + (data[x1, y1] - data[x0, y1]) * fx;
            if (fx == 0)
            {
                top = data[x0, y0];
                bottom = data[x0, y1];
            }
            if (fy == 0)
                return (float)top;
            return (float)(top + (bottom - top) * fy);
        }
    }
}
