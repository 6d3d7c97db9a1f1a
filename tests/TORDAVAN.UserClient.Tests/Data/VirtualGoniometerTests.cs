/*
 * Re-evaluates a stored Area measurement for other target programs through the VirtualGoniometer
 * and through each command's CanConvert, Convert and Measure. CreateArea builds the same 5 by 3
 * grid as the ICAO test, with 10 * (V + 1) + (H + 2) + 1 candela, so every expected reading can be
 * worked out by hand. CreatePoint and CreateProgram build targets with matching unit and distance.
 * The tests cover match ratings, conversion to points and a camera grid, relative-zero
 * bookkeeping, conversion to a maximum and to a re-aimed point, and the cases where no source fits
 * a licence-plate gradient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Tests.Combination;
using TORDAVAN.UserClient.VirtualGoniometer;
using VELNENEX.Core;
using Xunit;
using Cmd = TORDAVAN.UserClient.Commands;
using VirtualMeasurement = TORDAVAN.UserClient.Commands.VirtualMeasurement;
using static TORDAVAN.General.Result;

namespace TORDAVAN.UserClient.Tests.DataLayer
{
    /// <summary>
    /// A stored Area measurement re-evaluated for another program by the VirtualGoniometer.
    /// </summary>
    public class VirtualGoniometerTests : IDisposable
    {
        private readonly CombinationDatabase _db = new CombinationDatabase();
        private IRepository Repository => _db.Repository;

        public void Dispose() => _db.Dispose();

        private Cmd.Area CreateArea()
        {
            var grid = new GridData(-2, 2, 1, -1, 1, 1, false, 25, ResultUnit.Candela);
            for (int y = 0; y < grid.YCount; y++)
                for (int x = 0; x < grid.XCount; x++)
                    grid[y, x] = 10 * y + x + 1;
            grid.UpdateMinMax();
            var area = Repository.create<Cmd.Area>(Cmd.Area._ClassID, false);
            area.Name = "A1";
            area.FromH = -2; area.ToH = 2; area.StepH = 1;
            area.FromV = -1; area.ToV = 1; area.StepV = 1;
            area.ResultUnit = UnitType.Cd;
            // Device unit and distance equal the result unit and distance, and the first test
            // expects equal result and device values.
            area.DeviceUnit = UnitType.Cd;
            area.Distance = 25;
            area.DeviceDistance = 25;
            area.Data = grid.Pack();
            area.State = CommandState.csDone;
            return area;
        }

        private Cmd.Point CreatePoint(string name, float h, float v)
        {
            var point = Repository.create<Cmd.Point>(Cmd.Point._ClassID, false);
            point.Name = name;
            point.H = h;
            point.V = v;
            point.ResultUnit = UnitType.Cd;
            point.DeviceUnit = UnitType.Cd;
            point.Distance = 25;
            point.DeviceDistance = 25;
            return point;
        }

        /// <summary>
        /// Commands are appended in argument order, which index-based checks such as commands[3]
        /// depend on.
        /// </summary>
        private Cmd.Program CreateProgram(params Cmd.Command[] commands)
        {
            var program = Repository.create<Cmd.Program>(Cmd.Program._ClassID, false);
            program.ResultUnit = UnitType.Cd;
            program.Distance = 25;
            foreach (var command in commands)
                program.Commands.Append(command);
            return program;
        }

        [Fact]
        public void Area_measurement_is_converted_to_a_program_of_points_and_a_camera_grid()
        {
            var source = Repository.create<Cmd.Measurement>(Cmd.Measurement._ClassID, false);
            source.Name = "source";
            source.Program = CreateProgram(CreateArea()).ObjectID;

            var camera = Repository.create<Cmd.CameraGrid>(Cmd.CameraGrid._ClassID, false);
            camera.FromH = -1; camera.ToH = 1; camera.StepH = 1;
            camera.FromV = -1; camera.ToV = 0; camera.StepV = 1;
            // Four measured commands: a point on a grid node, one between nodes, one outside the
            // area's H -2..2 range, and a camera grid inside the area.
            var target = CreateProgram(CreatePoint("on node", 1, 0), CreatePoint("between nodes", 0.5f, 0.5f), CreatePoint("outside", 5, 0), camera);
            var vg = new VirtualGoniometer.VirtualGoniometer(source, target);

            var matches = new List<CommandMatchResult>();
            // Each target command is matched against the source commands with a zero relative
            // offset.
            foreach (Cmd.Command point in VirtualGoniometer.VirtualGoniometer.GetMeasuredCommands(target))
                matches.Add(CommandMatchResult.MatchCommand(point, vg.MeasuredCommands, new float[] { 0, 0 }));
            Assert.Equal(MatchRatings.Exact, matches[0].MatchRating);
            Assert.Equal("A1", matches[0].BestSourceCommandCandidate.Name);
            // (0.5, 0.5) lies between the 1 degree grid nodes.
            Assert.Equal(MatchRatings.InsufficientResolution, matches[1].MatchRating);
            // H 5 is beyond the area's edge at H 2.
            Assert.Equal(MatchRatings.NotInRange, matches[2].MatchRating);

            Assert.True(vg.Convert());
            // 3/4 to four decimal places: three of the four target commands count as convertible.
            Assert.Equal(3f / 4f, vg.CanConvertPercentage, 4);
            VirtualMeasurement result = vg.VirtualMeasurement;
            var commands = VirtualGoniometer.VirtualGoniometer.GetMeasuredCommands(Repository.TryGet<Cmd.Program>(result.Program));
            var points = commands.OfType<Cmd.Point>().ToList();
            // All three points appear in the virtual program, including the one outside the area.
            Assert.Equal(3, points.Count);
            // source grid at H = 1, V = 0: 10 * 1 + 3 + 1 = 14 cd
            Assert.Equal(14f, points[0].maxValue, 3);
            // Device and result values agree because the units and distances are the same on both
            // sides.
            Assert.Equal(14f, points[0].maxDeviceValue, 3);
            Assert.Equal(CommandState.csDone, points[0].State);

            // the virtual camera sees the whole grid from one goniometer position (0, 0)
            var grid = (Cmd.CameraGrid)commands[3];
            Assert.Equal(CommandState.csDone, grid.State);
            // The camera data is unpacked from the command's packed Data using its Scope.
            var data = (GridData)BlockData.TryUnpack(grid.Data, grid.Scope);
            Assert.Equal(14f, data.InterpolatedValueAt(1, 0), 3);
            // H -1, V -1 is column 1, row 0 of the source grid: 10 * 0 + 1 + 1 = 2.
            Assert.Equal(2f, data.InterpolatedValueAt(-1, -1), 3);
        }

        [Fact]
        public void Moves_and_a_new_relative_zero_are_relative_to_the_current_zero()
        {
            var source = Repository.create<Cmd.Measurement>(Cmd.Measurement._ClassID, false);
            source.Program = CreateProgram(CreateArea()).ObjectID;
            var vg = new VirtualGoniometer.VirtualGoniometer(source, CreateProgram(CreatePoint("P", 0, 0)));

            // Relative zero (1, 2), then a move to relative (3, 4), gives absolute (1 + 3, 2 + 4)
            // = (4, 6).
            vg._SetAsRelativeZero(1, 2);
            vg._GotoPosition(3, 4);
            Assert.Equal(new[] { 4f, 6f }, vg.AbsolutePosition);
            Assert.Equal(new[] { 3f, 4f }, vg.RelativePosition);

            // The current absolute position becomes the new zero, so the relative position drops
            // to (0, 0).
            vg._SetActualPosAsRelativeZero();
            Assert.Equal(new[] { 4f, 6f }, vg.RelativeZero);
            Assert.Equal(new[] { 0f, 0f }, vg.RelativePosition);
        }

        [Fact]
        public void Licence_plate_point_takes_the_measured_point_and_not_the_gradient_evaluation_beside_it()
        {
            var measured = Repository.create<Cmd.PointOnLicensePlate>(Cmd.PointOnLicensePlate._ClassID, false);
            measured.H = 1; measured.V = 0; measured.Name = "P";
            measured.ResultUnit = UnitType.Cd; measured.DeviceUnit = UnitType.Cd;
            measured.Distance = 25; measured.DeviceDistance = 25;
            measured.State = CommandState.csDone;
            var gradient = Repository.create<Cmd.GradientOnLicensePlate>(Cmd.GradientOnLicensePlate._ClassID, false);
            var target = Repository.create<Cmd.PointOnLicensePlate>(Cmd.PointOnLicensePlate._ClassID, false);
            target.H = 1; target.V = 0; target.Name = "P";

            // The gradient is listed first, yet the measured point is expected as the best
            // candidate.
            var match = CommandMatchResult.MatchCommand(target, new List<Cmd.Command> { gradient, measured }, new float[] { 0, 0 });

            Assert.Same(measured, match.BestSourceCommandCandidate);
            // A gradient offers no conversion to a point on the licence plate.
            Assert.Empty(gradient.CanConvert((Cmd.Command)gradient, target, new float[] { 0, 0 }));
        }

        [Fact]
        public void Area_converted_to_a_maximum_takes_the_maximum_inside_the_maximum_window()
        {
            var area = CreateArea();
            // the grid's extremes: 25 at H 2, V 1 and 1 at H -2, V -1
            area.maxValue = 25; area.maxHPosition = 2; area.maxVPosition = 1;
            area.minValue = 1; area.minHPosition = -2; area.minVPosition = -1;
            // The stored maximum 25 at H 2 lies outside the window H -2..0, so the expected 23
            // must come from the grid and not from the area's stored extremes.
            var maximum = Repository.create<Cmd.Maximum>(Cmd.Maximum._ClassID, false);
            maximum.FromH = -2; maximum.ToH = 0;
            maximum.FromV = -1; maximum.ToV = 1;

            // The area is both the converting object and its own source, with zero offset and the
            // area's scope on both sides.
            Assert.True(area.Convert(area, maximum, new float[] { 0, 0 }, area.Scope, area.Scope));

            // inside H -2..0 the largest value is 10 * 2 + 2 + 1 = 23 at H 0, V 1
            Assert.Equal(23f, maximum.maxValue, 3);
            Assert.Equal(0f, maximum.maxHPosition, 3);
            Assert.Equal(1f, maximum.maxVPosition, 3);
        }

        [Fact]
        public void Area_converted_to_a_failing_point_with_reaim_keeps_the_reaim_result()
        {
            var area = CreateArea();
            var point = CreatePoint("P", 1, 0);
            // Re-aim is on, and the lower limit of 100 is above the 14 cd reading, so the point
            // fails its limit.
            point.DoReaim = true;
            point.lowerLimit = 100;

            Assert.True(area.Convert(area, point, new float[] { 0, 0 }, area.Scope, area.Scope));

            // 14 cd at H 1, V 0 is below 100; the re-aim of the area gives the same reading
            Assert.True(point.ReaimDone);
            // The re-aim over the same area finds the same 14 cd at H 1.
            Assert.Equal(14f, point.ReaimMaxValue, 3);
            Assert.Equal(1f, point.ReaimMaxH, 3);
        }

        [Fact]
        public void Point_and_scan_converted_to_a_point_apply_the_relative_zero()
        {
            // Source at H 1.3 with value 7; the target at H 1.1 meets it only through the 0.2
            // relative offset.
            var source = CreatePoint("S", 1.3f, 0);
            source.maxValue = 7;
            var target = CreatePoint("T", 1.1f, 0);
            // 1.1 + 0.2 is not exactly 1.3 in float
            Assert.True(source.Convert(source, target, new float[] { 0.2f, 0 }, source.Scope, source.Scope));
            Assert.Equal(7f, target.maxValue, 3);

            // a vertical scan at H 1 over V -2..2: values 1..5
            var data = new ScanData(-2, 2, 1, 1, true, 25, ResultUnit.Candela);
            // Index 0 is V -2, so V 1 is index 3, holding 4.
            data.Set(new float[] { 1, 2, 3, 4, 5 });
            var scan = Repository.create<Cmd.Scan>(Cmd.Scan._ClassID, false);
            scan.From = -2; scan.To = 2; scan.At = 1; scan.Step = 1;
            scan.ResultUnit = UnitType.Cd; scan.DeviceUnit = UnitType.Cd;
            scan.Distance = 25; scan.DeviceDistance = 25;
            scan.Data = data.Pack();
            var onScan = CreatePoint("P", 0, 0);
            var zero = new float[] { 1, 1 };

            // with the relative zero (1, 1) the point (0, 0) lies at H 1, V 1 of the scan
            Assert.Equal(MatchRatings.Exact, scan.CanConvert(scan, onScan, zero).Single().MatchRating);
            Assert.True(scan.Convert(scan, onScan, zero, scan.Scope, scan.Scope));
            Assert.Equal(4f, onScan.maxValue, 3);
        }

        [Fact]
        public void Area_point_and_scan_offer_no_source_for_a_licence_plate_gradient()
        {
            // The scan is left without data or range; no source is expected among area, point and
            // scan.
            var area = CreateArea();
            var point = CreatePoint("P", 1, 0);
            var scan = Repository.create<Cmd.Scan>(Cmd.Scan._ClassID, false);
            var gradient = Repository.create<Cmd.GradientOnLicensePlate>(Cmd.GradientOnLicensePlate._ClassID, false);
            var zero = new float[] { 0, 0 };

            var match = CommandMatchResult.MatchCommand(gradient, new List<Cmd.Command> { area, point, scan }, zero);

            Assert.Null(match.BestSourceCommandCandidate);
            // Measuring in either direction between these commands and the gradient is expected to
            // return the shared Result.Empty instance.
            Assert.Same(TORDAVAN.General.Result.Empty, area.Measure((Cmd.Command)gradient, zero));
            Assert.Same(TORDAVAN.General.Result.Empty, point.Measure((Cmd.Command)gradient, zero));
            Assert.Same(TORDAVAN.General.Result.Empty, scan.Measure((Cmd.Command)gradient, zero));
            Assert.Same(TORDAVAN.General.Result.Empty, gradient.Measure((Cmd.Command)point, zero));
        }
    }
}
