/*
 * ActiveX control that holds a Device and forwards Connect and Disconnect to it. Its own Register
 * hides AOControl's so that it registers with the normal in-place flags instead of the iconic
 * ones.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Security.Permissions;
using System.Windows.Forms;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;

using System.ComponentModel;
using ZALDEDEX.IO;
using System.Windows.Forms.Design;
using ZALDEDEX.WinForms;
using ZALDEDEX;
using ZALDEDEX.IO.ELVIFEN;

namespace SYREREX
{
    [ComVisible(true)]
    [Guid("C6482963-7D58-4112-AFE3-6A183647226E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IDeviceControl), typeof(IAOBase))]
    public class DeviceControl : AOControl, IDeviceControl
    {
        // ***************************************
        // ActiveX control registration functions:
        // ***************************************
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComRegisterFunctionAttribute]
        public static new void Register(Type t)
        {
            // Uses OLEMISC_normal (0x20191) so the control is visible and active in place, not an
            // invisible icon.
            ActiveX.RegisterControl(t, 999, OLEMISC_normal);
        }

        /// <summary>
        /// Remains null until Device is assigned; Connect and Disconnect throw
        /// NullReferenceException before then.
        /// </summary>
        private Device m_device;

        public virtual Device Device { get => m_device; set => m_device = value; }

        /// <summary>
        /// Device.Connect maps timeout, socket and other failures to ErrCode values before
        /// rethrowing, so these surface here.
        /// </summary>
        public virtual void Connect(string uriString) { m_device.Connect(uriString); }

        public virtual void Disconnect() { m_device.Disconnect(); }

        public DeviceControl() : base() { }
    }
}
