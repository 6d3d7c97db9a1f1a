/*
 * Saves a connection profile to XML, reads it back and merges it into command-line Options. It
 * then builds an argument string with OptionsArgumentsBuilder and parses that string again.
 */
using System.IO;
using VELNENEX.Core;
using VELNENEX.Core.ConnectionConfiguration;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class ConnectionProfileTests
    {
        [Fact]
        public void Connection_profile_round_trips_and_fills_only_unset_options()
        {
            using (var db = new TestDatabase())
            {
                var profile = new Configuration { User = "Operator", Password = "secret", Host = "labhost", Port = 1970, DatabasePath = db.Directory };
                string file = Path.Combine(db.Directory, "connection.xml");
                Document.FromConfiguration(profile).Save(file);
                Assert.DoesNotContain("secret", File.ReadAllText(file));    // the password is stored encrypted

                Configuration read = Document.Load(file).Parse();
                Assert.Equal("Operator", read.User);
                Assert.Equal("secret", read.Password);
                Assert.Equal(1970, read.Port);

                var options = new Options(new[] { "-u=CmdUser" });
                // Set fills only the options that the command line left unset. User stays CmdUser
                // while Host and Port come from the profile; passing true lets the profile
                // overwrite User as well.
                options.Set(read);
                Assert.Equal("CmdUser", options.User);
                Assert.Equal("labhost", options.Host);
                Assert.Equal(1970, options.Port);
                options.Set(read, true);
                Assert.Equal("Operator", options.User);

                // A host made only of whitespace is left out of the built arguments, so no -host
                // option appears, and the other values parse back unchanged.
                var builder = new OptionsArgumentsBuilder { Application = "StandaloneApplication", User = "Operator", Port = 1970, Host = " " };
                var rebuilt = new Options(builder.ToString());
                Assert.Equal("StandaloneApplication", rebuilt.Application);
                Assert.Equal("Operator", rebuilt.User);
                Assert.Equal(1970, rebuilt.Port);
                Assert.DoesNotContain("-host", builder.ToString());
            }
        }
    }
}
