/*
 * Covers what a new database holds after its first open. With the initial XML present, the tests
 * check the root user, the imported User dictionary with an Admin login and a Server link, the
 * tool rights and the Bypass identifier. With -initialize pointing at a file that does not exist,
 * only the root remains and no login succeeds.
 */
using System.Linq;
using System.Threading;
using VELNENEX.Core;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class InitializeDatabaseTests
    {
        /// <summary>
        /// Tool IDs that are looked for in the Allowed lists of the root and the Admin! user below.
        /// </summary>
        static readonly ObjectID ToolRight1 = new ObjectID("bbea4aef-7e5b-4c7d-bf37-56f482e2fcfb");
        static readonly ObjectID ToolRight2 = new ObjectID("5d01acf0-405d-11dd-ae16-0800200c9a66");

        [Fact]
        public void New_database_from_xml_has_root_users_and_rights()
        {
            using (var db = new TestDatabase())
            {
                Application app = db.Open();
                IRepository repository = app._Repository.BaseRepository;
                // The repository's Root ID resolves to a User object, so the top of the tree is
                // itself a user.
                User root = repository.tryGet<User>(repository.Root);
                Assert.Equal("Database root", root.Name);

                // the imported User dictionary holds the user of -u, plus the Server link
                Dictionary users = root._Search("User", false) as Dictionary;
                Assert.NotNull(users);
                Assert.NotNull(users._Locate("Admin") as User);
                Assert.NotNull(users._Search("Server", false) as Link);
                // An empty password is enough for Admin, and the login result is the ID of that
                // user object.
                Assert.Equal(users._Locate("Admin").ObjectID, repository.Login("Admin", "", CancellationToken.None));

                // root and the "Admin!" user get the two tool rights named by _InitializeDatabase
                var rootRights = root._Rights.Allowed.ToList();
                Assert.Contains(ToolRight1, rootRights);
                Assert.Contains(ToolRight2, rootRights);
                User admin = repository.tryGet<User>(User._AdminxUserID);
                Assert.Equal("Admin!", admin.Name);
                Assert.Contains(ToolRight1, admin._Rights.Allowed.ToList());
                Assert.NotNull(root._Authorization._Search("Bypass", false) as Identifier);
            }
        }

        [Fact]
        public void Missing_initial_xml_leaves_only_the_root_structure()
        {
            using (var db = new TestDatabase())
            {
                // -s makes the options standalone and -basedir points at the temporary folder, so
                // the missing XML is the only difference from a normal open.
                var options = new Options(new[] { "-s", "-basedir=" + db.Directory, "-initialize=" + db.Directory + "/missing.xml", "-u=Admin", "-a=StandaloneApplication" });
                IRepository repository = Application._Connect(options);
                Assert.NotNull(repository._Root);
                Assert.Null(repository._Root._Search("User", false));
                Assert.False(repository.Login("Admin", "", CancellationToken.None).IsValid());
            }
        }
    }
}
