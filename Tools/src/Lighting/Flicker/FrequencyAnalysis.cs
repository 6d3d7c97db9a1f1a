using System;
using System.Linq;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;
using Tools.Math.Ranges;

namespace Tools.Lighting.Flicker
{
    /// <summary>Spectrum of a sampled light signal (FFT through MathNet.Numerics).</summary>
    public static class FrequencyAnalysis
    {
        /// <summary>
        /// One-sided amplitude spectrum of <paramref name="data"/> sampled at
        /// <paramref name="samplingRateHz"/>. For N samples the result has N/2 bins with spacing
        /// fs/N: bin 0 is the mean (DC), bin k &gt; 0 the amplitude of the sine at k·fs/N, e.g. a
        /// signal 10 + 2·sin gives 10 in bin 0 and 2 in the bin of the sine. With
        /// <paramref name="removeMean"/> the mean is subtracted first, so bin 0 is 0.
        /// </summary>
        public static void FFT(float[] data, double samplingRateHz, bool removeMean, out FloatRange frequencies, out double[] amplitudes)
        {
            double[] values = data == null ? new double[0] : data.Select(v => (double)v).ToArray();
            FFT(values, samplingRateHz, removeMean, out frequencies, out amplitudes);
        }

        public static void FFT(int[] data, double samplingRateHz, bool removeMean, out FloatRange frequencies, out double[] amplitudes)
        {
            double[] values = data == null ? new double[0] : data.Select(v => (double)v).ToArray();
            FFT(values, samplingRateHz, removeMean, out frequencies, out amplitudes);
        }

        private static void FFT(double[] values, double samplingRateHz, bool removeMean, out FloatRange frequencies, out double[] amplitudes)
        {
            int n = values.Length;
            if (n < 2 || samplingRateHz <= 0)
            {
                frequencies = new FloatRange(0, 0, 0);
                amplitudes = new double[0];
                return;
            }
            double mean = removeMean ? values.Average() : 0;
            var spectrum = new Complex[n];
            for (int i = 0; i < n; i++)
                spectrum[i] = new Complex(values[i] - mean, 0);
            Fourier.Forward(spectrum, FourierOptions.Matlab);

            int bins = n / 2;
            amplitudes = new double[bins];
            amplitudes[0] = spectrum[0].Magnitude / n;
            for (int k = 1; k < bins; k++)
                amplitudes[k] = 2 * spectrum[k].Magnitude / n;
            frequencies = new FloatRange(0, float.NaN, (float)(samplingRateHz / n), bins);
        }

        /// <summary>
        /// Frequency of the strongest component above <paramref name="minFrequency"/>; the DC bin
        /// is never taken. The peak position is refined by a parabola through the peak bin and its
        /// neighbours. 0 if the spectrum has no such bin.
        /// </summary>
        public static double FindBaseFrequency(double[] amplitudes, FloatRange frequencies, double minFrequency)
        {
            if (amplitudes == null || amplitudes.Length < 2)
                return 0;
            FloatRangeEnumerator f = frequencies.GetEnumerator(true);
            int best = -1;
            for (int k = 1; k < amplitudes.Length; k++)
            {
                if (f.At(k) < minFrequency)
                    continue;
                if (best < 0 || amplitudes[k] > amplitudes[best])
                    best = k;
            }
            if (best < 0 || amplitudes[best] <= 0)
                return 0;

            double offset = 0;
            if (best > 1 && best < amplitudes.Length - 1)
            {
                double left = amplitudes[best - 1], centre = amplitudes[best], right = amplitudes[best + 1];
                double denominator = left - 2 * centre + right;
                if (denominator != 0)
                    offset = 0.5 * (left - right) / denominator;
            }
            return f.At(best) + offset * frequencies.Step;
        }
    }
}
