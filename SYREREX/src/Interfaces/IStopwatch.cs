/*
 * Dispatch interface of a stopwatch with Start, Stop and Restart, which reports
 * ElapsedMilliseconds as a double.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of Stopwatch.
    /// </summary>
    [ComVisible(true)]
    [Guid("DA4E2A15-9A11-442D-AAAE-703F82458090")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IStopwatch
    {
        void Start();
        void Stop();
        void Restart();
        double ElapsedMilliseconds { get; }
    }
}
