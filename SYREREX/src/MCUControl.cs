using System;
using ZALDEDEX.IO.ELVIFEN;

namespace SYREREX
{
    /// <summary>
    /// The MCU control
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("9A8ECB62-9090-43B2-8248-12FC12AD1C46")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IMCUControlEvents), typeof(IMCUControl))]
    public class MCUControl : DeviceControl, IMCUControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MCUControl()
        {
        }

        /// <summary>
        /// The body is empty: the string is not sent anywhere.
        /// </summary>
        public void SendTeleControlStr(string Data)
        {
        }

        /// <summary>
        /// Delegate that turns the standard-delegate into a COM-Delegate
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        public delegate void CommandReceivedHandler(string Command, string KeyChar);

        // the event to add into the source interface
        public event CommandReceivedHandler CommandReceived;
    }
}
