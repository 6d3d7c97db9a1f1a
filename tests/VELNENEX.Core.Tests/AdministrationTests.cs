/*
 * Checks the administration helpers against a fresh test database. AclManager assigns or clears an
 * ACL on a folder, and with IncludeSubobjects on the folder below it as well. It refuses an ACL
 * that it reports as locking the user out. UserCreator adds a user under the root's User folder
 * and refuses a name that is already taken.
 */
using System;
using VELNENEX.Core;
using VELNENEX.Core.Administration;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class AdministrationTests
    {
        /// <summary>
        /// Every ACL that these tests expect to keep the user in grants this ID both read and
        /// write; an ACL without it is expected to lock the user out.
        /// </summary>
        static readonly ObjectID ToolVelnenex = new ObjectID("bbea4aef-7e5b-4c7d-bf37-56f482e2fcfb");

        [Fact]
        public void Acl_manager_applies_an_acl_to_a_tree_unless_it_locks_the_user_out()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Tree");
                folder.Group = folder.ObjectID;
                Dictionary child = folder._Create<Dictionary>(Standard.DictionaryClassID, "Leaf");
                child.Group = child.ObjectID;

                // The only read entry in this ACL is a freshly made ID, so LocksOutUser must
                // report true for it, and nothing is applied.
                ACL foreign = repository.create<ACL>(Standard.ACLClassID, false);
                foreign.Read.Append(Standard.IdentifierClassID, ObjectID.New());
                Assert.True(new AclManager(folder, foreign).LocksOutUser());

                ACL own = repository.create<ACL>(Standard.ACLClassID, false);
                own.Read.Append(Standard.IdentifierClassID, ToolVelnenex);
                own.Write.Append(Standard.IdentifierClassID, ToolVelnenex);
                // LocksOutUser is asked before Apply, as a caller would ask. IncludeSubobjects
                // makes Apply set the ACL on Leaf too, which the last assertion checks.
                var manager = new AclManager(folder, own) { IncludeSubobjects = true };
                Assert.False(manager.LocksOutUser());
                Assert.True(manager.Apply());
                Assert.Equal(own.ObjectID, folder.ACL);
                Assert.Equal(own.ObjectID, child.ACL);
            }
        }

        [Fact]
        public void User_creator_adds_a_user_and_refuses_a_taken_name()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                // FullName has three spaces between the words. The created user's name has them
                // collapsed to one, and the user is listed under that name in the root's User
                // folder.
                var creator = new UserCreator { Repository = repository, FullName = "Lab   Operator", Password = "pw" };
                User created = creator.Create();
                Assert.Equal("Lab Operator", created.Name);
                Dictionary users = repository._Root._Search("User", false) as Dictionary;
                Assert.Equal(created.ObjectID, users._Locate("Lab Operator")?.ObjectID);

                // Asking for the same name again, with no password set, must throw
                // NameAlreadyInUseException instead of adding a second user.
                var again = new UserCreator { Repository = repository, FullName = "Lab Operator" };
                Assert.Throws<NameAlreadyInUseException>(() => again.Create());
            }
        }

        [Fact]
        public void Acl_manager_with_no_acl_clears_the_acl()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Cleared");
                folder.Group = folder.ObjectID;
                Dictionary child = folder._Create<Dictionary>(Standard.DictionaryClassID, "Leaf");
                child.Group = child.ObjectID;
                ACL own = repository.create<ACL>(Standard.ACLClassID, false);
                own.Read.Append(Standard.IdentifierClassID, ToolVelnenex);
                own.Write.Append(Standard.IdentifierClassID, ToolVelnenex);
                // Both objects start with the ACL set, so the clearing below has something to
                // remove.
                folder.ACL = own.ObjectID;
                child.ACL = own.ObjectID;

                // A null ACL makes Apply clear the ACL, first on the child alone and then on the
                // folder with IncludeSubobjects.
                Assert.True(new AclManager(child, null).Apply());
                Assert.True(child.ACL.IsNull());
                Assert.True(new AclManager(folder, null) { IncludeSubobjects = true }.Apply());
                Assert.True(folder.ACL.IsNull());
            }
        }
    }
}
