using System;
using System.Collections.Generic;
using System.Linq;
using VELNENEX.Core;
using System.Drawing;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Data.Blocks;

using log4net;

using System.Reflection;



namespace TORDAVAN.UserClient.ICAO {
    #region ==========  IT_GV - GridtableFunction  ==========

    /// <summary>
    /// Base of the Declaration of one measurement area over a partial area of the cell
    /// e.g. testregion AA inside minimum inside 99
    /// This class is virtual and is used as
    /// - MinMaxFunction filling all cells of the GridTable and buildingup the outer shape of the grid table from outside to inside.
    /// - hotspotCorrectionFunction filling partial table for correction from inside to outside on top of the MinMaxFunction
    /// - GridTableFunctionEmpty filling the empty cell index with datas ignored as ICAO hotspot testing
    /// </summary>
    public class GridTableFunction : VELNENEX.Core.Object {

        #region ==========  Log  ==========

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region ==========  ClassID  ==========

        public new static readonly ObjectID _ClassID = new ObjectID("502df1f7-c8d6-4c2c-b7df-9fd6f3fd2215");

        public new const string _ClassIDString = "502df1f7-c8d6-4c2c-b7df-9fd6f3fd2215";

        #endregion

        #region ==========  Region  ==========
        /// <summary>
        /// region in what the functional area must have at least one unit
        /// </summary>
        public GridTableRegion MyRegion;

        #endregion

        #region ==========  Color  ==========
        /// <summary>
        /// color resource for the entire functional area of this function. Used between the minimumvalue and the maximumvalue.
        /// </summary>
        public Color MyColor = System.Drawing.Color.Empty;

        #endregion

        #region ==========  constructors  ==========

        public GridTableFunction(IComplexProperty parent) : base(parent) {
        }

        #endregion

        #region ==========  Methods  ==========

        /// <summary>
        /// Builds MyRegion from the referenced TestRegion, closes it with 0.05 mm, applies the
        /// focused part with the grid steps and resolves the colour. Does nothing when the grid
        /// table or the region is missing, so MyRegion may stay null.
        /// </summary>
        public void PrepareRegion(GridTable gridtable) {
            if (gridtable == null) { return; }

            TestRegion TR = _Repository.TryGet<TestRegion>(Region);
            if (TR == null) { return; }

            // Only TestEllipsis gets an elliptic region; every other test region is treated as a
            // polygon.
            if (TR is TestEllipsis) {
                TestEllipsis te = TR as TestEllipsis;
                MyRegion = new GridTableEllipse(te.HorizontalCenter, te.VerticalCenter, te.ParameterA, te.ParameterB, te.StretchH, te.StretchV);
            } else {
                List<PointF> polygon = new List<PointF>();
                foreach (ObjectID pId in TR.Polygon) {
                    VELNENEX.Core.Object p = _Repository.tryGet<VELNENEX.Core.Object>(pId);
                    if (p != null) {
                        // Points are read as generic objects through their X and Y fields; points
                        // lacking either float field are skipped, and the rest are shifted by the
                        // region centre into absolute mm.
                        IValueProperty<float> x = p["X"] as IValueProperty<float>;
                        IValueProperty<float> y = p["Y"] as IValueProperty<float>;
                        if (x != null && y != null) {
                            float xx = x.Value + TR.HorizontalCenter;
                            float yy = y.Value + TR.VerticalCenter;
                            polygon.Add(new PointF(xx, yy));
                        }
                    }
                }
                MyRegion = new GridTablePoylgon(TR.HorizontalCenter, TR.VerticalCenter, polygon);
            }

            // 0.05 mm lies above the 0.01 mm threshold in the polygon's CloseRegion, so the outer
            // polygon is always attempted.
            MyRegion.CloseRegion(0.05f);

            // Must run after CloseRegion, since the border width depends on the closed outline.
            MyRegion.SetPart(gridtable.HStep, gridtable.VStep, Part);

            // MyColor stays Color.Empty when no colour resource resolves.
            ColorResource cr = _Repository.TryGet<ColorResource>(Color);
            if (cr != null) {
                MyColor = cr.Value;
            }
        }

