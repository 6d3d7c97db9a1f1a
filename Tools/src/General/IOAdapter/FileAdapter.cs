using System.IO;
using System.Text;

namespace Tools.General.IOAdapter
{
    /// <summary>
    /// Replays a recorded device stream from a text file: every read returns the next line of
    /// the file (without its line end), writes are accepted and dropped. _Reset starts the file
    /// over. At the end of the file reads return nothing.
    /// </summary>
    public class FileAdapter : IOAdapter
    {
        private readonly string m_Path;
        private StreamReader m_Reader;

        public FileAdapter(string path)
        {
            m_Path = path;
        }

        public override bool IsOpen => m_Reader != null;

        public override bool _Open()
        {
            if (m_Reader == null && File.Exists(m_Path))
                m_Reader = new StreamReader(m_Path, Encoding.ASCII);
            return IsOpen;
        }

        public override void _Close()
        {
            m_Reader?.Dispose();
            m_Reader = null;
        }

        public override int _Write(byte[] buffer, int offset, int count)
        {
            return IsOpen ? count : 0;
        }

        protected override int ReadCore(byte[] buffer, int offset, int count, int timeout, byte term, bool fill)
        {
            string line = m_Reader?.ReadLine();
            if (line == null)
                return 0;
            byte[] data = Encoding.ASCII.GetBytes(line);
            int read = data.Length < count ? data.Length : count;
            System.Array.Copy(data, 0, buffer, offset, read);
            return read;
        }

        /// <summary>Starts the replay again at the first line.</summary>
        public void _Reset()
        {
            if (m_Reader == null)
                return;
            m_Reader.BaseStream.Seek(0, SeekOrigin.Begin);
            m_Reader.DiscardBufferedData();
        }
    }
}
