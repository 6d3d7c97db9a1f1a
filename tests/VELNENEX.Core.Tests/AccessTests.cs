/*
 * The tests check ACL-based access on a test database. A folder gets an ACL whose read list holds
 * one identifier; the admin can read but not write until a write entry is appended, and that entry
 * is seen at once, while a newly created user whose rights share nothing with the ACL cannot read.
 * The second test subscribes to the ACL's Changed event before appending another entry and checks
 * that the earlier read entry still grants access.
 */
using VELNENEX.Core;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class AccessTests
    {
        static readonly ObjectID ToolVelnenex = new ObjectID("bbea4aef-7e5b-4c7d-bf37-56f482e2fcfb");
        static readonly ObjectID ToolStandardUser = new ObjectID("5d01acf0-405d-11dd-ae16-0800200c9a66");

        [Fact]
        public void Acl_grants_read_and_write_through_the_users_rights()
        {
            using (var db = new TestDatabase())
            {
                Application app = db.Open();
                IRepository repository = app._Repository.BaseRepository;
                User admin = app._User;
                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Protected");

                ACL acl = repository.create<ACL>(Standard.ACLClassID, false);
                acl.Read.Append(Standard.IdentifierClassID, ToolStandardUser);
                folder.ACL = acl.ObjectID;

                IObjectProperty prop = folder._ObjectProperty;
                // Reading succeeds because the admin's rights include the identifier in the read
                // list; nothing grants writing yet.
                Assert.True(prop.IsReadable(admin._Rights._Allowed));
                Assert.False(prop.IsWriteable(admin._Rights._Allowed));

                // a right added later is seen at once through the ACL's change tracking
                acl.Write.Append(Standard.IdentifierClassID, ToolVelnenex);
                Assert.True(prop.IsWriteable(admin._Rights._Allowed));

                // a user whose rights share nothing with the ACL gets no access
                User other = repository._Root._Create<User>(User._ClassID, "Other");
                other._InitializeUser(repository, false, "");
                Assert.False(prop.IsReadable(other._Rights._Allowed));
            }
        }

        [Fact]
        public void Acl_entries_added_after_a_change_subscription_keep_the_earlier_ones()
        {
            using (var db = new TestDatabase())
            {
                Application app = db.Open();
                IRepository repository = app._Repository.BaseRepository;
                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Watched");
                Dictionary other = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Other");

                ACL acl = repository.create<ACL>(Standard.ACLClassID, false);
                acl.Read.Append(Standard.IdentifierClassID, ToolVelnenex);
                folder.ACL = acl.ObjectID;
                // The handler does nothing; only the subscription matters for this test.
                acl.Changed += sender => { };
                acl.Read.Append(Standard.IdentifierClassID, other.ObjectID);

                // Access still comes from the read entry appended before the subscription.
                Assert.True(folder._ObjectProperty.IsReadable(app._User._Rights._Allowed));
            }
        }
    }
}
