using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Tools.General.Geometry
{
    /// <summary>
    /// A named polygon of points (x, y). Point tests treat the points as a closed ring, whether or
    /// not the last point repeats the first.
    /// </summary>
    public class Polygon
    {
        private readonly List<PointF> _points = new List<PointF>();
        // Set for the result of Clip: a point is inside only if it is inside all of these.
        private Polygon[] _intersectionOf;

        public Polygon(string name)
        {
            Name = name;
        }

        public Polygon(string name, IEnumerable<PointF> points)
            : this(name)
        {
            if (points != null)
                _points.AddRange(points);
            UpdateBounds();
        }

        public string Name { get; set; }

        public float Left { get; private set; }
        public float Right { get; private set; }
        public float Bottom { get; private set; }
        public float Top { get; private set; }

        public int Count
        {
            get { return _points.Count; }
        }

        /// <summary>True if there are more than two points and the last one repeats the first.</summary>
        public bool Closed
        {
            get { return _points.Count > 2 && _points[0] == _points[_points.Count - 1]; }
        }

        public void Add(float x, float y)
        {
            _points.Add(new PointF(x, y));
        }

        /// <summary>Recomputes the bounding box.</summary>
        public void UpdateBounds()
        {
            if (_points.Count == 0)
            {
                Left = Right = Bottom = Top = 0;
                return;
            }
            Left = _points.Min(p => p.X);
            Right = _points.Max(p => p.X);
            Bottom = _points.Min(p => p.Y);
            Top = _points.Max(p => p.Y);
        }

        /// <summary>
        /// Closes the contour by repeating the first point at the end, if the gap between the last
        /// and the first point is at most <paramref name="maxGap"/>.
        /// </summary>
        public void CloseContour(float maxGap)
        {
            if (_points.Count < 2 || Closed)
                return;
            PointF first = _points[0];
            PointF last = _points[_points.Count - 1];
            double gap = System.Math.Sqrt((double)(first.X - last.X) * (first.X - last.X) + (double)(first.Y - last.Y) * (first.Y - last.Y));
            if (gap <= maxGap)
                _points.Add(first);
        }

        /// <summary>True if the point lies inside the polygon (even-odd rule).</summary>
        public bool Inside(float x, float y)
        {
            if (_intersectionOf != null)
                return _intersectionOf.All(p => p.Inside(x, y));
            List<PointF> ring = PolygonMath.OpenRing(_points);
            if (ring.Count < 3)
                return false;
            if (x < Left || x > Right || y < Bottom || y > Top)
            {
                UpdateBounds();
                if (x < Left || x > Right || y < Bottom || y > Top)
                    return false;
            }
            return PolygonMath.Inside(PolygonMath.RingEdges(ring), x, y);
        }

        /// <summary>True if every point of <paramref name="other"/> lies inside this polygon.</summary>
        public bool Inside(Polygon other)
        {
            if (other == null || other.Count == 0)
                return false;
            return other._points.All(p => Inside(p.X, p.Y));
        }

        /// <summary>
        /// Polygon at the distance <paramref name="distance"/> from this one: every edge is moved
        /// by the distance along its normal (to the right of the edge direction for a positive
        /// distance, which is inwards for a clockwise and outwards for a counter-clockwise polygon,
        /// y axis up) and neighbouring moved edges are joined at their intersection.
        /// </summary>
        public Polygon AequiDist(float distance)
        {
            bool closed = Closed;
            List<PointF> ring = PolygonMath.OpenRing(_points);
            int n = ring.Count;
            var result = new Polygon(Name);
            if (n < 2)
            {
                result._points.AddRange(ring);
                result.UpdateBounds();
                return result;
            }
            for (int i = 0; i < n; i++)
            {
                PointF prev = ring[(i - 1 + n) % n];
                PointF cur = ring[i];
                PointF next = ring[(i + 1) % n];
                PointF moved;
                double[] n1 = RightNormal(prev, cur);
                double[] n2 = RightNormal(cur, next);
                // Offset lines: p = prev + d*n1 + s*(cur - prev), q = cur + d*n2 + t*(next - cur)
                double ax = prev.X + distance * n1[0], ay = prev.Y + distance * n1[1];
                double bx = cur.X + distance * n2[0], by = cur.Y + distance * n2[1];
                double d1x = cur.X - prev.X, d1y = cur.Y - prev.Y;
                double d2x = next.X - cur.X, d2y = next.Y - cur.Y;
                double cross = d1x * d2y - d1y * d2x;
                if (System.Math.Abs(cross) < 1e-12)
                {
                    moved = new PointF((float)(cur.X + distance * n2[0]), (float)(cur.Y + distance * n2[1]));
                }
                else
                {
                    double s = ((bx - ax) * d2y - (by - ay) * d2x) / cross;
                    moved = new PointF((float)(ax + s * d1x), (float)(ay + s * d1y));
                }
                result._points.Add(moved);
            }
            if (closed)
                result._points.Add(result._points[0]);
            result.UpdateBounds();
            return result;
        }

        private static double[] RightNormal(PointF a, PointF b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double length = System.Math.Sqrt(dx * dx + dy * dy);
            if (length == 0)
                return new double[] { 0, 0 };
            return new[] { dy / length, -dx / length };
        }

        /// <summary>
        /// The part of this polygon that also lies inside <paramref name="clip"/>. Point tests on
        /// the result are exact (inside both); its points are this polygon clipped edge by edge
        /// at the clip polygon (exact for a convex clip polygon).
        /// </summary>
        public Polygon Clip(Polygon clip)
        {
            if (clip == null || clip.Count < 3)
                return this;
            List<PointF> ring = PolygonMath.OpenRing(_points);
            List<PointF> clipRing = PolygonMath.OpenRing(clip._points);
            // Orientation of the clip ring decides which side of its edges is inside.
            double area2 = 0;
            for (int i = 0; i < clipRing.Count; i++)
            {
                PointF a = clipRing[i], b = clipRing[(i + 1) % clipRing.Count];
                area2 += (double)a.X * b.Y - (double)b.X * a.Y;
            }
            double sign = area2 >= 0 ? 1 : -1;
            for (int i = 0; i < clipRing.Count && ring.Count > 0; i++)
            {
                PointF a = clipRing[i], b = clipRing[(i + 1) % clipRing.Count];
                ring = PolygonMath.ClipRing(ring, (x, y) => sign * ((b.X - a.X) * (y - a.Y) - (b.Y - a.Y) * (x - a.X)));
            }
            var result = new Polygon(Name, ring);
            result._intersectionOf = new[] { this, clip };
            return result;
        }
    }
}
