/*
 * Configures and drives a power supply through the PowerUnit_JAEGER base, with device limits of 15
 * A, 40 V and 1000 W. Initialization turns echo off, queries three info values, sends mode
 * commands and then writes the current, voltage and power limits. Reads and writes convert between
 * physical units and device integers with scale factors held in the base class.
 */
namespace TORDAVAN.ZensaVik
{
    using System;
    using System.Text;

    using Tools.General.IOAdapter;

    using Util = Tools.General.Util;

    public class PowerUnitJaegerSng1000 : PowerUnit_JAEGER
    {
        #region Constructor

        public PowerUnitJaegerSng1000(IOAdapter myAdapter)
            : base(myAdapter)
        {
            _typeIdent = "SNG1000";
            m_MaxCurrentDevice = 15f;
            m_MaxVoltageDevice = 40f;
            m_MaxPowerDevice = 1000f;
        }

        #endregion

        protected override void _m_Initialize()
        {
            _m_SendCommand("echooff", 100);

            _m_GetInfo("typ?");
            _m_GetInfo("nummer?");
            _m_GetInfo("version?");

            _m_SendCommand("rmdoff", 10);
            _m_SendCommand("senseon", 10);     // read values in 4-wire mode

            _m_SendCommand("un 2", 10);
            _m_SendCommand("idn 2", 10);

            // Current and voltage limits are sent times 1000 and power times 10; 2 A gives "is
            // 2000" and 500 W gives "p 5000".
            _m_SendCommand(String.Format("is {0}", m_MaxCurrent * 1000f), 10);
            _m_SendCommand(String.Format("um {0}", m_MaxVoltage * 1000f), 10);
            _m_SendCommand(String.Format("p {0}", m_MaxPower * 10f), 10);
        }

        public override float _ReadI()
        {
            // The raw reading is divided by fIread; the result is also kept in m_LastCurrent.
            m_LastCurrent = _m_ReadValue("iig?") / fIread;
            return m_LastCurrent;
        }

        public override float _ReadU()
        {
            m_LastVoltage = _m_ReadValue("uig?") / fUread;
            return m_LastVoltage;
        }

        public override void _WriteI(double amps)
        {
            SB.Clear();
            SB.Append("idg ");
            // Adding 0.5 before truncating rounds non-negative values to the nearest integer; a
            // product of 1234.6 gives 1235.
            int milli_a = (int)(amps * fIwrite + 0.5);     // [A] -> [mA]  Reduce to 16 bit : [uA] -> [mA]
            SB.Append(milli_a.ToString());
            // The command is logged before the terminator is appended. SB.Length equals the ASCII
            // byte count, so the whole command is written.
            _m_WriteLog(SB.ToString(), null);
            SB.Append(_commandClose);
            m_Adapter._Write(Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
        }

        public override void _WriteU(double volt)
        {
            SB.Clear();
            SB.Append("ug ");
            // Same rounding as _WriteI: a product of 1999.5 gives 2000.
            int milli_v = (int)(volt * fUwrite + 0.5);     // [V] -> [mV]  Reduce to 16 bit : [uV] -> [mV]
            SB.Append(milli_v.ToString());
            _m_WriteLog(SB.ToString(), null);
            SB.Append(_commandClose);
            m_Adapter._Write(Encoding.ASCII.GetBytes(SB.ToString()), 0, SB.Length);
        }
    }
}
