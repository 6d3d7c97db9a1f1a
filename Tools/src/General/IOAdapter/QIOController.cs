using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using Tools.General.IOController;

namespace Tools.General.IOAdapter
{
    /// <summary>
    /// GPIB controller that hands every operation as a <see cref="QIOMessage"/> to a GPIB server
    /// through two queues: requests go into the out queue, replies are taken from the in queue.
    /// Both sides lock the queue's SyncRoot. One request is outstanding at a time; a reply
    /// with another Id (left over from a request that timed out) is dropped.
    /// </summary>
    public class QIOController : IController
    {
        /// <summary>Time the server gets beyond a request's own timeout.</summary>
        private const int ReplyMargin = 2000;
        /// <summary>Reply timeout of requests that do not carry one.</summary>
        private const int CommandTimeout = 5000;

        private readonly Queue m_InQueue;
        private readonly Queue m_OutQueue;
        private readonly object m_Lock = new object();
        private long m_NextId;

        public QIOController(Queue inqueue, Queue outqueue)
        {
            m_InQueue = inqueue ?? throw new ArgumentNullException(nameof(inqueue));
            m_OutQueue = outqueue ?? throw new ArgumentNullException(nameof(outqueue));
        }

        public int Open(int pad, int sad, int timeout, bool eoi)
        {
            QIOMessage reply = Request(new QIOMessage { Command = QIOMessage.Commands.Open, Ud = -1, Pad = pad, Sad = sad, Timeout = timeout, Eoi = eoi }, CommandTimeout);
            return reply?.Result ?? -1;
        }

        public void Close(int ud)
        {
            Request(new QIOMessage { Command = QIOMessage.Commands.Close, Ud = ud }, CommandTimeout);
        }

        public int Write(int ud, byte[] buffer, int offset, int count)
        {
            byte[] data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            QIOMessage reply = Request(new QIOMessage { Command = QIOMessage.Commands.Write, Ud = ud, Data = data, Count = count }, CommandTimeout);
            return reply?.Result ?? -1;
        }

        public int Read(int ud, byte[] buffer, int offset, int count, int timeout, byte term)
        {
            QIOMessage reply = Request(new QIOMessage { Command = QIOMessage.Commands.Read, Ud = ud, Count = count, Timeout = timeout, Term = term }, timeout + ReplyMargin);
            if (reply?.Data == null || reply.Result <= 0)
                return 0;
            int read = System.Math.Min(System.Math.Min(reply.Result, reply.Data.Length), count);
            Array.Copy(reply.Data, 0, buffer, offset, read);
            return read;
        }

        public void Clear(int ud)
        {
            Request(new QIOMessage { Command = QIOMessage.Commands.Clear, Ud = ud }, CommandTimeout);
        }

        public void Local(int ud)
        {
            Request(new QIOMessage { Command = QIOMessage.Commands.Local, Ud = ud }, CommandTimeout);
        }

        /// <summary>
        /// Queues the request and waits up to timeout milliseconds for its reply; null when none came.
        /// </summary>
        private QIOMessage Request(QIOMessage request, int timeout)
        {
            lock (m_Lock)
            {
                request.Id = ++m_NextId;
                lock (m_OutQueue.SyncRoot)
                    m_OutQueue.Enqueue(request);
                Stopwatch sw = Stopwatch.StartNew();
                do
                {
                    lock (m_InQueue.SyncRoot)
                    {
                        while (m_InQueue.Count > 0)
                        {
                            if (m_InQueue.Dequeue() is QIOMessage reply && reply.Id == request.Id)
                                return reply;
                        }
                    }
                    Thread.Sleep(1);
                } while (sw.ElapsedMilliseconds < timeout);
                return null;
            }
        }
    }
}
