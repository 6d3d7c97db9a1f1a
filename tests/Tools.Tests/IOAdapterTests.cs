/*
 * The tests exercise three I/O adapters. A GPIB adapter talks through a queue controller to a
 * server that serves a bus with an echo device at one address. A file adapter replays a text file
 * one line per read and rewinds on reset. A serial adapter runs on the stream of a loopback TCP
 * connection whose other end the test writes to directly, checking a line read followed by a
 * counted binary block, a read ended by quiet, a purge, and delivery through the data-received
 * event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GPIBBus;
using Tools.General.IOAdapter;
using Xunit;

namespace Tools.Tests
{
    public class IOAdapterTests
    {
        /// <summary>Instrument that answers every message with "ECHO:" + message + LF, once.</summary>
        private class EchoDevice : IGPIBDevice
        {
            /// <summary>
            /// The reply is handed out once; a second Read gets null.
            /// </summary>
            private byte[] m_Reply;
            public void Write(byte[] message) => m_Reply = Encoding.ASCII.GetBytes("ECHO:" + Encoding.ASCII.GetString(message) + "\n");
            public byte[] Read() { byte[] r = m_Reply; m_Reply = null; return r; }
            public void Clear() => m_Reply = null;
            public void Local() { }
        }

        // GOH's wiring: GPIB adapters on one queue controller; the GPIB server answers on the queues.
        [Fact]
        public void GpibAdapterOverQueueController()
        {
            Bus bus = new Bus();
            bus.Attach(16, new EchoDevice());
            Queue inqueue = new Queue(), outqueue = new Queue();
            // The server gets the two queues in the opposite order from the controller, so each
            // side reads what the other writes.
            using (new Server(bus, outqueue, inqueue))
            {
                IController controller = new QIOController(inqueue, outqueue);
                // No device is attached at address 5, so opening fails.
                Assert.False(new GPIBAdapter(controller, 5, 0, 13, 1)._Open());

                GPIBAdapter adapter = new GPIBAdapter(controller, 16, 0, 13, 1);
                Assert.True(adapter._Open());
                // The ASCII prompt returns the reply without its LF, while the raw prompt below
                // keeps it.
                Assert.Equal("ECHO:*IDN?", adapter._PromptReadASCII("*IDN?", 1000, 0));

                int count = adapter._PromptRead(Encoding.ASCII.GetBytes("MEAS:VOLT?"), out byte[] raw, 1000, 0);
                Assert.Equal("ECHO:MEAS:VOLT?\n", Encoding.ASCII.GetString(raw, 0, count));

                // Nothing to read: 0, and the caller's buffer stays as it was (null for Digilum).
                byte[] buffer = null;
                // The echo reply has already been read, so nothing is pending.
                Assert.Equal(0, adapter._Read(ref buffer, 100, 0, 13));
                Assert.Null(buffer);
                adapter._Close();
                Assert.False(adapter.IsOpen);
            }
        }

        // TestExactAngle replays a recorded G2 stream: one reply per line, rewound by _Reset.
        [Fact]
        public void FileAdapterReplaysLines()
        {
            string path = Path.Combine(Path.GetTempPath(), "fileadapter_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(path, new[] { "1.000E2,0,10.0,5.0", "2.000E2,0,11.0,5.0" });
            try
            {
                FileAdapter adapter = new FileAdapter(path);
                Assert.True(adapter._Open());
                byte[] buffer = new byte[128];
                List<string> lines = new List<string>();
                int n;
                // Each call yields one line without its line ending, and 0 marks the end of the
                // file.
                while ((n = adapter._ReadintoBuffer(buffer, 128)) > 0)
                    lines.Add(Encoding.ASCII.GetString(buffer, 0, n));
                Assert.Equal(new[] { "1.000E2,0,10.0,5.0", "2.000E2,0,11.0,5.0" }, lines);
                // Reset rewinds to the first line.
                adapter._Reset();
                n = adapter._ReadintoBuffer(buffer, 128);
                Assert.Equal("1.000E2,0,10.0,5.0", Encoding.ASCII.GetString(buffer, 0, n));
                adapter._Close();
            }
            finally
            {
                File.Delete(path);
            }
        }

        private static void Connect(out SerialAdapter adapter, out NetworkStream peer, out TcpClient[] clients)
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TcpClient client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            TcpClient server = listener.AcceptTcpClient();
            listener.Stop();
            adapter = new SerialAdapter(client.GetStream());
            peer = server.GetStream();
            // Both connection ends are handed back so the caller can close them.
            clients = new[] { client, server };
        }

        private static void Send(Stream peer, byte[] data) => peer.Write(data, 0, data.Length);

        // The flicker unit's data reply: a text line, then a binary block that may hold LF and CR
        // bytes and arrive in pieces with pauses longer than the quiet time.
        [Fact]
        public void SerialAdapterReadsLineThenBinaryBlock()
        {
            Connect(out SerialAdapter adapter, out NetworkStream peer, out TcpClient[] clients);
            try
            {
                Assert.True(adapter._Open());
                adapter._WriteAsciiString("FLI:DAT?\r");
                byte[] command = new byte[9];
                peer.ReadTimeout = 2000;
                int got = 0;
                // A socket read can return fewer bytes than asked, so the loop continues until all
                // 9 arrive.
                while (got < 9)
                    got += peer.Read(command, got, 9 - got);
                Assert.Equal("FLI:DAT?\r", Encoding.ASCII.GetString(command));

                Send(peer, Encoding.ASCII.GetBytes("FLI:DAT 1;2;3;0W3\r\n"));
                // The first block bytes include LF and CR, which must not end the block.
                Send(peer, new byte[] { 0x0A, 0x00, 0x0D });
                // The rest of the block arrives after a 300 ms pause.
                Thread t = new Thread(() => { Thread.Sleep(300); Send(peer, new byte[] { 0x00, 0x41, 0x42 }); });
                t.Start();
                // The line comes back without CR LF, and the block bytes after it are left unread.
                Assert.Equal("FLI:DAT 1;2;3;0W3", Encoding.ASCII.GetString(adapter._ReadLine(2000)));
                byte[] block = new byte[6];
                // All 6 bytes are returned although 0x00 appears at positions 1 and 3.
                Assert.Equal(6, adapter._Read(ref block, 2000, 6, 0x00));
                Assert.Equal(new byte[] { 0x0A, 0x00, 0x0D, 0x00, 0x41, 0x42 }, block);
                t.Join();

                // A reply without count or end byte ends when the line goes quiet.
                Send(peer, Encoding.ASCII.GetBytes("OK"));
                byte[] reply = null;
                // A null buffer comes back allocated with the 2 bytes received.
                Assert.Equal(2, adapter._Read(ref reply, 1000));
                Assert.Equal("OK", Encoding.ASCII.GetString(reply));

                Send(peer, Encoding.ASCII.GetBytes("stale"));
                // Waiting until all five bytes have arrived ensures the purge has something to
                // discard.
                SpinWait.SpinUntil(() => adapter.BytesToRead == 5, 2000);
                adapter._Purge();
                Assert.Equal(0, adapter.BytesToRead);
                // Nothing arrives within 100 ms, so null is returned.
                Assert.Null(adapter._ReadLine(100));
            }
            finally
            {
                adapter._Close();
                foreach (TcpClient c in clients) c.Close();
            }
        }

        // The PWM generator receives only through OnDataReceived.
        [Fact]
        public void SerialAdapterHandsBytesToDataReceivedHandler()
        {
            Connect(out SerialAdapter adapter, out NetworkStream peer, out TcpClient[] clients);
            try
            {
                StringBuilder received = new StringBuilder();
                // The lock is there because the handler may run on another thread than the polling
                // below.
                adapter.OnDataReceived += (buffer, length) => { lock (received) received.Append(Encoding.ASCII.GetString(buffer, 0, (int)length)); };
                Assert.True(adapter._Open());
                Send(peer, Encoding.ASCII.GetBytes("PMS:IDN 1\r\n"));
                Assert.True(SpinWait.SpinUntil(() => { lock (received) return received.ToString() == "PMS:IDN 1\r\n"; }, 2000));
                // Bytes handed to the handler are not counted in BytesToRead.
                Assert.Equal(0, adapter.BytesToRead);
            }
            finally
            {
                adapter._Close();
                foreach (TcpClient c in clients) c.Close();
            }
        }
    }
}
