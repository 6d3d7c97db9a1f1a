/*
 * Holds a repository-backed 3D point whose X, Y and Z live in lazily created value properties,
 * plus a CoordinateString kept in step with them. Once _InitPhase2 has attached the change
 * handler, any change to X, Y or Z reformats CoordinateString and raises OnPositionChanged, and
 * _Synchronize reformats it as well. Rotate turns the coordinates about one axis and writes the
 * result into either a new temporary point or an existing one. Mean and GetAngle are static
 * helpers for midpoints and planar direction.
 */
using log4net;
using VELNENEX.Core;
using System;
using System.ComponentModel;
using Tools.Math;
using Tools.General;

namespace TORDAVAN.UserClient.Data
{
    public class Point3D : VELNENEX.Core.Object
    {
        public const string _ClassIDString = "97e0c1fb-e3a0-4139-9fdc-fbc06ae735c1";
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly ObjectID _ClassID = new ObjectID("97e0c1fb-e3a0-4139-9fdc-fbc06ae735c1");

        public static readonly Guid _fieldID_X = new Guid("7e4117e5-4711-f1ed-0001-000000000001");

        /// <summary>
        /// Each backing field stays null until its getter first runs, and then _CreateProperty
        /// binds it to the matching field ID; the setter replaces it without that lazy step.
        /// </summary>
        private IValueProperty<double> _m_prop_X;
        public virtual IValueProperty<double> _prop_X
        {
            get
            {
                if (this._m_prop_X == null)
                    this._CreateProperty(Point3D._fieldID_X, ref this._m_prop_X);
                return this._m_prop_X;
            }
            set => this._m_prop_X = value;
        }

        /// <summary>
        /// X, Y and Z read and write the property's Value, so every access goes through the lazy
        /// getter above.
        /// </summary>
        public double X { get => this._prop_X.Value; set => this._prop_X.Value = value; }

        public static readonly Guid _fieldID_Y = new Guid("7e4117e5-4711-f1ed-0001-000000000002");

        private IValueProperty<double> _m_prop_Y;
        public virtual IValueProperty<double> _prop_Y
        {
            get
            {
                if (this._m_prop_Y == null)
                    this._CreateProperty(Point3D._fieldID_Y, ref this._m_prop_Y);
                return this._m_prop_Y;
            }
            set => this._m_prop_Y = value;
        }

        public double Y { get => this._prop_Y.Value; set => this._prop_Y.Value = value; }

        public static readonly Guid _fieldID_Z = new Guid("b11f46b5-32ee-44a6-8dc8-bf3fc716edff");

        private IValueProperty<double> _m_prop_Z;
        public virtual IValueProperty<double> _prop_Z
        {
            get
            {
                if (this._m_prop_Z == null)
                    this._CreateProperty(Point3D._fieldID_Z, ref this._m_prop_Z);
                return this._m_prop_Z;
            }
            set => this._m_prop_Z = value;
        }

        public double Z { get => this._prop_Z.Value; set => this._prop_Z.Value = value; }

        public static readonly Guid _fieldID_CoordinateString = new Guid("fade193d-c91b-4444-9a67-0983ca04f1b3");
        private IValueProperty<string> _m_prop_CoordinateString;
        public virtual IValueProperty<string> _prop_CoordinateString
        {
            get
            {
                if (this._m_prop_CoordinateString == null)
                    this._CreateProperty(Point3D._fieldID_CoordinateString, ref this._m_prop_CoordinateString);
                return this._m_prop_CoordinateString;
            }
            set => this._m_prop_CoordinateString = value;
        }

        public string CoordinateString { get => this._prop_CoordinateString.Value; set => this._prop_CoordinateString.Value = value; }

        public Point3D(IComplexProperty parent) : base(parent)
        {
        }

        /// <summary>
        /// The handler is attached before base initialisation runs, so any coordinate change raised
        /// from then on reaches Point3D_PropertyChanged.
        /// </summary>
        public override void _InitPhase2()
        {
            this.PropertyChanged += new PropertyChangedEventHandler(Point3D_PropertyChanged);
            base._InitPhase2();
        }

        public override void _Synchronize()
        {
            RefreshCoordinateString();
            base._Synchronize();
        }

        /// <summary>
        /// Writes only the coordinates that differ, so an unchanged axis is never assigned and its
        /// setter raises nothing; for example, SetXYZ(1, 2, 3) on (1, 5, 3) assigns only Y.
        /// </summary>
        public void SetXYZ(double x, double y, double z)
        {
            if (X != x)
                X = x;
            if (Y != y)
                Y = y;
            if (Z != z)
                Z = z;
        }

        public event EventHandler OnPositionChanged;

        /// <summary>
        /// Names other than X, Y and Z are ignored. Exceptions from the refresh or from
        /// OnPositionChanged subscribers are logged and not rethrown, so one failing subscriber
        /// does not stop the property change.
        /// </summary>
        private void Point3D_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "X" || e.PropertyName == "Y" || e.PropertyName == "Z")
                {
                    RefreshCoordinateString();
                    OnPositionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
        }

