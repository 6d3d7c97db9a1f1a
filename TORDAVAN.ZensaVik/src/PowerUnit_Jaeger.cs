/*
 * Provides a base class and two device classes for power supplies that use a
 * carriage-return-terminated text protocol with replies carrying an integer after the last '='.
 * PowerUnit_JAEGER supplies the send, info-query, integer-read and logging helpers, and runs the
 * _m_Initialize hook after a successful base _Initialize. PowerUnitJaegerMlng6X120 addresses the
 * channel given by m_UnitNr, while PowerUnitJaegerSng600 uses commands without a channel number.
 * Physical values become integers by multiplying with a write factor and rounding, and read
 * integers are divided by a read factor.
 */
using log4net;
using System;
using Tools.General;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik
{

    public class PowerUnit_JAEGER : PowerUnit
    {
        /// <summary>
        /// Hides the inherited Log with a logger named for this class.
        /// </summary>
        static readonly new ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Label put into every log line by _m_WriteLog; set by each subclass constructor.
        /// </summary>
        protected string _typeIdent;
        /// <summary>
        /// Scale factors between physical units and device integers: reads divide by fIread or
        /// fUread, and writes multiply by fIwrite or fUwrite. For example, a reply of 12345 with
        /// factor 10000 gives 1.2345.
        /// </summary>
        protected float fIread = 10000;
        protected float fIwrite = 10000;
        protected float fUread = 10000;
        protected float fUwrite = 10000;
        protected float fPwrite = 1;

        public PowerUnit_JAEGER(IOAdapter myAdapter) :
            base(myAdapter)
        {
            _commandClose = "\r";

        }
        /// <summary>
        /// Returns false without running the hook when base initialisation fails. The hook's own
        /// results are not checked, so any successful base call leads to true.
        /// </summary>
        public override bool _Initialize()
        {
            if (!base._Initialize())
            {
                return false;
            }
            _m_Initialize();
            return true;
        }
        /// <summary>
        /// Empty hook that subclasses override to send their start-up commands.
        /// </summary>
        protected virtual void _m_Initialize()
        {
        }
        #region Jäger-Protokoll
        /// <summary>
        /// Writes the command plus terminator and returns whether the adapter reported any bytes
        /// written. Only then is the command logged and, when waitmsec is positive, followed by a
        /// pause of that many milliseconds.
        /// </summary>
        protected bool _m_SendCommand(string command, int waitmsec = 0)
        {
            SB.Clear();
            SB.Append(command);
            SB.Append(_commandClose);
            int count = m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
            if (0 < count)
            {
                _m_WriteLog(command, string.Format(">>{0}", count.ToString()));
                if (0 < waitmsec)
                {
                    System.Threading.Thread.Sleep(waitmsec);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends a query and logs the reply, returning true only for a non-empty reply. An empty
        /// reply is followed by a 10 ms pause, while a null reply returns at once.
        /// </summary>
        protected bool _m_GetInfo(string command)
        {
            SB.Clear();
            SB.Append(command);
            SB.Append(_commandClose);
            byte[] raw;
            m_Adapter._PromptRead(System.Text.Encoding.ASCII.GetBytes(SB.ToString()), out raw, 1000);
            if (raw == null) return false;
            if (0 != raw.Length)
            {
                _m_WriteLog(command, System.Text.Encoding.ASCII.GetString(raw));
                return true;
            }
            System.Threading.Thread.Sleep(10);
            return false;
        }

        /// <summary>
        /// Returns 0 when there is no reply or the last part does not parse. Trailing non-digits
        /// are cut, the text is split at '=' and the last part is parsed: "ii1=12345\r" gives
        /// "12345" and thus 12345, while "1.5" fails and yields 0.
        /// </summary>
        protected int _m_ReadValue(string command)
        {
            int value = 0;
            SB.Clear();
            SB.Append(command);
            SB.Append(_commandClose);
            string activecommand = SB.ToString();
            if (string.IsNullOrEmpty(activecommand))
            {
                return value;
            }
            byte[] query = System.Text.Encoding.ASCII.GetBytes(activecommand);
            byte[] raw;
            int count = m_Adapter._PromptRead(query, out raw, 0, 1000, 10);
            if (raw == null) return value;
            if (0 < count)
            {
                _m_WriteLog(command, System.Text.Encoding.ASCII.GetString(raw));
                while ((0 < count) && ((raw[count - 1] < (byte)'0') || (((byte)'9') < raw[count - 1]))) count--;
                string[] parts = System.Text.Encoding.ASCII.GetString(raw, 0, count).Split('=');
                if (0 < parts.Length)
                {
                    int partnr = parts.Length - 1;
                    if (0 < parts[partnr].Length)
                    {
                        Int32.TryParse(parts[partnr], out value);
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// A null or empty answer logs only the command; otherwise line ends are trimmed from the
        /// reply before logging.
        /// </summary>
        protected void _m_WriteLog(string command, string answer)
        {
            Log.InfoFormat("~Jäger {0} =>>{1}", _typeIdent, command);
            if (!string.IsNullOrEmpty(answer))
            {
                Log.InfoFormat("~Jäger {0} =<<{1}", _typeIdent, answer.Trim(new char[] { '\n', '\r' }));
            }
        }
        #endregion

    }
    #region Jäger MLNG
    /// <summary>
    /// Six-channel variant that talks to channel m_UnitNr; voltages use a factor of 1000 while
    /// currents keep 10000.
    /// </summary>
    public class PowerUnitJaegerMlng6X120 : PowerUnit_JAEGER
    {
        public PowerUnitJaegerMlng6X120(IOAdapter myAdapter) :
            base(myAdapter)
        {
            _typeIdent = "MLNG";
            m_MaxCurrentDevice = 2.0f;
            m_MaxVoltageDevice = 60f;
            // 2 A × 60 V gives a 120 W device limit.
            m_MaxPowerDevice = m_MaxCurrentDevice * m_MaxVoltageDevice;
            fUread = 1000;
            fUwrite = 1000;
        }

        /// <summary>
        /// Sends "echo 0" and "rmd 0" with 100 ms pauses and logs type, number and version. Then,
        /// when m_MaxCurrent is positive, it sends the same limit to channels 1 to 6: 1.5 A gives
        /// "is1 15000" through "is6 15000".
        /// </summary>
        protected override void _m_Initialize()
        {
            _m_SendCommand("echo 0", 100);
            _m_SendCommand("rmd 0", 100);
            _m_GetInfo("typ?");
            _m_GetInfo("nummer?");
            _m_GetInfo("version?");
            if (0 < m_MaxCurrent)
            {
                for (int chan = 1; chan <= 6; chan++)
                {
                    _m_SendCommand(string.Format("is{0} {1}", chan, m_MaxCurrent * fIwrite), 100);
                }
            }
        }

        /// <summary>
        /// For unit 2 this sends "ii2?"; a reply value of 5000 gives 0.5 A.
        /// </summary>
        public override float _ReadI()
        {
            SB.Clear();
            SB.Append("ii");
            SB.Append(m_UnitNr.ToString());
            SB.Append("?");
            string executestr = SB.ToString();

            m_LastCurrent = (float)_m_ReadValue(executestr) / fIread;
            return m_LastCurrent;
        }

        public override float _ReadU()
        {
            SB.Clear();
            SB.Append("ui");
            SB.Append(m_UnitNr.ToString());
            SB.Append("?");
            string executestr = SB.ToString();
            m_LastVoltage = (float)_m_ReadValue(executestr) / fUread;
            return m_LastVoltage;
        }

        public override void _WriteI(double amps)
        {
            SB.Length = 0;
            SB.Append("id");
            SB.Append(m_UnitNr.ToString());
            SB.Append(" ");
            // Adding 0.5 before truncating rounds positive values to nearest: 1.23456 A gives
            // 12345.6 + 0.5, truncated to 12346 and sent as "id2 12346" for unit 2.
            int ivalue = (int)((amps * fIwrite) + 0.5);
            SB.Append(ivalue.ToString());
            _m_WriteLog(SB.ToString(), null);
            SB.Append(_commandClose);
            m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
        }
        /// <summary>
        /// For unit 2, 24 V × 1000 is sent as "u2 24000"; it is logged before the terminator is
        /// added.
        /// </summary>
        public override void _WriteU(double volt)
        {
            SB.Length = 0;
            SB.Append("u");
            SB.Append(m_UnitNr.ToString());
            SB.Append(" ");
            int ivalue = (int)((volt * fUwrite) + 0.5);
            SB.Append(ivalue.ToString());
            _m_WriteLog(SB.ToString(), null);
            SB.Append(_commandClose);
            m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
        }
    }
    #endregion
    #region Jäger SNG
    /// <summary>
    /// Single-output variant with fixed command names; it keeps the base factor 10000 for both
    /// reads and writes.
    /// </summary>
    public class PowerUnitJaegerSng600 : PowerUnit_JAEGER
    {
        private const float maxCurrentDevice = 25f;
        public PowerUnitJaegerSng600(IOAdapter myAdapter) :
            base(myAdapter)
        {
            _typeIdent = "SNG600";
            m_MaxCurrentDevice = 15f;
            m_MaxVoltageDevice = 40f;
            m_MaxPowerDevice = 600f;
        }
        /// <summary>
        /// Turns echo off with a 100 ms pause, logs the version, then sends settings with 10 ms
        /// pauses. The limits use their own factors, e.g. 15 A as "Is 15000", 40 V as "Um 40000"
        /// and 600 W as "P 6000".
        /// </summary>
        protected override void _m_Initialize()
        {
            _m_SendCommand("E=Off", 100);
            _m_GetInfo("Version?");
            _m_SendCommand("Ugr=On", 10);
            _m_SendCommand("Igr=On", 10);
            _m_SendCommand(string.Format("Is {0}", m_MaxCurrent * 1000), 10);
            _m_SendCommand(string.Format("Um {0}", m_MaxVoltage * 1000), 10);
            _m_SendCommand(string.Format("P {0}", m_MaxPower * 10), 10);
        }

        public override float _ReadI()
        {
            m_LastCurrent = (float)_m_ReadValue("Iig?") / fIread;
            return m_LastCurrent;
        }

        public override float _ReadU()
        {
            m_LastVoltage = (float)_m_ReadValue("Uig?") / fUread;
            return m_LastVoltage;
        }
        /// <summary>
        /// 2.5 A × 10000 is sent as "Ig 25000".
        /// </summary>
        public override void _WriteI(double amps)
        {
            SB.Clear();
            SB.Append("Ig ");
            int ivalue = (int)((amps * fIwrite) + 0.5);
            SB.Append(ivalue.ToString());
            _m_WriteLog(SB.ToString(), null);
            SB.Append(_commandClose);
            m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
        }
        public override void _WriteU(double volt)
        {
            SB.Clear();
            SB.Append("Ug ");
            int ivalue = (int)((volt * fUwrite) + 0.5);
            SB.Append(ivalue.ToString());
            _m_WriteLog(SB.ToString(), null);
            SB.Append(_commandClose);
            m_Adapter._Write(System.Text.Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
        }
    }
    #endregion
}
