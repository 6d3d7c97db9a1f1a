/*
 * Builds a synthetic blinking XYZ signal sampled at 1 kHz and wraps it. The tests check that
 * Analyze splits it into per-cycle records with on time, ramp time, peak and chromaticity. They
 * also check that resampling keeps those cycles and that cycles can only be read after Analyze.
 * MakeSignal is the shared fixture, and each test builds a fresh instance, so no Analyze state
 * carries over.
 */
using System;
using Xunit;

namespace SYREREX.Tests
{
    public class BlinkTests
    {
        /// <summary>
        /// 1.5 Hz blinking: off 0.2 s, linear ramp 0 -> 100 in 10 ms, on until 0.5 s, off until
        /// 0.6667 s; 4 periods at 1 kHz. X and Z follow Y with x = 0.5, y = 0.4.
        /// </summary>
        private static BlinkSignal MakeSignal()
        {
            double fs = 1000, period = 1 / 1.5;
            // (int)(4 / 1.5 * 1000) = 2666 samples, so the fourth period ends one sample short of
            // complete.
            int n = (int)(4 * period * fs);
            double[] x = new double[n], y = new double[n], z = new double[n];
            for (int i = 0; i < n; i++)
            {
                // Phase in seconds within the current period; e.g. i = 900 gives 0.9 % 0.6667 =
                // 0.2333, on the plateau.
                double ph = (i / fs) % period;
                double v = ph < 0.2 ? 0 : ph < 0.21 ? (ph - 0.2) / 0.01 * 100 : ph < 0.5 ? 100 : 0;
                // X = 1.25·Y and Z = 0.25·Y give x = 1.25 / 2.5 = 0.5 and y = 1 / 2.5 = 0.4 at
                // every nonzero sample.
                y[i] = v; x[i] = v * 1.25; z[i] = v * 0.25;
            }
            return new BlinkSignal(new Tools.Lighting.SignalProcessing.BlinkSignal(x, y, z, fs));
        }

        [Fact]
        public void AnalyzeFindsCyclesWithOnTimeAndRamp()
        {
            var signal = MakeSignal();
            // OnTrigger is already set before Analyze; 50 is half the 100 peak.
            Assert.Equal(50.0, signal.OnTrigger, 6);
            int count = signal.Analyze(10);
            Assert.Equal(4, count);
            for (int i = 0; i < count; i++)
            {
                BlinkCycle c = signal.GetBlinkCycle(i);
                Assert.InRange(c.OnTime, 0.29, 0.30);        // 0.205 .. 0.5
                // The ramp spans 10 ms from 0 to 100, so the 5 % and 95 % crossings lie 0.5 ms and
                // 9.5 ms into it, 9 ms apart.
                Assert.Equal(9.0, c.RampUpTime_ms, 0);       // 5 % .. 95 % of 10 ms
                Assert.Equal(100, c.MaxLuminance, 6);
                Assert.Equal(0.5, c.Color[0], 3);
                Assert.Equal(0.4, c.Color[1], 3);
                Assert.Equal(c.T.Length, c.Y.Length);
                Assert.Equal(1000, c.SamplingRate);
            }
            // count itself is one past the last valid index.
            Assert.Throws<IndexOutOfRangeException>(() => signal.GetBlinkCycle(count));
        }

        [Fact]
        public void SamplingRateConversionKeepsTheCycles()
        {
            var signal = MakeSignal();
            BlinkSignal slow = signal.SamplingRateConversion(250);
            Assert.Equal(250, slow.SamplingRateHz);
            // Resampling keeps the time span: the last time stamps of both signals agree to two
            // decimals.
            Assert.Equal(signal.T[signal.T.Length - 1], slow.T[slow.T.Length - 1], 2);
            Assert.Equal(4, slow.Analyze(10));
            Assert.InRange(slow.GetBlinkCycle(1).OnTime, 0.29, 0.30);
        }

        [Fact]
        public void GetBlinkCycleBeforeAnalyzeThrows()
        {
            // Reading a cycle is only valid after Analyze; before it, GetBlinkCycle throws
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => MakeSignal().GetBlinkCycle(0));
        }
    }
}
