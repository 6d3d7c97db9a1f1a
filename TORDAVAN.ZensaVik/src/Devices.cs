/*
 * Power supply drivers that turn set and read requests into short ASCII command strings sent
 * through an IOAdapter. PowerUnit holds the shared state (last readings, limits, switch and relay
 * flags, a reusable StringBuilder) and defaults that do nothing or return zero or a caller's
 * default, and subclasses override the calls their command set supports. Most readings follow one
 * pattern: send a query with _PromptRead, cut trailing non-digit bytes, parse with the nfi_us
 * format and keep the value in an m_Last field. Writes that stamp _timeStampWrite let
 * DelayReadAfterWrite hold back a later read, and _StartBlinker toggles the relay from a timer.
 */
namespace TORDAVAN.ZensaVik {
    using System;
    using System.Text;
    using Tools.General;
    using Tools.General.IOAdapter;
    using ELVIFEN.L2I;
    using ELVIFEN.Camera.Calibration;
    using System.Threading;
    using Timer = Tools.General.Timer;

    using ZALDEDEX.IO.SoLiTInterfaces;

    /// <summary>
    /// Base for all units in this file; ACPowerSupply and PulseVoltageSupport report capability
    /// purely from which interfaces the concrete subclass implements.
    /// </summary>
    public abstract class PowerUnit : Device, IPowerUnit
    {
        #region Ctor
        /// <summary>
        /// Starts switched off with zero readings, a power factor of 1 and no read delay, so a
        /// subclass that overrides nothing still returns sane values; "\n" is the terminator that
        /// only the subclasses appending _commandClose send.
        /// </summary>
        protected PowerUnit(IOAdapter adapter) {
            this.m_Adapter = adapter;
            m_SwitchedON = false;
            this.SB = new StringBuilder();
            m_LastCurrent = 0.0f;
            m_LastVoltage = 0.0f;
            m_LastPower = 0.0f;
            m_LastPowerFactor = 1.0f;
            m_Timer = null;
            this._commandClose = "\n";
            this._timeStampWrite = DateTime.Now;
            this._minDelayAfterWrite = 0;
        }
        #endregion

        #region Properties
        /// <summary>
        /// True for the three classes below that implement IACPowerUnit, false for the DC-only
        /// ones.
        /// </summary>
        public bool ACPowerSupply     { get { return (this is IACPowerUnit); } }
        public bool PulseVoltageSupport{ get { return (this is IVoltagePulse); } }
        /// <summary>
        /// Each requested limit is kept unless it is negative or above the matching device limit,
        /// in which case the device limit replaces it; for example a device limit of 30 turns a
        /// request of 50 or of -1 into 30, while 20 stays 20.
        /// </summary>
        public void SetMaxValues(float maxCurrent, float maxVoltage, float maxPower) {
            this.m_MaxCurrent = maxCurrent;
            if ((this.m_MaxCurrent < 0.0) || (this.m_MaxCurrentDevice < this.m_MaxCurrent))
                this.m_MaxCurrent = this.m_MaxCurrentDevice;

            this.m_MaxVoltage = maxVoltage;
            if ((this.m_MaxVoltage < 0.0) || (this.m_MaxVoltageDevice < this.m_MaxVoltage))
                this.m_MaxVoltage = this.m_MaxVoltageDevice;

            this.m_MaxPower = maxPower;
            if ((this.m_MaxPower < 0.0) || (this.m_MaxPowerDevice < this.m_MaxPower))
                this.m_MaxPower = this.m_MaxPowerDevice;
        }
        public bool    PowerRelay { get { return this.m_PowerRelay; } set { this.m_PowerRelay = value; } }
        public bool    SwitchedON { get { return this.m_SwitchedON; } }
        #endregion

