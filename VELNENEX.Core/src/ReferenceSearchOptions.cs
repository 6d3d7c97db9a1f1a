using System;
using System.Linq;

namespace VELNENEX.Core
{
	/// <summary>Controls filtering by field type when traversing an object's children.</summary>
	public class ReferenceSearchOptions
	{
		/// <summary>Gets or sets whether to include field values that are object containers. Default is <c>true</c>.</summary>
		public bool IncludeContainers { get; set; } = true;

		/// <summary>Gets or sets whether to include field values that are nested complex values. Default is <c>true</c>.</summary>
		public bool IncludeNestedComplexValues { get; set; } = true;

		/// <summary>Gets or sets whether to include field values that are object headers. Default is <c>true</c>.</summary>
		public bool IncludeHeader { get; set; } = true;

		/// <summary>Gets or sets the fields to exclusively look for. Can be <c>null</c> for no filtering. Default is <c>null</c>.</summary>
		public Guid[] Fields { get; set; }

		/// <summary>Gets or sets the fields to exclude. Can be <c>null</c> for no filtering. Default is <c>null</c>.</summary>
		public Guid[] ExcludedFields { get; set; }

		/// <summary>Determines whether the specified field should be included in a reference search.</summary>
		/// <param name="field">The field.</param>
		/// <returns><c>true</c> if the field is included; otherwise, <c>false</c>.</returns>
		public bool IsFieldIncluded(ComplexField field)
		{
			// Every filter must pass for a field to be included, so the checks can run in any
			// order; an empty Fields array excludes every field.
			if (!IncludeHeader && field._IsHeaderField)
			{
				return false;
			}

			if (!IncludeContainers && IsObjectContainer(field))
			{
				return false;
			}

			if (!IncludeNestedComplexValues && IsNestedComplexValue(field))
			{
				return false;
			}

			// A field listed in both Fields and ExcludedFields is excluded, because the exclusion
			// check also has to pass.
			if (Fields != null && !Fields.Contains(field.FieldID))
			{
				return false;
			}

			if (ExcludedFields != null && ExcludedFields.Contains(field.FieldID))
			{
				return false;
			}

			return true;
		}

		private static bool IsObjectContainer(ComplexField field)
		{
			// Only a container whose component type is an object type counts, so containers of
			// plain values are never dropped by this flag.
			return field._FieldType is Types.Container container &&
					container._ComponentType is Types.ObjectType;
		}

		private static bool IsNestedComplexValue(ComplexField field)
		{
			// Object types are complex types too, so they are ruled out here and
			// IncludeNestedComplexValues does not remove direct object references.
			return field._FieldType is Types.ComplexType &&
					!(field._FieldType is Types.ObjectType);
		}

		/// <summary>Gets the default options.</summary>
		public static ReferenceSearchOptions Default => new ReferenceSearchOptions();

		/// <summary>Gets a minimal option set that only includes regular child references.</summary>
		public static ReferenceSearchOptions Minimal => new ReferenceSearchOptions
		{
			IncludeHeader = false,
			IncludeContainers = false,
			IncludeNestedComplexValues = false
		};

		/// <summary>Gets an option set which only includes child folders.</summary>
		public static ReferenceSearchOptions Folders => new ReferenceSearchOptions
		{
			IncludeHeader = false,
			IncludeContainers = true,
			IncludeNestedComplexValues = false,
			Fields = new[] { Dictionary._fieldID_Objects }
		};
	}
}
