/*
 * Models a photometer unit that turns raw mantissa/exponent readings into calibrated values and
 * picks the measuring range, either by software autoranging or by a fixed range. After each range
 * switch it waits for a set time, and readings in that time are flagged invalid. Setup comes in
 * through _SetCali, _SetDistance and _SetRange. Each reading then goes through _m_CheckValue,
 * which may call _m_NormalCheck to step the range by one exponent, and through _m_CalibrateValue.
 * For line scans, _ResetScanStartRange and _SetScan set the starting range, _SetScanData collects
 * points, _CheckRangeChangeInScan decides whether a line must be repeated in another range, and
 * _PrepareScanData samples the collected data. These paths share the range state (m_LastExponent,
 * m_NextExponent, m_RangeTimer, m_RangeChangeCount), and _SetElapsedMilliseconds must be called
 * before each check so the wait timer is seen to advance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using log4net;
using Tools.General;
using Tools.Windows;
using TORDAVAN.General;
using static TORDAVAN.General.Result;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik
{
    public class PhotometerUnit : Device, IScanDevice, IMeasureDevice
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // constants
        public const int PhResult_Ok = (int)ProtocolConstants.Status.PHT_MEASUREMENT_OK;
        protected const byte PhotometerUnit_CodeBase = 0;
        protected const byte PhotometerUnit_MB7 = 0;
        protected const byte PhotometerUnit_MB6 = 1;
        protected const byte PhotometerUnit_MB5 = 2;
        protected const byte PhotometerUnit_MB4 = 3;
        protected const byte PhotometerUnit_MB3 = 4;
        protected const byte PhotometerUnit_MB2 = 5;
        protected const byte PhotometerUnit_MB1 = 6;
        protected const byte PhotometerUnit_MB0 = 7;

        /// <summary>
        /// Bit mask with value 2; when this bit is set in DebugMask, m_DoWriteLog turns on and is
        /// passed to ScanData.Reverse in _PrepareScanData.
        /// </summary>
        private const int m_DebugBit = 1 << 1;
        private int m_DebugMask = 0;
        public int DebugMask 
        { 
            get { return m_DebugMask; }
            set 
            { 
                m_DebugMask = value;
                // The write-log flag is derived only from this one bit; other bits of the mask are
                // stored but do not change m_DoWriteLog.
                m_DoWriteLog = (m_DebugMask & m_DebugBit) != 0;
                string te = "dis"; if (m_DoWriteLog) te = "en";
                Log.Debug("WRITELOG " + te + "abled");
            }
        }
        protected bool m_DoWriteLog = false;
        protected bool _InitDeviceDone = false;
        /// <summary>
        /// When _SetRange gets an automatic request (exponent 10 or more), m_Autorange takes this
        /// value, so a subclass returning false keeps range control away from _m_NormalCheck.
        /// </summary>
        protected virtual bool _SoftAutomatic { get { return true; } }

        // members
        public bool Scanning
        {
            get { return m_Scanning; }
            // The setter raises OnScanningChanged only on a real change, so calling _SetScan twice
            // with the same flag fires the event once.
            private set
            {
                if (m_Scanning != value)
                {
                    m_Scanning = value;
                    OnScanningChanged?.Invoke(this, value);
                }
            }
        }
        protected ScanData m_ScanData = null;
        protected bool m_Scanning = false;

        protected byte[] bytarr0;                                               // byte-array used in stream-reading
        protected const int BufferSize = 128;                                   // max. size of network buffer
        protected byte[] m_RecvBuffer;
        protected int m_RecvLength;

        // Parameters
        protected float m_TestDistance = 0;                                     // Testing Distance
        protected float m_CalibrationDistance = 0;                              // Distance at measurement head
        protected float m_ScreenDistance = 0;                                   // optical screen distance
        private float m_CalibrationFactor = 1;
        private float m_ResultDistance = 0;                                     // effective distance for measurement result
        public float TestDistance { get { return m_TestDistance; } set { m_TestDistance = value; } }
        public float CalibrationDistance { get { return m_CalibrationDistance; } set { m_CalibrationDistance = value; } }
        public float ScreenDistance { get { return m_ScreenDistance; } set { m_ScreenDistance = value; } }
        public float CalibrationFactor { get { return m_CalibrationFactor; } set { m_CalibrationFactor = value; } }
        public virtual float ResultDistance { get { return m_ResultDistance; } }

        protected float m_CaliDistance = 0;
        protected float m_MinMantisse = 0;                                      // above this limit: OK              arbitrarily 1/10 of max
        protected float m_MaxMantisse;                                          // range is downward or upward
        public float MinMantisse { get { return m_MinMantisse; } }
        public virtual float MaxMantisse { get { return m_MaxMantisse; } }
        /// <summary>
        /// Used by _SetCali whenever the given maximum mantissa is below 1, so 0 or a negative
        /// value falls back to this.
        /// </summary>
        protected virtual float DefaultMaxMantisse { get { return 8.192f; } }
        /// <summary>
        /// Multiplier applied by _WaitAfterRangeChange to both configured waits; with the default
        /// of 1 the waits are used unchanged.
        /// </summary>
        protected virtual float OverloadFactor { get { return 1; } }

        public bool Winkelgeber360Grad;

        /// <summary>
        /// _SetScan sets this and m_HighestExponent to the same exponent, so an up-step during the
        /// line shows up as m_HighestExponent &gt; m_StartExponent in _CheckRangeChangeInScan.
        /// </summary>
        protected int m_StartExponent = 0;                                      // start exponent for scanning (to recognize in scan an up range)
        protected int m_HighestExponent = 0;                                    // exponent for upper range limit in scan

        protected int m_LastExponent;                                           // exponent of current range
        protected int m_MinExponent = 0;                                        // exponent of lowest range
        protected int m_MaxExponent = 0;                                        // exponent of highest range

        public void GetMinMaxExponents(out int minExponent, out int maxExponent)
        {
            minExponent = m_MinExponent;
            maxExponent = m_MaxExponent;
        }

        public int LastExponent { get { return m_LastExponent; } }
        /// <summary>
        /// With the default 14 bits this gives 2^14 - 1 = 16383.
        /// </summary>
        protected int ResolutionDigits { get { return (int)Math.Pow(2, ResolutionBits) - 1; } }
        protected virtual int ResolutionBits { get { return 14; } }
        protected virtual int DisplayDecimals { get { return 3; } }

        protected float m_WaitAfterNormalRangeChange = 0;                       // wait after range change
        protected float m_WaitAfterLowestRangeChange = 0;                       // special wait after range change to lowest range
        protected int m_RangeChangeCount = 0;                                   // count range changes

        protected float m_WaitAfterRangeChange = 0;
        protected Stopwatch scanTimer;
        protected Stopwatch m_RangeTimer = new Stopwatch();

        protected virtual float DefaultWaitAfterNormalRangeChangeFast { get { return 5; } }
        protected virtual float DefaultWaitAfterLowestRangeChangeFast { get { return 15; } }
        protected virtual float DefaultWaitAfterNormalRangeChangeSlow { get { return 25; } }
        protected virtual float DefaultWaitAfterLowestRangeChangeSlow { get { return 50; } }

        protected int m_StartScanExponent = 0;                                  // exponent for start of scan
        protected bool m_StartScanRangeDone = false;                            // starting range in scan was set

        public bool AutoRange { get { return m_Autorange; } }
        protected bool m_Autorange = true;
        public bool UpRangeOnly { get { return m_UpRangeOnly; } }
        protected bool m_UpRangeOnly = false;
        public bool UpRangeOnlyInScan { get { return m_UpRangeOnlyInScan; } }
        protected bool m_UpRangeOnlyInScan = false;
        /// <summary>
        /// Returns the slow lowest-range default (50 unless overridden), not the wait configured in
        /// _SetCali.
        /// </summary>
        public float MaxWaitAfterRangeChange { get { return DefaultWaitAfterLowestRangeChangeSlow; } }

        /// <summary>
        /// Raised by _m_NormalCheck while Scanning is true and reset to 0 by _SetScan;
        /// _CheckRangeChangeInScan compares it with m_MinMantisse to decide on a range-down repeat.
        /// </summary>
        private float m_MaxMantisseInScan = 0;									// the greatest mantisse that occured in scan - the range should be high enough for that
        public float MaxMantisseInScan { get { return m_MaxMantisseInScan; } set { m_MaxMantisseInScan = value; } }

        /// <summary>
        /// Starts at -999 as a marker for "no range known yet"; _Initialize sets it back to the
        /// same marker.
        /// </summary>
        protected int m_LastRange = -999;

        protected int m_NextExponent = 0;                                       // exponent of Range that will be used next
        /// <summary>
        /// Also used by _SetScanData: while it is nonzero, a scan point is stored with its
        /// overrange flag set.
        /// </summary>
        protected int m_RangeChange = 0;                                        // +1 = UP, -1 = DOWN, 0 = ALL OK

        protected bool m_TimeScan = false;
        /// <summary>
        /// Stored by _SetScan for use by derived code; nothing in this class reads it.
        /// </summary>
        protected int ScanDirection = 0;										// 1 usually right, -1 usually left: direction during scanning of X or Y
        protected bool ScanVertical = false;
        /// <summary>
        /// Set through _SetStableMeasurement; while on, _m_NormalCheck refuses to step down once
        /// the last change was upward, which stops the range from flipping back and forth.
        /// </summary>
        private bool m_StableMeasurement = false;
        private int m_LastRangeChangeDirection = 0;

        /// <summary>
        /// Marked volatile so readers on other threads see the latest write of the value and of the
        /// flag below.
        /// </summary>
        protected volatile float m_Eval;                                        // displayed / evaluated value
        public float Eval { get { return m_Eval;}}
        /// <summary>
        /// _m_CheckValue sets this to whether the range timer is still running, so a value read
        /// during a range wait is marked invalid.
        /// </summary>
        protected volatile bool m_InvalidE = false;                             // not valid or not stable E-value
        public bool InvalidE { get { return m_InvalidE; } }

        protected bool m_Attenuator = false;
        protected int m_HeadNr = 0;
        protected int m_LastHeadNr = -999;
        public int HeadNr { get { return m_HeadNr; } }
        /// <summary>
        /// Speed code given to _SetCali; 0 chooses the fast default waits and any other value the
        /// slow ones.
        /// </summary>
        public int HeadSpeed { get { return m_HeadSpeed; } }
        protected int m_HeadSpeed;
        public ResultUnit ResultUnit { get { return m_ResultUnit; } }
        protected ResultUnit m_ResultUnit;
        protected bool _ConvertResultFromLxToCd = false;

        public ScanShiftParameter LastScanShiftParameter { get { return m_LastScanShift; } }
        protected ScanShiftParameter m_LastScanShift = null;

        protected bool ScanExactPosition { get { return _ScanExactPosition; } }
		private bool _ScanExactPosition = false;
		/// <summary>
		/// Filled by SetAngleSensorLookupTables; _SetScan sets exact positioning only when both
		/// tables are present.
		/// </summary>
		protected double[] AngleSensorLookupPos = null;						// experimental: prepare for table lookup
		protected double[] AngleSensorLookupNeg = null;						// experimental: prepare for table lookup

        protected long m_ElapsedMilliseconds = 0;
        private int _lastRangeChange = 0;
        protected float _Xshift = 0;
        protected float _Yshift = 0;
        protected bool _LowestRange = false;

        // construction
        public PhotometerUnit(IOAdapter adapter) : base()
        {
            // Calls the virtual _InitScanData from the constructor, so a derived override runs
            // before the derived constructor body has set its own fields.
            _InitDeviceDone = false;
            m_Adapter = adapter;
            _local_InitScanData();
            bytarr0 = new byte[1];                  // byte-array used in stream-reading
            m_RecvBuffer = new byte[BufferSize];

            Winkelgeber360Grad = false;
            m_RangeChange = 0;
            m_Eval = 0;
            m_Autorange = true;
            m_UpRangeOnly = false;
            m_UpRangeOnlyInScan = false;
            m_CalibrationFactor = 1;
            m_CalibrationDistance = 25f;
            // The field initializer already creates a stopwatch; this replaces it with a fresh one
            // that is not running, so no range wait is active after construction.
            m_RangeTimer = new Stopwatch();
            m_WaitAfterRangeChange = 0;
            m_TimeScan = false;
            m_LastHeadNr = -999;
            m_LastRange = -999;
            m_LastScanShift = null;
        }

        private void _local_InitScanData() { _InitScanData(); }
        /// <summary>
        /// Derived units can override this to create their ScanData differently; the base passes
        /// 48000 to the ScanData constructor.
        /// </summary>
        protected virtual void _InitScanData() { m_ScanData = new ScanData(48000); }

        // device functions
        public override bool _Initialize()
        {
            // Both markers are reset first so the range is treated as unknown. _SetRange with the
            // minimum exponent then sets a fixed range, clamped into [m_MinExponent,
            // m_MaxExponent] and with autorange off, as long as the minimum exponent is below 10.
            m_LastRange = -999;
            m_LastExponent = -999;
            _InitDeviceDone = _SetRange(m_MinExponent);
            return _InitDeviceDone;
        }

        // scanning functions
        public void _StartScanTimer(bool timeScan)
        {
            // Each call clears earlier scan data; an existing stopwatch is restarted rather than
            // replaced.
            m_TimeScan = timeScan;                // durch expliziten Aufruf von _StartScanTimer soll die Zeit nur gemessen aber im diagram nicht angezeigt werden
            m_ScanData.Clear();
            if (scanTimer != null) scanTimer.Restart();
            else
            {
                scanTimer = new Stopwatch();
                scanTimer.Start();
            }
        }

        public void _StopScanTimer()
        {
            m_TimeScan = false;
            // The stopwatch is dropped, so the next _StartScanTimer creates a new one.
            if (scanTimer != null) { scanTimer.Stop(); scanTimer = null; }
        }
        
        public void _ResetDevice()
        {
            m_UpRangeOnlyInScan = false;
        }

        public void SetAngleSensorLookupTables(double[] postable, double[] negtable)
        {
            // A null or empty table leaves the table set earlier in place. Only the first three
            // entries (fewer if the table is shorter) are logged.
            if (postable != null && postable.Length > 0)
            {
                AngleSensorLookupPos = postable;
                Log.Info("pos angle sensor lookup table:");
                int i=0;
                while (i<3 && i<postable.Length) { Log.Info(String.Format("  table[{0}]:{1}", (i), postable[i++])); }
            }

            if (negtable != null && negtable.Length > 0)
            {
                AngleSensorLookupNeg = negtable;
                Log.Info("neg angle sensor lookup table:");
                int i = 0;
                while (i < 3 && i < negtable.Length) { Log.Info(String.Format("  table[{0}]:{1}", (i), negtable[i++])); }
            }
        }

        public virtual Result _GetResult(MeasureParameter measureParameter = null) { return null; }
        /// <summary>
        /// The position arguments are ignored in the base class, which forwards to the
        /// parameterless overload and so returns null unless a subclass overrides it.
        /// </summary>
        public virtual Result _GetResult(float hpos, float vpos) { return _GetResult(null); }

        // measurement functions
        public void _SetElapsedMilliseconds()
        {
            // Copies the range timer into m_ElapsedMilliseconds, which _m_CheckValue compares with
            // m_WaitAfterRangeChange. If this is not called, a running wait never ends by time.
            if (m_RangeTimer.IsRunning)
            {
                m_ElapsedMilliseconds = m_RangeTimer.ElapsedMilliseconds;
            }
            else
            {
                m_ElapsedMilliseconds = 0;
            }
        }

        /// <summary>
        /// Luminance (cd/m²) uses the test distance and every other unit uses the calibration
        /// distance. The result is also stored as ResultDistance, and _SetCali keeps it as
        /// m_CaliDistance for _m_CalibrateValue.
        /// </summary>
        protected virtual float _m_CalibrationDistance(ResultUnit munit)
        {
            if (munit == ResultUnit.CandelaPerSquareMeter)
            {
                m_ResultDistance = m_TestDistance;
            }
            else
            {
                m_ResultDistance = m_CalibrationDistance;
            }
            return m_ResultDistance;
        }

        // apply calibration factor
        protected virtual float _m_CalibrateValue(float mvalue)
        {
            // With the lux-to-candela conversion on, the value is scaled by the squared test
            // distance only and the calibration factor is skipped; for example 2 at a test
            // distance of 10 gives 2 * 10 * 10 = 200.
            if (_ConvertResultFromLxToCd)
            {
                return mvalue * TestDistance * TestDistance;
            }
            // Inverse-square correction from the calibration distance to the test distance. For
            // example, test distance 10, calibration distance 25, factor 1 and value 50 give fb =
            // 100 / 625 = 0.16 and a result of 8. A zero calibration distance leaves fb at 1.
            float fb = m_CaliDistance * m_CaliDistance;
            if (0 < fb)
            {
                fb = (TestDistance * TestDistance) / fb;
            }
            else
            {
                fb = 1;
            }
            return mvalue * CalibrationFactor * fb;
        }

        // plausibility check
        protected virtual float _m_CheckValue(float mantisse, int exponent)
        {
            // Raw value before any range handling, for example mantissa 2.5 with exponent 3 gives
            // 2500; the branches below may replace it with the same product.
            float fr = mantisse * (float)Math.Pow(10, exponent);
            if (m_Autorange) // autorange CONTROLS
            {
                // In autorange mode a running timer means a range switch is still settling. Once
                // m_ElapsedMilliseconds passes the wait, the timer stops and the normal range
                // check runs again.
                if (m_RangeTimer.IsRunning)
                {
                    // range shift in progress: timer is running
                    // range has been shifted, return the this exponent after waiting time oas been elapsed
                    if (m_WaitAfterRangeChange < m_ElapsedMilliseconds)
                    {
                        // waiting time is elapsed: stop timer and take into account the waiting results
                        m_RangeTimer.Stop();
                        fr = _m_NormalCheck(1, mantisse, exponent);
                    }
                    else if(exponent != m_NextExponent)
                    {
                        // measurement during waiting time for new exponent, but without reacheing if:
                        if (3 < m_RangeChangeCount)
                        {
                            // More than three range steps in a row without reaching the requested
                            // exponent ends the wait and returns the raw value, so a wrong min/max
                            // setting cannot keep the unit switching.
                            Log.Warn(string.Format("!! Possible wrong min-/max-range in Photometer Configuration !! expo={0} next={1} min={2} max={3} rangechangecount={4}",exponent,m_NextExponent,m_MinExponent, m_MaxExponent, m_RangeChangeCount));
                            m_RangeTimer.Stop();
                            fr = mantisse * (float)Math.Pow(10, exponent);
                        }
                        else
						{
                            // avoid reaching min range without extra waiting time
                            // take into account the measurements during waiting time for new exponent
                            fr = _m_NormalCheck(2, mantisse, exponent);
						}
                    }
                }
                else
                {
                    // do checking now: normal case, do it each time measurement is going on
                    fr = _m_NormalCheck(9, mantisse, exponent); 
                }
            }
            else
            {
                // no autorange: balance controls
                if (m_RangeTimer.IsRunning)
                {
                    // Is a range change underway ?
                    if (m_WaitAfterRangeChange < m_ElapsedMilliseconds)
                        m_RangeTimer.Stop(); // waiting time ended: stop the timer
                }
                else if (exponent != m_LastExponent)
                {
                    // Start timer for the wait period simulating a range switchover
                    m_WaitAfterRangeChange = _WaitAfterRangeChange(exponent == m_MinExponent);
                    // With manual ranges the code still imitates a range switch when the reported
                    // exponent changes. A wait of 0 or less starts no timer, so such readings are
                    // never flagged invalid.
                    if (0 < m_WaitAfterRangeChange)
                    {
                        m_ElapsedMilliseconds = 0;
                        m_RangeTimer.Restart();
                        Log.Info(String.Format("~Range Change {0} {1} -> {2} wait {3}", GetType(), m_LastExponent, exponent, m_WaitAfterRangeChange));
                    }
                }
                // Both exponents follow the reported one, so the next call sees no change unless
                // the device exponent moves again.
                m_LastExponent = exponent;
                m_NextExponent = exponent;
            }

            // check for not stable measured value during rangechange
            m_InvalidE = m_RangeTimer.IsRunning;
            return fr;
        }

        private float _m_NormalCheck(int itag, float mantisse, int exponent)
        {
            // Computes the value before any switching, so a reading that triggers a range step
            // still returns its own measured value.
            float fr = mantisse * (float)Math.Pow(10, exponent);

            // im Scan den groessten Mantissenwert merken
            if (Scanning) if (m_MaxMantisseInScan < mantisse) m_MaxMantisseInScan = mantisse;

            // normal case, do it each time, measurement is going on
            m_RangeChange = 0;
            // Stepping down only happens when a meaningful lower limit exists (above 0.01) and
            // up-only mode is off for the scan. With the default maximum mantissa 8.192 the limit
            // is 0.737, so mantissa 0.5 at exponent 2 asks for exponent 1.
            if (0.01f < m_MinMantisse && mantisse < m_MinMantisse && !m_UpRangeOnlyInScan)        // do range-checking only if mantisse is meaningful
            {
                if (exponent <= m_MinExponent) return fr;   // we are at the bottom already
                // In stable mode, once the last change went upward, a small mantissa is accepted
                // as is, so the range does not fall back right away.
                if (m_StableMeasurement && 0 < m_LastRangeChangeDirection) return fr;
                m_RangeChange = -1;                         // needs range down

                if (m_StableMeasurement)
                {
                    if (m_LastRangeChangeDirection != m_RangeChange)
                    {
                        m_LastRangeChangeDirection = m_RangeChange;
                    }
                }

                m_NextExponent = exponent + m_RangeChange;
                // Range shift downward command
                if (!_SetDeviceRange(m_NextExponent)) return fr;
                m_ElapsedMilliseconds = 0;
                m_RangeTimer.Restart();   // Start timer
                m_RangeChangeCount++;

                // The wait is chosen for the target range: switching into the lowest exponent uses
                // the longer lowest-range wait.
                m_WaitAfterRangeChange = _WaitAfterRangeChange(m_NextExponent == m_MinExponent);
            }
            else if (1 < m_MaxMantisse && m_MaxMantisse < mantisse)
            {
                if (m_MaxExponent <= exponent) return fr;   // we be at the top already
                m_RangeChange = 1;                          // needs range up

                if (m_StableMeasurement)
                {
                    if (m_LastRangeChangeDirection != m_RangeChange)
                    {
                        m_LastRangeChangeDirection = m_RangeChange;
                    }
                }

                m_NextExponent = exponent + m_RangeChange;
                // Remembers the highest exponent reached, so _CheckRangeChangeInScan can ask for
                // the line to be repeated after an up-step during a scan.
                if (m_HighestExponent < m_NextExponent)
                    m_HighestExponent = m_NextExponent;
                if (!_SetDeviceRange(m_NextExponent)) return fr;

                m_ElapsedMilliseconds = 0;
                m_RangeTimer.Restart();   // Start timer
                m_RangeChangeCount++;

                m_WaitAfterRangeChange = _WaitAfterRangeChange(m_NextExponent == m_MinExponent);
            }
			else
			{
                // A mantissa inside the band resets the counter that _m_CheckValue uses to notice
                // endless switching.
                m_RangeChangeCount = 0;
			}
            return fr;
        }

        // range check parameters for check and set determination
        public float _WaitAfterRangeChange(bool lowest)
        {
            // The wait is in milliseconds, the unit of m_ElapsedMilliseconds; for example 15 with
            // OverloadFactor 2 gives 30.
            if (lowest) return m_WaitAfterLowestRangeChange * OverloadFactor;
            return m_WaitAfterNormalRangeChange * OverloadFactor;
        }

        // switch actual range to the parameter's exponent
        protected virtual bool _SetDeviceRange(int exponent)
        {
            // Exponents of 10 or more are the automatic-mode codes of _SetRange and are never
            // stored as the current range. The base class always reports success; subclasses
            // override this to switch the hardware.
            if (exponent < 10) m_LastExponent = exponent;
            return true;
        }

        // Start e.g. autorange startup to establish a range before starting a measurement
        public void _SetStableMeasurement(bool on)
        {
            // Clearing the direction lets the first range step after switching the mode go either
            // way.
            m_StableMeasurement = on;
            m_LastRangeChangeDirection = 0;
        }

        // set unit and calibration mode
        public virtual void _SetCali(int head, ResultUnit unit, int speed, float maxmantisse, int minexponent, int maxexponent, float waitAfterRangeChange = 0, float waitAfterLowestRangeChange = 0, int waitAfterLampONsecs = 0)
        {
            // 2 seprate waiting times for normal range and for lowest
            m_MinExponent = minexponent;
            m_MaxExponent = maxexponent;
            m_MaxMantisse = maxmantisse;

            // MinMantisse is always 9 % of the maximum, for example 0.09 * 8.192 = 0.73728, so the
            // down-step limit follows the configured maximum.
            if (m_MaxMantisse < 1) m_MaxMantisse = DefaultMaxMantisse;
            m_MinMantisse = 0.09f * m_MaxMantisse;

            m_WaitAfterNormalRangeChange = waitAfterRangeChange;
            // A wait of 0 or less picks a default by speed: 5 for speed 0 and 25 for any other
            // speed, unless a subclass overrides them.
            if (m_WaitAfterNormalRangeChange <= 0)
            {
                if (speed == 0) m_WaitAfterNormalRangeChange = DefaultWaitAfterNormalRangeChangeFast;
                else m_WaitAfterNormalRangeChange = DefaultWaitAfterNormalRangeChangeSlow;
            }

            m_WaitAfterLowestRangeChange = waitAfterLowestRangeChange;
            // Any lowest-range wait not longer than the normal wait is replaced by the speed
            // default (15 or 50), even when the given value was positive.
            if (m_WaitAfterLowestRangeChange <= m_WaitAfterNormalRangeChange)
            {
                if (speed == 0) m_WaitAfterLowestRangeChange = DefaultWaitAfterLowestRangeChangeFast;
                else m_WaitAfterLowestRangeChange = DefaultWaitAfterLowestRangeChangeSlow;
            }

            // The current wait starts at the normal value until the first range change picks a
            // specific one.
            m_WaitAfterRangeChange = m_WaitAfterNormalRangeChange;

            Log.Info(string.Format("~SetCali {0}: Head {1} Unit {2} Speed {3} MaxMant {4} Expo {5}<>{6}  wait {7}/{8} ms", GetType(), head, unit, speed, m_MaxMantisse, m_MinExponent, m_MaxExponent, m_WaitAfterNormalRangeChange, m_WaitAfterLowestRangeChange));
            _SetCali(head, unit, speed, waitAfterLampONsecs);
        }

        public virtual void _SetCali(int head, ResultUnit unit, int speed, int waitAfterLampONsecs)
        {
            // The base overload always turns the lux-to-candela conversion off; only derived code
            // can turn it on.
            _ConvertResultFromLxToCd = false;
            m_HeadNr = head; m_ResultUnit = unit; m_HeadSpeed = speed;
            m_CaliDistance = _m_CalibrationDistance(m_ResultUnit);
        }

        // set instrument to range of exponents: min|n|max or auto
        public bool _SetRange(int exponent)
        {
            m_RangeChange = 0;
            m_InvalidE = false;
            m_UpRangeOnlyInScan = false;
            // Values below 10 select a fixed range, clamped into [min, max]; for example, with min
            // -1 and max 3, a request for 5 sets exponent 3 and turns autorange off.
            if (exponent < 10 )
            {
                m_Autorange = false;
                m_UpRangeOnly = false;
                int ex = exponent;
                if (ex < m_MinExponent) ex = m_MinExponent;
                if (m_MaxExponent < ex) ex = m_MaxExponent;
                m_StartScanExponent = ex;
                m_NextExponent = ex;
                return _SetDeviceRange(m_NextExponent);
            }

            // Values of 10 or more request automatic ranging, and 98 also sets up-only mode. The
            // device keeps its current exponent, and the range is sent again only when m_HeadNr
            // differs from m_LastHeadNr.
            m_Autorange = _SoftAutomatic;
            m_UpRangeOnly = (exponent == 98);
            m_StartScanExponent = m_MinExponent;
            m_NextExponent = m_LastExponent;
            if (m_HeadNr != m_LastHeadNr)
            {
                _SetDeviceRange(m_NextExponent);
            }
            return true;
        }

        // distances
        public void _SetDistance (float testDistance, float calibrationDistance, float screenDistance, float calibrationFactor)
        {
            // Abstand (Winkelgebernull) Blendenunterkante zum Spiegelmittelpunkt
            if (Math.Abs(screenDistance) < 0.0001) ScreenDistance = 25;
            else ScreenDistance = screenDistance;

            // Testabstand
            if (Math.Abs(testDistance) < 0.0001) TestDistance = ScreenDistance;
            else TestDistance = testDistance;

            // Abstand lt. Kal.Zert.
            if (Math.Abs(calibrationDistance) < 0.0001) CalibrationDistance = TestDistance;
            else CalibrationDistance = calibrationDistance;

            // Kalibrierfaktor aus Kal.Zert.
            if (Math.Abs(calibrationFactor) < 0.0000000001) CalibrationFactor = 1;
            else CalibrationFactor = calibrationFactor;

            m_ResultDistance = m_TestDistance;
        }

        /// <summary>
        /// Returns 1 in the base class; derived units can override it to report on their device
        /// settings.
        /// </summary>
        public virtual int _CheckDeviceSetting() { return 1; }

        // ranging during scan
        public void _ResetScanStartRange()
        {
            // The starting exponent becomes current again, and the range is applied at the next
            // _SetScan. In autorange, up-only mode is forced for the scan, so _m_NormalCheck never
            // steps down mid-line and downward decisions wait for _CheckRangeChangeInScan.
            m_LastExponent = m_StartScanExponent;
            m_StartScanRangeDone = false;
            m_UpRangeOnlyInScan = m_UpRangeOnly;
            if (m_Autorange) m_UpRangeOnlyInScan = true;
        }

        public void _ResetScanData()
        {
            if (m_ScanData != null) m_ScanData.Clear();
        }

        public void _ResetScanEndRange()
        {
            m_UpRangeOnlyInScan = false;
        }

        public void _SetScan(bool scanning, int direction = 0, bool vertical = false)
        {
            Scanning = scanning;
            _ScanExactPosition = false;
            // When a scan ends, only the flag and exact-position mode are reset; direction,
            // orientation and the collected data stay.
            if (!Scanning) return;

            ScanDirection = direction;
            ScanVertical = vertical;
            _ScanExactPosition = (AngleSensorLookupNeg != null && AngleSensorLookupPos != null);

            m_MaxMantisseInScan = 0;
            m_LastScanShift = null;

            // The start range is applied once after _ResetScanStartRange. Later lines of the same
            // scan keep whatever range the previous line left.
            if (!m_StartScanRangeDone)
            {
                m_NextExponent = m_StartScanExponent;
                _SetDeviceRange(m_NextExponent);
                m_StartScanRangeDone = true;
            }

            m_ScanData.Clear();
            // Both markers start at the line's exponent, so any later difference means an up-step
            // happened during this line.
            m_StartExponent = m_NextExponent;
            m_HighestExponent = m_NextExponent;
        }

        public virtual bool _CheckRangeChangeInScan(int loopcount)
        {
            // A loop count of 0 or less marks the first pass over a line and forgets the direction
            // of the previous repeat.
            if (loopcount <= 0) _lastRangeChange = 0;

            if (!m_UpRangeOnlyInScan) return false;
            // Returning true tells the caller to repeat the line, because values measured before
            // the up-step were taken in a range that was too low.
            if (m_StartExponent < m_HighestExponent)    // up range imm Scan erkannt - muss umgesetzt werden
            {
                Log.Info(string.Format("~Im Scan Up {0} => {1}",m_StartExponent, m_HighestExponent));
				_lastRangeChange = 1;
				return true;
            }

            // A down-step is suggested only if the largest mantissa on the whole line stayed below
            // MinMantisse and a lower exponent exists. For example, a maximum of 0.4 against a
            // limit of 0.737 at exponent 2 gives exponent 1.
            if (0.01f < m_MinMantisse && m_MaxMantisseInScan < m_MinMantisse && m_MinExponent < m_StartExponent)
			{
                // Down range imm Scan erkannt - koennte umgesetzt werden (Mantisse zu klein)
                // Grund: beim Umschalten muen Messwerte verworfen werden man vermeidet das beim Start bei dem ersten Messpunkt mehrmalos umschalten zu muessen
                // Kink Erkennung durch permanente Umschaltungen behindert ->> man probiert ob im ersten Scanpunkt umgeschaltet werden muss
                // wenn ja, dann wird die gleiche Leinie noch einmal wiederholt - im 2. Durchgang wird dann bei gleichem Bereich im ersten Punkt nicht mehr umgeschaltet
                // sondern geprueft ob im Punkt2 und allen anderen Punkten umgeschaltet werden muss (bei Wiederholung: _lastRangeImScanDown==2)
                if(0<loopcount && 0<_lastRangeChange)
				{
                    Log.Info(string.Format("~NOT range down after range up on the same line to prevent possible loop"));
                    return false;
				}
				else
				{
                    //Messgeometrie muss beachtet werden; Messwerte zum Bereichswechel muessen verworfen werden!;
                    m_RangeChange = -1;
                    m_NextExponent = m_StartExponent + m_RangeChange;
                    Log.Info(string.Format("~Im Scan Down {0} => {1}", m_StartExponent, m_NextExponent));
                    // If the device refuses the range, the line is not repeated and the wait timer
                    // is not started.
                    if (!_SetDeviceRange(m_NextExponent)) return false;
                    m_ElapsedMilliseconds = 0;
                    m_RangeTimer.Restart();   // Start timer
                    m_RangeChangeCount++;
                    m_WaitAfterRangeChange = _WaitAfterRangeChange(m_NextExponent == m_MinExponent);
                    _lastRangeChange = -1;
                    return true;
				}
			}

            return false;
        }

        public Result _GetScanData(float h, float v) { return m_ScanData._Get(h, v); }

        public virtual void _SetScanData(Result result, bool overrange, int elapsedMilliseconds = 0)
        {
            ResultPoint rp = result as ResultPoint;
            if (rp == null) return;
            // Scan points are appended with the exponent used for them, and a pending range step
            // marks them overranged. Outside a scan, one point is set instead. Results of any
            // other type are ignored and raise no event.
            if (Scanning) m_ScanData.Add(rp, m_NextExponent, overrange || (m_RangeChange != 0), elapsedMilliseconds);
            else m_ScanData.Set(rp, m_NextExponent, elapsedMilliseconds);

            OnMeasurementResult?.Invoke(this, rp);
        }

        public virtual void _SetScanDataDouble(Result result, bool overrange, int elapsedMilliseconds = 0)
        {
            ResultPointDouble rp = result as ResultPointDouble;
            if (rp == null) return;
            // Same flow as _SetScanData, for double-precision result points.
            if (Scanning) m_ScanData.AddDouble(rp, m_NextExponent, overrange || (m_RangeChange != 0), elapsedMilliseconds);
            else m_ScanData.SetDouble(rp, m_NextExponent, elapsedMilliseconds);

            OnMeasurementResult?.Invoke(this, rp);
        }

        protected void _SetXYShift(float xshiftHighRange, float yshiftHighRange, float xshiftLowestRange, float yshiftLowestRange)
        {
            // Lowest-range shifts apply only when the range is fixed or held up-only for the scan,
            // and the current exponent is the minimum.
            _LowestRange = ((!m_Autorange || m_UpRangeOnlyInScan) && m_LastExponent == m_MinExponent);
            if (_LowestRange)
            {
                _Xshift = xshiftLowestRange;
                _Yshift = yshiftLowestRange;
            }
            else
            {
                _Xshift = xshiftHighRange;
                _Yshift = yshiftHighRange;
            }
        }

        public virtual List<float> _PrepareScanData(float xs, float ys, float to, float step, int nsteps, int speed, float xshiftHighRange, float yshiftHighRange, float xshiftLowestRange, float yshiftLowestRange, bool vertical)
        {
            _SetXYShift(xshiftHighRange, yshiftHighRange, xshiftLowestRange, yshiftLowestRange);
            List<float> Elist = new List<float>(nsteps);
            Log.Debug(string.Format("_PrepareScanData({0},{1},{2},{3},{4},{5},{6}, {7}, {8}, {9})", xs, ys, to, step , nsteps, speed , xshiftHighRange , yshiftHighRange , xshiftLowestRange , yshiftLowestRange));
						
            float u = xs; float v = ys;
            int i = 0;
            // If Reset fails, the list is returned empty and m_LastScanShift is left unchanged.
            if (m_ScanData.Reset())
            {
                m_ScanData.Fill();
                m_ScanData.Reverse(m_DoWriteLog);
                if (vertical)
                {
                    // vertikaler Scan
                    v = ys + ((0 < step) ? _Yshift : -_Yshift); // ggf Anfang um 1 Schritt verschieben
                    // The first nsteps-1 samples are taken at equal steps from the shifted start,
                    // and the last is taken at the shifted end. For example xs 0, to 10, step 2,
                    // nsteps 6 and shift 0.5 give 0.5, 2.5, 4.5, 6.5, 8.5 and 10.5.
                    while (i < nsteps-1)
                    {
                        Elist.Add(m_ScanData._Get_E(u, v));
                        v += step;
                        i++;
                    }
                    v = to + ((0 < step) ? _Yshift : -_Yshift); // ggf Ende um 1 Schritt verschieben
                    Elist.Add(m_ScanData._Get_E(u, v));
                    // Records the shift actually used, so callers can read it through
                    // LastScanShiftParameter.
                    m_LastScanShift = new ScanShiftParameter(_Yshift, vertical, _LowestRange, speed);
                }
                else
                {
                    // horizontaler Scan
                    u = xs + ((0 < step) ? _Xshift : -_Xshift); // ggf Anfang um 1 Schritt verschieben
                    while (i < nsteps-1)
                    {
                        Elist.Add(m_ScanData._Get_E(u, v));
                        u += step;
                        i++;
                    }
                    u = to + ((0 < step) ? _Xshift: -_Xshift); // ggf Ende um 1 Schritt verschieben
                    Elist.Add(m_ScanData._Get_E(u, v));
                    m_LastScanShift = new ScanShiftParameter(_Xshift, vertical, _LowestRange, speed);
                }
            }
            else
			{
                Log.Debug("m_ScanData.Reset() result false");
			}
            if (Elist == null) Log.Debug("_PrepareScanData: Elist==null");
            else if (Elist.Count == 0) Log.Debug("_PrepareScanData: Elist.Count=0");
            return Elist;
        }

        public virtual bool _OpenMeasurement() { return true; }

        public virtual int _MsecsToWaitBeforeMeasurement(out int totalMsecs, out string message) { message = null; totalMsecs = 0; return 0; }
        public virtual void _ResetWaitBeforeMeasurement() { }

        /// <summary>
        /// One tenth of the current wait, truncated; for example 25 gives 2 and 5 gives 0.
        /// </summary>
        public int _MsecsToWaitBetweenStableMeasurment() { return (int)(m_WaitAfterRangeChange / 10); }

        /// <summary>
        /// The base class returns false; derived units override it to close their measurement.
        /// </summary>
        public virtual bool _CloseMeasurement() { return false; }

        public event EventHandler<bool> OnScanningChanged;
        /// <summary>
        /// Raised by _SetScanData and _SetScanDataDouble for each accepted result point, whether or
        /// not a scan is running.
        /// </summary>
        public event EventHandler<Result> OnMeasurementResult;
    }
}
