using System.Text;

namespace Tools.General.Strings
{
    /// <summary>
    /// File name helpers.
    /// </summary>
    public static class FileName
    {
        /// <summary>
        /// Makes name usable as a file name (without directory): characters not allowed in file
        /// names become '_', and with replaceSpaces also the spaces. An empty name gives "_".
        /// </summary>
        public static string MakeValid(string name, bool replaceSpaces)
        {
            if (string.IsNullOrEmpty(name))
                return "_";
            var sb = new StringBuilder(name.Length);
            foreach (char c in name)
                sb.Append(Util.IsInvalidNameChar(c) || (replaceSpaces && c == ' ') ? '_' : c);
            return sb.ToString();
        }
    }
}
