using System;
using System.Globalization;

namespace ELVIFEN.Tools.Data
{
    /// <summary>
    /// Parsing of numbers written with either decimal separator.
    /// </summary>
    public static class Parsing
    {
        /// <summary>
        /// Parses text as T (a number type) whether it uses a point or a comma as decimal
        /// separator: a text with a comma and no point is read with the comma as separator,
        /// anything else in the invariant culture. Throws FormatException if that fails.
        /// </summary>
        public static T FindParse<T>(string text) where T : IConvertible
        {
            string s = (text ?? "").Trim();
            if (s.Contains(",") && !s.Contains("."))
                s = s.Replace(',', '.');
            else
                s = s.Replace(",", "");
            try
            {
                decimal number = decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                return (T)Convert.ChangeType(number, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (OverflowException)
            {
                double number = double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                return (T)Convert.ChangeType(number, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }
}
