/*
 * Tests the scanning and searching commands against synthetic light distributions that make their
 * expected results easy to work out. CutOff gives a cut-off line whose vertical position steps
 * with H. The line is used by Gradient, by each cut-off rule and by GradientEvaluation, which
 * gathers the gradients of a Program. Zone and SymmetricMaximum are checked on a grid and on a
 * skewed peak. The Stabilize variants are run on the fixture's laboratory, and the tolerance
 * windows and stop indexes they store in their Burnin block are derived from the configured times.
 */
using System;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using VELNENEX.Core;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary> Gradient and its evaluation, zone, symmetric maximum, stabilisation variants </summary>
    public class GridSearchStabilizeTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        /// <summary>
        /// A cut-off line along V whose knots are 100 / 200 / 1000 / 1100 cd at v - s = -1 / 0 / 1 / 2
        /// (s = the edge shift, round(h / 10) degrees): the steepest 1-degree difference (800) starts at v = s.
        /// </summary>
        private static float CutOff(float h, float v)
        {
            // For example, at h = 10 the edge moves to v = 1, so v = 1.5 gives x = 0.5 and 200 +
            // 800 · 0.5 = 600 cd.
            float x = v - (float)Math.Round(h / 10f);
            if (x <= -1f) return 100f;
            if (x <= 0f) return 200f + 100f * x;
            if (x <= 1f) return 200f + 800f * x;
            if (x <= 2f) return 1000f + 100f * (x - 1f);
            return 1100f;
        }

        /// <summary>
        /// Each gradient scans V from -4 to 4 at H = at. Its name carries that H, so "G-10"
        /// identifies the scan at H = -10 in evaluation tables.
        /// </summary>
        private Gradient NewGradient(float at)
        {
            var gradient = _f.Create<Gradient>(Gradient._ClassID);
            gradient.Name = "G" + at;
            gradient.From = -4f; gradient.To = 4f; gradient.At = at;
            gradient.Direction = Direction.Vertical;
            gradient.CutoffType = CutoffType.ECE_FMVSS;
            gradient.TestWidth = 1f;
            return gradient;
        }

        [Fact]
        public void Gradient_finds_the_cut_off_line_its_side_shifts_and_measures_below_it()
        {
            var lab = LabFixture.NewLab(CutOff);
            var gradient = NewGradient(0f);
            gradient.AddTestLeftRightDeg = 10f;     // side scans at H = -10 (edge 1 lower) and H = 10 (edge 1 higher)
            // With HVoffset 0.5, the measured point lies half a degree below the line that is
            // found.
            gradient.HVoffset = 0.5f;

            Assert.Equal(CommandState.csDone, gradient.Execute(lab));

            // With TestWidth 1, the difference spans V 0 to 1, that is 200 to 1000 cd, and
            // log10(5) is about 0.699.
            Assert.Equal((float)Math.Log10(5), gradient.Sharpness, 3);      // ECE/FMVSS: log10(1000 / 200)
            Assert.Equal(0f, gradient.CutoffHposition, 2);
            Assert.Equal(0f, gradient.CutoffVposition, 1);
            Assert.Equal(-1f, gradient.DiffToCutoffVposLeft, 1);
            Assert.Equal(1f, gradient.DiffToCutoffVposRight, 1);
            // the point 0.5 below the line: 200 + 100 * -0.5
            Assert.Equal(-0.5f, gradient.maxVPosition, 1);
            // At x = -0.5 the segment for -1 < x ≤ 0 gives 200 + 100 · -0.5 = 150.
            Assert.Equal(150f, gradient.maxValue, 0);
            // The scanned curve stays packed in Data and unpacks as ScanData.
            Assert.IsType<ScanData>(BlockData.TryUnpack(gradient.Data));

            // each shipped cut-off criterion by the rule of its standard, over 0.5 degrees from V 0 (200 cd) to 0.5 (600 cd)
            gradient.AddTestLeftRightDeg = 0f;
            gradient.TestWidth = 0.5f;
            var rules = new (ObjectID Standard, float Sharpness, float V)[]
            {
                (CutoffType.ECE_FMVSS, 0.477f, 0f),         // log10(600 / 200)
                (CutoffType.FormerECE, 0.954f, 0f),         // the same per degree
                (CutoffType.SchmidtClausen, 0.869f, 0f),    // log10(e) / 0.5 * 400 / 400
                (CutoffType.Pollack, 11.46f, 0f),           // 4.91 * 400 / (2.54 * 800^0.63)
                (CutoffType.ISO4182, 1f, 0.401f),           // 200 + 800 v - 0.15 (100 + 100 v) crosses 500 at v = 315 / 785
                (CutoffType.FrenchFormula, 400f, 0f),       // 600 - 200, the base rule
            };
            // The same gradient is rerun with only CutoffType changed, so each pair of Sharpness
            // and V results from its own rule.
            foreach (var rule in rules)
            {
                gradient.CutoffType = rule.Standard;
                Assert.Equal(CommandState.csDone, gradient.Execute(lab));
                Assert.Equal(rule.Sharpness, gradient.Sharpness, 2);
                Assert.Equal(rule.V, gradient.CutoffVposition, 2);
            }
        }

        [Fact]
        public void Gradient_evaluation_takes_the_range_of_the_cut_off_positions_of_the_program()
        {
            var lab = LabFixture.NewLab(CutOff);
            var program = _f.Create<Program>(Program._ClassID);
            foreach (var at in new[] { 10f, -10f, 0f })
            {
                var gradient = NewGradient(at);
                // Each gradient is parented to the program and appended to its command list, where
                // GetGradients and the evaluation find them.
                gradient.Parent = program.ObjectID;
                program.Commands.Append(gradient);
            }
            var evaluation = _f.Create<GradientEvaluation>(GradientEvaluation._ClassID);
            evaluation.Parent = program.ObjectID;
            evaluation.FilterGradientDirection = Direction.Vertical;
            evaluation.FilterFrom = -20f; evaluation.FilterTo = 20f;
            evaluation.RangeTolerance = 1.5f;
            // The gradients run before the evaluation because it uses their cut-off positions.
            // Each one finds V = round(H / 10).
            foreach (var gradient in GradientEvaluation.GetGradients(program))
                Assert.Equal(CommandState.csDone, gradient.Execute(lab));
            Assert.Equal(CommandState.csDone, evaluation.Execute(lab));

            // edges at V = -1, 0, 1 for H = -10, 0, 10
            Assert.Equal(2f, evaluation.RangeResult, 1);
            Assert.False(evaluation.Passed);
            Assert.Contains("G-10", evaluation.TableString);
            Assert.StartsWith(" \tV\tH-Pos\tSharpness", evaluation.TableString);

            // a filter that lets only the gradient at H = 0 and 10 through
            evaluation.FilterFrom = 0f;
            evaluation.Execute(lab);
            Assert.Equal(1f, evaluation.RangeResult, 1);
            Assert.True(evaluation.Passed);
        }

        [Fact]
        public void Zone_measures_the_grid_and_takes_extremes_inside_the_cut_off_area_only()
        {
            var zone = _f.Create<Zone>(Zone._ClassID);
            // The grid is 5 × 5: H -4, -2, 0, 2, 4 and V -2 to 2.
            zone.FromH = -4f; zone.ToH = 4f; zone.StepH = 2f;
            zone.FromV = -2f; zone.ToV = 2f; zone.StepV = 1f;
            zone.basicPolygon = CutoffAreaType.cutoffAreaAboveECE15;
            zone.horPosCutoff = 0f;
            zone.verPosCutoff = 0.5f;
            _f.Lab.PowerOn = true;

            Assert.Equal(CommandState.csDone, zone.Execute(_f.Lab));

            var grid = BlockData.TryUnpack(zone.Data, zone.Scope) as GridData;
            Assert.NotNull(grid);
            // At the grid corner (4, -2) the stored grid returns the laboratory's own value.
            Assert.Equal(LabFixture.Intensity(4f, -2f), grid.InterpolatedValueAt(4f, -2f), 2);
            // above V = 0.5 left of H = 0 and above the 15 degree rise right of it:
            // (-4..0, 1..2), (2, 2), (4, 2); I = 500 + 10 h - 5 v
            Assert.Equal(530f, zone.maxValue, 2);
            Assert.Equal(4f, zone.maxHPosition, 2);
            Assert.Equal(2f, zone.maxVPosition, 2);
            Assert.Equal(450f, zone.minValue, 2);
            Assert.Equal(-4f, zone.minHPosition, 2);
            Assert.Equal(2f, zone.minVPosition, 2);
        }

        /// <summary> peak at (3, -2), falling 50 cd per degree to the left and 25 to the right </summary>
        private static float Skewed(float h, float v) => 1000f - (h < 3f ? 50f * (3f - h) : 25f * (h - 3f)) - 10f * (v + 2f) * (v + 2f);

        [Fact]
        public void Symmetric_maximum_takes_the_middle_of_the_75_percent_points_as_relative_zero()
        {
            var lab = LabFixture.NewLab(Skewed);
            var max = _f.Create<SymmetricMaximum>(SymmetricMaximum._ClassID);
            max.FromH = -10f; max.ToH = 20f;
            max.FromV = -10f; max.ToV = 10f;
            max.Resolution = 0.1f;
            max.SearchType = MaximumSearch.Fast;

            Assert.Equal(CommandState.csDone, max.Execute(lab));

            Assert.InRange(max.GeneralMaximum, 995f, 1000.01f);
            Assert.Equal(3f, max.HposGeneralMaximum, 0);
            // 750 cd at 3 - 250 / 50 = -2 and 3 + 250 / 25 = 13: middle 5.5
            Assert.Equal(5.5f, max.maxHPosition, 1);
            Assert.Equal(-2f, max.maxVPosition, 0);
            // The command leaves the laboratory's relative zero at the middle, 5.5.
            lab._GetAbsPositionOfRelzero(out float zeroH, out _);
            Assert.Equal(5.5f, zeroH, 1);
            var curve = BlockData.TryUnpack(max.Data) as ScanData;
            // The curve starts at the scan's absolute -10 taken relative to the new zero: -10 -
            // 5.5 = -15.5.
            Assert.Equal(-15.5f, curve.From, 1);
        }

        /// <summary>
        /// The as cast yields null if Data unpacks to any other block type.
        /// </summary>
        private static Burnin Curve(Stabilize stabilize) => BlockData.TryUnpack(stabilize.Data) as Burnin;

        /// <summary>
        /// Every variant gets the same 10 s run, sampled every 500 ms at (3, 1), so only its own
        /// times make the indexes differ.
        /// </summary>
        private T NewStabilize<T>(ObjectID classID) where T : Stabilize
        {
            var stabilize = _f.Create<T>(classID);
            stabilize.H = 3f; stabilize.V = 1f;
            stabilize.StabilizeTime = TimeSpan.FromSeconds(10);
            stabilize.SampleTime = TimeSpan.FromMilliseconds(500);
            return stabilize;
        }

        [Fact]
        public void Stabilize_variants_set_their_tolerance_window_and_stop_indexes_from_the_times()
        {
            // headless (012's base Application has no message loop) no samples are taken; the
            // reference reading and the burn-in block written before sampling are checked
            _f.Lab.PowerOn = true;
            var tolerance = NewStabilize<StabilizeTolerance>(StabilizeTolerance._ClassID);
            tolerance.ToleranceTime = TimeSpan.FromMilliseconds(1000);
            tolerance.TolerancePerc = 2f;
            var led = NewStabilize<StabilizeLED>(StabilizeLED._ClassID);
            led.AdvanceTime = TimeSpan.FromMilliseconds(2000);
            var ledTolerance = NewStabilize<StabilizeLEDTolerance>(StabilizeLEDTolerance._ClassID);
            ledTolerance.AdvanceTime = TimeSpan.FromMilliseconds(2000);
            ledTolerance.ToleranceTime = TimeSpan.FromMilliseconds(1500);
            var interim = NewStabilize<StabilizeInterimLEDTolerance>(StabilizeInterimLEDTolerance._ClassID);
            interim.AdvanceTime = TimeSpan.FromMilliseconds(1000);
            interim.InterimTime = TimeSpan.FromMilliseconds(4000);
            interim.ToleranceTime = TimeSpan.FromMilliseconds(1000);

            foreach (Stabilize s in new Stabilize[] { tolerance, led, ledTolerance, interim })
            {
                Assert.Equal(CommandState.csDone, s.Execute(_f.Lab));
                Assert.Equal(LabFixture.Intensity(3f, 1f), s.DeviceResult, 2);
                // 10 s / 0.5 s gives 20 intervals, plus the start.
                Assert.Equal(21, Curve(s).Length);              // 0..10 s every 0.5 s
            }
            // window: floor((1000 + 250) / 500) + 1 = 3 samples
            Assert.Equal(3, Curve(tolerance).ToleranceCount);
            Assert.Equal(2f, Curve(tolerance).TolerancePerc);
            // first stop: floor((2000 + 250) / 500) + 1 = 5 (logged as is by StabilizeLED, minus 1 by the tolerance variant)
            Assert.Equal(5, Curve(led).IndexStart);
            Assert.Equal(4, Curve(ledTolerance).IndexStart);
            // For ToleranceTime 1500: floor(1750 / 500) + 1 = 4.
            Assert.Equal(4, Curve(ledTolerance).ToleranceCount);
            // interim stop: floor((4000 + 250) / 500) + 1 = 9, logged as 8
            Assert.Equal(8, Curve(interim).IndexInterim);
            // For AdvanceTime 1000: floor(1250 / 500) + 1 = 3, logged minus 1 as 2.
            Assert.Equal(2, Curve(interim).IndexStart);
        }
    }
}