        /// <summary>
        /// Default for units without a current query: clears the last reading and returns 0.
        /// </summary>
        public virtual float _ReadI() {
            m_LastCurrent = 0.0f;
            return m_LastCurrent;
        }
        /// <summary>
        /// Default for units without a power query: hands back the caller's fallback unchanged and
        /// leaves m_LastPower alone.
        /// </summary>
        public virtual float _ReadP(float defaultpower) {
            return defaultpower;
        }
        public virtual float _ReadPF(float defaultpowerfactor) {
            return defaultpowerfactor;
        }
        public virtual float _ReadU() {
            m_LastVoltage = 0.0f;
            return m_LastVoltage;
        }
        /// <summary>
        /// No-op here; overridden by units that have a separate output relay, and called by the
        /// blinker timer and by _SwitchON overrides.
        /// </summary>
        public virtual void _RelayON(bool OffOn) {

        }
        public virtual void _SetUnitNr(int unitnr) {
            this.m_UnitNr = unitnr;
        }
        public virtual void _SwitchON(bool OnOff) {
        }
        public virtual void _WriteI(double amps) {
        }
        public virtual void _WriteU(double volt) {
        }


        /// <summary>
        /// Raw passthroughs to the adapter, bypassing the command builder and the write timestamp.
        /// </summary>
        public int _Read(byte[] buffer, int bytesToRead) {
            return this.m_Adapter._ReadintoBuffer(buffer, bytesToRead);
        }
        /// <summary>
        /// Alternates the relay between on and off, each phase lasting the given milliseconds,
        /// starting from the current switched state.
        /// </summary>
        public bool _StartBlinker(int mSecsOFF, int mSecsON) {
            m_MsecsOFF = mSecsOFF;
            m_MsecsON = mSecsON;

            // A timer that survives from an earlier call is reused rather than replaced.
            if(this.m_Timer == null)
                this.m_Timer = new Timer();

            m_Timer.Tick += new System.EventHandler(this.m_Timer_Tick);
            m_Timer.Resolution = 1;

            // The first period matches the current state: with OFF=300 and ON=700 on a switched-on
            // unit the first tick comes after 700 ms, turns the relay off and sets the next period
            // to 300.
            m_RelayON = m_SwitchedON;
            if (m_RelayON)  m_Timer.Period = m_MsecsON;
            else            m_Timer.Period = m_MsecsOFF;
            m_Timer.Start();
            return true;
        }
        /// <summary>
        /// Stops and disposes the timer and clears the field so the next _StartBlinker builds a new
        /// one; calling it with no blinker running just returns true.
        /// </summary>
        public bool _StopBlinker() {
            if (this.m_Timer != null) {
                m_Timer.Stop();
                m_Timer.Dispose();
                m_Timer = null;
            }
            return true;
        }
        public int _Write(byte[] buffer, int bytesToSend) {
            return this.m_Adapter._Write(buffer, 0, bytesToSend);
        }


        /// <summary>
        /// Blocks the caller until at least _minDelayAfterWrite ms have passed since the last
        /// stamped write. Example: delay 25 and 10 ms elapsed sleeps 15 ms; 30 ms elapsed sleeps
        /// nothing. A negative elapsed time, from the clock moving back, skips the wait, and the
        /// Math.Min cap keeps a very old stamp from overflowing the int cast.
        /// </summary>
        protected void DelayReadAfterWrite() {
            TimeSpan elapsed = new TimeSpan(DateTime.Now.Ticks - this._timeStampWrite.Ticks);
            int mSecsElapsed = (int)Math.Min(int.MaxValue, elapsed.TotalMilliseconds);
            if ((0 <= mSecsElapsed) && (mSecsElapsed < this._minDelayAfterWrite)) {
                int pause = this._minDelayAfterWrite - mSecsElapsed;
                Thread.Sleep(pause);
            }
        }

        #region Events
        /// <summary>
        /// Flips the relay flag, sends it through the subclass's _RelayON, then picks the next
        /// period from the new state so on and off phases can differ in length.
        /// </summary>
        private void m_Timer_Tick(System.Object sender, System.EventArgs e) {
            m_RelayON = !m_RelayON;
            _RelayON(m_RelayON);
            if (m_RelayON)    m_Timer.Period = m_MsecsON;
            else              m_Timer.Period = m_MsecsOFF;
        }
        #endregion

