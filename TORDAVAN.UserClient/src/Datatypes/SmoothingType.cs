using System.Collections.Generic;
using VELNENEX.Core;
using TORDAVAN.UserClient.Data.Blocks;

namespace TORDAVAN.UserClient.Datatypes
{
    /// <summary>
    /// Identifiers of the smoothing applied to a scan before a gradient is searched: none, or a
    /// centred moving average over 3, 5 or 7 points.
    /// </summary>
    public class SmoothingType : Singleton
    {
        public const string _ClassIDString = "6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b1f08";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public static readonly ObjectID None = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2400");
        public static readonly ObjectID Average3 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2403");
        public static readonly ObjectID Average5 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2405");
        public static readonly ObjectID Average7 = new ObjectID("6c2e9a41-0b7d-4f3e-8a15-3d9c7e2b2407");

        // CONSTRUCTION
        public SmoothingType(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// The scan smoothed as smoothType says; None or an unknown ID give the scan itself. At the
        /// ends the average window is cut to the points that exist. A null scan gives null.
        /// </summary>
        public static ScanData GetSmoothed(ObjectID smoothType, ScanData scan)
        {
            if (scan == null)
                return null;
            int half;
            if (smoothType.Equals(Average3)) half = 1;
            else if (smoothType.Equals(Average5)) half = 2;
            else if (smoothType.Equals(Average7)) half = 3;
            else return scan;

            int n = scan.Length;
            float[] values = new float[n];
            for (int i = 0; i < n; i++)
            {
                float sum = 0f;
                int count = 0;
                for (int k = System.Math.Max(0, i - half); k <= System.Math.Min(n - 1, i + half); k++)
                {
                    sum += scan[k];
                    count++;
                }
                values[i] = sum / count;
            }
            ScanData smoothed = new ScanData(scan.From, scan.To, scan.At, scan.Step, scan.IsVertical, scan.Distance, scan.Unit);
            smoothed.Set(values);
            return smoothed;
        }
    }
}
