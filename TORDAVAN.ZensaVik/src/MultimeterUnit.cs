using ZALDEDEX.IO.SoLiTInterfaces;
using System.Text;
using Tools.General;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Base implementation: the measurements return zero or the caller's default until a subclass
    /// overrides them.
    /// </summary>
    public class MultimeterUnit : Device, IMultimeterUnit
    {
        protected double m_Shunt;
        protected string m_string;
        protected StringBuilder SB;

        public MultimeterUnit(IOAdapter adapter, double shunt)
        {
            m_Adapter = adapter;
            m_Shunt = shunt;
            SB = new StringBuilder();
        }

        public double ShuntResistance
        {
            get
            {
                return m_Shunt;
            }
            set
            {
                m_Shunt = value;
            }
        }

        public virtual float _MeasureU()
        {
            return 0.0f;
        }

        public virtual float _MeasureI()
        {
            return 0.0f;
        }

        /// <summary>
        /// Hands back the caller's value, so without an override callers get their own fallback.
        /// </summary>
        public virtual float _MeasureP(float defaultpower)
        {
            return defaultpower;
        }

        public virtual float _MeasurePF(float defaultpowerfactor)
        {
            return defaultpowerfactor;
        }

        /// <summary>
        /// Returns the adapter's count of bytes read unchanged.
        /// </summary>
        public int _Read(byte[] Buffer,
                 int bytesToRead)
        {
            int readData = m_Adapter._ReadintoBuffer(
                    Buffer,
                    bytesToRead);
            return readData;
        }

        public void _Write(byte[] Buffer,
                   int bytesToSend)
        {
            // Always sends from offset 0 of Buffer.
            m_Adapter._Write(Buffer, 0, bytesToSend);
        }
    }
}
