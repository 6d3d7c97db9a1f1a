using System;
using System.Collections.Generic;
using System.IO;

namespace Tools.General
{
    /// <summary>
    /// Settings read from an INI-like text file: "[section]" headers, "key=value" lines, and
    /// comment lines starting with ';' or '#'. Sections and keys are case-insensitive; a key
    /// that appears twice keeps its last value. A missing file gives an empty configuration.
    /// </summary>
    public class Configuration
    {
        private readonly Dictionary<string, Dictionary<string, string>> m_Sections =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public Configuration(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                return;
            Dictionary<string, string> section = GetSection(string.Empty);
            foreach (string raw in File.ReadAllLines(filename))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    continue;
                if (line[0] == '[' && line.EndsWith("]"))
                {
                    section = GetSection(line.Substring(1, line.Length - 2).Trim());
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0)
                    continue;
                section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        private Dictionary<string, string> GetSection(string name)
        {
            if (!m_Sections.TryGetValue(name, out Dictionary<string, string> section))
            {
                section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                m_Sections.Add(name, section);
            }
            return section;
        }

        /// <summary>
        /// Value of key in section, or defaultValue when the section or key is not set.
        /// </summary>
        public string GetSetting(string section, string key, string defaultValue)
        {
            if (m_Sections.TryGetValue(section ?? string.Empty, out Dictionary<string, string> values)
                && values.TryGetValue(key, out string value))
                return value;
            return defaultValue;
        }
    }
}
