/*
 * Read-only dispatch interface of one blink cycle, with scalar figures of the cycle and arrays of
 * samples; no member sets anything.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of BlinkCycle.
    /// </summary>
    [ComVisible(true)]
    [Guid("5F48AE52-C149-42B1-95FE-43AC663510BC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IBlinkCycle
    {
        double SamplingRate { get; }
        double RampUpTime_ms { get; }
        double MaxLuminance { get; }
        double[] Color { get; }
        double AverageLuminance { get; }
        double OnTime { get; }
        double[] Time { get; }
        double Time5Percent_ms { get; }
        double Time95Percent_ms { get; }
        /// <summary>
        /// These are four double arrays with the same names as the sample arrays of IBlinkSignal.
        /// </summary>
        double[] X { get; }
        double[] Y { get; }
        double[] Z { get; }
        double[] T { get; }
    }
}
