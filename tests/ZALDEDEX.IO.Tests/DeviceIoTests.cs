/*
 * Tests GenericDevice over TCP and UDP: connection-state events, command formatting, read timeouts
 * with and without retries, and a listening TCP adapter that accepts clients. One test checks
 * Adapter.ReadTo on its own. Peers are scripted with Peer.Lines, or with a plain TcpClient or
 * UdpClient on loopback.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ZALDEDEX.IO.Tests
{
    /// <summary>GenericDevice that tolerates two read timeouts.</summary>
    public class PatientDevice : GenericDevice
    {
        public PatientDevice() { GetDataTimeouts = 2; }
    }

    public class DeviceIoTests
    {
        /// <summary>
        /// Binds port 0 so the OS picks a free port, reads the port back and releases it for the
        /// device to listen on.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void LifeCycleAndTextIo()
        {
            // Lines without a known reply, such as the VOLT and NAME commands, get no answer, so
            // only the query and READ produce input.
            using (var peer = Peer.Lines("\n", l => l == "MEAS?" ? "+1.25E+00\n" : l == "READ" ? "reading 42\n" : null))
            {
                var dev = new GenericDevice { EOL = "\n" };
                var states = new List<ConnectionState>();
                // Records the state at each event, so both the connect sequence and the final
                // Disconnected can be asserted.
                dev.ConnectionStateChanged += (s, e) => states.Add(dev.ConnectionState);
                int done = 0;
                dev.GetDataDone += (s, e) => done++;

                dev.Connect($"TCP://127.0.0.1:{peer.Port}");
                Assert.Equal("Connecting,Connected", string.Join(",", states));
                Assert.Equal(1.25, dev.Query<double>("MEAS?"));   // the '?' is not doubled
                // The peer log below shows numbers written with three decimals and strings in
                // single quotes.
                dev.WriteCommandLine("VOLT", 1.5);
                dev.WriteCommandLine("NAME", "abc");
                dev.WriteCommand("READ");
                var r = dev.GetData();
                // GetData returns the raw line including its terminator.
                Assert.Equal("reading 42\n", r.Data);
                Assert.Same(r, dev.LastDataGeneric);
                Assert.Equal(1, done);
                Assert.Equal(new[] { "MEAS?", "VOLT 1.500", "NAME 'abc'", "READ" }, peer.Log());

                dev.Disconnect();
                Assert.Equal(ConnectionState.Disconnected, dev.ConnectionState);
                Assert.Equal(ConnectionState.Disconnected, states[states.Count - 1]);
                // After Disconnect a command throws instead of reopening the link.
                Assert.Throws<ZALDEDEX.IOException>(() => dev.WriteCommand("READ"));
            }
        }

        [Fact]
        public void ReadToEndsAtTheTerminatorAfterARepeatedFirstChar()
        {
            var text = "abc\r\r\nnext".GetEnumerator();
            // In "abc\r\r\n" the first '\r' starts a match that the second '\r' breaks. The reader
            // must restart the match at that second '\r' and stop after the "\n", returning
            // everything before the terminator.
            Assert.Equal("abc\r", Adapter.ReadTo("\r\n", () => { text.MoveNext(); return text.Current; }));
        }

        [Fact]
        public void GetValidReadingRetriesOnTimeout()
        {
            // The 900 ms delay exceeds the 300 ms timeout, and a plain GenericDevice does not
            // retry, so GetValidReading throws.
            using (var peer = Peer.Lines("\n", l => { Thread.Sleep(900); return "late\n"; }))
            {
                var strict = new GenericDevice { EOL = "\n" };
                strict.Connect($"TCP://127.0.0.1:{peer.Port}?ReadTimeout=300");
                strict.WriteCommand("READ");
                Assert.Throws<ZALDEDEX.IOException>(() => strict.GetValidReading());
                strict.Disconnect();
                strict.Link?.Adapter.Close();
            }
            using (var peer = Peer.Lines("\n", l => { Thread.Sleep(800); return "late\n"; }))
            {
                // 500 ms reads against an 800 ms delay: the first read times out and the second,
                // still tolerated, receives the line.
                var patient = new PatientDevice { EOL = "\n" };
                patient.Connect($"TCP://127.0.0.1:{peer.Port}?ReadTimeout=500");
                patient.WriteCommand("READ");
                Assert.Equal("late\n", ((ResponseData<string>)patient.GetValidReading()).Data);
            }
        }

        [Fact]
        public void TcpListenModeAcceptsAPeer()
        {
            int port = FreePort();
            var dev = new GenericDevice();
            // Listen=1 makes the adapter wait for a connection on this port instead of dialling
            // out.
            dev.Connect($"TCP://127.0.0.1:{port}?Listen=1&ReadTimeout=3000");
            using (var client = new TcpClient("127.0.0.1", port))
            {
                Peer.Write(client.GetStream(), "hello\n");
                Assert.Equal("hello\n", dev.GetData().Data);
            }
            // Closing and reopening the adapter listens again, so a second client is accepted on
            // the same port.
            dev.Link.Adapter.Close();
            dev.Link.Adapter.Open();
            using (var client = new TcpClient("127.0.0.1", port))
            {
                Peer.Write(client.GetStream(), "again\n");
                Assert.Equal("again\n", dev.GetData().Data);
            }
        }

        [Fact]
        public void UdpDatagrams()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
                var dev = new GenericDevice { EOL = "\n" };
                dev.Connect($"UDP://127.0.0.1:{port}?ReadTimeout=2000");
                dev.WriteCommand("PING");
                peer.Client.ReceiveTimeout = 2000;
                IPEndPoint from = null;
                // The device appends EOL to what it sends.
                Assert.Equal("PING\n", Encoding.ASCII.GetString(peer.Receive(ref from)));
                var pong = Encoding.ASCII.GetBytes("PONG");
                // The reply has no terminator; over UDP the whole datagram is returned as one
                // reading.
                peer.Send(pong, pong.Length, from);
                Assert.Equal("PONG", dev.GetData().Data);
            }
        }
    }
}
