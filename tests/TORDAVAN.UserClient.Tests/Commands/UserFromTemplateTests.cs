/*
 * Creates users through SolitUserCreator from a template user and checks the rights lists and
 * configuration the new user receives. The test first runs as the fixture's login user and expects
 * AccessDeniedException with no user left behind. It then switches the adapter's UserID to the
 * admin user for the successful case. The finally block restores the original login, so the
 * fixture is left as it was found.
 */
using System;
using System.Linq;
using TORDAVAN.UserClient.Administration;
using VELNENEX.Core;
using VELNENEX.Core.Access;
using VELNENEX.Core.Administration;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary> A user from a template (SolitUserCreator.CreateOverride) </summary>
    public class UserFromTemplateTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        [Fact]
        public void New_user_gets_the_ObmeLix_tool_and_main_user_rights_and_copies_of_the_template_configuration()
        {
            var users = _f.Repository._Root._Locate("User") as Dictionary;
            var main = users._Locate("JORDAN") as User;
            var obmelix = _f.Repository._Root._Search("ObmeLix") as Tool;
            var adapter = _f.Repository.Adapter;
            var login = adapter.UserID;

            // a new user's "Rights (Allowed)" has the (R) ACL of the user: only a holder of the Bypass right may write it
            var refused = new SolitUserCreator { Repository = _f.Repository, FullName = "Refused" };
            // The template is made with the plain UserCreator; only the SolitUserCreator.Create
            // that uses it is expected to fail.
            refused.TemplateUserId = new UserCreator { Repository = _f.Repository, FullName = "Template 0" }.Create().ObjectID;
            Assert.Throws<AccessDeniedException>(() => refused.Create());
            // The refused creation must not leave a partly built user under the User folder.
            Assert.Null(users._Search("Refused"));

            adapter.UserID = User._AdminxUserID;   // "Admin!", granted Bypass by Application._InitializeDatabase
            try
            {
                var template = new UserCreator { Repository = _f.Repository, FullName = "Template" }.Create();
                // The template's configuration gets a Link to the main user, an ObmeLix folder
                // with a Templates subfolder, and an Options folder under its existing Reports
                // folder. All three must reappear on the new user.
                template._Configuration._Create<Link>(Standard.LinkClassID, "JORDAN").Reference = main.ObjectID;
                template._Configuration._Create<Dictionary>(Standard.DictionaryClassID, "ObmeLix")
                    ._Create<Dictionary>(Standard.DictionaryClassID, "Templates");
                ((Dictionary)template._Configuration._Locate("Reports"))._Create<Dictionary>(Standard.DictionaryClassID, "Options");

                // LoginName is the name the new user is filed under, as the Locate call below
                // shows.
                var user = new SolitUserCreator { Repository = _f.Repository, FullName = "Lab Operator", LoginName = "op", TemplateUserId = template.ObjectID }.Create();

                Assert.Same(user, users._Locate("op"));
                foreach (var rights in new[] { "Rights (Allowed)", "Rights (Active)" })
                {
                    var allowed = ((Rights)user._Authorization._Search(rights)).Allowed.ToList();
                    // Both rights lists must start with the new user's own ID, followed by the
                    // main user's ID.
                    Assert.Equal(new[] { user.ObjectID, main.ObjectID }, allowed.Take(2));
                    // The tool's ID sits third from the end, ahead of the two last entries.
                    Assert.Equal(obmelix.ObjectID, allowed[allowed.Count - 3]);   // before Forms and Reports
                }
                // Each configuration entry is resolved, and the single Link named after the main
                // user is kept; its Reference must still point at that user.
                var link = user._Configuration.Objects.Select(id => _f.Repository.TryGet<VELNENEX.Core.Object>(id)).OfType<Link>().Single(l => l.Name == "JORDAN");
                Assert.Equal(main.ObjectID, link.Reference);
                var copy = user._Configuration._Search("ObmeLix") as Dictionary;
                // A different ObjectID shows the folder was copied, not shared with the template.
                Assert.NotEqual(template._Configuration._Search("ObmeLix").ObjectID, copy.ObjectID);
                Assert.NotNull(copy._Search("Templates"));
                // Locate with a backslash separator walks Configuration, Reports and Options in
                // one call.
                Assert.NotNull(user._Locate(@"Configuration\Reports\Options", '\\') as Dictionary);
            }
            finally
            {
                adapter.UserID = login;
            }
        }
    }
}
