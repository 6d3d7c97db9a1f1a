// Stand-in for the stepper motor controller driver of one axis of the XYZ moving table
// (reference search, positioning, position read-back). The axis is simulated: it moves at
// its speed in steps of 10 ms within its travel range and reports positions and the end of
// each command through its events, from a worker thread as the controller's driver does.
using System;
using System.Threading;

namespace Tools.General
{
    public class MotionControl
    {
        public delegate void CommandDoneHandler(string axid);
        public delegate void CurrPositionHandler(string axid, float currpos);

        /// <summary>Raised when a command has finished.</summary>
        public event CommandDoneHandler CommandDoneEvent;
        /// <summary>Raised with the position while the axis moves and when it is read.</summary>
        public event CurrPositionHandler CurrPosition;

        private const int StepMilliseconds = 10;
        private readonly object m_Lock = new object();
        private readonly float m_Min;
        private readonly float m_Max;
        private float m_Speed;
        private float m_Position;
        private float m_InitPosition;
        private bool m_InitDone;
        private volatile bool m_Abort;
        private int m_Pending;
        private Thread m_Worker;

        /// <param name="axId">Axis name, e.g. "X".</param>
        /// <param name="min">Lower end of the travel (the reference switch).</param>
        /// <param name="max">Upper end of the travel.</param>
        /// <param name="speed">Speed in units per second.</param>
        public MotionControl(string axId, float min, float max, float speed)
        {
            AxID = axId;
            m_Min = min;
            m_Max = max;
            m_Speed = speed;
            m_Position = min;
        }

        public string AxID { get; }

        /// <summary>True when every command given has ended.</summary>
        public bool CommandDone => Volatile.Read(ref m_Pending) == 0;

        public float CurrentPosition
        {
            get { lock (m_Lock) return m_Position; }
        }

        public bool _Initialize()
        {
            Run(() => { });
            return true;
        }

        public bool _SearchInitDone()
        {
            lock (m_Lock) return m_InitDone;
        }

        public bool _IsInside(float position)
        {
            return m_Min <= position && position <= m_Max;
        }

        /// <summary>Sets the position that the reference switch stands for.</summary>
        public void _SetInitPosition(float position)
        {
            lock (m_Lock) m_InitPosition = position;
        }

        /// <summary>Takes the current place as position without a reference search.</summary>
        public void _AcceptPosition(float position)
        {
            Run(() =>
            {
                lock (m_Lock)
                {
                    m_Position = position;
                    m_InitDone = true;
                }
                ReportPosition();
            });
        }

        /// <summary>Drives to the reference switch, takes the init position there, then moves on
        /// to position.</summary>
        public void _SearchInitAndGoto(float position)
        {
            Run(() =>
            {
                if (!Move(m_Min))
                    return;
                lock (m_Lock)
                {
                    m_Position = m_InitPosition;
                    m_InitDone = true;
                }
                Move(position);
            });
        }

        public void _GotoPosition(float position)
        {
            Run(() => Move(position));
        }

        public void _ReadPosition()
        {
            Run(ReportPosition);
        }

        /// <summary>Doubles the speed for a positive direction, halves it otherwise.</summary>
        public void _IncreaseSpeed(int direction)
        {
            Run(() => { lock (m_Lock) m_Speed = direction > 0 ? m_Speed * 2 : m_Speed / 2; });
        }

        public void _SetAbort(bool abort)
        {
            m_Abort = abort;
        }

        public void _Close()
        {
            m_Abort = true;
            Run(() => m_Abort = false);
        }

        /// <summary>Runs one command on the worker thread after the previous one ended.</summary>
        private void Run(Action command)
        {
            Thread previous = m_Worker;
            Interlocked.Increment(ref m_Pending);
            m_Worker = new Thread(() =>
            {
                previous?.Join();
                command();
                Interlocked.Decrement(ref m_Pending);
                CommandDoneEvent?.Invoke(AxID);
            }) { IsBackground = true };
            m_Worker.Start();
        }

        /// <summary>Moves towards target within the travel range; false when aborted.</summary>
        private bool Move(float target)
        {
            target = Math.Max(m_Min, Math.Min(m_Max, target));
            while (!m_Abort)
            {
                bool arrived;
                lock (m_Lock)
                {
                    float step = m_Speed * StepMilliseconds / 1000f;
                    float distance = target - m_Position;
                    arrived = Math.Abs(distance) <= step;
                    m_Position = arrived ? target : m_Position + Math.Sign(distance) * step;
                }
                ReportPosition();
                if (arrived)
                    return true;
                Thread.Sleep(StepMilliseconds);
            }
            return false;
        }

        private void ReportPosition()
        {
            CurrPosition?.Invoke(AxID, CurrentPosition);
        }
    }
}
