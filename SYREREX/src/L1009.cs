/*
 * Wraps a ZALDEDEX.IO.ELVIFEN.L1009 as a COM-visible sensor by storing it in the base
 * ELVIFEN42Device field. Everything beyond construction comes from Sensor.
 */
using System;
using ZALDEDEX.IO.ELVIFEN;

namespace SYREREX
{
    /// <summary>
    /// Implements interface L1009 for the L1009
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IDevice), typeof(ISensor), typeof(IL1009))]
    [System.Runtime.InteropServices.Guid("863E58D4-B221-4F1E-9670-4494F679C26E")]
    public class L1009 : Sensor, IL1009
    {
        /// <summary>
        /// This internal constructor lets code in the assembly wrap an existing device; the public
        /// one creates a new device and chains here.
        /// </summary>
        internal L1009(ZALDEDEX.IO.ELVIFEN.L1009 device)
        {
            ELVIFEN42Device = device;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public L1009() : this(new ZALDEDEX.IO.ELVIFEN.L1009())
        {
        }
    }
}
