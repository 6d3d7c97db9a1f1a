using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZALDEDEX.DevCom;
using ZALDEDEX.IO;
using ZALDEDEX.WinForms.TypeSelect;
using System.Windows.Forms.Design;
using System.Linq;
using log4net;

namespace SYREREX
{
    /// <summary>
    /// Base class for all devices, i.e. sensors and adapters.
    /// For time being, it doesn't have a real function but defines a common base 
    /// class and it redefines some ZALDEDEX device functions (connect, disconnect) again 
    /// which might become unnecessary after some more restructuring in ZALDEDEX.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IDevice))]
    [Guid("D70A4CF5-2C31-4B80-99A2-F9BB784EC215")]
    public class Device : AOBase, IDevice
    {
        /// <summary>
        /// This should be the one and only property ELVIFEN42Device which is invisible for AOs in COM
        /// All other properties should be declared in AOBase and delegate to this ELVIFEN42Device.
        /// But this property cannot be in the base class AOBase since there it may be visible
        /// as IsNull by the COM interface 
        /// </summary>
        protected internal ZALDEDEX.IO.IDevice ELVIFEN42Device { get => (ZALDEDEX.IO.IDevice)m_WrappedObject; set => m_WrappedObject = value; }


        /// <summary>
        /// Create device from DEVICE TYPE NAME.
        /// </summary>
        /// <param name="typeName">for example "ILR2-CS" or "Arduino+BH1750"</param>
        internal Device(string typeName):base()
        {
            m_WrappedObject = ZALDEDEX.LimeFactory.CreateDevice(typeName);
        }


        /// <summary>
        /// default constructor
        /// </summary>
        protected Device() : base()
        {
        }


        /// <summary>
        /// constructor for creating COM devices as subclasses of Device from an ZALDEDEX device.
        /// </summary>
        /// <param name="device"></param>
        internal Device(ZALDEDEX.IO.IDevice device) : base()
        {
            ELVIFEN42Device = device;
        }


        /// <summary>
        /// creates a ELVIFEN IDevice object from the typeName
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public static ZALDEDEX.IO.IDevice CreateELVIFENDeviceByName(string typeName) => ZALDEDEX.LimeFactory.CreateDevice(typeName);


        /// <summary>
        /// Connection state of the wrapped device.
        /// </summary>
        public ConnectionState ConnectState => (ConnectionState)ELVIFEN42Device.ConnectionState;

        /// <summary>
        /// The last reading of the wrapped device.
        /// </summary>
        public Reading GetReading() => new Reading(ELVIFEN42Device.LastDataGeneric);


        /// <summary>
        /// Generic method to connect the device.
        /// Parsable uriString: [protocol://]address[:port]
        /// Examples for uriString are: 
        /// "RS232://1",     //RS232 port 1
        /// "USB//2"         //2nd USB port
        /// "USB//ILR2-S0011" //USB port where serial number says ILR2-S0011
        /// Plenty of devices have a ConnectM5... method (Photopic Illuminance Sensor, Reference Photodiode Sensor,
        /// A-Sensor, E-Sensor, PTB Illuminance Sensor, Multi Sensor, Thermopile Sensor and UVA-Sensor)
        /// </summary>
        /// <param name="uriString"></param>
        /// <returns></returns>
        public virtual void Connect(string uriString)
        {
            try { ((ZALDEDEX.IO.IDevice)ELVIFEN42Device).Connect(uriString); }
            catch (System.TimeoutException ex) { ThrowException(ex.Message, ErrCode.DeviceTimeout); }
            catch (System.Net.Sockets.SocketException ex) { ThrowException(ex.Message, ErrCode.DeviceSocket); }
            catch (Exception ex) { ThrowException(ex.Message, ErrCode.UnknownError); }
        }

        /// <summary>
        /// Disconnect the device (was connected before)
        /// </summary>
        public virtual void Disconnect()
        {
            try { ELVIFEN42Device.Disconnect(); }
            catch (System.TimeoutException ex) { ThrowException(ex.Message, ErrCode.DeviceTimeout); }
            catch (System.Exception ex) { ThrowException(ex.Message, ErrCode.UnknownError); }
        }

    }
}
