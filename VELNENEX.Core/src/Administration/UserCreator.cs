namespace VELNENEX.Core.Administration
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using VELNENEX.Core.Access;
	using Object = Core.Object;

	public class UserCreator : IUserCreator
	{
		/// <summary>Full name of the user, for display in the UI.</summary>
		public string FullName { get; set; }

		/// <summary>The name for login purposes. This is what the user identification logic is searching for.</summary>
		public string LoginName { get; set; }

		/// <summary>Initial password. Empty string or null means no password.</summary>
		public string Password { get; set; }

		/// <summary>Interface to the repository. This one is required tso that we can operate on Dictionaries and Objects.</summary>
		public IRepository Repository { get; set; }

		/// <summary>
		/// Optional id of an existing user to be used as template for the new one.
		/// Groups and memberships of the new user will be copied from the template user, in addition to the new user becoming the member of a group
		/// on his own.
		/// </summary>
		public ObjectID TemplateUserId { get; set; }

		/// <summary>
		/// Repository root. Initialized together with UserRoot
		/// </summary>
		public Dictionary Root { get; private set; }

		/// <summary>
		/// User root folder. Initialized while creating the new user.
		/// </summary>
		public Dictionary UserRoot { get; private set; }

		/// <summary>
		/// The new user object. Initialized on creation.
		/// </summary>
		public User NewUser { get; private set; }

		/// <summary>
		/// Link object to the new user for the alternative login name, if different from full name.
		/// </summary>
		public Link LoginLink { get; private set; }

		/// <summary>
		/// The user this user creator belongs to. This is the 'currently logged in' user that calls this user creator.
		/// </summary>
		/// <remarks>Can be null if no logged in user.</remarks>
		public User MainUser { get; protected set; }

		/// <summary>
		/// Create a new user.
		/// </summary>
		/// <returns>The new user object.</returns>
		/// <exception cref="UserCreationException">Thrown when something went wrong.</exception>
		public User Create()
		{
			// Steps run in a fixed order: the write check needs UserRoot, the checks need
			// preprocessed names, and the login link needs the new user's ID and ACL. Any
			// exception stops creation before the user is appended to the user folder.
			InitUserRoot();
			PermissionHelper.VerifyIsWriteable(UserRoot);

			// Names are filled in from each other and have whitespace collapsed first, so
			// validation and the duplicate check see the final form.
			PreprocessNames();
			VerifyNamesAreValid();
			VerifyNamesAreAvailable();
			CreateNewUser();
			CreateOverride();
			CreateLoginLink();
			AppendToUserRoot();

			return NewUser;
		}

		/// <summary>
		/// Get the default ObjectID to be used as template user.
		/// </summary>
		/// <returns>ObjectID to be used as template user.</returns>
		public virtual ObjectID GetDefaultTemplateUserId()
		{
			// Returns ObjectID.Null instead of throwing when the repository, root or user folder
			// is missing, so callers can fall back without a try/catch.
			try
			{
				InitUserRoot();
			}
			catch (UserCreationException e)
			{
				Log.Error("Cannot get User Root", e);
				return ObjectID.Null;
			}

			// do not re-use _Application.Getconfigvalue to avoid having another reference that breaks testability
			var obj = UserRoot._Search("DefaultUser", false) as User;
			if (obj == null)
				return ObjectID.Null;

			return obj.ObjectID;
		}

		protected virtual void CreateOverride()
		{
			// override me
		}

		/// <summary>
		/// Sets Root and UserRoot, and throws UserCreationException if the repository, the root or
		/// a "User" dictionary under the root is missing.
		/// </summary>
		private void InitUserRoot()
		{
			if (Repository == null)
				throw new UserCreationException("No Repository available");

            Root = Repository.TryGet<Dictionary>(Repository.Root);
            if (Root == null)
				throw new UserCreationException("Cannot find repository root");

			UserRoot = Root._Search("User", false) as Dictionary;
			if (UserRoot == null)
				throw new UserCreationException("Cannot find user root folder");
		}

		private void PreprocessNames()
		{
			// When only one name is given it is copied to the other. When both are empty, nothing
			// is filled in and VerifyNamesAreValid throws.
			if (string.IsNullOrEmpty(FullName) && !string.IsNullOrEmpty(LoginName))
				FullName = LoginName;
			else if (!string.IsNullOrEmpty(FullName) && string.IsNullOrEmpty(LoginName))
				LoginName = FullName;

			FullName = PreprocessName(FullName);
			LoginName = PreprocessName(LoginName);
		}

		/// <summary>
		/// Null passes through unchanged. Any run of whitespace becomes one space, so "Ann \t Lee"
		/// becomes "Ann Lee". Leading and trailing whitespace is collapsed too, not trimmed.
		/// </summary>
		private string PreprocessName(string name)
		{
			if (name == null)
				return null;

			// Collapse all whitespace
			return Regex.Replace(name, @"\s+", " ");
		}

		private void VerifyNamesAreValid()
		{
			if (string.IsNullOrEmpty(FullName))
				throw new InvalidNameException("", "FullName not set");

			if (string.IsNullOrEmpty(LoginName))
				throw new InvalidNameException("", "LoginName not set");
		}

		private void CreateNewUser()
		{
			NewUser = UserRoot._Repository.Create<User>(User._ClassID);
			InitializeNewUser(NewUser);
		}

		private void AppendToUserRoot()
		{
			UserRoot.Objects.Append(Standard.ObjectClassID, NewUser.ObjectID);
			if (LoginLink != null)
				UserRoot.Objects.Append(Standard.LinkClassID, LoginLink.ObjectID);
		}

        /// <summary>
        /// Yields the names of User and Link entries only. Headers that cannot be loaded come back
        /// as null and are skipped, as are entries with an empty name.
        /// </summary>
        private IEnumerable<string> GetUserNames()
		{
			foreach (var id in UserRoot.Objects)
			{
				Object obj = Repository.TryGetHeader<Object>(id);
				bool isUserLink = obj is User || obj is Link;
				string objName = obj?.Name;
				if (isUserLink && !string.IsNullOrEmpty(objName))
					yield return objName;
			}
		}

		/// <summary>
		/// Both desired names are compared, ignoring case, against every user and link name, so a
		/// new login alias cannot clash with an existing full name either.
		/// </summary>
		private void VerifyNamesAreAvailable()
		{
			var existingNames = GetUserNames().ToArray();
			var desiredNames = new[] { FullName, LoginName };
			foreach (var existingName in existingNames)
			foreach (var desiredName in desiredNames)
			{
				if (existingName.Equals(desiredName, StringComparison.InvariantCultureIgnoreCase))
					throw new NameAlreadyInUseException(existingName);
			}
		}

		private void CreateLoginLink()
		{
			// The comparison is ordinal and case-sensitive, so a login name that differs from the
			// full name only by case still gets its own link.
			if (LoginName.Equals(FullName))
				return;

			LoginLink = UserRoot._Repository.Create<Link>(Standard.LinkClassID);
			LoginLink.Name = LoginName;
			LoginLink.Reference = NewUser.ObjectID;
			// The link shares the new user's ACL, so access to the alias matches access to the
			// user.
			LoginLink.ACL = NewUser.ACL;
		}

		private void InitializeNewUser(User newUser)
		{
			newUser.Name = FullName;
			// A new user starts as its own group.
			newUser.Group = newUser.ObjectID; // default group

			// A null or empty password is passed on as an empty string.
			if (string.IsNullOrEmpty(Password))
				newUser._InitializeUser(Repository, false, "");
			else
				newUser._InitializeUser(Repository, false, Password);
		}

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
