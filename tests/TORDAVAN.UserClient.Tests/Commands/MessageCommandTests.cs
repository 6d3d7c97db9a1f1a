/*
 * Each test executes one message command against the fixture's laboratory and then reads the
 * laboratory's Log, a list of text lines in the order the exchanges happened.
 */
using System;
using TORDAVAN.UserClient.Commands;
using TORDAVAN.UserClient.Datatypes;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary> System messages and escaped content for an external display </summary>
    public class MessageCommandTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        [Fact]
        public void Brarelia_command_sends_its_text_as_system_message()
        {
            var cmd = _f.Create<BrareliaSystemCommand>(BrareliaSystemCommand._ClassID);
            cmd.Text = "MIRROR ON";
            Assert.Equal(CommandState.csDone, cmd.Execute(_f.Lab));
            // The text is logged with an "HCGL " prefix, and Contains compares whole log entries.
            Assert.Contains("HCGL MIRROR ON", _f.Lab.Log);
        }

        [Fact]
        public void Send_content_decodes_escapes_and_talks_to_the_display()
        {
            var cmd = _f.Create<SendContent>(SendContent._ClassID);
            // As a verbatim string, the backslashes reach the command as written, and the
            // command's own escape decoding turns them into four bytes.
            cmd.Content = @"A\\B\0D";
            Assert.Equal(CommandState.csDone, cmd.Execute(_f.Lab));
            // opened on the default display, sent 'A', '\', 'B', 0x0D, closed again
            Assert.Equal("Open " + Logicals.VMSDevice.defaultDevice, _f.Lab.Log[0]);
            Assert.Equal("Send 1 41-5C-42-0D", _f.Lab.Log[1]);
            Assert.Equal("Close 1", _f.Lab.Log[2]);
        }

        [Fact]
        public void Send_content_sends_content_of_more_than_32_bytes()
        {
            var cmd = _f.Create<SendContent>(SendContent._ClassID);
            // Forty bytes, more than 32; the expected line holds all 40 bytes in one Send entry at
            // Log[1].
            cmd.Content = new string('A', 40);
            Assert.Equal(CommandState.csDone, cmd.Execute(_f.Lab));
            Assert.Equal("Send 1 " + BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes(cmd.Content)), _f.Lab.Log[1]);
        }
    }
}