        /// <summary>
        /// Does nothing here; subclasses write their cells into the shared array.
        /// </summary>
        public virtual void Fill(GridData griddata, ref GridTable.Cell[] cells, int xcount, int ycount, float xlow, float xupp, float xstep, float ylow, float yupp, float ystep) {  }

        //Zeilen  ( von unten nach oben) y
        //  --------------------------------
        //| | | | | | | | | | | | | | | | | |
        //  --------------------------------
        //| | | | | | | | | | | | | | | | | |
        //  --------------------------------
        //| | | | | | | | | | | | | | | | | |
        //  --------------------------------
        //| | | | | | | | | | | | | | | | | |
        //  --------------------------------

        protected bool Inside(float x, float y) {
            // With no region prepared, no point is ever inside.
            if (MyRegion != null) {
                return MyRegion.Inside(x, y);
            }
            return false;
        }

        /// <summary>
        /// Get the outer polygon form the MyRegion. Remember to close it.
        /// </summary>
        public PointF[] GetOuterPolygon() {
            // Null when PrepareRegion never built a region.
            return MyRegion?.GetOuterPolygon();
        }
        #endregion


        #region ========  Properties and field IDs  ========

        #region Field ID: Region

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_Region = new Guid("75e9153a-1335-465b-a8a4-356f7d1722e6");

        #region Property: _prop_Region

        private IValueProperty<ObjectID> _m_prop_Region = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Region {
            get {
                if (_m_prop_Region == null) {
                    _CreateProperty(_fieldID_Region, ref _m_prop_Region);
                }
                return _m_prop_Region;
            }
            set { _m_prop_Region = value; }
        }

