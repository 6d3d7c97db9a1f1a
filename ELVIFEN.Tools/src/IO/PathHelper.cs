using System.IO;

namespace ELVIFEN.Tools.IO
{
    /// <summary>
    /// File path helpers.
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// Inserts text between the file name and its extension: ("a/b.pf", ".x") gives "a/b.x.pf".
        /// </summary>
        public static string AppendToFilenameBeforeExtension(string filename, string append)
        {
            var ext = Path.GetExtension(filename);
            var withoutext = filename.Substring(0, filename.Length - ext.Length);
            return withoutext + append + ext;
        }
    }
}