        public void RefreshCoordinateString()
        {
            try
            {

                string strCoordinates = GetCoordinateString();
                // Assigns only when the text differs, which avoids a redundant property write.
                if (CoordinateString != strCoordinates)
                    CoordinateString = strCoordinates;
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
        }

        public string GetCoordinateString()
        {
            // Each value is fixed to three decimals in the current culture; for example, (1.5, -2,
            // 0.12345) gives '1.500 | -2.000 | 0.123'.
            string strCoordinates = X.ToString("f3") + " | " + Y.ToString("f3") + " | " + Z.ToString("f3");
            return strCoordinates;
        }

        /// <summary>
        /// Reads this point's coordinates and writes the rotated ones into the returned point, so
        /// this point keeps its values unless positionID refers to it. A null positionID creates a
        /// new point in the local temporary repository; otherwise the existing point is looked up.
        /// </summary>
        public Point3D Rotate(Axis axis, double angle_degrees, ObjectID positionID, IRepository repository)
        {
            // Converts degrees to radians: 90 becomes 2π·90/360 = π/2.
            double angle_rad = (2.0 * Math.PI * angle_degrees) / 360.0;

            // The identity matrix stays in use when axis is none of X, Y or Z, so the result then
            // equals the input.
            double[,] RMatrix = new double[3, 3] {
                                    { 1, 0, 0 },
                                    { 0, 1, 0 },
                                    { 0, 0, 1 }
            };

            switch (axis)
            {
                case (Axis.X):
                    RMatrix = BuildRxRad(angle_rad);
                    break;
                case (Axis.Y):
                    RMatrix = BuildRyRad(angle_rad);
                    break;
                case (Axis.Z):
                    RMatrix = BuildRzRad(angle_rad);
                    break;
            }

            // Multiplies the matrix by the column vector. With axis Z and 90 degrees, (1, 0, 0)
            // gives x_rot = cos ≈ 0 and y_rot = sin = 1, so X turns toward Y.
            double x_rot = X * RMatrix[0, 0] + Y * RMatrix[0, 1] + Z * RMatrix[0, 2];
            double y_rot = X * RMatrix[1, 0] + Y * RMatrix[1, 1] + Z * RMatrix[1, 2];
            double z_rot = X * RMatrix[2, 0] + Y * RMatrix[2, 1] + Z * RMatrix[2, 2];

            Point3D retPoint = null;

            if (positionID.IsNull())
            {
                retPoint = repository.LocalTempRepository.Create<Point3D>(_ClassID);
                positionID = retPoint.ObjectID;
            }
            else
            {
                retPoint = repository.TryGet<Point3D>(positionID);
            }

            retPoint.SetXYZ(x_rot, y_rot, z_rot);

            return retPoint;
        }

        /// <summary>
        /// Keeps X and turns Y toward Z for a positive angle: at 90 degrees, (0, 1, 0) becomes (0,
        /// 0, 1).
        /// </summary>
        private static double[,] BuildRxRad(double rad)
        {
            return new double[3, 3] {
                                    { 1, 0, 0 },
                                    { 0, Math.Cos(rad), -Math.Sin(rad) },
                                    { 0, Math.Sin(rad), Math.Cos(rad) }
            };
        }

        /// <summary>
        /// Turns Z toward X for a positive angle: at 90 degrees, (0, 0, 1) becomes (1, 0, 0).
        /// </summary>
        private static double[,] BuildRyRad(double rad)
        {
            return new double[3, 3] {
                                    { Math.Cos(rad), 0, Math.Sin(rad) },
                                    { 0, 1, 0 },
                                    { -Math.Sin(rad), 0, Math.Cos(rad) }
            };
        }

        private static double[,] BuildRzRad(double rad)
        {
            return new double[3, 3] {
                                    { Math.Cos(rad), -Math.Sin(rad), 0 },
                                    { Math.Sin(rad), Math.Cos(rad), 0 },
                                    { 0, 0, 1 }
            };
        }

        /// <summary>
        /// Returns false when any coordinate property is empty, or when all three values are
        /// exactly zero, so the origin counts as not set. A single nonzero axis, such as (0, 0,
        /// 0.001), makes it true.
        /// </summary>
        public bool NotNull
        {
            get
            {
                if (_prop_X.IsEmpty || _prop_Y.IsEmpty || _prop_Z.IsEmpty)
                    return false;

                if (X == 0 && Y == 0 && Z == 0)
                    return false;

                return true;
            }
        }
        /// <summary>
        /// Uses only the first two elements of each array and returns the direction from p1 to p2
        /// in degrees, from -180 to 180. For p1 (0, 0) and p2 (1, 1), Atan2 gives π/4, which is 45.
        /// </summary>
        internal static double GetAngle(double[] p1, double[] p2)
        {
            double diffX = p2[0] - p1[0];
            double diffY = p2[1] - p1[1];
            double radians = Math.Atan2(diffY, diffX);
            double angle = 180 / Math.PI * radians;
            return angle;
        }

        /// <summary>
        /// Returns the midpoint of the two points, created in left's repository; for example, (0,
        /// 0, 0) and (2, 4, 6) give (1, 2, 3).
        /// </summary>
        internal static Point3D Mean(Point3D left, Point3D right)
        {
            double meanX = (left.X + right.X) / 2;
            double meanY = (left.Y + right.Y) / 2;
            double meanZ = (left.Z + right.Z) / 2;
            var point = left._Repository.create<Point3D>(Point3D._ClassID, false);
            point.X = meanX;
            point.Y = meanY;
            point.Z = meanZ;
            return point;
        }

        /// <summary>
        /// Uses default number formatting, unlike the three-decimal CoordinateString.
        /// </summary>
        public override string ToString()
        {
            return $"X={X}; Y={Y}; Z={Z}";
        }
    }
}
