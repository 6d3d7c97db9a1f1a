/*
 * Runs goniometer moves and scans on one worker thread while callers block until each finishes. A
 * command method writes its parameters into m_GonioData under its lock, resets m_Done and pulses;
 * the worker copies them, calls the control unit, stores Status, raises events and sets m_Done
 * again before its next wait. _Initialize must come first, since it creates m_Done and starts the
 * worker, and _Close ends it. Aborts use two flags: _SetAbort sets both, and the worker clears the
 * local one at each command start only while the global one is clear. An optional timer reports
 * positions during a command.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using System.Windows.Forms;
using Tools.General;
using TORDAVAN.General;
using log4net;

namespace TORDAVAN.ZensaVik
{
    public class Goniometer : Device
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public delegate void PositionChangedEventHandler(Result result);
        public delegate void PositionReachedEventHandler();
        public delegate void ProcessResultAreaScanEventHandler(bool lastScan);
        public delegate void ShowPositionEventHandler(Result result);
        public delegate void ShowMessageEventHandler(int message);

        public new delegate void WriteLogEventLogHandler(Tools.General.Log4Net.LevelHelper.LogLevel level, string message);
        public event PositionChangedEventHandler PositionChanged;
        public event PositionReachedEventHandler PositionReached;
        public event ProcessResultAreaScanEventHandler ProcessResultAreaScan;
        public event ShowPositionEventHandler ShowPosition;
        public event ShowMessageEventHandler ShowMessage;

        /// <summary>
        /// 5 s for worker start, position queries and close, and 30 min for moves and scans.
        /// </summary>
        private const int waitshort = 5000;
        private const int waitlong = 30 * 60 * 1000;
        private const float rounding = 1.0f / 3.0f;
        /// <summary>
        /// Used twice: as the slice length in milliseconds in _m_WaitDone and as the retry limit in
        /// _m_ReadStablePosition.
        /// </summary>
        private const int MaxLoopCount = 10;

        protected bool m_DeviceOK;
        protected ControlUnit m_ControlUnit;
        protected PhotometerUnit m_PhotometerUnit;
        protected JoyStick m_JoyStick;
        private bool m_ThreadRunning;
        private Thread m_Thread;
        private GonioData m_GonioData;
        private System.Timers.Timer _showPositionTimer;
        private bool m_DoReadPosition;
        /// <summary>
        /// Set by _SetAbort(true) and cleared only by _SetAbort(false); while nonzero the worker
        /// skips every command except Close.
        /// </summary>
        private byte _globalAbort;
        /// <summary>
        /// Set together with the global flag but cleared only by the worker through
        /// _ResetLocalAbort, so waiting callers keep seeing the abort until the next command
        /// starts.
        /// </summary>
        private byte _localAbort;
        /// <summary>
        /// Signalled when no command is running; each command resets it and the worker sets it
        /// after finishing. Created in _Initialize, so IsBusy and every command method need that
        /// call first.
        /// </summary>
        private ManualResetEvent m_Done;
        /// <summary>
        /// Guard so only one position read runs at a time between the timer callback, the worker
        /// and _ReadPosition.
        /// </summary>
        private bool m_ShowPositionActive;
        private bool m_InvertX;
        private bool m_InvertY;
        private ResultPoint m_LastResult;
        /// <summary>
        /// Volatile because the worker writes it and caller threads read it.
        /// </summary>
        private volatile int m_Status;
        private readonly int _showPositionsPerSecond;
        
        public bool DeviceOK
        {
	        get
	        {
		        return m_DeviceOK;
	        }
        }
        
        public ControlUnit ControlUnit
        {
	        get
	        {
		        return m_ControlUnit;
	        }

	        set
	        {
		        m_ControlUnit = value;
	        }
        }

        public PhotometerUnit PhotometerUnit
        {
	        get
	        {
		        return m_PhotometerUnit;
	        }

	        set
	        {
		        m_PhotometerUnit = value;
	        }
        }

        public bool ThreadRunning
        {
	        get
	        {
		        return m_ThreadRunning;
	        }
        }

        /// <summary>
        /// True from a command's DoneReset until the worker reports that command finished.
        /// </summary>
        public bool IsBusy => !m_Done.WaitOne(0);

        public ResultPoint LastResult
        {
	        get
	        {
		        return m_LastResult;
	        }
        }

        /// <summary>
        /// Starts at 1, which the code treats as success; the command methods set 97 when their
        /// wait times out or is aborted.
        /// </summary>
        public int Status
        {
			get
			{
				return m_Status;
			}

			private set
			{
				m_Status = value;
			}
        }

        public int Xspeed
        {
			get
			{
				return m_ControlUnit?.Xspeed ?? 0;
			}
        }

		public int Yspeed
		{
			get
			{
				return m_ControlUnit?.Yspeed ?? 0;
			}
		}

        /// <summary>
        /// Leaves all units null; they can be set later through the ControlUnit and PhotometerUnit
        /// properties, but only the other constructor hooks the control unit's ShowPosition event.
        /// </summary>
        public Goniometer(int positionsPerSecond)
		{
			_globalAbort = 0;
			m_ShowPositionActive = false;
			m_GonioData = new GonioData();
			Status = 1;
			m_ThreadRunning = false;
			m_ControlUnit = null;
			m_PhotometerUnit = null;
			m_JoyStick = null;
			_showPositionsPerSecond = positionsPerSecond;
		}

        public Goniometer(ControlUnit cu, PhotometerUnit pu, JoyStick js, int positionsPerSecond, bool winkelgeber360grad) : this(positionsPerSecond)
        {
            m_ControlUnit = cu;
            if (m_ControlUnit != null)
            {
                m_ControlUnit.ShowPosition += ControlUnitOnShowPosition;
            }
            m_PhotometerUnit = pu;
            if (pu != null)
            {
                pu.Winkelgeber360Grad = winkelgeber360grad;
            }
            m_JoyStick = js;
        }

        /// <summary>
        /// Returns false without starting the worker when the control or photometer unit is
        /// missing; the joystick is optional. Returns true even when the worker has not signalled
        /// within the 5 s wait.
        /// </summary>
        public override bool _Initialize()
        {      
			_localAbort = 0;
            if ((m_ControlUnit == null) || (m_PhotometerUnit == null))
            {
                return false;
            }
            m_ControlUnit._Initialize();
            m_PhotometerUnit._Initialize();
            m_JoyStick?._Initialize();

            m_Done = new ManualResetEvent(false);
            m_Thread = new System.Threading.Thread(_m_GonioThread) {Name = "Goniometer", Priority = ThreadPriority.Normal};
            m_Thread.Start();
            // A Pulse is not remembered, so a command sent before the worker reaches Monitor.Wait
            // is lost. The worker sets m_Done once it is there.
            m_Done.WaitOne(waitshort);
            return true;
        }

        public void SetAngleSensorLookupTables(double[] postable, double[] negtable)
        {
            m_PhotometerUnit?.SetAngleSensorLookupTables(postable, negtable);
        }

        public int _CheckStatus()
        {
            return m_ControlUnit?._CheckCtrlUnit() ?? 98;
        }

		public bool _DoAbort()
		{
			return (System.Threading.Thread.VolatileRead(ref _localAbort) != 0);
		}

		/// <summary>
		/// Setting abort marks both flags nonzero; clearing touches only the global flag, so the
		/// local flag stays set until the worker starts its next command.
		/// </summary>
		public override void _SetAbort(bool abort)
		{
			if (abort)
			{
				byte val = 15;
				System.Threading.Thread.VolatileWrite(ref _globalAbort, val);
				System.Threading.Thread.VolatileWrite(ref _localAbort, val);
			}
			else
			{
				System.Threading.Thread.VolatileWrite(ref _globalAbort, 0);
			}
            m_ControlUnit?._SetAbort(abort);
        }

        /// <summary>
        /// Called by the worker at each command start; refuses while a global abort is pending,
        /// otherwise clears the local flag and the control unit's abort. When it refuses, the
        /// worker goes back to waiting without setting m_Done, and the caller's _m_WaitDone sees
        /// the local flag and returns false, giving Status 97.
        /// </summary>
        private bool _ResetLocalAbort()
        {
	        if (System.Threading.Thread.VolatileRead(ref _globalAbort) != 0)
	        {
		        return false;
	        }

	        System.Threading.Thread.VolatileWrite(ref _localAbort, 0);
            m_ControlUnit?._SetAbort(false);
	        return true;
        }

		public void _SetInvertXY(bool invertX, bool invertY)
		{
			m_InvertX = invertX;
			m_InvertY = invertY;
            m_ControlUnit?._SetInvertXY(invertX, invertY);
		}

		/// <summary>
		/// Splits each signed speed into a direction of -1, 0 or 1 and a magnitude, so -250 becomes
		/// (-1, 250) and 0 becomes (0, 0). Needs a control unit, as there is no null check here.
		/// </summary>
		public void _SetSpeed(int xspeed, int yspeed)
		{
			if (0 == xspeed)
			{
				m_ControlUnit._SetSpeedX(0, xspeed);
			}
			else
			{
				int direc;
				int speed;
				if (0 > xspeed)
				{
					direc = -1;
					speed = -xspeed;
				}
				else
				{
					direc = 1;
					speed = xspeed;
				}
				m_ControlUnit._SetSpeedX(direc, speed);
			}
			if (0 == yspeed)
			{
				m_ControlUnit._SetSpeedY(0, yspeed);
			}
			else
			{
				int direc;
				int speed;
				if (0 > yspeed)
				{
					direc = -1;
					speed = -yspeed;
				}
				else
				{
					direc = 1;
					speed = yspeed;
				}
				m_ControlUnit._SetSpeedY(direc, speed);
			}
		}

		public float MinStepSize(bool vertical)
		{
			if (m_ControlUnit == null)
			{
				return 0.0F;
			}
			else
			{
				if (vertical)
				{
					return m_ControlUnit.YminStepSize;
				}
				else
				{
					return m_ControlUnit.XminStepSize;
				}
			}
		}

		public int _MoveToX(float x)
		{
			return m_ControlUnit._GoToX(x);
		}

		public int _MoveToY(float y)
		{
			return m_ControlUnit._GoToY(y);
		}

		public Result _ReadXYM()
		{
			return m_ControlUnit?._ReadXYM();
		}

		/// <summary>
		/// The worker runs no control-unit call for this command; it only takes the end-of-command
		/// path, which reads the position and raises ShowPosition and PositionReached. The returned
		/// Status is therefore the one left by the previous command, or 97 on timeout.
		/// </summary>
		public int _GetActualPosition()
		{
			int thisok;
			lock (m_GonioData)
			{
				DoneReset("_GetActualPosition");
				m_GonioData.Command = GonioData.GOHcommandType.GetActualPosition;
				Monitor.Pulse(m_GonioData);
			}
			if (!_m_WaitDone(waitshort))
			{
				Status = 97;
			}
			thisok = Status;
			return thisok;
		}

		public int _GoTo(float H, float V)
		{
			int thisok;
			lock (m_GonioData)
			{
				DoneReset("_GoTo");
				m_GonioData.H = H;
				m_GonioData.V = V;
				m_GonioData.Command = GonioData.GOHcommandType.GotoCGHV;
				Monitor.Pulse(m_GonioData);
			}
			if (!_m_WaitDone(waitlong))
			{
				Status = 97;
			}
			thisok = Status;
			return thisok;
		}

		public int _Scan(float H, float V, float To, float Step, bool vertical, int speed, IScanDevice scandevice)
		{
			int thisok;
			lock (m_GonioData)
			{
				DoneReset("_Scan");
				m_GonioData.H = H;
				m_GonioData.V = V;
				m_GonioData.ToH = To;
				m_GonioData.StepH = Step;
				m_GonioData.vertical = vertical;
				m_GonioData.Speed = speed;
				m_GonioData.Command = GonioData.GOHcommandType.SingleScan;
				m_GonioData.ScanDevice = scandevice;
				Monitor.Pulse(m_GonioData);
			}
			if (!_m_WaitDone(waitlong))
			{
				Status = 97;
			}
			thisok = Status;
			return thisok;
		}

		/// <summary>
		/// Unlike the other commands it does not wait: it returns the Status left by the previous
		/// command at once. Completion shows through ProcessResultAreaScan(true), PositionReached,
		/// IsBusy or _WaitDone.
		/// </summary>
		public int _Area(float HLow, float VLow, float HUpp, float VUpp, float HStep, float VStep, int speed, IScanDevice scandevice)
		{
			int thisok;
			lock (m_GonioData)
			{
				DoneReset("_Area");
				m_GonioData.H = HLow;
				m_GonioData.V = VLow;
				m_GonioData.ToH = HUpp;
				m_GonioData.StepH = HStep;
				m_GonioData.ToV = VUpp;
				m_GonioData.StepV = VStep;
				m_GonioData.vertical = false;
				m_GonioData.Speed = speed;
				m_GonioData.Command = GonioData.GOHcommandType.AreaScan;
				m_GonioData.ScanDevice = scandevice;
				Monitor.Pulse(m_GonioData);
			}
			thisok = Status;
			return thisok;
		}

		public int _TimeScan(float Start, float periodTime, int periodCount, float Step, IScanDevice scandevice)
		{
			int thisok;
			lock (m_GonioData)
			{
				DoneReset("_TimeScan");
				m_GonioData.H = Start;
				m_GonioData.V = 0.0f;
				m_GonioData.ToH = periodTime;
				m_GonioData.StepH = Step;
				m_GonioData.vertical = false;
				m_GonioData.Speed = 0;
				m_GonioData.Count = periodCount;
				m_GonioData.Command = GonioData.GOHcommandType.TimeScan;
				m_GonioData.ScanDevice = scandevice;
				Monitor.Pulse(m_GonioData);
			}
			if (!_m_WaitDone(waitlong))
			{
				Status = 97;
			}
			thisok = Status;
			return thisok;
		}

		public int _Test()
		{
			int thisok;
			lock (m_GonioData)
			{
				DoneReset("_Test");
				m_GonioData.Command = GonioData.GOHcommandType.Test;
				Monitor.Pulse(m_GonioData);
			}
			if (!_m_WaitDone(waitlong))
			{
				Status = 97;
			}
			thisok = Status;
			return thisok;
		}

		public int _ScanTest()
		{
			int thisok;
			lock (m_GonioData)
			{
				DoneReset("_ScanTest");
				m_GonioData.Command = GonioData.GOHcommandType.ScanTest;
				Monitor.Pulse(m_GonioData);
			}
			if (!_m_WaitDone(waitlong))
			{
				Status = 97;
			}
			thisok = Status;
			return thisok;
		}

		public int _StartMoving(bool vertical, int speed)
		{
			int thisok;
			lock (m_GonioData)
			{
				DoneReset("_StartMoving");
				m_GonioData.vertical = vertical;
				m_GonioData.Speed = speed;
				m_GonioData.Command = GonioData.GOHcommandType.StartMoving;
				Monitor.Pulse(m_GonioData);
			}
			if (!_m_WaitDone(waitlong))
			{
				Status = 97;
			}
			thisok = Status;
            return thisok;
		}

		public int _StopMoving()
		{
			int thisok;
			lock (m_GonioData)
			{
				DoneReset("_StopMoving");
				m_GonioData.Command = GonioData.GOHcommandType.StopMoving;
				Monitor.Pulse(m_GonioData);
			}
			if (!_m_WaitDone(waitlong))
			{
				Status = 97;
			}
			thisok = Status;
            return thisok;
		}

		public bool _GetScanBounds(out float xlow, out float ylow, out float xupp, out float yupp, out float xstep, out float ystep, out bool istimescan)
		{
			xlow = ylow = xupp = yupp = xstep = ystep = 0;
			istimescan = false;
			return m_ControlUnit != null && m_ControlUnit._GetScanBounds(out xlow, out ylow, out xupp, out yupp, out xstep, out ystep, out istimescan);
		}

		public Result _GetElist()
		{
			return m_ControlUnit._GetElist();
		}

		public int LampMuxCount
		{
			get
			{
				return m_ControlUnit?.LampMuxCount ?? 0;
			}
		}

		public void _SetLampMux(bool[] lampmux, bool[] unitmask)
		{
			m_ControlUnit?._SetLampMux(lampmux, unitmask);
		}

		public void _SetRelays(bool[] relays)
		{
			m_ControlUnit?._SetRelays(relays);
		}

		public void _SetRelay(int irelay, bool relayvalue)
		{
			m_ControlUnit?._SetRelay(irelay, relayvalue);
		}

		public void _ToggleRelay(int irelay)
		{
			m_ControlUnit?._ToggleRelay(irelay);
		}

		/// <summary>
		/// Calls the control unit directly, so it works while the worker is busy with a command.
		/// </summary>
		public void _ImmediateStop()
		{
			m_ControlUnit?._Stop();
		}

		public void _StartStopPositionTimer(bool startstop)
		{
			if (_showPositionTimer != null)
			{
				if (startstop)
				{
					_showPositionTimer.Start();
				}
				else
				{
					_showPositionTimer.Stop();
				}
			}
		}

		/// <summary>
		/// Runs the stable-position read on the caller's thread and marks the goniometer busy for
		/// that time.
		/// </summary>
		public void _ReadPosition()
		{
			DoneReset("_ReadPosition");
			_m_ReadStablePosition();
			DoneSet("_ReadPosition");
		}

		/// <summary>
		/// Sets abort first so a running control-unit operation is asked to stop. The worker checks
		/// Close before the abort check, so it is still obeyed. While the local abort flag is set
		/// each wait returns at once, so the loop keeps posting Close until the worker clears
		/// m_ThreadRunning.
		/// </summary>
		public override void _Close()
		{
			Log.Info("Set Gonio Abort for closing");
			_SetAbort(true);
			while (m_ThreadRunning)
			{
				lock (m_GonioData)
				{
					DoneReset("_Close");
					m_GonioData.Command = GonioData.GOHcommandType.Close;
					Monitor.Pulse(m_GonioData);
				}
				_m_WaitDone(waitshort);
			}
            m_ControlUnit?._Close();
            m_PhotometerUnit?._Close();
		}


		private void DoneReset(string text)
		{
			m_Done.Reset();
		}

		private void DoneSet(string text)
		{
			m_Done.Set();
		}

        private void _m_GonioThread()
        {
			m_ThreadRunning = true;
			m_DoReadPosition = true;
			if (0 < _showPositionsPerSecond)
			{
				// Interval in milliseconds; for example 4 positions per second gives 250 ms.
				_showPositionTimer = new System.Timers.Timer(1000.0 / _showPositionsPerSecond);
				_showPositionTimer.Elapsed += _m_ShowPosition;
            }
            else
			{
				_showPositionTimer = null;
			}
			m_DeviceOK = true;
            Log.Info("Goniometer Thread running ...");
            bool commandDone = true;    // the start is reported like a finished command
            while (true)
			{
                try
                {
	                GonioData.GOHcommandType command;
	                float H, V, StepH, ToH, StepV, ToV, X, Y, Z;
	                int Index, Range, Speed, Count;
	                bool vertical;
	                IScanDevice scandevice;

	                lock (m_GonioData)
	                {
		                // A finished command is reported only here, under the lock right before the
		                // wait, so a caller's next Pulse cannot come before the worker waits for it.
		                if (commandDone) { commandDone = false; DoneSet("Gonio Thread Command done"); }
		                // Resetting the command before waiting means a wake without a new command
		                // only reports the position.
		                m_GonioData.Command = GonioData.GOHcommandType.GetActualPosition;
		                Monitor.Wait(m_GonioData);
		                command = m_GonioData.Command;
		                H = m_GonioData.H;
		                V = m_GonioData.V;
		                StepH = m_GonioData.StepH;
		                ToH = m_GonioData.ToH;
		                StepV = m_GonioData.StepV;
		                ToV = m_GonioData.ToV;
		                X = m_GonioData.X;
		                Y = m_GonioData.Y;
		                Z = m_GonioData.Z;
		                Index = m_GonioData.Index;
		                Range = m_GonioData.Range;
		                Speed = m_GonioData.Speed;
		                Count = m_GonioData.Count;
		                vertical = m_GonioData.vertical;
		                scandevice = m_GonioData.ScanDevice;
					}
					// Handled before the abort check so closing works while an abort is pending.
					if (command == GonioData.GOHcommandType.Close)
					{
						m_ThreadRunning = false;
						if (PositionReached != null)
						{
							PositionReached();
						}
						DoneSet("Close Gonio Thread");
						break;
					}
					if (!_ResetLocalAbort())
					{
						continue;
					}
					// During a command the timer reports positions and m_DoReadPosition is false,
					// so _m_ShowPosition calls _ActualXYM instead of _ReadXYM.
					if (_showPositionTimer != null)
					{
						_showPositionTimer.Start();
					}
					m_DoReadPosition = false;
					switch (command)
					{
						case GonioData.GOHcommandType.GotoCGHV:
							m_Status = m_ControlUnit._GoTo(H, V);
							if (ShowMessage != null)
							{
								if (m_ThreadRunning)
								{
									ShowMessage(m_Status);
								}
							}
							break;
						case GonioData.GOHcommandType.SingleScan:
							m_Status = m_ControlUnit._Scan(H, V, ToH, StepH, vertical, Speed, scandevice);
							if (ShowMessage != null)
							{
								if (m_ThreadRunning)
								{
									ShowMessage(m_Status);
								}
							}
							break;
						case GonioData.GOHcommandType.AreaScan:
							float Hlow;
							float Hupp;
							// H and ToH are ordered so the first row runs from low to high H.
							if (H < ToH)
							{
								Hlow = H;
								Hupp = ToH;
							}
							else
							{
								Hlow = ToH;
								Hupp = H;
							}
							var lowV = V;
							var upperV = ToV;
							var stepH = System.Math.Abs(StepH);
							var stepV = System.Math.Abs(StepV);
							// Row count is |ToV - V| / step rounded down after adding about 2/3.
							// For V 0 to 10 with step 4: 2.5 + 0.667 = 3.167, so 3 rows at 0, 4
							// and 8, and the closing row below scans 10.
							var nV_f = (System.Math.Abs(upperV - lowV) / stepV);
							nV_f += 0.6666666f;
							int nV = (int)System.Math.Floor(nV_f);
							// The V step takes the sign of the direction, so scanning downwards
							// also works.
							if (upperV < lowV)
							{
								stepV = -stepV;
							}
							var Vcurrent = lowV;
							Status = 1; // success
							int cV = 0;
							while ((Status == 1) && (cV < nV)) // success and ...
							{
								cV++;
								Status = m_ControlUnit._Scan(Hlow, Vcurrent, Hupp, stepH, false, Speed, scandevice);
								if (ProcessResultAreaScan != null)
								{
									ProcessResultAreaScan(false);
								}
								ShowMessage?.Invoke(Status);
								_m_ShowPosition(null, null);
								// Swapping the ends and negating the step makes the next row run
								// back the other way.
								float temp = Hlow;
								Hlow = Hupp;
								Hupp = temp;
								stepH = -stepH;
								Vcurrent += stepV;
							}
							// The closing row lies at exactly ToV, so the upper edge is scanned
							// even when it is not a whole number of steps from V;
							// ProcessResultAreaScan(true) marks it as the last.
							if (Status == 1) // success
							{
								Vcurrent = upperV;
								Status = m_ControlUnit._Scan(Hlow, Vcurrent, Hupp, stepH, false, Speed, scandevice);
								if (ProcessResultAreaScan != null)
                                {
                                    ProcessResultAreaScan(true);
                                }
                                ShowMessage?.Invoke(Status);
							}
							break;
						case GonioData.GOHcommandType.TimeScan:
							Status = m_ControlUnit._TimeScan(H, ToH, Count, StepH, scandevice);
							ShowMessage?.Invoke(Status);
							break;
						case GonioData.GOHcommandType.ScanTest:
							Status = m_ControlUnit._SpeedTest();
							ShowMessage?.Invoke(Status);
							break;
						case GonioData.GOHcommandType.Test:
							Status = m_ControlUnit._ReadFast(10000);
							break;
						case GonioData.GOHcommandType.StartMoving:
							Status = m_ControlUnit._StartMoving(vertical, Speed);
							break;
						case GonioData.GOHcommandType.StopMoving:
							Status = m_ControlUnit._StopMoving();
							// After a successful stop the returned status comes from the
							// stable-position read, so a failed read turns it into -2 or -3.
							if (Status == 1)
							{
								Status = _m_ReadStablePosition();
							}
							break;
						case GonioData.GOHcommandType.GetActualPosition:
							break;
						default:
							break;
					}
					// Every command ends the same way: timer stopped, a fresh _ReadXYM read
					// reported, PositionReached raised, and commandDone set so m_Done is signalled
					// at the top of the next loop under the lock.
					if (_showPositionTimer != null)
					{
						_showPositionTimer.Stop();
					}
					m_DoReadPosition = true;
					_m_ShowPosition(null, null);
					PositionReached?.Invoke();
					commandDone = true;
                }
                catch (Exception e)
                {
                    // The exception is logged and rethrown, so it ends the worker thread.
                    Log.Error("Absturz in Thread Goniometer mit Message: " + e.Message + "\n" + e.StackTrace);
                    throw;
                }
            }
        }

        public bool _WaitDone(int milliseconds)
        {
            return _m_WaitDone(milliseconds);
        }
              
		/// <summary>
		/// Waits in 10 ms slices, checking the local abort flag before each and pumping Windows
		/// Forms messages between them so a UI thread stays responsive. Returns true when done,
		/// false on abort or after the budget runs out; 5000 ms gives at most 500 slices.
		/// </summary>
		private bool _m_WaitDone(int milliseconds)
		{
			if (!m_Done.WaitOne(0))
			{
				while (0 < milliseconds)
				{
					if (_DoAbort())
					{
						return false;
					}
					if (m_Done.WaitOne(MaxLoopCount))
					{
						return true;
					}
					milliseconds -= MaxLoopCount;
					Application.DoEvents();
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads until two successful reads in a row differ by less than 0.005 in both X and Y,
		/// with 100 ms between reads and at most 11 reads. m_LastResult is cleared first so the
		/// first read never counts as stable; a failed read leaves the last good one for
		/// comparison. If the reads run out, the last read's status is returned, 1 included.
		/// Returns 1 at once when another read is active.
		/// </summary>
		private int _m_ReadStablePosition()
		{
			int status1 = 1;
			if (!m_ShowPositionActive)
			{
				m_ShowPositionActive = true;

				m_LastResult = null;
				// 0 is kept only when there is no control unit; -2 below means the read gave no
				// ResultPoint and -3 a result whose status was not 1.
				status1 = 0;
				if (m_ControlUnit != null)
				{
					int repeat = 0;
					while (true)
					{
						repeat++;
						var result1 = m_ControlUnit._ReadXYM() as ResultPoint;
						if (result1 != null)
						{
							status1 = result1.Status;
							if (status1 == 1) // this means success
							{
								if ((m_LastResult != null) && (System.Math.Abs(result1.X - m_LastResult.X) < 0.005F) && (System.Math.Abs(result1.Y - m_LastResult.Y) < 0.005F))
								{
									m_LastResult = result1;
									break;
								}
								m_LastResult = result1;
							}
							else
							{
								status1 = -3;
							}
						}
						else
						{
							status1 = -2;
						}
						if (MaxLoopCount < repeat)
						{
							break;
						}
						System.Threading.Thread.Sleep(100);
					}
				}
				// PositionChanged fires only for status 1; other outcomes are logged as warnings.
				if (status1 == 1)
				{
					PositionChanged?.Invoke(m_LastResult);
				}
				else
				{
					Log.Warn($"Goniometer.ReadPosition status={status1}");
				}
				m_ShowPositionActive = false;
			}
			return status1;
		}

		/// <summary>
		/// Handler for the timer's Elapsed event, also called directly by the worker. Skips when a
		/// read is already active, needs a control unit, and raises ShowPosition only for results
		/// with status 1.
		/// </summary>
		protected void _m_ShowPosition(Object state, System.Timers.ElapsedEventArgs e)
		{
			if (m_ShowPositionActive)
			{
				return;
			}
			m_ShowPositionActive = true;
			if (m_DoReadPosition)
			{
				m_LastResult = m_ControlUnit._ReadXYM() as ResultPoint;
			}
			else
			{
				m_LastResult = m_ControlUnit._ActualXYM() as ResultPoint;
			}
			if ((m_LastResult != null) && (m_LastResult.Status == 1))
			{
                ShowPosition?.Invoke(m_LastResult);
            }
            m_ShowPositionActive = false;
        }

		private void ControlUnitOnShowPosition(Result result)
		{
			ShowPosition?.Invoke(result);
		}
    }
}
