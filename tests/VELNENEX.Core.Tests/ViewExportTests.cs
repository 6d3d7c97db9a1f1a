using System.IO;
using VELNENEX.Core;
using Xunit;

namespace VELNENEX.Core.Tests
{
    /// <summary>
    /// View export: in an export with separate dictionary files, a KeyValue named "view[...]"
    /// is written by ExportViewContext (names instead of IDs: $class, @object, ~path; Defines only
    /// for named external entries), and the export imports into another database: the objects of
    /// the view's group come back under new IDs.
    /// </summary>
    public class ViewExportTests
    {
        [Fact]
        public void View_key_value_is_written_in_the_view_format_and_imported_back()
        {
            using (var source = new TestDatabase())
            using (var target = new TestDatabase())
            {
                IRepository repository = source.Open()._Repository.BaseRepository;
                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Forms");
                folder.Group = folder.ObjectID;
                // two views, each leading the group of its own layout text of the same name
                foreach (string lamp in new[] { "Lamps", "Bulbs" })
                {
                    KeyValue view = folder._Create<KeyValue>(KeyValue._ClassID, "view[" + lamp + "]");
                    view.Group = view.ObjectID;
                    TextObject text = repository.create<TextObject>(TextObject._ClassID, false);
                    text.Name = "Layout text";
                    text.Parent = view.ObjectID;
                    text.Group = view.ObjectID;
                    text.MultilineText = lamp + " columns";
                    view.Key = Standard.DictionaryClassID;
                    view.Value = text.ObjectID;
                }

                string file = Path.Combine(source.Directory, "forms.xml");
                var export = new ExportContext(repository, file, true, true);
                export.Export(folder.ObjectID);
                export.Close();

                string viewXml = File.ReadAllText(Path.Combine(source.Directory, "Forms", "view[Lamps].xml"));
                Assert.Contains("Main=\"@view[Lamps]\"", viewXml);
                Assert.Contains("<Object Name=\"view[Lamps]\" ID=\"@view[Lamps]\" Class=\"$KeyValue\">", viewXml);
                Assert.Contains("<Field Name=\"Key\">$Folder</Field>", viewXml);
                Assert.Contains("<Field Name=\"Value\">@Layouttext</Field>", viewXml);
                Assert.DoesNotContain(folder._Locate("view[Lamps]").ObjectID.ToString(), viewXml);

                Application app2 = target.Open();
                IRepository repository2 = app2._Repository.BaseRepository;
                Dictionary root2 = repository2._Root;
                Assert.NotNull(ImportContextHelper.ImportXML(app2, repository2, root2, root2._prop_Objects, ObjectID.Null, file));
                foreach (string lamp in new[] { "Lamps", "Bulbs" })
                {
                    var view = (root2._Locate("Forms") as Dictionary)?._Search("view[" + lamp + "]") as KeyValue;
                    Assert.Equal(Standard.DictionaryClassID, view?.Key);
                    Assert.Equal(lamp + " columns", repository2.tryGet<TextObject>(view.Value)?.MultilineText);
                }
            }
        }
    }
}
