using System;
using log4net;

namespace VELNENEX.Core.Access
{
	/// <summary>
	/// Access to GetIsDenialError flags through a helper.
	/// </summary>
	public static class PermissionHelper
	{
		/// <summary>
		/// Returns true if you have write permission on this object. False if you don't have write permission.
		/// </summary>
		/// <remarks>This does a real check without throwing exceptions, so you can decide locally within your code.</remarks>
		public static bool IsWriteable(Object target, bool ignoreFrozenFlag= false)
		{
			// A missing value means access is granted.
			return !CheckForWriteAccessDenial(target, ignoreFrozenFlag).HasValue;
		}

		/// <summary>
		/// Returns true if you have read permission, otherwise returns false.
		/// </summary>
		/// <remarks>This does a real check without throwing exceptions, so you can decide locally within your code.</remarks>
		public static bool IsReadable(Object target)
		{
			return !CheckForReadAccessDenial(target).HasValue;
		}

		/// <summary>
		/// Throws if you don't have write permission.
		/// </summary>
		public static void VerifyIsWriteable(Object target, bool ignoreFrozenFlag= false)
		{
			// A null target throws ObjectNotFoundException here instead of being reported as an
			// access denial.
			VerifyExists(target);
			var accessDenialReason = CheckForWriteAccessDenial(target, ignoreFrozenFlag);
			if (accessDenialReason.HasValue)
			{
				Log.Info($"No write access to object '{target.Name}' ({target.ObjectID})");
				throw new AccessDeniedException(target.ObjectID, target, accessDenialReason.Value);
			}
		}

		/// <summary>
		/// Throws if you don't have read permission.
		/// </summary>
		public static void VerifyIsReadable(Object target)
		{
			VerifyExists(target);
			var accessDenialReason = CheckForReadAccessDenial(target);
			if (accessDenialReason.HasValue)
			{
				Log.Info($"No read access to object '{target.Name}' ({target.ObjectID})");
				throw new AccessDeniedException(target.ObjectID, target, accessDenialReason.Value);
			}
		}

		/// <summary>
		/// Throws if the object wasn't found.
		/// </summary>
		/// <param name="target">The object. If null, ObjectNotFoundException is thrown.</param>
		/// <param name="objectRef">Reference for the exception. Optional.</param>
		public static void VerifyExists(Object target, string objectRef= null)
		{
			if (target == null)
				throw new ObjectNotFoundException(objectRef);
		}

		/// <summary>
		/// Throws if the object wasn't found.
		/// </summary>
		/// <param name="target">The object. If null, ObjectNotFoundException is thrown. It is an error to have a non-null target with 
		/// a wrong id.</param>
		/// <param name="id">The id. Given id is used if an ObjectNotFoundException is going to be thrown.</param>
		public static void VerifyExists(Object target, ObjectID id)
		{
			if (target == null)
				throw new ObjectNotFoundException(id.ToString());

			// A non-null target must have the given ID, otherwise this is treated as a misuse of
			// the method.
			if (target.ObjectID != id)
				throw new ArgumentException("Invalid use of this method. The given ID must be the ID of the target object.");
		}

		// returns null if granted, the reason if denied
		private static AccessDenialReason? CheckForReadAccessDenial(Object target)
		{
			return CheckForAccessDenial(target, false, false);
		}

		// returns null if granted, the reason if denied
		private static AccessDenialReason? CheckForWriteAccessDenial(Object target, bool ignoreFrozenFlag)
		{
			return CheckForAccessDenial(target, true, ignoreFrozenFlag);
		}

		/// <summary>
		/// Read permission is checked first, so an unreadable object reports NoPermissionToRead
		/// even for a write request. A frozen object is refused for writing unless ignoreFrozenFlag
		/// is set. A null target gives Unspecified.
		/// </summary>
		private static AccessDenialReason? CheckForAccessDenial(Object target, bool requestWriteAccess, bool ignoreFrozenFlag)
		{
			if (target == null)
				return AccessDenialReason.Unspecified;

			bool isReadable= target._ObjectProperty.IsReadable();
			bool isWriteable= target._ObjectProperty.IsWriteable();
			bool isFrozen = target._IsFrozen;

			if (!isReadable)
				return AccessDenialReason.NoPermissionToRead;

			if (!requestWriteAccess)
				return null;

			if (!isWriteable)
				return AccessDenialReason.NoPermissionToWrite;

			if (isFrozen && !ignoreFrozenFlag)
				return AccessDenialReason.Frozen;

			return null;
		}

		private static readonly ILog Log= LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
