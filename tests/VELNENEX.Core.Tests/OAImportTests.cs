/*
 * Tests the OA text import. A translation INI stored as a TextFile in the OA dictionary under the
 * root maps the OA class TEXTOBJECT and field TEXT to database IDs, and ImportOAContext reads a
 * .oa file into a target dictionary. Only objects marked EXPORTED end up in the target, and fields
 * with no translation are skipped. A file whose only class has no translation makes ImportOA
 * return false.
 */
using System.IO;
using System.Text;
using VELNENEX.Core;
using VELNENEX.Core.Types;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class OAImportTests
    {
        // translation INI (kept in the database as a TextFile) mapping OA class and field names
        static void AddTranslations(IRepository repository)
        {
            Dictionary translations = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "OA");
            TextFile ini = translations._Create<TextFile>(TextFile._ClassID, "textobject.ini");
            // The [COMPLEX] section maps class names to class IDs and the [FIELDS] section maps
            // field names to field IDs; the IDs are written in their string form.
            string text = "; OA translations\r\n[COMPLEX]\r\nTEXTOBJECT=" + TextObject._ClassID + "\r\n[FIELDS]\r\nTEXT=" + TextObject._fieldID_MultilineText + "\r\n";
            ini.Data = new Blob.BlobData("text/plain", Encoding.ASCII.GetBytes(text));
        }

        [Fact]
        public void Oa_program_file_is_imported_through_its_translations()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                AddTranslations(repository);
                string file = Path.Combine(db.Directory, "program.oa");
                File.WriteAllText(file,
                    "OBJECT Helper ('TEXTOBJECT') {\r\n  OBJECT_NAME : 'Not exported'\r\n}\r\n" +
                    "EXPORTED OBJECT Note ('TEXTOBJECT') {\r\n  OBJECT_NAME : 'Note 1'\r\n  TEXT : 'hello'\r\n  UNKNOWN : 'ignored'\r\n}\r\n");
                Dictionary target = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Imported");

                // "OA" names the translations dictionary created by AddTranslations; the file path
                // is passed both to the constructor and to ImportOA.
                var context = new ImportOAContext(repository, "OA", file);
                Assert.True(context.ImportOA(file, target, ObjectID.Null));
                // A count of 1 shows that Helper, which lacks EXPORTED, was not added, and that
                // OBJECT_NAME became the name used by _Locate.
                Assert.Equal(1, target.Objects.Count);
                TextObject note = target._Locate("Note 1") as TextObject;
                Assert.Equal("hello", note?.MultilineText);
            }
        }

        [Fact]
        public void Oa_file_with_an_unknown_class_exports_nothing()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                AddTranslations(repository);
                string file = Path.Combine(db.Directory, "bad.oa");
                File.WriteAllText(file, "EXPORTED OBJECT X ('NOSUCHCLASS') {\r\n  OBJECT_NAME : 'X'\r\n}\r\n");
                Dictionary target = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Imported");

                Assert.False(new ImportOAContext(repository, "OA", file).ImportOA(file, target, ObjectID.Null));
                Assert.Equal(0, target.Objects.Count);
            }
        }
    }
}
