/*
 * Detail node that selects a field by its GUID.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Modification
{
	public class FieldDetail : Detail
	{
		public FieldDetail() : this(Guid.Empty){}

		public FieldDetail(Guid fieldID)
		{
			FieldID = fieldID;
		}

		public FieldDetail(BinaryReader reader)
		{
			FieldID = new Guid(reader.ReadBytes(16));
		}

		public Guid FieldID
		{
			get
			{
				return m_FieldID;
			}
			set
			{
				m_FieldID = value;
			}
		}

		/// <summary>
		/// Writes the tag and the 16 GUID bytes, then either the next node or a detailNone
		/// terminator, so a chain on the wire always ends with detailNone.
		/// </summary>
		public override void Output(BinaryWriter writer)
		{
			writer.Write((byte) detailField);
			writer.Write(m_FieldID.ToByteArray());
			if (m_Link == null) {
				writer.Write((byte) detailNone);
			} else {
				m_Link.Output(writer);
			}
		}

		public override object Clone()
		{
			return Clone(new FieldDetail(FieldID));
		}

		public override string Dump(IRepository repository)
		{
			return String.Format("FieldID={0}", m_FieldID);
		}

		Guid m_FieldID;
	};
}
