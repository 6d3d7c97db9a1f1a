/*
 * Runs command objects built through a per-test LabFixture against the fixture's simulated
 * laboratory. It checks the state each run returns, the state stored on each command, and the
 * results the commands leave behind. Commands are appended to a Program, ListOfCommands or
 * Collection container, and the container's Execute takes them in order. The laboratory's PowerOn
 * or Aborting flag is set before Execute. Dispose releases the fixture after each test.
 */
using System;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data.Blocks;
using TORDAVAN.UserClient.Datatypes;
using VELNENEX.Core;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary> A stored program of point, scan, area and group run on the laboratory </summary>
    public class ProgramTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        /// <summary>
        /// Creates the Point through the fixture so it lives in the fixture's repository, then sets
        /// its H and V angles. Callers still append it to a container themselves.
        /// </summary>
        private Point NewPoint(float h, float v)
        {
            var point = _f.Create<Point>(Point._ClassID);
            point.H = h;
            point.V = v;
            return point;
        }

        [Fact]
        public void Program_runs_point_scan_and_area_and_stores_their_results()
        {
            var point = NewPoint(2f, -3f);
            var scan = _f.Create<Scan>(Scan._ClassID);
            scan.From = -5f; scan.To = 5f; scan.At = 1f; scan.Step = 1f;
            scan.Direction = Direction.Horizontal;
            var area = _f.Create<Area>(Area._ClassID);
            area.FromH = -4f; area.ToH = 4f; area.StepH = 2f;
            area.FromV = -2f; area.ToV = 2f; area.StepV = 1f;
            var program = _f.Create<Program>(Program._ClassID);
            program.Commands.Append(point);
            program.Commands.Append(scan);
            program.Commands.Append(area);
            var group = _f.Create<Group>(Group._ClassID);
            program.Commands.Append(group);
            _f.Lab.PowerOn = true;

            // Execute hands back the final state as an ObjectID, which is compared directly with
            // the CommandState constants.
            ObjectID state = program.Execute(_f.Lab);

            Assert.Equal(CommandState.csDone, state);
            Assert.Equal(CommandState.csDone, program.State);
            Assert.True(point._IsDone && scan._IsDone && area._IsDone && group._IsDone);
            // The point's stored maximum must match the fixture's intensity function at the
            // point's own angles, to two decimal places.
            Assert.Equal(LabFixture.Intensity(2f, -3f), point.maxValue, 2);
            // scan along H at V = 1: maximum at the right end
            Assert.Equal(LabFixture.Intensity(5f, 1f), scan.maxValue, 2);
            // The scan runs H from -5 to 5 in steps of 1, so its right end is H = 5.
            Assert.Equal(5f, scan.maxHPosition, 2);
            // TryUnpack yields null on unreadable data, and the "as" cast yields null on a block
            // of another type, so the NotNull check covers both cases.
            var grid = BlockData.TryUnpack(area.Data, area.Scope) as GridData;
            Assert.NotNull(grid);
            // H runs from -4 to 4 in steps of 2, giving the five columns -4, -2, 0, 2 and 4.
            Assert.Equal(5, grid.XCount);
            // The corner H = 4, V = -2 is itself a grid point, so interpolation there must return
            // the measured intensity.
            Assert.Equal(LabFixture.Intensity(4f, -2f), grid.InterpolatedValueAt(4f, -2f), 2);
        }

        [Fact]
        public void List_stops_at_the_first_command_that_fails_and_skips_marked_commands()
        {
            var skipped = NewPoint(1f, 1f);
            skipped.Skip = true;
            var outside = NewPoint(0f, 95f);   // beyond the goniometer's V range of +-90

            var after = NewPoint(0f, 0f);
            var list = _f.Create<ListOfCommands>(ListOfCommands._ClassID);
            list.Commands.Append(skipped);
            list.Commands.Append(outside);
            list.Commands.Append(after);
            _f.Lab.PowerOn = true;

            ObjectID state = list.Execute(_f.Lab);

            // The list is not done because its second command lies outside the goniometer range.
            Assert.NotEqual(CommandState.csDone, state);
            // Skip = true leaves this command undone even though it comes before the failing one.
            Assert.False(skipped._IsDone);
            Assert.NotEqual(CommandState.csDone, outside.State);
            // The command after the failure is never reached, so it stays undone.
            Assert.False(after._IsDone);
        }

        [Fact]
        public void Abort_of_the_laboratory_ends_the_program_with_abort()
        {
            var program = _f.Create<Program>(Program._ClassID);
            program.Commands.Append(NewPoint(0f, 0f));
            // Aborting is raised before Execute while power is left off. The program must report
            // csAbort instead of running its point.
            _f.Lab.Aborting = true;

            Assert.Equal(CommandState.csAbort, program.Execute(_f.Lab));
        }

        [Fact]
        public void Collection_runs_the_between_processing_after_each_measurement()
        {
            var collection = _f.Create<Collection>(Collection._ClassID);
            collection.Commands.Append(NewPoint(0f, 0f));
            collection.Commands.Append(NewPoint(1f, 0f));
            _f.Lab.PowerOn = true;

            Assert.Equal(CommandState.csDone, collection.Execute(_f.Lab));
            // Two Points in the collection produce two "Processing Between" log entries, one after
            // each measurement.
            Assert.Equal(2, _f.Lab.Log.FindAll(l => l == "Processing Between").Count);
        }
    }
}
