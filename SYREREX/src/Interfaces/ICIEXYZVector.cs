/*
 * Dispatch interface of a vector with three read-only double components, CIEX, CIEY and CIEZ.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of CIEXYZVector.
    /// </summary>
    [ComVisible(true)]
    [Guid("659BA449-5094-4919-A605-F6CC7759ABF5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICIEXYZVector
    {
        double CIEX { get; }
        double CIEY { get; }
        double CIEZ { get; }
        /// <summary>
        /// Takes the temperature range as two ints, start and end, and returns a double.
        /// </summary>
        double CalculateCCT(int startTemperature, int endTemperature);
    }
}
