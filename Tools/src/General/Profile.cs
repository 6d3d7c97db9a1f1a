using System;
using System.Collections.Generic;
using System.IO;

namespace Tools.General
{
    /// <summary>
    /// Read access to an INI profile file ("[Section]" headers, "Key=Value" lines, comments
    /// starting with ';' or '#'), looked up like GetPrivateProfileString: section and key names
    /// are case-insensitive, values are trimmed and lose one pair of enclosing quotes. A missing
    /// file reads as empty.
    /// </summary>
    public class Profile
    {
        private readonly Dictionary<string, Dictionary<string, string>> m_Sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public Profile(string fileName)
        {
            FileName = fileName;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return;

            Dictionary<string, string> section = null;
            foreach (var rawLine in File.ReadAllLines(fileName))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    continue;
                if (line[0] == '[')
                {
                    int end = line.IndexOf(']');
                    var name = (end < 0 ? line.Substring(1) : line.Substring(1, end - 1)).Trim();
                    if (!m_Sections.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        m_Sections.Add(name, section);
                    }
                    continue;
                }
                int equal = line.IndexOf('=');
                if (section == null || equal <= 0)
                    continue;
                var key = line.Substring(0, equal).Trim();
                var value = line.Substring(equal + 1).Trim();
                if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                    value = value.Substring(1, value.Length - 2);
                // the first entry of a key wins, as with the Windows profile functions
                if (!section.ContainsKey(key))
                    section.Add(key, value);
            }
        }

        public string FileName { get; }

        /// <summary>
        /// The value of key in section, or null if the file, section or key does not exist.
        /// </summary>
        public string ReadValue(string section, string key)
        {
            if (section != null && key != null
                && m_Sections.TryGetValue(section, out var entries)
                && entries.TryGetValue(key, out var value))
                return value;
            return null;
        }
    }
}
