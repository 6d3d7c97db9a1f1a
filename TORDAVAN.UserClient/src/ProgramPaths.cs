/*
 * Makes sure a user's program tree exists and links in two shared program folders. CreateAt builds
 * the ProgramsRoot and USER-Programs dictionaries under the user, with paths split on backslashes.
 * The main user's Programs folder and the repository-root ELVIFEN folder are then appended to
 * ProgramsRoot when their IDs are not already there, so repeated calls add each folder at most
 * once.
 */
using log4net;
using VELNENEX.Core;
using System.Collections.Generic;
using System.Linq;

namespace TORDAVAN.UserClient
{
  public static class ProgramPaths
  {
    private readonly static ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public const string ProgramsRootPath = @"Configuration\ObmeLix\ProgramsRoot";
    public const string UserProgramsPath = @"Configuration\ObmeLix\ProgramsRoot\USER-Programs";

    public const string MainUserProgramsPath = @"Data\Database\Programs";
    public const string ElvifenProgramsPath = @"ObmeLix\Data\ELVIFEN-Programs";

    /// <summary>
    /// A null user is ignored, and a null mainUser only skips the shared folder. A missing
    /// ProgramsRoot ends the method, while a missing USER-Programs folder is logged and the links
    /// are still added.
    /// </summary>
    public static void AddMissingPathsForUser(User user, User mainUser)
    {
      if (user is null)
      {
        return;
      }

      var root = user.CreateAt<Dictionary>(ProgramsRootPath, '\\');
      if (root is null)
      {
        Log.Error($@"Cannot find or create '{ProgramsRootPath}' for current user.");
        return;
      }

      var userProgramsFolder = user.CreateAt<Dictionary>(UserProgramsPath, '\\');
      if (userProgramsFolder is null)
      {
        Log.Error($@"Cannot find or create '{UserProgramsPath}' for current user.");
      }

      var sharedProgramsFolder = mainUser?._Find(MainUserProgramsPath, '\\') as Dictionary;
      if (sharedProgramsFolder is null)
      {
        Log.Info($@"Cannot find '{MainUserProgramsPath}' in main user '{mainUser?.ObjectID}'");
      }
      else
      {
        if (!root.Objects.ContainsID(sharedProgramsFolder.ObjectID))
        {
          Log.Info($@"Shared programs folder reference missing for user. Adding it to '{ProgramsRootPath}'");
          root.Objects.Append(sharedProgramsFolder);
        }
      }

      // This folder is looked up from the repository root rather than from the user, so every user
      // is linked to the same folder; if it is absent, that is only logged at Info level.
      var elvifenFolder = user._Repository._Root._Find(ElvifenProgramsPath, '\\') as Dictionary;
      if (elvifenFolder is null)
      {
        Log.Info($@"Cannot find '{ElvifenProgramsPath}'");
        return;
      }
      if (!root.Objects.ContainsID(elvifenFolder.ObjectID))
      {
        Log.Info($@"ELVIFEN programs folder reference missing for user. Adding it to '{ProgramsRootPath}'");
        root.Objects.Append(elvifenFolder);
      }
    }
  }
}
