/*
 * Container modification that appends an item identified by a value type ID and a value object ID.
 * It acts only when the target is a container.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Modification
{
	public class Append : Extend
	{
		public Append(ObjectID typeID, ObjectID valueID) : base(typeID)
		{
			Value = valueID;
		}

		public Append(Detail detail, ObjectID typeID, ObjectID valueID) : base(detail, typeID)
		{
			Value = valueID;
		}

		public Append(BinaryReader reader) : base(reader)
		{
			Value = new ObjectID(reader.ReadBytes(16));
		}

		public ObjectID Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}

		public override void Apply(IPropertyBase target)
		{
			var container = target as IContainerBase;
			if (container != null)
				container.ApplyAppend(ValueType, Value);
		}

		/// <summary>
		/// The layout is tag byte, detail chain, type ID, value ID; the reader constructor reads
		/// the last two in this order, through Extend.
		/// </summary>
		public override void Output(BinaryWriter writer)
		{
			writer.Write((byte) modAppend);
			m_Detail.Output(writer);
			writer.Write(ValueType.ToByteArray());
			writer.Write(Value.ToByteArray());
		}

		ObjectID m_Value;
	};
}
