namespace VELNENEX.Core.Access
{
	/// <summary>
	/// Reason an access was refused; Frozen is separate from missing permissions.
	/// </summary>
	public enum AccessDenialReason
	{
		Unspecified,
		NoPermissionToRead,
		NoPermissionToWrite,
		/// <summary>
		/// The object is frozen.
		/// </summary>
		Frozen
	}
}
