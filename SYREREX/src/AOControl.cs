/*
 * Base WinForms user control that is exposed as an ActiveX control. It defines OLEMISC status bits
 * and window message numbers, and registers and unregisters itself through the ActiveX helpers
 * when COM registration runs. It raises Enter, Leave, Validating and Validated itself, from focus
 * and click messages in WndProc and from a handler wired onto each child control that is added.
 * The IAOBase members return fixed values, and SetProperty raises GenericEvent.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using ZALDEDEX.Quantities;
using System.ComponentModel;
using System.Security.Permissions;
using ZALDEDEX.IO;

namespace SYREREX
{
    /// <summary>
    /// Base class for all ELVIFEN Active-X control panel elements.
    /// </summary>
    public class AOControl : UserControl, IAOBase
    {
        /// <summary>
        /// Single-bit OLEMISC status values that are combined below into the flag sets passed to
        /// ActiveX.RegisterControl.
        /// </summary>
        internal const int OLEMISC_RECOMPOSEONRESIZE = 0x00000001;
        internal const int OLEMISC_ONLYICONIC = 0x00000002;
        internal const int OLEMISC_INSERTNOTREPLACE = 0x00000004;
        internal const int OLEMISC_STATIC = 0x00000008;
        internal const int OLEMISC_CANTLINKINSIDE = 0x00000010;
        internal const int OLEMISC_CANLINKBYOLE1 = 0x00000020;
        internal const int OLEMISC_ISLINKOBJECT = 0x00000040;
        internal const int OLEMISC_INSIDEOUT = 0x00000080;
        internal const int OLEMISC_ACTIVATEWHENVISIBLE = 0x00000100;
        internal const int OLEMISC_RENDERINGISDEVICEINDEPENDENT = 0x00000200;
        internal const int OLEMISC_INVISIBLEATRUNTIME = 0x00000400;
        internal const int OLEMISC_ALWAYSRUN = 0x00000800;
        internal const int OLEMISC_ACTSLIKEBUTTON = 0x00001000;
        internal const int OLEMISC_ACTSLIKELABEL = 0x00002000;
        internal const int OLEMISC_NOUIACTIVATE = 0x00004000;
        internal const int OLEMISC_ALIGNABLE = 0x00008000;
        internal const int OLEMISC_SIMPLEFRAME = 0x00010000;
        internal const int OLEMISC_SETCLIENTSITEFIRST = 0x00020000;
        internal const int OLEMISC_IMEMODE = 0x00040000;
        internal const int OLEMISC_IGNOREACTIVATEWHENVISIBLE = 0x00080000;
        internal const int OLEMISC_WANTSTOMENUMERGE = 0x00100000;
        internal const int OLEMISC_SUPPORTSMULTILEVELUNDO = 0x00200000;

        /// <summary>
        /// Works out to 0x1 | 0x10 | 0x80 | 0x100 | 0x20000 = 0x20191; DeviceControl registers with
        /// this value.
        /// </summary>
        internal const int OLEMISC_normal = OLEMISC_RECOMPOSEONRESIZE
                                 | OLEMISC_CANTLINKINSIDE
                                 | OLEMISC_INSIDEOUT
                                 | OLEMISC_ACTIVATEWHENVISIBLE
                                 | OLEMISC_SETCLIENTSITEFIRST
                                 | OLEMISC_SETCLIENTSITEFIRST;
        /// <summary>
        /// 0x2 | 0x400 = 0x402, the iconic, invisible-at-runtime flags that the base Register uses.
        /// </summary>
        internal const int OLEMISC_icon = OLEMISC_ONLYICONIC | OLEMISC_INVISIBLEATRUNTIME;

        internal const int WM_SETFOCUS = 0x0007;
        internal const int WM_PARENTNOTIFY = 0x0210;
        internal const int WM_DESTROY = 0x0002;
        internal const int WM_LBUTTONDOWN = 0x0201;
        internal const int WM_RBUTTONDOWN = 0x0204;

        // ***************************************
        // ActiveX control registration functions:
        // ***************************************
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComRegisterFunctionAttribute]
        public static void Register(Type t)
        {
            // Derived controls hide this method with their own static Register to pass other
            // flags, as DeviceControl does.
            ActiveX.RegisterControl(t, 104, OLEMISC_icon);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            ActiveX.UnregisterControl(t);
        }



        public AOControl()
        {
            // Runs the same one-time process setup as AOBase, since this class does not derive
            // from it.
            AOBase.InitializeAO();

            LostFocus += new EventHandler(AxUserControl_LostFocus);
            ControlAdded += new ControlEventHandler(AxUserControl_ControlAdded);
        }

        void AxUserControl_ControlAdded(object sender, ControlEventArgs e)
        {
            // Fires for each direct child that is added, so ValidationHandler can raise Leave and
            // validation when focus leaves the control.
            ActiveX.WireUpHandlers(e.Control, ValidationHandler);
        }

        internal void ValidationHandler(object sender, EventArgs e)
        {
            // Focus that only moved between children inside this control raises nothing.
            if (ContainsFocus)
                return;

            // Leave comes first, then Validating. If a handler cancels and a child is active,
            // focus goes back to that child and Validated is skipped; if it cancels but no child
            // is active, Validated is still raised.
            OnLeave(e);

            if (CausesValidation)
            {
                CancelEventArgs ce = new CancelEventArgs();
                OnValidating(ce);
                if (ce.Cancel && ActiveControl != null)
                {
                    ActiveControl.Focus();
                }
                else
                    OnValidated(e);
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_SETFOCUS:
                    OnEnter(EventArgs.Empty);
                    break;
                case WM_PARENTNOTIFY:
                    switch (m.WParam.ToInt32())
                    {
                        case WM_LBUTTONDOWN:
                        case WM_RBUTTONDOWN:
                            // A left or right click on a child window raises Enter only when focus
                            // is currently outside this control, which avoids a second Enter.
                            if(!ContainsFocus) OnEnter(EventArgs.Empty);
                            break;
                    }
                    break;
                case WM_DESTROY:
                    // Disposing on WM_DESTROY releases the control when its window is destroyed;
                    // the checks prevent a second dispose.
                    if (!this.IsDisposed && !this.Disposing)
                        base.Dispose();
                    break;
            }
            // Every message, including the ones handled above, still reaches the base window
            // procedure.
            base.WndProc(ref m);
        }

        void AxUserControl_LostFocus(object sender, EventArgs e)
        {
            ActiveX.HandleFocus(this);
        }



        #region standard implementation

        /// <summary>
        /// Always reports NA10, because this class stores no error code.
        /// </summary>
        public ErrCode LastError => ErrCode.NA10;

        /// <summary>
        /// Throws NotImplementedException carrying the message; ErrNo is ignored and LastError does
        /// not change.
        /// </summary>
        public void ThrowException(string Message, ErrCode ErrNo) => throw new NotImplementedException(Message);

        /// <summary>
        /// default empty property list, should be overloaded by derived classes
        /// </summary>
        public string[] Properties => new string[0];
        /// <summary>
        /// standard value retrieval by property name
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public object GetProperty(string propertyName)
        {
            // Returns the same boxed float for any name, including unknown ones.
            return ((float)12.4);
        }
        /// <summary>
        /// standard value setting by property name
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        public void SetProperty(string propertyName, object propertyValue)
        {
            // Shows the runtime type name of the value, so a null value throws here before the
            // event is raised.
            MessageBox.Show(String.Format("Habe {0}", propertyValue.GetType().Name));
            Fire_GenericEvent(this, new EventArgs());
        }
        /// <summary>
        /// COM clients receive a short id, a text and an info object through this signature.
        /// </summary>
        [ComVisible(false)]
        /// <summary>
        /// generic events capable of dealing with any number of arguments
        /// </summary>
        /// <param name="id"></param>
        /// <param name="txt"></param>
        /// <param name="info"></param>
        public delegate void GenericEventHandler(
         short id, string txt, object info);
        public event GenericEventHandler GenericEvent;

        void Fire_GenericEvent(object sender, EventArgs e)
        {
            // The message box appears on every call, even when there are no subscribers.
            MessageBox.Show("ARRGG [GenericObj_GenericEvent(object sender, EventArgs e)] und GenericEvent ist: " + (GenericEvent == null ? "null" : GenericEvent.ToString()));
            if (GenericEvent != null)
            {
                // Always passes id 23, a fixed text and this control as the info object.
                GenericEvent((short)23, "ÜÖ pp прима", this);
            }
        }
        #endregion
    }
}
