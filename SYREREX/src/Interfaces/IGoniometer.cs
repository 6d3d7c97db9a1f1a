/*
 * Dispatch interface of a goniometer connected through two URIs and moved with MoveTo, which
 * returns a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of Goniometer.
    /// </summary>
    [ComVisible(true)]
    [Guid("ABF2527B-59D5-4EFB-AAFC-68CB9A8857E2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IGoniometer
    {
        void Connect(string GoniometerUnitUri, string ControlUnitUri);
        void Disconnect();
        /// <summary>
        /// All arguments except A1 and A2 are optional: by default two attempts per axis, maxSpeed
        /// 0 and no stop.
        /// </summary>
        bool MoveTo(float A1, float A2, int attemptsA1 = 2, int attemptsA2 = 2, int maxSpeed1 = 0,
            int maxSpeed2 = 0, bool stopA1 = false, bool stopA2 = false);
    }
}
