/*
 * COM device that creates its own ZALDEDEX.IO.GenericDevice and forwards Trigger, Clear, Local and
 * Remote to it.
 */
using System;
using System.Runtime.InteropServices;
using ZALDEDEX.Quantities;
using ZALDEDEX.IO;
using log4net;

namespace SYREREX
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IDevice), typeof(IGenericDevice))]
    [Guid("451A47A0-BDC1-4DA8-A694-F79C70DC7166")]
    public class GenericDevice : Device, IGenericDevice
    {
        /// <summary>
        /// Each instance wraps a fresh device, which also fills AOBase's name-based property table.
        /// </summary>
        public GenericDevice() : base(new ZALDEDEX.IO.GenericDevice()) { }

        /// <summary>
        /// Unlike Connect, these calls do no error-code mapping, so exceptions from the wrapped
        /// device pass through unchanged.
        /// </summary>
        public void Trigger() => ((ZALDEDEX.IO.GenericDevice)m_WrappedObject).Trigger();

        public new void Clear() => ((ZALDEDEX.IO.GenericDevice)m_WrappedObject).Clear();

        public void Local() => ((ZALDEDEX.IO.GenericDevice)m_WrappedObject).Local();

        public void Remote() => ((ZALDEDEX.IO.GenericDevice)m_WrappedObject).Remote();
    }
}
