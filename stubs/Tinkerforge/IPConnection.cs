// Stand-in for the Tinkerforge C# API bindings (Tinkerforge.dll): IPConnection. Only the members
// the ZALDEDEX.IO TF adapter calls. It speaks the Tinkerforge TCP/IP protocol (TFP) to a brick
// daemon: 8-byte header (UID uint32 LE, length, function id, sequence number << 4 | response
// expected << 3, error code << 6) followed by the payload; every request here expects a response.
using System;
using System.IO;
using System.Net.Sockets;

namespace Tinkerforge
{
    public class IPConnection
    {
        public const byte CONNECTION_STATE_DISCONNECTED = 0;
        public const byte CONNECTION_STATE_CONNECTED = 1;

        TcpClient client;
        NetworkStream stream;
        readonly object sync = new object();
        int sequence;
        int timeout = 2500;

        public void Connect(string host, int port)
        {
            lock (sync)
            {
                if (client != null) throw new NotSupportedException("Already connected");
                var c = new TcpClient();
                c.Connect(host, port);
                client = c;
                stream = c.GetStream();
            }
        }

        public void Disconnect()
        {
            lock (sync)
            {
                if (client == null) throw new NotConnectedException();
                client.Close();
                client = null;
                stream = null;
            }
        }

        public byte GetConnectionState() => client != null && client.Connected ? CONNECTION_STATE_CONNECTED : CONNECTION_STATE_DISCONNECTED;

        public void SetTimeout(int timeout) => this.timeout = timeout;
        public int GetTimeout() => timeout;

        /// <summary>
        /// Sends one request and returns the payload of its response.
        /// </summary>
        internal byte[] SendRequest(uint uid, byte functionId, byte[] payload)
        {
            lock (sync)
            {
                if (client == null) throw new NotConnectedException();
                sequence = sequence % 15 + 1;
                var packet = new byte[8 + payload.Length];
                BitConverter.GetBytes(uid).CopyTo(packet, 0);
                packet[4] = (byte)packet.Length;
                packet[5] = functionId;
                packet[6] = (byte)(sequence << 4 | 1 << 3);
                payload.CopyTo(packet, 8);
                client.ReceiveTimeout = timeout;
                try
                {
                    stream.Write(packet, 0, packet.Length);
                    while (true)
                    {
                        var header = ReadExactly(8);
                        var body = ReadExactly(header[4] - 8);
                        // callbacks and answers to other requests are skipped
                        if (BitConverter.ToUInt32(header, 0) != uid || header[5] != functionId || header[6] >> 4 != sequence)
                            continue;
                        switch (header[7] >> 6)
                        {
                            case 0: return body;
                            case 1: throw new ArgumentException("Got invalid parameter for function " + functionId);
                            default: throw new NotSupportedException("Function " + functionId + " is not supported");
                        }
                    }
                }
                catch (IOException e)
                {
                    throw new TimeoutException("Did not receive response for function " + functionId + " in time", e);
                }
            }
        }

        byte[] ReadExactly(int n)
        {
            var buf = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = stream.Read(buf, got, n - got);
                if (r <= 0) throw new IOException("Brick daemon closed the connection");
                got += r;
            }
            return buf;
        }
    }
}
