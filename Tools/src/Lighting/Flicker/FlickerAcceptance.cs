using System;

namespace Tools.Lighting.Flicker
{
    /// <summary>
    /// Acceptability rating of stroboscopic flicker from its frequency and percent flicker, on the
    /// scale −2 (very unacceptable) .. +2 (very acceptable) of the ASSIST recommendations. The
    /// rating is log-linear: A = 1.6·log10(f) − 1.8·log10(percent flicker) − 1.4, so it rises
    /// with the frequency and falls with the modulation; e.g. 100 Hz at 10 % rates 0 (neutral).
    /// Ratings are limited to −2 .. +2.
    /// </summary>
    public static class FlickerAcceptance
    {
        private const double FrequencyWeight = 1.6;
        private const double PercentWeight = 1.8;
        private const double Offset = -1.4;

        /// <summary>Rating of a flicker of <paramref name="frequency"/> Hz and <paramref name="percentFlicker"/> %.</summary>
        public static double Acceptance(double frequency, double percentFlicker)
        {
            if (percentFlicker <= 0)
                return 2;
            if (frequency <= 0)
                return -2;
            double a = FrequencyWeight * System.Math.Log10(frequency) - PercentWeight * System.Math.Log10(percentFlicker) + Offset;
            return System.Math.Max(-2, System.Math.Min(2, a));
        }

        /// <summary>Percent flicker that gives the rating <paramref name="acceptance"/> at <paramref name="frequency"/> Hz.</summary>
        public static double PercentFlicker(double acceptance, double frequency)
        {
            return System.Math.Pow(10, (FrequencyWeight * System.Math.Log10(frequency) + Offset - acceptance) / PercentWeight);
        }

        /// <summary>Frequency (Hz) that gives the rating <paramref name="acceptance"/> at <paramref name="percentFlicker"/> %.</summary>
        public static double FlickerFrequency(double acceptance, double percentFlicker)
        {
            return System.Math.Pow(10, (acceptance + PercentWeight * System.Math.Log10(percentFlicker) - Offset) / FrequencyWeight);
        }
    }
}
