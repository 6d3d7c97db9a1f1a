/*
 * An exception that records the type ID, type name and field ID of a failed property creation, and
 * supplies the name and field as extra crash-signature text.
 */
using System;
using Tools.General.CrashReport;

namespace VELNENEX.Core
{
	public class PropertyCreationException : Exception, IVerboseCrashSignature
	{
		public ObjectID Type { get; }
		public string TypeName { get; }
		public Guid FieldID { get; }

		public PropertyCreationException(ObjectID type, string typeName, Guid fieldID) : base($"Property creation failed in type {typeName}, field {fieldID}")
		{
			Type = type;
			TypeName = typeName;
			FieldID = fieldID;
		}

		public string GetExtraSignatureText()
		{
			return $"Type = {TypeName}, Field = {FieldID}";
		}
	}
}
