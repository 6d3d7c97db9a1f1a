using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// A reading of a device: wraps the ZALDEDEX response, whose values COM clients read through
    /// GetProperty / Properties.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IAOBase), typeof(IReading))]
    [Guid("3B1E0C5F-7B0C-4C43-9C55-6A2D5F0E8A41")]
    public class Reading : AOBase, IReading
    {
        protected ZALDEDEX.IO.Response reading;

        /// <summary>
        /// For Java clients only
        /// </summary>
        protected Reading() : base() { }

        internal Reading(ZALDEDEX.IO.Response response) : base()
        {
            reading = response;
            m_WrappedObject = response;
        }
    }
}
