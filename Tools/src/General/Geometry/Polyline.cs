using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Tools.General.Geometry
{
    /// <summary>
    /// A set of line segments, normally chained to an outline. The outline can be cut down by
    /// linear limits (<see cref="Cut"/>) and tested for points inside it.
    /// </summary>
    public class Polyline
    {
        private readonly List<StraightLineF> _segments = new List<StraightLineF>();

        public float Left { get; private set; }
        public float Right { get; private set; }
        public float Bottom { get; private set; }
        public float Top { get; private set; }

        public int Count
        {
            get { return _segments.Count; }
        }

        public void Add(PointF p1, PointF p2)
        {
            _segments.Add(new StraightLineF(p1, p2));
        }

        public void Add(StraightLineF segment)
        {
            _segments.Add(segment);
        }

        public void Clear()
        {
            _segments.Clear();
            Left = Right = Bottom = Top = 0;
        }

        /// <summary>Recomputes the bounding box of all segment end points.</summary>
        public void UpdateBounds()
        {
            if (_segments.Count == 0)
            {
                Left = Right = Bottom = Top = 0;
                return;
            }
            var points = _segments.SelectMany(s => new[] { s.P1, s.P2 }).ToArray();
            Left = points.Min(p => p.X);
            Right = points.Max(p => p.X);
            Bottom = points.Min(p => p.Y);
            Top = points.Max(p => p.Y);
        }

        /// <summary>
        /// Cuts the outline (the chain of segment start points, closed) by the limit and keeps only
        /// the part on the side the limit keeps. A segment (not a limit) cuts nothing.
        /// </summary>
        public void Cut(StraightLineF limit)
        {
            if (limit == null || !limit.IsLimit || _segments.Count == 0)
                return;
            List<PointF> ring = _segments.Select(s => s.P1).ToList();
            List<PointF> clipped = PolygonMath.ClipRing(ring, limit.Keep);
            _segments.Clear();
            for (int i = 0; i < clipped.Count; i++)
                _segments.Add(new StraightLineF(clipped[i], clipped[(i + 1) % clipped.Count]));
            UpdateBounds();
        }

        /// <summary>True if the point lies inside the closed outline (even-odd rule).</summary>
        public bool _Inside(float x, float y)
        {
            if (_segments.Count < 3)
                return false;
            return PolygonMath.Inside(_segments.Select(s => new KeyValuePair<PointF, PointF>(s.P1, s.P2)), x, y);
        }

        /// <summary>The start points of the segments in order, followed by the end point of the last one.</summary>
        public PointF[] _ToPoints()
        {
            if (_segments.Count == 0)
                return new PointF[0];
            var points = _segments.Select(s => s.P1).ToList();
            points.Add(_segments[_segments.Count - 1].P2);
            return points.ToArray();
        }
    }
}
