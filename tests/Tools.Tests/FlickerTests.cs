using System.Linq;
using Tools.Lighting.Flicker;
using Tools.Math.Ranges;
using Xunit;

namespace Tools.Tests
{
    // Flicker metrics (011 FlickerResult / EnergyStarMeasurement / IEC63158Result / IEC61547 results)
    // on synthetic light waveforms with known answers.
    public class FlickerTests
    {
        private static float[] Sine(double mean, double amplitude, double frequency, double fs, double seconds)
        {
            int n = (int)System.Math.Round(fs * seconds);
            return Enumerable.Range(0, n)
                .Select(i => (float)(mean + amplitude * System.Math.Sin(2 * System.Math.PI * frequency * i / fs)))
                .ToArray();
        }

        [Fact]
        public void SineWave_GivesPercentFlickerFlickerIndexAndBaseFrequency()
        {
            // 100 ± 40 at 100 Hz, 0.5 s at 10 kHz: percent flicker 40 %, flicker index 40 / (pi * 100).
            float[] y = Sine(100, 40, 100, 10000, 0.5);

            Assert.Equal(40f, FlickerCalculations.PercentFlicker(y), 1);
            Assert.Equal(40 / (System.Math.PI * 100), FlickerCalculations.FlickerIndex(y), 3);

            FrequencyAnalysis.FFT(y, 10000, false, out FloatRange freq, out double[] amp);
            Assert.Equal(2500, amp.Length);
            Assert.Equal(100.0, amp[0], 3);
            Assert.Equal(100.0, FrequencyAnalysis.FindBaseFrequency(amp, freq, 0), 1);
            Assert.Equal(40.0, amp.Skip(1).Max(), 1);

            // Ten periods of 100 Hz at 10 kHz are 1000 samples, scaled so the maximum is 1.
            FlickerCalculations.Get10Periods(y, 10f, 100f, out float[] periods);
            Assert.Equal(1000, periods.Length);
            Assert.Equal(1f, periods.Max(), 4);
            Assert.Equal(60f / 140f, periods.Min(), 3);
        }

        [Fact]
        public void SquareWave_FlickerIndexIsOneMinusDutyCycle()
        {
            // 25 % duty cycle between 0 and 1: flicker index 0.75, percent flicker 100 %.
            float[] y = Enumerable.Range(0, 4000).Select(i => (i % 400) < 100 ? 1f : 0f).ToArray();
            Assert.Equal(0.75f, FlickerCalculations.FlickerIndex(y), 3);
            Assert.Equal(100f, FlickerCalculations.PercentFlicker(y), 3);
        }

        [Fact]
        public void Svm_IsOneAtTheVisibilityThreshold()
        {
            // 10 periods of a 100 Hz sine whose relative amplitude equals the threshold T(100 Hz).
            double threshold = IEC63158.VisibilityThreshold(100);
            Assert.Equal(0.2563, threshold, 3);
            float[] y = Sine(1, threshold, 100, 20000, 0.1);
            Assert.Equal(1.0, IEC63158.CalculateSVM(y, 20000), 2);
            // Steady light is invisible.
            Assert.Equal(0.0, IEC63158.CalculateSVM(Enumerable.Repeat(5f, 2000).ToArray(), 20000), 6);
        }

        [Fact]
        public void PstLM_CalibrationPointGivesInstantaneousSensationOne()
        {
            // Relative light fluctuation 0.0025 at 8.8 Hz for 20 s sampled at 2 kHz.
            int[] data = Sine(100000, 250, 8.8, 2000, 20).Select(v => (int)System.Math.Round(v)).ToArray();
            double[] result = IEC61548.CalculatePstLM(data, 2000);
            Assert.InRange(result[1], 0.95, 1.10);
            // P_inst stays about 1, so PstLM = sqrt(0.0314 + 0.0525 + 0.0657 + 0.28 + 0.08) ~ 0.71.
            Assert.InRange(result[0], 0.68, 0.76);

            double[] steady = IEC61548.CalculatePstLM(Enumerable.Repeat(1000, 40000).ToArray(), 2000);
            Assert.Equal(0.0, steady[0], 6);
        }
    }
}
