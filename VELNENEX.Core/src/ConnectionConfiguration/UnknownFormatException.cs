/*
 * Thrown by Parse when the version attribute can be read but is not the current version. It keeps
 * that version and is also a DocumentParseException.
 */
using Tools.General;

namespace VELNENEX.Core.ConnectionConfiguration
{
    public class UnknownFormatException : DocumentParseException
    {
        public UnknownFormatException(Version version) : base($"The format version {version} is unknown and not supported.")
        {
            Version = version;
        }

        public Version Version { get; set; }
    }
}
