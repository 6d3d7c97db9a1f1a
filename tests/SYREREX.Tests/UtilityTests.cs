/*
 * Checks small wrappers: Stopwatch timing and restart, StringTransformer's property list, and
 * DataTable row adds. It also covers the CultureInfo language alias table, ServiceController on a
 * service that does not exist, and WinRegistry.FindByDisplayName on a temporary key tree under
 * HKCU. Response must pass the wrapped data through. Tests that touch services or the registry
 * depend on the machine and runtime, so they branch or clean up accordingly.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace SYREREX.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void StopwatchMeasuresAndRestarts()
        {
            var sw = new Stopwatch();
            // A new stopwatch reads 0 before Start.
            Assert.Equal(0, sw.ElapsedMilliseconds);
            sw.Start();
            System.Threading.Thread.Sleep(60);
            sw.Stop();
            double t = sw.ElapsedMilliseconds;
            // The lower bound leaves 10 ms of slack below the 60 ms sleep; the upper bound allows
            // for slow test machines.
            Assert.InRange(t, 50, 2000);
            System.Threading.Thread.Sleep(20);
            // After Stop, the reading stays frozen while time passes.
            Assert.Equal(t, sw.ElapsedMilliseconds);
            sw.Restart();
            // Restart zeroes the count and runs again, so the next reading is below the frozen t.
            Assert.True(sw.ElapsedMilliseconds < t);
        }

        [Fact]
        public void StringTransformerAndDataTableWrapTheirObjects()
        {
            var st = new StringTransformer();
            Assert.Contains("HelpLink", st.Properties);
            var table = new DataTable(new ZALDEDEX.Data.Table());
            object[] cols = { 1, "a" };
            // AddRowArray takes the array by ref; the test checks that it comes back unchanged.
            table.AddRowArray(ref cols);
            table.AddRow(1.5, "b");
            Assert.Equal(new object[] { 1, "a" }, cols);
            Assert.Equal(ErrCode.NoError, table.LastError);
        }

        [Fact]
        public void CultureInfoAndItsLanguageAliases()
        {
            Assert.Equal("de", CultureInfo.LIMESAliases["deutsch"]);
            // The alias table holds exactly 13 entries, so adding an alias means updating this
            // count.
            Assert.Equal(13, CultureInfo.LIMESAliases.Count);
            var ci = new CultureInfo(new System.Globalization.CultureInfo(CultureInfo.LIMESAliases["francais"]));
            Assert.Equal("fr", ci.Name);
        }

        [Fact]
        public void ServiceControllerOfAServiceWithoutRegistryKey()
        {
            var sc = new ServiceController(new System.ServiceProcess.ServiceController("SYREREXNoSuchService"));
            // The Mono.Runtime type exists only under Mono, which tells the test which runtime it
            // is on.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Mono has no service controller: the wrapped object answers NotImplementedException
                Assert.Throws<NotImplementedException>(() => sc.ExecutablePath);
                return;
            }
            Assert.Equal("SYREREXNoSuchService", sc.ServiceName);
            // no HKLM\SYSTEM\CurrentControlSet\Services key: an empty path, and Version fails on it
            Assert.Equal(string.Empty, sc.ExecutablePath);
            Assert.ThrowsAny<ArgumentException>(() => sc.Version);
        }

        [Fact]
        public void WinRegistryFindByDisplayName()
        {
            // A GUID-suffixed name keeps runs apart and leaves existing keys untouched.
            string name = @"Software\SYREREXTests" + Guid.NewGuid().ToString("N");
            RegistryKey parent = Registry.CurrentUser.CreateSubKey(name);
            try
            {
                using (var k = parent.CreateSubKey("P1")) k.SetValue("DisplayName", "ELVIFEN AutomationObjects 1.2");
                using (var k = parent.CreateSubKey("P2")) k.SetValue("DisplayName", "Other Product");
                // P3 has no DisplayName; it must be skipped, neither matched nor causing a
                // failure.
                using (var k = parent.CreateSubKey("P3")) k.SetValue("Publisher", "no display name");
                RegistryKey[] found = WinRegistry.FindByDisplayName(parent, "^ELVIFEN");
                Assert.Single(found);
                // Registry names may differ in case, so the comparison lowercases them.
                Assert.EndsWith("p1", found[0].Name.ToLowerInvariant());
                Assert.Empty(WinRegistry.FindByDisplayName(parent, "^Nothing"));
                // The pattern is a regular expression; an unbalanced "(" fails to parse and
                // surfaces as ArgumentException.
                Assert.Throws<ArgumentException>(() => WinRegistry.FindByDisplayName(parent, "("));
            }
            finally
            {
                parent.Close();
                // Runs even when an assertion failed; parent is closed before the whole temporary
                // tree is deleted.
                Registry.CurrentUser.DeleteSubKeyTree(name);
            }
        }

        [Fact]
        public void ResponseShowsTheWrappedResponse()
        {
            var data = new ZALDEDEX.IO.ResponseData<string>();
            data.SetData("12.5 lx");
            var r = new Response(data);
            Assert.Contains("Data", r.Properties);
            Assert.Equal("12.5 lx", r.GetProperty("Data"));
            // Data and DataObj both give the stored string.
            Assert.Equal("12.5 lx", r.GetProperty("DataObj"));
        }
    }
}
