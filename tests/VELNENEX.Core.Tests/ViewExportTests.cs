using System.IO;
using VELNENEX.Core;
using Xunit;

namespace VELNENEX.Core.Tests
{
    /// <summary>
    /// Job 6, view export: in an export with separate dictionary files, a KeyValue named "view[...]"
    /// is written by ExportViewContext (names instead of IDs: $class, @object, ~path; Defines only
    /// for named external entries). Reading such a file back is not covered: ImportContext knows
    /// only IDs and &lt;Define&gt;d names (see notes/012.md).
    /// </summary>
    public class ViewExportTests
    {
        [Fact]
        public void View_key_value_is_written_in_the_view_format()
        {
            using (var source = new TestDatabase())
            {
                IRepository repository = source.Open()._Repository.BaseRepository;
                Dictionary folder = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Forms");
                folder.Group = folder.ObjectID;
                TextObject text = folder._Create<TextObject>(TextObject._ClassID, "Layout text");
                text.Group = folder.ObjectID;
                text.MultilineText = "columns";
                KeyValue view = folder._Create<KeyValue>(KeyValue._ClassID, "view[Lamps]");
                view.Group = folder.ObjectID;
                view.Key = Standard.DictionaryClassID;
                view.Value = text.ObjectID;

                string file = Path.Combine(source.Directory, "forms.xml");
                var export = new ExportContext(repository, file, true, true);
                export.Export(folder.ObjectID);
                export.Close();

                string viewXml = File.ReadAllText(Path.Combine(source.Directory, "Forms", "view[Lamps].xml"));
                Assert.Contains("Main=\"@view[Lamps]\"", viewXml);
                Assert.Contains("<Object Name=\"view[Lamps]\" ID=\"@view[Lamps]\" Class=\"$KeyValue\">", viewXml);
                Assert.Contains("<Field Name=\"Key\">$Folder</Field>", viewXml);
                Assert.Contains("<Field Name=\"Value\">@Layouttext</Field>", viewXml);
                Assert.DoesNotContain(text.ObjectID.ToString(), viewXml);
                // the other object of the dictionary keeps the normal format with IDs
                Assert.Contains("<Object ID=\"" + text.ObjectID + "\"", File.ReadAllText(Path.Combine(source.Directory, "Forms", "Layout text.xml")));
            }
        }
    }
}
