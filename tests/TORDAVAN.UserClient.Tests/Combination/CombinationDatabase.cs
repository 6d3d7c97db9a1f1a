using System;
using System.IO;
using System.Reflection;
using VELNENEX.Core;
using Cmd = TORDAVAN.UserClient.Commands;

namespace TORDAVAN.UserClient.Tests.Combination
{
    /// <summary>
    /// A standalone file database in a fresh temporary folder, created from the initial XML of 011
    /// (TORDAVAN.UserClient/data/initial.xml, which holds the stored types of the 011 classes).
    /// </summary>
    public sealed class CombinationDatabase : IDisposable
    {
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "combination_" + Guid.NewGuid().ToString("N"));

        public CombinationDatabase()
        {
            Directory.CreateDirectory(_directory);
            var options = new Options(new[] { "-s", "-basedir=" + _directory, "-initialize=" + InitialXml, "-u=Admin", "-a=StandaloneApplication" });
            Repository = Application._Load(options)._Repository.BaseRepository;
            BindStoredTypesToAssemblies();
        }

        /// <summary>
        /// The stored types name their class by assembly file, looked up beside the entry assembly.
        /// The test host has no entry assembly, so the stored types of the 011 classes (and of the
        /// libraries it uses) are bound here to the compiled classes.
        /// </summary>
        private void BindStoredTypesToAssemblies()
        {
            var assemblies = new[] { typeof(Cmd.Point).Assembly, typeof(VELNENEX.Reports.IListOfObjects).Assembly };
            foreach (var assembly in assemblies)
            {
                foreach (var type in assembly.GetTypes())
                {
                    var field = type.GetField("_ClassID", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                    if (field == null || field.FieldType != typeof(ObjectID))
                        continue;
                    var stored = Repository.TryGetObject((ObjectID)field.GetValue(null))?.ObjectValue as VELNENEX.Core.Types.Type;
                    if (stored != null && stored.PrebuiltType == type.FullName)
                        stored._UnderlyingType = type;
                }
            }
        }

        public IRepository Repository { get; }

        private static string InitialXml
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (dir != null)
                {
                    var candidate = Path.Combine(dir.FullName, "TORDAVAN.UserClient", "data", "initial.xml");
                    if (File.Exists(candidate))
                        return candidate;
                    dir = dir.Parent;
                }
                throw new FileNotFoundException("TORDAVAN.UserClient/data/initial.xml not found above the test folder");
            }
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(_directory, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
