using System;
using System.Linq;

namespace Tools.Lighting.Flicker
{
    /// <summary>
    /// Light flickermeter in the manner of IEC TR 61547-1 (the IEC 61000-4-15 flickermeter fed with
    /// light instead of voltage): short-term flicker severity PstLM of a light waveform.
    /// </summary>
    /// <remarks>
    /// Chain: the waveform is taken relative to its mean (relative fluctuation); band pass
    /// 0.05 Hz (first order high pass) .. 35 Hz (sixth order Butterworth low pass); weighting
    /// filter of IEC 61000-4-15 (230 V constants), scaled to gain 1 at 8.8 Hz; squaring and first
    /// order low pass with 300 ms; scaling so that a sinusoidal relative fluctuation of amplitude
    /// 0.0025 at 8.8 Hz gives P_inst = 1 (the calibration point of IEC 61000-4-15 applied to the
    /// relative light fluctuation). The first second is skipped while the filters settle (if the
    /// record is longer than two seconds). PstLM follows from the percentiles of P_inst:
    /// sqrt(0.0314·P0.1 + 0.0525·P1s + 0.0657·P3s + 0.28·P10s + 0.08·P50s).
    /// </remarks>
    public static class IEC61548
    {
        /// <summary>Relative fluctuation amplitude at 8.8 Hz that gives P_inst = 1.</summary>
        public const double CalibrationAmplitude = 0.0025;

        private const double TargetSamplingRate = 2000;

        /// <summary>
        /// Returns { PstLM, maximum of P_inst } of the light waveform <paramref name="data"/>
        /// sampled at <paramref name="samplingRateHz"/>. A dark, empty or unusable record gives { 0, 0 }.
        /// </summary>
        public static double[] CalculatePstLM(int[] data, double samplingRateHz)
        {
            if (data == null)
                return new double[] { 0, 0 };
            return CalculatePstLM(data.Select(v => (double)v).ToArray(), samplingRateHz);
        }

        private static double[] CalculatePstLM(double[] data, double samplingRateHz)
        {
            if (data.Length < 2 || !(samplingRateHz > 0))
                return new double[] { 0, 0 };

            // Block averaging to about 2 kHz; the average is the anti-alias filter.
            int factor = System.Math.Max(1, (int)(samplingRateHz / TargetSamplingRate));
            int n = data.Length / factor;
            if (n < 2)
                return new double[] { 0, 0 };
            double fs = samplingRateHz / factor;
            var x = new double[n];
            for (int i = 0; i < n; i++)
            {
                double sum = 0;
                for (int j = 0; j < factor; j++)
                    sum += data[i * factor + j];
                x[i] = sum / factor;
            }

            double mean = x.Average();
            if (mean <= 0)
                return new double[] { 0, 0 };
            for (int i = 0; i < n; i++)
                x[i] = x[i] / mean - 1;

            double[] pinst = InstantaneousFlickerSensation(x, fs);

            int skip = n > 2 * fs ? (int)fs : 0;
            double[] sorted = pinst.Skip(skip).OrderBy(v => v).ToArray();
            double pinstMax = sorted[sorted.Length - 1];

            Func<double, double> p = percent => Percentile(sorted, percent);
            double p50s = (p(30) + p(50) + p(80)) / 3;
            double p10s = (p(6) + p(8) + p(10) + p(13) + p(17)) / 5;
            double p3s = (p(2.2) + p(3) + p(4)) / 3;
            double p1s = (p(0.7) + p(1) + p(1.5)) / 3;
            double p01 = p(0.1);
            double pst = System.Math.Sqrt(0.0314 * p01 + 0.0525 * p1s + 0.0657 * p3s + 0.28 * p10s + 0.08 * p50s);
            return new double[] { pst, pinstMax };
        }

        /// <summary>Level exceeded during <paramref name="percent"/> % of the time.</summary>
        private static double Percentile(double[] sortedAscending, double percent)
        {
            int index = (int)System.Math.Round((1 - percent / 100.0) * (sortedAscending.Length - 1));
            return sortedAscending[System.Math.Max(0, System.Math.Min(sortedAscending.Length - 1, index))];
        }

