namespace VELNENEX.Core {
	/// <summary>
	/// Chooses where a new object's access rights come from: the current user, the parent object,
	/// or an explicit custom choice.
	/// </summary>
	public enum AclAssignmentMode { CurrentUser, Parent, Custom }
}
