/*
 * Checks that a group manager finds a member by its group ID and name, returns an invalid ID for
 * an unknown name, and still finds the same member after the saved database is opened again
 * through a new repository.
 */
using VELNENEX.Core;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class GroupTests
    {
        [Fact]
        public void Group_members_are_found_by_name_and_survive_a_reopen()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Folder");
                // The folder leads its own group, and the child joins that group by carrying the
                // folder's ID before it is registered.
                folder.Group = folder.ObjectID;
                Dictionary child = folder._Create<Dictionary>(Standard.DictionaryClassID, "Member");
                child.Group = folder.ObjectID;
                GroupManager.GetGroupManager(repository.MainRepository).Register(child, true);

                IGroupManager groups = GroupManager.GetGroupManager(repository.MainRepository);
                Assert.Equal(child.ObjectID, groups.FindMember(folder.ObjectID, "Member"));
                Assert.False(groups.FindMember(folder.ObjectID, "Nobody").IsValid());
                repository.Save();

                // The second Open reads the saved files, so this lookup depends on the Save above
                // having stored the membership.
                IRepository reopened = db.Open()._Repository.BaseRepository;
                Dictionary folder2 = reopened._Root._Locate("Folder") as Dictionary;
                Assert.Equal(child.ObjectID, GroupManager.GetGroupManager(folder2._Repository).FindMember(folder2.ObjectID, "Member"));
            }
        }
    }
}
