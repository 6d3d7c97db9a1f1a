using System;
using System.IO;
using System.Reflection;
using Laboratory;
using TORDAVAN.UserClient.Data.Blocks;
using VELNENEX.Core;
using ResultUnit = TORDAVAN.General.Result.ResultUnit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary>
    /// A standalone database made from 011's initial XML (stored types of the 011 classes and the
    /// VELNENEX libraries) and a simulated laboratory that measures a known distribution:
    /// I(h, v) = 500 + 10 h - 5 v cd at 25 m, on h, v = -30..30 degrees.
    /// </summary>
    public sealed class LabFixture : IDisposable
    {
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "commands_" + Guid.NewGuid().ToString("N"));

        public LabFixture()
        {
            Directory.CreateDirectory(_directory);
            var options = new Options(new[] { "-s", "-basedir=" + _directory, "-initialize=" + InitialXml, "-u=Admin", "-a=StandaloneApplication" });
            // the database is made, saved and opened again, so its objects are read after Bind (below) with the compiled classes
            Application._Load(options)._Repository.MainRepository.Save();
            Repository = Application._Load(options)._Repository.BaseRepository;
            Bind(typeof(UserClient.Commands.Point).Assembly, typeof(VELNENEX.Reports.IListOfObjects).Assembly,
                 typeof(VELNENEX.Forms.Actions.DialogAction).Assembly, typeof(VELNENEX.IO.Classes.LogicalDevice).Assembly, typeof(SimulatedLaboratory).Assembly);
            Lab = new SimulatedLaboratory(Distribution(Intensity)) { Repository = Repository };
        }

        /// <summary> a laboratory that measures another distribution </summary>
        public static SimulatedLaboratory NewLab(Func<float, float, float> intensity)
            => new SimulatedLaboratory(Distribution(intensity)) { PowerOn = true };

        public IRepository Repository { get; }
        public SimulatedLaboratory Lab { get; }

        public static float Intensity(float h, float v) => 500f + 10f * h - 5f * v;

        private static GridData Distribution(Func<float, float, float> intensity)
        {
            var grid = new GridData(-30f, 30f, 1f, -30f, 30f, 1f, false, 25f, ResultUnit.Candela);
            for (int y = 0; y < grid.YCount; y++)
                for (int x = 0; x < grid.XCount; x++)
                    grid[y, x] = intensity(grid.XMin + x * grid.XStep, grid.YMin + y * grid.YStep);
            grid.UpdateMinMax();
            return grid;
        }

        public T Create<T>(ObjectID classID) where T : VELNENEX.Core.Object
            => Repository.create<T>(classID, false);

        /// <summary> binds the stored types to the compiled classes (the test host has no entry assembly to search) </summary>
        private void Bind(params Assembly[] assemblies)
        {
            foreach (var assembly in assemblies)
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

        private static string InitialXml
        {
            get
            {
                for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, "TORDAVAN.UserClient", "data", "initial.xml");
                    if (File.Exists(candidate))
                        return candidate;
                }
                throw new FileNotFoundException("TORDAVAN.UserClient/data/initial.xml not found");
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(_directory, true); } catch (IOException) { }
        }
    }
}
