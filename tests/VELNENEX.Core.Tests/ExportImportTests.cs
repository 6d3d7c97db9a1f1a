/*
 * Exports object trees from one test database and imports them into another through
 * ImportContextHelper.ImportXML. The tests check that objects keep their IDs, names and text.
 * Three writers are covered: ExportContext into one file, ExportContext with dictionaries in
 * separate files, and XportContext. Two more tests give ImportXML a hand-written file whose
 * container holds an empty element, and a file that does not exist.
 */
using System.Collections.Generic;
using System.IO;
using VELNENEX.Core;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class ExportImportTests
    {
        [Fact]
        public void Exported_tree_is_imported_into_another_database()
        {
            using (var source = new TestDatabase())
            using (var target = new TestDatabase())
            {
                IRepository repository = source.Open()._Repository.BaseRepository;
                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Export");
                folder.Group = folder.ObjectID;
                Dictionary child = folder._Create<Dictionary>(Standard.DictionaryClassID, "Child");
                child.Group = child.ObjectID;

                string file = Path.Combine(source.Directory, "export.xml");
                // The file is read only after Close. The child appears in it as an Object element
                // carrying its own ID.
                var export = new ExportContext(repository, file, true, false);
                export.Export(folder.ObjectID);
                export.Close();
                Assert.Contains("<Object ID=\"" + child.ObjectID + "\"", File.ReadAllText(file));

                // a failed export is thrown to the caller and leaves a closed, well-formed file
                string missing = Path.Combine(source.Directory, "missing.xml");
                Assert.ThrowsAny<System.Exception>(() => new ExportContext(repository, missing, false, false).Export(ObjectID.New()));
                // XDocument.Load throws on malformed XML, so this line is the well-formedness
                // check.
                System.Xml.Linq.XDocument.Load(missing);

                Application app2 = target.Open();
                IRepository repository2 = app2._Repository.BaseRepository;
                Dictionary root2 = repository2._Root;
                // ImportXML places the tree under root2 and returns the IDs of the file's main
                // objects, here only the exported folder. The imported objects keep the IDs they
                // had in the source database.
                List<ObjectID> main = ImportContextHelper.ImportXML(app2, repository2, root2, root2._prop_Objects, ObjectID.Null, file);
                Assert.Equal(new[] { folder.ObjectID }, main);
                Dictionary imported = root2._Locate("Export") as Dictionary;
                Assert.NotNull(imported);
                Assert.Equal(folder.ObjectID, imported.ObjectID);
                Assert.Equal(child.ObjectID, (imported._Locate("Child") as Dictionary)?.ObjectID);
            }
        }

        [Fact]
        public void Dictionaries_exported_to_separate_files_are_imported_back()
        {
            using (var source = new TestDatabase())
            using (var target = new TestDatabase())
            {
                IRepository repository = source.Open()._Repository.BaseRepository;
                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Top");
                folder.Group = folder.ObjectID;
                Dictionary inner = folder._Create<Dictionary>(Standard.DictionaryClassID, "Inner");
                inner.Group = inner.ObjectID;
                TextObject text = inner._Create<TextObject>(TextObject._ClassID, "Text");
                text.Group = inner.ObjectID;
                text.MultilineText = "line 1\nline 2";

                string file = Path.Combine(source.Directory, "top.xml");
                // The second flag writes dictionaries to separate files, which the main file
                // refers to through File elements. Import follows those references to restore
                // Inner and its text.
                var export = new ExportContext(repository, file, true, true);
                export.Export(folder.ObjectID);
                export.Close();
                Assert.Contains("<File Path=", File.ReadAllText(file));

                Application app2 = target.Open();
                IRepository repository2 = app2._Repository.BaseRepository;
                Dictionary root2 = repository2._Root;
                Assert.NotNull(ImportContextHelper.ImportXML(app2, repository2, root2, root2._prop_Objects, ObjectID.Null, file));
                TextObject imported = repository2.tryGet<TextObject>(text.ObjectID);
                // The line break in the text survives the round trip.
                Assert.Equal("line 1\nline 2", imported?.MultilineText);
                Assert.Equal(inner.ObjectID, (root2._Locate("Top") as Dictionary)?._Locate("Inner")?.ObjectID);
            }
        }

        [Fact]
        public void Xport_context_output_is_imported_back()
        {
            using (var source = new TestDatabase())
            using (var target = new TestDatabase())
            {
                IRepository repository = source.Open()._Repository.BaseRepository;
                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Xported");
                folder.Group = folder.ObjectID;
                TextObject text = folder._Create<TextObject>(TextObject._ClassID, "Note");
                text.Group = folder.ObjectID;
                text.MultilineText = "xport";

                string file = Path.Combine(source.Directory, "xport.xml");
                // XportContext writes through its own writer, and ImportXML reads its output just
                // as it reads ExportContext's.
                var xport = new XportContext(repository, file);
                xport.Export(folder.ObjectID);
                xport.Close();

                Application app2 = target.Open();
                IRepository repository2 = app2._Repository.BaseRepository;
                Dictionary root2 = repository2._Root;
                Assert.NotNull(ImportContextHelper.ImportXML(app2, repository2, root2, root2._prop_Objects, ObjectID.Null, file));
                Assert.Equal("xport", repository2.tryGet<TextObject>(text.ObjectID)?.MultilineText);
                Assert.Equal(folder.ObjectID, root2._Locate("Xported")?.ObjectID);
            }
        }

        [Fact]
        public void Element_after_an_empty_element_is_imported_into_its_own_place()
        {
            using (var db = new TestDatabase())
            {
                Application app = db.Open();
                IRepository repository = app._Repository.BaseRepository;
                Dictionary root = repository._Root;
                ObjectID catalogID = ObjectID.New();
                System.Guid fieldID = System.Guid.NewGuid();
                string file = Path.Combine(db.Directory, "catalog.xml");
                // In this hand-written file, Main names the catalog. Its Fields container holds an
                // empty Element followed by one with a FieldReference.
                File.WriteAllText(file,
                    "<VELNENEX Version=\"1.0\" Main=\"" + catalogID + "\">" +
                    "<Object ID=\"" + catalogID + "\" Class=\"" + FieldCatalog._ClassID + "\" Name=\"Catalog\">" +
                    "<Field Name=\"Fields\"><Container><Element/>" +
                    "<Element><FieldReference Class=\"" + Standard.DictionaryClassID + "\" Field=\"" + fieldID + "\"/></Element>" +
                    "</Container></Field></Object></VELNENEX>");

                Assert.NotNull(ImportContextHelper.ImportXML(app, repository, root, root._prop_Objects, ObjectID.Null, file));
                FieldCatalog catalog = repository.tryGet<FieldCatalog>(catalogID);
                // The empty element still yields an entry with an empty field ID. The following
                // element's reference therefore lands at index 1 instead of filling index 0.
                Assert.Equal(2, catalog.Fields.Count);
                Assert.Equal(System.Guid.Empty, catalog.Fields[0].FieldID);
                Assert.Equal(fieldID, catalog.Fields[1].FieldID);
            }
        }

        [Fact]
        public void Import_of_a_missing_file_fails_and_appends_nothing()
        {
            using (var db = new TestDatabase())
            {
                Application app = db.Open();
                Dictionary root = app._Repository.BaseRepository._Root;
                int count = root.Objects.Count;
                // A file that does not exist makes ImportXML return null, and root gets no new
                // objects.
                Assert.Null(ImportContextHelper.ImportXML(app, app._Repository, root, root._prop_Objects, ObjectID.Null, Path.Combine(db.Directory, "none.xml")));
                Assert.Equal(count, root.Objects.Count);
            }
        }
    }
}