        #region Data
        protected const int RecvBufferLength = 32;
        /// <summary>
        /// Milliseconds a read must wait after a stamped write; 0 in the base, so
        /// DelayReadAfterWrite never sleeps unless a subclass raises it.
        /// </summary>
        protected int _minDelayAfterWrite;
        /// <summary>
        /// Set by writes that want DelayReadAfterWrite to honour them; writes that do not set it
        /// leave the previous time in place.
        /// </summary>
        protected DateTime _timeStampWrite;
        /// <summary>
        /// Terminator appended by the subclasses that use it; the IOUT?/VOUT? and MEAS: queries and
        /// their set commands are sent without it.
        /// </summary>
        protected string _commandClose;
        protected float m_LastCurrent;
        protected float m_LastPower;
        protected float m_LastPowerFactor;
        protected float m_LastVoltage;
        protected int m_MsecsOFF;
        protected int m_MsecsON;
        protected bool m_PowerRelay;
        /// <summary>
        /// Relay state tracked by the blinker, separate from m_SwitchedON, which only _SwitchON
        /// overrides change.
        /// </summary>
        protected bool m_RelayON;
        protected bool m_SwitchedON;
        /// <summary>
        /// Device limits that SetMaxValues clamps the requested maxima against.
        /// </summary>
        protected float m_MaxCurrentDevice;
        protected float m_MaxVoltageDevice;
        protected float m_MaxPowerDevice;
        protected float m_MaxCurrent;
        protected float m_MaxVoltage;
        protected float m_MaxPower;
        protected Timer m_Timer;
        protected int m_UnitNr;
        /// <summary>
        /// One builder reused by every command method, which is why each one starts by setting
        /// Length to 0 before appending.
        /// </summary>
        protected StringBuilder SB;
        #endregion

    }
    /// <summary>
    /// AC unit driven with IOUT?/VOUT? queries and VSET/ISET settings; frequency is not queried, so
    /// _ReadFreq always returns 0 and _WriteF sends nothing.
    /// </summary>
    public class PowerUnit_CHROMA_61XX : PowerUnit, IACPowerUnit {
        protected float m_LastFrequency;

        #region Ctor
        public PowerUnit_CHROMA_61XX(IOAdapter myAdapter)
            : base(myAdapter) {
            m_PowerRelay = true;
            m_LastFrequency = 0.0f;
        }
        #endregion

        #region Interface for AC Power Supply
        public virtual float _ReadFreq() {
            m_LastFrequency = 0.0f;
            return m_LastFrequency;
        }
        public void _WriteF(double frequency) {
        }
        #endregion

        #region Voltage- and Current-Source objects

        public override float _ReadI() {
            m_LastCurrent = 0.0f;

            bool valueIsOkay = false;
            int tryCount = 0;
            // Up to 10 query rounds; a null reply does not end the loop, it just counts as a
            // failed try, and the loop stops at the first value that parses.
            while (!valueIsOkay && (tryCount < 10))
            {
                ++tryCount;
                this.SB.Length = 0;
                this.SB.Append("IOUT?");

                byte[] response;
                int count = this.m_Adapter._PromptRead(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), out response, 2000, 0);
                if (response != null)
                {
                    // Trims trailing bytes back to the last digit so units or line endings do not
                    // break the parse: a reply "12.345A\r\n" of 9 bytes is cut to the 6 bytes
                    // "12.345".
                    while ((0 < count) && !((48 <= response[count - 1]) && (response[count - 1] <= 57)))    // 48..57 = ASCII '0'..'9'
                        --count;
                    if (0 < count)
                    {
                        string recv = System.Text.Encoding.ASCII.GetString(response, 0, count);
                        // TryParse writes 0 into m_LastCurrent on failure, so after 10 failed
                        // tries the method returns 0.
                        valueIsOkay = float.TryParse(recv, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out m_LastCurrent);
                    }
                }
            }

