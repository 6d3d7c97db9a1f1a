using System;
using System.Linq;

using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Data.Blocks;

using VELNENEX.Core;

using VELNENEX.Reports;

using log4net;

using System.Reflection;
using TORDAVAN.UserClient.Commands;
using System.Drawing;

namespace TORDAVAN.UserClient.ICAO {
    #region ==========  IT_GV - Gridtable  ==========

    /// <summary>
    /// Makes the final table for max hotspot test.
    /// It includes:
    /// - the borders and steps
    /// - cell criteria
    /// </summary>
    public class GridTable : ReportData {

        #region ==========  Log  ==========

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region ==========  ClassID  ==========

        /// <summary>
        /// Public class ID
        /// </summary>
        public new static readonly ObjectID _ClassID = new ObjectID("ed48928e-4063-4251-98ae-63c200c6680d");

        /// <summary>
        /// Public class ID as string
        /// </summary>
        public new const string _ClassIDString = "ed48928e-4063-4251-98ae-63c200c6680d";

        #endregion

        #region ==========  Members  ==========

        /// <summary>
        /// all cells of the grid table. 
        /// </summary>
        public Cell[] Cells;

        /// <summary>
        /// lower horizontal limit in mm from the center
        /// </summary>
        public float Xlow { get; private set; }

        /// <summary>
        /// upper horizontal limit in mm from the center
        /// </summary>
        public float Xupp { get; private set; }

        /// <summary>
        /// lower vertical limit in mm from the center
        /// </summary>
        public float Ylow { get; private set; }

        /// <summary>
        /// upper vertical limit in mm from the center
        /// </summary>
        public float Yupp { get; private set; }

        /// <summary>
        /// horizontal distanz in mm between cells
        /// </summary>
        public float Xstep { get; private set; }

        /// <summary>
        /// vertical distanz in mm between cells
        /// </summary>
        public float Ystep { get; private set; }

        /// <summary>
        /// the number of all cells in horizontal direction
        /// </summary>
        public int Xcount { get; private set; } = 0;

        /// <summary>
        /// the number of all cells in vertical direction
        /// </summary>
        public int Ycount { get; private set; } = 0;

        #endregion

        #region ==========  constructors  ==========

        public GridTable(IComplexProperty parent) : base(parent) {
        }

        #endregion

        #region ==========  Methods  ==========


