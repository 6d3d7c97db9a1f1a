using System.IO;
using System.Text;

namespace Tools.General.IO
{
    /// <summary>
    /// Line reading on streams that also carry binary data after a text line.
    /// </summary>
    public static class StreamHelper
    {
        /// <summary>
        /// Reads one line, byte by byte, so that nothing after the line feed is taken from the
        /// stream. The line ends at LF; a CR before it is dropped. Bytes are read as ASCII.
        /// Returns false when the stream ends before any byte of a line was read.
        /// </summary>
        public static bool Readline(Stream stream, out string line)
        {
            StringBuilder sb = new StringBuilder();
            bool any = false;
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                any = true;
                if (b == '\n')
                    break;
                sb.Append((char)b);
            }
            if (sb.Length > 0 && sb[sb.Length - 1] == '\r')
                sb.Length--;
            line = sb.ToString();
            return any;
        }
    }
}
