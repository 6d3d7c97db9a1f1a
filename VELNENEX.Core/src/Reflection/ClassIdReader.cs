/*
 * Reads the static _ClassID field of a type by reflection; for example,
 * FromType(typeof(StringValue)) returns StringValue._ClassID.
 */
using System;
using System.Reflection;

namespace VELNENEX.Core.Reflection
{
	public static class ClassIdReader
	{
		public static ObjectID FromType(Type type)
		{
			// GetField with only a name finds only public fields, so a non-public _ClassID is
			// reported as missing.
			var classIdField = type.GetField("_ClassID");
			if (classIdField == null) {
				throw new ArgumentException(string.Format("The type {0} does not have a field _ClassID.", type));
			}

			var classIdValue = classIdField.GetValue(null);
			try {
				return (ObjectID) classIdValue;
			} catch (InvalidCastException e) {
				throw new ArgumentException(string.Format("The field _ClassId in type {0} is not of type ObjectID.", type), e);
			}
		}
	}
}
