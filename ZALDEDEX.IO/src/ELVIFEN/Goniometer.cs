/*
 * Drives a two-axis goniometer from a GoniometerUnit, which reports both angles, and a
 * ControlUnit, which takes motor command bytes and reports switch and power status. The Connection
 * string names both units, and Connect re-raises their connection and data events as this object's
 * own. Setting Type loads the model's encoder, decimal places, speed thresholds and end-switch
 * limits from GoniDefs. DoMoveTo polls in a loop: it reads the angles, corrects encoder
 * wrap-around, picks a speed level per axis from the remaining distance and writes it to the
 * control unit. The final axis state is kept for the next move's wrap decision.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace ZALDEDEX.IO.ELVIFEN
{
	/// <summary>
	/// The ELVIFEN Goniometer.
	/// Provides the methods and properties to control the ELVIFEN Goniometer.
	/// The Goniometer is connected to a control unit and a goniometer unit via GPIB.  
	/// </summary>
	public class Goniometer: IGoniometer, IComponent
	{
		/// <summary>
		/// Each member is a key into GoniDefs. The Type setter indexes that dictionary, so any new
		/// member needs an entry there or the setter throws KeyNotFoundException.
		/// </summary>
		public enum GoniType: short
		{
			GOH1200 = 5,
			GOH1300 = 7,
			GOH1400 = 9,
			GOH1660 = 11,
			GODS1600 = 50,
			GOV1920 = 110,
			GOFI2000= 200
		}

		/// <summary>
		/// Response. 
		/// </summary>

		public class Response: ZALDEDEX.IO.Response
		{
			private readonly Goniometer goniometer;

			public Response(Goniometer goniometer)
			{
				this.goniometer = goniometer;
		    }

		    /// <summary>
		    /// Reads GUnit's most recent data each time it is accessed, so the value changes as
		    /// GUnit takes new readings and is not a snapshot.
		    /// </summary>
		    public float Angle1 => ((GoniometerUnit.Data)goniometer.GUnit.LastDataGeneric).Angle1;
		    public float Angle2 => ((GoniometerUnit.Data)goniometer.GUnit.LastDataGeneric).Angle2;
        }


		/// <summary>
		/// Thrown by the angle correction when a reading between 180 and 200 cannot be placed on
		/// either side of the wrap point.
		/// </summary>
		public class InUndefinedPositionException: IOException
		{
			public InUndefinedPositionException(string message)
				: base(message)
			{
			}
		}

		#region public Exceptions

		/// <summary>
		/// Carries the status that failed the check in DoMoveTo, so callers can see which switch or
		/// power flag caused the stop.
		/// </summary>
		public class InvalidStatusException: IOException
		{
			public readonly ControlUnit.Data Status;

			public InvalidStatusException(ControlUnit.Data status)
				: base(string.Format("Invalid Gonio status [{0}]", status))
			{
				this.Status = status;
			}
		}

		#endregion

		#region private static readonly fields

		/// <summary>
		/// Status is read only after both axes have gone longer than this since their last
		/// direction change.
		/// </summary>
		private const int RelaySwitchTimeForEndswitch = 15; // [ms]

        #endregion

        private Goniometer.GoniType mType;
		private float[][] m_EndSwitch;
		/// <summary>
		/// The axis state left by the previous successful move. The next move needs it to resolve
		/// readings between 180 and 200.
		/// </summary>
		private MoveData[] m_LastMove;
		/// <summary>
		/// One ascending array of distance thresholds per axis. Index k is the distance above which
		/// speed level k + 1 is exceeded.
		/// </summary>
		private readonly float[][] m_SpeedAngleDiff = new float[2][];

        public Goniometer(Goniometer.GoniType goniometerType)
		{
			this.Type = goniometerType;
		}

        public string Manufacturer => "ELVIFEN Berlin";

        public string Model => Type.ToString();

        public string Version { get; }

        public string SerialNumber { get; }

        public string Connection
        {
            get
            {
                if (GUnit == null || CUnit == null)
                    return string.Empty;
                else
                    return GUnit.Connection + " " + CUnit.Connection;
            }
            set
            {
                if (ConnectionState != ConnectionState.Disconnected)
                    throw new IOException("Cannot set the ConnectionString unless the goniometer is disconnected");
                else
                {
                    // Needs exactly two whitespace-separated tokens: the first is the goniometer
                    // unit and the second is the control unit. New unit objects replace the old
                    // ones, so Connect must be called afterwards to subscribe to them.
                    string[] split = WhiteSpace.Split(value.Trim());
                    if (split.Length == 2)
                    {
                        GUnit = new GoniometerUnit { Connection = split[0] };
                        CUnit = new ControlUnit { Connection = split[1] };
                    }
                    else
                        throw new ArgumentException("Invalid ConnectionString");
                }
            }
        }

        public ConnectionState ConnectionState
        {
            get
            {
                // Both units Connected gives Connected, and both Disconnected gives Disconnected.
                // Otherwise either unit Connecting gives Connecting. Any remaining mix, such as
                // one Connected and one Disconnected, reports Disconnecting.
                if (null == GUnit || null == CUnit)
                    return ConnectionState.Disconnected;
                else if (CUnit.ConnectionState == ConnectionState.Connected &&
                         GUnit.ConnectionState == ConnectionState.Connected)
                    return ConnectionState.Connected;
                else if (CUnit.ConnectionState == ConnectionState.Disconnected &&
                         GUnit.ConnectionState == ConnectionState.Disconnected)
                    return ConnectionState.Disconnected;
                else if (CUnit.ConnectionState == ConnectionState.Connecting ||
                         GUnit.ConnectionState == ConnectionState.Connecting)
                    return ConnectionState.Connecting;
                else
                    return ConnectionState.Disconnecting;
            }
        }

        public void Connect()
        {
            // Connection must be set first, otherwise CUnit is null and this throws
            // NullReferenceException. Handlers are attached before each unit connects, so state
            // changes during connection are forwarded. The control unit connects first.
            CUnit.ConnectionStateChanged += UnitsConnectionStateChangedHandler;
            CUnit.GetDataDone += UnitsReadDoneHandler;
            CUnit.Connect();
            GUnit.ConnectionStateChanged += UnitsConnectionStateChangedHandler;
            GUnit.GetDataDone += UnitsReadDoneHandler;
            GUnit.Connect();
        }

        public void Connect(string source)
        {
            Connection = source;
            Connect();
        }

        public void Disconnect()
        {
            // Handlers are detached before disconnecting, so the disconnect itself raises no
            // events on this object.
            CUnit.ConnectionStateChanged -= UnitsConnectionStateChangedHandler;
            CUnit.GetDataDone -= UnitsReadDoneHandler;
            GUnit.ConnectionStateChanged -= UnitsConnectionStateChangedHandler;
            GUnit.GetDataDone -= UnitsReadDoneHandler;
            GUnit?.Disconnect();
            CUnit?.Disconnect();
        }

        public event EventHandler ConnectionStateChanged;

        public void Connect(string GoniometerUnitUri, string ControlUnitUri)
        {
            Connection = GoniometerUnitUri + " " + ControlUnitUri;
            try
            {
                Connect();
            }
            catch (Exception)
            {
                // Undoes a partial connection, such as a control unit that connected before the
                // goniometer unit failed, then rethrows the original exception.
                if (GUnit.ConnectionState == ConnectionState.Connected) GUnit.Disconnect();
                if (CUnit.ConnectionState == ConnectionState.Connected) CUnit.Disconnect();
                throw;
            }
        }

        public void Initialize()
        {
            
        }

        public bool DataAvailable => ConnectionState == ConnectionState.Connected;

        public ZALDEDEX.IO.Response GetDataGeneric()
        {
            throw new NotImplementedException();
        }

        public ZALDEDEX.IO.Response LastDataGeneric { get; private set; }

        public event EventHandler GetDataDone;

        public int GetDataDoneEventMinDelay { get; set; }

        /// <summary>
        /// Taken from the model entry in GoniDefs, so it follows Type.
        /// </summary>
        public CoordinateSystems PlaneSystem => GoniDefs[this.Type].PlaneSystemId;

        public bool MoveTo(float A1, float A2, int attemptsA1 = 2, int attemptsA2 = 2)
        {
            // All speed limits are 0, meaning the highest level, and the axes are not stopped on
            // arrival.
            return this.MoveTo(A1, A2, attemptsA1, attemptsA2, 0, 0, false, false);
        }

        public async Task<bool> MoveToAsync(float A1, float A2, CancellationTokenSource tokenSource, int attemptsA1 = 2, int attemptsA2 = 2, int maxSpeed1 = 0, int maxSpeed2 = 0, bool stopA1 = false, bool stopA2 = false)
        {
            var ct = tokenSource.Token;
            // DoMoveTo runs on a thread-pool thread. If the token is cancelled before the task
            // starts, awaiting throws TaskCanceledException. If it is cancelled during the move,
            // the loop breaks and the result is returned instead.
            return await Task.Run(
                () => DoMoveTo(A1, A2, attemptsA1, attemptsA2, maxSpeed1, maxSpeed2, stopA1, stopA2, true, ct), ct);
        }

		public bool MoveTo(float A1, float A2, int attemptsA1, int attemptsA2, int maxSpeed1 = 0, int maxSpeed2 = 0, bool stopA1 = false, bool stopA2 = false)
		{
			return DoMoveTo(A1, A2, attemptsA1, attemptsA2, maxSpeed1, maxSpeed2, stopA1, stopA2, false, default(CancellationToken));
		}

		private void UnitsConnectionStateChangedHandler(object sender, EventArgs e)
		{
            // Re-raises with this goniometer as the sender, so subscribers never see the
            // individual units.
            ConnectionStateChanged?.Invoke(this, e);
		}

		private void UnitsReadDoneHandler(object sender, EventArgs e)
		{
            GetDataDone?.Invoke(this, e);
		}

        private struct GoniParams
	    {
		    public readonly CoordinateSystems PlaneSystemId;
		    public readonly AngularEncoder AngularEncoder; 
		    public readonly byte AngularEncoderDecimalPlaces;
		    public readonly bool SimultaneousMovement;
		    public readonly bool Relays;
		    /// <summary>
		    /// Indexed [axis][threshold]. Its length sets the number of speed levels for that axis,
		    /// one more than the threshold count.
		    /// </summary>
		    public readonly float[][] DefaultAngleDiffs;
		    /// <summary>
		    /// Indexed [axis][0 = minimum, 1 = maximum], in degrees.
		    /// </summary>
		    public readonly float[][] DefaultEndSwitches;

		    public GoniParams(CoordinateSystems PlaneSystemId, AngularEncoder AngularTransmitter, byte AngularTransmitterDecimalPlaces, bool SimultaneousMovement, bool Relays, float[] angle1Diffs, float[] angle2Diffs, float min1, float max1, float min2, float max2)
		    {
			    this.PlaneSystemId = PlaneSystemId;
			    this.AngularEncoder = AngularTransmitter;
			    this.AngularEncoderDecimalPlaces = AngularTransmitterDecimalPlaces;
			    this.SimultaneousMovement = SimultaneousMovement;
			    this.Relays = Relays;
			    this.DefaultAngleDiffs = new[] { angle1Diffs, angle2Diffs };
			    this.DefaultEndSwitches = new[] { new[] { min1, max1 }, new[] { min2, max2 } };
		    }
	    }

		/// <summary>
		/// Direction is -1, 0 or +1. Speed is stored signed as Direction times level.
		/// AngleCorrection is -1 while undecided, 0 to keep readings above 180, and 1 to subtract
		/// 360.
		/// </summary>
		private struct MoveData
	    {
		    public float Target;
		    public float Current;
		    public int Attempt;
		    public bool TargetReached;
		    public int Speed;
		    public int Direction;
		    public DateTime LastDirectionChange;
		    public int AngleCorrection;

		    public MoveData(float targetAngle) 
		    {
			    Target = targetAngle;
			    Current = 0;
			    Attempt = 0;
			    Speed = 0;
			    Direction = 0;
			    LastDirectionChange = DateTime.MinValue;
			    AngleCorrection = -1;
			    TargetReached = false;
		    }
	    }

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly Regex WhiteSpace = new Regex(@"\s+");

		/// <summary>
		/// GOV1920 has only two thresholds per axis, so its speed levels stop at 3, while the other
		/// models reach 7.
		/// </summary>
		private static readonly Dictionary<Goniometer.GoniType, Goniometer.GoniParams> GoniDefs = new Dictionary<Goniometer.GoniType, Goniometer.GoniParams> 
		{
			{
				Goniometer.GoniType.GOH1200,
				new Goniometer.GoniParams(CoordinateSystems.AAlpha, AngularEncoder.A17p360m0, 2, true, true, new [] { 0.08f, 1.4f, 2.49f, 3.5f, 5f, 7f }, new []{ 0.15f, 0.4f, 1.8f, 3.5f, 5.5f, 7f }, -175f, 175f, -92f, 92f)
			},
			{
				Goniometer.GoniType.GOH1300,
				new Goniometer.GoniParams(CoordinateSystems.AAlpha, AngularEncoder.A17pm180, 2, true, true, new [] { 0.08f, 0.5f, 1.5f, 3.5f, 5f, 7f }, new []{ 0.05f, 0.4f, 0.8f, 1.5f, 2.5f, 3f }, -190f, 190f, -92f, 92f)
			},
			{
				Goniometer.GoniType.GOH1400,
				new Goniometer.GoniParams(CoordinateSystems.AAlpha, AngularEncoder.A17pm180, 2, true, true, new [] { 0.2f, 0.9f, 4.5f, 8f, 11f, 14f }, new []{ 0.05f, 0.15f, 0.8f, 1.4f, 2.4f, 3f }, -190f, 195f, -92f, 92f)
			},
			{
				Goniometer.GoniType.GOH1660,
				new Goniometer.GoniParams(CoordinateSystems.AAlpha, AngularEncoder.A17pm288, 2, true, true, new [] { 0.05f, 1f, 5f, 10f, 12f, 15f }, new []{ 0.1f, 0.2f, 0.5f, 1f, 2.5f, 5f }, -100f, 280f, -100f, 100f)
			},
			{
				Goniometer.GoniType.GODS1600,
				new Goniometer.GoniParams(CoordinateSystems.CGamma, AngularEncoder.A17p360m0, 1, true, true, new [] { 0.3f, 3f, 7.5f, 9f, 12f, 15f }, new []{ 0.6f, 2.5f, 3.5f, 4f, 4.5f, 5f }, 0, 360f, -2f, 182f)
			},
			{
				Goniometer.GoniType.GOV1920,
				new Goniometer.GoniParams(CoordinateSystems.CGamma, AngularEncoder.A17p360m0, 2, false, false, new [] { 1f, 5f }, new []{ 0.7f, 3f }, -190f, 190f, -190f, 190f)
			},
			{
				Goniometer.GoniType.GOFI2000,
				new Goniometer.GoniParams(CoordinateSystems.CGamma, AngularEncoder.A17p360m0, 2, true, true, new [] { 0.3f, 3f, 7.5f, 9f, 12f, 15f }, new []{ 0.6f, 2.5f, 3.5f, 4f, 4.5f, 5f }, 0f, 360f, -92f, 272f)
			}
		};	

        /// <summary>
        /// Each array is indexed by axis. For an axis, the speed byte is SpeedBaseByte (negative
        /// direction) or SpeedBaseByte + 8 (positive direction), minus the level. For example, axis
        /// 0 moving positive at level 3 writes 31 - 3 = 28.
        /// </summary>
        private static readonly byte[] StartMotorByte = { 3, 35 };
		private static readonly byte[] StopMotorByte = { 0, 32 };
		private static readonly byte[] SpeedBaseByte = { 23, 55 };
	

		public float[][] SpeedAngleDiff
		{
			get
			{
				return this.m_SpeedAngleDiff;
			}
			set
			{
				// The setter keeps the caller's inner arrays by reference, so later changes to
				// them affect moves. The lengths must match the model defaults, because DoMoveTo
				// derives the speed range from them.
				if (value.Length != 2)
					throw new ArgumentException("SpeedAngleDiffs must be 2 dimensional");
				if (value[0].Length != GoniDefs[this.Type].DefaultAngleDiffs[0].Length
				    || value[1].Length != GoniDefs[this.Type].DefaultAngleDiffs[1].Length)
					throw new ArgumentException("Invalid length of SpeedDiff array");
				this.m_SpeedAngleDiff[0] = value[0];
				this.m_SpeedAngleDiff[1] = value[1];
			}
		}

	    public AngularEncoder AngularEncoder { get; set; }

        public byte ATDecimalPlaces { get; set; }

		public Goniometer.GoniType Type 
		{
			get { return mType; }
			set
			{
				// Refuses to change the model while either existing unit is not fully
				// disconnected.
				if ((GUnit != null && GUnit.ConnectionState != ConnectionState.Disconnected)
					|| (CUnit != null && CUnit.ConnectionState != ConnectionState.Disconnected))
					throw new InvalidOperationException("Type of goniometer cannot be changed until fully disconnected");

				this.mType = value;
				this.AngularEncoder = GoniDefs[value].AngularEncoder;
				ATDecimalPlaces = GoniDefs[value].AngularEncoderDecimalPlaces;
				// The defaults are cloned so that edits made through SpeedAngleDiff never change
				// GoniDefs.
				this.m_SpeedAngleDiff[0] = (float[])GoniDefs[value].DefaultAngleDiffs[0].Clone();
				this.m_SpeedAngleDiff[1] = (float[])GoniDefs[value].DefaultAngleDiffs[1].Clone();
				this.EndSwitch = GoniDefs[value].DefaultEndSwitches;
			}
		}

		public ControlUnit CUnit { get; protected set; }

		public GoniometerUnit GUnit { get; protected set; }

		public float[][] EndSwitch
		{
			get
			{
				return this.m_EndSwitch;
			}
			set
			{
				if (value.Length != 2 || value[0].Length != 2 || value[1].Length != 2)
					throw new ArgumentException("EndSwitch array must be [2][2]");
				for (int i = 0; i < 2; i++)
				{
					// Each axis needs min < max, both within -360 to 360. The values are copied
					// into new arrays, so the caller's array can change later without effect.
					if (value[i][0] >= value[i][1] || value[i][0] < -360 || value[i][1] > 360)
						throw new ArgumentOutOfRangeException("Min(≥-360) must be smaller than Max(≤360)");
				}
				this.m_EndSwitch = new float[][] { new[] { value[0][0], value[0][1] }, new[] { value[1][0], value[1][1] } };
			}
		}

		protected bool DoMoveTo(float A1, float A2, int attemptsA1, int attemptsA2, int maxSpeed1, int maxSpeed2,
			bool stopA1,
			bool stopA2, bool isAsync, CancellationToken ct)
		{
			// Targets are rounded to encoder precision, because hitPosition later compares
			// readings to them with exact equality.
			A1 = (float)Math.Round(A1, ATDecimalPlaces);
			A2 = (float)Math.Round(A2, ATDecimalPlaces);
			Log.Debug(string.Format("MoveTo({0}, {1}, {2}, {3}, {4}, {5},{6}, {7})", A1, A2, attemptsA1, attemptsA2, maxSpeed1, maxSpeed2, stopA1, stopA2));
			if (A1 < EndSwitch[0][0] || A1 > EndSwitch[0][1] || A2 < EndSwitch[1][0] || A2 > EndSwitch[1][1])
				throw new ArgumentOutOfRangeException("Target angle outside range of this goniometer");

			// Check ranges
			if (maxSpeed1 <= 0 || maxSpeed1 > m_SpeedAngleDiff[0].Length)
				maxSpeed1 = m_SpeedAngleDiff[0].Length + 1;
			if (maxSpeed2 <= 0 || maxSpeed2 > m_SpeedAngleDiff[1].Length)
				maxSpeed2 = m_SpeedAngleDiff[1].Length + 1;
			int[] maxSpeed = { maxSpeed1, maxSpeed2 };
			int[] attempt = { attemptsA1, attemptsA2 };
			bool[] stopAt0 = { stopA1, stopA2 };

			int retvalSum = 0; // Sum of readings per movement
			DateTime start = DateTime.Now; // Duration of movement

			MoveData[] curr = null; // Structure with all information about plane movement, used for calculations (current)
			MoveData[] last = m_LastMove; // same - src from last movement (requires for positions 180°/-180°)

			// ----- closure to to internal calculations -----------------------
			void DoSetSpeed(int axis)
			{
				// The speed level is the number of thresholds that the rounded distance exceeds
				// plus one, capped at maxSpeed. With thresholds {0.08, 1.4, 2.49, 3.5, 5, 7} and
				// no cap, a distance of 3.0 passes three thresholds and gives level 4, a distance
				// of 0.05 gives level 1, and a distance of 10 gives level 7. Level 0 only occurs
				// when the distance rounds to zero.
				float diff = (float)Math.Round(Math.Abs(curr[axis].Current - curr[axis].Target), ATDecimalPlaces);
				int speed = 0;
				if (diff != 0)
				{
					//=== Determine new Direction ===
					int newDirection = curr[axis].Current > curr[axis].Target ? -1 : 1; 
					// if current direction isn't the new direction ...
					if (newDirection != curr[axis].Direction)
					{
						// ... init the relay switch ...
						curr[axis].LastDirectionChange = DateTime.Now;
						// A reversal while the axis is moving only logs. The direction still
						// flips, and only the speed byte below, with the new sign, is written.
						if (curr[axis].Direction != 0)
						{
							//... Cannot switch relays with gonio moving => STOP!
							Log.Warn("Goniometer moved too far - STOP");
						}
						else
						{
							// initial speed -> switch and start
							CUnit.Write((byte)(newDirection < 0 ? SpeedBaseByte[axis] : (SpeedBaseByte[axis]+8)));
							Log.Debug(string.Format("Start Motor plane {0}", axis));
							CUnit.Write(StartMotorByte[axis]);
							System.Threading.Thread.Sleep(4);
						}
						//=== new Direction is set!
						curr[axis].Direction = newDirection;
					}
					//=== Determine Speed between inverval thresholds 0 and maxSpeed ===
					// the more the discrepancy to the target, the faster the movement
					// maxSpeed limits the movement speed, but is still limited by physical maximum
					while (speed < maxSpeed[axis] - 1 && diff > m_SpeedAngleDiff[axis][speed])
						speed++;
					speed++;
				}
				// === store and set new Speed, if new speed
				if (curr[axis].Direction * speed != curr[axis].Speed)
				{
					Log.Debug(string.Format("SetSpeed Plane={0} maxSpeed={1} speed={2}", axis, maxSpeed[axis], speed));
					CUnit.Write((byte)(curr[axis].Direction < 0 ? SpeedBaseByte[axis] - speed : (SpeedBaseByte[axis] + 8) - speed));
					// Stopping resets Direction to 0, so the next movement of this axis sends the
					// start sequence again. Without stopAt0, the axis keeps its direction and only
					// receives the zero-speed byte.
					if (speed == 0 && stopAt0[axis])
					{
						Log.Debug(string.Format("Stop Motor plane {0}", axis));
						CUnit.Write(StopMotorByte[axis]);
						curr[axis].Direction = 0;
					}
					curr[axis].Speed = curr[axis].Direction * speed;
				}
				curr[axis].TargetReached = speed == 0; // store the target reached signal for further calculations
			}

			// ----- closure to correct measured angle -------------------------
			float CorrectAngle(int plane, float angle)
			{
				// Only this encoder reports 0..360. Readings of 200 and above become negative
				// unless that falls below the lower end switch. Readings between 180 and 200 are
				// ambiguous, and the first reading of each movement decides them.
				if (AngularEncoder == AngularEncoder.A17p360m0)
				{
					// determine once in each gonio movement
					if (curr[plane].AngleCorrection == -1)
					{
						// at borderline, correct once
						if (angle > 180 && angle < 200)
						{
							// With no earlier move on record, a reading such as 190 could be 190
							// or -170, so the move refuses to guess.
							if (last == null)
								throw new InUndefinedPositionException(string.Format("Position {0} or {1}", angle,
									(float)Math.Round((angle - 360), ATDecimalPlaces)));
							else
							{
								// continue at last position .. discrepancy must be lighter then measuring inaccuracy!
								if ((last[plane].Current >= 0 && Math.Abs(last[plane].Current - angle) > 0.5) ||
									(last[plane].Current < 0 && Math.Abs(last[plane].Current - angle + 360) > 0.5))
									throw new InUndefinedPositionException(string.Format("Goniometer NOT on last position. Expected {0}", last[plane].Current));
								// fix the west!
								curr[plane].AngleCorrection = last[plane].Current < 0 ? 1 : 0;
							}
						}
						else
						{
							// no more corrections until next movement
							curr[plane].AngleCorrection = curr[plane].Target < 0 ? 1 : 0;
						}
					}
					// correct all readings dependent on direction
					if ((angle >= 200 && angle - 360 >= EndSwitch[plane][0]) || (angle > 180 && curr[plane].AngleCorrection == 1))
					{
						angle = (float)Math.Round(angle - 360, ATDecimalPlaces);
					}
				}
				return angle;
			}

			try
			{
				ControlUnit.Data statusData = null;

				if (curr != null)
					last = curr;
				// Each move starts from fresh axis state with AngleCorrection at -1, so the wrap
				// decision is made again from this move's first reading.
				curr = new[] { new MoveData(A1), new MoveData(A2) };

				bool hitPosition;
				// ----- ALL MOVEMENT HAPPENS IN THIS LOOP ----
				do
				{
					// Cleared on each outer pass, so an axis counted as reached in the previous
					// pass is driven again if it has attempts left.
					curr[0].TargetReached = curr[1].TargetReached = false;

					//... until both planes reach the target or error retention or error return ...
					do
					{
						// read angles with eventual retry on data formatt error
						int retryCount = 3;
						GoniometerUnit.Data gonioData = null;
						// Allows at most four reads. A DataFormatException on the fourth read (i
						// == 3) propagates, and any other exception propagates at once.
						for (int i = 0; i - 1 <= retryCount; i++)
						{
							try
							{
								gonioData = (GoniometerUnit.Data)GUnit.GetDataGeneric();
								break;
							}
							catch (DataFormatException)
							{
								// No more retries - let escape
								if (i >= retryCount)
									throw;
							}
						}
						// tranpose data to current position's data
						curr[0].Current = CorrectAngle(0, gonioData.Angle1);
						curr[1].Current = CorrectAngle(1, gonioData.Angle2);
						retvalSum++;

						//... the chase begins until each plane target has reached the highest possible exactness.
						for (int plane = 0; plane <= 1; plane++)
						{
							// An axis whose attempts are used up is no longer driven. With an
							// attempt count of 0, the axis is never moved and hitPosition ignores
							// it.
							if (curr[plane].Attempt < attempt[plane])
							{
								if (curr[plane].TargetReached == false) // not yet target reached
									DoSetSpeed(plane);
							}
						}

						//=== control relay state and status, if all planes passed rly switch interval ===
						if ((DateTime.Now - curr[0].LastDirectionChange).TotalMilliseconds > RelaySwitchTimeForEndswitch
						    && (DateTime.Now - curr[1].LastDirectionChange).TotalMilliseconds > RelaySwitchTimeForEndswitch)
						{
							// Checks the status of control unit status - throws exception if erroneous or manual handsets on!
							statusData = (ControlUnit.Data)CUnit.GetDataGeneric();
							// The move continues only in Auto mode, with neither end switch active
							// and both power units on. Any other status stops both axes through
							// the catch below.
							if (statusData.EndSwitchH || statusData.EndSwitchV || !statusData.AutoSwitch || !statusData.PowerunitXon || !statusData.PowerunitYon)
							{
								Log.Warn(string.Format("Invalid status [{0}]", statusData));
								throw new InvalidStatusException(statusData);
							}
						}
						//=== cancel is invoked ===
						if (isAsync && ct.IsCancellationRequested)
							break;
					} while (curr[0].Speed != 0 || curr[1].Speed != 0);
					// STOP BOTH PLANES AT THIS POINT
					//===========================================================================

					//... if evaluation interval passed without reaching target completely -> retry with high speed resolution ...
					if (curr[0].TargetReached)
						curr[0].Attempt++;
					if (curr[1].TargetReached)
						curr[1].Attempt++;

					// Compares the exact rounded reading with the rounded target. An axis with 0
					// attempts counts as hit.
					hitPosition = (attemptsA1 == 0 || curr[0].Current == curr[0].Target) && (attemptsA2 == 0 || curr[1].Current == curr[1].Target);
					if (isAsync && ct.IsCancellationRequested)
						break;
					//... will escape if target positions reached or all retries were spent.
				} while (!hitPosition && (curr[0].Attempt < attemptsA1 || curr[1].Attempt < attemptsA2));
				// Stored only on normal exit, including cancellation. An exception leaves the
				// previous move as the reference.
				m_LastMove = curr;
				//--- Final current angles achieved ---
				string duration = (DateTime.Now - start).ToString(@"hh':'mm':'ss'.'fff");
				Log.Debug("MoveTo(" + A1 + "," + A2 + "," + attemptsA1 + "," + attemptsA2 + "," + maxSpeed1 + "," + maxSpeed2 + ") " +
					String.Format("stopped at ") +
					String.Format("{0}[{1}],{2}[{3}].", curr[0].Current, curr[0].Attempt, curr[1].Current, curr[1].Attempt) +
					String.Format("hitPosition={0}, readings={1}, duration={2}", hitPosition, retvalSum, duration));

				//--- in case of cancellation - reset ----
				if (isAsync && ct.IsCancellationRequested)
				{
					Log.Warn("CANCEL !");
					// Writes each axis's zero-speed byte, the same value DoSetSpeed computes for
					// level 0 in that direction. No stop byte is written.
					CUnit.Write((byte)(curr[0].Direction < 0 ? 23 : 31));
					CUnit.Write((byte)(curr[1].Direction < 0 ? 55 : 63));
				}

				return hitPosition;
			}
			catch (Exception ex)
			{
				Log.Error(ex.GetType().Name + " occured - Goniometer STOP");
				// Sends the same zero-speed bytes as on cancellation before rethrowing, so a
				// failed read or a bad status does not leave the motors at speed.
				CUnit.Write((byte)(curr[0].Direction < 0 ? 23 : 31));
				CUnit.Write((byte)(curr[1].Direction < 0 ? 55 : 63));
				throw;
			}
		}
	}
}
