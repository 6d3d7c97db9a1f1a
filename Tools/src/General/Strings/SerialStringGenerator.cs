using System.Globalization;

namespace Tools.General.Strings
{
    /// <summary>
    /// Serial strings from a composite format: {0} is the base text and {1} the serial number,
    /// for example "{0} ({1})" gives "Name (2)".
    /// </summary>
    public class SerialStringGenerator : ISerialStringGenerator
    {
        public SerialStringGenerator(string format)
        {
            Format = format;
        }

        public string Format { get; }

        public string Generate(string text, int serial)
        {
            return string.Format(CultureInfo.InvariantCulture, Format, text, serial);
        }
    }
}
