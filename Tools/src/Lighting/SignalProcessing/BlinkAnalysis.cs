using System;
using System.Collections.Generic;
using System.Linq;

namespace Tools.Lighting.SignalProcessing
{
    /// <summary>
    /// Splits a blink signal into its cycles and measures each one.
    /// </summary>
    public static class BlinkAnalysis
    {
        /// <summary>
        /// Finds the on phases (Y at or above <see cref="BlinkSignal.OnTrigger"/>) of the signal.
        /// Dips below the trigger shorter than half of 1 / upperBlinkFrequencyLimit_Hz (e.g. PWM
        /// ripple) do not end an on phase. A cycle runs from
        /// the middle of the off phase before an on phase to the middle of the off phase after it,
        /// so only on phases with an off phase on both sides are returned.
        /// </summary>
        public static SingleBlinkCycle[] Analyze(BlinkSignal signal, double upperBlinkFrequencyLimit_Hz)
        {
            if (signal == null) throw new ArgumentNullException(nameof(signal));
            if (upperBlinkFrequencyLimit_Hz <= 0) throw new ArgumentOutOfRangeException(nameof(upperBlinkFrequencyLimit_Hz));
            double[] y = signal.Y;
            double fs = signal.SamplingRateHz;
            double th = signal.OnTrigger;
            int minPeriod = (int)System.Math.Ceiling(fs / upperBlinkFrequencyLimit_Hz);

            // on phases as [first index on, last index on]; a run of samples at or above the
            // trigger that follows the current phase after a gap shorter than half the minimal
            // period is merged into it
            var phases = new List<int[]>();
            for (int i = 0; i < y.Length; i++)
            {
                if (y[i] < th) continue;
                int start = i;
                while (i + 1 < y.Length && y[i + 1] >= th) i++;
                if (phases.Count > 0 && start - phases[phases.Count - 1][1] - 1 < minPeriod / 2)
                    phases[phases.Count - 1][1] = i;
                else
                    phases.Add(new[] { start, i });
            }

            var cycles = new List<SingleBlinkCycle>();
            for (int k = 0; k < phases.Count; k++)
            {
                int on = phases[k][0], off = phases[k][1];
                // needs off phases on both sides
                if (on == 0 || off == y.Length - 1) continue;
                int prevOff = k > 0 ? phases[k - 1][1] : 0;
                int nextOn = k + 1 < phases.Count ? phases[k + 1][0] : y.Length - 1;
                int cs = (prevOff + on) / 2;
                int ce = (off + 1 + nextOn) / 2;
                cycles.Add(Measure(signal, cs, ce, on, off, th));
            }
            return cycles.ToArray();
        }

        /// <summary>
        /// Time (in samples, fractional) where y crosses level between i-1 and i.
        /// </summary>
        private static double Crossing(double[] y, int i, double level)
        {
            if (i <= 0) return i;
            double d = y[i] - y[i - 1];
            return d == 0 ? i : (i - 1) + (level - y[i - 1]) / d;
        }

        private static SingleBlinkCycle Measure(BlinkSignal s, int cs, int ce, int on, int off, double th)
        {
            double fs = s.SamplingRateHz;
            double[] y = s.Y;
            double max = double.MinValue;
            for (int i = cs; i <= ce; i++) max = System.Math.Max(max, y[i]);

            double sumY = 0, sumX = 0, sumZ = 0;
            for (int i = on; i <= off; i++)
            {
                sumY += y[i];
                if (s.X != null) sumX += s.X[i];
                if (s.Z != null) sumZ += s.Z[i];
            }
            int n = off - on + 1;

            double tOn = Crossing(y, on, th);
            // falling crossing between off and off+1
            double tOff = off + (y[off] - th) / (y[off] - y[off + 1]);
            if (y[off] == y[off + 1]) tOff = off + 1;

            int i5 = cs, i95 = cs;
            while (i5 < ce && y[i5] < 0.05 * max) i5++;
            i95 = i5;
            while (i95 < ce && y[i95] < 0.95 * max) i95++;
            double t5 = (Crossing(y, i5, 0.05 * max) - cs) / fs * 1000.0;
            double t95 = (Crossing(y, i95, 0.95 * max) - cs) / fs * 1000.0;

            double[] color = null;
            if (s.X != null && s.Z != null && sumX + sumY + sumZ > 0)
                color = new[] { sumX / (sumX + sumY + sumZ), sumY / (sumX + sumY + sumZ) };

            int len = ce - cs + 1;
            var part = new BlinkSignal(Slice(s.X, cs, len), Slice(y, cs, len), Slice(s.Z, cs, len), fs) { OnTrigger = th };

            return new SingleBlinkCycle
            {
                SamplingRate = fs,
                MaxLuminance = max,
                AverageLuminance = sumY / n,
                Color = color,
                OnTime = (tOff - tOn) / fs,
                Time = new[] { cs / fs, tOn / fs, tOff / fs, ce / fs },
                Time5Percent_ms = t5,
                Time95Percent_ms = t95,
                RampUpTime_ms = t95 - t5,
                Signal = part,
            };
        }

        private static double[] Slice(double[] a, int start, int len)
        {
            if (a == null) return null;
            var r = new double[len];
            Array.Copy(a, start, r, 0, len);
            return r;
        }
    }
}
