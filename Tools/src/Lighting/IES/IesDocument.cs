/*
 * Reads and writes IESNA LM-63 photometric files. Load decodes the stream to text and hands it to
 * Parse, which collects bracketed keyword lines into the KeywordMap up to the TILT line. Parse
 * then turns everything after TILT into one queue of number tokens that ReadNumber consumes in the
 * fixed LM-63 order. Save runs Validate first, builds every output line in memory through
 * KeywordLines and NumberLines, and only then writes them. Candela values stay as read; the
 * multiplier is kept beside them and written back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Tools.Lighting.IES
{
    /// <summary>
    /// Photometric data file of IESNA LM-63 (1995/2002): keywords, lamp data, vertical and
    /// horizontal angles and the candela values [horizontal, vertical], each multiplied by
    /// <see cref="CandelaMultiplier"/>.
    /// </summary>
    public class IesDocument
    {
        /// <summary>
        /// Save writes this as the first line whatever the compatibility setting, while Parse
        /// accepts any first line that starts with IESNA.
        /// </summary>
        private const string Header2002 = "IESNA:LM-63-2002";

        /// <summary>
        /// These are the defaults for new documents and the starting point for Parse: one lamp,
        /// absolute photometry (-1 lumens), meters, type C, strict writing and factors of 1. The
        /// angle and candela arrays stay null, so Save fails validation until they are set.
        /// </summary>
        public IesDocument()
        {
            KeywordMap = new IesKeywordMap();
            PhotometricType = IesPhotometricType.TypeC;
            CompatibilitySettings = IesCompatibilitySettings.StrictLm63;
            CandelaMultiplier = 1;
            NumberOfLamps = 1;
            LumensPerLamp = -1;
            UnitsType = 2;
            BallastFactor = 1;
            BallastLampPhotometricFactor = 1;
        }

        public IesKeywordMap KeywordMap { get; set; }

        public IesPhotometricType PhotometricType { get; set; }

        public IesCompatibilitySettings CompatibilitySettings { get; set; }

        /// <summary>Vertical angles in degrees, ascending.</summary>
        public float[] VerticalAngles { get; set; }

        /// <summary>Horizontal angles in degrees, ascending.</summary>
        public float[] HorizontalAngles { get; set; }

        /// <summary>Candela values [horizontal index, vertical index], before the multiplier.</summary>
        public float[,] CandelaValues { get; set; }

        public float CandelaMultiplier { get; set; }

        public int NumberOfLamps { get; set; }

        /// <summary>Lumens per lamp; -1 for absolute photometry.</summary>
        public float LumensPerLamp { get; set; }

        /// <summary>1 = feet, 2 = meters.</summary>
        public int UnitsType { get; set; }

        public float Width { get; set; }
        public float Length { get; set; }
        public float Height { get; set; }
        public float BallastFactor { get; set; }
        public float BallastLampPhotometricFactor { get; set; }
        public float InputWatts { get; set; }

        /// <summary>
        /// Reads a document. Throws <see cref="IesIoException"/> if the stream cannot be read and
        /// <see cref="IesParseException"/> if the text is no valid IES file.
        /// </summary>
        public static IesDocument Load(Stream stream)
        {
            string text;
            try
            {
                // Latin-1 is only the fallback; with byte order detection on, a BOM switches to
                // UTF-8 or UTF-16. The last argument keeps the caller's stream open after the
                // reader is disposed.
                using (var reader = new StreamReader(stream, Encoding.GetEncoding("ISO-8859-1"), true, 4096, true))
                {
                    text = reader.ReadToEnd();
                }
            }
            catch (IOException e)
            {
                // Only these three read failures are wrapped; any other exception from the reader
                // passes through unchanged.
                throw new IesIoException("Cannot read IES data", e);
            }
            catch (ObjectDisposedException e)
            {
                throw new IesIoException("Cannot read IES data", e);
            }
            catch (NotSupportedException e)
            {
                throw new IesIoException("Cannot read IES data", e);
            }
            // Parsing runs after the reader is closed, so an IesParseException is never wrapped as
            // an IO error.
            return Parse(text);
        }

        private static IesDocument Parse(string text)
        {
            var document = new IesDocument();
            // CRLF, a lone CR and LF all end a line, so text from any platform splits the same
            // way.
            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            int lineIndex = 0;

            // A first line starting with IESNA is the format header and is skipped; otherwise
            // keyword scanning starts at the first line.
            if (lines.Length > 0 && lines[0].TrimStart().StartsWith("IESNA", StringComparison.OrdinalIgnoreCase))
                lineIndex = 1;

            string lastKeyword = null;
            for (; lineIndex < lines.Length; lineIndex++)
            {
                string line = lines[lineIndex].Trim();
                // Lines that start neither with TILT nor with '[' (blank lines, free text) are
                // ignored until TILT ends the keyword block.
                if (line.StartsWith("TILT", StringComparison.OrdinalIgnoreCase))
                    break;
                if (line.StartsWith("["))
                {
                    int close = line.IndexOf(']');
                    if (close < 0)
                        throw new IesParseException("Keyword without closing bracket in line " + (lineIndex + 1));
                    string keyword = line.Substring(1, close - 1).Trim();
                    string value = line.Substring(close + 1).Trim();
                    // [MORE] continues the previous keyword. Its text is appended with one blank
                    // to the first entry of that name, because the indexer finds the first match.
                    // A [MORE] before any keyword is stored as an ordinary MORE keyword.
                    if (string.Equals(keyword, "MORE", StringComparison.OrdinalIgnoreCase) && lastKeyword != null)
                    {
                        document.KeywordMap[lastKeyword] = document.KeywordMap[lastKeyword] + " " + value;
                    }
                    else
                    {
                        document.KeywordMap.Add(keyword, value);
                        lastKeyword = keyword;
                    }
                }
            }
            // Reaching the end without a TILT line means there is no numeric block to read.
            if (lineIndex >= lines.Length)
                throw new IesParseException("TILT line missing");

            string tilt = lines[lineIndex].Trim();
            int equals = tilt.IndexOf('=');
            // Without '=' the value is empty, which matches neither INCLUDE nor NONE and is
            // rejected below.
            string tiltValue = equals < 0 ? string.Empty : tilt.Substring(equals + 1).Trim();
            lineIndex++;

            // All following lines become one token stream split on blanks, tabs and commas, so
            // line breaks in the numeric block carry no meaning. A decimal comma would split one
            // number into two.
            var tokens = new Queue<string>(lines.Skip(lineIndex)
                .SelectMany(l => l.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries)));

            if (string.Equals(tiltValue, "INCLUDE", StringComparison.OrdinalIgnoreCase))
            {
                // Inline tilt data is read only to skip it: the geometry value, the pair count,
                // then two numbers per pair, so 3 pairs skip 6 numbers. It is not kept, and Save
                // always writes TILT=NONE.
                ReadNumber(tokens, "lamp-to-luminaire geometry");
                int pairs = (int)ReadNumber(tokens, "number of tilt angles");
                for (int i = 0; i < 2 * pairs; i++)
                    ReadNumber(tokens, "tilt data");
            }
            else if (!string.Equals(tiltValue, "NONE", StringComparison.OrdinalIgnoreCase))
            {
                // Any other value, such as the name of a separate tilt file, cannot be resolved
                // here.
                throw new IesParseException("TILT files are not supported: " + tiltValue);
            }

            // These reads follow the LM-63 order of the two header lines. The int casts truncate,
            // so 2.9 lamps become 2.
            document.NumberOfLamps = (int)ReadNumber(tokens, "number of lamps");
            document.LumensPerLamp = ReadNumber(tokens, "lumens per lamp");
            document.CandelaMultiplier = ReadNumber(tokens, "candela multiplier");
            int verticalCount = (int)ReadNumber(tokens, "number of vertical angles");
            int horizontalCount = (int)ReadNumber(tokens, "number of horizontal angles");
            int type = (int)ReadNumber(tokens, "photometric type");
            // Codes 1 to 3 are exactly the values of IesPhotometricType, so the cast below always
            // names a member.
            if (type < 1 || type > 3)
                throw new IesParseException("Unknown photometric type " + type);
            document.PhotometricType = (IesPhotometricType)type;
            document.UnitsType = (int)ReadNumber(tokens, "units type");
            document.Width = ReadNumber(tokens, "width");
            document.Length = ReadNumber(tokens, "length");
            document.Height = ReadNumber(tokens, "height");
            document.BallastFactor = ReadNumber(tokens, "ballast factor");
            document.BallastLampPhotometricFactor = ReadNumber(tokens, "ballast-lamp photometric factor");
            document.InputWatts = ReadNumber(tokens, "input watts");

            // Counts are checked only after the whole header is read, so a short header reports
            // the missing item first. Zero or negative counts are rejected here.
            if (verticalCount < 1 || horizontalCount < 1)
                throw new IesParseException("Invalid number of angles");
            document.VerticalAngles = new float[verticalCount];
            for (int i = 0; i < verticalCount; i++)
                document.VerticalAngles[i] = ReadNumber(tokens, "vertical angle");
            document.HorizontalAngles = new float[horizontalCount];
            for (int i = 0; i < horizontalCount; i++)
                document.HorizontalAngles[i] = ReadNumber(tokens, "horizontal angle");
            // Candela values come horizontal-major: all vertical values for the first horizontal
            // angle, then the next. With 2 horizontal and 3 vertical angles, the fourth value
            // lands in [1,0]. Tokens left after the last value are ignored.
            document.CandelaValues = new float[horizontalCount, verticalCount];
            for (int h = 0; h < horizontalCount; h++)
                for (int v = 0; v < verticalCount; v++)
                    document.CandelaValues[h, v] = ReadNumber(tokens, "candela value");
            return document;
        }

        private static float ReadNumber(Queue<string> tokens, string what)
        {
            // Both errors name the expected item, so a truncated or garbled file tells which field
            // failed.
            if (tokens.Count == 0)
                throw new IesParseException("Unexpected end of data, expected " + what);
            string token = tokens.Dequeue();
            float value;
            // Invariant culture with NumberStyles.Float accepts a sign, a decimal point and an
            // exponent such as 1.5E+3, but no thousands separators.
            if (!float.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new IesParseException(string.Format("'{0}' is no number ({1})", token, what));
            return value;
        }

        /// <summary>
        /// Writes the document as LM-63-2002. Throws <see cref="IesValidationException"/> if
        /// angles or values are missing, do not fit together or the angles do not ascend, and
        /// <see cref="IesIoException"/> if the stream cannot be written. The stream stays open.
        /// </summary>
        public void Save(Stream stream)
        {
            // Validation runs before any line is built or written, so an inconsistent document
            // leaves the stream untouched.
            Validate();
            // The strict flag only changes how KeywordLines and NumberLines break lines; the
            // header and number formatting are the same in both modes.
            bool strict = CompatibilitySettings == IesCompatibilitySettings.StrictLm63;
            var lines = new List<string> { Header2002 };
            foreach (var entry in KeywordMap.Entries)
                lines.AddRange(KeywordLines(entry.Key, entry.Value, strict));
            // Tilt data is never written, even for a document loaded from a file with
            // TILT=INCLUDE.
            lines.Add("TILT=NONE");
            // This first numeric line holds ten values in the same order Parse reads them, and the
            // ballast line follows it. The angle counts come from the array lengths.
            lines.Add(string.Join(" ", new[]
            {
                NumberOfLamps.ToString(CultureInfo.InvariantCulture), Format(LumensPerLamp), Format(CandelaMultiplier),
                VerticalAngles.Length.ToString(CultureInfo.InvariantCulture), HorizontalAngles.Length.ToString(CultureInfo.InvariantCulture),
                ((int)PhotometricType).ToString(CultureInfo.InvariantCulture), UnitsType.ToString(CultureInfo.InvariantCulture),
                Format(Width), Format(Length), Format(Height)
            }));
            lines.Add(Format(BallastFactor) + " " + Format(BallastLampPhotometricFactor) + " " + Format(InputWatts));
            lines.AddRange(NumberLines(VerticalAngles, strict));
            lines.AddRange(NumberLines(HorizontalAngles, strict));
            // Each horizontal angle gets its own block of vertical values, which is the
            // horizontal-major order Parse expects.
            for (int h = 0; h < HorizontalAngles.Length; h++)
            {
                var values = new float[VerticalAngles.Length];
                for (int v = 0; v < values.Length; v++)
                    values[v] = CandelaValues[h, v];
                lines.AddRange(NumberLines(values, strict));
            }

            try
            {
                // Output is UTF-8 without a BOM, with CRLF after every line including the last.
                // leaveOpen keeps the caller's stream usable, and disposing the writer flushes it.
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
                {
                    foreach (string line in lines)
                    {
                        writer.Write(line);
                        writer.Write("\r\n");
                    }
                }
            }
            catch (IOException e)
            {
                throw new IesIoException("Cannot write IES data", e);
            }
            catch (ObjectDisposedException e)
            {
                throw new IesIoException("Cannot write IES data", e);
            }
            catch (NotSupportedException e)
            {
                throw new IesIoException("Cannot write IES data", e);
            }
        }

        private void Validate()
        {
            // Save dereferences all three arrays, so each must be present, and the angle arrays
            // non-empty, before the shape check.
            if (VerticalAngles == null || VerticalAngles.Length == 0)
                throw new IesValidationException("Vertical angles missing");
            if (HorizontalAngles == null || HorizontalAngles.Length == 0)
                throw new IesValidationException("Horizontal angles missing");
            if (CandelaValues == null)
                throw new IesValidationException("Candela values missing");
            // The first dimension must match the horizontal count and the second the vertical
            // count; 2 horizontal and 3 vertical angles need float[2,3].
            if (CandelaValues.GetLength(0) != HorizontalAngles.Length || CandelaValues.GetLength(1) != VerticalAngles.Length)
                throw new IesValidationException(string.Format("Candela values [{0},{1}] do not match {2} horizontal and {3} vertical angles",
                    CandelaValues.GetLength(0), CandelaValues.GetLength(1), HorizontalAngles.Length, VerticalAngles.Length));
            if (!IsAscending(VerticalAngles))
                throw new IesValidationException("Vertical angles must ascend");
            if (!IsAscending(HorizontalAngles))
                throw new IesValidationException("Horizontal angles must ascend");
            // Only candela values are checked for NaN and infinity. A NaN angle fails the
            // ascending check when there are at least two angles.
            foreach (float value in CandelaValues)
            {
                if (float.IsNaN(value) || float.IsInfinity(value))
                    throw new IesValidationException("Candela values must be finite");
            }
        }

        private static bool IsAscending(float[] values)
        {
            for (int i = 1; i < values.Length; i++)
            {
                // The rise must be strict: equal neighbours or a NaN make the comparison false, so
                // [0, 0, 90] fails. Arrays of zero or one element pass.
                if (!(values[i] > values[i - 1]))
                    return false;
            }
            return true;
        }

        private static string Format(float value)
        {
            // The round-trip format writes the shortest text that parses back to the same float,
            // such as 0.1 for 0.1. It may use exponent form such as 1E+10, which ReadNumber
            // accepts.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>Keyword line; in strict mode values longer than fit in 80 characters continue in [MORE] lines.</summary>
        private static IEnumerable<string> KeywordLines(string keyword, string value, bool strict)
        {
            string prefix = "[" + keyword + "] ";
            if (!strict)
            {
                // Lenient mode writes the whole value on one line; a null value concatenates as
                // empty text.
                yield return prefix + value;
                yield break;
            }
            // Strict mode cuts the value into pieces that fit in 80 characters with their prefix.
            // For [TEST] (7 characters with the blank), each piece holds 73, so a 100-character
            // value gives 73 characters on the first line and 27 on a [MORE] line.
            string rest = value ?? string.Empty;
            bool first = true;
            // The do-while yields one line even for an empty value, so the keyword itself is never
            // dropped.
            do
            {
                string currentPrefix = first ? prefix : "[MORE] ";
                // At least one character per piece keeps the loop advancing when the prefix alone
                // is 80 characters or longer.
                int room = System.Math.Max(1, 80 - currentPrefix.Length);
                string part = rest.Length > room ? rest.Substring(0, room) : rest;
                rest = rest.Substring(part.Length);
                yield return currentPrefix + part;
                first = false;
            }
            while (rest.Length > 0);
        }

        /// <summary>Numbers separated by blanks; in strict mode lines are at most 132 characters long.</summary>
        private static IEnumerable<string> NumberLines(float[] values, bool strict)
        {
            var line = new StringBuilder();
            foreach (float value in values)
            {
                string number = Format(value);
                // A line breaks before a number that would push it past 132 characters, but the
                // first number on a line is always added. Numbers of five characters fit 22 to a
                // line, giving 131 characters.
                if (line.Length > 0 && strict && line.Length + 1 + number.Length > 132)
                {
                    yield return line.ToString();
                    line.Clear();
                }
                if (line.Length > 0)
                    line.Append(' ');
                line.Append(number);
            }
            // The last line is yielded even when empty, so an empty array still gives one blank
            // line.
            yield return line.ToString();
        }
    }
}
