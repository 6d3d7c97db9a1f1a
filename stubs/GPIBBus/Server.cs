// Stand-in for the laboratory's GPIB server: the program on the far side of the two queues
// of Tools.General.IOController.QIOController, which runs the GPIB card. It takes QIOMessage
// requests from the controller's out queue, carries them out on a simulated Bus and puts the
// replies into the controller's in queue.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Tools.General.IOController;

namespace GPIBBus
{
    public class Server : IDisposable
    {
        private readonly Bus m_Bus;
        private readonly Queue m_Requests;
        private readonly Queue m_Replies;
        private readonly Dictionary<int, int> m_Addresses = new Dictionary<int, int>();
        /// <summary>Rest of a device message that a read with a byte count or end byte left.</summary>
        private readonly Dictionary<int, byte[]> m_Pending = new Dictionary<int, byte[]>();
        private readonly Thread m_Thread;
        private volatile bool m_Running = true;
        private int m_NextUd;

        /// <param name="bus">The bus with the instruments.</param>
        /// <param name="requests">The controller's out queue.</param>
        /// <param name="replies">The controller's in queue.</param>
        public Server(Bus bus, Queue requests, Queue replies)
        {
            m_Bus = bus;
            m_Requests = requests;
            m_Replies = replies;
            m_Thread = new Thread(Run) { IsBackground = true, Name = "GPIB server" };
            m_Thread.Start();
        }

        private void Run()
        {
            while (m_Running)
            {
                QIOMessage request = null;
                lock (m_Requests.SyncRoot)
                {
                    if (m_Requests.Count > 0)
                        request = m_Requests.Dequeue() as QIOMessage;
                }
                if (request == null)
                {
                    Thread.Sleep(1);
                    continue;
                }
                QIOMessage reply = Execute(request);
                lock (m_Replies.SyncRoot)
                    m_Replies.Enqueue(reply);
            }
        }

        private QIOMessage Execute(QIOMessage request)
        {
            QIOMessage reply = new QIOMessage { Id = request.Id, Command = request.Command, Ud = request.Ud, Result = -1 };
            IGPIBDevice device = null;
            if (request.Command != QIOMessage.Commands.Open)
            {
                if (!m_Addresses.TryGetValue(request.Ud, out int pad) || (device = m_Bus[pad]) == null)
                    return reply;
            }
            switch (request.Command)
            {
                case QIOMessage.Commands.Open:
                    if (m_Bus[request.Pad] != null)
                    {
                        reply.Ud = reply.Result = m_NextUd++;
                        m_Addresses[reply.Ud] = request.Pad;
                    }
                    break;
                case QIOMessage.Commands.Close:
                    m_Addresses.Remove(request.Ud);
                    m_Pending.Remove(request.Ud);
                    reply.Result = 0;
                    break;
                case QIOMessage.Commands.Write:
                    byte[] data = request.Data ?? new byte[0];
                    device.Write(data);
                    reply.Result = data.Length;
                    break;
                case QIOMessage.Commands.Read:
                    reply.Data = ReadMessage(request.Ud, device, request.Count, request.Timeout, request.Term);
                    reply.Result = reply.Data?.Length ?? 0;
                    break;
                case QIOMessage.Commands.Clear:
                    m_Pending.Remove(request.Ud);
                    device.Clear();
                    reply.Result = 0;
                    break;
                case QIOMessage.Commands.Local:
                    device.Local();
                    reply.Result = 0;
                    break;
            }
            return reply;
        }

        /// <summary>
        /// Waits up to timeout for the device's message and returns at most count bytes of it,
        /// ending after term when term is not 0; the rest stays for the next read.
        /// </summary>
        private byte[] ReadMessage(int ud, IGPIBDevice device, int count, int timeout, byte term)
        {
            if (!m_Pending.TryGetValue(ud, out byte[] message))
            {
                Stopwatch sw = Stopwatch.StartNew();
                while ((message = device.Read()) == null && sw.ElapsedMilliseconds < timeout && m_Running)
                    Thread.Sleep(1);
                if (message == null)
                    return null;
            }
            m_Pending.Remove(ud);
            int length = Math.Min(message.Length, count);
            if (term != 0)
            {
                int end = Array.IndexOf(message, term, 0, length);
                if (end >= 0)
                    length = end + 1;
            }
            if (length < message.Length)
            {
                byte[] rest = new byte[message.Length - length];
                Array.Copy(message, length, rest, 0, rest.Length);
                m_Pending[ud] = rest;
            }
            byte[] result = new byte[length];
            Array.Copy(message, result, length);
            return result;
        }

        public void Dispose()
        {
            m_Running = false;
            if (m_Thread != Thread.CurrentThread)
                m_Thread.Join(2000);
        }
    }
}