        /// <summary>
        /// _ClassID of value type TestRegion
        /// </summary>
        public ObjectID Region {
            get { return _prop_Region.Value; }
            set { _prop_Region.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: Part

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_Part = new Guid("5a05df29-28b3-41f0-84ab-3c7938d348f5");

        #region Property: _prop_Part

        private IValueProperty<ObjectID> _m_prop_Part = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Part {
            get {
                if (_m_prop_Part == null) {
                    _CreateProperty(_fieldID_Part, ref _m_prop_Part);
                }
                return _m_prop_Part;
            }
            set { _m_prop_Part = value; }
        }

        /// <summary>
        /// _ClassID of value type FocusedPart
        /// </summary>
        public ObjectID Part {
            get { return _prop_Part.Value; }
            set { _prop_Part.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: Color

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_Color = new Guid("93f23671-be2a-4a10-ac3d-636601c9ccd9");

        #region Property: _prop_Color

        private IValueProperty<ObjectID> _m_prop_Color = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Color {
            get {
                if (_m_prop_Color == null) {
                    _CreateProperty(_fieldID_Color, ref _m_prop_Color);
                }
                return _m_prop_Color;
            }
            set { _m_prop_Color = value; }
        }

        /// <summary>
        /// _ClassID of value type ColorResource
        /// </summary>
        public ObjectID Color {
            get { return _prop_Color.Value; }
            set { _prop_Color.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: MinimumValue

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_MinimumValue = new Guid("82e54a20-49a9-4cf5-8b9b-02ad94878231");

        #region Property: _prop_MinimumValue

        private IValueProperty<float> _m_prop_MinimumValue = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<float> _prop_MinimumValue {
            get {
                if (_m_prop_MinimumValue == null) {
                    _CreateProperty(_fieldID_MinimumValue, ref _m_prop_MinimumValue);
                }
                return _m_prop_MinimumValue;
            }
            set { _m_prop_MinimumValue = value; }
        }

        /// <!-- subobject type of array element: Value -->
        public float MinimumValue {
            get { return _prop_MinimumValue.Value; }
            set { _prop_MinimumValue.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: MinimumHor

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_MinimumHor = new Guid("b316093d-8064-49c5-8a27-3ed9bb86a125");

        #region Property: _prop_MinimumHor

        private IValueProperty<float> _m_prop_MinimumHor = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<float> _prop_MinimumHor {
            get {
                if (_m_prop_MinimumHor == null) {
                    _CreateProperty(_fieldID_MinimumHor, ref _m_prop_MinimumHor);
                }
                return _m_prop_MinimumHor;
            }
            set { _m_prop_MinimumHor = value; }
        }

        /// <!-- subobject type of array element: Value -->
        public float MinimumHor {
            get { return _prop_MinimumHor.Value; }
            set { _prop_MinimumHor.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: MinimumVer

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_MinimumVer = new Guid("28c08d37-4d83-4659-9308-6621c2a1a523");

        #region Property: _prop_MinimumVer

        private IValueProperty<float> _m_prop_MinimumVer = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<float> _prop_MinimumVer {
            get {
                if (_m_prop_MinimumVer == null) {
                    _CreateProperty(_fieldID_MinimumVer, ref _m_prop_MinimumVer);
                }
                return _m_prop_MinimumVer;
            }
            set { _m_prop_MinimumVer = value; }
        }

        /// <!-- subobject type of array element: Value -->
        public float MinimumVer {
            get { return _prop_MinimumVer.Value; }
            set { _prop_MinimumVer.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: MaximumValue

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_MaximumValue = new Guid("9f4a7282-c53f-4c27-9206-c2b2595e95ad");

        #region Property: _prop_MaximumValue

        private IValueProperty<float> _m_prop_MaximumValue = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<float> _prop_MaximumValue {
            get {
                if (_m_prop_MaximumValue == null) {
                    _CreateProperty(_fieldID_MaximumValue, ref _m_prop_MaximumValue);
                }
                return _m_prop_MaximumValue;
            }
            set { _m_prop_MaximumValue = value; }
        }

        /// <!-- subobject type of array element: Value -->
        public float MaximumValue {
            get { return _prop_MaximumValue.Value; }
            set { _prop_MaximumValue.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: MaximumHor

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_MaximumHor = new Guid("86bce936-d4de-43a2-bff8-e5dc3b2bfce7");

        #region Property: _prop_MaximumHor

        private IValueProperty<float> _m_prop_MaximumHor = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<float> _prop_MaximumHor {
            get {
                if (_m_prop_MaximumHor == null) {
                    _CreateProperty(_fieldID_MaximumHor, ref _m_prop_MaximumHor);
                }
                return _m_prop_MaximumHor;
            }
            set { _m_prop_MaximumHor = value; }
        }

        /// <!-- subobject type of array element: Value -->
        public float MaximumHor {
            get { return _prop_MaximumHor.Value; }
            set { _prop_MaximumHor.Value = value; }
        }
        #endregion
        #endregion

        #region Field ID: MaximumVer

        /// <summary>
        /// The field ID to access the property
        /// </summary>
        public static readonly Guid _fieldID_MaximumVer = new Guid("520294d8-3252-4147-bcd3-6fdc23d4510e");

        #region Property: _prop_MaximumVer

        private IValueProperty<float> _m_prop_MaximumVer = null;

        /// <summary>
        /// Provides access to the property value
        /// </summary>
        public virtual IValueProperty<float> _prop_MaximumVer {
            get {
                if (_m_prop_MaximumVer == null) {
                    _CreateProperty(_fieldID_MaximumVer, ref _m_prop_MaximumVer);
                }
                return _m_prop_MaximumVer;
            }
            set { _m_prop_MaximumVer = value; }
        }

        /// <!-- subobject type of array element: Value -->
        public float MaximumVer {
            get { return _prop_MaximumVer.Value; }
            set { _prop_MaximumVer.Value = value; }
        }
        #endregion
        #endregion


        #endregion 

    }
    #endregion
}
