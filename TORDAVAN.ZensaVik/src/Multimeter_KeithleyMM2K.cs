using log4net;
using System.Globalization;
using System.Text;
using Tools.General;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Keithley Multimeter.
    /// </summary>
    public class MultiMeter_KeithleyMM2K : MultimeterUnit
    {
        public MultiMeter_KeithleyMM2K(IOAdapter adapter, double shunt)
            : base(adapter, shunt)
        {
        }

        public override float _MeasureI()
        {
            float measure = 0.0f;
            SB.Length = 0;
            // With a shunt above 1 the meter reads the voltage across the shunt and the result is
            // divided by the shunt value below (0.5 with a shunt of 10 gives 0.05); otherwise it
            // reads current directly.
            if (1.0 < this.m_Shunt)
                SB.Append("MEAS:VOLT?");
            else
                SB.Append("MEAS:CURR?");
            byte[] rc;
            int bytesRead = m_Adapter._PromptRead(
                            Encoding.ASCII.GetBytes(SB.ToString()),
                            out rc,
                            2000,
                            0x00);
            // A null reply returns 0 without returning the meter to local.
            if (rc == null) return measure;
            // Trailing bytes that are not ASCII digits '0' to '9' (48 to 57), such as line ends,
            // are cut before parsing.
            while ((0 < bytesRead) && !((48 <= rc[bytesRead - 1]) && (rc[bytesRead - 1] <= 57)))
            {
                --bytesRead;
            }
            if (0 < bytesRead)
            {
                m_string = Encoding.ASCII.GetString(rc, 0, bytesRead);
                if (!float.TryParse(
                    m_string,
                    NumberStyles.Float,
                    Util.nfi_us,
                    out measure))
                {
                    // An unparsable reply gives 0, the same as a real zero reading.
                    measure = 0.0f;
                }
                if (1.0 < this.m_Shunt) measure = (float)(measure / this.m_Shunt);
            }
            // Returns the instrument to local after every reading.
            m_Adapter._Local();
            return measure;
        }

        public override float _MeasureU()
        {
            float measure = 0.0f;
            SB.Length = 0;
            SB.Append("MEAS:VOLT?");
            byte[] rc;
            int bytesRead = m_Adapter._PromptRead(
                            Encoding.ASCII.GetBytes(SB.ToString()),
                            out rc,
                            2000,
                            0x00);
            if (rc == null) return measure;
            while ((0 < bytesRead) && !((48 <= rc[bytesRead - 1]) && (rc[bytesRead - 1] <= 57)))
            {
                --bytesRead;
            }
            if (0 < bytesRead)
            {
                m_string = Encoding.ASCII.GetString(rc, 0, bytesRead);
                if (!float.TryParse(
                    m_string,
                    NumberStyles.Float,
                    Util.nfi_us,
                    out measure))
                {
                    measure = 0.0f;
                }
            }
            m_Adapter._Local();
            return measure;
        }
    }
}
