using System;
using System.Globalization;

namespace Tools.General
{
    /// <summary>
    /// Two-part format version "major.revision", each part one byte (block headers store them as
    /// single bytes). Compared by value.
    /// </summary>
    public sealed class Version : IEquatable<Version>
    {
        public Version(byte majorVersion, byte revision)
        {
            MajorVersion = majorVersion;
            Revision = revision;
        }

        public byte MajorVersion { get; }

        public byte Revision { get; }

        /// <summary>
        /// Parses "major.revision" (for example "1.0"); anything else throws FormatException.
        /// </summary>
        public static Version Parse(string text)
        {
            if (text == null)
                throw new FormatException("version text is null");
            // The whole text is trimmed and must split into exactly two parts, so "1" and "1.0.0"
            // throw.
            var parts = text.Trim().Split('.');
            if (parts.Length != 2)
                throw new FormatException($"'{text}' is not a version of the form major.revision");
            return new Version(ParsePart(parts[0], text), ParsePart(parts[1], text));
        }

        private static byte ParsePart(string part, string text)
        {
            // NumberStyles.None allows digits only: no sign, inner spaces or separators. Values
            // above 255 fail, e.g. "256.0".
            if (!byte.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out byte value))
                throw new FormatException($"'{text}' is not a version of the form major.revision");
            return value;
        }

        public bool Equals(Version other)
        {
            return !ReferenceEquals(other, null) && MajorVersion == other.MajorVersion && Revision == other.Revision;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Version);
        }

        public override int GetHashCode()
        {
            // Major in the high byte and revision in the low byte, so different versions never
            // share a hash, e.g. 1.2 gives 258.
            return (MajorVersion << 8) | Revision;
        }

        public static bool operator ==(Version a, Version b)
        {
            // Two nulls are equal; null and a version are not.
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(Version a, Version b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return MajorVersion.ToString(CultureInfo.InvariantCulture) + "." + Revision.ToString(CultureInfo.InvariantCulture);
        }
    }
}
