/*
 * Produces the data a graphic function draws by taking it from a stored grid. PrepareScan resolves
 * the Grid ObjectID to an Area in the repository and asks that area for scan data for Direction
 * and At. It then copies the data's minimum and maximum into the function's range. Grid, Direction
 * and At are lazily created properties keyed by their field Guids, following the same
 * cached-property pattern as the other data classes.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

using log4net;

using TORDAVAN.General;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;

using VELNENEX.Core;
namespace TORDAVAN.UserClient.ICAO
{
    /// <summary>
    /// Only PrepareScan is overridden; the rest of the graphic behaviour comes from
    /// GraphicFunction.
    /// </summary>
    public class FunctionOfGrid : GraphicFunction
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public const string _ClassIDString = "301e16c4-24fb-4488-af72-1ca79bb0a44d";
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);
        public static readonly Guid _fieldID_Grid = new Guid("dd000a99-d812-4829-b3fa-cbd204c60441");
        public static readonly Guid _fieldID_Direction = new Guid("8c48f046-db3b-4618-b0cf-cc402182ee2e");
        public static readonly Guid _fieldID_At = new Guid("99d6f2d6-8418-4153-ae4b-5b9986526b84");

        // Creation methods
        public FunctionOfGrid(IComplexProperty parent) : base(parent)
        {
        }
        /// <summary>
        /// Each check that fails returns false at once: a null Grid id, no Area for that id, no
        /// scan data from the area, or UpdateMinMax reporting failure. ScanData is assigned before
        /// the min/max check, so a false return from that point leaves the new ScanData in place
        /// while MinValue and MaxValue keep their earlier values. Unlike
        /// FunctionOfScan.PrepareScan, this method does not set ResultUnit.
        /// </summary>
        public override bool PrepareScan()
        {
            if (Grid.IsNull())
                return false;

            // TryGet yields null when the id does not resolve to an Area, which the next line
            // turns into a false result.
            Area area = _Repository.TryGet<Area>(Grid);
            if (area == null)
                return false;
            ScanData = area.GetScanData(Direction, At);
            if (ScanData == null)
                return false;

            // The range is copied only after UpdateMinMax returns true, so MinValue and MaxValue
            // always come from the data just fetched.
            if (!ScanData.UpdateMinMax())
                return false;

            MinValue = ScanData.MinValue;
            MaxValue = ScanData.MaxValue;
            return true;
        }

        private IValueProperty<ObjectID> _m_prop_Grid;
        public virtual IValueProperty<ObjectID> _prop_Grid
        {
            get
            {
                if (_m_prop_Grid == null)
                    _CreateProperty(_fieldID_Grid, ref _m_prop_Grid);
                return _m_prop_Grid;
            }
            set
            {
                _m_prop_Grid = value;
            }
        }
        public ObjectID Grid
        {
            get
            {
                return _prop_Grid.Value;
            }
            set
            {
                _prop_Grid.Value = value;
            }
        }
        private IValueProperty<ObjectID> _m_prop_Direction;
        public virtual IValueProperty<ObjectID> _prop_Direction
        {
            get
            {
                if (_m_prop_Direction == null)
                    _CreateProperty(_fieldID_Direction, ref _m_prop_Direction);
                return _m_prop_Direction;
            }
            set
            {
                _m_prop_Direction = value;
            }
        }
        /// <summary>
        /// Direction and At are not checked here; both are handed unchanged to Area.GetScanData.
        /// </summary>
        public ObjectID Direction
        {
            get
            {
                return _prop_Direction.Value;
            }
            set
            {
                _prop_Direction.Value = value;
            }
        }
        private IValueProperty<float> _m_prop_At;
        public virtual IValueProperty<float> _prop_At
        {
            get
            {
                if (_m_prop_At == null)
                    _CreateProperty(_fieldID_At, ref _m_prop_At);
                return _m_prop_At;
            }
            set
            {
                _m_prop_At = value;
            }
        }
        public float At
        {
            get
            {
                return _prop_At.Value;
            }
            set
            {
                _prop_At.Value = value;
            }
        }
    }
}
