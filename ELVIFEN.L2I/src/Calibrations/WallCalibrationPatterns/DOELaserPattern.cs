/*
 * Describes a laser dot grid as a calibration target by its angular layout, in which each cell
 * sits a whole number of Gamma steps from a center cell, horizontally and vertically. From that
 * layout it lazily builds several values: wall coordinates at depth Distance (PhysicalPoints, with
 * PhysicalPoints2D filled in the same pass), the nominal angle of each cell (PointAngles), and the
 * corner points and bounding rectangle derived from them. The grid arrays are built on first read
 * and then reused as is, so width, height, center indices, Gamma and Distance should be set before
 * any of them is read.
 */
using log4net;
using ELVIFEN.GeneralPhotometry;
using ELVIFEN.L2I.Calibrations.WallCalibrationPatterns;
using ELVIFEN.Mathnet;
using ELVIFEN.MVVM;
using ELVIFEN.OpenCVSharp;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Newtonsoft.Json;
using OpenCvSharp;
using System;
using System.Runtime.InteropServices;


namespace ELVIFEN.L2I.Calibrations.WallCalibrationPatterns
{
    public class DOELaserPattern : IWallCalibrationTarget
    {
        /// <summary>
        /// Angular step in degrees between neighbouring grid points; both PhysicalPoints and
        /// PointAngles multiply it by the index offset from the center.
        /// </summary>
        private double _gamma = 2.79;
        /// <summary>
        /// 预设角度精度, 单位度
        /// </summary>
        public double Gamma { get => _gamma; set => _gamma = value; }
        /// <summary>
        /// Depth in metres of the wall plane; every physical point is projected onto the plane Z =
        /// Distance.
        /// </summary>
        private double _distance = 8.994;
        /// <summary>
        /// 预设的测试点所在平面到相机光轴的距离, 单位m
        /// </summary>
        public double Distance { get => _distance; set => _distance = value; }

        private int _patternwidth = 11;
        /// <summary>
        /// 预设测试点矩阵宽度
        /// </summary>
        [JsonProperty]
        public int PatternWidth
        {
            get
            {
                return _patternwidth;
            }

            // Json.NET can still use this private setter because of the JsonProperty attribute;
            // clearing the cached size makes PatternSize rebuild from the new value.
            private set
            {
                _patternwidth = value;
                _patternSize = null;
            }
        }

        private int _patternheight = 11;
        /// <summary>
        /// 预设测试点矩阵高度
        /// </summary>
        [JsonProperty]
        public int PatternHeight
        {
            get
            {
                return _patternheight;
            }

            private set
            {
                _patternheight = value;
                _patternSize = null;
            }
        }

        /// <summary>
        /// A null value means PatternSize must be rebuilt from width and height on its next read.
        /// </summary>
        private Size? _patternSize;
        public Size PatternSize
        {
            get
            {
                if (!_patternSize.HasValue) _patternSize = new Size(PatternWidth, PatternHeight);
                return _patternSize.Value;
            }

        }


        public int PatternCount
        {
            get { return PatternWidth * PatternHeight; }
        }

        /// <summary>
        /// A negative stored value means unset: the getter then takes the middle column,
        /// (PatternWidth - 1) / 2, e.g. 5 for width 11 or 4 for width 10, and caches it.
        /// </summary>
        private int _hCenterIndex = -1;
        /// <summary>
        /// 中心点在PhysicalPoints/PointAngles数组的宽度方向坐标
        /// </summary>
        public int HCenterIndex { get { if (_hCenterIndex < 0) _hCenterIndex = (PatternWidth - 1) / 2; return _hCenterIndex; } set => _hCenterIndex = value; }
        /// <summary>
        /// Same rule as for columns; Math.Floor((PatternHeight - 1) / 2) gives 5 for height 11 and
        /// 4 for height 10.
        /// </summary>
        private int _vCenterIndex = -1;
        /// <summary>
        /// 中心点在PhysicalPoints/PointAngles数组的高度方向坐标
        /// </summary>
        public int VCenterIndex { get { if (_vCenterIndex < 0) _vCenterIndex = (int)Math.Floor((PatternHeight - 1.0) / 2); return _vCenterIndex; } set => _vCenterIndex = value; }

        [JsonIgnore]
        public Point3f[,] _physicalPoints;
        /// <summary>
        /// 测试点物理坐标，单位为m, 以相机坐标系为基准，向右、向下、深度方向.以相机轴线和targetwall的交点为世界坐标系原点，向右为x正方向， 向下为Y正方向，远离相机方向为Z正方向
        /// </summary>
        [JsonIgnore]
        public Point3f[,] PhysicalPoints
        {
            get
            {
                // Both the 3D and the 2D arrays are filled in this single pass, and
                // PhysicalPoints2D relies on that.
                if (_physicalPoints == null)
                {
                    _physicalPoints = new Point3f[PatternWidth, PatternHeight];
                    _physicalPoints2D = new Point2f[PatternWidth, PatternHeight];
                    for (var h = 0; h < PatternWidth; h++)
                    {
                        for (var v = 0; v < PatternHeight; v++)
                        {
                            // x, y and z form a direction turned by the horizontal and vertical
                            // angles, and dividing by z projects it onto the plane at Distance.
                            // With the defaults, h = 6 and v = 5 give an angle of 2.79°, x ≈
                            // 0.04868 and z ≈ 0.99881, so X ≈ 0.04868 · 8.994 / 0.99881 ≈ 0.438 m
                            // and Y = 0.
                            var x = (float)Math.Sin((h - HCenterIndex) * Gamma * (Math.PI / 180));
                            var y = (float)Math.Sin((v - VCenterIndex) * Gamma * (Math.PI / 180));
                            var z = (float)(Math.Cos((v - VCenterIndex) * Gamma * (Math.PI / 180)) * Math.Cos((h - HCenterIndex) * Gamma * (Math.PI / 180)));

                            _physicalPoints2D[h, v] = new Point2f((x * (float)Distance) / z, (y * (float)Distance) / z);

                            // Z is z · Distance / z, so every point lies at depth Distance.
                            _physicalPoints[h, v] = new Point3f(_physicalPoints2D[h, v].X, _physicalPoints2D[h, v].Y, z * (float)Distance / z);
                        }
                    }
                }
                
                return _physicalPoints;
            }
        }

