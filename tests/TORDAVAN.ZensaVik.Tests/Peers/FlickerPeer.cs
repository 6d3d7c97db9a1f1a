// Test peer standing in for an optical flicker unit on its (USB-)serial line, reached through a
// 127.0.0.1 TCP connection: "FLI:..." commands ended by CR; settings answered as "FLI:XXX v";
// FLI:GET answers the header "FLI:DAT 0;min;max;flagsW<words>" and the samples as 16-bit words.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik.Tests.Peers
{
    /// <summary>
    /// The constructor joins a client and a server TcpClient over loopback, gives the client stream
    /// to a SerialAdapter and serves the other end on a background thread until the connection
    /// closes.
    /// </summary>
    public class FlickerPeer : IDisposable
    {
        private readonly TcpClient m_Client, m_Server;
        private readonly Thread m_Thread;
        private readonly Func<int, ushort> m_Wave;
        /// <summary>
        /// Only these four keys can be queried or changed.
        /// </summary>
        private readonly Dictionary<string, string> m_Settings = new Dictionary<string, string>
        {
            { "OVE", "3" }, { "FRE", "5" }, { "DAT", "S" }, { "RAN", "2" }
        };
        /// <summary>
        /// Each command is stored without its CR, under a lock on the list itself.
        /// </summary>
        public readonly List<string> Commands = new List<string>();
        public SerialAdapter Adapter { get; }

        /// <param name="wave">sample value at sample index</param>
        public FlickerPeer(Func<int, ushort> wave)
        {
            m_Wave = wave;
            // Port 0 lets the system pick a free port; the listener stops once its one connection
            // is accepted.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            m_Client = new TcpClient();
            m_Client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            m_Server = listener.AcceptTcpClient();
            listener.Stop();
            Adapter = new SerialAdapter(m_Client.GetStream());
            m_Thread = new Thread(Serve) { IsBackground = true };
            m_Thread.Start();
        }

        private void Serve()
        {
            NetworkStream stream = m_Server.GetStream();
            StringBuilder line = new StringBuilder();
            try
            {
                int b;
                while ((b = stream.ReadByte()) >= 0)
                {
                    // Bytes gather until CR, and any other byte, LF included, stays part of the
                    // command.
                    if (b != '\r') { line.Append((char)b); continue; }
                    string command = line.ToString();
                    line.Clear();
                    lock (Commands) Commands.Add(command);
                    Answer(stream, command);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        private static void Send(Stream stream, string text)
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }

        private void Answer(Stream stream, string command)
        {
            if (command == "FLI:IDN?")
                Send(stream, "FLI:IDN ELVIFEN Flicker;1.2.7;4711\r\n");
            else if (command == "FLI:GET")
            {
                // The header is followed by 32768 words of two bytes each, 65536 bytes.
                const int words = 32768;
                byte[] data = new byte[2 * words];
                int min = int.MaxValue, max = int.MinValue;
                for (int i = 0; i < words; i++)
                {
                    ushort v = m_Wave(i);
                    min = Math.Min(min, v);
                    max = Math.Max(max, v);
                    // The low byte comes first.
                    data[2 * i] = (byte)v;
                    data[2 * i + 1] = (byte)(v >> 8);
                }
                // Min and max are taken over all samples just written.
                Send(stream, string.Format("FLI:DAT 0;{0};{1};0W{2}\r\n", min, max, words));
                stream.Write(data, 0, data.Length);
            }
            else if (command.Length == 8 && command.EndsWith("?"))
            {
                // A query is exactly 8 characters, as FLI:XXX?, and the key is characters 4 to 6;
                // a RAN value of A is reported as 3A.
                string key = command.Substring(4, 3);
                string value = m_Settings[key];
                Send(stream, "FLI:" + key + " " + (key == "RAN" && value == "A" ? "3A" : value) + "\r\n");
            }
            else if (command.Length > 8 && m_Settings.ContainsKey(command.Substring(4, 3)))
                m_Settings[command.Substring(4, 3)] = command.Substring(8);
        }

        /// <summary>
        /// Closing both ends makes the serving thread's read fail or reach end of stream, which
        /// ends the loop.
        /// </summary>
        public void Dispose()
        {
            m_Client.Close();
            m_Server.Close();
        }
    }
}
