/*
 * Client end of the storage connection, which sends requests and waits for their replies.
 * Receive(buffer) sorts each incoming message: ModificationAdvise always goes to the out-of-band
 * queue. Other messages go to the response queue while a caller waits, and to the out-of-band
 * queue otherwise; OutOfBand is raised for every out-of-band message. Receive<TResponse> sets the
 * waiting flag, writes the request and blocks on an event until a reply arrives, the timeout
 * passes or the connection closes.
 */
using Lang = System.Linq;

namespace VELNENEX.Core.Storage
{
    using System;
    using System.Threading;
    using System.Reflection;
    using System.Net.Sockets;
    using log4net;
    using VELNENEX.Core.Storage.Message;
    using Tools.General.Synchronized;


    public class TCPClient : Tools.General.LLVN.TCPPacketClient<Connection>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public delegate void OutOfBandEventHandler(TCPClient sender);
        public event OutOfBandEventHandler OutOfBand;
        public event OutOfBandEventHandler ConnectionLost;

        /// <summary>
        /// Signalled once for each reply placed on m_Response, and also by Closed to release a
        /// waiting caller.
        /// </summary>
        private AutoResetEvent m_MessageEvent = new AutoResetEvent(false);
        private Queue<Message.Message> m_Response = new Queue<Message.Message>();

        private Queue<Message.Message> m_OutOfBandQueue = new Queue<Message.Message>();

        private volatile bool m_Waiting = false;

        private const int m_TimeoutSecs = 60;

        // used only for debugging
        private int LastWaitingThreadID;

        public TCPClient()
        {
        }


        public TCPClient(Socket socket)
            : base(socket)
        {

        }



        public Message.Message OutOfBandDequeue()
        {
            return m_OutOfBandQueue.Dequeue();
        }

        public override void Receive(Byte[] buffer, Int32 offset, Int32 length)
        {
            Message.Message msg = Message.Message.Create(buffer, offset, length);
            if (msg is ModificationAdvise)
            {
                m_OutOfBandQueue.Enqueue(msg);
                if (OutOfBand != null)
                    OutOfBand(this);
            }
            else if (m_Waiting)
            {
                m_Response.Enqueue(msg);
                m_MessageEvent.Set();
            }
            else
            {
                // A message that is not an advise and arrives while no caller waits is logged as
                // an error and then treated like an advise.
                m_OutOfBandQueue.Enqueue(msg);
                Log.Error($"(TCPClient.Receive) Out of Band Message()m_waiting={m_Waiting}: {msg}");

                if (OutOfBand != null)
                    OutOfBand(this);

            }
        }

        private void Send(Message.Message msg)
        {
            Byte[] data = msg.ToArray();
            Write(data);
        }

        public TResponse Receive<TResponse>(Request request) where TResponse : Response
        {
            // Only one caller can wait at a time, since all callers share one flag, event and
            // response queue. A second caller is warned about but not blocked.
            if (m_Waiting)
            {
                Log.Warn($"TCPClient Receive<TResponse> is already waiting for an answer. Waiting ThreadID={LastWaitingThreadID}, calling ThreadID={Thread.CurrentThread.ManagedThreadId} This only happens if there are parallel calls of the Receive method. It is very likely that this results in a timeout");
            }

            m_Waiting = true;

            LastWaitingThreadID = Thread.CurrentThread.ManagedThreadId;

            TResponse Result;
            if (request != null)
            {
                Byte[] data = request.ToArray();
                Write(data);
            }
            else
            {
                Log.Debug($"request == null");
            }

            // Waits m_TimeoutSecs * 1000 = 60000 ms. The as cast yields null when the reply is of
            // another type, and a timeout also yields null.
            if (m_MessageEvent.WaitOne(m_TimeoutSecs * 1000))
                Result = m_Response.Dequeue() as TResponse;
            else
            {
                Result = null;
                Log.Warn($"(TCPClient.Receive) Timeout: No response from server within {m_TimeoutSecs} secs request-type {request?.GetType().Name}");
            }
            m_Waiting = false;

            return Result;
        }

        /// <summary>
        /// Waits for a reply without sending anything, by passing a null request.
        /// </summary>
        public TResponse Receive<TResponse>() where TResponse : Response
        {
            return Receive<TResponse>((Request)null);
        }



        public ModificationAdvise ReceiveModification()
        {
            return null;
        }



        public override void Closed()
        {

            Log.Warn("Server-Connection lost...");

            base.Closed();
            // Wakes a caller blocked in Receive<TResponse> so it does not sit out the full
            // timeout.
            if (m_Waiting)
                m_MessageEvent.Set();


            if (this.ConnectionLost != null)
                this.ConnectionLost(this);
        }
    }
}
