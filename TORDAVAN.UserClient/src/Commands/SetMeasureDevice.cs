using log4net;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using VELNENEX.Core;
using System;
using System.Reflection;

namespace TORDAVAN.UserClient.Commands
{
    /// <summary>
    /// Command step selecting the measuring instrument and its range.
    /// </summary>
    public class SetMeasureDevice : Command
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly ObjectID _ClassID = new ObjectID("7e4117e5-4711-c1a5-0101-000000000001");
        public static readonly Guid _fieldID_MeasureDevice = new Guid("7e4117e5-4711-f1ed-0101-000000000001");
        public static readonly Guid _fieldID_Range = new Guid("618efc4c-a71b-413a-9a75-b129fc822a92");

        private IValueProperty<ObjectID> _m_prop_MeasureDevice;
        private IValueProperty<ObjectID> _m_prop_Range;

        public SetMeasureDevice(IComplexProperty parent) : base(parent)
        {
        }

        /// <summary>
        /// Created on first read from _fieldID_MeasureDevice, so the field ID must stay stable for
        /// stored commands to load.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_MeasureDevice
        {
            get
            {
                if (_m_prop_MeasureDevice == null)
                {
                    _CreateProperty<IValueProperty<ObjectID>>(_fieldID_MeasureDevice, ref _m_prop_MeasureDevice);
                }
                return _m_prop_MeasureDevice;
            }
            set { _m_prop_MeasureDevice = value; }
        }

        public ObjectID MeasureDevice
        {
            get { return _prop_MeasureDevice.Value; }
            set { _prop_MeasureDevice.Value = value; }
        }

        /// <summary>
        /// Same lazy creation as the device property, keyed by _fieldID_Range.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_Range
        {
            get
            {
                if (_m_prop_Range == null)
                {
                    _CreateProperty<IValueProperty<ObjectID>>(_fieldID_Range, ref _m_prop_Range);
                }
                return _m_prop_Range;
            }
            set { _m_prop_Range = value; }
        }

        public ObjectID Range
        {
            get { return _prop_Range.Value; }
            set { _prop_Range.Value = value; }
        }

        public override ObjectID Execute(ILaboratory labor)
        {
            // Only a laboratory that supports measurement can run this step; any other laboratory
            // skips straight to StopExecuting, which reports the state left unchanged.
            var measurement = labor as ILaborMeasurement;
            if (measurement != null && StartExecuting(measurement))
            {
                // An invalid device is not passed on: the laboratory's measure device is reset
                // instead and the state is not set to done.
                if (MeasureDevice.IsValid())
                {
                    // The range is passed along unchecked with the device; the step counts as done
                    // only when the laboratory reports the selection succeeded.
                    if (measurement._SetMeasureDevice(MeasureDevice, Range))
                    {
                        m_ExecuteState = CommandState.csDone;
                    }
                }
                else
                {
                    Log.Info("Invalid MeasureDevice selected, MeasureDevice will be reset");
                    labor._ResetMeasureDevice();
                }
            }

            return StopExecuting(labor);
        }
    }
}
