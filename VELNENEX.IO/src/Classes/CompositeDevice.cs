namespace VELNENEX.IO.Classes
{
    using System;
    using VELNENEX.Core;

    /// <summary>
    /// A device made of other devices (a laboratory: goniometer, photometer heads, power supplies,
    /// projector ...). The contained devices are listed in Devices.
    /// </summary>
    public class CompositeDevice : PhysicalDevice
    {
        public new const string _ClassIDString = "5a0c3e71-2d4f-4b8e-9a61-0c7d1e2f3a03";
        public static new readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        public static readonly Guid _fieldID_Devices = new Guid("5a0c3e71-2d4f-4b8e-9a61-0c7d1e2f3b01");

        private IContainerValueProperty<ObjectID> _m_prop_Devices;

        public CompositeDevice(IComplexProperty parent) : base(parent) { }

        /// <summary>
        /// The composite is open when every contained physical device is open.
        /// </summary>
        public override bool IsOpen()
        {
            foreach (ObjectID id in Devices)
            {
                if (id.IsNull())
                    continue;
                PhysicalDevice device = _Repository.TryGetObject(id)?.ObjectValue as PhysicalDevice;
                if (device != null && !ReferenceEquals(device, this) && !device.IsOpen())
                    return false;
            }
            return true;
        }

        public virtual IContainerValueProperty<ObjectID> _prop_Devices
        {
            get
            {
                if (_m_prop_Devices == null)
                    _CreateProperty(_fieldID_Devices, ref _m_prop_Devices);
                return _m_prop_Devices;
            }
            set { _m_prop_Devices = value; }
        }

        public IContainerValueProperty<ObjectID> Devices
        {
            get { return _prop_Devices; }
        }
    }
}
