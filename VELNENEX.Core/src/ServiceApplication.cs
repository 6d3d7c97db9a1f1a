using System;
using System.Collections.Concurrent;
using System.Threading;
using log4net;

namespace VELNENEX.Core
{
    /// <summary>
    /// Application without user interface that runs in its own message loop (console or Windows
    /// service). Work posted through BeginInvoke from other threads (network, service control) is
    /// run one at a time on the loop thread; _OnStop/_OnShutdown save and end the loop.
    /// </summary>
    public class ServiceApplication : Application
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly ObjectID _ClassID = new ObjectID("0AC0AC0A-C0AC-0BEC-0002-000000000271");

        private readonly BlockingCollection<Tuple<Delegate, object[]>> m_Queue = new BlockingCollection<Tuple<Delegate, object[]>>();
        private volatile bool m_Running;
        private int m_LoopThreadID = -1;

        public ServiceApplication(IComplexProperty parent) : base(parent)
        {
        }

        public bool RunningAsWindowsService { get; set; }

        public override bool _IsServerApplication
        {
            get { return true; }
        }

        public override bool _IsUserApplication
        {
            get { return false; }
        }

        /// <summary> queues the call for the loop thread while the loop runs, else runs it at once </summary>
        public override IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            if (m_Running && Thread.CurrentThread.ManagedThreadId != m_LoopThreadID)
            {
                m_Queue.Add(Tuple.Create(method, args));
                return null;
            }
            return base.BeginInvoke(method, args);
        }

        public override void _Start(Options options, Application parentApplication)
        {
            base._Start(options, parentApplication);
            _MessageLoopRun();
        }

        /// <summary>
        /// Runs posted calls until _MessageLoopStop. A command that waits in its own loop (Wait,
        /// Stabilize, AdjustMovingTable) calls this from inside a posted call; its stop ends only
        /// that inner loop, and the service loop around it goes on.
        /// </summary>
        public override void _MessageLoopRun()
        {
            int outerLoopThreadID = m_LoopThreadID;
            m_LoopThreadID = Thread.CurrentThread.ManagedThreadId;
            m_Running = true;
            while (m_Running)
            {
                Tuple<Delegate, object[]> item;
                if (m_Queue.TryTake(out item, 100))
                {
                    try
                    {
                        item.Item1.DynamicInvoke(item.Item2);
                    }
                    catch (Exception e)
                    {
                        Log.Error("ServiceApplication: queued call failed", e.InnerException ?? e);
                    }
                }
            }
            m_LoopThreadID = outerLoopThreadID;
            m_Running = outerLoopThreadID != -1;
        }

        public override void _MessageLoopStop()
        {
            m_Running = false;
        }

        /// <summary> service stop: optionally save the database, then leave the loop </summary>
        public virtual void _OnStop(bool save)
        {
            if (save)
            {
                _Repository.BaseRepository.Save();
            }
            _OnExit();
            _MessageLoopStop();
        }

        /// <summary> system shutdown: same as a stop </summary>
        public virtual void _OnShutdown(bool save)
        {
            _OnStop(save);
        }
    }
}
