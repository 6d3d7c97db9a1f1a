using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net;
using TORDAVAN.General;
using Tools.General;
using Tools.Windows;

namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Moving Table
    /// </summary>
    public class MovingTable : Device
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ManualResetEvent m_AllDone;
        private Dictionary<string, MotionControl> m_Axis;

        public delegate void CurrPositionHandler(float currXpos, float currYpos, float currZpos);

        public event CurrPositionHandler CurrPosition;

        private const int waitclose = 500;
        private const int waitshort = 1000;
        private const int waitlong = 60000;

        public override bool _Open()
        {
            return true;
        }

        public MovingTable(MotionControl x,
                           MotionControl y,
                           MotionControl z,
                           float minStep,
                           float maxStep,
                           int levelCount)
        {
            if (minStep < 0.0f)
            {
                m_MinStepSize = -minStep;
            }
            else
            {
                m_MinStepSize = minStep;
            }
            if (m_MinStepSize < 0.5f) m_MinStepSize = 0.5f;
            if (maxStep < 0.0f)
            {
                m_MaxStepSize = -maxStep;
            }
            else
            {
                m_MaxStepSize = maxStep;
            }
            if (m_MaxStepSize < 2 * m_MinStepSize) m_MaxStepSize = 10 * m_MinStepSize;
            if (levelCount < 0)
            {
                m_LevelCount = -levelCount;
            }
            else
            {
                m_LevelCount = levelCount;
            }
            if (m_LevelCount < 2) m_LevelCount = 2;
            m_StepSize = m_MinStepSize;
            m_Level = 0;
            m_LevelDirection = 1;
            m_Axis = new Dictionary<string, MotionControl>();
            if (x != null)
            {
                m_Axis.Add(x.AxID, x);
                x.CommandDoneEvent += m_Axis_CommandDone;
                x.CurrPosition += XOnCurrPosition;
            }
            if (y != null)
            {
                m_Axis.Add(y.AxID, y);
                y.CommandDoneEvent += m_Axis_CommandDone;
                y.CurrPosition += YOnCurrPosition;
            }
            if (z != null)
            {
                m_Axis.Add(z.AxID, z);
                z.CommandDoneEvent += m_Axis_CommandDone;
                z.CurrPosition += ZOnCurrPosition;
            }
            m_AllDone = new ManualResetEvent(true);
        }

        private void XOnCurrPosition(string axid, float currpos)
        {
            if (CurrPosition == null) return;
            m_CurrentXpos = currpos;
            CurrPosition(m_CurrentXpos, m_CurrentYpos, m_CurrentZpos);
        }

        private void YOnCurrPosition(string axid, float currpos)
        {
            if (CurrPosition == null) return;
            m_CurrentYpos = currpos;
            CurrPosition(m_CurrentXpos, m_CurrentYpos, m_CurrentZpos);
        }

        private void ZOnCurrPosition(string axid, float currpos)
        {
            if (CurrPosition == null) return;
            m_CurrentZpos = currpos;
            CurrPosition(m_CurrentXpos, m_CurrentYpos, m_CurrentZpos);
        }

        public override bool _Initialize()
        {
            bool success = true;
            m_AllDone.Reset();
            foreach (KeyValuePair<string, MotionControl> Entry in m_Axis)
            {
                if (success)
                {
                    success = Entry.Value._Initialize();
                }
            }
            Tools.Windows.Util.WaitAndSleep(waitshort, 100);
            _m_WaitAllDone(waitshort);
            return success;
        }

        /// <summary>
        /// Checks for all axis are done and sets the synchronization event.
        /// </summary>
        /// <param name="axid">e.g. "X"</param>
        private void m_Axis_CommandDone(string axid)
        {
            bool IsEveryDone = true;
            // the commands go out to all axes under this lock, so an axis done early cannot end the wait
            lock (m_Axis)
            foreach (KeyValuePair<string, MotionControl> Entry in m_Axis)
            {
                if (!Entry.Value.CommandDone) IsEveryDone = false;
            }
            if (IsEveryDone) m_AllDone.Set();
        }

        private bool _m_WaitAllDone(int milliseconds)
        {
            bool IsDone = false;
            for (int m = milliseconds; (0 < m) && !IsDone; m -= 10)
            {
                IsDone = m_AllDone.WaitOne(10);
            }
            if (!IsDone)
            {
                foreach (KeyValuePair<string, MotionControl> Entry in m_Axis)
                {
                    if (!Entry.Value.CommandDone) Log.WarnFormat("Axis {0} NOT done !!!", Entry.Value.AxID);
                }
            }
            return IsDone;
        }

        public void _GotoInit(float x,
                              bool acceptx,
                              float y,
                              bool accepty,
                              float z,
                              bool acceptz)
        {
            m_AllDone.Reset();
            lock (m_Axis)
            foreach (KeyValuePair<string, MotionControl> Entry in m_Axis)
            {
                if (!float.IsNaN(x) && Entry.Key.Contains("X"))
                {
                    if (acceptx) 
                        Entry.Value._AcceptPosition(x); 
                    else
                        Entry.Value._SearchInitAndGoto(x);
                }
                else if (!float.IsNaN(y) && Entry.Key.Contains("Y"))
                {
                    if (accepty)
                        Entry.Value._AcceptPosition(y);
                    else
                        Entry.Value._SearchInitAndGoto(y);
                }
                else if (!float.IsNaN(z) && Entry.Key.Contains("Z"))
                {
                    if (acceptz)
                        Entry.Value._AcceptPosition(z);
                    else
                        Entry.Value._SearchInitAndGoto(z);
                }
            }
            this._m_WaitAllDone(waitlong);
        }

        /// <summary>
        /// Set Axises to a position.
        /// </summary>
        /// <returns>If initialized all Axises are there.</returns>
        public Result _GoTo(float x,
                            float y,
                            float z)
        {
            bool isNotIn = false;
            bool isInitialized = true;
            foreach (KeyValuePair<string, MotionControl> Entry in m_Axis)
            {
                if (Entry.Key.Contains("X"))
                {
                    if (!Entry.Value._SearchInitDone())
                    {
                        isInitialized = false;
                    }
                    if (!isInitialized || !Entry.Value._IsInside(x))
                    {
                        isNotIn = true;
                    }
                }
                else if (Entry.Key.Contains("Y"))
                {
                    if (!Entry.Value._SearchInitDone())
                    {
                        isInitialized = false;
                    }
                    if (!isInitialized || !Entry.Value._IsInside(y))
                    {
                        isNotIn = true;
                    }
                }
                else if (Entry.Key.Contains("Z"))
                {
                    if (!Entry.Value._SearchInitDone())
                    {
                        isInitialized = false;
                    }
                    if (!isInitialized || !Entry.Value._IsInside(z))
                    {
                        isNotIn = true;
                    }
                }
            }
            if (isNotIn)
                return new ResultTable(95, x, y, z, isInitialized);
            m_AllDone.Reset();
            lock (m_Axis)
            foreach (KeyValuePair<string, MotionControl> Entry in m_Axis)
            {
                if (!float.IsNaN(x) && Entry.Key.Contains("X"))
                {
                    Entry.Value._GotoPosition(x);
                }
                else if (!float.IsNaN(y) && Entry.Key.Contains("Y"))
                {
                    Entry.Value._GotoPosition(y);
                }
                else if (!float.IsNaN(z) && Entry.Key.Contains("Z"))
                {
                    Entry.Value._GotoPosition(z);
                }
            }
            this._m_WaitAllDone(waitlong);
            return this._GetXYZ();
        }

        public Result _GetXYZ()
        {
            ResultTable r = new ResultTable(0, 0.0f, 0.0f, 0.0f, true);
            m_AllDone.Reset();
            r.InitDone = true;
            lock (m_Axis)
            foreach (KeyValuePair<string, MotionControl> Entry in m_Axis)
            {
                if (Entry.Key.Contains("X"))
                {
                    Entry.Value._ReadPosition();
                }
                else if (Entry.Key.Contains("Y"))
                {
                    Entry.Value._ReadPosition();
                }
                else if (Entry.Key.Contains("Z"))
                {
                    Entry.Value._ReadPosition();
                }
                if (!Entry.Value._SearchInitDone())
                {
                    r.InitDone = false;
                }
            }
            _m_WaitAllDone(waitshort);
            foreach (KeyValuePair<string, MotionControl> Entry in m_Axis)
            {
                if (Entry.Key.Contains("X"))
                {
                    r.X = Entry.Value.CurrentPosition;
                }
                else if (Entry.Key.Contains("Y"))
                {
                    r.Y = Entry.Value.CurrentPosition;
                }
                else if (Entry.Key.Contains("Z"))
                {
                    r.Z = Entry.Value.CurrentPosition;
                }
            }
            return r;
        }

        public void _MoveXYZstep(char axis,
                                    int direction)
        {
            m_AllDone.Reset();
            foreach (KeyValuePair<string, MotionControl> Entry in m_Axis)
            {
                if (Entry.Key.Contains(axis.ToString()))
                {
                    Entry.Value._GotoPosition(Entry.Value.CurrentPosition + m_StepSize * direction);
                }
            }
            _m_WaitAllDone(waitshort);
        }

        public void _IncreaseSpeed(char axis,
                                    int direction)
        {
            m_AllDone.Reset();
            foreach (KeyValuePair<string, MotionControl> Entry in m_Axis)
            {
                if (Entry.Key.Contains(axis.ToString()))
                {
                    Entry.Value._IncreaseSpeed(direction);
                }
            }
            _m_WaitAllDone(waitshort);
        }

        public void _IncreaseStepSize(int direction)
        {
            int oldstep = m_Level;
            m_Level += m_LevelDirection;
            if (m_Level < 0)
            {
                m_LevelDirection = -m_LevelDirection;
                m_Level = m_LevelDirection;
            }
            else if (m_LevelCount <= m_Level)
            {
                m_LevelDirection = -m_LevelDirection;
                m_Level = m_LevelCount + m_LevelDirection + m_LevelDirection;
            }
            m_StepSize = ((m_MaxStepSize - m_MinStepSize)*(m_Level/(m_LevelCount - 1))) + m_MinStepSize;
            Log.DebugFormat("Increase StepSize {0}->{1} ==>> {2} <= {3} <= {4}",
                            oldstep, m_Level,
                            m_MinStepSize, m_StepSize, m_MaxStepSize );
        }

        public void _StartMoving(char axis,
                                    int direction)
        {
            m_AllDone.Reset();
            foreach (KeyValuePair<string, MotionControl> Entry in m_Axis)
            {
                if (Entry.Key.Contains(axis.ToString()))
                {
                    Entry.Value._GotoPosition(Entry.Value.CurrentPosition + m_StepSize * direction);
                }
            }
            _m_WaitAllDone(waitshort);
        }

        public override void _SetAbort(bool abort)
        {
            foreach (KeyValuePair<string, MotionControl> Entry in m_Axis)
            {
                if (Entry.Key.Contains("X"))
                {
                    Entry.Value._SetAbort(abort);
                }
                else if (Entry.Key.Contains("Y"))
                {
                    Entry.Value._SetAbort(abort);
                }
                else if (Entry.Key.Contains("Z"))
                {
                    Entry.Value._SetAbort(abort);
                }
            }
        }

        public override void _Close()
        {
            m_AllDone.Reset();
            foreach (KeyValuePair<string, MotionControl> Entry in m_Axis)
            {
                Entry.Value._Close();
            }
            _m_WaitAllDone(waitclose);
        }

        public void _SetInitPosition(float initPositionX, float initPositionY, float initPositionZ)
        {
            foreach (KeyValuePair<string, MotionControl> Entry in m_Axis)
            {
                if (Entry.Key.Contains("X"))
                {
                    Entry.Value._SetInitPosition(initPositionX);
                }
                else if (Entry.Key.Contains("Y"))
                {
                    Entry.Value._SetInitPosition(initPositionY);
                }
                else if (Entry.Key.Contains("Z"))
                {
                    Entry.Value._SetInitPosition(initPositionZ);
                }
            }
        }

        private float m_StepSize;
        private float m_MinStepSize;
        private float m_MaxStepSize;
        private int m_LevelCount;
        private int m_Level;
        private int m_LevelDirection;
        private float m_CurrentXpos;
        private float m_CurrentYpos;
        private float m_CurrentZpos;
    }
}
