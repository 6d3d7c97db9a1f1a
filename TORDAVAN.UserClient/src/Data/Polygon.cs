/*
 * Stores an ordered list of points in a repository container property and converts it into
 * geometry objects. GetPolygon copies the non-null points into a polygon named after this object,
 * and GetPolyline turns each pair of consecutive non-null points into a segment.
 */
using VELNENEX.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using Tools.General.Geometry;
using Tools.Math;

namespace TORDAVAN.UserClient.Data
{
    public class Polygon : VELNENEX.Core.Object
    {
        public static readonly ObjectID _ClassID = new ObjectID("4d4eb5ec-4d16-4690-a7f9-3f07c6374bcb");

        public static readonly Guid _fieldID_Points = new Guid("93a5bf17-ce4c-4534-804c-2a135d30adc6");

        private IContainerValueProperty<Point> _m_prop_Points;
        /// <summary>
        /// Created on first access through _CreateProperty with the field ID; Points exposes this
        /// same container.
        /// </summary>
        public virtual IContainerValueProperty<Point> _prop_Points
        {
            get
            {
                if (this._m_prop_Points == null)
                    this._CreateProperty(Polygon._fieldID_Points, ref this._m_prop_Points);
                return this._m_prop_Points;
            }
            set => this._m_prop_Points = value;
        }

        public IContainerValueProperty<Point> Points { get => this._prop_Points; set => this._prop_Points = value; }

        public Polygon(IComplexProperty parent)
          : base(parent)
        {
        }

        /// <summary>
        /// Null entries are dropped without breaking the outline, and UpdateBounds runs once after
        /// all points are added.
        /// </summary>
        public Tools.General.Geometry.Polygon GetPolygon()
        {
            Tools.General.Geometry.Polygon polygon = new Tools.General.Geometry.Polygon(this.Name);
            foreach (IValueProperty<Point> point in (IEnumerable<IValueProperty<Point>>)this._prop_Points.Value)
            {
                Point p = point.Value;
                if (p != null)
                    polygon.Add(p.X, p.Y);
            }
            polygon.UpdateBounds();
            return polygon;
        }

        /// <summary>
        /// p1 and p2 slide along the list, so n points give n-1 segments, and a null entry breaks
        /// the chain: A, B, null, C, D yields only A-B and C-D. l1 and l2 are PointF structs and
        /// are passed by value, so reusing them leaves earlier segments unchanged.
        /// </summary>
        public Tools.General.Geometry.Polyline GetPolyline()
        {
            Tools.General.Geometry.Polyline polyline = new Tools.General.Geometry.Polyline();
            Point p1 = (Point)null;
            Point p2 = (Point)null;
            PointF l1 = new PointF();
            PointF l2 = new PointF();
            foreach (IValueProperty<Point> point in (IEnumerable<IValueProperty<Point>>)this._prop_Points.Value)
            {
                p1 = p2;
                p2 = point.Value;
                if (p1 != null && p2 != null)
                {
                    l1.X = p1.X;
                    l1.Y = p1.Y;
                    l2.X = p2.X;
                    l2.Y = p2.Y;
                    polyline.Add(l1, l2);
                }
            }
            return polyline;
        }
    }
}
