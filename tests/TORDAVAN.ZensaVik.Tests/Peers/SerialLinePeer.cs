// Test peer standing in for a device on a serial line, reached through a 127.0.0.1 TCP
// connection (SerialAdapter(Stream)): commands end with CR; Answer's reply (if any) is sent back.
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
    /// The constructor wires both ends of a loopback TCP pair itself: the adapter gets the client
    /// end, and a background thread serves the server end.
    /// </summary>
    public class SerialLinePeer : IDisposable
    {
        private readonly TcpClient m_Client, m_Server;
        private readonly Func<string, string> m_Answer;
        public readonly List<string> Commands = new List<string>();
        public SerialAdapter Adapter { get; }

        public SerialLinePeer(Func<string, string> answer)
        {
            m_Answer = answer;
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint; the
            // listener is stopped after its single accept.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            m_Client = new TcpClient();
            m_Client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            // Connect can finish before this accept, because the listener queues the pending
            // connection, so one thread can do both.
            m_Server = listener.AcceptTcpClient();
            listener.Stop();
            Adapter = new SerialAdapter(m_Client.GetStream());
            // A background thread does not keep the test process alive while it blocks in
            // ReadByte.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            NetworkStream stream = m_Server.GetStream();
            StringBuilder line = new StringBuilder();
            try
            {
                int b;
                // The loop ends when the driver side closes; after Dispose the read throws, and
                // the catches below end the thread quietly.
                while ((b = stream.ReadByte()) >= 0)
                {
                    // Only CR ends a command; any other byte, LF included, stays in the text of
                    // the next command.
                    if (b != '\r') { line.Append((char)b); continue; }
                    string command = line.ToString();
                    line.Clear();
                    // The tests read Commands from their own thread under the same lock.
                    lock (Commands) Commands.Add(command);
                    string reply = m_Answer(command);
                    if (reply != null)
                    {
                        byte[] data = Encoding.ASCII.GetBytes(reply);
                        stream.Write(data, 0, data.Length);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            m_Client.Close();
            m_Server.Close();
        }
    }
}
