using System;
using System.IO;
using System.Text;

namespace ZALDEDEX.IO
{
    /// <summary>
    /// Simulation adapter: hands out the lines of a text file as readings, from the start again
    /// after the last one ("TEXT:?File=readings.txt"). What a device writes is dropped.
    /// </summary>
    [IsAdapterType]
    public class TEXT : AdapterDirect<ITEXT>, ITEXT
    {
        string[] lines;
        int next;

        public static string[] Available => new[] { "TEXT" };

        public TEXT(Uri uri) : base(uri) { }

        /// <summary>
        /// File with one reading per line.
        /// </summary>
        public string File { get; set; }

        public override bool IsOpen => lines != null;

        public override void Open()
        {
            if (string.IsNullOrEmpty(File))
                throw new IOException("TEXT adapter needs a File");
            lines = System.IO.File.ReadAllLines(File);
            if (lines.Length == 0)
                throw new IOException($"TEXT adapter: {File} is empty");
            next = 0;
        }

        public override void Close()
        {
            lines = null;
        }

        public override int ReadTimeout { get; set; }
        public override int WriteTimeout { get; set; }
        public override bool DataAvailable => IsOpen;

        public string ReadLine()
        {
            if (lines == null)
                throw new IOException("TEXT adapter is not open");
            var line = lines[next];
            next = (next + 1) % lines.Length;
            return line;
        }

        public override void Send(byte[] buffer)
        {
            Log.Debug($"TEXT drops {buffer.Length} bytes");
        }

        /// <summary>
        /// The next line with a line feed, cut to size.
        /// </summary>
        public override int Receive(byte[] buffer, int size)
        {
            var b = Encoding.ASCII.GetBytes(ReadLine() + "\n");
            int n = Math.Min(size, b.Length);
            Array.Copy(b, buffer, n);
            return n;
        }

        protected override int BytesToRead() => IsOpen ? 1 : 0;
    }
}
