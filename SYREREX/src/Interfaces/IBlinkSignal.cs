/*
 * Dispatch interface of a sampled signal, with its X, Y, Z and T arrays and its sampling rate, a
 * call that resamples it, and calls that analyse it and hand out BlinkCycle objects by index.
 */
using System;
using System.Runtime.InteropServices;

namespace SYREREX
{
    /// <summary>
    /// COM interface of BlinkSignal.
    /// </summary>
    [ComVisible(true)]
    [Guid("865DB12F-44E9-48FA-8B11-53919021E599")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IBlinkSignal
    {
        double OnTrigger { get; }
        double SamplingRateHz { get; }
        double[] X { get; }
        double[] Y { get; }
        double[] Z { get; }
        double[] T { get; }
        /// <summary>
        /// Returns the BlinkSignal class type, not IBlinkSignal.
        /// </summary>
        BlinkSignal SamplingRateConversion(double newSamplingRateHz);
        int Analyze(double upperBlinkFrequencyLimit_Hz);
        BlinkCycle GetBlinkCycle(int index);
    }
}
