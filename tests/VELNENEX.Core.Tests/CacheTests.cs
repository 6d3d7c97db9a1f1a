/*
 * Checks how LaxCache switches entries between strong and weak references. It also checks that a
 * standalone application puts a MemoryInfo reporting the machine's memory into its internal
 * folder.
 */
using System.Linq;
using VELNENEX.Core;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class CacheTests
    {
        [Fact]
        public void Lax_cache_releases_only_clean_entries_and_holds_them_again()
        {
            var cache = new LaxCache<string, object>("test");
            // The local keeps the value reachable, so a weak entry stays alive. IsWeakAndAlive
            // then shows the reference kind, not whether the value was collected.
            object value = new object();
            cache.Add("a", value);

            cache.MarkDirty("a", true);
            cache.Release("a");
            Assert.False(cache.IsWeakAndAlive("a"));     // dirty entries stay strong

            cache.MarkDirty("a", false);
            cache.Release("a");
            Assert.True(cache.IsWeakAndAlive("a"));
            cache.Hold("a");
            Assert.False(cache.IsWeakAndAlive("a"));
            // Hold gives back the same instance; an unknown key gives null rather than an
            // exception.
            Assert.Same(value, cache["a"]);
            Assert.Null(cache["missing"]);
        }

        [Fact]
        public void Memory_info_of_a_standalone_application_reports_the_machine_memory()
        {
            using (var db = new TestDatabase())
            {
                Application app = db.Open();
                app._Run(db.StandaloneOptions());
                // The MemoryInfo is found by trying each ID in the internal folder as that type
                // and taking the first match.
                MemoryInfo info = app._InternalFolder.Objects.Select(id => app._Repository.TryGet<MemoryInfo>(id)).FirstOrDefault(o => o != null);
                Assert.NotNull(info);
                Assert.Equal(SystemHelper.PhysicallyInstalledSystemMemory, info.PhysicalMemory);
                Assert.True(info.PhysicalMemory > 0);
            }
        }
    }
}
