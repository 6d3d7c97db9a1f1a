/*
 * Dispatch interface with one call that fills two float readings, Sensor0 and Sensor1, through ref
 * parameters instead of a return value.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of TFIndustrialDual020mA.
    /// </summary>
    [ComVisible(true)]
    [Guid("50717197-81AC-4CA3-835D-3BD3260F009F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITFIndustrialDual020mA
    {
        void GetCurrent(ref float Sensor0, ref float Sensor1);
    }
}
