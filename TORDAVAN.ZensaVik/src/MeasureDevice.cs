/*
 * Gives every IMeasureDevice member a default for a Device, mostly a no-op or a constant, for
 * subclasses to override. It stores the head number, debug mask, result unit and measuring
 * distances. _SetDistance fills zero arguments with defaults, each built from the one set before
 * it. Subclasses push results to listeners through RaiseOnMeasurementResult.
 */
using System;
using log4net;

namespace TORDAVAN.ZensaVik
{

    public abstract class MeasureDevice : Device, IMeasureDevice
    {
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        #region Protected members...
        protected int m_DebugMask;
        /// <summary>
        /// Bit of DebugMask that switches m_DoWriteLog on.
        /// </summary>
        protected const int m_DebugBit = 1;
        protected bool m_DoWriteLog = false;

        protected int m_HeadNr = 0;
        protected int m_HeadSpeed = 0;

        protected TORDAVAN.General.Result.ResultUnit m_ResultUnit;

        #endregion

        #region Public members and properties...

        #region properties
        /// <summary>
        /// Messentfernung vom Analysator [m]
        /// </summary>
        public virtual float TestDistance { get; set; }
        /// <summary>
        ///  [m]
        /// </summary>
        public virtual float CalibrationDistance { get; set; }
        /// <summary>
        /// Distanz von den Prüfobjekt [m]
        /// </summary>
        public virtual float ScreenDistance { get; set; }
        /// <summary>
        /// Kalibrierfaktor für das Lichtmessgerät [1]
        /// </summary>
        public virtual float CalibrationFactor { get; set; }

        /// <summary>
        /// Distanz des Analysators zum Prüobjekt [m]
        /// </summary>
        public float ResultDistance { get { return TestDistance; } }

        /// <summary>
        /// Example: 5 has bit 0 set, so logging is enabled; 4 does not, so it is disabled. Every
        /// assignment logs the new state.
        /// </summary>
        public virtual int DebugMask
        {
            get { return m_DebugMask; }
            set
            {
                m_DebugMask = value;
                m_DoWriteLog = (m_DebugMask & m_DebugBit) != 0;

                if (m_DoWriteLog)
                {
                    Log.Info("WRITELOG enabled");
                }
                else
                {
                    Log.Info("WRITELOG disabled");
                }
            }
        }
        public virtual int HeadNr
        {
            get { return m_HeadNr; }
        }
        public virtual int HeadSpeed
        {
            get { return m_HeadSpeed; }
        }
        public virtual int LastExponent
        {
            get { return -99; }
        }
        public virtual bool AutoRange
        {
            get { return false; }
        }
        public virtual bool UpRangeOnly
        {
            get { return false; }
        }
        public virtual float MaxWaitAfterRangeChange
        {
            get { return 0; }
        }
        #endregion

        /// <summary>
        /// opens the measurement if async mode is supported
        /// </summary>
        public virtual bool _OpenMeasurement()
        {
            // The default reports success, while _CloseMeasurement reports false.
            return true;
        }

        /// <summary>
        /// get waittime the device needs to perform the start of a measering series (e.g. Relaxation)
        /// </summary>
        public virtual int _MsecsToWaitBeforeMeasurement(out int totalMsecs, out string message)
        {
            // By default there is no wait and no message.
            totalMsecs = 0;
            message = null;
            return 0;
        }

        /// <summary>
        /// Signal at end of stable measuring series (e.g. Relax)
        /// </summary>
        public virtual void _ResetWaitBeforeMeasurement()
        {
        }

        public virtual int _MsecsToWaitBetweenStableMeasurment()
        {
            return 0;
        }

        /// <summary>
        /// closes the measurement if async mode is supported
        /// </summary>
        public virtual bool _CloseMeasurement()
        {
            return false;
        }

        /// <summary>
        /// Non-virtual and empty, so subclasses cannot change what callers get through this method.
        /// </summary>
        public void _SetStableMeasurement(bool on)
        {
        }

        /// <summary>
        /// The base keeps only the head number; every other argument is ignored here.
        /// </summary>
        public virtual void _SetCali(int head, TORDAVAN.General.Result.ResultUnit unit, int speed, float maxmantisse, int minexponent, int maxexponent, float waitAfterRangeChange, float waitAfterLowestRangeChange, int waitAfterLampONsecs)
        {
            m_HeadNr = head;
        }

        public virtual bool _SetRange(int exponent)
        {
            return true;
        }

        public virtual void _ResetDevice()
        {
        }

        public virtual void _SetDistance(float testDistance, float calibrationDistance, float screenDistance, float calibrationFactor)
        {
            // Magnitudes below 0.0001 count as not given. Example: all zeros give screen 25, test
            // 25, calibration 25 and factor 1. A test distance of 10 with the rest zero gives
            // screen 25, test 10 and calibration 10.
            if (Math.Abs(screenDistance) < 0.0001)
            {
                ScreenDistance = 25;
            }
            else
            {
                ScreenDistance = screenDistance;
            }
            if (Math.Abs(testDistance) < 0.0001)
            {
                // Must come after ScreenDistance is set, because its default is that value.
                TestDistance = this.ScreenDistance;
            }
            else
            {
                TestDistance = testDistance;
            }
            if (Math.Abs(calibrationDistance) < 0.0001)
            {
                CalibrationDistance = this.TestDistance;
            }
            else
            {
                CalibrationDistance = calibrationDistance;
            }
            // The factor uses a much smaller zero threshold, 1e-10.
            if (Math.Abs(calibrationFactor) < 0.0000000001)
            {
                CalibrationFactor = 1;
            }
            else
            {
                CalibrationFactor = calibrationFactor;
            }
        }

        public virtual int _CheckDeviceSetting()
        {
            return 1;
        }

        public virtual Tools.General.Result _GetResult(TORDAVAN.General.MeasureParameter measureParameter = null)
        {
            return null;
        }

        /// <summary>
        /// Ignores the angles and takes an ordinary reading.
        /// </summary>
        public virtual Tools.General.Result _GetResult(float hpos, float vpos)
        {
            return this._GetResult();
        }

        /// <summary>
        /// Runs the handlers on the calling thread and does nothing when no one has subscribed.
        /// </summary>
        protected void RaiseOnMeasurementResult(Tools.General.Result result)
        {
            OnMeasurementResult?.Invoke(this, result);
        }

        public event EventHandler<Tools.General.Result> OnMeasurementResult;
        #endregion
    }
}
