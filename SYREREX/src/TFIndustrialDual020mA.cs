/*
 * Wraps a ZALDEDEX.IO.Tinkerforge.TFIndustrialDual020mA current sensor for COM clients. The device
 * is stored in ELVIFEN42Device, and both inputs are read at once through GetCurrent.
 */
using System;
using ZALDEDEX.IO.Tinkerforge;

namespace SYREREX
{
    /// <summary>
    /// COM-Interface for TFIndustrialDual020mA.cs
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(IDevice), typeof(ISensor), typeof(ITFIndustrialDual020mA))]
    [System.Runtime.InteropServices.Guid("0DCAC265-BBC2-46D1-83A2-ECAB46DA767E")]
    public sealed class TFIndustrialDual020mA : Sensor, ITFIndustrialDual020mA
    {
        internal TFIndustrialDual020mA(ZALDEDEX.IO.Tinkerforge.TFIndustrialDual020mA dual020mA)
        {
            ELVIFEN42Device = dual020mA;
        }

        public TFIndustrialDual020mA() : this(new ZALDEDEX.IO.Tinkerforge.TFIndustrialDual020mA())
        {
        }

        /// <summary>
        /// The incoming values of both ref arguments are ignored, because the wrapped call assigns
        /// them through out. The cast throws InvalidCastException if ELVIFEN42Device holds another
        /// type.
        /// </summary>
        public void GetCurrent(ref float Sensor0, ref float Sensor1)
        {
            ((ZALDEDEX.IO.Tinkerforge.TFIndustrialDual020mA)ELVIFEN42Device).GetCurrent(out Sensor0, out Sensor1);
        }
    }


}
