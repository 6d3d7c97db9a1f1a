using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Tools.Lighting.IES
{
    /// <summary>
    /// The keyword lines ([KEYWORD] value) of an IES document, in their order. The date keywords
    /// TESTDATE, ISSUEDATE and DATE can be read and written as dates (ISO format when written).
    /// </summary>
    public class IesKeywordMap
    {
        private static readonly string[] DateFormats =
        {
            "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "dd.MM.yyyy", "d.M.yyyy",
            "MM/dd/yyyy", "M/d/yyyy", "yyyy/MM/dd", "dd-MMM-yyyy", "MMMM d, yyyy"
        };

        private readonly List<KeyValuePair<string, string>> _entries = new List<KeyValuePair<string, string>>();

        public IEnumerable<KeyValuePair<string, string>> Entries
        {
            get { return _entries; }
        }

        /// <summary>The value of the first keyword with this name, or null.</summary>
        public string this[string keyword]
        {
            get
            {
                foreach (var entry in _entries)
                {
                    if (string.Equals(entry.Key, keyword, StringComparison.OrdinalIgnoreCase))
                        return entry.Value;
                }
                return null;
            }
            set
            {
                int index = _entries.FindIndex(e => string.Equals(e.Key, keyword, StringComparison.OrdinalIgnoreCase));
                if (value == null)
                {
                    if (index >= 0)
                        _entries.RemoveAt(index);
                    return;
                }
                if (index >= 0)
                    _entries[index] = new KeyValuePair<string, string>(_entries[index].Key, value);
                else
                    _entries.Add(new KeyValuePair<string, string>(keyword.ToUpperInvariant(), value));
            }
        }

        /// <summary>Adds a keyword line; further lines of the same keyword are kept (like MORE).</summary>
        public void Add(string keyword, string value)
        {
            _entries.Add(new KeyValuePair<string, string>(keyword.ToUpperInvariant(), value ?? string.Empty));
        }

        /// <summary>
        /// Adds a user keyword. LM-63 user keywords start with "_"; the underscore is added if it
        /// is missing.
        /// </summary>
        public void AddCustomKeyword(string keyword, string value)
        {
            string name = keyword.StartsWith("_") ? keyword : "_" + keyword;
            Add(name, value);
        }

        public DateTime? TestDateAsDateTime
        {
            get { return ParseDate(this["TESTDATE"]); }
            set { this["TESTDATE"] = FormatDate(value); }
        }

        public DateTime? IssueDateAsDateTime
        {
            get { return ParseDate(this["ISSUEDATE"]); }
            set { this["ISSUEDATE"] = FormatDate(value); }
        }

        public DateTime? DateAsDateTime
        {
            get { return ParseDate(this["DATE"]); }
            set { this["DATE"] = FormatDate(value); }
        }

        private static string FormatDate(DateTime? date)
        {
            return date.HasValue ? date.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null;
        }

        private static DateTime? ParseDate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            text = text.Trim();
            DateTime date;
            if (DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
                return date;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out date))
                return date;
            return null;
        }
    }
}
