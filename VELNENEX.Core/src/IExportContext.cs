using System;
using System.Xml;

namespace VELNENEX.Core
{
	/// <summary>
	/// Bit flags that may be combined, for example SkipACL | SkipDate is 12.
	/// </summary>
	[Flags]
	public enum ExportOptions
	{
		None = 0,
		SeparateDicts = 1,
		AnonymousIDs = 2,
		SkipACL = 4,
		SkipDate = 8,
		SkipBlobData = 16
	}

	/// <summary>
	/// Collects referenced objects while writing XML; Close finishes the output.
	/// </summary>
	public interface IExportContext
	{
		XmlWriter Writer { get; }

		void AddObject(IValueProperty<ObjectID> src);
		/// <summary>
		/// Reference text written in place of an object ID.
		/// </summary>
		string GetReference(ObjectID id);
		bool IsExternalReference(IValueProperty<ObjectID> src);
		void Export(ObjectID objID);
		void Close();

		ExportOptions Options { get; set; }
	}
}
