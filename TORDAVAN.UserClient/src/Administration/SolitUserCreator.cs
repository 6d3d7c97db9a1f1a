using System.Reflection;
using log4net;
using VELNENEX.Core;
using VELNENEX.Core.Access;
using VELNENEX.Core.Administration;
using VELNENEX.Forms.Dialogs;
using TORDAVAN.General;

namespace TORDAVAN.UserClient.Administration
{
    /// <summary>
    /// Base functionality for the SoLiT user creation.
    /// </summary>
    public class SolitUserCreator : UserCreator
    {
        #region ------------ Constants -------------------------------------------------------

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string ApplicationName = "ObmeLix";

        #endregion

        #region ---- Properties   ------------------------------------------------------

        /// <summary>
        /// Root folder of the ObmeLix application
        /// </summary>
        public Identifier ApplicationRoot { get; private set; }

        /// <summary>
        /// Instance of the allowed rights (view rights)
        /// </summary>
        public Rights RightsAllowed { get; private set; }

        /// <summary>
        /// Instance of the active rights (changed rights)
        /// </summary>
        public Rights RightsActive { get; private set; }

        /// <summary>
        /// Default user with predefined user behaviour
        /// </summary>
        public User TemplateUser { get; private set; }

        /// <summary>
        /// Link to the configured main user object
        /// </summary>
        public Link MainUserLink { get; private set; }

        #endregion

        #region ====== Create User       ======================================================

        /// <summary>
        /// Do the user creation from user template
        /// </summary>
        protected override void CreateOverride()
        {
            // TemplateUser is needed for SoLiT creation
            TemplateUser = Repository.TryGet<User>(TemplateUserId);
            if (TemplateUser == null)
            {
                Log.Info("No TemplateUser available. Can only create an VELNENEX user, not a proper SoLiT user.");
                return;
            }

            GetApplicationRoot();
            GetRights();
            AddApplicationToRights();

            GetMainUser();
            AddMainUserToRights();

            CopyMainUserLinkFromTemplate();
            CopyApplicationFromTemplate();

            CopyReportOptionsFromTemplate();
        }

        /// <summary>
        /// Get root folder
        /// </summary>
        private void GetApplicationRoot()
        {
            ApplicationRoot = Root._Search(ApplicationName) as Identifier;
            if (ApplicationRoot == null)
            {
                throw new UserCreationException("Tool ObmeLix not found");
            }
        }

        /// <summary>
        /// Get rights
        /// </summary>
        private void GetRights()
        {
            RightsAllowed = NewUser._Authorization._Search("Rights (Allowed)") as Rights;
            RightsActive = NewUser._Authorization._Search("Rights (Active)") as Rights;
            if (RightsAllowed == null || RightsActive == null)
            {
                throw new UserCreationException("Rights not found");
            }

            PermissionHelper.VerifyIsWriteable(RightsAllowed);
            PermissionHelper.VerifyIsWriteable(RightsActive);
        }

        /// <summary>
        /// Append application entries to rights (not yet NewRights)
        /// </summary>
        private void AddApplicationToRights()
        {
            RightsAllowed.Allowed.Append(VELNENEX.Core.Standard.IdentifierClassID, ApplicationRoot.ObjectID);
            RightsAllowed.Allowed.Move(RightsAllowed.Allowed.Count - 1, RightsAllowed.Allowed.Count - 3);

            RightsActive.Allowed.Append(VELNENEX.Core.Standard.IdentifierClassID, ApplicationRoot.ObjectID);
            RightsActive.Allowed.Move(RightsActive.Allowed.Count - 1, RightsActive.Allowed.Count - 3);
        }

        /// <summary>
        /// Get main user
        /// </summary>
        private void GetMainUser()
        {
            string mainUserAlias = Settings.MainUserAliasName;
            MainUserLink = TemplateUser._Configuration._Search(mainUserAlias) as Link;
            if (MainUserLink == null)
            {
                throw new InvalidTemplateUserException(TemplateUser, "Main user link not found ('" + mainUserAlias + "')");
            }

            ObjectID id = MainUserLink.Reference;

            MainUser = Repository.TryGet<User>(id);
            if (MainUser == null)
            {
                throw new InvalidTemplateUserException(TemplateUser, "Main user not found");
            }

            PermissionHelper.VerifyIsReadable(TemplateUser);
        }

        /// <summary>
        /// Append main user to rights
        /// </summary>
        private void AddMainUserToRights()
        {
            RightsAllowed.Allowed.Append(VELNENEX.Core.Standard.IdentifierClassID, MainUser.ObjectID);
            RightsAllowed.Allowed.Move(RightsAllowed.Allowed.Count - 1, 1);

            RightsActive.Allowed.Append(VELNENEX.Core.Standard.IdentifierClassID, MainUser.ObjectID);
            RightsActive.Allowed.Move(RightsActive.Allowed.Count - 1, 1);
        }

        /// <summary>
        /// Copy link from template to the new user
        /// </summary>
        private void CopyMainUserLinkFromTemplate()
        {
            PermissionHelper.VerifyIsReadable(MainUserLink);
            ObjectID id = NewUser._Repository.Copy(MainUserLink.ObjectID, MainUser._DefaultACLID, false, ObjectID.Null);

            NewUser._Configuration.Objects.Append(VELNENEX.Core.Standard.LinkClassID, id);
        }

        /// <summary>
        /// Copy obmelix table from template to the new user
        /// </summary>
        private void CopyApplicationFromTemplate()
        {
            Dictionary limeTypeStore = TemplateUser._Configuration._Locate(ApplicationName) as Dictionary;
            if (limeTypeStore == null)
            {
                throw new InvalidTemplateUserException(TemplateUser, "'Configuration\\ObmeLix' not found in template user");
            }

            PermissionHelper.VerifyIsReadable(limeTypeStore);
            ObjectID id = NewUser._Repository.Copy(limeTypeStore.ObjectID, NewUser._DefaultACLID, false, ObjectID.Null);
            NewUser._Configuration.Objects.Append(VELNENEX.Core.Standard.DictionaryClassID, id);
        }

        /// <summary>
        /// Copy report options from template to the new user
        /// </summary>
        private void CopyReportOptionsFromTemplate()
        {
            Dictionary templateReports = TemplateUser._Configuration._Locate("Reports") as Dictionary;
            Dictionary reportOptions = templateReports?._Locate("Options") as Dictionary;
            Dictionary reports = NewUser._Configuration._Locate("Reports") as Dictionary;
            if (reportOptions == null)
            {
                throw new InvalidTemplateUserException(TemplateUser, "No report options folder found");
            }

            if (reports == null)
            {
                throw new UserCreationException("'Configuration\\Reports' not found in new user");
            }

            PermissionHelper.VerifyIsReadable(reportOptions);
            ObjectID id = NewUser._Repository.Copy(reportOptions.ObjectID, NewUser._DefaultACLID, false, ObjectID.Null);
            reports.Objects.Append(VELNENEX.Core.Standard.DictionaryClassID, id);
        }


        #endregion
    }
}
