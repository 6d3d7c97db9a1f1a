/*
 * Base of a singly linked chain of details that locate where a modification applies, each node
 * pointing to the next through Link. Create reads one node from its tag byte. detailNone, or any
 * unrecognised tag, yields null, and that null ends the chain when Modification reads it.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Modification
{
	public class Detail : ICloneable
	{
		public const byte detailNone = 10;
		public const byte detailObject = 11;
		public const byte detailField = 12;
		public const byte detailIndex = 13;

		public Detail() {}

		public Detail Link
		{
			get
			{
				return m_Link;
			}
			set
			{
				m_Link = value;
			}
		}

		public static Detail Create(BinaryReader reader)
		{
			Detail detail = null;
			byte type = reader.ReadByte();
			switch (type) {
			case detailNone:
				detail = null;
				break;
			case detailObject:
				detail = new ObjectDetail(reader);
				break;
			case detailField:
				detail = new FieldDetail(reader);
				break;
			case detailIndex:
				detail = new IndexDetail(reader);
				break;
			}
			return detail;
		}

		public virtual void Output(BinaryWriter writer){ }

		/// <summary>
		/// Copies the rest of the chain by cloning Link, which in turn clones its own Link.
		/// </summary>
		protected Detail Clone(Detail target)
		{
			if (target != null && Link != null) {
				target.Link = Link.Clone() as Detail;
			}
			return target;
		}

		public virtual object Clone()
		{
			throw new NotSupportedException();
		}

		public virtual string Dump(IRepository repository)
		{
			return "Detail";
		}

		protected Detail m_Link;
	};
}
