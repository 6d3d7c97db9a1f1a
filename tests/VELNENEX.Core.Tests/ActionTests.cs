/*
 * A Save action adds one archive file, and a Compact action creates a Backup_ directory while the
 * created dictionary is still found after reopening the database.
 */
using System.IO;
using VELNENEX.Core;
using VELNENEX.Core.Actions;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class ActionTests
    {
        [Fact]
        public void Save_and_compact_actions_work_on_the_main_repository()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                // The count is taken before saving so that only the file the save adds is checked.
                int archives = Directory.GetFiles(db.Directory, "*.VELNENEX").Length;
                repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Changed");

                Save save = repository.create<Save>(Save._ClassID, false);
                save._Activate(null);
                Assert.Equal(archives + 1, Directory.GetFiles(db.Directory, "*.VELNENEX").Length);

                Compact compact = repository.create<Compact>(Compact._ClassID, false);
                compact._Activate(null);
                Assert.NotEmpty(Directory.GetDirectories(db.Directory, "Backup_*"));
                Assert.Equal("Changed", db.Open()._Repository.BaseRepository._Root._Locate("Changed")?.Name);
            }
        }
    }
}
