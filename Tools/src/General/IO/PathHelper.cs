using System;
using System.IO;

namespace Tools.General.IO
{
    /// <summary>
    /// Checks on the directory of a file path before a file is written there.
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// True when the directory of the file path exists. With throwException a missing
        /// directory throws a DirectoryNotFoundException instead.
        /// </summary>
        public static bool CheckDirectoryExists(string filePath, bool throwException)
        {
            string directory = _Directory(filePath);
            if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
                return true;
            if (throwException)
                throw new DirectoryNotFoundException("Directory of '" + filePath + "' does not exist");
            return false;
        }

        /// <summary>
        /// True when a file can be created in the directory of the file path (a probe file is
        /// written and removed). With throwException the reason of a failure is thrown instead.
        /// </summary>
        public static bool IsDirectoryWritable(string filePath, bool throwException)
        {
            string directory = _Directory(filePath);
            try
            {
                string probe = Path.Combine(directory, Path.GetRandomFileName());
                using (FileStream stream = File.Create(probe, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (Exception)
            {
                if (throwException)
                    throw;
                return false;
            }
        }

        private static string _Directory(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return null;
            return Path.GetDirectoryName(Path.GetFullPath(filePath));
        }
    }
}
