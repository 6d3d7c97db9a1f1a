using System;
using System.Linq;

namespace Tools.Lighting.SignalProcessing
{
    /// <summary>
    /// A sampled light signal of a blinking source: Y (luminance or intensity) and, for colour
    /// heads, X and Z, taken at a constant sampling rate. T holds the sample times in seconds.
    /// </summary>
    public class BlinkSignal
    {
        /// <summary>
        /// Level of Y at and above which the source counts as on. Set to half the peak of Y when
        /// the signal is created.
        /// </summary>
        public double OnTrigger { get; set; }

        public double SamplingRateHz { get; }

        public double[] X { get; }
        public double[] Y { get; }
        public double[] Z { get; }
        public double[] T { get; }

        /// <summary>
        /// Luminance only signal; X and Z stay null.
        /// </summary>
        public BlinkSignal(double[] y, double samplingRateHz) : this(null, y, null, samplingRateHz) { }

        public BlinkSignal(double[] x, double[] y, double[] z, double samplingRateHz)
        {
            if (y == null) throw new ArgumentNullException(nameof(y));
            if (samplingRateHz <= 0) throw new ArgumentOutOfRangeException(nameof(samplingRateHz));
            X = x;
            Y = y;
            Z = z;
            SamplingRateHz = samplingRateHz;
            T = new double[y.Length];
            for (int i = 0; i < T.Length; i++) T[i] = i / samplingRateHz;
            OnTrigger = y.Length > 0 ? 0.5 * y.Max() : 0;
        }

        /// <summary>
        /// Resamples the signal to a new rate by linear interpolation between neighbouring samples.
        /// The new signal covers the same time span and keeps the on trigger level.
        /// </summary>
        public BlinkSignal SamplingRateConversion(double newSamplingRateHz)
        {
            if (newSamplingRateHz <= 0) throw new ArgumentOutOfRangeException(nameof(newSamplingRateHz));
            double duration = Y.Length > 0 ? (Y.Length - 1) / SamplingRateHz : 0;
            int n = Y.Length > 0 ? (int)System.Math.Floor(duration * newSamplingRateHz + 1e-9) + 1 : 0;
            var result = new BlinkSignal(Resample(X, n, newSamplingRateHz), Resample(Y, n, newSamplingRateHz), Resample(Z, n, newSamplingRateHz), newSamplingRateHz);
            result.OnTrigger = OnTrigger;
            return result;
        }

        private double[] Resample(double[] values, int n, double newRate)
        {
            if (values == null) return null;
            var r = new double[n];
            for (int i = 0; i < n; i++)
            {
                double pos = i / newRate * SamplingRateHz;
                int i0 = System.Math.Min((int)System.Math.Floor(pos), values.Length - 1);
                int i1 = System.Math.Min(i0 + 1, values.Length - 1);
                double f = pos - i0;
                r[i] = values[i0] + (values[i1] - values[i0]) * f;
            }
            return r;
        }
    }
}
