/*
 * Checks how Options merges its sources. The command line is read first, an -args file then
 * overrides it, and an -i profile from the [ARGLIST] section of options.ini is applied last. Both
 * tests write options.ini next to the running executable and delete it in finally, so the file
 * cannot affect later tests.
 */
using System.IO;
using VELNENEX.Core;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void Options_come_from_command_line_arguments_file_and_ini_profile()
        {
            using (var db = new TestDatabase())
            {
                string argsFile = Path.Combine(db.Directory, "start.args");
                // The line starting with # is skipped, and one line may hold several options
                // separated by spaces.
                File.WriteAllLines(argsFile, new[] { "# comment", "-u=FileUser -r=Data.Folder" });
                // Options looks for options.ini next to the executable (System.Windows.Forms.Application.ExecutablePath)
                var forms = System.Type.GetType("System.Windows.Forms.Application, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
                // The Windows Forms type is resolved at run time by its full assembly name, and
                // its static ExecutablePath gives the folder that holds options.ini.
                string iniDir = Path.GetDirectoryName((string)forms.GetProperty("ExecutablePath").GetValue(null));
                string iniFile = Path.Combine(iniDir, "options.ini");
                File.WriteAllText(iniFile, "[ARGLIST]\nLAB=-host=labserver -port=2001\n");
                try
                {
                    // "leftover" has no dash and does not make the constructor fail.
                    var options = new Options(new[] { "-s", "-u=CmdUser", "-port=1960", "-args=" + argsFile, "-i=LAB", "leftover" });
                    Assert.True(options.Standalone);
                    Assert.Equal("FileUser", options.User);      // the arguments file wins over the command line
                    Assert.Equal("Data.Folder", options.Root);
                    Assert.Equal("labserver", options.Host);     // the INI profile is applied last
                    Assert.Equal(2001, options.Port);
                    // With no arguments the port is 1958; the 1960 given above was replaced by the
                    // profile's 2001.
                    Assert.Equal(1958, new Options(new string[0]).Port);
                }
                finally
                {
                    File.Delete(iniFile);
                }
            }
        }

        [Fact]
        public void Quoted_paths_with_spaces_are_kept_whole()
        {
            using (var db = new TestDatabase())
            {
                string argsFile = Path.Combine(db.Directory, "start args.txt");
                File.WriteAllLines(argsFile, new[] { "-u=FileUser" });
                var forms = System.Type.GetType("System.Windows.Forms.Application, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
                string iniDir = Path.GetDirectoryName((string)forms.GetProperty("ExecutablePath").GetValue(null));
                string iniFile = Path.Combine(iniDir, "options.ini");
                File.WriteAllText(iniFile, "[ARGLIST]\nLAB=-basedir=\"lab data\\db\" -host=labserver\n");
                try
                {
                    // The single-string constructor splits the text itself and keeps the quoted
                    // path with its space as one argument, without the quotes.
                    var options = new Options("-args=\"" + argsFile + "\" -i=LAB");
                    Assert.Equal("FileUser", options.User);
                    Assert.Equal("lab data\\db", options.Basedir);
                    Assert.Equal("labserver", options.Host);
                }
                finally
                {
                    File.Delete(iniFile);
                }
            }
        }
    }
}