        /// <summary>
        /// Builds the grid from the stored measurement or area referenced by Data. Returns false,
        /// leaving the grid unchanged or partly set, when the object, the test area or its grid
        /// data cannot be resolved, when a step is below 1e-6 mm, or when either axis would need
        /// more than 99 cells.
        /// </summary>
        public bool PrepairFunctions() {
            Area testArea = null;
            // Data may reference either a Measurement or an Area directly; both paths end with a
            // test area.
            IObjectProperty iGT = _Repository.TryGetObject(Data);
            if (iGT == null) { return false; }

            // Offsets stay zero when the object is a plain Area or the measurement has no offset
            // position, so the grid data is then used unshifted.
            float globalOffsetX = 0f, globalOffsetY = 0f;
            Measurement m = iGT.ObjectValue as Measurement;
            if (m != null) {
                IObjectProperty iTestCase = _Repository.TryGetObject(m.Program);
                testArea = iTestCase?.ObjectValue as Area;
                // CH is taken as the horizontal and GV as the vertical offset of the measurement.
                Position offset = (_Repository.tryGetObject(m.Offset)?.ObjectValue) as Position;
                if (offset != null) {
                    globalOffsetX = offset.CH;
                    globalOffsetY = offset.GV;
                }
            } else {
                testArea = iGT.ObjectValue as Area;
            }
            // A measurement whose program does not resolve to an Area ends here as well.
            if (testArea == null) { return false; }

            // The test area's stored block is unpacked with its scope; any block that is not grid
            // data aborts the build.
            GridData GD = BlockData.TryUnpack(testArea.Data, testArea.Scope) as GridData;
            if (GD == null) { return false; }

            // The offset must be applied before the functions fill cells, because Fill reads its
            // values from this grid data.
            GD.SetLocalOffset(globalOffsetX, globalOffsetY);

            //PREPARE REGION
            foreach (ObjectID fID in Functions) {
                MinMaxFunction mmF = _Repository.tryGet<MinMaxFunction>(fID);
                if (mmF != null) {
                    // Regions are built in stored order and use HStep and VStep for their border
                    // width, so this loop must run before the fill loop below.
                    mmF.PrepareRegion(this);
                }
            }

            //Now fill GridTable
            Xlow = Math.Min(HLower, HUpper);
            // Min and Max let the lower and upper limits be entered in either order; the grid
            // always runs from Xlow up to Xupp.
            Xupp = Math.Max(HLower, HUpper);
            Xstep = Math.Abs(HStep);
            // A zero or near-zero step would make the cell count divide by zero or explode.
            if (Xstep < 1e-6f) { return false; }
            // The count includes both end points and truncates a partial last step. Example: Xlow
            // -10, Xupp 10, Xstep 3 gives 20/3 = 6.67, truncated to 6, plus 1 = 7 columns at -10,
            // -7, ... 8.
            Xcount = (int)Math.Abs((Xupp - Xlow) / Xstep) + 1;
            // At most 99 cells per axis, so the table holds at most 99 x 99 = 9801 cells.
            if (99 < Xcount) { return false; }

            Ylow = Math.Min(VLower, VUpper);
            Yupp = Math.Max(VLower, VUpper);
            Ystep = Math.Abs(VStep);
            if (Ystep < 1e-6f) { return false; }
            Ycount = (int)Math.Abs((Yupp - Ylow) / Ystep) + 1;
            if (99 < Ycount) { return false; }

            // Cells is one flat array of Xcount * Ycount entries; its index layout is whatever the
            // Fill overrides use.
            int cellCount = Xcount * Ycount;
            Cells = new Cell[cellCount];
            for (int i = 0; i < cellCount; i++) {
                // Every cell starts as null; a cell no function writes stays null and readers must
                // allow for it.
                Cells[i] = null;
            }

            //FILL GRID
            foreach (ObjectID fID in Functions.Reverse()) {
                GridTableFunction gtf = _Repository.tryGet<GridTableFunction>(fID);
                if (gtf != null) {
                    // Fill receives the array by ref and may replace it as well as its entries.
                    gtf.Fill(GD, ref Cells, Xcount, Ycount, Xlow, Xupp, Xstep, Ylow, Yupp, Ystep);
                }
            }

            return true;
        }

        /// <summary>
        /// Get the outer polygon form the MinMaxFunction , return null if not found. Remember to close it.
        /// </summary>
        public PointF[] GetOuterPolygon() {
            // Only the first function in the list that resolves to a MinMaxFunction supplies the
            // outline; later ones are ignored.
            foreach (ObjectID fID in Functions) {
                MinMaxFunction mmF = _Repository.TryGet<MinMaxFunction>(fID);
                if (mmF != null) {
                    return mmF.GetOuterPolygon();
                }
            }
            // Null when no MinMaxFunction is listed or resolvable.
            return null;
        }
        #endregion




        #region ========  Subclass: Cell  ========

        /// <summary>
        /// Final situation of one cell of the grid table
        /// </summary>
        public class Cell {
            /// <summary>
            /// Value and Color are public fields written directly by the grid functions.
            /// </summary>
            public float Value;
            public Color Color;

            public Cell(float value, Color color) {
                Value = value;
                Color = color;
            }
        }

        #endregion


        #region ========  Properties and field IDs  ========

        #region Field ID: HLower

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_HLower = new Guid("e966ffbc-4f5f-4229-89a4-7662c51b6c40");

        #region Property: _prop_HLower

        private IValueProperty<float> _m_prop_HLower = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<float> _prop_HLower {
            get {
                if (_m_prop_HLower == null) {
                    _CreateProperty(_fieldID_HLower, ref _m_prop_HLower);
                }
                return _m_prop_HLower;
            }
            set { _m_prop_HLower = value; }
        }

