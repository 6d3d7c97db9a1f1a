/*
 * Checks that blob data assigned to a stored object is written, after Save, as an entry named "B"
 * plus the blob ID in the single .BLB zip archive in the database folder. A second Open on the
 * same folder must return the same bytes and MIME type. The second test replaces the blob with
 * references to its own ID, through the property and through _prop_Data._Value, and checks that
 * the entry is still written.
 */
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using VELNENEX.Core;
using VELNENEX.Core.Types;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class BlobStorageTests
    {
        [Fact]
        public void Blob_of_a_stored_object_goes_into_a_blob_archive()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                TextFile file = repository._Root._Create<TextFile>(TextFile._ClassID, "notes.txt");
                byte[] content = Encoding.ASCII.GetBytes("lamp data");
                file.Data = new Blob.BlobData("text/plain", content);
                // The blob ID is already valid on assignment, before any Save.
                Assert.True(file.Data.ID.IsValid());
                Assert.Equal(content, file.Data.Data);
                repository.Save();

                // Single() fails the test if Save wrote no archive or more than one.
                string archive = Directory.GetFiles(db.Directory, "*.BLB").Single();
                using (var zip = new ZipFile(archive))
                {
                    // FindEntry with ignoreCase true returns the entry index, or -1 when no such
                    // entry exists.
                    Assert.True(zip.FindEntry("B" + file.Data.ID, true) >= 0);
                }

                // the reopened object refers to the same blob
                TextFile reopened = db.Open()._Repository.BaseRepository._Root._Locate("notes.txt") as TextFile;
                // The object comes from a second Open on the same folder, so these bytes were read
                // back from disk. The as cast gives null for a non-TextFile, which makes this line
                // throw.
                Assert.Equal(content, reopened.Data.Data);
                Assert.Equal("text/plain", reopened.Data.MimeType);
            }
        }

        [Fact]
        public void Setting_a_reference_to_the_held_blob_keeps_the_blob()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                TextFile file = repository._Root._Create<TextFile>(TextFile._ClassID, "notes.txt");
                byte[] content = Encoding.ASCII.GetBytes("lamp data");
                file.Data = new Blob.BlobData("text/plain", content);
                // Both routes replace the held blob with a reference to that same ID, and the
                // archive check below requires the blob to survive.
                file.Data = Blob.BlobData.CreateReference(file.Data.ID);
                file._prop_Data._Value = Blob.BlobData.CreateReference(file.Data.ID);
                repository.Save();

                string archive = Directory.GetFiles(db.Directory, "*.BLB").Single();
                using (var zip = new ZipFile(archive))
                {
                    Assert.True(zip.FindEntry("B" + file.Data.ID, true) >= 0);
                }
            }
        }
    }
}
