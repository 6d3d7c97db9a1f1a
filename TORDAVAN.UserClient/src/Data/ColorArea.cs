namespace TORDAVAN.UserClient.Data
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    using VELNENEX.Core;


    /// <summary>
    /// Stored colour area: a polygon in the CIE 1931 x,y chromaticity diagram (e.g. the white or
    /// signal-colour limits of a lamp). Colour commands test their measured chromaticity against it.
    /// </summary>
    public class ColorArea : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "c0a7e2d1-5b3f-4e6a-9d84-2f1c3b5a7e01";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public static readonly Guid _fieldID_Corners = new Guid("c0a7e2d1-5b3f-4e6a-9d84-2f1c3b5a7f01");

        private IContainerValueProperty<Point> _m_prop_Corners;

        public ColorArea(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// True when the chromaticity x,y lies inside the polygon of the corners.
        /// </summary>
        public bool _Inside(float x, float y)
        {
            List<PointF> points = new List<PointF>();
            foreach (Point corner in Corners)
            {
                if (corner != null)
                    points.Add(new PointF(corner.X, corner.Y));
            }
            if (points.Count < 3)
                return false;
            return new Tools.General.Geometry.Polygon(Name, points).Inside(x, y);
        }

        /// <summary>
        /// Tests the chromaticity of the tristimulus values X,Y,Z; black (sum 0) is never inside.
        /// </summary>
        public bool _Inside(float X, float Y, float Z)
        {
            float sum = X + Y + Z;
            if (sum <= 0f)
                return false;
            return _Inside(X / sum, Y / sum);
        }

        public virtual IContainerValueProperty<Point> _prop_Corners
        {
            get
            {
                if (_m_prop_Corners == null)
                    _CreateProperty(_fieldID_Corners, ref _m_prop_Corners);
                return _m_prop_Corners;
            }
            set { _m_prop_Corners = value; }
        }

        /// <summary>
        /// The corners of the area in x,y chromaticity coordinates, in polygon order.
        /// </summary>
        public IContainerValueProperty<Point> Corners
        {
            get { return _prop_Corners; }
        }
    }
}
