using System;
using System.Collections.Generic;
using System.Drawing;

namespace Tools.General.Geometry
{
    /// <summary>Shared point-in-polygon and clipping helpers of <see cref="Polygon"/> and <see cref="Polyline"/>.</summary>
    internal static class PolygonMath
    {
        /// <summary>Even-odd rule over the given edges (ray towards +x).</summary>
        public static bool Inside(IEnumerable<KeyValuePair<PointF, PointF>> edges, float x, float y)
        {
            bool inside = false;
            foreach (var edge in edges)
            {
                PointF a = edge.Key;
                PointF b = edge.Value;
                if ((a.Y > y) != (b.Y > y))
                {
                    double xCross = a.X + (double)(y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                    if (x < xCross)
                        inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>Edges of the ring through the points; the closing edge is added.</summary>
        public static IEnumerable<KeyValuePair<PointF, PointF>> RingEdges(IList<PointF> points)
        {
            for (int i = 0; i < points.Count; i++)
                yield return new KeyValuePair<PointF, PointF>(points[i], points[(i + 1) % points.Count]);
        }

        /// <summary>
        /// Sutherland-Hodgman clip of a ring against one half plane given by a keep function
        /// (kept where keep &gt;= 0). The function must be affine in x and y.
        /// </summary>
        public static List<PointF> ClipRing(IList<PointF> ring, Func<double, double, double> keep)
        {
            var result = new List<PointF>();
            int n = ring.Count;
            for (int i = 0; i < n; i++)
            {
                PointF current = ring[i];
                PointF next = ring[(i + 1) % n];
                double fc = keep(current.X, current.Y);
                double fn = keep(next.X, next.Y);
                if (fc >= 0)
                    result.Add(current);
                if ((fc >= 0) != (fn >= 0))
                {
                    double t = fc / (fc - fn);
                    result.Add(new PointF((float)(current.X + t * (next.X - current.X)), (float)(current.Y + t * (next.Y - current.Y))));
                }
            }
            return result;
        }

        /// <summary>The points without a last point that repeats the first.</summary>
        public static List<PointF> OpenRing(IList<PointF> points)
        {
            var ring = new List<PointF>(points);
            if (ring.Count > 1 && ring[0] == ring[ring.Count - 1])
                ring.RemoveAt(ring.Count - 1);
            return ring;
        }
    }
}
