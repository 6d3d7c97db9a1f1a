using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using GPIBBus;
using Tools.General.IOAdapter;
using TORDAVAN.General;
using TORDAVAN.ZensaVik.Tests.Peers;
using Xunit;
using static TORDAVAN.General.Result;

namespace TORDAVAN.ZensaVik.Tests
{
    /// <summary>
    /// Photometer heads on the GPIB bus: autorange of PhotometerUnit (G2 head), the
    /// command bytes of the S1600 and the readings of S1000, U1000, C3300 and the lx-only head.
    /// </summary>
    public class PhotometerHeadTests : IDisposable
    {
        private readonly Bus m_Bus = new Bus();
        private readonly Queue m_In = new Queue(), m_Out = new Queue();
        private readonly Server m_Server;
        private readonly QIOController m_Controller;

        public PhotometerHeadTests()
        {
            m_Server = new Server(m_Bus, m_Out, m_In);
            m_Controller = new QIOController(m_In, m_Out);
        }

        public void Dispose() => m_Server.Dispose();

        private GPIBAdapter Adapter(short pad, IGPIBDevice device)
        {
            m_Bus.Attach(pad, device);
            GPIBAdapter adapter = new GPIBAdapter(m_Controller, pad, 0, 13, 1);
            Assert.True(adapter._Open());
            return adapter;
        }

        /// <summary>A head that sends one byte per command and answers value E exponent.</summary>
        private static TextDevice ByteHead(List<byte> commands, Func<string> reading) =>
            new TextDevice(c => { lock (commands) commands.AddRange(c.Select(ch => (byte)ch)); return null; }, reading);

        [Fact]
        public void AutorangeStepsToTheRangeThatFitsTheReading()
        {
            G2Goniometer gonio = new G2Goniometer { Light = (h, v) => 142 };
            PhotometerUnit_G2 head = new PhotometerUnit_G2(Adapter(16, gonio.Photometer));
            head._SetDistance(25, 25, 25, 1);
            head._SetCali(1, ResultUnit.Lux, 0, 16.383f, -2, 5, 0, 0);
            head._SetRange(10);                                          // soft autorange
            ResultPoint p = null;
            for (int i = 0; i < 50; i++)
            {
                p = (ResultPoint)head._GetResult();
                if (!p.InvalidE && Math.Abs(p.E - 142) < 1) break;
                Thread.Sleep(20);
            }
            Assert.Equal(142f, p.E, 1);
            Assert.False(p.InvalidE);
            // from range 0 (exponent 5) one decade at a time down to exponent 1 (range 4): 1.42 at
            // exponent 2 is below 9 % of the full scale 16.383
            Assert.Equal(new byte[] { 16, 1, 2, 3, 4 }, gonio.PhotometerCommands.Distinct());

            gonio.Light = (h, v) => 3000;                                // 300 at exponent 1: over range
            for (int i = 0; i < 50; i++)
            {
                p = (ResultPoint)head._GetResult();
                if (!p.InvalidE && Math.Abs(p.E - 3000) < 10) break;
                Thread.Sleep(20);
            }
            Assert.Equal(3000f, p.E, 0);
            Assert.Equal(2, gonio.PhotometerCommands.Last());            // back up to exponent 3
        }

        [Fact]
        public void HeadsReadTheirValues()
        {
            List<byte> s1000 = new List<byte>(), s1600 = new List<byte>(), u1000 = new List<byte>();
            var h1 = new PhotometerUnit_S1000(Adapter(1, ByteHead(s1000, () => "1.250E+02\r\n")));
            h1._SetDistance(25, 25, 25, 2);                              // calibration factor 2
            Assert.Equal(250f, ((ResultValue)h1._GetResult()).E, 2);
            Assert.Equal(PhotometerUnit.PhResult_Ok, h1._GetResult(3f, 4f).Status);

            var h2 = new PhotometerUnit_U1000(Adapter(2, ByteHead(u1000, () => "4.5E2,23.5C\r\n")));
            ResultLumenTemp lt = (ResultLumenTemp)h2._GetResult();
            Assert.Equal(450f, lt.Lumen, 2);
            Assert.Equal(23.5f, lt.Temperature, 2);

            var h3 = new PhotometerUnit_S1600(Adapter(3, ByteHead(s1600, () => "1.000E+00\r\n")));
            h3._SetCali(3, ResultUnit.Lux, 1, 16.383f, -2, 5, 0, 0);
            h3._SetRange(2);
            // head 3 in bits 5/6, slow speed; then the range 5 - 2 = 3 in the low bits
            Assert.Equal(2, s1600.Count);
            Assert.Equal(64, s1600[0] & 0x60);
            Assert.Equal(3, s1600[1] & 0x07);
            Assert.Equal(s1600[0], s1600[1] & ~0x07);

            // the colour meter C3300 answers X, Y, Z and the exponent
            string xyz = "12.5,22.5,32.5,2\r\n";
            var c = new ColormeterC3300(Adapter(4, new TextDevice(x => null, () => xyz)));
            Assert.NotNull(c._GetResult());
            xyz = "1.5,2.5,3.5,2\r\n";                                  // a shorter reply after a longer one
            ResultColor color = (ResultColor)c._GetResult();
            Assert.Equal(new[] { 150f, 250f, 350f }, new[] { color.XC, color.E, color.ZC });

            // the lx-only head reports cd: lx times the test distance squared
            G2Goniometer gonio = new G2Goniometer { Light = (h, v) => 2 };
            var lx = new PhotometerUnit_LxOnly(Adapter(16, gonio.Photometer));
            lx._SetDistance(10, 10, 10, 1);
            lx._SetCali(1, ResultUnit.Candela, 0, 16.383f, -2, 5, 0, 0);
            lx._SetRange(0);
            Assert.Equal(200f, ((ResultPoint)lx._GetResult()).E, 1);
        }
        /// <summary>An instrument whose answers to one command may be several messages.</summary>
        private class QueueDevice : IGPIBDevice
        {
            private readonly Func<string, string[]> m_Answer;
            private readonly Queue<string> m_Pending = new Queue<string>();
            public QueueDevice(Func<string, string[]> answer) { m_Answer = answer; }
            public void Write(byte[] message)
            {
                lock (m_Pending)
                    foreach (string reply in m_Answer(System.Text.Encoding.ASCII.GetString(message)) ?? new string[0])
                        m_Pending.Enqueue(reply);
            }
            public byte[] Read() { lock (m_Pending) return m_Pending.Count > 0 ? System.Text.Encoding.ASCII.GetBytes(m_Pending.Dequeue()) : null; }
            public void Clear() { lock (m_Pending) m_Pending.Clear(); }
            public void Local() { }
        }