        /// <summary>
        /// lower horizontal limit in mm from the center
        /// </summary>
        /// <!-- subobject type of array element: Value -->
        public float HLower {
            get { return _prop_HLower.Value; }
            set { _prop_HLower.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: HUpper

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_HUpper = new Guid("d267d806-bd8c-4fcf-bf77-23aec49c99f1");

        #region Property: _prop_HUpper

        private IValueProperty<float> _m_prop_HUpper = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<float> _prop_HUpper {
            get {
                if (_m_prop_HUpper == null) {
                    _CreateProperty(_fieldID_HUpper, ref _m_prop_HUpper);
                }
                return _m_prop_HUpper;
            }
            set { _m_prop_HUpper = value; }
        }

        /// <summary>
        /// upper horizontal limit in mm from the center
        /// </summary>
        /// <!-- subobject type of array element: Value -->
        public float HUpper {
            get { return _prop_HUpper.Value; }
            set { _prop_HUpper.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: HStep

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_HStep = new Guid("e03b9b0e-9ba8-40e9-9085-ea4431361be8");

        #region Property: _prop_HStep

        private IValueProperty<float> _m_prop_HStep = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<float> _prop_HStep {
            get {
                if (_m_prop_HStep == null) {
                    _CreateProperty(_fieldID_HStep, ref _m_prop_HStep);
                }
                return _m_prop_HStep;
            }
            set { _m_prop_HStep = value; }
        }

        /// <summary>
        /// horizontal distanz in mm between cells
        /// </summary>
        /// <!-- subobject type of array element: Value -->
        public float HStep {
            get { return _prop_HStep.Value; }
            set { _prop_HStep.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: VLower

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_VLower = new Guid("d2549a05-32d2-45f4-978b-d7508df35a49");

        #region Property: _prop_VLower

        private IValueProperty<float> _m_prop_VLower = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<float> _prop_VLower {
            get {
                if (_m_prop_VLower == null) {
                    _CreateProperty(_fieldID_VLower, ref _m_prop_VLower);
                }
                return _m_prop_VLower;
            }
            set { _m_prop_VLower = value; }
        }

        /// <summary>
        /// lower vertical limit in mm from the center
        /// </summary>
        /// <!-- subobject type of array element: Value -->
        public float VLower {
            get { return _prop_VLower.Value; }
            set { _prop_VLower.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: VUpper

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_VUpper = new Guid("98d43d78-7468-4782-9f7e-38e7740235bf");

        #region Property: _prop_VUpper

        private IValueProperty<float> _m_prop_VUpper = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<float> _prop_VUpper {
            get {
                if (_m_prop_VUpper == null) {
                    _CreateProperty(_fieldID_VUpper, ref _m_prop_VUpper);
                }
                return _m_prop_VUpper;
            }
            set { _m_prop_VUpper = value; }
        }

        /// <summary>
        /// upper vertical limit in mm from the center
        /// </summary>
        /// <!-- subobject type of array element: Value -->
        public float VUpper {
            get { return _prop_VUpper.Value; }
            set { _prop_VUpper.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: VStep

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_VStep = new Guid("ed008d0a-cfbf-4cd9-8a0f-d1bf32ba0ceb");

        #region Property: _prop_VStep

        private IValueProperty<float> _m_prop_VStep = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<float> _prop_VStep {
            get {
                if (_m_prop_VStep == null) {
                    _CreateProperty(_fieldID_VStep, ref _m_prop_VStep);
                }
                return _m_prop_VStep;
            }
            set { _m_prop_VStep = value; }
        }

        /// <summary>
        /// vertical distanz in mm between cells
        /// </summary>
        /// <!-- subobject type of array element: Value -->
        public float VStep {
            get { return _prop_VStep.Value; }
            set { _prop_VStep.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: Direction

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_Direction = new Guid("3382e664-e4ab-469b-bb0a-dbfae20ade98");

        #region Property: _prop_Direction

        private IValueProperty<ObjectID> _m_prop_Direction = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Direction {
            get {
                if (_m_prop_Direction == null) {
                    _CreateProperty(_fieldID_Direction, ref _m_prop_Direction);
                }
                return _m_prop_Direction;
            }
            set { _m_prop_Direction = value; }
        }

        /// <summary>
        /// _ClassID of value type CriteriaValue
        /// </summary>
        public ObjectID Direction {
            get { return _prop_Direction.Value; }
            set { _prop_Direction.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: Orientation

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_Orientation = new Guid("e9ca29f5-3ee5-41a9-8faf-3fc6e03ec6be");

        #region Property: _prop_Orientation

        private IValueProperty<ObjectID> _m_prop_Orientation = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Orientation {
            get {
                if (_m_prop_Orientation == null) {
                    _CreateProperty(_fieldID_Orientation, ref _m_prop_Orientation);
                }
                return _m_prop_Orientation;
            }
            set { _m_prop_Orientation = value; }
        }

        /// <summary>
        /// _ClassID of value type CriteriaValue
        /// </summary>
        public ObjectID Orientation {
            get { return _prop_Orientation.Value; }
            set { _prop_Orientation.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: MedianLimit

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_MedianLimit = new Guid("980d18b9-93e4-4ce6-885e-f2177cb7ce9f");

        #region Property: _prop_MedianLimit

        private IValueProperty<float> _m_prop_MedianLimit = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<float> _prop_MedianLimit {
            get {
                if (_m_prop_MedianLimit == null) {
                    _CreateProperty(_fieldID_MedianLimit, ref _m_prop_MedianLimit);
                }
                return _m_prop_MedianLimit;
            }
            set { _m_prop_MedianLimit = value; }
        }

        /// <!-- subobject type of array element: Value -->
        public float MedianLimit {
            get { return _prop_MedianLimit.Value; }
            set { _prop_MedianLimit.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: MinimumLimit

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_MinimumLimit = new Guid("2c0444d5-f60c-4cb8-94ba-d5fb3e23ed53");

        #region Property: _prop_MinimumLimit

        private IValueProperty<float> _m_prop_MinimumLimit = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<float> _prop_MinimumLimit {
            get {
                if (_m_prop_MinimumLimit == null) {
                    _CreateProperty(_fieldID_MinimumLimit, ref _m_prop_MinimumLimit);
                }
                return _m_prop_MinimumLimit;
            }
            set { _m_prop_MinimumLimit = value; }
        }

        /// <!-- subobject type of array element: Value -->
        public float MinimumLimit {
            get { return _prop_MinimumLimit.Value; }
            set { _prop_MinimumLimit.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: Unit

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_Unit = new Guid("e74aa009-9e2a-4fc4-b3d0-efcbb93457e6");

        #region Property: _prop_Unit

        private IValueProperty<ObjectID> _m_prop_Unit = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Unit {
            get {
                if (_m_prop_Unit == null) {
                    _CreateProperty(_fieldID_Unit, ref _m_prop_Unit);
                }
                return _m_prop_Unit;
            }
            set { _m_prop_Unit = value; }
        }

        /// <summary>
        /// _ClassID of value type CriteriaValue
        /// </summary>
        public ObjectID Unit {
            get { return _prop_Unit.Value; }
            set { _prop_Unit.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: Functions

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_Functions = new Guid("6f9bcde6-cdcf-4671-981f-f5730a75debe");

        #region Property: _prop_Functions

        private IContainerValueProperty<ObjectID> _m_prop_Functions = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IContainerValueProperty<ObjectID> _prop_Functions {
            get {
                if (_m_prop_Functions == null) {
                    _CreateProperty(_fieldID_Functions, ref _m_prop_Functions);
                }
                return _m_prop_Functions;
            }
            set { _m_prop_Functions = value; }
        }

        /// <summary>
        /// _ClassID of value type GridTableFunction
        /// </summary>
        public IContainerValueProperty<ObjectID> Functions {
            get { return _prop_Functions; }
            set { _prop_Functions = value; }
        }
        #endregion
        #endregion


        #region Field ID: Comment

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_Comment = new Guid("76a5b609-03d4-41d5-9e83-c276fc0d92d8");

        #region Property: _prop_Comment

        private IValueProperty<string> _m_prop_Comment = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<string> _prop_Comment {
            get {
                if (_m_prop_Comment == null) {
                    _CreateProperty(_fieldID_Comment, ref _m_prop_Comment);
                }
                return _m_prop_Comment;
            }
            set { _m_prop_Comment = value; }
        }

        /// <!-- subobject type of array element: Value -->
        public string Comment {
            get { return _prop_Comment.Value; }
            set { _prop_Comment.Value = value; }
        }
        #endregion
        #endregion

        #endregion
    }
    #endregion
}
