/*
 * Records a change to a property's value, held either as a live property object or as bytes
 * already in serialized form. Output writes a tag byte, the detail, the hash flag, the
 * serialization version and then the payload. The reader constructor reads back the flag, the
 * version and the payload. Apply deserializes the stored bytes into a target using the recorded
 * version.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Modification
{
	public class ValueChanged : Modification
	{
		public ValueChanged(IPropertyBase prop)
		{
			SerializeVersion = 3;
			m_Value = prop;
			m_ValueData = null;
			m_DontHash = false;
		}

		public ValueChanged(byte[] data)
			: this(null, data)
		{
		}

		public ValueChanged(Detail detail, IPropertyBase prop)
			: this(detail, prop, false)
		{
		}

		public ValueChanged(Detail detail, IPropertyBase prop, bool dontHash)
			: base(detail)
		{
			SerializeVersion = 3;
			m_Value = prop;
			m_ValueData = null;
			m_DontHash = dontHash;
		}

		public ValueChanged(Detail detail, byte[] data)
			: this(detail, data, false)
		{
		}

		public ValueChanged(Detail detail, byte[] data, bool dontHash)
			: base(detail)
		{
			SerializeVersion = 3;
			m_Value = null;
			m_ValueData = data;
			m_DontHash = dontHash;
		}

		public ValueChanged(BinaryReader reader)
			: base(reader)
		{
			m_DontHash = reader.ReadBoolean();
			SerializeVersion = reader.ReadUInt16();
			m_Value = null;
			// The payload is everything left in the base stream, so the stream has to end exactly
			// where this modification ends; any data after it would be read into the payload too.
			m_ValueData = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
		}

		public ushort SerializeVersion { get; private set; }

		public IPropertyBase Value { get { return m_Value; } }

		public byte[] ValueData { get { return m_ValueData; } set { m_ValueData = value; } }

		public bool DontHash { get { return m_DontHash; } }

		public override void Apply(IPropertyBase target)
		{
			// Only the byte form is applied. An instance built from a property alone has null
			// ValueData, so Apply does nothing for it.
			if (target != null && m_ValueData != null)
			{
				BinaryReader reader = new BinaryReader(new MemoryStream(m_ValueData, false));
				target.PropertyType._Deserialize(new DeserializationContext(SerializeVersion), reader, target);
			}
		}

		public override void ApplyToContainer(IContainerBase target)
		{
			// The container is emptied first, so the deserialized data starts from an empty
			// container.
			target.Clear();
			Apply((IPropertyBase)target);
		}

		public override void Output(BinaryWriter writer)
		{
			writer.Write((byte)1);
			m_Detail.Output(writer);
			writer.Write(DontHash);
			writer.Write(SerializeVersion);
			// Stored bytes take precedence over the property. Either form is written without a
			// length prefix, which matches the reader constructor taking the rest of the stream.
			if (m_ValueData != null)
				writer.Write(m_ValueData);
			else if (m_Value != null)
				m_Value.PropertyType._Serialize(new SerializationContext(true), m_Value, writer);
			else
				throw new Exception("Value or ValueData not set in Modification.ValueChanged.Output.");
		}

		protected override string DoDump()
		{
			return string.Format("ValueChanged");
		}

		private IPropertyBase m_Value;
		private byte[] m_ValueData;
		private bool m_DontHash;
	}
}