        [JsonIgnore]
        private Point2f[,] _physicalPoints2D;
        [JsonIgnore]
        public Point2f[,] PhysicalPoints2D
        {
            get
            {
                if (_physicalPoints2D == null)
                {
                    // Reading PhysicalPoints fills _physicalPoints2D as a side effect.
                    _ = PhysicalPoints;
                }
                return _physicalPoints2D;
            }
        }

        /// <summary>
        /// 外围角点物理坐标
        /// </summary>
        [JsonIgnore]
        public Point3f[] OuterPhysicalPoints
        {
            get
            {
                // The corners run from first row and first column to first row and last column,
                // then to the last row and last column, then to the last row and first column;
                // with Y pointing down, row 0 is the top edge.
                return new Point3f[] { PhysicalPoints[0, 0], PhysicalPoints[PatternWidth - 1, 0], PhysicalPoints[PatternWidth - 1, PatternHeight - 1], PhysicalPoints[0, PatternHeight - 1] };
            }
        }

        [JsonIgnore]
        public Point2f[] OuterPhysicalPoints2D
        {
            get
            {
                return new Point2f[] { PhysicalPoints2D[0, 0], PhysicalPoints2D[PatternWidth - 1, 0], PhysicalPoints2D[PatternWidth - 1, PatternHeight - 1], PhysicalPoints2D[0, PatternHeight - 1] };
            }
        }

        /// <summary>
        /// 靶标的直角坐标外矩框
        /// </summary>
        [JsonIgnore]
        public Rect2f PhysicalWallRect { get => new Rect2f(OuterPhysicalPoints[0].X, OuterPhysicalPoints[0].Y, Math.Abs(OuterPhysicalPoints[2].X - OuterPhysicalPoints[0].X), Math.Abs(OuterPhysicalPoints[2].Y - OuterPhysicalPoints[0].Y)); }

        /// <summary>
        /// 理论平面坐标系类型
        /// </summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.Objects)]
        public ISystemOfPlanes CoordinateSystem { get => _coordinateSystem; set => _coordinateSystem = value; }
        /// <summary>
        /// Defaults to AAlphaSystem; the property is written with its type name so that
        /// deserialization restores the same ISystemOfPlanes implementation.
        /// </summary>
        private ISystemOfPlanes _coordinateSystem = new AAlphaSystem();


        [JsonIgnore]
        private Point2f[,] _pointAngles;
        [JsonIgnore]
        public Point2f[,] PointAngles
        {
            get
            {
                if (_pointAngles == null)
                {
                    _pointAngles = new Point2f[PatternWidth, PatternHeight];
                    for (var h = 0; h < PatternWidth; h++)
                    {
                        var hdex = h - HCenterIndex;
                        for (var v = 0; v < PatternHeight; v++)
                        {
                            // Nominal angles are Gamma times the index offset, and the vertical
                            // one is negated so rows above the center get positive angles. For
                            // example, h = 7 and v = 3 with center (5, 5) give (5.58, 5.58).
                            var vdex = v - VCenterIndex;
                            // 以理论坐标计算理论角度
                            var thatP = new Point2f((float)(Gamma * hdex), -(float)(Gamma * vdex));
                            _pointAngles[h, v] = thatP;
                        }
                    }
                }
                return _pointAngles;
            }
        }

        public WallCalibrationTargetTypes CalibrationTargetType
        {
            get
            {
                return WallCalibrationTargetTypes.DOELaserPattern;
            }
        }

        public DOELaserPattern()
        {
        }

        public DOELaserPattern(int patternwidth, int patternheight, double gamma, float distance)
        {
            PatternWidth = patternwidth;
            PatternHeight = patternheight;
            Gamma = gamma;
            Distance = distance;
        }

        public DOELaserPattern(int patternwidth, int patternheight, int hcenterindex, int vcenterindex, double gamma, float distance)
        {
            PatternWidth = patternwidth;
            PatternHeight = patternheight;
            // Width and height are assigned first; a negative index passed here falls back to the
            // computed middle on first read.
            HCenterIndex = hcenterindex;
            VCenterIndex = vcenterindex;
            Gamma = gamma;
            Distance = distance;
        }

        /// <summary>
        /// 角度预期精度， 单位度
        /// </summary>
        public double mintol
        {
            get
            {
                return 0.95;
            }
        }
        /// <summary>
        /// These are fixed bounds for interface callers, whereas LORBEVIA9Points makes its own
        /// overridable.
        /// </summary>
        public double maxtol
        {
            get
            {
                return 1.1;
            }
        }
        public int searchblocksize { get => -1; }
    }
}
