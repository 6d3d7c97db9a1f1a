/*
 * Runs the hardware commands against the fixture's simulated laboratory and checks the state they
 * leave behind. That state includes goniometer and table positions, relative zero and mirroring,
 * lamp power, relays, the selected measuring device and the power supply. Some tests read the
 * light back through a Point command, which shows that a position change or a power change also
 * changes what is measured. Steps within a test depend on their order, since each command builds
 * on the laboratory state left by the previous one.
 */
using System;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using VELNENEX.Core;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary> Positioning, relative zero, power and relays </summary>
    public class HardwareCommandTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        /// <summary>
        /// Both axes are accepted so both coordinates are applied, and Type chooses between an
        /// absolute and a relative move.
        /// </summary>
        private GotoPosition Goto(float ch, float gv, ObjectID type)
        {
            var go = _f.Create<GotoPosition>(GotoPosition._ClassID);
            go.CH = ch; go.GV = gv;
            go.AcceptCH = true; go.AcceptGV = true;
            go.Type = type;
            return go;
        }

        [Fact]
        public void Goto_and_relative_zero_move_the_point_that_is_measured()
        {
            _f.Lab.PowerOn = true;
            Assert.Equal(CommandState.csDone, Goto(10f, 5f, SwitchAbsoluteRelative.sarAbsolute).Execute(_f.Lab));
            var zero = _f.Create<UserClient.Commands.SetRelativeZero>(UserClient.Commands.SetRelativeZero._ClassID);
            zero.Action = Datatypes.SetRelativeZero.SetActualPosAsRelativeZero;
            Assert.Equal(CommandState.csDone, zero.Execute(_f.Lab));
            // The relative move from the zero at (10, 5) by (2, -1) ends at absolute (12, 4).
            Assert.Equal(CommandState.csDone, Goto(2f, -1f, SwitchAbsoluteRelative.sarRelative).Execute(_f.Lab));

            Assert.Equal(12f, _f.Lab.AbsH, 3);
            Assert.Equal(4f, _f.Lab.AbsV, 3);
            // a point at relative 0/0 now reads the distribution at the zero (10, 5)
            var point = _f.Create<Point>(Point._ClassID);
            Assert.Equal(CommandState.csDone, point.Execute(_f.Lab));
            Assert.Equal(LabFixture.Intensity(10f, 5f), point.maxValue, 2);

            // mirrored relative coordinates: relative H 2 lies left of the zero
            var mirror = _f.Create<SetRelativeCoordsMirrored>(SetRelativeCoordsMirrored._ClassID);
            Assert.Equal(CommandState.csDone, mirror.Execute(_f.Lab));
            point.H = 2f;
            // With mirrored coordinates, relative H 2 maps to absolute 10 - 2 = 8.
            point.Execute(_f.Lab);
            Assert.Equal(LabFixture.Intensity(8f, 5f), point.maxValue, 2);
        }

        [Fact]
        public void Toggle_power_and_gonio_switch_change_lamp_and_relay()
        {
            var toggle = _f.Create<TogglePower>(TogglePower._ClassID);
            // The fixture's lamp starts off, so this first toggle turns it on and the second
            // toggle below turns it off.
            Assert.Equal(CommandState.csDone, toggle.Execute(_f.Lab));
            Assert.True(_f.Lab.PowerOn);

            var relay = _f.Create<GonioSwitch>(GonioSwitch._ClassID);
            relay.Index = 3;
            var on = _f.Create<SetGonioSwitch>(SetGonioSwitch._ClassID);
            on.GonioSwitch = relay.ObjectID;
            on.SwitchAction = SwitchAction.On;
            Assert.Equal(CommandState.csDone, on.Execute(_f.Lab));
            // Switch index 3 lands in Relays[2], so the index counts from 1.
            Assert.True(_f.Lab.Relays[2]);
            on.SwitchAction = SwitchAction.Toggle;
            on.Execute(_f.Lab);
            Assert.False(_f.Lab.Relays[2]);

            Assert.Equal(CommandState.csDone, toggle.Execute(_f.Lab));
            var point = _f.Create<Point>(Point._ClassID);
            point.Execute(_f.Lab);
            Assert.Equal(0f, point.maxValue);   // lamp off: no light
        }

        [Fact]
        public void Set_gonio_switch_without_switch_does_not_complete()
        {
            var cmd = _f.Create<SetGonioSwitch>(SetGonioSwitch._ClassID);
            // With no GonioSwitch assigned, there is nothing to switch and the command reports
            // csError.
            Assert.Equal(CommandState.csError, cmd.Execute(_f.Lab));
        }
    
        [Fact]
        public void Measure_device_and_moving_table_are_selected_only_when_valid()
        {
            var device = ObjectID.New();
            // Only devices listed in AvailableDevices can be selected.
            _f.Lab.AvailableDevices.Add(device);
            var select = _f.Create<SetMeasureDevice>(SetMeasureDevice._ClassID);
            select.MeasureDevice = device;
            select.Range = Range.range2;
            Assert.Equal(CommandState.csDone, select.Execute(_f.Lab));
            Assert.Equal(device, _f.Lab.LogicalDevice);
            Assert.Equal(Range.range2, _f.Lab.LastRangeID);
            select.MeasureDevice = ObjectID.New();             // a device the laboratory lacks
            Assert.NotEqual(CommandState.csDone, select.Execute(_f.Lab));

            var table = _f.Create<SetMovingTable>(SetMovingTable._ClassID);
            // With no MovingTable set, the command reports csNotDone rather than csError.
            Assert.Equal(CommandState.csNotDone, table.Execute(_f.Lab));
            table.MovingTable = ObjectID.New();
            Assert.Equal(CommandState.csDone, table.Execute(_f.Lab));
            Assert.Equal(table.MovingTable, _f.Lab.MovingTable);
        }

        [Fact]
        public void Moving_table_is_initialized_moved_and_recorded_with_the_goniometer_position()
        {
            var init = _f.Create<InitializeCCT>(InitializeCCT._ClassID);
            init.X = 100f; init.AcceptX = true;
            init.Y = 50f; init.AcceptY = false;
            init.Z = -20f; init.AcceptZ = true;
            Assert.Equal(CommandState.csDone, init.Execute(_f.Lab));
            Assert.Equal(100f, _f.Lab.TableX);
            // Because AcceptY is false, the Y of 50 is ignored and TableY keeps its starting
            // value.
            Assert.Equal(0f, _f.Lab.TableY);          // not accepted: left where it was
            Assert.Equal(-20f, _f.Lab.TableZ);

            Goto(7f, -3f, SwitchAbsoluteRelative.sarAbsolute).Execute(_f.Lab);
            var snapshot = _f.Create<CreateMovingTable>(CreateMovingTable._ClassID);
            // The snapshot combines the goniometer's H and V after the goto with the table's X and
            // Z from the initialization.
            Assert.Equal(CommandState.csDone, snapshot.Execute(_f.Lab));
            Assert.Equal(7f, snapshot.H, 3);
            Assert.Equal(-3f, snapshot.V, 3);
            Assert.Equal(100f, snapshot.X);
            Assert.Equal(-20f, snapshot.Z);
        }

        [Fact]
        public void Set_power_applies_its_operating_point_and_power_off_key_switches_off()
        {
            var set = _f.Create<SetPower>(SetPower._ClassID);
            set.Current = 4.2f;
            set.Voltage = 13.2f;
            set.ActionKey = "";
            // This call, with an empty ActionKey, applies Current and Voltage and also switches
            // the power on.
            Assert.Equal(CommandState.csDone, set.Execute(_f.Lab));
            Assert.True(_f.Lab.PowerOn);
            Assert.Equal(4.2f, _f.Lab.Current);
            Assert.Equal(13.2f, _f.Lab.Voltage);

            set.Current = 99f;                          // above the supply's 10 A
            // The out-of-range current is rejected, and the supply keeps its previous 4.2 A.
            Assert.NotEqual(CommandState.csDone, set.Execute(_f.Lab));
            Assert.Equal(4.2f, _f.Lab.Current);

            set.ActionKey = "PowerOff";
            // With the PowerOff key the command succeeds although Current is still 99, so the
            // current limit does not block switching off.
            Assert.Equal(CommandState.csDone, set.Execute(_f.Lab));
            Assert.False(_f.Lab.PowerOn);
        }
    }
}
