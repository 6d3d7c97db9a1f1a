using System;
using System.Linq;

namespace Tools.Lighting.Flicker
{
    /// <summary>
    /// Flicker metrics of a light waveform as used by ENERGY STAR (IES definitions): percent
    /// flicker and flicker index.
    /// </summary>
    public static class FlickerCalculations
    {
        /// <summary>
        /// Percent flicker (modulation depth) 100 · (max − min) / (max + min), e.g. a signal
        /// between 20 and 80 has 60 %. 0 for an empty or dark signal.
        /// </summary>
        public static float PercentFlicker(float[] data)
        {
            if (data == null || data.Length == 0)
                return 0;
            float max = data.Max();
            float min = data.Min();
            if (max + min <= 0)
                return 0;
            return 100f * (max - min) / (max + min);
        }

        /// <summary>
        /// Flicker index: the area of the waveform above its mean divided by the total area,
        /// taken over the whole signal (which should hold whole periods), e.g. 0.75 for a square
        /// wave between 0 and 1 with 25 % duty cycle (1 − duty cycle). 0 for an empty or dark signal.
        /// </summary>
        public static float FlickerIndex(float[] data)
        {
            if (data == null || data.Length == 0)
                return 0;
            double mean = data.Average(v => (double)v);
            double total = 0;
            double above = 0;
            foreach (float v in data)
            {
                total += v;
                if (v > mean)
                    above += v - mean;
            }
            if (total <= 0)
                return 0;
            return (float)(above / total);
        }

        /// <summary>
        /// Cuts ten periods of the base <paramref name="frequency"/> out of the signal (sampled at
        /// <paramref name="samplingRatekHz"/> kHz) and scales them so that the largest value is 1.
        /// The cut starts at the first rise through the mean, so the curve begins at the start of
        /// a period. A signal shorter than ten periods is taken whole. Without a frequency the
        /// result is empty.
        /// </summary>
        public static void Get10Periods(float[] data, float samplingRatekHz, float frequency, out float[] dataPeriods)
        {
            dataPeriods = new float[0];
            if (data == null || data.Length == 0 || frequency <= 0 || samplingRatekHz <= 0
                || float.IsNaN(frequency) || float.IsInfinity(frequency))
                return;

            double samplesPerPeriod = samplingRatekHz * 1000.0 / frequency;
            int count = (int)System.Math.Round(10 * samplesPerPeriod);
            if (count < 1)
                return;

            int start = 0;
            if (count < data.Length)
            {
                double mean = data.Average(v => (double)v);
                int searchEnd = System.Math.Min(data.Length - count, (int)System.Math.Ceiling(samplesPerPeriod));
                for (int i = 1; i <= searchEnd; i++)
                {
                    if (data[i - 1] < mean && data[i] >= mean)
                    {
                        start = i;
                        break;
                    }
                }
            }
            else
            {
                count = data.Length;
            }

            var periods = new float[count];
            Array.Copy(data, start, periods, 0, count);
            float max = periods.Max();
            if (max > 0)
            {
                for (int i = 0; i < count; i++)
                    periods[i] /= max;
            }
            dataPeriods = periods;
        }
    }
}
