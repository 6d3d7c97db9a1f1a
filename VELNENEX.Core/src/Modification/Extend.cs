/*
 * Container modification that adds a new item of the given type, passing null as the second
 * argument to ApplyExtend. Append and ExtendResponse derive from it and add their own fields after
 * the type ID.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Modification
{
	public class Extend : Modification
	{
		public Extend(ObjectID typeID)
		{
			ValueType = typeID;
		}

		public Extend(Detail detail, ObjectID typeID) : base(detail)
		{
			ValueType = typeID;
		}

		public Extend(BinaryReader reader) : base(reader)
		{
			ValueType = new ObjectID(reader.ReadBytes(16));
		}

		public ObjectID ValueType
		{
			get
			{
				return m_ValueType;
			}
			set
			{
				m_ValueType = value;
			}
		}

		public override void Apply(IPropertyBase target)
		{
			var container = target as IContainerBase;
			if (container != null)
				container.ApplyExtend(ValueType, null);
		}

		/// <summary>
		/// Writes the tag, the detail chain and the type ID bytes, in the order the reader
		/// constructor reads them.
		/// </summary>
		public override void Output(BinaryWriter writer)
		{
			writer.Write((byte) modExtend);
			m_Detail.Output(writer);
			writer.Write(ValueType.ToByteArray());
		}

		protected override string DoDump()
		{
			return String.Format("Extend");
		}

		ObjectID m_ValueType;
	};
}
