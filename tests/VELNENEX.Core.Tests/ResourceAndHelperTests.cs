/*
 * Covers ResourceManager lookups through a tool's configuration, a descriptor that follows a
 * KeyValue to a changed target, the parent given to the first observer of a
 * DictionaryObserverSite, and two helpers: UniqueSerialNameGenerator and ObjectPath.ToString.
 */
using System.Collections.Generic;
using VELNENEX.Core;
using VELNENEX.Core.Resource;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class ResourceAndHelperTests
    {
        static readonly ObjectID ToolVelnenex = new ObjectID("bbea4aef-7e5b-4c7d-bf37-56f482e2fcfb");

        [Fact]
        public void Resource_manager_finds_a_value_saved_under_a_tool_of_the_user()
        {
            using (var db = new TestDatabase())
            {
                Application app = db.Open();
                Tool tool = app._Repository.TryGet<Tool>(ToolVelnenex);
                Dictionary lab = tool._Configuration._Create<Dictionary>(Standard.DictionaryClassID, "Lab");
                BoolValue flag = lab._Create<BoolValue>(BoolValue._ClassID, "Flag");
                flag.Value = true;
                ObjectID key = ObjectID.New();
                // The entry maps a fresh random key to the flag, so the lookup below can succeed
                // only through this entry and its key.
                KeyValue entry = lab._Create<KeyValue>(KeyValue._ClassID, "Flag key");
                entry.Key = key;
                entry.Value = flag.ObjectID;

                // resources are found through the user's tools: tool path, then key
                BoolValue found = app.ResourceManager.GetResource<BoolValue>(new[] { "Lab" }, key);
                Assert.Equal(flag.ObjectID, found?.ObjectID);
                // A key that no entry holds gives null rather than an exception.
                Assert.Null(app.ResourceManager.GetResource<BoolValue>(new[] { "Lab" }, ObjectID.New()));

                // a descriptor follows the key value to another resource and tells its handler
                int changes = 0;
                // The handler only counts calls; changing entry.Value must call it before the
                // assertion runs, and the descriptor's Value then returns the new target.
                var descriptor = app.ResourceManager.FindResource<BoolValue>(d => changes++, new[] { "Lab" }, key);
                BoolValue other = lab._Create<BoolValue>(BoolValue._ClassID, "Other");
                entry.Value = other.ObjectID;
                Assert.True(changes > 0);
                Assert.Equal(other.ObjectID, descriptor.Value?.ObjectID);

                // the first observer of a key hangs its target below the parent it passes
                var parent = new ObserverTarget();
                Assert.Same(parent, DictionaryObserverSite.Create(lab).Observe(ObjectID.New(), parent).Parent);
            }
        }

        [Fact]
        public void Serial_names_and_object_paths()
        {
            var generator = new UniqueSerialNameGenerator();
            // "Lamp" and "Lamp (1)" are taken, so the generator counts on to "Lamp (2)"; a base
            // name that is free is returned unchanged.
            Assert.Equal("Lamp (2)", generator.Generate("Lamp", new HashSet<string> { "Lamp", "Lamp (1)" }));
            Assert.Equal("Other", generator.Generate("Other", new HashSet<string> { "Lamp" }));

            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                Dictionary a = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "A");
                Dictionary b = a._Create<Dictionary>(Standard.DictionaryClassID, "B");
                // EndsWith is used because the path begins with the root's part; the separator
                // comes from ObjectPath instead of being written out.
                Assert.EndsWith("A" + ObjectPath.DefaultSeparator + "B", ObjectPath.ToString(b));
            }
        }
    }
}
