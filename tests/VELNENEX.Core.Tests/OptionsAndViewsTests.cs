/*
 * Builds a Forms dictionary in a tool's configuration, with Views and Options subdictionaries
 * whose KeyValue entries map a class ID to a view object or to a dictionary of options. The test
 * then checks that FindView, FindOption and AllOptions of the application follow these entries. A
 * class without an entry of its own is served by the entry of its base class, and a class that
 * matches no entry gives null.
 */
using System.Linq;
using VELNENEX.Core;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class OptionsAndViewsTests
    {
        static readonly ObjectID ToolVelnenex = new ObjectID("bbea4aef-7e5b-4c7d-bf37-56f482e2fcfb");

        [Fact]
        public void Views_and_options_are_found_through_the_users_tools_and_base_classes()
        {
            using (var db = new TestDatabase())
            {
                Application app = db.Open();
                IRepository repository = app._Repository.BaseRepository;
                // The tool is fetched by its fixed ID so that entries can be placed in its
                // configuration, where the application lookups below search.
                Tool tool = repository.TryGet<Tool>(ToolVelnenex);
                Dictionary forms = tool._Configuration._Create<Dictionary>(Standard.DictionaryClassID, "Forms");

                // Forms\Views: class -> view object
                Dictionary views = forms._Create<Dictionary>(Standard.DictionaryClassID, "Views");
                TextObject view = views._Create<TextObject>(TextObject._ClassID, "Folder view");
                KeyValue viewKey = views._Create<KeyValue>(KeyValue._ClassID, "Dictionary");
                viewKey.Key = Standard.DictionaryClassID;
                viewKey.Value = view.ObjectID;

                // Forms\Options: class -> dictionary of options
                Dictionary options = forms._Create<Dictionary>(Standard.DictionaryClassID, "Options");
                Dictionary folderOptions = options._Create<Dictionary>(Standard.DictionaryClassID, "Folder options");
                OptionString color = folderOptions._Create<OptionString>(OptionString._ClassID, "Color");
                KeyValue optionKey = options._Create<KeyValue>(KeyValue._ClassID, "Dictionary");
                optionKey.Key = Standard.DictionaryClassID;
                optionKey.Value = folderOptions.ObjectID;

                Assert.Equal(view.ObjectID, app.FindView<TextObject>("Forms", "Views", Standard.DictionaryClassID)?.ObjectID);
                // Identifier derives from Dictionary and has no view of its own
                Assert.Equal(view.ObjectID, app.FindView<TextObject>("Forms", "Views", Standard.IdentifierClassID)?.ObjectID);
                // No entry matches Link in this setup, so FindView returns null instead of
                // throwing.
                Assert.Null(app.FindView<TextObject>("Forms", "Views", Standard.LinkClassID));

                Assert.Equal(color.ObjectID, app.FindOption<OptionString>("Forms", "Options", Standard.DictionaryClassID, "Color")?.ObjectID);
                // FindOption matches the option's name inside the dictionary found for the class;
                // "Size" does not exist there, so the result is null.
                Assert.Null(app.FindOption<OptionString>("Forms", "Options", Standard.DictionaryClassID, "Size"));
                // AllOptions yields exactly the one option held in the class's options dictionary.
                Assert.Equal(new[] { color.ObjectID }, app.AllOptions("Forms", "Options", Standard.DictionaryClassID).Select(o => o.ObjectID).ToArray());
            }
        }
    }
}
