using System;
using System.IO;
using System.Threading;
using VELNENEX.Core;
using VELNENEX.Core.Setup;
using VELNENEX.Core.Types;
using Xunit;
using Object = VELNENEX.Core.Object;

namespace TORDAVAN.Start.Tests
{
    /// <summary>
    /// The shipped initial database (TORDAVAN.UserClient/data/initial.xml) through VELNENEX.Core
    /// alone (no class of 011 is loaded): a standalone database is made from it and opened again.
    /// </summary>
    public class InitialDatabaseTests : IDisposable
    {
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "tordavan_start_" + Guid.NewGuid().ToString("N"));

        public InitialDatabaseTests()
        {
            Directory.CreateDirectory(m_Dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(m_Dir, true); } catch (IOException) { }
        }

        internal static string InitialXml
        {
            get
            {
                // the copy that Start puts beside TORDAVAN.Start.exe, else the one in the sources
                var shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "initial.xml");
                if (File.Exists(shipped))
                    return shipped;
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                for (; dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, "TORDAVAN.UserClient", "data", "initial.xml");
                    if (File.Exists(candidate))
                        return candidate;
                }
                throw new FileNotFoundException("TORDAVAN.UserClient/data/initial.xml not found");
            }
        }

        private Application Open(string user, string application, params string[] more)
        {
            var args = new System.Collections.Generic.List<string> { "-s", "-basedir=" + m_Dir, "-initialize=" + InitialXml, "-u=" + user, "-a=" + application };
            args.AddRange(more);
            return Application._Load(new Options(args.ToArray()));
        }

        [Fact]
        public void Initial_xml_makes_a_database_with_users_tools_types_and_the_batch_application()
        {
            var options = new Options(new[] { "-s", "-basedir=" + m_Dir, "-initialize=" + InitialXml, "-u=Admin", "-a=BatchApplication", "-c=nosuchcommand" });
            var app = Application._Load(options) as BatchApplication;
            Assert.NotNull(app);
            IRepository repository = app._Repository.BaseRepository;
            Dictionary root = repository._Root;

            // users: Admin and the main user; both find the applications through the tools' configuration
            Dictionary users = root._Locate("User") as Dictionary;
            Assert.IsType<User>(users._Locate("Admin"));
            User main = users._Locate("JORDAN") as User;
            Assert.NotNull(main);
            Assert.Equal(main.ObjectID, repository.Login("JORDAN", "", CancellationToken.None));
            Assert.IsType<Tool>(repository.TryGet<Object>(new ObjectID("bbea4aef-7e5b-4c7d-bf37-56f482e2fcfb")));
            Assert.IsType<Tool>(repository.TryGet<Object>(new ObjectID("5d01acf0-405d-11dd-ae16-0800200c9a66")));

            // the batch application of 011 is a stored type named in the Applications configuration
            ObjectType batchType = main.FindConfiguration<Object>("Applications", "ELVIFENBatchApplication") as ObjectType;
            Assert.NotNull(batchType);
            Assert.Equal(new ObjectID("296e056d-b410-4bd1-9d27-ada716937554"), batchType.ObjectID);
            Assert.Equal(BatchApplication._ClassID, batchType.BaseType);
            Assert.Equal("TORDAVAN.UserClient.dll", batchType.AssemblyName);
            Assert.Equal("TORDAVAN.UserClient.ELVIFENBatchApplication", batchType.PrebuiltType);

            // a stored class of 011 with its fields under the GUIDs of the code (LaborCommunication.Command)
            ObjectType comm = repository.TryGet<ObjectType>(new ObjectID("13c55a7c-4fe7-409a-a20c-d89f2017ff04"));
            Assert.NotNull(comm);
            Assert.True(comm._FieldIDTable.ContainsKey(new Guid("b5f4c724-db97-4c6e-b3ed-1589e8e1cad7")));
            Assert.IsType<Dictionary>(root._Find(@"ObmeLix\System\Hardware", '\\'));

            // each meter ID of 011 (DeviceType) finds its own stored instance
            Assert.Equal("photometer_5_m_lx_slow", repository.TryGet<Object>(TORDAVAN.UserClient.Datatypes.DeviceType.photometer_5_m_lx_slow).Name);
            Assert.Equal("colormeter_5_m_lx_slow", repository.TryGet<Object>(TORDAVAN.UserClient.Datatypes.DeviceType.colormeter_5_m_lx_slow)?.Name);

            // an unknown command fails and the run still saves; the saved database opens again
            app._Run(options);
            Assert.False(app.Succeeded);
            Assert.NotEmpty(Directory.GetFiles(m_Dir, "*.VELNENEX"));
            var again = Open("JORDAN", "BatchApplication");
            Assert.NotNull(again);
            Assert.NotSame(repository, again._Repository.BaseRepository);
            Assert.NotNull(again._Repository.BaseRepository.TryGet<ObjectType>(batchType.ObjectID));
            Assert.Equal(main.ObjectID, again.User);
        }
    }
}