        [Fact]
        public void LuminanceMeterInitialisesAndReads()
        {
            string error = "0";
            var l1000 = new LuminancemeterUnit_L1000(Adapter(9, new QueueDevice(c =>
                c == "V" ? new[] { "L1000 V2.1" } : c == "v" ? new[] { "20240101" } : c == "F2" || c == "R2" ? new[] { "OK" } :
                c == "E" ? new[] { "OK", "0,0," + error + ",0,9,1,0,0,2.345E2" } : null)));
            l1000._SetCali(1, ResultUnit.cdm2, 0, 0, -2, 5, 0, 0);
            Assert.True(l1000._Initialize());                            // V, v, F2, E, then range R2
            ResultValue v = (ResultValue)l1000._GetResult();
            Assert.Equal(1, v.Status);
            Assert.Equal(234.5f, v.E, 1);                                 // range 9: auto range
            error = "3";
            Assert.Equal(61, l1000._GetResult().Status);                 // device error 3
        }
        [Fact]
        public void DigilumAnswersWithAckAndStatusByte()
        {
            string status = "0000";
            using (SerialLinePeer peer = new SerialLinePeer(c =>
                c == "SV" ? "\u0006DIGILUM 3.1\r" : c == "ST" ? "\u0006ST 1.234E2 lx " + status + "\r" : "\u0006"))
            {
                Assert.True(peer.Adapter._Open());
                PhotometerUnit_Digilum digilum = new PhotometerUnit_Digilum(peer.Adapter);
                digilum._SetDistance(25, 25, 25, 1);
                Assert.True(digilum._Initialize());          // SV, auto range, one reading
                ResultValue v = (ResultValue)digilum._GetResult();
                Assert.Equal(PhotometerUnit.PhResult_Ok, v.Status);
                Assert.Equal(123.4f, v.E, 2);
                status = "0008";                             // overload
                Assert.Equal((int)ProtocolConstants.Status.PHT_OVERLOAD, digilum._GetResult().Status);
                status = "0048";                             // overload with low battery
                Assert.Equal((int)ProtocolConstants.Status.PHT_SENSOR_BUSY, digilum._GetResult().Status);
                lock (peer.Commands)
                    Assert.Equal(new[] { "SV", "MB A", "ST", "ST" }, peer.Commands.GetRange(0, 4));
            }
        }
        [Fact]
        public void RetrometerSwitchesLampWithRangeAndHead()
        {
            List<byte> bytes = new List<byte>();
            var r1000 = new RetrometerUnit_R1000(Adapter(18, ByteHead(bytes, () => "+12.50E+01\n")));
            r1000._SetCali(2, ResultUnit.Lux, 0, 0, 2, 5, 0, 0, 1);      // head 2, 1 s lamp warm-up
            r1000._SetRange(4);                                          // range 5 - 4 = 1
            Assert.True(r1000._OpenMeasurement());                       // lamp on
            int waited = r1000._MsecsToWaitBeforeMeasurement(out int total, out string message);
            Assert.Equal(1000, total);
            Assert.InRange(waited, 500, 1000);                          // what is left of the warm-up
            Assert.Equal(125f, ((ResultValue)r1000._GetResult()).E, 1);
            Assert.False(r1000._CloseMeasurement());                     // lamp off
            // command byte = range + head (0x10 for head 2) + lamp off (0x40)
            Assert.Equal(new byte[] { 0x51, 0x11, 0x51 }, bytes);
        }
    }
}
