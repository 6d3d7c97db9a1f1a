using System;
using System.Threading;

namespace Tools.General
{
    /// <summary>
    /// Periodic timer in the manner of the Windows multimedia timer: after Start it raises Tick
    /// every Period milliseconds until Stop. A Period changed inside a Tick handler applies to the
    /// next interval. Ticks run on a thread-pool thread and never overlap.
    /// </summary>
    public class Timer : IDisposable
    {
        private readonly object m_Lock = new object();
        private System.Threading.Timer m_Timer;
        private bool m_Running;
        private bool m_Disposed;

        /// <summary>Raised once per period while the timer runs.</summary>
        public event EventHandler Tick;

        /// <summary>Interval between ticks in milliseconds (at least 1).</summary>
        public int Period { get; set; } = 100;

        /// <summary>Requested accuracy in milliseconds; kept for callers, the interval is
        /// measured by the system timer.</summary>
        public int Resolution { get; set; } = 1;

        public void Start()
        {
            lock (m_Lock)
            {
                if (m_Disposed)
                    throw new ObjectDisposedException(nameof(Timer));
                if (m_Running)
                    return;
                m_Running = true;
                if (m_Timer == null)
                    m_Timer = new System.Threading.Timer(OnElapsed, null, Timeout.Infinite, Timeout.Infinite);
                m_Timer.Change(System.Math.Max(1, Period), Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (m_Lock)
            {
                m_Running = false;
                m_Timer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private void OnElapsed(object state)
        {
            lock (m_Lock)
            {
                if (!m_Running)
                    return;
            }
            Tick?.Invoke(this, EventArgs.Empty);
            lock (m_Lock)
            {
                // Re-armed after the handler so that a new Period is taken for the next interval.
                if (m_Running && m_Timer != null)
                    m_Timer.Change(System.Math.Max(1, Period), Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            lock (m_Lock)
            {
                m_Running = false;
                m_Disposed = true;
                m_Timer?.Dispose();
                m_Timer = null;
            }
        }
    }
}
