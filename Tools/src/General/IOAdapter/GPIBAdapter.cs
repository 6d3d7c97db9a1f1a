using System;
using System.IO;
using System.Text;

namespace Tools.General.IOAdapter
{
    /// <summary>
    /// Adapter to one GPIB device through a GPIB controller. The device is addressed by
    /// primary and secondary address; tmo is an NI-488 timeout code (13 = 10 s), eot whether
    /// EOI is asserted with the last byte of each write. A read ends at the end of the device's
    /// message.
    /// </summary>
    public class GPIBAdapter : IOAdapter
    {
        /// <summary>NI-488 timeout codes TNONE, T10us .. T1000s in milliseconds (TNONE waits
        /// without end, taken here as one hour).</summary>
        private static readonly int[] TimeoutCodes =
        {
            3600000, 1, 1, 1, 1, 1, 3, 10, 30, 100, 300, 1000, 3000, 10000, 30000, 100000, 300000, 1000000
        };

        private readonly IController m_Controller;
        private readonly short m_Pad;
        private readonly int m_Sad;
        private readonly int m_Timeout;
        private readonly bool m_Eoi;
        private int m_Ud = -1;
        private TextWriter m_TestLog;

        public GPIBAdapter(IController controller, short pad, int sad, int tmo, int eot)
        {
            m_Controller = controller;
            m_Pad = pad;
            m_Sad = sad;
            m_Timeout = (0 <= tmo && tmo < TimeoutCodes.Length) ? TimeoutCodes[tmo] : TimeoutCodes[13];
            m_Eoi = eot != 0;
        }

        protected override int DefaultTimeout => m_Timeout;

        public override bool IsOpen => m_Ud >= 0;

        public override bool _Open()
        {
            if (m_Ud < 0 && m_Controller != null)
                m_Ud = m_Controller.Open(m_Pad, m_Sad, m_Timeout, m_Eoi);
            return IsOpen;
        }

        public override void _Close()
        {
            if (m_Ud >= 0)
                m_Controller.Close(m_Ud);
            m_Ud = -1;
        }

        public override int _Write(byte[] buffer, int offset, int count)
        {
            if (!IsOpen)
                return 0;
            TestLog('>', buffer, offset, count);
            return m_Controller.Write(m_Ud, buffer, offset, count);
        }

        protected override int ReadCore(byte[] buffer, int offset, int count, int timeout, byte term, bool fill)
        {
            int read = m_Controller.Read(m_Ud, buffer, offset, count, timeout, term);
            TestLog('<', buffer, offset, read);
            return read;
        }

        public override void _Purge()
        {
            if (IsOpen)
                m_Controller.Clear(m_Ud);
        }

        public override void _Local()
        {
            if (IsOpen)
                m_Controller.Local(m_Ud);
        }

        /// <summary>
        /// Sets the log of a test procedure: a TextWriter that gets one line per message written
        /// to (">") and read from ("<") the device. Anything else, or null, ends the logging.
        /// </summary>
        public void _SetTestLogfileController(object controller)
        {
            m_TestLog = controller as TextWriter;
        }

        private void TestLog(char direction, byte[] buffer, int offset, int count)
        {
            TextWriter log = m_TestLog;
            if (log == null || count <= 0)
                return;
            string text = Encoding.ASCII.GetString(buffer, offset, count).TrimEnd('\r', '\n');
            lock (log)
                log.WriteLine("{0:HH:mm:ss.fff} GPIB{1} {2} {3}", DateTime.Now, m_Pad, direction, text);
        }
    }
}
