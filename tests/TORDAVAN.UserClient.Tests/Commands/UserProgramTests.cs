/*
 * Checks that ProgramPaths.AddMissingPathsForUser links two folders into another user's program
 * root: the main user's shared program folder and the repository's factory program folder. It also
 * checks that the call creates the user's own program folder. The call is made twice, and the root
 * must still hold exactly three entries.
 */
using System;
using VELNENEX.Core;
using Xunit;

namespace TORDAVAN.UserClient.Tests.CommandTests
{
    /// <summary> Program folders linked into a user </summary>
    public class UserProgramTests : IDisposable
    {
        private readonly LabFixture _f = new LabFixture();

        public void Dispose() => _f.Dispose();

        [Fact]
        public void Shared_and_factory_program_folders_are_linked_once_into_the_users_program_root()
        {
            var users = _f.Repository._Root._Locate("User") as Dictionary;
            var user = users._Locate("Admin") as User;
            var main = users._Locate("JORDAN") as User;
            // CreateAt makes the shared folder along the backslash path under the main user, so
            // there is a folder to link.
            var shared = main.CreateAt<Dictionary>(ProgramPaths.MainUserProgramsPath, '\\');
            var factory = _f.Repository._Root._Find(ProgramPaths.ElvifenProgramsPath, '\\');      // shipped

            ProgramPaths.AddMissingPathsForUser(user, main);
            // The repeated call must not add a second link to either folder.
            ProgramPaths.AddMissingPathsForUser(user, main);

            var root = user._Find(ProgramPaths.ProgramsRootPath, '\\') as Dictionary;
            Assert.NotNull(root);
            Assert.NotNull(user._Find(ProgramPaths.UserProgramsPath, '\\') as Dictionary);
            Assert.Equal(3, root.Objects.Count);      // USER-Programs, the shared and the factory folder
            Assert.True(root.Objects.ContainsID(shared.ObjectID));
            Assert.True(root.Objects.ContainsID(factory.ObjectID));
        }
    }
}
