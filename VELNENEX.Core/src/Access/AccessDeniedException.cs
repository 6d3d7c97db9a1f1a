/*
 * Exception for a refused access that records the target's ID, an optional object with that ID and
 * the denial reason, and resolves a readable name for the target.
 */
using System;

namespace VELNENEX.Core.Access
{
	public class AccessDeniedException : ObjectAccessException
	{
		public AccessDeniedException(string message = null) : base(message) { }

		public AccessDeniedException(ObjectID target, Object targetObject, AccessDenialReason denialReason, string message = null) : base(message)
		{
			Target = target;
			TargetObject = targetObject;
			DenialReason = denialReason;

			// A null object is allowed, but a supplied object whose ObjectID differs from the
			// given ID is rejected.
			if (TargetObject != null && TargetObject.ObjectID != Target)
				throw new ArgumentException("Inconsistent target parameters. If a target object is given, its ID must be equal to the given ID.");
		}

		public AccessDenialReason DenialReason { get; }

		public ObjectID Target { get; }

		public Object TargetObject { get; }

		public string TargetName
		{
			get
			{
				string targetName = TargetObject?.Name;
				// A null or empty object name falls back to the ID's string form.
				return string.IsNullOrEmpty(targetName) ? Target.ToString() : targetName;
			}
		}
	}
}
