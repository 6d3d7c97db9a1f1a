using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Tools.General.IO
{
    /// <summary>
    /// Writes semicolon separated values to a stream. Numbers are written in the invariant culture.
    /// Disposing flushes the writer but leaves the stream open for the caller.
    /// </summary>
    public class CsvWriter : IDisposable
    {
        public const char Separator = ';';

        private readonly StreamWriter _writer;
        private bool _lineStarted;

        public CsvWriter(Stream stream)
        {
            _writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true);
        }

        /// <summary>Writes the "sep=;" line that tells Excel which separator the file uses.</summary>
        public void WriteSepPreamble()
        {
            _writer.Write("sep=" + Separator);
            _writer.Write("\r\n");
        }

        /// <summary>
        /// Writes one cell. Text holding the separator, a quote or a line break is quoted, with
        /// quotes doubled.
        /// </summary>
        public void WriteItem(string item)
        {
            if (_lineStarted)
                _writer.Write(Separator);
            _lineStarted = true;
            item = item ?? string.Empty;
            if (item.IndexOfAny(new[] { Separator, '"', '\r', '\n' }) >= 0)
                item = "\"" + item.Replace("\"", "\"\"") + "\"";
            _writer.Write(item);
        }

        public void WriteItem(float item)
        {
            WriteItem(item.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <summary>Ends the current row.</summary>
        public void WriteLine()
        {
            _writer.Write("\r\n");
            _lineStarted = false;
        }

        public void Dispose()
        {
            _writer.Flush();
            _writer.Dispose();
        }
    }
}
