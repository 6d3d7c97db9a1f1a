using VELNENEX.Core.ConnectionConfiguration;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Administration
{
	/// <summary>
	/// Builds a new user from name, login and password, copying from a template user.
	/// </summary>
	public interface IUserCreator
	{
		string FullName { get; set; }
		string LoginName { get; set; }
		string Password { get; set; }
		IRepository Repository { get; set; }

		/// <summary> gets or sets a reference to a type containing allowless user data to copy from </summary>
		ObjectID TemplateUserId { get; set; }

		/// <summary>
		/// Creates the user in Repository.
		/// </summary>
		User Create();

		/// <summary> gets the standard template user for daily user of velnenex </summary>
		ObjectID GetDefaultTemplateUserId();
	}
}
