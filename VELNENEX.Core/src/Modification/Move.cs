/*
 * Container modification that moves an item from one index to another. Its payload is the two
 * indices as ints, source first, after the detail chain.
 */
using System.IO;

namespace VELNENEX.Core.Modification
{
	public class Move : Modification
	{
		/// <summary>
		/// Sets no detail, so m_Detail stays null until AddDetail is called.
		/// </summary>
		public Move(int srcIndex, int dstIndex)
		{
			SrcIndex = srcIndex;
			DstIndex = dstIndex;
		}

		public Move(BinaryReader reader) : base(reader)
		{
			SrcIndex = reader.ReadInt32();
			DstIndex = reader.ReadInt32();
		}

		public int SrcIndex
		{
			get
			{
				return m_SrcIndex;
			}
			set
			{
				m_SrcIndex = value;
			}
		}

		public int DstIndex
		{
			get
			{
				return m_DstIndex;
			}
			set
			{
				m_DstIndex = value;
			}
		}

		public override void Apply(IPropertyBase target)
		{
			var container = target as IContainerBase;
			if (container != null)
				container.ApplyMove(SrcIndex, DstIndex);
		}

		public override void Output(BinaryWriter writer)
		{
			writer.Write((byte) modMove);
			m_Detail.Output(writer);
			writer.Write(m_SrcIndex);
			writer.Write(m_DstIndex);
		}

		int m_SrcIndex;
		int m_DstIndex;
	};
}