            return m_LastCurrent;
        }
        /// <summary>
        /// Same retry and trim scheme as _ReadI, with the voltage query and m_LastVoltage as the
        /// target.
        /// </summary>
        public override float _ReadU() {
            m_LastVoltage = 0.0f;

            bool valueIsOkay = false;
            int tryCount = 0;
            while (!valueIsOkay && (tryCount < 10))
            {
                ++tryCount;
                this.SB.Length = 0;
                this.SB.Append("VOUT?");

                byte[] response;
                int count = this.m_Adapter._PromptRead(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), out response, 2000, 0);
                if (response != null)
                {
                    while ((0 < count) && !((48 <= response[count - 1]) && (response[count - 1] <= 57)))    // 48..57 = ASCII '0'..'9'
                        --count;
                    if (0 < count)
                    {
                        string recv = System.Text.Encoding.ASCII.GetString(response, 0, count);
                        valueIsOkay = float.TryParse(recv, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out m_LastVoltage);
                    }
                }
            }

            return m_LastVoltage;
        }
        /// <summary>
        /// Formats with four decimals, so 12.5 is sent as "VSET 12.5000"; the byte count passed
        /// equals SB.Length because ASCII gives one byte per char.
        /// </summary>
        public override void _WriteU(double volt) {
            this.SB.Length = 0;
            this.SB.Append("VSET ");
            this.SB.Append(volt.ToString("0.0000", Tools.General.Util.nfi_us));
            this.m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), 0, this.SB.Length);
        }
        public override void _WriteI(double amps) {
            this.SB.Length = 0;
            this.SB.Append("ISET ");
            this.SB.Append(amps.ToString("0.0000", Tools.General.Util.nfi_us));
            this.m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), 0, this.SB.Length);
        }
        #endregion


    }
    /// <summary>
    /// DC unit driven with N0/N1 readbacks, U/I settings and F and R commands for output and relay,
    /// all ended with _commandClose; its writes stamp _timeStampWrite for the 25 ms read delay.
    /// </summary>
    public class PowerUnit_FUG : PowerUnit {
        #region Ctor
        public PowerUnit_FUG(IOAdapter myAdapter)
            : base(myAdapter) {
            this.m_PowerRelay = true;
            // This delay is only applied by readers that call DelayReadAfterWrite; the readers in
            // this class do not, while the subclass below inherits the value and does.
            _minDelayAfterWrite = 25;
        }
        #endregion

        #region Voltage- and Current-Source objects

        /// <summary>
        /// Single attempt, no retry: trims trailing non-digits and parses, leaving 0 on a null
        /// reply, an all-non-digit reply or a failed parse.
        /// </summary>
        public override float _ReadI() {
            this.m_LastCurrent = 0.0f;
            this.SB.Length = 0;
            this.SB.Append("N1");
            this.SB.Append(_commandClose);
            byte[] response;
            int count = this.m_Adapter._PromptRead(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), out response, 2000, 0);
            if (response != null) {
                while ((0 < count) && !((48 <= response[count - 1]) && (response[count - 1] <= 57)))   // 48..57 = ASCII '0'..'9'
                    --count;
                if (0 < count) {
                    string recv = System.Text.Encoding.ASCII.GetString(response, 0, count);
                    float.TryParse(recv, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out this.m_LastCurrent);
                }
            }
            return this.m_LastCurrent;
        }
        /// <summary>
        /// Single-attempt voltage reading, same trimming and zero fallback as _ReadI.
        /// </summary>
        public override float _ReadU() {
            this.m_LastVoltage = 0.0f;
            this.SB.Length = 0;
            this.SB.Append("N0");
            this.SB.Append(_commandClose);
            byte[] response;
            int count = this.m_Adapter._PromptRead(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), out response, 2000, 0);
            if (response != null) {
                while ((0 < count) && !((48 <= response[count - 1]) && (response[count - 1] <= 57)))   // 48..57 = ASCII '0'..'9'
                    --count;
                if (0 < count) {
                    string recv = System.Text.Encoding.ASCII.GetString(response, 0, count);
                    float.TryParse(recv, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out this.m_LastVoltage);
                }
            }
            return this.m_LastVoltage;
        }
        /// <summary>
        /// Sends "I " with four decimals, so 0.25 A becomes "I 0.2500" plus the terminator, and
        /// stamps the write time for the read delay.
        /// </summary>
        public override void _WriteI(double amps) {
            this.SB.Length = 0;
            this.SB.Append("I ");
            this.SB.Append(amps.ToString("0.0000", Tools.General.Util.nfi_us));
            this.SB.Append(_commandClose);
            this.m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), 0, this.SB.Length);
            this._timeStampWrite = DateTime.Now;
        }
        /// <summary>
        /// Voltage counterpart of _WriteI with the "U " prefix, also stamping the write time.
        /// </summary>
        public override void _WriteU(double volt) {
            this.SB.Length = 0;
            this.SB.Append("U ");
            this.SB.Append(volt.ToString("0.0000", Tools.General.Util.nfi_us));
            this.SB.Append(_commandClose);
            this.m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), 0, this.SB.Length);
            this._timeStampWrite = DateTime.Now;
        }
        #endregion

        #region Power Control Methods
        /// <summary>
        /// Acts only when the requested state differs from m_SwitchedON, so repeated calls with the
        /// same value send nothing.
        /// </summary>
        public override void _SwitchON(bool OnOff) {
            if (OnOff != this.m_SwitchedON) {
                this.SB.Length = 0;
                if (OnOff)
                    this.SB.Append("F1");
                else
                    this.SB.Append("F0");
                this.SB.Append(_commandClose);
                this.m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), 0, this.SB.Length);
                this._timeStampWrite = DateTime.Now;

                // The relay command follows the output command after a 200 ms pause, for both
                // switching on and off, only when m_PowerRelay is set (the constructor sets it).
                if (this.m_PowerRelay) {
                    Thread.Sleep(200);
                    _RelayON(OnOff);
                }
                // The flag is updated only after the commands are sent, so _StartBlinker and later
                // calls see the new state.
                this.m_SwitchedON = OnOff;
            }
        }
        /// <summary>
        /// Sends R1 or R0 whenever called, with no state check; both _SwitchON and the blinker
        /// timer use it.
        /// </summary>
        public override void _RelayON(bool OffOn) {
            this.SB.Length = 0;
            if (OffOn)
                this.SB.Append("R1");
            else
                this.SB.Append("R0");
            this.SB.Append(_commandClose);
            this.m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), 0, this.SB.Length);
            this._timeStampWrite = DateTime.Now;
        }
        #endregion

    }
    /// <summary>
    /// Keeps the parent's settings, switching and 25 ms delay but replaces the readers with
    /// "&gt;M0?"/"&gt;M1?" queries that wait out that delay first.
    /// </summary>
    public class PowerUnit_FUG2 : PowerUnit_FUG {
        #region Ctor
        public PowerUnit_FUG2(IOAdapter myAdapter)
            : base(myAdapter) {
        }
        #endregion

        #region Voltage- and Current-Source objects
        public override float _ReadI() {
            // Waits until 25 ms have passed since the last stamped write before querying.
            DelayReadAfterWrite();

            this.m_LastCurrent = 0.0f;
            SB.Length = 0;
            SB.Append(">M1?");
            byte[] response;
            int count = this.m_Adapter._PromptRead(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), out response, 2000, 0);
            if (response != null) {
                // The first 3 bytes of the reply are skipped and the rest parsed: a 10-byte reply
                // gives a 7-char string from offset 3. Replies of 3 bytes or fewer leave the
                // reading at 0.
                if (3 < count) {
                    // No trailing trim here, so any non-numeric bytes after the number make
                    // TryParse fail and the result 0.
                    string recv = System.Text.Encoding.ASCII.GetString(response, 3, count - 3);
                    float.TryParse(recv, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out this.m_LastCurrent);
                }
            }

            return this.m_LastCurrent;
        }
        /// <summary>
        /// Voltage counterpart of _ReadI: delay, "&gt;M0?" query, skip 3 bytes, parse or 0.
        /// </summary>
        public override float _ReadU() {
            DelayReadAfterWrite();

            this.m_LastVoltage = 0.0f;
            SB.Length = 0;
            SB.Append(">M0?");
            byte[] response;
            int count = this.m_Adapter._PromptRead(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), out response, 2000, 0);
            if (response != null) {
                if (3 < count) {
                    string recv = System.Text.Encoding.ASCII.GetString(response, 3, count - 3);
                    float.TryParse(recv, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out this.m_LastVoltage);
                }
            }

            return this.m_LastVoltage;
        }
        #endregion
    }
    /// <summary>
    /// Same command set and retry scheme as the IOUT?/VOUT? class above; its frequency calls are
    /// likewise inert.
    /// </summary>
    public class PowerUnit_CHROMA_64XX : PowerUnit, IACPowerUnit {
        protected float m_LastFrequency;

        #region Ctor
        public PowerUnit_CHROMA_64XX(IOAdapter myAdapter)
            : base(myAdapter) {
            m_PowerRelay = true;
        }
        #endregion
        #region Interface for AC Power Supply
        /// <summary>
        /// m_LastFrequency is not set in the constructor; this method clears it and returns 0.
        /// </summary>
        public virtual float _ReadFreq() {
            m_LastFrequency = 0.0f;
            return(m_LastFrequency);
        }
        public void _WriteF(double frequency) {
        }
        #endregion

        #region Voltage- and Current-Source objects

        public override float _ReadI() {
            m_LastCurrent = 0.0f;

            bool valueIsOkay = false;
            int tryCount = 0;
            while (!valueIsOkay && (tryCount < 10))
            {
                ++tryCount;
                this.SB.Length = 0;
                this.SB.Append("IOUT?");

                byte[] response;
                int count = this.m_Adapter._PromptRead(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), out response, 2000, 0);
                if (response != null)
                {
                    while ((0 < count) && !((48 <= response[count - 1]) && (response[count - 1] <= 57)))    // 48..57 = ASCII '0'..'9'
                        --count;
                    if (0 < count)
                    {
                        string recv = System.Text.Encoding.ASCII.GetString(response, 0, count);
                        valueIsOkay = float.TryParse(recv, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out m_LastCurrent);
                    }
                }
            }

            return m_LastCurrent;
        }
        public override float _ReadU() {
            m_LastVoltage = 0.0f;

            bool valueIsOkay = false;
            int tryCount = 0;
            while (!valueIsOkay && (tryCount < 10))
            {
                ++tryCount;
                this.SB.Length = 0;
                this.SB.Append("VOUT?");

                byte[] response;
                int count = this.m_Adapter._PromptRead(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), out response, 2000, 0);
                if (response != null)
                {
                    while ((0 < count) && !((48 <= response[count - 1]) && (response[count - 1] <= 57)))    // 48..57 = ASCII '0'..'9'
                        --count;
                    if (0 < count)
                    {
                        string recv = System.Text.Encoding.ASCII.GetString(response, 0, count);
                        valueIsOkay = float.TryParse(recv, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out m_LastVoltage);
                    }
                }
            }

            return m_LastVoltage;
        }
        public override void _WriteU(double volt) {
            this.SB.Length = 0;
            this.SB.Append("VSET ");
            this.SB.Append(volt.ToString("0.0000", Tools.General.Util.nfi_us));
            this.m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), 0, this.SB.Length);
        }
        public override void _WriteI(double amps) {
            this.SB.Length = 0;
            this.SB.Append("ISET ");
            this.SB.Append(amps.ToString("0.0000", Tools.General.Util.nfi_us));
            this.m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), 0, this.SB.Length);
        }
        #endregion


    }
    /// <summary>
    /// AC unit using MEAS: queries for current, voltage, power, power factor and frequency,
    /// VOLT/CURR/FREQ settings and OUTP to switch the output.
    /// </summary>
    public class PowerUnit_HP6803 : PowerUnit, IACPowerUnit {
        /// <summary>
        /// Logger used only by _SwitchON to record each output change.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected float m_LastFrequency;

        #region Ctor
        public PowerUnit_HP6803(IOAdapter myAdapter)
            : base(myAdapter) {
            m_PowerRelay = true;
            m_LastFrequency = 0.0f;
        }
        #endregion

        #region Voltage- and Current-Source objects

        public override float _ReadI() {
            m_LastCurrent = 0.0f;
            const int maxLoopCount = 10;
            int loopCount = 0;
            // The loop ends on the first good parse; a null reply ends it at once and gives 0.
            while (loopCount < maxLoopCount)
            {
                ++loopCount;
                this.SB.Length = 0;
                // Queried afresh on each try; the reply is trimmed back to its last digit as in
                // the other readers.
                this.SB.Append("MEAS:CURR:AC?");
                
                byte[] response;
                int count = this.m_Adapter._PromptRead(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), out response, 2000, 0);
                if (response != null)
                {
                    while ((0 < count) && !((48 <= response[count - 1]) && (response[count - 1] <= 57)))    // 48..57 = ASCII '0'..'9'
                        --count;
                }
                else
                    break;

                // An all-non-digit reply leaves count at 0 and simply uses up a try.
                if (0 < count)
                {
                    string recv = System.Text.Encoding.ASCII.GetString(response, 0, count);
                    if (float.TryParse(recv, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out m_LastCurrent))
                        break;
                }
            }
            return m_LastCurrent;
        }
        /// <summary>
        /// Same loop as _ReadI with the voltage query: ends on the first good parse, or at once on
        /// a null reply with 0 returned.
        /// </summary>
        public override float _ReadU() {
            m_LastVoltage = 0.0f;
            const int maxLoopCount = 10;
            int loopCount = 0;
            while (loopCount < maxLoopCount)
            {
                ++loopCount;
                this.SB.Length = 0;
                this.SB.Append("MEAS:VOLT:AC?");

                byte[] response;
                int count = this.m_Adapter._PromptRead(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), out response, 2000, 0);
                if (response != null)
                {
                    while ((0 < count) && !((48 <= response[count - 1]) && (response[count - 1] <= 57)))   // 48..57 = ASCII '0'..'9'
                        --count;
                }
                else
                    break;

                if (0 < count)
                {
                    string recv = System.Text.Encoding.ASCII.GetString(response, 0, count);
                    if (float.TryParse(recv, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out m_LastVoltage))
                        break;
                }
            }
            return m_LastVoltage;
        }

        /// <summary>
        /// Fallback-style reader: m_LastPower is still overwritten by each attempt, 0 after a
        /// failed parse, but the caller gets defaultpower unless a parse succeeds.
        /// </summary>
        public override float _ReadP(float defaultpower) {
            bool valueIsOkay = false;
            const int maxLoopCount = 10;
            int loopCount = 0;
            while (loopCount < maxLoopCount)
            {
                ++loopCount;
                this.SB.Length = 0;
                this.SB.Append("MEAS:POW:AC?");

                byte[] response;
                int count = this.m_Adapter._PromptRead(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), out response, 2000, 0);
                if (response != null)
                {
                    while ((0 < count) && !((48 <= response[count - 1]) && (response[count - 1] <= 57)))   // 48..57 = ASCII '0'..'9'
                        --count;
                }
                else
                    break;

                if (0 < count)
                {
                    string recv = System.Text.Encoding.ASCII.GetString(response, 0, count);
                    if (float.TryParse(recv, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out m_LastPower))
                    {
                        valueIsOkay = true;
                        break;
                    }
                }
            }

            // The default is returned unless one of the tries gave a value that parsed.
            if (!valueIsOkay)
                return defaultpower;
            else
                return m_LastPower;
        }
        /// <summary>
        /// Power factor query with the same loop; a null reply on the first try returns the
        /// caller's default, and m_LastPowerFactor then keeps its earlier value (1 from the
        /// constructor if never read).
        /// </summary>
        public override float _ReadPF(float defaultpowerfactor) {
            bool valueIsOkay = false;
            const int maxLoopCount = 10;
            int loopCount = 0;
            while (loopCount < maxLoopCount)
            {
                ++loopCount;
                this.SB.Length = 0;
                this.SB.Append("MEAS:POW:AC:PFAC?");

                byte[] response;
                int count = this.m_Adapter._PromptRead(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), out response, 2000, 0);
                if (response != null)
                {
                    while ((0 < count) && !((48 <= response[count - 1]) && (response[count - 1] <= 57)))   // 48..57 = ASCII '0'..'9'
                        --count;
                }
                else
                    break;

                if (0 < count)
                {
                    string recv = System.Text.Encoding.ASCII.GetString(response, 0, count);
                    if (float.TryParse(recv, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out m_LastPowerFactor))
                    {
                        valueIsOkay = true;
                        break;
                    }
                }
            }

            // Same rule as _ReadP: the default unless one of the tries parsed.
            if (!valueIsOkay)
                return defaultpowerfactor;
            else
                return m_LastPowerFactor;
        }
        #endregion

        #region Interface for AC Power Supply
        /// <summary>
        /// Unlike the other readers this one does not clear m_LastFrequency first, so a null reply
        /// on the first try returns the value left by the previous call, or 0 if none.
        /// </summary>
        public float _ReadFreq() {
            const int maxLoopCount = 10;
            int loopCount = 0;
            while (loopCount < maxLoopCount)
            {
                ++loopCount;
                this.SB.Length = 0;
                this.SB.Append("MEAS:FREQ?");

                byte[] response;
                int count = this.m_Adapter._PromptRead(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), out response, 2000, 0);
                if (response != null)
                {
                    while ((0 < count) && !((48 <= response[count - 1]) && (response[count - 1] <= 57)))   // 48..57 = ASCII '0'..'9'
                        --count;
                }
                else
                    break;

                if (0 < count)
                {
                    string recv = System.Text.Encoding.ASCII.GetString(response, 0, count);
                    if (float.TryParse(recv, System.Globalization.NumberStyles.Float, Tools.General.Util.nfi_us, out m_LastFrequency))
                        break;
                }
            }
            return m_LastFrequency;
        }
        /// <summary>
        /// Sends "VOLT " with four decimals, so 230 becomes "VOLT 230.0000"; no terminator or write
        /// timestamp is added.
        /// </summary>
        public override void _WriteU(double volt) {
            this.SB.Length = 0;
            this.SB.Append("VOLT ");
            this.SB.Append(volt.ToString("0.0000", Tools.General.Util.nfi_us));
            this.m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), 0, this.SB.Length);
        }
        public override void _WriteI(double amps) {
            this.SB.Length = 0;
            this.SB.Append("CURR ");
            this.SB.Append(amps.ToString("0.0000", Tools.General.Util.nfi_us));
            this.m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), 0, this.SB.Length);
        }
        /// <summary>
        /// Frequency uses one decimal, so 50 is sent as "FREQ 50.0" and 59.96 is rounded to "FREQ
        /// 60.0".
        /// </summary>
        public void _WriteF(double frequency) {
            this.SB.Length = 0;
            this.SB.Append("FREQ ");
            this.SB.Append(frequency.ToString("0.0", Tools.General.Util.nfi_us));
            this.m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), 0, this.SB.Length);
        }
        #endregion

        #region Power Control Methods
        /// <summary>
        /// Same change-only rule as the other _SwitchON override, using OUTP ON/OFF as the output
        /// command.
        /// </summary>
        public override void _SwitchON(bool OnOff) {
            if (OnOff != this.m_SwitchedON) {
                this.SB.Length = 0;
                if (OnOff)
                    this.SB.Append("OUTP ON");
                else
                    this.SB.Append("OUTP OFF");

                // Logged before the terminator is appended, so the log line holds just the command
                // text.
                Log.Info($"Switching power on = {OnOff}. Sending: {this.SB.ToString()}");

                this.SB.Append(_commandClose);
                this.m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(this.SB.ToString()), 0, this.SB.Length);
               
                // _RelayON is not overridden in this class, so after the 200 ms pause the base
                // no-op is called and nothing more is sent.
                if (this.m_PowerRelay) {
                    Thread.Sleep(200);
                    _RelayON(OnOff);
                }
                this.m_SwitchedON = OnOff;
            }
        }
        #endregion
    }
}
