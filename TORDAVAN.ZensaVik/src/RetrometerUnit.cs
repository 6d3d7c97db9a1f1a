namespace TORDAVAN.ZensaVik
{
    using System;
    using System.Diagnostics;

    using log4net;

    using TORDAVAN.General;

    using Tools.General;
    using Tools.General.IOAdapter;

    /// <summary>
    /// At the moment we have 2 types of retrometers
    /// One with 3 heads only usable in photometer mode and one "universal" retrometer with lamp and 
    /// motor driven optic. This motorized retrometer is usable in photometer mode
    /// and in retrometer mode checking retroreflecting materials for cars and warning signs.
    /// The real difference here is only in the cabling! because both retrometers
    /// use the same parameter setting commandset because both types of retrometers are 
    /// always start into photometer mode with the core parameters: HeadNr, LampON, Aperture, Filter, Exponent(Range), Motor
    /// </summary>
    public class RetrometerUnit : PhotometerUnit
    {
        protected const byte RetrometerUnit_CodeBase = 0;
        protected const byte RetrometerUnit_MB0 = 0;
        protected const byte RetrometerUnit_MB1 = 1;
        protected const byte RetrometerUnit_MB2 = 2;
        protected const byte RetrometerUnit_MB3 = 3;

        protected bool m_LampON;
        protected bool m_LastLampON;

        protected int m_WaitAfterLampONmsecs;

        #region WaitBeforeMeasurement
        /// <summary>
        /// Retrometer range changes wait 1.5 s normally and 3 s for the lowest range, whether fast
        /// or slow.
        /// </summary>
        protected override float DefaultWaitAfterNormalRangeChangeFast => 1500;

        protected override float DefaultWaitAfterLowestRangeChangeFast => 3000;

        protected override float DefaultWaitAfterNormalRangeChangeSlow => 1500;

        protected override float DefaultWaitAfterLowestRangeChangeSlow => 3000;

        /// <summary>
        /// Stored in milliseconds; values that are zero or negative disable the wait, and the
        /// getter truncates back to whole seconds.
        /// </summary>
        public int WaitAfterLampONsecs
        {
            get => m_WaitAfterLampONmsecs / 1000;
            set
            {
                if (0 < value)
                {
                    m_WaitAfterLampONmsecs = value * 1000;
                }
                else
                {
                    m_WaitAfterLampONmsecs = 0;
                }
            }
        }
        #endregion

        public RetrometerUnit(IOAdapter adapter)
            : base(adapter)
        {
            m_WaitAfterLampONmsecs = 0;
            m_LastLampON = false;
        }

        #region Lampenregelung
        /// <summary>
        /// The lamp timer restarts only when the lamp state actually changed and is now on.
        /// Switching off always clears the timer. The return value is the requested lamp state, not
        /// whether a command was sent.
        /// </summary>
        private bool _m_SetLampON(bool lampON)
        {
            if (_SwitchLamp(lampON) && m_LampON)
            {
                m_LampTimer.Restart();
            }
            else if (!m_LampON)
            {
                m_LampTimer.Reset();
            }
            return m_LampON;
        }

        /// <summary>
        /// The base class has no lamp and reports that nothing changed.
        /// </summary>
        protected virtual bool _SwitchLamp(bool lampON)
        {
            return false;
        }

        public override bool _OpenMeasurement()
        {
            return _m_SetLampON(true);
        }

        public override bool _CloseMeasurement()
        {
            return _m_SetLampON(false);
        }
        #endregion

        #region waiting for stabilization
        private readonly Stopwatch m_LampTimer = new Stopwatch();

        /// <summary>
        /// Returns the milliseconds still remaining of the configured wait since the lamp came on
        /// while that wait has not passed; otherwise stops the timer and reports 0 for both values.
        /// </summary>
        public override int _MsecsToWaitBeforeMeasurement(out int totalMsecs, out string message)
        {
            message = "Wait for projector of retrometer to stabilize";
            totalMsecs = m_WaitAfterLampONmsecs;
            if (m_LampTimer.IsRunning)
            {
                var mSecs = (int)m_LampTimer.ElapsedMilliseconds;
                if (mSecs < totalMsecs)
                {
                    return totalMsecs - mSecs;
                }

                m_LampTimer.Reset();
            }

            totalMsecs = 0;
            return 0;
        }

        public override void _ResetWaitBeforeMeasurement()
        {
            if (m_LampTimer.IsRunning)
            {
                m_LampTimer.Reset();
            }
        }
        #endregion
    }
}
