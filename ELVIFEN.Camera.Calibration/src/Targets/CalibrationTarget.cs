/*
 * Abstract description of a calibration pattern: its size in elements, the spacing between
 * elements, and the physical point coordinates that subclasses generate. The 3D list and grid are
 * built by the subclass on first read and cached, and the 2D points are derived from the cached 3D
 * list. Once built, each cached array is returned as is on later reads.
 */
using OpenCvSharp;

namespace ELVIFEN.Camera.Calibration.Targets
{
    public abstract class CalibrationTarget
    {
        #region Fields
        Point3f[] _physicalPoints;
        Point3f[,] _physicalPointsGrid;
        Point2f[] _physicalPoints2D;
        /// <summary>
        /// Default pattern of 8 by 6 elements. The width and height properties read and write
        /// through PatternSize.
        /// </summary>
        Size _patternSize = new Size(8, 6);
        /// <summary>
        /// Spacing between neighbouring elements, in mm.
        /// </summary>
        float _elementDistance = 25.4f;
        /// <summary>
        /// Volatile, so a Detecting flag set on one thread is read fresh on another.
        /// </summary>
        volatile bool _detecting = false;
        #endregion

        #region Methods
        #region Public
        public abstract Point3f[] GeneratePhysicalPoints();
        public abstract Point3f[,] GeneratePhysicalPointsGrid();
        #endregion
        #endregion

        #region Props
        public virtual Size PatternSize
        {
            get
            {
                return _patternSize;
            }
            set
            {
                if (_patternSize != value)
                {
                    _patternSize = value;
                }
            }
        }
        public virtual CalibrationTargetTypes CalibrationTargetType
        {
            get
            {
                // The base class always reports a chessboard; subclasses may override this.
                return CalibrationTargetTypes.Chessboard;
            }
        }
        public virtual int PatternWidth
        {
            get
            {
                return PatternSize.Width;
            }
            set
            {
                // Builds a new Size that keeps the current height and goes through the virtual
                // PatternSize setter, so overrides see the change. For example, 8x6 with
                // PatternWidth = 9 gives 9x6.
                PatternSize = new Size(value, PatternHeight);
            }
        }
        public virtual int PatternHeight
        {
            get
            {
                return PatternSize.Height;
            }
            set
            {
                PatternSize = new Size(PatternWidth, value);
            }
        }

        /// <summary>
        /// in mm
        /// </summary>
        public virtual float ElementDistance 
        {
            get { return _elementDistance; }
            set { _elementDistance = value; }
        }

        public Point3f[] PhysicalPoints {
            get
            {
                // The subclass generator runs only on the first read; later reads return the same
                // array.
                if (_physicalPoints == null) {
                    _physicalPoints = GeneratePhysicalPoints();
                }
                return _physicalPoints;
            }
            private set { _physicalPoints = value; }
        }
        public Point3f[,] PhysicalPointsGrid
        {
            get
            {
                if (_physicalPointsGrid == null)
                {
                    _physicalPointsGrid = GeneratePhysicalPointsGrid();
                }
                return _physicalPointsGrid;
            }
            private set { _physicalPointsGrid = value; }
        }
        public Point2f[] PhysicalPoints2D
        {
            get
            {
                if (_physicalPoints2D == null)
                {
                    // Derived from PhysicalPoints, so this read also triggers the 3D generation if
                    // it has not run yet.
                    _physicalPoints2D = GeneratePhysicalPoints2D();
                }
                return _physicalPoints2D;
            }
        }
        public Point2f[] GeneratePhysicalPoints2D()
        {
            Point2f[] result = new Point2f[PhysicalPoints.Length];
            for (int i = 0; i < PhysicalPoints.Length; i++)
            {
                // Drops Z, so (25.4, 50.8, 0) becomes (25.4, 50.8).
                result[i] = new Point2f(PhysicalPoints[i].X, PhysicalPoints[i].Y);
            }
            return result;
        }
        public virtual bool Detecting
        {
            get { return _detecting; }
            set { _detecting = value; }
        }
        #endregion
    }
}
