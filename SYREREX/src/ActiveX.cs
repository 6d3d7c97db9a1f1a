using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SYREREX
{
    /// <summary>
    /// Helpers of the ActiveX controls (AOControl and its subclasses).
    /// Registration is what regasm calls through the controls' [ComRegisterFunction] methods: it
    /// adds the keys that mark a COM class as an ActiveX control (HKCR\CLSID\{guid}\Control,
    /// MiscStatus, ToolboxBitmap32, TypeLib, Version). There is no COM on this system and nothing
    /// here calls regasm, so these functions only run when a .NET host calls Register/Unregister
    /// itself; they then write into (Mono's emulated) registry and nothing else depends on it.
    /// The focus helpers keep the validation events of a hosted control working; the notification
    /// of an OLE container site has no counterpart without COM.
    /// </summary>
    internal static class ActiveX
    {
        private static string ClsidKey(Type t) => @"CLSID\" + t.GUID.ToString("B").ToUpperInvariant();

        /// <summary>
        /// Marks the COM class t as an ActiveX control.
        /// </summary>
        /// <param name="t">the control class</param>
        /// <param name="bitmapId">resource id of the toolbox bitmap in this assembly</param>
        /// <param name="miscStatus">OLEMISC_* flags</param>
        internal static void RegisterControl(Type t, int bitmapId, int miscStatus)
        {
            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(ClsidKey(t)))
            {
                using (k.CreateSubKey("Control")) { }
                using (RegistryKey m = k.CreateSubKey("MiscStatus"))
                {
                    m.SetValue("", "0");
                    using (RegistryKey m1 = m.CreateSubKey("1")) m1.SetValue("", miscStatus.ToString());
                }
                using (RegistryKey b = k.CreateSubKey("ToolboxBitmap32"))
                    b.SetValue("", Assembly.GetExecutingAssembly().Location + ", " + bitmapId);
                using (RegistryKey tl = k.CreateSubKey("TypeLib"))
                    tl.SetValue("", Marshal.GetTypeLibGuidForAssembly(t.Assembly).ToString("B").ToUpperInvariant());
                Version v = t.Assembly.GetName().Version;
                using (RegistryKey ver = k.CreateSubKey("Version"))
                    ver.SetValue("", v.Major + "." + v.Minor);
            }
        }

        /// <summary>
        /// Removes the keys that RegisterControl added.
        /// </summary>
        internal static void UnregisterControl(Type t)
        {
            using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(ClsidKey(t), true))
            {
                if (k == null) return;
                foreach (string sub in new[] { "Control", "MiscStatus", "ToolboxBitmap32", "TypeLib", "Version" })
                    if (k.OpenSubKey(sub) != null) k.DeleteSubKeyTree(sub);
            }
        }

        /// <summary>
        /// Hooks handler to the LostFocus event of ctl and of all controls inside it, so the
        /// hosting control validates when the focus leaves any of them.
        /// </summary>
        internal static void WireUpHandlers(Control ctl, EventHandler handler)
        {
            if (ctl == null) return;
            ctl.LostFocus += handler;
            ctl.ControlAdded += (s, e) => WireUpHandlers(e.Control, handler);
            foreach (Control child in ctl.Controls)
                WireUpHandlers(child, handler);
        }

        /// <summary>
        /// Called when the control loses the focus. In an OLE container the control site is told
        /// of the focus change (IOleControlSite.OnFocus); without COM there is no site, so the
        /// focus change is only logged.
        /// </summary>
        internal static void HandleFocus(UserControl f)
        {
            Logger.Log.Debug(string.Format("{0} lost focus", f.Name));
        }
    }
}
