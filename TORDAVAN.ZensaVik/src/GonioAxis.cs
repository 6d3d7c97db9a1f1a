/*
 * Drives one goniometer motor axis through a ControlUnit by writing single command bytes, each
 * formed from a code base plus an offset, and tracks the axis angle that callers push in through
 * Position. Moveto, StartFast and MovetoFast compare the remaining distance against the Gonio_Diff
 * table to pick a speed level, then pass direction and level to SetSpeed, which subclasses
 * override; the base SetSpeed, SetStep and SetActive do nothing. One Stopwatch is shared by these
 * methods: it marks a move in progress and times stall detection. Start resets it along with the
 * position history, and Stop sends the stop byte and clears Speed and Started. Several steps sleep
 * between writes, so calls block.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;

namespace TORDAVAN.ZensaVik
{
	public class GonioAxis
	{
		private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public enum Orientation { None = 0, X = 1, Y = 2 };
		/// <summary>
		/// Raised by the Speed setter only when the level actually changes; the value is the level
		/// times Direction, so a negative value means the negative direction.
		/// </summary>
		public event EventHandler<int> OnSpeedChanged;
		/// <summary>
		/// Raised on every assignment to Position, even when the value is unchanged.
		/// </summary>
		public event EventHandler<float> OnPositionChanged;
        /// <summary>
        /// When this has a subscriber, ResetStepSize calls it instead of SetStep, passing true for
        /// a vertical (Y) axis and a step of 0.
        /// </summary>
        public event SetStepExternEventHandler SetStepExtern;

        private const int CtrlUnit_WaitControl = 50;
        /// <summary>
        /// Milliseconds slept before the start byte and again between the start and run bytes in
        /// Start.
        /// </summary>
        private const int CtrlUnit_WaitMotorControl = 25;
        /// <summary>
        /// Milliseconds slept after each one-level slow-down step. The stall check in Moveto also
        /// compares this value with the m_MaxLastPosCounter entries.
        /// </summary>
        private const int CtrlUnit_WaitMotorStopSmooth = 100;

        /// <summary>
        /// Offsets added to m_CodeBase to build a command byte: Start writes base+3 and then
        /// base+2, and Stop writes the bare base, which equals base+CtrlUnit_Stop.
        /// </summary>
        private const byte CtrlUnit_Stop = 0x00;
        private const byte CtrlUnit_Lauf = 0x01;
        private const byte CtrlUnit_Run = 0x02;
        private const byte CtrlUnit_Start = 0x03;

        protected ControlUnit m_controlUnit;
        protected readonly byte m_CodeBase;
        /// <summary>
        /// One-byte send buffer reused for every command write here and in subclasses; each write
        /// overwrites it first.
        /// </summary>
        protected byte[] bytarr0;

        /// <summary>
        /// The two most recent positions recorded by the Position setter, with stopwatch times;
        /// prevPosition moves forward only on a jump of more than 0.05.
        /// </summary>
        protected float prevPosition = 0;
        protected long prevPositionTime = 0;
        protected float lastPosition = 0;
        protected long lastPositionTime = 0;

        /// <summary>
        /// Passed to Gonio_Diff in the constructor. A subclass that assigns its own value after the
        /// base constructor leaves GD built with this one.
        /// </summary>
        protected float m_Lowest = 0.0051f; // minimale Winkelschrittweite
        protected long m_PositionTime = 0;
        protected Stopwatch m_Stopwatch;

        /// <summary>
        /// Reference point for stall detection in Moveto; it is updated only when the axis has
        /// moved at least 0.01 away from it.
        /// </summary>
        private float m_LastPosition = 0;
        private long m_LastPosTime = 0;
        /// <summary>
        /// Indexed by speed level minus one in Moveto, so it needs at least as many entries as the
        /// highest level CalcSpeed can return, which is the GD.Diff length.
        /// </summary>
        protected int[] m_MaxLastPosCounter;


        /// <summary>
        /// Range ends used by MovetoFast as the distance reference while moving in the negative or
        /// positive direction.
        /// </summary>
        protected float m_MinPosition; // Winkelposition unten rechts +180
        protected float m_MaxPosition; // Winkelposition oben links -180

        private string m_AxID;
        private bool m_NotMoving = false;
        protected bool m_FirstMove = true;
        private bool m_Invert = false;

        /// <summary>
        /// Volatile, so the move methods read the latest value written through Position rather than
        /// a cached one.
        /// </summary>
        private volatile float m_Position = 0;
        /// <summary>
        /// Set by Start and cleared by Stop; Moveto and the SetSpeed overrides check it so that
        /// they do not send redundant start or stop bytes.
        /// </summary>
        protected bool Started = false;

        private int _speed = 0;
        protected int m_MaxSpeed = 99;

        public string AxID { get { return m_AxID; } }
        public bool NotMoving { get { return m_NotMoving; } }
        public bool FirstMove { get { return m_FirstMove; } set { m_FirstMove = value; } }
        public bool Invert { get { return m_Invert; } set { m_Invert = value; } }
        /// <summary>
        /// Callers supply the angle; the axis never measures it.
        /// </summary>
        public float Position
        {
            get { return m_Position; }
            set
            {
                m_Position = value;
                // Timing history is kept only while a move's stopwatch runs. Example: last 10.00,
                // new 10.03, a change of 0.03, not over 0.05, so only lastPositionTime advances; a
                // new value of 10.10 would shift 10.00 and its time into prev first.
                if (m_Stopwatch.IsRunning)
                {
                    m_PositionTime = m_Stopwatch.ElapsedMilliseconds;
                    if (0.05 < Math.Abs(m_Position - lastPosition))
                    {
                        prevPosition = lastPosition;
                        prevPositionTime = lastPositionTime;
                    }
                    lastPositionTime = m_PositionTime;
                }

                // Updated even while stopped, so Start copies the current value into the history.
                lastPosition = m_Position;

                if (this.OnPositionChanged != null)
                {
                    OnPositionChanged(this, m_Position);
                }
            }
        }
        public int Direction { get; protected set; }
        public int Speed
        {
            get { return _speed; }
            // The event value uses whatever Direction holds at the moment of assignment.
            protected set
            {
                if (value != _speed)
                {
                    _speed = value;
                    if (OnSpeedChanged != null)
                    {
                        OnSpeedChanged(this, Direction * _speed);
                    }
                }
            }
        }

        /// <summary>
        /// The setter rejects any value not strictly above this, so 800 itself is refused; it logs
        /// a warning and keeps the previous value (default 1000).
        /// </summary>
        private const int _MinWaitNotMovingMS = 800;
        private int _waitNotMovingMS = 1000;
        /// <summary>
        /// Distance thresholds per speed level; CalcSpeed, Diff and SetMaxSpeed read its Diff
        /// array.
        /// </summary>
        public Gonio_Diff GD { get; set; }
        public int WaitNotMovingMS
        {
            get { return _waitNotMovingMS; }
            set
            {
                if (value > _MinWaitNotMovingMS)
                {
                    _waitNotMovingMS = value;
                    Log.Debug(String.Format("WaitNotMovingMS was set to {0}ms", value));
                }
                else
                {
                    Log.Warn(String.Format("WaitNotMovingMS was NOT set to {0}ms as this value is lower than the allowed minimum of {1}ms", value, _MinWaitNotMovingMS));
                }
            }
        }
        protected Orientation m_Orientation = Orientation.None;

        public GonioAxis(string axid,
            ControlUnit mydevice,
            byte codebase,
            Orientation orient,
            float[] diff,
            float minpos,
            float maxpos)
        {

            // Invalid only selects between Warn and Info logging; the values are stored either
            // way. Example log text: "Main axis A=horizontal : -90.00 <-> +90.00".
            bool Invalid = false;

            System.Text.StringBuilder sb = new StringBuilder();
            string str;
			switch (orient)
			{
                case Orientation.X:
                    str = "horizontal";
                    break;
                case Orientation.Y:
                    str = "vertical";
                    break;
                default:
                    str = "orientation unknown";
                    Invalid = true;
                    break;
            }

            sb.Clear();
            // Only strictly positive values get a "+", so zero prints as "0.00".
            if (0 < minpos)
            {
                sb.Append("+");
            }

            sb.Append(minpos.ToString("0.00"));
            string strMin = sb.ToString();
            sb.Clear();
            if (0 < maxpos)
            {
                sb.Append("+");
            }
            sb.Append(maxpos.ToString("0.00"));
            string strMax = sb.ToString();

            // Virtual call made inside the constructor: a subclass override is used, so with
            // MinStepSize 0.1 the range must span at least 0.2 to avoid the warning.
            if (maxpos < minpos + 2 * MinStepSize)
            {
                Invalid = true;
            }

            sb.Clear();
            sb.Append(String.Format("Main axis {0}={1} : {2} <-> {3} ", axid, str, strMin, strMax));

            if (Invalid)
            {
                Log.Warn(sb.ToString());
            }
            else
            {
                Log.Info(sb.ToString());
            }

            m_AxID = axid;
            m_Stopwatch = new Stopwatch();

            m_controlUnit = mydevice;
            m_CodeBase = codebase;
            m_Orientation = orient;

            // Ranges wider than 90 are kept; anything else becomes -180..180. Example: -40..40
            // spans 80, so the default is used even though the earlier check logged Info.
            if (minpos + 90 < maxpos)
            {// Neu aufgenommenen Winkelbereich nehmen
                m_MinPosition = minpos; // Winkelposition unten rechts +180(im Uhrzeigersinn)
                m_MaxPosition = maxpos; // Winkelposition oben links -180(gegen den Uhrzeigersinn)
            }
            else
            {// Bereich stimmt nicht : Standardbereich nehmen
                m_MinPosition = -180; // Winkelposition unten rechts +180(im Uhrzeigersinn)
                m_MaxPosition = 180;// Winkelposition oben links -180(gegen den Uhrzeigersinn)
            }


            bytarr0 = new byte[1];
            Direction = 0;
            // _speed is already 0 here, so no OnSpeedChanged event fires.
            Speed = 0;

            m_MaxSpeed = 99;

            m_Lowest = 0.0051f;// minimale Winkelschrittweite

            GD = new Gonio_Diff(m_Lowest, diff);

            m_Invert = false;
        }

        public virtual Orientation SetActive() { return Orientation.None; }
        /// <summary>
        /// Sends the start byte and then the run byte with waits around them. It then resets the
        /// stopwatch (stopped and zeroed), so the next Moveto takes its first-call branch, and it
        /// seeds the position history from the current angle.
        /// </summary>
        public void Start()
		{
            Speed = 0;
            Thread.Sleep(CtrlUnit_WaitMotorControl);
            bytarr0[0] = (byte)(m_CodeBase + CtrlUnit_Start);
            m_controlUnit._Write(bytarr0, 1);
            Thread.Sleep(CtrlUnit_WaitMotorControl);

            bytarr0[0] = (byte)(m_CodeBase + CtrlUnit_Run);
            m_controlUnit._Write(bytarr0, 1);

                Started = true;
            
            m_Stopwatch.Reset();
            lastPosition = m_Position;
            lastPositionTime = 0;
            prevPosition = lastPosition;
            prevPositionTime = lastPositionTime;
        }

        /// <summary>
        /// Speed levels begin at 2 in the table: level 2 reads Diff[0] and level 3 reads Diff[1].
        /// Levels below 2 or past the table end return 0.
        /// </summary>
        public float Diff(int speed)
        {
            speed -= 2;
            if (0 <= speed && speed < GD.Diff.Length)
			{
                return GD.Diff[speed];
            }
            return 0;
        }

        /// <summary>
        /// A non-positive request means 99, and the result is then capped at the table length.
        /// Example: 0 with 7 entries gives 99 and then 7.
        /// </summary>
        public void SetMaxSpeed(int maxspeed)
        {
            if (0 < maxspeed)
            {
                m_MaxSpeed = maxspeed;
            }
            else
            {
                m_MaxSpeed = 99;
            }

            if (GD != null)
            {
                if ((GD.Diff.Length) < m_MaxSpeed)
                {
                    m_MaxSpeed = GD.Diff.Length;
                }
            }
        }

        public virtual void SetSpeed(int pDirection, int pSpeed) { }
        public virtual void SetStep(float scanstep) { }
        public virtual float MinStepSize { get { return 0; } }

        /// <summary>
        /// Returns true while the axis should keep moving toward toPosition and false once the
        /// target is within the smallest threshold or the axis has stalled. Each call recomputes
        /// direction and level from the current Position.
        /// </summary>
        public bool Moveto(float toPosition)
        {
            int direction;
            // A target equal to the current angle counts as the positive direction; CalcSpeed then
            // returns 0 anyway.
            if (toPosition < m_Position)
            {
                direction = -1;
            }
            else
            {
                direction = 1;
            }

            if (m_Invert)
            {
                direction = -direction;
            }

            int speed = CalcSpeed(Math.Abs(toPosition - m_Position));
            SetSpeed(direction, speed);

            // Cleared on every call; it is set true only on the stall branch below.
            m_NotMoving = false;
            if (0 < speed)
            {
                if (m_Stopwatch.IsRunning)
                {
                    float posDiff = m_LastPosition - m_Position;
                    if (posDiff < 0)
                    {
                        posDiff = -posDiff;
                    }

                    // Stall check: less than 0.01 movement since the last recorded position.
                    // m_MaxLastPosCounter is filled by the subclasses and is indexed by speed - 1
                    // (GonioAxisG2: 7 entries, GonioAxisG1: one per speed level).
                    if (posDiff < 0.01f)
                    {
                        // Stall when the axis has barely moved and either the counter entry for
                        // this level exceeds 100 or the time since the reference passes
                        // WaitNotMovingMS. Example: reference at 2000 ms, now 3100 ms, limit 1000,
                        // so 1100 > 1000 and the axis stops.
                        long milliTimeDiff = m_Stopwatch.ElapsedMilliseconds - m_LastPosTime;
                        if (CtrlUnit_WaitMotorStopSmooth < m_MaxLastPosCounter[speed - 1] ||
                            WaitNotMovingMS < milliTimeDiff)
                        {
                            m_NotMoving = true;
                            if (Started) Stop();
                            m_Stopwatch.Stop();
                            return false;
                        }
                    }
                    else
                    {
                        m_LastPosition = m_Position;
                        m_LastPosTime = m_Stopwatch.ElapsedMilliseconds;
                    }
                }
                else
                {
                    // First call of a move: start timing and take the current angle as the stall
                    // reference.
                    m_Stopwatch.Start();
                    m_LastPosition = m_Position;
                    m_LastPosTime = m_Stopwatch.ElapsedMilliseconds;
                }
            }
            else
            {
                // Level 0 means the remaining distance is not above any table threshold, so the
                // move ends.
                if (Started) Stop();
                m_Stopwatch.Stop();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scans the table from the top and returns the highest idx whose entry Diff[idx-1] is
        /// below diff, or 0. Example with {0.1,0.5,2,10}: diff 3 gives 3, and diff 1 gives 2. With
        /// no GD, the result is 0.
        /// </summary>
        protected int CalcSpeed(float diff)
        {
            int idx = 0;
            if (GD != null)
            {
                idx = GD.Diff.GetLength(0);

                bool chkOK = false;
                while (!chkOK)
                {
                    if (0 < idx)
                    {
                        if (GD.Diff[idx - 1] < diff)
                        {
                            chkOK = true;
                        }
                        else
                        {
                            --idx;
                        }
                    }
                    else
                    {
                        chkOK = true;
                    }
                }

                // While FirstMove holds, short moves under 1.5 are capped at level 2. Any call not
                // capped clears FirstMove, so the cap ends at the first uncapped result.
                if (m_FirstMove && diff < 1.5f && 2 < idx)
                {
                    idx = 2;
                }
                else
                {
                    m_FirstMove = false;
                }
            }

            return idx;
        }

        /// <summary>
        /// Acts only when no move is timed. It starts the motor if needed, sets direction and
        /// level, and starts the stopwatch. It returns whether a move is now running; this is false
        /// when the computed level is 0.
        /// </summary>
        public bool StartFast(float toPosition)
        {
            if (!m_Stopwatch.IsRunning)
            {
                int direction;
                if (toPosition < m_Position)
                {
                    direction = -1;
                }
                else
                {
                    direction = 1;
                }

                if (m_Invert)
                {
                    direction = -direction;
                }

                int speed = CalcSpeed(Math.Abs(toPosition - m_Position));
                if (0 < speed)
                {
                    if (!Started)
                        Start();
                    SetSpeed(direction, speed);
                    m_Stopwatch.Start();
                }
            }

            return m_Stopwatch.IsRunning;
        }

        /// <summary>
        /// Asks for step size 0, through the external handler when one is attached, otherwise
        /// through SetStep.
        /// </summary>
        public void ResetStepSize()
        {            
            if(this.SetStepExtern != null)
            {
                this.SetStepExtern(m_Orientation == Orientation.Y, 0);
            }
            else
            {
                SetStep(0);
            }
        }

        /// <summary>
        /// Call repeatedly while a move runs; the return value tells whether it still runs. The
        /// level is never raised here.
        /// </summary>
        public bool MovetoFast(float toPosition)
        {
            if (m_Stopwatch.IsRunning)
            {
                int direction;
                if (toPosition < m_Position)
                {
                    direction = -1;
                }
                else
                {
                    direction = 1;
                }

                if (m_Invert)
                {
                    direction = -direction;
                }

                // Same direction: the level follows the distance to the range end, not to
                // toPosition, and may only drop as that end approaches.
                if (direction == Direction)
                {
                    float ref_Position;
                    if (direction < 0)
                    {
                        ref_Position = m_MinPosition;
                    }
                    else
                    {
                        ref_Position = m_MaxPosition;
                    }

                    int speed = CalcSpeed(Math.Abs(ref_Position - m_Position));
                    if (speed < Speed)
                    {
                        SetSpeed(direction, speed);
                    }
                }
                else
                {
                    // Direction differs: slow down one level per call, waiting 100 ms each time.
                    // Timing stops once Speed reaches 0.
                    if (0 < Speed)
                    {
                        this.ResetStepSize();
                        SetSpeed(0, Speed - 1);
                        System.Threading.Thread.Sleep(CtrlUnit_WaitMotorStopSmooth);
                    }
                    else
                    {
                        m_Stopwatch.Stop();
                    }
                }
            }

            return m_Stopwatch.IsRunning;
        }

        /// <summary>
        /// Leaves the stopwatch untouched; Moveto and StopSmooth stop it themselves.
        /// </summary>
        public void Stop()
		{
            bytarr0[0] = m_CodeBase;
            m_controlUnit._Write(bytarr0, 1);
            Speed = 0;
            Started = false;
        }

        /// <summary>
        /// Requires a SetSpeed override that lowers Speed, because the loop ends only at 0. From
        /// level 5 it makes five steps, about 500 ms. Returns false because the stopwatch was just
        /// stopped.
        /// </summary>
        public bool StopSmooth()
        {
            while (0 < Speed)
            {
                SetSpeed(0, Speed - 1);
                System.Threading.Thread.Sleep(CtrlUnit_WaitMotorStopSmooth);
            }
            m_Stopwatch.Stop();
            return m_Stopwatch.IsRunning;
        }
    }
}
