/*
 * Container modification that removes the item at a given index. Its payload is that index as an
 * int after the detail chain, and Apply ignores targets that are not containers.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Modification
{
	public class Remove : Modification
	{
		public Remove(int index)
		{
			Index = index;
		}

		public Remove(BinaryReader reader) : base(reader)
		{
			Index = reader.ReadInt32();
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
		public override void Apply(IPropertyBase target)
		{
			var container = target as IContainerBase;
			if (container != null)
				container.ApplyRemove(Index);
		}

		public override void Output(BinaryWriter writer)
		{
			writer.Write((byte) modRemove);
			m_Detail.Output(writer);
			writer.Write(m_Index);
		}

		int m_Index;
	};
}
