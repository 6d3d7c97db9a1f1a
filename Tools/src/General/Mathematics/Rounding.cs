using System.Globalization;

namespace Tools.General.Mathematics
{
    /// <summary>Rounding helpers.</summary>
    public static class Rounding
    {
        /// <summary>
        /// Number of decimal places written in a number text (invariant culture), e.g. "0.25"
        /// gives 2, "5" gives 0, "1E-05" gives 5 and "2.5E-3" gives 4.
        /// </summary>
        public static int GetSigificantDigits(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                return 0;
            string text = number.Trim();
            int exponent = 0;
            int e = text.IndexOfAny(new[] { 'e', 'E' });
            if (e >= 0)
            {
                int.TryParse(text.Substring(e + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out exponent);
                text = text.Substring(0, e);
            }
            int point = text.IndexOf('.');
            int decimals = point < 0 ? 0 : text.Length - point - 1;
            return System.Math.Max(0, decimals - exponent);
        }
    }
}
