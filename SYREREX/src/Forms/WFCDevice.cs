/*
 * Wraps a text-only I/O control as a COM-visible user control that shows readings from a SYREREX
 * Device. Assigning Device hands that device's ELVIFEN42Device to the inner control, and most
 * other properties forward straight to it, except DataString, which only stores its own value.
 * Setting TimerEnabled attaches a handler to the inner control's DataAvailable event the first
 * time. That handler then raises this control's own DataAvailable event with a fresh Reading.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZALDEDEX;
using ZALDEDEX.IO;
using ZALDEDEX.WinForms;


namespace SYREREX.Forms
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IWFCDevice_Events), typeof(IWFCDevice_Events), typeof(IAOBase))]
    [Guid("F392A88E-7C22-424F-8595-FDB7A34438EC")]
    public partial class WFCDevice : AOControl, IWFCDevice
    {
        private Device device = null;
        private bool handlerAdded = false;

        public WFCDevice()
        {
            this.InitializeComponent();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComRegisterFunction()]
        public static void Register(Type t)
        {
            // Called during COM registration; it passes this control's number 104 (SegmentDisplay
            // passes 105) and the normal OLEMISC flags.
            ActiveX.RegisterControl(t, 104, OLEMISC_normal);
        }

        #region eventhandling
        public event DataAvailableHandler DataAvailable;
        [ComVisible(false)]
        public delegate void DataAvailableHandler(Reading reading);
        /// <summary>
        /// Does nothing unless there is a subscriber and the device is connected. GetReading runs
        /// here, while BeginInvoke's argument array is built, and only the event call is queued to
        /// the control's thread.
        /// </summary>
        private void DataAvailFromELVIFEN42Device(object sender, EventArgs e)
        {
            if (DataAvailable != null && (Device != null) && (Device.ConnectState == ConnectionState.Connected))
            {
                BeginInvoke(new DataAvailableHandler(delegate (Reading x) { DataAvailable( x ); }), new object[] { Device.GetReading() });
            }
        }
        #endregion eventhandling

        public int DataInterval { get { return dvcCtl.DataRefreshMinTime; } set { dvcCtl.DataRefreshMinTime = value; } }
        public string DataString { get; set;  }
        public int DataWidth { get { return dvcCtl.Elements; } set { dvcCtl.Elements = value; } }
        /// <summary>
        /// Assigning null throws here, because ELVIFEN42Device is read from the new value.
        /// </summary>
        public SYREREX.Device Device { get { return device; } set { device = value; dvcCtl.IOComponent = device.ELVIFEN42Device; } }
        /// <summary>
        /// handlerAdded makes the subscription happen once, so toggling the timer repeatedly does
        /// not stack handlers and fire DataAvailable several times per update.
        /// </summary>
        public bool TimerEnabled { get { return dvcCtl.TimerEnabled; } set { if (handlerAdded == false) { dvcCtl.DataAvailable += new EventHandler( DataAvailFromELVIFEN42Device ); handlerAdded = true; } dvcCtl.TimerEnabled = value; } }
        public int TimerInterval { get { return dvcCtl.TimerInterval; } set { dvcCtl.TimerInterval = value; } }
        public string Title { get { return dvcCtl.Title; } set { dvcCtl.Title = value; } }
    }
}
