/*
 * Detail node that selects an element of a container by its int position.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Modification
{
	public class IndexDetail : Detail
	{
		public IndexDetail(int index)
		{
			m_Index = index;
		}

		public IndexDetail(BinaryReader reader)
		{
			m_Index = reader.ReadInt32();
		}

		public int Index
		{
			get
			{
				return m_Index;
			}
			set
			{
				m_Index = value;
			}
		}

		public override void Output(BinaryWriter writer)
		{
			// Writes the index as a 4-byte int, matching ReadInt32 in the reader constructor,
			// followed by the rest of the chain or detailNone.
			writer.Write((byte) detailIndex);
			writer.Write(m_Index);
			if (m_Link == null) {
				writer.Write((byte) detailNone);
			} else {
				m_Link.Output(writer);
			}
		}

		public override object Clone()
		{
			return Clone(new IndexDetail(Index));
		}

		public override string Dump(IRepository repository)
		{
			return String.Format("Index={0}", m_Index);
		}

		int m_Index;
	};
}