        /// <summary>P_inst of the relative fluctuation <paramref name="x"/> (blocks 3 and 4).</summary>
        internal static double[] InstantaneousFlickerSensation(double[] x, double fs)
        {
            double twoPi = 2 * System.Math.PI;
            var filters = new[]
            {
                Section.FirstOrder(1, 0, 1, twoPi * 0.05, fs),
                ButterworthSection(35, 0.5176, fs),
                ButterworthSection(35, 0.7071, fs),
                ButterworthSection(35, 1.9319, fs),
                WeightingA(fs),
                WeightingB(fs),
            };
            double gain = 1.0 / WeightingGain(8.8);

            double tau = 0.3;
            var smoothing = Section.FirstOrder(0, 1, tau, 1, fs);
            double scale = 2.0 / (CalibrationAmplitude * CalibrationAmplitude);

            var result = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                double v = x[i];
                foreach (Section s in filters)
                    v = s.Process(v);
                v *= gain;
                result[i] = scale * smoothing.Process(v * v);
            }
            return result;
        }

        // Weighting filter of IEC 61000-4-15 (230 V lamp):
        // H(s) = k·w1·s / (s² + 2λ·s + w1²) · (1 + s/w2) / ((1 + s/w3)·(1 + s/w4)).
        private const double K = 1.74802;
        private static readonly double Lambda = 2 * System.Math.PI * 4.05981;
        private static readonly double W1 = 2 * System.Math.PI * 9.15494;
        private static readonly double W2 = 2 * System.Math.PI * 2.27979;
        private static readonly double W3 = 2 * System.Math.PI * 1.22535;
        private static readonly double W4 = 2 * System.Math.PI * 21.9;

        private static Section WeightingA(double fs)
        {
            return Section.SecondOrder(0, K * W1, 0, 1, 2 * Lambda, W1 * W1, fs);
        }

        private static Section WeightingB(double fs)
        {
            return Section.SecondOrder(0, 1 / W2, 1, 1 / (W3 * W4), 1 / W3 + 1 / W4, 1, fs);
        }

        private static double WeightingGain(double frequency)
        {
            var s = new System.Numerics.Complex(0, 2 * System.Math.PI * frequency);
            var h = K * W1 * s / (s * s + 2 * Lambda * s + W1 * W1) * (1 + s / W2) / ((1 + s / W3) * (1 + s / W4));
            return h.Magnitude;
        }

        private static Section ButterworthSection(double cornerHz, double q, double fs)
        {
            double w = 2 * System.Math.PI * cornerHz;
            return Section.SecondOrder(0, 0, w * w, 1, w / q, w * w, fs);
        }

        /// <summary>Digital filter section made from an analog one by the bilinear transform.</summary>
        private class Section
        {
            private readonly double _b0, _b1, _b2, _a1, _a2;
            private double _x1, _x2, _y1, _y2;

            private Section(double b0, double b1, double b2, double a1, double a2)
            {
                _b0 = b0; _b1 = b1; _b2 = b2; _a1 = a1; _a2 = a2;
            }

            /// <summary>H(s) = (n2·s² + n1·s + n0) / (d2·s² + d1·s + d0).</summary>
            public static Section SecondOrder(double n2, double n1, double n0, double d2, double d1, double d0, double fs)
            {
                double k = 2 * fs;
                double kk = k * k;
                double a0 = d2 * kk + d1 * k + d0;
                return new Section(
                    (n2 * kk + n1 * k + n0) / a0,
                    (-2 * n2 * kk + 2 * n0) / a0,
                    (n2 * kk - n1 * k + n0) / a0,
                    (-2 * d2 * kk + 2 * d0) / a0,
                    (d2 * kk - d1 * k + d0) / a0);
            }

            /// <summary>H(s) = (n1·s + n0) / (d1·s + d0).</summary>
            public static Section FirstOrder(double n1, double n0, double d1, double d0, double fs)
            {
                double k = 2 * fs;
                double a0 = d1 * k + d0;
                return new Section((n1 * k + n0) / a0, (-n1 * k + n0) / a0, 0, (-d1 * k + d0) / a0, 0);
            }

            public double Process(double x)
            {
                double y = _b0 * x + _b1 * _x1 + _b2 * _x2 - _a1 * _y1 - _a2 * _y2;
                _x2 = _x1;
                _x1 = x;
                _y2 = _y1;
                _y1 = y;
                return y;
            }
        }
    }
}
