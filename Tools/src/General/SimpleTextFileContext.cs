using System;
using System.Globalization;
using System.IO;

namespace Tools.General
{
    /// <summary>
    /// Sequential reader of a text file held in memory with a current position. Searches and reads
    /// move the position forward; when a search reaches the end of the text the file is closed.
    /// </summary>
    public class SimpleTextFileContext
    {
        private string _text;
        private int _position;

        /// <summary>Reads the whole file; <see cref="FileOpen"/> is false if it cannot be read.</summary>
        public SimpleTextFileContext(string fileName)
        {
            try
            {
                _text = File.ReadAllText(fileName);
                _position = 0;
            }
            catch (IOException)
            {
                _text = null;
            }
            catch (UnauthorizedAccessException)
            {
                _text = null;
            }
        }

        public bool FileOpen
        {
            get { return _text != null; }
        }

        public void Close()
        {
            _text = null;
            _position = 0;
        }

        private StringComparison Comparison(bool ignoreCase)
        {
            return ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        }

        /// <summary>
        /// Moves the position behind occurrence number <paramref name="occurrence"/> (0 the first)
        /// of <paramref name="marker"/> counted from the start of the text, or behind the next
        /// occurrence when the position is already past that one. Returns false and closes the
        /// file if there is no such occurrence.
        /// </summary>
        public bool SkipUntil(string marker, int occurrence, bool ignoreCase)
        {
            if (!FileOpen || string.IsNullOrEmpty(marker))
                return false;
            int position = 0;
            for (int i = 0; i <= System.Math.Max(occurrence, 0); i++)
            {
                int found = _text.IndexOf(marker, i < occurrence ? position : System.Math.Max(position, _position), Comparison(ignoreCase));
                if (found < 0)
                {
                    Close();
                    return false;
                }
                position = found + marker.Length;
            }
            _position = position;
            return true;
        }

        /// <summary>
        /// Reads the text from the position up to <paramref name="terminator"/> as a float
        /// (invariant culture, surrounding blanks ignored) and moves the position behind the
        /// terminator. Returns false if there is no terminator or the text is no number; the
        /// position is then left unchanged.
        /// </summary>
        public bool ReadFloat(string terminator, bool ignoreCase, out float value)
        {
            value = 0;
            if (!FileOpen)
                return false;
            int end = _text.IndexOf(terminator, _position, Comparison(ignoreCase));
            if (end < 0)
                return false;
            string number = _text.Substring(_position, end - _position).Trim();
            if (!float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return false;
            _position = end + terminator.Length;
            return true;
        }

        /// <summary>True if the text at the current position starts with <paramref name="compare"/>.</summary>
        public bool CompareCurrentPosition(string compare, bool ignoreCase)
        {
            if (!FileOpen || _position + compare.Length > _text.Length)
                return false;
            return string.Compare(_text, _position, compare, 0, compare.Length, Comparison(ignoreCase)) == 0;
        }

        /// <summary>Moves the position by <paramref name="count"/> characters, within the text.</summary>
        public void MovePosition(int count)
        {
            if (!FileOpen)
                return;
            _position = System.Math.Max(0, System.Math.Min(_text.Length, _position + count));
        }
    }
}
