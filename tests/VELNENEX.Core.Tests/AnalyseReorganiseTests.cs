/*
 * Runs the analysis on a two-level folder tree. It then breaks the child's Parent while the child
 * stays listed in its folder, and expects the parent test to fail and report through ShowMessage.
 * Reorganisation finally walks the same tree.
 */
using VELNENEX.Core;
using Xunit;

namespace VELNENEX.Core.Tests
{
    public class AnalyseReorganiseTests
    {
        [Fact]
        public void Analysis_finds_a_child_whose_parent_is_wrong()
        {
            using (var db = new TestDatabase())
            {
                IRepository repository = db.Open()._Repository.BaseRepository;
                Dictionary top = repository._Root._Create<Dictionary>(Standard.DictionaryClassID, "Top");
                top.Group = top.ObjectID;
                Dictionary child = top._Create<Dictionary>(Standard.DictionaryClassID, "Child");
                child.Group = child.ObjectID;

                var context = new AnalyseContext(repository);
                string messages = "";
                // Messages are collected so the test can check that the failing test names itself.
                context.ShowMessage += m => messages += m + "\n";
                Assert.NotNull(context.Analyse(top.ObjectID));
                Assert.True(context.TestObjectParents());

                // Child is still listed in Top but now points at the root as its parent. Analyse
                // must run again before TestObjectParents sees the change.
                child.Parent = repository.Root;
                context.Analyse(top.ObjectID);
                Assert.False(context.TestObjectParents());
                Assert.Contains("Test Parents", messages);

                // reorganisation walks the same tree without failing on it
                new ReorganisationContext(repository).Reorganize(top.ObjectID);
                Assert.Equal("Child", repository.tryGet<Dictionary>(child.ObjectID).Name);
            }
        }
    }
}
