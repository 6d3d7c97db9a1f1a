/*
 * Drives PWMGeneratorUnit against a SerialLinePeer that answers each command with a fixed string.
 * Replies reach the test only through the CommandReceived event, which fills a list. The test then
 * checks which commands the driver actually sent.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using TORDAVAN.ZensaVik.Tests.Peers;
using Xunit;

namespace TORDAVAN.ZensaVik.Tests
{
    /// <summary>PWM generator on a serial peer: replies come only through OnDataReceived.</summary>
    public class PwmTests
    {
        [Fact]
        public void PwmGeneratorIdentifiesListsErrorsAndSetsSwitches()
        {
            using (SerialLinePeer peer = new SerialLinePeer(c =>
                c == "PMS:IDN?" ? "PMS:IDN ELVIFEN PWM 6\r\n" :
                c == "PMS:ERL?" ? "1,Overtemperature\r\n2,Short circuit\r\n\r\n" :
                c == "PMS:ERR?" ? "PMS:ERR:0\r\n" : null))
            {
                Assert.True(peer.Adapter._Open());
                PWMGeneratorUnit pwm = new PWMGeneratorUnit(peer.Adapter);
                List<string> lines = new List<string>();
                // Both the handler and the asserts lock lines, so the check holds whichever thread
                // raises the event.
                pwm.CommandReceived += (buffer, length) => { lock (lines) lines.Add(Encoding.ASCII.GetString(buffer, 0, (int)length)); };
                pwm._GetDeviceID();
                lock (lines) Assert.Equal(new[] { "PMS:IDN ELVIFEN PWM 6" }, lines);

                pwm._GetErrorList();                  // waits for the empty line ending the list
                pwm._SetPWM(new[] { false, true, false }, 100f, 25f, false);
                pwm._SetPWM(7, 100f, 25f, false);     // no switch 7
                pwm._SetPWM(1, 100f, 101f, false);    // duty cycle above 100 %
                // Commands arrive asynchronously, so the test waits up to 2000 ms for the last
                // valid one.
                Assert.True(SpinWait.SpinUntil(() => { lock (peer.Commands) return peer.Commands.Contains("PM2:PRO 25.0"); }, 2000));
                lock (peer.Commands)
                {
                    // PMS:ERR polls are filtered out because their count depends on timing. The
                    // array call sets only switch 2 (index 1), and the two invalid calls send
                    // nothing.
                    Assert.Equal(new[] { "PMS:IDN?", "PMS:ERL?", "PM2:FRQ 100.0", "PM2:PRO 25.0" }, peer.Commands.FindAll(c => !c.StartsWith("PMS:ERR")));
                }
                pwm._Close();
            }
        }
    }
}
