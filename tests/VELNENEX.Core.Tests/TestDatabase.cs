/*
 * Gives each test its own database folder under the system temp path and opens a standalone
 * application on it through Application._Load. The initial XML is found by walking up from the
 * test's base directory. Each Open loads again on the same folder, so a later Open sees what an
 * earlier Save wrote. Dispose deletes the folder.
 */
using System;
using System.IO;
using VELNENEX.Core;

namespace VELNENEX.Core.Tests
{
    /// <summary>
    /// A standalone file database in a fresh temporary folder, created through Application._Load
    /// from the initial XML shipped in VELNENEX.Core/data.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        public string Directory { get; }

        public TestDatabase()
        {
            // The "N" GUID format is 32 hex digits without hyphens, so concurrent tests never
            // share a folder.
            Directory = Path.Combine(Path.GetTempPath(), "velnenex_test_" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
        }

        public static string InitialXml
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Checks each ancestor of the base directory, nearest first. It throws only after
                // passing the filesystem root without finding the file.
                while (dir != null)
                {
                    var candidate = Path.Combine(dir.FullName, "VELNENEX.Core", "data", "VELNENEX.ini.xml");
                    if (File.Exists(candidate))
                        return candidate;
                    dir = dir.Parent;
                }
                throw new FileNotFoundException("VELNENEX.Core/data/VELNENEX.ini.xml not found above the test folder");
            }
        }

        public Options StandaloneOptions(string application = "StandaloneApplication")
        {
            // Every Open uses the same base directory, the Admin user and the located initial XML;
            // only the application name varies.
            return new Options(new[] { "-s", "-basedir=" + Directory, "-initialize=" + InitialXml, "-u=Admin", "-a=" + application });
        }

        /// <summary> opens (and on first use creates) the database and loads the application </summary>
        public Application Open(string application = "StandaloneApplication")
        {
            return Application._Load(StandaloneOptions(application));
        }

        public void Dispose()
        {
            try
            {
                // Deletes the folder recursively. An IOException, such as from a file still open,
                // is swallowed so disposal cannot fail a test; the folder is then left behind.
                System.IO.Directory.Delete(Directory, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
