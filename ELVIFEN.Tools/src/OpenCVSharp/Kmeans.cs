using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;

namespace ELVIFEN.OpenCVSharp
{
    /// <summary>
    /// k-means clustering (OpenCV) of pixel positions and of scalar values.
    /// </summary>
    public static class Kmeans
    {
        /// <summary>
        /// Clusters pixel positions into k groups (k-means++ start, 3 attempts). Returns the
        /// compactness (sum of squared distances to the centres); centers get the cluster centres.
        /// With debug the centres are drawn on the image and written to the temp folder.
        /// </summary>
        public static double KMeans(Mat image, Point[] pixels, int k, TermCriteria criteria, out List<Point2f> centers, bool debug)
        {
            using (var samples = new Mat(pixels.Length, 2, MatType.CV_32FC1))
            using (var labels = new Mat())
            using (var centermat = new Mat())
            {
                var indexer = samples.GetGenericIndexer<float>();
                for (int i = 0; i < pixels.Length; i++)
                {
                    indexer[i, 0] = pixels[i].X;
                    indexer[i, 1] = pixels[i].Y;
                }
                double compactness = Cv2.Kmeans(samples, k, labels, criteria, 3, KMeansFlags.PpCenters, centermat);
                centers = new List<Point2f>();
                int rows = centermat.Rows;
                for (int i = 0; i < rows; i++)
                    centers.Add(new Point2f(centermat.At<float>(i, 0), centermat.At<float>(i, 1)));
                if (debug)
                {
                    using (var marked = image.ToColorByteImage(1.0 / 3.0, true))
                    {
                        foreach (var c in centers)
                            marked.DrawCross(c, 20, Scalar.Red, 1);
                        marked.SaveImage(System.IO.Path.Combine(System.IO.Path.GetTempPath() + "VeLAS", string.Format("KMeans{0}.png", k)));
                    }
                }
                return compactness;
            }
        }

        /// <summary>
        /// Clusters values into k groups; the groups come ordered by their mean, ascending.
        /// </summary>
        public static List<float>[] KMeansClustered(float[] values, int k)
        {
            var labels = values.KMeansIndizes(k);
            return Enumerable.Range(0, k)
                .Select(c => values.Where((v, i) => labels[i] == c).ToList())
                .Where(g => g.Count > 0)
                .OrderBy(g => g.Average())
                .ToArray();
        }

        /// <summary>
        /// Cluster index (0..k-1) of every value.
        /// </summary>
        public static int[] KMeansIndizes(this float[] values, int k)
        {
            using (var samples = new Mat(values.Length, 1, MatType.CV_32FC1))
            using (var labels = new Mat())
            using (var centers = new Mat())
            {
                var indexer = samples.GetGenericIndexer<float>();
                for (int i = 0; i < values.Length; i++)
                    indexer[i, 0] = values[i];
                Cv2.Kmeans(samples, k, labels, new TermCriteria(CriteriaTypes.Count | CriteriaTypes.Eps, 100, 1e-6), 5, KMeansFlags.PpCenters, centers);
                labels.GetArray(out int[] result);
                return result;
            }
        }
    }
}
