using System;
using System.Linq;
using Tools.Math.Ranges;

namespace Tools.Lighting.Flicker
{
    /// <summary>
    /// Stroboscopic visibility measure SVM of IEC TR 63158 (CIE TN 006:2016).
    /// </summary>
    public static class IEC63158
    {
        /// <summary>Highest frequency taken into account (Hz).</summary>
        public const double MaxFrequency = 2000;

        private const double Exponent = 3.7;

        /// <summary>
        /// Visibility threshold of a sine modulation of frequency f (relative amplitude at which it
        /// is just seen): T(f) = 1 / (1 + e^(−0.00518·(f − 306.6))) + 20·e^(−f / 10).
        /// </summary>
        public static double VisibilityThreshold(double frequency)
        {
            return 1.0 / (1.0 + System.Math.Exp(-0.00518 * (frequency - 306.6))) + 20.0 * System.Math.Exp(-frequency / 10.0);
        }

        /// <summary>
        /// SVM = (Σ (C_m / T_m)^3.7)^(1/3.7) over the Fourier components m of the waveform from
        /// above 0 Hz up to 2 kHz, where C_m is the amplitude relative to the mean light level and
        /// T_m the visibility threshold at its frequency. SVM 1 is the visibility threshold; e.g. a
        /// 100 Hz sine modulation of relative amplitude 0.256 gives about 1. The signal should
        /// hold whole periods. 0 for a dark signal.
        /// </summary>
        public static double CalculateSVM(float[] data, double samplingRateHz)
        {
            if (data == null || data.Length < 2 || samplingRateHz <= 0)
                return 0;
            FloatRange frequencies;
            double[] amplitudes;
            FrequencyAnalysis.FFT(data, samplingRateHz, false, out frequencies, out amplitudes);
            double dc = amplitudes[0];
            if (dc <= 0)
                return 0;
            FloatRangeEnumerator f = frequencies.GetEnumerator(true);
            double sum = 0;
            for (int k = 1; k < amplitudes.Length; k++)
            {
                double frequency = f.At(k);
                if (frequency > MaxFrequency)
                    break;
                double relative = amplitudes[k] / dc;
                sum += System.Math.Pow(relative / VisibilityThreshold(frequency), Exponent);
            }
            return System.Math.Pow(sum, 1.0 / Exponent);
        }
    }
}
