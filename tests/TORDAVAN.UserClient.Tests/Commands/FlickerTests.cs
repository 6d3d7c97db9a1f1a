/*
 * Runs FlickerCommand against the fixture's simulated laboratory, with the lamp's output replaced
 * by one sampled sine period, and checks the results each regulation writes to the repository.
 * Flicker builds the waveform on a laboratory and creates the command through the fixture, so its
 * result IDs can be resolved through _f.Repository. The EnergyStar, IEC 63158 and IEC 61547 tests
 * run the command directly. The last test runs it as the program that a FlickerMeasurement creates
 * for itself, under voltage control.
 */
using System;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using Tools.Math.Ranges;
using VELNENEX.Core;
using Xunit;
using ResultUnit = TORDAVAN.General.Result.ResultUnit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary> Flicker measured by the flicker unit of the laboratory </summary>
    public class FlickerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own fixture,
        /// laboratory and repository, and Dispose releases them afterwards.
        /// </summary>
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        /// <summary> the shipped flicker unit (ObmeLix\System\Hardware\Flicker-Unit) and a lamp of output 1 + depth·sin(2π·frequency·t) </summary>
        private FlickerCommand Flicker(ObjectID regulation, Laboratory.SimulatedLaboratory lab, double frequency, double depth)
        {
            // The 200 samples span exactly one period because the spacing on the time axis is 1 /
            // frequency / 200; at 100 Hz that is 50 µs, or 10 ms in all.
            var period = new float[200];                // one period, 200 samples
            for (int i = 0; i < period.Length; i++)
                period[i] = 1f + (float)(depth * Math.Sin(2 * Math.PI * i / period.Length));
            lab.Waveform = new Function1D(new FloatRange(0f, float.NaN, (float)(1 / frequency / period.Length), period.Length), period, ResultUnit.Time, ResultUnit.Illuminance);

            // The command is created in the fixture's repository, where the IDs in FlickerResults
            // are later looked up.
            var flicker = _f.Create<FlickerCommand>(FlickerCommand._ClassID);
            flicker.Regulation = regulation;            // oversampling 8x and auto range are the defaults
            return flicker;
        }

        private FlickerCommand EnergyStarOnSineLamp() => Flicker(FlickerRegulation.EnergyStarRegulation, _f.Lab, 100, 0.6);

        [Fact]
        public void Energy_star_flicker_of_a_sine_modulated_lamp_gives_its_percent_flicker_and_flicker_index()
        {
            var flicker = EnergyStarOnSineLamp();
            // Without PowerOn the simulated lamp is dark and the command fails, as the next test
            // shows.
            _f.Lab.PowerOn = true;

            Assert.Equal(CommandState.csDone, flicker.Execute(_f.Lab));

            Assert.Equal(0, flicker.Status);
            Assert.Equal(FlickerSamplingRates.SamplingRates.Rate131, flicker.SamplingRate);
            var result = _f.Repository.TryGet<EnergyStarMeasurement>(Assert.Single(flicker.FlickerResults));
            Assert.Equal("Flicker-Unit", result.Name);
            // 60000 / 458 is about 131 (kHz), and divided by the oversampling of 8 it is about
            // 16.375.
            Assert.Equal(60000f / 458 / 8, result.EffectiveSamplingRate, 3);   // 131 kHz / 8 in kHz
            Assert.Equal(100f, result.Frequency, 0);
            // For this lamp, 100 · (1.6 - 0.4) / (1.6 + 0.4) = 60.
            Assert.Equal(60f, result.PercentFlicker, 0);                         // 100 (max - min) / (max + min)
            // 0.6 / π is about 0.191.
            Assert.Equal(0.6 / Math.PI, result.FlickerIndex, 2);                 // area above the mean / total area
            Assert.Equal(60f, result.Device_PercentFlicker, 0);
        }

        [Fact]
        public void Flicker_of_a_dark_lamp_fails_with_no_signal_and_keeps_no_results()
        {
            var flicker = EnergyStarOnSineLamp();      // the lamp is off

            // With no light the command ends in csError with Status -2 and adds nothing to
            // FlickerResults.
            Assert.Equal(CommandState.csError, flicker.Execute(_f.Lab));

            Assert.Equal(-2, flicker.Status);
            Assert.Equal(0, flicker.FlickerResults.Count);
        }

        [Fact]
        public void Iec63158_stroboscopic_visibility_of_a_100_Hz_sine_is_its_depth_over_the_threshold()
        {
            var flicker = Flicker(FlickerRegulation.IEC63158Regulation, _f.Lab, 100, 0.6);
            _f.Lab.PowerOn = true;

            Assert.Equal(CommandState.csDone, flicker.Execute(_f.Lab));

            var result = _f.Repository.TryGet<IEC63158Result>(Assert.Single(flicker.FlickerResults));
            // SVM = C / T(100 Hz), T(f) = 1 / (1 + e^(-0.00518 (f - 306.6))) + 20 e^(-f / 10) = 0.2563
            Assert.Equal(0.6 / 0.2563, result.SVM, 1);
        }

        [Fact]
        public void Iec61547_light_flickermeter_gives_pst_0_714_for_the_8_8_Hz_calibration_fluctuation()
        {
            // 1 000 000 lx so that the 0.25 % fluctuation is resolved by the counts of the flicker unit
            var lab = LabFixture.NewLab((h, v) => 1e6f);
            // The new laboratory shares the fixture's repository, so the results it creates can
            // still be read through _f.Repository.
            lab.Repository = _f.Repository;
            lab.MaxVoltage = 250f;
            var flicker = Flicker(FlickerRegulation.IEC61547Regulation, lab, 8.8, 0.0025);
            flicker.IEC61547Modulations = FlickerIEC61547Modulation.CPM1056;
            var measurement = _f.Create<Measurement>(Measurement._ClassID);
            measurement.Voltage = 230f;
            measurement.Frequency = 50f;
            // The parent Measurement supplies the 230 V and 50 Hz that appear as AC_Voltage and
            // select the fluctuation row checked below.
            flicker.Parent = measurement.ObjectID;

            Assert.Equal(CommandState.csDone, flicker.Execute(lab));

            var total = _f.Repository.TryGet<IEC61547TotalResult>(Assert.Single(flicker.FlickerResults));
            Assert.Equal(230, total.AC_Voltage);
            var partial = _f.Repository.TryGet<IEC61547PartialResult>(Assert.Single(total.Measurements));
            Assert.Equal(8.8f, partial.Voltage_ModulationFrequency, 3);     // 1056 cpm / 120
            Assert.Equal(0.275f, partial.Voltage_RelativeFluctuation, 3);    // 230 V 50 Hz table at 1056 cpm
            Assert.Equal(180f, partial.MeasurementPeriod, 1);
            // P_inst = 1 all the time: PstLM = sqrt(0.0314 + 0.0525 + 0.0657 + 0.28 + 0.08) = 0.714 (within the 5 % of the flickermeter)
            Assert.InRange(partial.PstLM, 0.714f * 0.95f, 0.714f * 1.05f);
            Assert.Equal(1f, partial.PinstMax, 1);
        }

        [Fact]
        public void Flicker_measurement_is_made_with_its_flicker_program_and_runs_it_under_voltage_control()
        {
            var measurement = _f.Create<FlickerMeasurement>(FlickerMeasurement._ClassID);
            // Creating a FlickerMeasurement also creates its FlickerCommand program, which is
            // fetched here by the ID in Program.
            var flicker = _f.Repository.TryGet<FlickerCommand>(measurement.Program);
            Assert.Equal(SwitchCurrentVoltage.sllVoltage, measurement.Control);
            Assert.True(measurement.Stabilize.IsValid());
            Assert.True(measurement.Bulb.IsValid());
            // The returned command is thrown away; the call is made only to give the laboratory
            // its sine waveform.
            Flicker(FlickerRegulation.EnergyStarRegulation, _f.Lab, 100, 0.6);   // flicker unit and lamp
            flicker.Regulation = FlickerRegulation.EnergyStarRegulation;
            measurement.Voltage = 12f;

            Assert.Equal(CommandState.csDone, measurement.Execute(_f.Lab));

            // Under voltage control the measurement's 12 V is applied to the laboratory.
            Assert.Equal(12f, _f.Lab.Voltage);
            var result = _f.Repository.TryGet<EnergyStarMeasurement>(Assert.Single(flicker.FlickerResults));
            Assert.Equal(60f, result.PercentFlicker, 0);
        }
    }
}
