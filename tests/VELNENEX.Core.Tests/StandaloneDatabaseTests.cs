/*
 * Tests the file life cycle of a standalone database. Saved objects land in .VELNENEX files in the
 * folder and are read back by a second application. Compact(false) leaves a Backup_ folder that
 * Purge(-1) deletes. Compact(true) splits the store in two archives, and the root ID and all
 * objects stay readable afterwards.
 */
using System.IO;
using System.Linq;
using VELNENEX.Core;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class StandaloneDatabaseTests
    {
        [Fact]
        public void Standalone_database_is_created_stored_reopened_compacted_and_purged()
        {
            using (var db = new TestDatabase())
            {
                Application app = db.Open();
                Assert.IsType<StandaloneApplication>(app);
                IRepository repository = app._Repository.BaseRepository;
                Assert.IsType<StandaloneRepository>(repository);

                // create gives a free object; setting Parent and appending its ID to the root's
                // Objects places it under the root, and it leads its own group.
                Dictionary data = repository.create<Dictionary>(Standard.DictionaryClassID, false);
                data.Name = "Measurements";
                data.Parent = repository.Root;
                data.Group = data.ObjectID;
                repository._Root.Objects.Append(Standard.ObjectClassID, data.ObjectID);
                repository.Save();
                Assert.NotEmpty(Directory.GetFiles(db.Directory, "*.VELNENEX"));

                // a second application on the same folder reads the saved objects back
                Application reopened = db.Open();
                IRepository repository2 = reopened._Repository.BaseRepository;
                // Each Open builds a new repository instance, so the object found here comes from
                // the saved files and is matched by ObjectID.
                Assert.NotSame(repository, repository2);
                Dictionary found = repository2._Root._Locate("Measurements") as Dictionary;
                Assert.NotNull(found);
                Assert.Equal(data.ObjectID, found.ObjectID);

                // compact moves the old archives into a backup folder; purge removes that folder
                repository2.Compact(false);
                Assert.Single(Directory.GetDirectories(db.Directory, "Backup_*"));
                // A reopen after compaction still finds the object, so the compacted archive holds
                // it.
                Assert.Equal("Measurements", (db.Open()._Repository.BaseRepository._Root._Locate("Measurements") as Dictionary)?.Name);
                repository2.Purge(-1);
                Assert.Empty(Directory.GetDirectories(db.Directory, "Backup_*"));
            }
        }

        [Fact]
        public void Compaction_separates_unreachable_objects_but_keeps_root_and_them()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                // The orphan is never linked to a parent or container, unlike Kept, which _Create
                // places under the root.
                Dictionary orphan = repository.create<Dictionary>(Standard.DictionaryClassID, false);
                orphan.Name = "Orphan";
                Dictionary kept = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Kept");
                repository.Save();

                repository.Compact(true);
                // unreachable objects go into the first archive (without a root), the reachable ones into the second
                Assert.Equal(2, Directory.GetFiles(db.Directory, "*.VELNENEX").Length);

                IRepository reopened = db.Open()._Repository.BaseRepository;
                Assert.Equal(repository.Root, reopened.Root);
                Assert.Equal(kept.ObjectID, reopened._Root._Locate("Kept")?.ObjectID);
                // The orphan is still found by its ID, though no path from the root leads to it.
                Assert.Equal("Orphan", reopened.tryGet<Dictionary>(orphan.ObjectID)?.Name);
            }
        }
    }
}
