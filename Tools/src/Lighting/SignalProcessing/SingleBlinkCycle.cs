namespace Tools.Lighting.SignalProcessing
{
    /// <summary>
    /// One cycle (off - on - off) found by <see cref="BlinkAnalysis.Analyze"/>.
    /// </summary>
    public class SingleBlinkCycle
    {
        public double SamplingRate { get; internal set; }

        /// <summary>Time from 5 % to 95 % of MaxLuminance on the rising edge, in ms.</summary>
        public double RampUpTime_ms { get; internal set; }

        public double MaxLuminance { get; internal set; }

        /// <summary>Mean of Y over the on phase.</summary>
        public double AverageLuminance { get; internal set; }

        /// <summary>CIE 1931 chromaticity {x, y} of the on phase; null for a signal without X and Z.</summary>
        public double[] Color { get; internal set; }

        /// <summary>Duration of the on phase (Y at or above the on trigger), in s.</summary>
        public double OnTime { get; internal set; }

        /// <summary>{cycle start, on start, on end, cycle end} in s from the start of the whole signal.</summary>
        public double[] Time { get; internal set; }

        /// <summary>Time of 5 % of MaxLuminance on the rising edge, in ms from the cycle start.</summary>
        public double Time5Percent_ms { get; internal set; }

        /// <summary>Time of 95 % of MaxLuminance on the rising edge, in ms from the cycle start.</summary>
        public double Time95Percent_ms { get; internal set; }

        /// <summary>The samples of this cycle; T starts at 0 with the cycle.</summary>
        public BlinkSignal Signal { get; internal set; }
    }
}
