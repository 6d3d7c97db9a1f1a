/*
 * Measures a grid of goniometer positions and stores each reading on its grid entry. Execute walks
 * every non-null row in Rows, and every non-null column entry within it. It measures at the
 * entry's horizontal position and the row's vertical position, and keeps both the raw device value
 * and the value translated into scope. Distance and units for the whole command come from the
 * first point that yields a translated result. Direction and Rows are stored properties, created
 * on first access from their field IDs.
 */
using System;

using Tools.General.ELVIFEN;

using VELNENEX.Core;
using VELNENEX.Reports.Grid;

using TORDAVAN.General;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.ImportPrograms;
using TORDAVAN.UserClient.MeasurementCombination;
using TORDAVAN.UserClient.VirtualGoniometer;


namespace TORDAVAN.UserClient.Commands
{
    [Obsolete]
    public class Multiposition : MeasureCommand
    {
        public Multiposition(VELNENEX.Core.IComplexProperty parent) : base(parent) { }
        public override void _Initialize()
        {
            base._Initialize();
        }

        public override ObjectID Execute(ILaboratory labor)
        {
            // Only a goniometer laboratory can run this command. Any other laboratory returns
            // csError at once, without calling StartExecuting or StopExecuting.
            if (!(labor is ILaborGoniometer gonio)) {
                return CommandState.csError;
            }
            if (StartExecuting(gonio)) {
                MultipositionRow row;

                // nv stays true until the first point that yields both a device reading and a
                // translated reading. So distance and units are copied exactly once, from that
                // point, and later points never overwrite them.
                bool nv = true;

                foreach (var rprop in _prop_Rows.Value) {
                    row = rprop.Value;
                    if (row is not null) {
                        foreach (var pprop in row._prop_Columns.Value) {
                            var p = pprop.Value;
                            if (p is not null) {
                                // --- MEASURE GONIOMERTER ITSELF
                                var DevicePoint = gonio._MeasurePoint(p.horizontalPosition, row.verticalPosition) as ResultPoint;

                                // When the device returns null or something other than a
                                // ResultPoint, this entry is skipped and keeps whatever
                                // DeviceResult and measureResult it already had.
                                if (DevicePoint is not null) {
                                    p.DeviceResult = DevicePoint.E;
                                    var measurePoint = gonio.TranslateIntoScope(DevicePoint);

                                    if (measurePoint is not null) {
                                        p.measureResult = measurePoint.E;

                                        // Example: if the first entry's translation returns null
                                        // but the second one succeeds, the second entry supplies
                                        // Distance, DeviceDistance and both units.
                                        if (nv) {
                                            DeviceDistance = DevicePoint.Distance;
                                            DeviceUnit = UnitType.getUnit(DevicePoint.Unit);
                                            Distance = measurePoint.Distance;
                                            ResultUnit = UnitType.getUnit(measurePoint.Unit);
                                            nv = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The state becomes csDone once the loop ends, even if no single point produced a
                // reading.
                m_ExecuteState = CommandState.csDone;
            }

            // Reached whether or not StartExecuting succeeded, so StopExecuting always decides the
            // returned state.
            return StopExecuting(labor);
        }

        #region TAG
        public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("a8674d7f-cac6-4ea5-9090-a76ee78b2a72");
        #endregion
        #region FIELD-IDs
        public static readonly Guid _fieldID_Direction = new Guid("59c9667b-2b04-4c91-9516-4eef023cb2c3");
        public static readonly Guid _fieldID_Rows = new Guid("0edaa302-4972-43c2-9061-a6adedf97bae");
        #endregion
        #region FIELD-ACCESSORS
        public virtual VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _prop_Direction
        {
            get
            {
                // The property object is created lazily on first read; assigning through the
                // setter replaces it without going through _CreateProperty.
                if (_m_prop_Direction == null) { _CreateProperty(_fieldID_Direction, ref _m_prop_Direction); }
                return _m_prop_Direction;
            }
            set { _m_prop_Direction = value; }
        }
        public VELNENEX.Core.ObjectID Direction
        {
            get { return _prop_Direction.Value; }
            set { _prop_Direction.Value = value; }
        }

        public virtual VELNENEX.Core.IContainerValueProperty<MultipositionRow> _prop_Rows
        {
            get
            {
                if (_m_prop_Rows == null) { _CreateProperty(_fieldID_Rows, ref _m_prop_Rows); }
                return _m_prop_Rows;
            }
            set { _m_prop_Rows = value; }
        }
        public VELNENEX.Core.IContainerValueProperty<MultipositionRow> Rows
        {
            // Unlike Direction, which unwraps the stored value, Rows returns the container
            // property itself.
            get { return _prop_Rows; }
            set { _prop_Rows = value; }
        }
        #endregion
        #region FIELDs
        private VELNENEX.Core.IValueProperty<VELNENEX.Core.ObjectID> _m_prop_Direction;
        private VELNENEX.Core.IContainerValueProperty<MultipositionRow> _m_prop_Rows;
        #endregion
    }
}
