/*
 * Each test creates a command through the fixture, runs Execute on the fixture's lab or on a
 * stored lab from StoredLab, and asserts the returned state together with the lab or device fields
 * the command sets. Interactive commands run headless, where the blocking part returns at once, so
 * only their setup and tear-down are checked. StoredLab and MeasuredProgram are the shared setups.
 * The temporary IES and LSV files share one GUID-based base name and are deleted in Dispose.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Laboratory;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Data;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.GridDataExport;
using TORDAVAN.UserClient.Management;
using VELNENEX.Core;
using Xunit;
using Point = TORDAVAN.UserClient.Commands.Point;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary>
    /// The commands and hooks the other command tests leave out: offsets and
    /// relative hardware, min/max position, moving table dialog and tele control (headless), flux,
    /// PWM, calibration, wait, HCGL, GOCL, LSV export, report grid, chart info, project/customer pages.
    /// </summary>
    public class ControlCommandsTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();
        /// <summary>
        /// A base path without extension; .ies and .lsv are appended where files are written.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "control_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, so tests that never write these files
            // still dispose cleanly.
            foreach (var ext in new[] { ".ies", ".lsv" })
                File.Delete(_file + ext);
            _f.Dispose();
        }

        /// <summary>
        /// A stored laboratory (so it can be named as measuring device) that reads the fixture's
        /// distribution from an IES file; it measures with itself.
        /// </summary>
        private SimulatedLaboratory StoredLab()
        {
            // A fresh lab's intensity distribution is written as an IES file, and the stored lab
            // reads it back through DistributionFile.
            new GridDataExporter(new IesExportFormat()).Export(LabFixture.NewLab(LabFixture.Intensity).Distribution, null, _file + ".ies");
            var lab = _f.Create<SimulatedLaboratory>(SimulatedLaboratory._ClassID);
            lab.DistributionFile = _file + ".ies";
            // The lab is named as its own measuring device, so commands that look up the measuring
            // device reach this lab.
            lab.MeasureDevice = lab.ObjectID;
            lab.PowerOn = true;
            return lab;
        }

        [Fact]
        public void Toggle_relative_hardware_switches_the_relative_position_and_set_offset_moves_nothing()
        {
            var toggle = _f.Create<ToggleRelativeHardware>(ToggleRelativeHardware._ClassID);
            Assert.Equal(CommandState.csError, toggle.Execute(_f.Lab));     // no relative position
            // Any non-null ID counts as a relative position.
            toggle.relativePosition = ObjectID.New();
            Assert.Equal(CommandState.csDone, toggle.Execute(_f.Lab));
            Assert.Equal(toggle.relativePosition, _f.Lab.relativeHardware);
            // A second run toggles back, which leaves relativeHardware Null.
            toggle.Execute(_f.Lab);
            Assert.Equal(ObjectID.Null, _f.Lab.relativeHardware);

            // first-commit SetOffset completes without passing its offsets to the goniometer
            var offset = _f.Create<SetOffset>(SetOffset._ClassID);
            offset.Hoffset = 3f; offset.Voffset = 1f;
            Assert.Equal(CommandState.csDone, offset.Execute(_f.Lab));
            Assert.Equal(CommandState.csDone, offset.State);
            // Both goniometer offsets stay at zero after the command.
            Assert.Equal(0f, _f.Lab.offsetCH);
            Assert.Equal(0f, _f.Lab.offsetGV);
        }

        [Fact]
        public void Goto_min_max_position_moves_to_the_extreme_of_a_finished_scan()
        {
            _f.Lab.PowerOn = true;
            var scan = _f.Create<Scan>(Scan._ClassID);
            // A horizontal scan at V 2 over H -5 to 5.
            scan.From = -5f; scan.To = 5f; scan.At = 2f; scan.Step = 1f;
            scan.Direction = Direction.Horizontal;
            var go = _f.Create<GotoMinMaxPosition>(GotoMinMaxPosition._ClassID);
            go.DeterminantCommand = scan.ObjectID;
            go.PositionType = PositionType.MaximumPosition;
            // The scan runs first, so GotoMinMaxPosition can take the extreme from its results.
            Assert.Equal(CommandState.csDone, scan.Execute(_f.Lab));
            Assert.Equal(CommandState.csDone, go.Execute(_f.Lab));
            Assert.Equal(5f, _f.Lab.AbsH, 3);                               // I = 500 + 10h - 5v is largest at h = 5
            Assert.Equal(2f, _f.Lab.AbsV, 3);
            // Switching to the minimum moves to the other end, H -5, where I = 500 - 50 - 10 =
            // 440.
            go.PositionType = PositionType.MinimumPosition;
            go.Execute(_f.Lab);
            Assert.Equal(-5f, _f.Lab.AbsH, 3);
        }

        [Fact]
        public void Moving_table_dialog_and_tele_control_run_headless()
        {
            // 012's base Application has no message loop: _MessageLoopRun returns at once, so no
            // operator key reaches the dialog; what is left is its preparation and finalisation
            _f.Lab._GotoXYZabsPosition(1f, 2f, 3f);
            var adjust = _f.Create<AdjustMovingTable>(AdjustMovingTable._ClassID);
            Assert.Equal(CommandState.csDone, adjust.Execute(_f.Lab));
            Assert.Equal(1f, adjust.X);
            Assert.Equal(2f, adjust.Y);
            Assert.Equal(3f, adjust.Z);
            Assert.False(_f.Lab.TeleControlActive);                         // handed back after the dialog
            // The lab's completion state is still executing after the dialog.
            Assert.Equal(CompletionState.csExecuting, _f.Lab.CompletionState);

            // tele control frees the channel for remote commands before it blocks
            var comm = _f.Create<LaborCommunication>(LaborCommunication._ClassID);
            // Executing is set, so the test can see tele control clear it.
            comm.Executing = ObjectID.New();
            _f.Lab.Communication = comm.ObjectID;
            var tele = _f.Create<TeleControl>(TeleControl._ClassID);
            Assert.Equal(CommandState.csDone, tele.Execute(_f.Lab));
            Assert.True(comm.Executing.IsNull());
        }

        [Fact]
        public void Set_flux_raises_the_current_until_the_flux_is_within_accuracy()
        {
            var lab = StoredLab();
            lab.NominalCurrent = 1f;                                         // flux proportional to the current
            // The lamp is switched on at 1 A and 12 V, with the other arguments null or zero. The
            // flux measured there becomes the target.
            lab._SetPower(ObjectID.Null, ObjectID.Null, ObjectID.Null, 0, ObjectID.Null, ObjectID.Null, 1f, 12f, ObjectID.Null);
            float nominalFlux = lab.Flux();
            Assert.True(nominalFlux > 0f);

            var measurement = _f.Create<Measurement>(Measurement._ClassID);
            // The measurement asks for 0.9 A, 10 % below nominal, so the flux starts at 90 %.
            measurement.Current = 0.9f;
            measurement.Voltage = 12f;
            var flux = _f.Create<SetFlux>(SetFlux._ClassID);
            flux.Parent = measurement.ObjectID;
            flux.FluxTarget = nominalFlux;
            // With 9.5 % accuracy, 90 % (an error of 10 %) is outside, but 90.9 % (an error of 9.1
            // %) is inside, so exactly one step is expected.
            flux.FluxAccuracy = 0.095f * nominalFlux;

            // 0.9 A gives 90 %: one step of 10 % of the relative error (0.9 * 1.01 A) reaches 90.9 %
            Assert.Equal(CommandState.csDone, flux.Execute(lab));
            // 0.9 A * 1.01 = 0.909 A.
            Assert.Equal(0.909f, lab.Current, 4);
            Assert.True(lab.PowerOn);
        }

        [Fact]
        public void Set_pwm_switches_the_listed_channels_of_a_pwm_position()
        {
            var pwm = _f.Create<SetPWM>(SetPWM._ClassID);
            // 20000 Hz and 150 % are above the limits that are asserted below.
            pwm.Frequency = 20000f; pwm.DutyCycle = 150f;
            Assert.Equal(CommandState.csError, pwm.Execute(_f.Lab));       // no Position
            pwm.Position = _f.Create<Dictionary>(Dictionary._ClassID).ObjectID;
            Assert.Equal(CommandState.csError, pwm.Execute(_f.Lab));       // Position without the channel field

            // no class carries the channel-list field: the shipped stored type does (compiled by 012)
            var type = _f.Repository._Root._Find(@"ObmeLix\System\Classes\PWMPosition", '\\');
            var channelsID = new Guid("ce6ad058-4653-4381-80aa-7a1c9d707f82");
            var channels = _f.Create<VELNENEX.Core.Object>(type.ObjectID);
            // The channel list is stored as text in the field with this ID.
            channels._Property.Field<string>(channelsID).Value = "2,x,,5,9";
            pwm.Position = channels.ObjectID;

            // channels 2 and 5; "x", the empty entry and 9 (> 6 switches) ignored; limits clamped
            Assert.Equal(CommandState.csDone, pwm.Execute(_f.Lab));
            // Relays are indexed from 0, so channels 2 and 5 are entries 1 and 4. The seventh
            // entry, index 6, shows that nothing beyond six is switched.
            Assert.Equal(new[] { false, true, false, false, true, false, false }, _f.Lab.Relays.Take(7));
            // 20000 Hz is limited to 9999.9 and 150 % is limited to 100.
            Assert.Equal(9999.9f, _f.Lab.PwmFrequency);
            Assert.Equal(100f, _f.Lab.PwmDutyCycle);

            // "All" switches the first six relays, and values within the limits are taken as they
            // are.
            channels._Property.Field<string>(channelsID).Value = "All";
            pwm.Frequency = 200f; pwm.DutyCycle = 40f;
            Assert.Equal(CommandState.csDone, pwm.Execute(_f.Lab));
            Assert.Equal(new[] { true, true, true, true, true, true, false }, _f.Lab.Relays.Take(7));
            Assert.Equal(200f, _f.Lab.PwmFrequency);
            Assert.Equal(40f, _f.Lab.PwmDutyCycle);
        }

        [Fact]
        public void Calibration_saves_flux_over_illuminance_once_the_lamp_is_stable()
        {
            var lab = StoredLab();
            var bulb = _f.Create<EtalonBulb>(EtalonBulb._ClassID);
            var workPoint = _f.Create<WorkingPoint>(WorkingPoint._ClassID);
            // The working point's 1200 lm is the flux the calibration divides by the illuminance.
            workPoint.LuminousFlux = 1200f;
            var stabilize = _f.Create<Stabilize>(Stabilize._ClassID);
            var measurement = _f.Create<Measurement>(Measurement._ClassID);
            measurement.Bulb = bulb.ObjectID;
            measurement.WorkingPoint = workPoint.ObjectID;
            measurement.Stabilize = stabilize.ObjectID;
            var calibration = _f.Create<Calibration>(Calibration._ClassID);
            calibration.Parent = measurement.ObjectID;

            Assert.Equal(CommandState.csError, calibration.Execute(lab));   // lamp not stable yet
            // The failed run leaves the flux calibration factor at 1.
            Assert.Equal(1f, lab.FluxCalibrationFactor);

            // as after a completed stabilisation (headless the stabilisation takes no samples)
            typeof(Stabilize).GetField("_StabilizeCompleted", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(stabilize, true);
            // The lab is moved to (1, 2), where the illuminance is read again below for the
            // expected factor.
            lab._GotoPosition(1f, 2f);
            Assert.Equal(CommandState.csDone, calibration.Execute(lab));
            float e = ((TORDAVAN.General.ResultValue)lab._MeasureLux(lab)).E;
            // Factor = 1200 / E, with E measured at the same position.
            Assert.Equal(1200f / e, lab.FluxCalibrationFactor, 3);
        }

        [Fact]
        public void Wait_and_hcgl_command_complete_headless()
        {
            var wait = _f.Create<Wait>(Wait._ClassID);
            wait.WaitTime = TimeSpan.FromSeconds(5);
            Assert.Equal(CommandState.csDone, wait.Execute(_f.Lab));        // no message loop: no blocking
            Assert.Equal(CompletionState.csExecuting, _f.Lab.CompletionState);
            // With Aborting set, the wait ends in csAbort. The flag is cleared again so the HCGL
            // command below runs normally.
            _f.Lab.Aborting = true;
            Assert.Equal(CommandState.csAbort, wait.Execute(_f.Lab));
            _f.Lab.Aborting = false;

            var hcgl = _f.Create<HCGLcommand>(HCGLcommand._ClassID);
            Assert.Equal(CommandState.csDone, hcgl.Execute(_f.Lab));
            // HCGLcommand records itself as the lab's current command.
            Assert.Equal(hcgl.ObjectID, _f.Lab.CurrentCommand);
        }

        [Fact]
        public void Gocl_zero_headlamp_position_resets_the_goniometer_parameters()
        {
            var gonio = (SimulatedGoniometer)_f.Lab.GetGoniometer();
            // The parameters are set to non-zero values, so the reset to zero can be seen.
            gonio.a = 1f; gonio.b = 2f; gonio.c = 3f; gonio.r = 6f;
            var zero = _f.Create<GOCLSetZeroHeadlampPosition>(GOCLSetZeroHeadlampPosition._ClassID);
            Assert.Equal(CommandState.csDone, zero.Execute(_f.Lab));
            Assert.Equal(new[] { 0f, 0f, 0f, 0f }, new[] { gonio.a, gonio.b, gonio.c, gonio.r });
        }

        [Fact]
        public void Cut_off_projection_shows_the_line_on_the_lab_projector_and_clears_it_on_the_next_run()
        {
            var lab = StoredLab();
            var cutOff = _f.Create<CutOffProjection>(CutOffProjection._ClassID);
            Assert.Equal(CommandState.csNotDone, cutOff.Execute(lab));     // no projector
            // Without a projector, Unit stays null.
            Assert.Null(cutOff.Unit);

            var projector = _f.Create<SimulatedProjector>(SimulatedProjector._ClassID);
            // The projector becomes one of the lab's devices, which is where the command finds it.
            lab.Devices.Append(projector);

            // Any new ID serves as the displayed pattern.
            var pattern = ObjectID.New();
            cutOff.CutoffDisplaytype = pattern;
            cutOff.OffsetXmm = 12f; cutOff.OffsetYmm = -4f;
            Assert.Equal(CommandState.csDone, cutOff.Execute(lab));
            Assert.Same(projector, cutOff.Unit);
            Assert.Equal(pattern, projector.DisplayingObject);
            Assert.Equal(12f, projector.OffsetX);
            Assert.Equal(-4f, projector.OffsetY);
            Assert.Equal(1f, projector.Scale);                              // scale 0 = unset: 1, stored
            Assert.Equal(1f, cutOff.Scale);
            // A second run clears what is displayed, as the test name states.
            Assert.Equal(CommandState.csDone, cutOff.Execute(lab));
            Assert.True(projector.DisplayingObject.IsNull());
        }

        /// <summary>
        /// Appends the commands to a program, links the program to a measurement named M1, switches
        /// the lamp on, and runs the program, asserting that it completes. The program is returned
        /// and the measurement is given out.
        /// </summary>
        private Program MeasuredProgram(out Measurement measurement, params Command[] commands)
        {
            var program = _f.Create<Program>(Program._ClassID);
            foreach (var command in commands)
                program.Commands.Append(command);
            measurement = _f.Create<Measurement>(Measurement._ClassID);
            measurement.Name = "M1";
            measurement.Program = program.ObjectID;
            program.Parent = measurement.ObjectID;
            _f.Lab.PowerOn = true;
            Assert.Equal(CommandState.csDone, program.Execute(_f.Lab));
            return program;
        }

        [Fact]
        public void Lsv_export_writes_measurement_points_and_areas()
        {
            var point = _f.Create<Point>(Point._ClassID);
            point.Name = "P1";
            point.H = 1f;
            var area = _f.Create<Area>(Area._ClassID);
            // A 3 x 3 area over H and V from 0 to 2.
            area.FromH = 0f; area.ToH = 2f; area.StepH = 1f;
            area.FromV = 0f; area.ToV = 2f; area.StepV = 1f;
            MeasuredProgram(out var measurement, point, area);

            new ExportLSVcontext(_f.Repository, _file + ".lsv").Output(measurement.ObjectID);
            string[] lines = File.ReadAllLines(_file + ".lsv");
            string text = string.Join("\n", lines);
            // The file starts with its format tag.
            Assert.Equal("<MPSWM-B>", lines[0]);
            Assert.Contains("Messentfernung", text);
            Assert.Contains("<FP>", text);
            // name padded to 27, H and V in 7 places, then limits and result
            Assert.Contains(lines, l => l.StartsWith("Messort P1".PadRight(27) + ":   1.00    0.00 "));
            Assert.True(text.IndexOf("<END FP>") < text.IndexOf("<LSV>"));
            // the area's rows V = 0, 1, 2 (I = 500 + 10h - 5v), eight values a line
            Assert.Equal("5.0000E+025.1000E+025.2000E+024.9500E+025.0500E+025.1500E+024.9000E+025.0000E+02", lines[Array.IndexOf(lines, "<LSV>") + 7]);
        }

        [Fact]
        public void Report_grid_places_points_by_position_and_chart_info_names_colour_points_in_the_rectangle()
        {
            _f.Lab.ColorX = 0.4476f;
            _f.Lab.ColorY = 0.4074f;
            // A local helper that creates a point at the given position.
            Point At(float h, float v)
            {
                var p = _f.Create<Point>(Point._ClassID);
                p.H = h; p.V = v;
                return p;
            }
            // Three points with two distinct H and two distinct V values form a 2 x 2 grid with
            // the cell at H 2, V 1 empty.
            var p00 = At(0f, 0f); var p20 = At(2f, 0f); var p01 = At(0f, 1f);
            var color = _f.Create<ColorPoint>(ColorPoint._ClassID);
            color.Name = "C1";
            var program = MeasuredProgram(out _, p00, p20, p01, color);

            // FillGrid has one column per H and one row per V, with headers formatted to two
            // decimals.
            var content = program.FillGrid();
            Assert.Equal(2, content.Columns.Length);
            Assert.Equal(new[] { "0.00", "2.00" }, Array.ConvertAll(content.Columns, c => c.Header));
            Assert.Equal(2, content.Rows.Length);
            Assert.Equal("0.00", content.Rows[0].Header);
            Assert.Equal(p00.ObjectID, content.Rows[0].Cells[0].Object);
            Assert.Equal(p20.ObjectID, content.Rows[0].Cells[1].Object);
            Assert.Equal(p01.ObjectID, content.Rows[1].Cells[0].Object);
            // No point was measured at H 2, V 1, so that cell is null.
            Assert.Null(content.Rows[1].Cells[1]);

            // The colour point's (0.4476, 0.4074) lies in the rectangle from 0.4 to 0.5 on both
            // axes. A rectangle from 0.2 to 0.3 holds no point and gives null.
            Assert.Equal("C1 : x=0.4476, y=0.4074\r\n", program.GetInfo(new RectangleF(0.4f, 0.4f, 0.1f, 0.1f)));
            Assert.Null(program.GetInfo(new RectangleF(0.2f, 0.2f, 0.1f, 0.1f)));
        }

        [Fact]
        public void Project_and_customer_pages_list_the_objects_of_their_dictionary()
        {
            // The same dictionary and list checks run for the project page and the customer page.
            foreach (var page in new VELNENEX.Forms.Controls.Desktop.DesktopExplorer[] { _f.Create<ManageProjects>(ManageProjects._ClassID), _f.Create<ManageCustomer>(ManageCustomer._ClassID) })
            {
                var root = _f.Create<Dictionary>(Dictionary._ClassID);
                foreach (var name in new[] { "Alpha", "Beta" })
                {
                    var entry = _f.Create<Dictionary>(Dictionary._ClassID);
                    entry.Name = name;
                    root.Objects.Append(entry);
                }
                page.Root = root.ObjectID;

                // CreateControl is called through reflection, as on the bulb page, and the
                // returned list is disposed after the checks.
                object list = page.GetType().GetMethod("CreateControl").Invoke(page, null);
                var items = (System.Collections.IList)list.GetType().GetProperty("Items").GetValue(list);
                Assert.Equal(2, items.Count);
                Assert.Equal("Alpha", items[0].GetType().GetProperty("Text").GetValue(items[0]));
                Assert.Equal("Beta", items[1].GetType().GetProperty("Text").GetValue(items[1]));
                ((IDisposable)list).Dispose();
            }
        }
    }
}
