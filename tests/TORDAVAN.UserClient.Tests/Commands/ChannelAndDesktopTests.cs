/*
 * Runs both sides of the LaborCommunication channel in one process: the client hands a measurement
 * to the lab, the lab runs it and reports completion, and a reset aborts it. The tests check which
 * fields _ExecuteCommand, _CommandComplete and _Reset leave set. A bulb management page is also
 * checked: it must fill its list control from the dictionary it is given as root.
 */
using System;
using TORDAVAN.UserClient.Commands;
using StandardBulb = TORDAVAN.UserClient.Data.StandardBulb;
using TORDAVAN.UserClient.Datatypes;
using TORDAVAN.UserClient.Devices;
using TORDAVAN.UserClient.Management;
using VELNENEX.Core;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary> The client/lab command channel and the desktop pages </summary>
    public class ChannelAndDesktopTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        [Fact]
        public void Client_hands_a_measurement_to_the_lab_and_the_channel_resets_on_completion()
        {
            var comm = _f.Create<LaborCommunication>(LaborCommunication._ClassID);
            var program = _f.Create<Program>(Program._ClassID);
            program.Commands.Append(_f.Create<Point>(Point._ClassID));
            var measurement = _f.Create<Measurement>(Measurement._ClassID);
            measurement.Program = program.ObjectID;
            // The measurement gets its own new channel ID.
            measurement.Channel = ObjectID.New();
            // The lab is pointed at this channel object, so the run can clear its Measurement
            // field.
            _f.Lab.Communication = comm.ObjectID;

            // client side
            comm._ExecuteCommand(measurement.ObjectID);
            // After the hand-over, the channel's Command names the measurement.
            Assert.Equal(measurement.ObjectID, comm.Command);

            // lab side: run the command named in the channel, then report completion
            var command = _f.Repository.TryGet<Command>(comm.Command);
            Assert.Equal(CommandState.csDone, command.Execute(_f.Lab));
            Assert.Equal(ObjectID.Null, comm.Measurement);     // cleared again at the end of the run
            // Completion clears the command, returns the channel to idle and leaves Abort unset,
            // as checked below.
            comm._CommandComplete();

            Assert.True(comm.Command.IsNull());
            Assert.Equal(CompletionState.csIdle, comm.Completion);
            Assert.False(comm.Abort);
        }

        [Fact]
        public void Reset_with_abort_marks_the_channel_completed_and_aborted()
        {
            var comm = _f.Create<LaborCommunication>(LaborCommunication._ClassID);
            // A pending command is set so the reset can be seen to clear it.
            comm.Command = ObjectID.New();
            // _Reset with true sets the abort flag and marks the channel completed, not idle.
            comm._Reset(true);

            Assert.True(comm.Abort);
            Assert.Equal(CompletionState.csCompleted, comm.Completion);
            Assert.True(comm.Command.IsNull());
        }

        [Fact]
        public void Bulb_page_lists_the_bulbs_of_its_dictionary()
        {
            var bulbs = _f.Create<Dictionary>(Dictionary._ClassID);
            // The two bulbs are appended in this order, and the list must show them in the same
            // order.
            foreach (var name in new[] { "H4 55W", "H7 55W" })
            {
                var bulb = _f.Create<StandardBulb>(StandardBulb._ClassID);
                bulb.Name = name;
                bulbs.Objects.Append(bulb);
            }
            var page = _f.Create<ManageBulbs>(ManageBulbs._ClassID);
            page.Root = bulbs.ObjectID;

            // the WinForms list view, read through reflection (the test project references no WinForms)
            object list = page.GetType().GetMethod("CreateControl").Invoke(page, null);
            var items = (System.Collections.IList)list.GetType().GetProperty("Items").GetValue(list);
            Assert.Equal(2, items.Count);
            Assert.Equal("H4 55W", items[0].GetType().GetProperty("Text").GetValue(items[0]));
            Assert.Equal("H7 55W", items[1].GetType().GetProperty("Text").GetValue(items[1]));
            ((IDisposable)list).Dispose();
        }
    }
}
