/*
 * Exposes a telecontrol device to COM by building a new ZALDEDEX TeleControl and handing it to the
 * Device base class as the wrapped object; TC casts that wrapped object back to the concrete type
 * for typed access.
 */
using System;
using System.Runtime.InteropServices;
using ZALDEDEX.IO.ELVIFEN;
using ZALDEDEX;

namespace SYREREX
{
    /// <summary>
    /// Summary description for TeleControl.
    /// </summary>
    [ClassInterface( ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IDevice), typeof(ITeleControl))]
    [Guid( "5AF49B9D-FAA9-45C2-A630-6D67B1414D85" )]
    public class TeleControl : Device, ITeleControl
    {
        protected ZALDEDEX.IO.ELVIFEN.TeleControl TC { get { return (ZALDEDEX.IO.ELVIFEN.TeleControl)base.m_WrappedObject; } }

        public TeleControl() : base(new ZALDEDEX.IO.ELVIFEN.TeleControl())
        {
        }
    }
}
