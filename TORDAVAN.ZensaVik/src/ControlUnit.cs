using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using TORDAVAN.General;
using Tools.General;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik
{
    /// <summary>control unit</summary>
    public partial class ControlUnit : Device
    {
        /// <summary>photometer unit</summary>
        protected PhotometerUnit m_photometerUnit;
        #region vars for scanning

        /// <summary>last measured value by spot measure unit</summary>
        protected volatile float Eval;
        /// <summary>list of measured values</summary>
        protected List<float> Elist;
        /// <summary>horizontal start position</summary>
        protected float Hstart;
        /// <summary>vertical start position</summary>
        protected float Vstart;
        /// <summary>scan start value</summary>
        protected float ScanStart;
        /// <summary>scan stop value</summary>
        protected float ScanStop;
        /// <summary>scan increment</summary>
        protected float ScanStep;
        /// <summary>scanning at the horizontal or vertical value</summary>
        protected float ScanAt;
        /// <summary>vertical = true, horizontal = false</summary>
        protected bool Vertical;
        /// <summary>scan direction</summary>
        protected int Direction;
        /// <summary>already read?</summary>
        protected bool ScanDataOK;
        /// <summary>lowest horizontal position</summary>
        protected float Xlow;
        /// <summary>lowest vertical position</summary>
        protected float Ylow;
        /// <summary>highest horizontal position</summary>
        protected float Xupp;
        /// <summary>highest vertical position</summary>
        protected float Yupp;
        /// <summary>horiz. scan step size</summary>
        protected float Xstep;
        /// <summary>vert. scan step size</summary>
        protected float Ystep;
        /// <summary>time step size</summary>
        protected float Tstep;

        /// <summary>time scan trigger</summary>
        protected bool isTimeScan;

        private GonioAxis _mainaxis;
        private GonioAxis _orthaxis;

        #endregion

        /// <summary>measure running?</summary>
        protected bool Running;
        /// <summary>fullstop = stop immediately</summary>
        protected bool FullStop;
        /// <summary>manual scanmode</summary>
        protected bool manual;
        /// <summary>anytime abort of running threads</summary>
        public byte Abort;
        /// <summary>status return value</summary>
        /// 1 = ok; >1 = error; <1 = ctrl unit error
        protected int m_Status;
        /// <summary>Receive buffer</summary>
        protected byte[] RecvBuffer;
        /// <summary>amount of chars in buffer</summary>
        protected const int RecvBufferLenngth = 64;
        /// <summary>internal buffer</summary>
        protected byte[] bytarr0;
        /// <summary>position has been reached</summary>
        protected ManualResetEvent PositionDone;

        /// <summary>x shift for time scans with vertical = false</summary>
        protected float m_XshiftHighRange;
        /// <summary>y shift for time scans with vertical = false</summary>
        protected float m_YshiftHighRange;
        /// <summary>x shift for time scans with vertical = true</summary>
        protected float m_XshiftLowRange;
        /// <summary>y shift for time scans with vertical = true</summary>
        protected float m_YshiftLowRange;

        /// <summary>Invert X axis movements</summary>
        protected bool m_InvertX;
        /// <summary>Invert Y axis movements</summary>
        protected bool m_InvertY;

        private GonioAxis _m_XAxis;

        private GonioAxis _m_YAxis;

        private bool usepositionchangedevents = true;

        /// <summary>delegate for showing distance</summary>
        public delegate void ShowPositionHandler(Result result);

        private static readonly ILog Log = log4net.LogManager.GetLogger(
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Provide LED lamp mux number</summary>
        protected int m_LampMuxCount;
        /// <summary>array with LED powered</summary>
        protected bool[] LampMuxState;

        /// <summary>trigger event for changed device position display update</summary>
        public event ShowPositionHandler ShowPosition;

        /// <summary>Event is fired when relays are changed</summary>
        public event EventHandler<bool[]> RelayChanged;
        /// <summary>Event is fired when mux is changed</summary>
        public event EventHandler<bool[]> MuxChanged;
        /// <summary>scan state changed event</summary>
        public event EventHandler<bool> ScanStateChanged;
        /// <summary>Event fires when axis speeds are changed</summary>
        public event EventHandler<Int32[]> OnSpeedChanged;
        /// <summary>Event fires when axis position changes</summary>
        public event EventHandler<float[]> OnPositionChanged;
        
        /// <summary>Publish event relayschanged</summary>
        /// <param name="e">relay array</param>
        protected virtual void OnRelayChanged(bool[] e)
        {
            EventHandler<bool[]> handler = RelayChanged;
            handler?.Invoke(this, e);
        }
        /// <summary>Publish event muxchanged</summary>
        /// <param name="e">relay array</param>
        protected virtual void OnMuxChanged(bool[] e)
        {
            EventHandler<bool[]> handler = MuxChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        /// <summary>Publish event ScanStatechanged</summary>
        /// <param name="e">scan state</param>
        protected virtual void OnScanStateChanged(bool e)
        {
            EventHandler<bool> handler = ScanStateChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public GonioAxis mainaxis
        {
            get { return _mainaxis; }
            protected set
            {
                // Handlers move with the axis: the old axis is unsubscribed before the new one is
                // hooked, so a swapped axis never raises events here.
                if (value != _mainaxis)
                {
                    if (_mainaxis != null)
                        _mainaxis.OnSpeedChanged -= mainaxis_OnSpeedChanged;
                    _mainaxis = value;
                    if (_mainaxis != null)
                        _mainaxis.OnSpeedChanged += mainaxis_OnSpeedChanged;
                }
            }
        }

        public GonioAxis orthaxis
        {
            get { return _orthaxis; }
            protected set
            {
                if (value != _orthaxis)
                {
                    if (_orthaxis != null)
                        _orthaxis.OnSpeedChanged -= orthaxis_OnSpeedChanged;
                    _orthaxis = value;
                    if (_orthaxis != null)
                        _orthaxis.OnSpeedChanged += orthaxis_OnSpeedChanged;
                }
            }
        }

        private void mainaxis_OnSpeedChanged(object sender, Int32 e)
        {
            if (mainaxis != null && orthaxis != null)
            {
                // In a vertical scan main is Y and orth is X, so the array is swapped to keep the
                // order X then Y.
                if (Vertical)
                    OnSpeedChanged?.Invoke(this, new[] { orthaxis.Speed, mainaxis.Speed });
                else
                    OnSpeedChanged?.Invoke(this, new[] { mainaxis.Speed, orthaxis.Speed });
            }
        }

        private void orthaxis_OnSpeedChanged(object sender, Int32 e)
        {
            if (mainaxis != null && orthaxis != null)
            {
                if (Vertical)
                    OnSpeedChanged?.Invoke(this, new[] { orthaxis.Speed, mainaxis.Speed });
                else
                    OnSpeedChanged?.Invoke(this, new[] { mainaxis.Speed, orthaxis.Speed });
            }
        }

        #region public members

        /// <summary>Get-/Set-ter for manual scanmode</summary>
        public bool Manual
        {
            get { return this.manual; }
            set { this.manual = value; }
        }
        /// <summary>Get-ter for return code/status code</summary>
        public int Status
        {
            get { return m_Status; }
        }
        /// <summary>returns physical x ramping array</summary>
        virtual public float[] HRamp
        {
            get { return new float[] { 0.1f, 0.2f, 0.5f, 1.0f, 1.5f, 2.0f, 2.5f }; }
        }

        /// <summary>XAxis object handle</summary>
        public GonioAxis m_XAxis
        {
            get { return _m_XAxis;  }
            protected set {
                if (value != _m_XAxis)
                {
                    if (_m_XAxis != null)
                    {
                        _m_XAxis.OnSpeedChanged -= m_XAxis_OnSpeedChanged;
                        _m_XAxis.OnPositionChanged -= m_XAxis_OnPositionChanged;
                    }
                    _m_XAxis = value;
                    if (m_XAxis != null)
                    {
                        _m_XAxis.OnSpeedChanged += m_XAxis_OnSpeedChanged;
                        _m_XAxis.OnPositionChanged += m_XAxis_OnPositionChanged;
                    }
                }
            }
        }
        /// <summary>YAxis object handle</summary>
        public GonioAxis m_YAxis
        {
            get { return _m_YAxis;  }
            protected set {
                if (value != _m_YAxis)
                {
                    if (_m_YAxis != null)
                    {
                        _m_YAxis.OnSpeedChanged -= m_YAxis_OnSpeedChanged;
                        _m_YAxis.OnPositionChanged -= m_YAxis_OnPositionChanged;
                    }
                    _m_YAxis = value;
                    if (m_YAxis != null)
                    {
                        _m_YAxis.OnSpeedChanged += m_YAxis_OnSpeedChanged;
                        _m_YAxis.OnPositionChanged += m_YAxis_OnPositionChanged;
                    }
                }
            }
        }

        private void m_XAxis_OnSpeedChanged(object sender, Int32 e)
        {
            // Only the X-triggered event signs speeds with direction; the Y-triggered one sends
            // unsigned speeds.
            if (m_XAxis != null && m_YAxis != null)
                OnSpeedChanged?.Invoke(this,
                                       new[]
                                       {
                                           m_XAxis.Direction*m_XAxis.Speed, m_YAxis.Direction*m_YAxis.Speed
                                       });
        }

        private void m_YAxis_OnSpeedChanged(object sender, Int32 e)
        {
            if (m_XAxis != null && m_YAxis != null)
                OnSpeedChanged?.Invoke(this, new[] {m_XAxis.Speed, m_YAxis.Speed});
        }

        private void m_XAxis_OnPositionChanged(object sender, float e)
        {
            // Position events fire only when both axes exist, always as X then Y.
            if(usepositionchangedevents && m_XAxis != null && m_YAxis != null)
                OnPositionChanged?.Invoke(this, new[] {m_XAxis.Position, m_YAxis.Position});
        }

        private void m_YAxis_OnPositionChanged(object sender, float e)
        {
            if(usepositionchangedevents && m_XAxis != null && m_YAxis != null)
                OnPositionChanged?.Invoke(this, new[] {m_XAxis.Position, m_YAxis.Position});
        }

        /// <summary>Provide LampMuxCount</summary>
        public int LampMuxCount
        {
            get { return m_LampMuxCount; }
        }

        /// <summary>minimum horizontal step resolution in mm</summary>
        public float XminStepSize
        {
            get { 
                if (m_XAxis != null)
                    return m_XAxis.MinStepSize;
                return 0;
            }
        }

        /// <summary>minimum vertical step resolution in mm</summary>
        public float YminStepSize
        {
            get {
                if (m_YAxis != null)
                    return m_YAxis.MinStepSize;
                return 0;
            }
        }

        /// <summary>Get the actual X axis speed</summary>
        public Int32 Xspeed
        {
            get
            {
                if (m_XAxis != null)
                    return (m_XAxis.Speed*m_XAxis.Direction);
                return 0;
            }
        }

        /// <summary>Get the actual Y axis speed</summary>
        public Int32 Yspeed
        {
            get
            {
                if(m_YAxis != null)
                    return (m_YAxis.Speed*m_YAxis.Direction);
                return 0;
            }
        }

        #endregion

        /// <summary>stopwatch for fast reads</summary>
        protected Stopwatch stopWatch = new Stopwatch();

        #region constructor/destructor

        /// <summary>constructor of control unit</summary>
        /// <remarks>Create class portunit with given adapter. Additionally
        /// create locking objects, lists, etc. for internal use</remarks>
        /// <param name="myAdapter">adapter for interface access</param>
        /// <param name="photometerunit">photometer unit</param>
        public ControlUnit(IOAdapter myAdapter, PhotometerUnit photometerunit)
        {
            m_Adapter = myAdapter;

            m_LampMuxCount = 0;
            LampMuxState = null;
            
            m_photometerUnit = photometerunit;
            
            PositionDone = new ManualResetEvent(true);

            Running = false;
            FullStop = false;

            RecvBuffer = new byte[RecvBufferLenngth];
            this._ReceiveBufferClear();
            bytarr0 = new byte[1];

            Elist = new List<float>(1);

            mainaxis = null;
            orthaxis = null;
            isTimeScan = false;
        }

        #endregion

        /// <summary>clear receive buffer</summary>
        protected void _ReceiveBufferClear()
        {
            for (var i = 0; i < RecvBufferLenngth; i++)
            {
                RecvBuffer[i] = 0;
            }
        }

        /// <summary>Init control unit</summary>
        /// <returns>ok = true, not ok = false</returns>
        public override bool _Initialize()
        {
            this._ResetLampMux();
            this._SetRelays(new bool[4]);

            return true;
        }

        /// <summary>er muss abschalten</summary>
        /// <returns>true = soll abbrechen, false = weitermachen</returns>
        public bool _DoAbort()
        {
            return (Thread.VolatileRead(ref Abort) != 0);
        }

        /// <summary>set abort</summary>
        /// <param name="abort">true = do abort</param>
        public override void _SetAbort(bool abort)
        {
            // Abort is stored as a byte so Thread.VolatileRead/Write can publish it across
            // threads; any nonzero value counts as abort.
            var i = (byte)0;
            if (abort)
                i = (byte)3;
            Thread.VolatileWrite(ref Abort, i);
            // Clearing abort leaves FullStop set; only setting abort raises it.
            if(abort)
                FullStop = true;
        }

        /// <summary>
        /// Invert direction of X/Y axis
        /// </summary>
        /// <param name="invertX">invert X axis</param>
        /// <param name="invertY">invert Y axis</param>
        public virtual void _SetInvertXY(Boolean invertX, Boolean invertY)
        {
            m_InvertX = invertX;
            m_InvertY = invertY;
            if (m_XAxis != null)
                m_XAxis.Invert = invertX;
            if (m_YAxis != null)
                m_YAxis.Invert = invertY;
        }

        /// <summary>get device results</summary>
        /// <returns>status code</returns>
        virtual public int _ReadDeviceResult()
        {
            return 100;
        }

        /// <summary>read device result and store it as the only list value</summary>
        protected void _m_PreparePointData()
        {
            // The status of the read is ignored; Elist holds just the last Eval afterwards.
            _ReadDeviceResult();

            if (Elist == null)
                Elist = new List<float>();

            Elist.Clear();
            Elist.Add(this.Eval);
        }

        /// <summary>
        /// Set X and Y Shift values for time scans with vertical = false (=horizontal)
        /// </summary>
        /// <param name="xshiftHighRange">x shift, high range</param>
        /// <param name="yshiftHighRange">y shift, high range</param>
        /// <param name="xshiftLowRange">x shift, low range</param>
        /// <param name="yshiftLowRange">y shift, low range</param>
        public void SetScanLRShift(float xshiftHighRange, float yshiftHighRange,
            float xshiftLowRange, float yshiftLowRange)
        {
            m_XshiftHighRange = xshiftHighRange;
            m_YshiftHighRange = yshiftHighRange;

            m_XshiftLowRange = xshiftLowRange;
            m_YshiftLowRange = yshiftLowRange;
        }

        /// <summary>Reset scan X/Y shifts to zero</summary>
        public void ResetScanLRShift()
        {
            m_XshiftHighRange = 0;
            m_YshiftHighRange = 0;
            m_XshiftLowRange = 0;
            m_YshiftLowRange = 0;
        }

        /// <summary>forget stored scan data</summary>
        public void ResetScanData()
        {
            // Elist becomes null, not empty, so _GetElist logs it and returns data with a null
            // list until a scan refills it.
            Elist?.Clear();
            Elist = null;
            Log.Debug("ResetScanData: Elist = null");
        }

        /// <summary>generate scan point listing for a time scan</summary>
        /// <param name="scanStart">start value</param>
        // ReSharper disable once UnusedParameter.Local
        // ReSharper disable once RedundantOverloadsUseAppropriate
        /// <param name="scanStop">stop value</param>
        /// <param name="scanStep">increment</param>
        /// <param name="measuredevice">used measure device</param>
        /// <returns>list of points to measure</returns>
        protected List<float> _m_PrepareTimeScanData(
            float scanStart, float scanStop, float scanStep, IScanDevice measuredevice)
        {
            // Time values are given in seconds and turned into milliseconds here, so the scan list
            // and its bounds are in ms while Tstep stays in seconds.
            Tstep = scanStep;
            return this._m_PrepareScanData(scanStart * 1000, 0.0f,
                scanStop * 1000, scanStep * 1000, false, 0, measuredevice);
        }

        /// <summary>generate scan point listing</summary>
        /// <param name="xs">x start</param>
        /// <param name="ys">y start</param>
        /// <param name="to">scan end</param>
        /// <param name="step">increment</param>
        /// <param name="vertical">vertical scan?</param>
        /// <param name="speed">speed during scan</param>
        /// <param name="measuredevice">provide current measuredevice</param>
        /// <returns>List of point to measure</returns>
        protected List<float> _m_PrepareScanData(
            float xs, float ys, float to, float step,
            bool vertical, int speed, IScanDevice measuredevice )
        {
            float from;

            if (vertical)
                from = ys;
            else
                from = xs;

            // The step sign follows the scan direction: negative when the stop value lies below
            // the start, whatever sign the caller passed.
            var speed1 = Math.Abs(step);
            if (to < from)
                speed1 = -speed1;

            // This tests the vertical parameter, so the bounds and the device call follow the
            // orientation given by the caller.
            if(vertical)
            {
                Xlow = xs;
                Xupp = xs;
                Xstep = 0;
                if (ys < to)
                {
                    Ylow = ys;
                    Yupp = to;
                }
                else
                {
                    Ylow = to;
                    Yupp = ys;
                }
                Ystep = speed1;
            }
            else
            {
                Ylow = ys;
                Yupp = ys;
                Ystep = 0;
                if (xs < to)
                {
                    Xlow = xs;
                    Xupp = to;
                }
                else
                {
                    Xlow = to;
                    Xupp = xs;
                }
                Xstep = speed1;
            }

            // Step is clamped to at least 0.01 so a zero step cannot divide by zero; a zero step
            // over dif 1 yields 101 points.
            var speed0 = (float)Math.Max(Math.Abs(speed1), 0.01);
            double dif = Math.Abs(to - from);
            var n = (int)Math.Floor(dif / speed0);

            // Point count rule: floor(dif/step), plus one when the remainder exceeds a tenth of a
            // step, plus one for the start point. Example: dif 10, step 3 gives floor 3; 3*3.1=9.3
            // < 10 so n=4, then n=5 points (0,3,6,9,10).
            if(speed0 * (n + 0.1) < dif)
                n++;
            n++;

            return measuredevice._PrepareScanData(xs, ys, to, speed1, n, speed,
                                           m_XshiftHighRange, m_YshiftHighRange, m_XshiftLowRange, m_YshiftLowRange, vertical);
        }

        /// <summary>move to x position</summary>
        /// <remarks>go to x</remarks>
        /// <param name="x">position</param>
        /// <returns>driver status code</returns>
        public virtual int _GoToX(float x)
        {
            return _CheckCtrlUnit();
        }
        /// <summary>move to y position</summary>
        /// <param name="y">position</param>
        /// <returns>driver status code</returns>
        public virtual int _GoToY(float y)
        {
            return _CheckCtrlUnit();
        }
        /// <summary>move to x, y position</summary>
        /// <remarks>go to x,y</remarks>
        /// <param name="x">x position</param>
        /// <param name="y">y position</param>
        /// <returns>driver status code</returns>
        public virtual int _GoTo(float x, float y)
        {
            return _CheckCtrlUnit();
        }
        /// <summary>Start a scan measurement</summary>
        /// <remarks>Make the measurement during a define distance</remarks>
        /// <param name="h">horizontal start position</param>
        /// <param name="v">vertical start position</param>
        /// <param name="to">scan stop position</param>
        /// <param name="step">scan step size</param>
        /// <param name="vertical">horizontal or vertical measurement</param>
        /// <param name="speed">speed during scan</param>
        /// <param name="measuredevice">measure device instance</param>
        /// <returns>driver status code</returns>
        public virtual int _Scan(float h, float v, float to,
                                 float step, bool vertical, int speed,
                                 IScanDevice measuredevice)
        {
            // Clears previous data and marks it unread before the orientation is chosen, so
            // _GetScanBounds reports false until a derived scan completes.
            this.ResetScanData();
            this.isTimeScan = false;
            //prepare to scan
            this.ScanDataOK = false;
            Hstart = h;
            Vstart = v;
            Vertical = vertical;
            // Vertical scans move Y and hold X; horizontal scans move X and hold Y.
            if (Vertical)
            {
                mainaxis = m_YAxis;
                orthaxis = m_XAxis;
                ScanStart = v;
                ScanAt = h;
            }
            else
            {
                mainaxis = m_XAxis;
                orthaxis = m_YAxis;
                ScanStart = h;
                ScanAt = v;
            }
            ScanStop = to;
            // Only the magnitude is kept; direction comes from comparing start and stop.
            ScanStep = Math.Abs(step);

            m_Status = _CheckCtrlUnit();
            return m_Status;
        }

        /// <summary>publish position data</summary>
        /// <param name="result">result value</param>
        protected void _ShowPosition(Result result)
        {
            var pR = result as ResultPoint;
            if (pR != null)
            {
                // ReSharper disable once PossibleNullReferenceException
                pR.E = this.Eval;
            }
                
            ShowPosition?.Invoke(result);
        }

        /// <summary>measure with one measure device during a fixed time</summary>
        /// <param name="from">start position</param>
        /// <param name="periodTime">period time in seconds</param>
        // ReSharper disable once TooManyArguments
        /// <param name="periodCount">number of periods</param>
        /// <param name="step">time increment</param>
        /// <param name="measuredevice">measure device instance</param>
        /// <returns>driver status code</returns>
        public virtual int _TimeScan(float from, float periodTime, int periodCount, float step, IScanDevice measuredevice)
        {
            IScanDevice msDevice = measuredevice;
            if(msDevice == null)
                msDevice = this.m_photometerUnit;

            //prepare to scan
            this.ScanDataOK = false;
            this.ScanStart = from;
            this.ScanAt = 0.0f;
            float periodSum;
            // With several periods the total time covers periodCount+1 periods, e.g. 2 s period
            // and 3 periods run 8 s; one period or fewer runs exactly periodTime.
            if (1 < periodCount)
                periodSum = periodTime * (periodCount+1);
            else
                periodSum = periodTime;
            this.ScanStop = ScanStart + periodSum;
            this.ScanStep = Math.Abs(step);
            var periodMsecs = (periodTime * 1000);

            m_Status = _CheckCtrlUnit();

            float[] periodMax = null;
            if (1 < periodCount)
                periodMax = new float[(periodCount+2)*2];
            int periodIdx = 0;

            m_XshiftHighRange = 0;
            m_YshiftHighRange = 0;
            m_XshiftLowRange = 0;
            m_YshiftLowRange = 0;

            long nextms = 0;
            long tims = 0;
            float refms = 0;
            long delms = 0;
            // A positive start time is waited out before any reading, rounded to whole ms (e.g.
            // 1.2345 s sleeps 1235 ms).
            if (0 < this.ScanStart)
                delms = (int)(this.ScanStart * 1000.0 + 0.5);
            if (0 < delms)
                Thread.Sleep((int)delms);
            int sleepms = 0;
            // A zero step means the loop runs without sleeping and takes its time axis from the
            // device timestamps.
            if (0 < this.ScanStep)
                sleepms = (int)(this.ScanStep * 1000.0 + 0.5);
            int stoptims = 0;
            if(0 < periodSum)
                stoptims = (int)(periodSum * 1000.0 + 0.5);
            Log.Info(String.Format("~>>> start TimeScan period Msecs={0} Count={1} msecs step {2} stop {3} >>>", periodMsecs, periodCount, sleepms, stoptims));
            ResultPoint point = null;
            var pCount = 0;
            var dataCount = 0;
            var abort = this._DoAbort();

            int periodlast = 0;

            msDevice._SetScan(true, 0, false);
            Boolean firstdataset = true;
            while (!abort)
            {
                if (!this._DoAbort())
                {
                    // Until the first valid point arrives, each pass restarts the device data and
                    // timer, so the scan clock begins at the first valid reading.
                    if (firstdataset)
                    {
                        tims = 0;
                        msDevice._ResetScanData();
                        if (periodMax != null)
                            periodMax[periodIdx] = 0;
                        dataCount = 0;
                        msDevice._StartScanTimer(true);
                    }
                    point = msDevice._GetResult(null) as ResultPoint;
                    if (point != null)
                    {
                        if (!point.InvalidE)
                        {
                            dataCount++;
                            // Elapsed device time relative to refms, rounded to ms; refms moves
                            // forward when a shifted partial period is dropped.
                            nextms = (long)(point.X - refms + 0.5f);
                            // With a fixed step the time axis advances by exactly one step per
                            // valid point; otherwise it takes the device time.
                            if (0 < sleepms)
                                tims += sleepms;
                            else
                                tims = nextms;
                            if(periodMax != null)
                            {
                                // Period index from elapsed time, e.g. tims 4500 ms with 2000 ms
                                // periods is period 2; it only acts once per change of period.
                                var periodnew = (int)Math.Floor(tims / periodMsecs);
                                if(0 < periodnew && periodnew != periodlast)
                                {
                                    //new interval start
                                    periodIdx = periodnew-1;
                                    periodMax[periodIdx] = msDevice.MaxMantisseInScan;
                                    // If a period's maximum is more than 10 % below the previous
                                    // one and above the device minimum, the run is taken as
                                    // misaligned by one period and the time base is shifted back
                                    // one full period.
                                    if(0 < periodIdx && 
                                        msDevice.MinMantisse < periodMax[periodIdx] && periodMax[periodIdx] * 1.1f < periodMax[periodIdx - 1])
                                    {
                                        //correction for shifted partial periods
                                        refms += periodMsecs;
                                        tims -= (long)periodMsecs;
                                        nextms -= (long)periodMsecs;
                                    }
                                    //next interval
                                    msDevice.MaxMantisseInScan = 0;
                                    periodlast = periodnew;
                                }
                            }
                            if(stoptims < tims)
                                abort = true;
                            else
                            if (0 < sleepms)
                            {
                                // Sleep only the lead of the nominal clock over device time; if
                                // the device is already behind, the nominal clock is pulled back
                                // to it instead of sleeping a negative time.
                                delms = tims - nextms;
                                if (0L < delms)
                                {
                                    Thread.Sleep((int)delms);
                                }
                                else
                                {
                                    tims = nextms;
                                }
                            }
                        }//if valid point received
                        // Once a valid point has been seen this turns false, so invalid points
                        // later do not restart the scan.
                        firstdataset = firstdataset && point.InvalidE;
                    } //if point is not null
                    else
                    {
                        // A null or non-point result from the device ends the scan at once.
                        abort = true;
                    }
                    pCount++;
                }
                else
                {
                    abort = true;
                }
            }//while
            Log.Info(String.Format("~<<< Stop TimeScan Steps total {0} valid {1} in total {2} elapsed {3} msecs", pCount, dataCount, tims, nextms));
            msDevice._SetScan(false, 0, false);
            msDevice._StopScanTimer();
            // An abort during the loop forces status -1 so no scan list is built.
            if (!this._DoAbort())
                m_Status = _CheckCtrlUnit();
            else
                m_Status = -1;
            isTimeScan = true;
            if (m_Status == 1)
            {
                // The list starts at refms, so a period correction shifts the reported time range
                // by the same amount.
                var xstart = refms / 1000.0f;
                this.Elist = this._m_PrepareTimeScanData(xstart, periodSum + xstart, this.ScanStep, msDevice);
            }
            else
                Elist = null;
            this.ScanDataOK = (this.Elist != null);

            this.Running = false;
            // Signals anyone waiting on PositionDone even though this base method never resets it.
            this.PositionDone.Set();
            return m_Status;
        }

        /// <summary>Actual position and spot measure value</summary>
        /// <returns>Measure result object</returns>
        public virtual Result _ActualXYM()
        {
            //prepare result object
            var result = new ResultPoint(m_Status,
                                         m_photometerUnit.ScreenDistance,
                                         m_photometerUnit.ResultUnit,
                                         m_XAxis.Position,
                                         m_YAxis.Position,
                                         m_photometerUnit.Eval,
                                         false);
            return result;
        }

        /// <summary>Read device result</summary>
        /// <returns>measure result object</returns>
        public virtual Result _ReadXYM()
        {
            //measure sample
            m_Status = _ReadDeviceResult();
            // Status 99 means no result to report, so null is returned instead of a point.
            if (m_Status == 99)
                return null;

            //prepare result object
            var result = new ResultPoint(m_Status,
                                         m_photometerUnit.ScreenDistance,
                                         m_photometerUnit.ResultUnit,
                                         m_XAxis.Position,
                                         m_YAxis.Position,
                                         m_photometerUnit.Eval,
                                         m_photometerUnit.InvalidE);
            return result;
        }

        /// <summary>Get scan bounds</summary>
        /// <param name="xlow">lowest horizontal position</param>
        /// <param name="ylow">lowest vertical position</param>
        /// <param name="xupp">highest horizontal position</param>
        /// <param name="yupp">highest vertical position</param>
        /// <param name="xstep">horizontal step size</param>
        /// <param name="ystep">vertical step size</param>
        /// <param name="istimescan">true if the last scan was a time scan</param>
        /// <returns>true if scan data are available</returns>
        public Boolean _GetScanBounds(out float xlow, out float ylow, out float xupp, out float yupp, out float xstep, out float ystep, out Boolean istimescan)
        {
            xlow = Xlow;
            ylow = Ylow;
            xupp = Xupp;
            yupp = Yupp;
            xstep = Xstep;
            ystep = Ystep;
            istimescan = this.isTimeScan;
            return ScanDataOK;
        }

        /// <summary>read device results n times and log the read rate</summary>
        /// <param name="n">number of reads</param>
        /// <returns>status code of the last read</returns>
        public int _ReadFast(int n)
        {
            int ret = 1; //status 1 = ok
            int j = 0;
            stopWatch.Reset();
            stopWatch.Start();
            // Stops on the first read whose status is not 1, but the rate below is still computed
            // from n, not from the reads done.
            for (; ret == 1 && j < n; )
            {
                ret = _ReadDeviceResult();
                j++;
            }
            stopWatch.Stop();
            // Under 1 ms elapsed gives zero time and an infinite rate.
            var ts = stopWatch.ElapsedMilliseconds/1000.0;
            var ps = (double)n / ts;
            Log.Info(String.Format("{0} read in {1:0.000)} sec, rps={2:0.00)}", n, ts, ps));
            return ret;
        }

        /// <summary>speed scan</summary>
        /// <param name="speed">speed</param>
        /// <param name="direc">direction</param>
        /// <param name="distance">speed scan distance</param>
        /// <param name="vertical">vertical or horizontal scan?</param>
        /// <returns>driver status code</returns>
        public virtual int _SpeedScan(int speed, int direc, float distance, bool vertical)
        {
            int ret = 0;
            return ret;
        }

        /// <summary>get the list of scanned values</summary>
        /// <returns>Supplied measure result value object</returns>
        public Result _GetElist()
        {
            if (Elist == null)
            {
                Log.Info("Elist is null!");
            }
            else if (Elist.Count > 0)
            {
                Log.Debug(string.Format("_GetElist Count={0}, Min={1}, Max={2}", Elist.Count, Elist.Min(), Elist.Max()));
            }
            return new ResultData(m_Status, 0.0f, TORDAVAN.General.Result.ResultUnit.cd, Elist);
        }

        /// <summary>Stop at next live count</summary>
        public void _Stop()
        {
            FullStop = true;
            Running = false;
        }

        /// <summary>check control unit</summary>
        /// <remarks>All checks are done here</remarks>
        /// <returns>driver status code</returns>
        public virtual int _CheckCtrlUnit()
        {
            if (_DoAbort())
                return -1;

            return 1; //status 1 = ok
        }

        /// <summary>check control unit</summary>
        /// <remarks>check, if movement could be done</remarks>
        /// <param name="statuscode">status code</param>
        /// <returns>driver status code</returns>
        public virtual int _CheckCtrlUnit(int statuscode)
        {
            return 1;
        }

        /// <summary>Check power switches</summary>
        public virtual bool _CheckPowerSwitch()
        {
            return true;
        }

        /// <summary>Check manual switch state</summary>
        public virtual int _CheckManualSwitch()
        {
            return 0;
        }

        /// <summary>Check axis end position</summary>
        public virtual int _CheckAxisEndPosition()
        {
            return 0;
        }

        /// <summary>read x or y axis</summary>
        /// <remarks>read max bytesToRead bytes from serial port</remarks>
        /// <param name="Buffer">internal buffer</param>
        /// <param name="bytesToRead">amount of bytes to read</param>
        /// <returns>last read byte</returns>
        public int _Read(Byte[] Buffer, int bytesToRead)
        {
            return m_Adapter._ReadintoBuffer(Buffer, bytesToRead);
        }
        /// <summary>write bytes to x or y axis</summary>
        /// <param name="Buffer">buffer</param>
        /// <param name="bytesToSend">amount of bytes to send</param>
        /// <returns>adapter write result</returns>
        public int _Write(Byte[] Buffer, int bytesToSend)
        {
            return m_Adapter._Write(Buffer, 0, bytesToSend);
        }

        /// <summary>start or stop the x axis</summary>
        /// <param name="startstop">true = start, false = stop</param>
        public void _H_StartStop(Boolean startstop)
        {
            if (startstop == true)
                m_XAxis.Start();
            else
                m_XAxis.Stop();
        }

        /// <summary>start or stop the y axis</summary>
        /// <param name="startstop">true = start, false = stop</param>
        public void _V_StartStop(Boolean startstop)
        {
            if (startstop == true)
                m_YAxis.Start();
            else
                m_YAxis.Stop();
        }

        /// <summary>set step size</summary>
        /// <param name="vertical">vertical (true) or horizontal (false)</param>
        /// <param name="stepsize">stepsize</param>
        virtual public void _SetStep(bool vertical, int stepsize)
        {
        }

        /// <summary>Set x speed</summary>
        /// <param name="direc">Drive direction</param>
        /// <param name="speed">Speed in steps per second</param>
        public void _SetSpeedX(Int32 direc, Int32 speed)
        {
            m_XAxis.SetSpeed(direc, speed);
        }

        /// <summary>Set y speed</summary>
        /// <param name="direc">Drive direction</param>
        /// <param name="speed">Speed in steps per second</param>
        public void _SetSpeedY(Int32 direc, Int32 speed)
        {
            m_YAxis.SetSpeed(direc, speed);
        }

        /// <summary>get mux line states (from control unit)</summary>
        /// <returns>return >0 if successfull</returns>
        public virtual int _CheckMux()
        {
            return 1;
        }

        /// <summary>reset all lamps (from control unit)</summary>
        public virtual void _ResetLampMux()
        {
            // Does nothing until a derived class sets the mux count and state array.
            if (LampMuxState == null || m_LampMuxCount <= 0)
                return;
            // Every mux line is masked in, so all lamps are switched off in one call.
            var mask = new bool[m_LampMuxCount];
            for (var i = 0; i < m_LampMuxCount; i++)
            {
                LampMuxState[i] = false;
                mask[i] = true;
            }

            _SetLampMux(LampMuxState, mask);
        }
        /// <summary>set led lamp relay (on control unit via adapter)</summary>
        /// <param name="lampmux">lampmux</param>
        /// <param name="unitmask">unitmask</param>
        public virtual int _SetLampMux(bool[] lampmux, bool[] unitmask)
        {
            return 1;
        }

        /// <summary>set relays array</summary>
        /// <param name="relays">array of relays</param>
        public virtual void _SetRelays(Boolean[] relays)
        {

        }

        /// <summary>set relay value</summary>
        /// <param name="irelay">relay index</param>
        /// <param name="relayvalue">relay value</param>
        public virtual void _SetRelay(Int32 irelay, Boolean relayvalue)
        {

        }

        /// <summary>toggle relay value</summary>
        /// <param name="irelay">relay index</param>
        public virtual void _ToggleRelay(Int32 irelay)
        {

        }

        /// <summary>test speed operation</summary>
        /// <returns>status0/1</returns>
        public virtual int _SpeedTest()
        {
            return 0;
        }

        /// <summary>Put X or Y axis in move for speedscan movements</summary>
        /// <param name="vertical">true = V axis, false = H axis</param>
        /// <param name="speed">move speed, the sign gives the direction</param>
        /// <returns>driver status code</returns>
        public virtual int _StartMoving(Boolean vertical, Int32 speed)
        {
            int retValue = _CheckCtrlUnit();
            if (retValue != 1)
                return retValue;

            // The sign of speed picks the direction; the axis gets the magnitude, e.g. -300
            // becomes direction -1 at 300.
            Int32 speed0 = speed;
            Int32 direc = 1;
            if (speed0 < 0)
            {
                speed0 = -speed0;
                direc = -direc;
            }

            // The moved axis is remembered in mainaxis so _StopMoving can stop it and drop its
            // speed subscription.
            mainaxis = vertical ? m_YAxis : m_XAxis;

            mainaxis.SetSpeed(direc, speed0);
            return retValue;
        }

        /// <summary>Stop X/Y speed scan movements</summary>
        /// <returns>driver status code</returns>
        public virtual int _StopMoving()
        {
            int retValue = _CheckCtrlUnit();
            // Stops the moved axis whatever the check returns; the check result is still
            // returned to the caller.
            if (mainaxis != null)
            {
                mainaxis.Stop();
                mainaxis = null;
            }
            return retValue;
        }
    }//class ControlUnit

    /// <summary>
    /// Holds a lowest value followed by the given values in one array.
    /// </summary>
    public class Gonio_Diff
    {
        public float[] Diff;
        /// <param name="lowest">first value</param>
        /// <param name="diff">following values</param>
        public Gonio_Diff(float lowest, float[] diff)
        {
            // Array is one longer than diff: index 0 holds lowest, diff[n] moves to n+1. A null
            // diff throws.
            Diff = new float[diff.GetLength(0) + 1];
            Diff[0] = lowest;
            for (int n = 0; n < diff.GetLength(0); n++)
            {
                Diff[n + 1] = diff[n];
            }
        }
    }
}//namespace
