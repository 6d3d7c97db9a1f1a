/*
 * Extend variant that also carries a serialized property value. An instance built locally holds
 * the live property and serializes it in Output. An instance read from a stream holds only the raw
 * bytes and deserializes them into the newly extended item in Apply.
 */
using System;
using System.IO;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Modification
{
	internal class ExtendResponse : Extend
	{
		public ExtendResponse(ObjectID typeID, IPropertyBase prop) : base(typeID)
		{
			SerializeVersion = 3;
			Value = prop;
            ValueData = null;
		}

	    public ExtendResponse(BinaryReader reader) : base(reader)
	    {
	        SerializeVersion = reader.ReadUInt16();
	        Value = null;
	        // Takes every remaining byte of the stream, so this must be the last record in the
	        // stream it is read from.
	        ValueData = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
	    }

	    public ushort SerializeVersion { get; private set; }

		public IPropertyBase Value { get; private set; }

        public byte[] ValueData { get; private set; }

        public override void Apply(IPropertyBase target)
		{
            var container = target as IContainerBase;
            if (container == null)
                return;
		    var prop = container.ApplyExtend(ValueType, null);
            if (prop != null && ValueData != null)
            {
                var reader = new BinaryReader(new MemoryStream(ValueData, false));
                // Passes on the version read from the stream, so the bytes are decoded with the
                // format they were written in.
                var context = new DeserializationContext((int)SerializeVersion, true, false);
                var type = prop.PropertyType;
                type._Deserialize(context, reader, prop);
            } 
		}

		public override void Output(BinaryWriter writer)
		{
			writer.Write((byte) modExtendResponse);
			m_Detail.Output(writer);
			writer.Write(ValueType.ToByteArray());
			writer.Write(SerializeVersion);
			if (Value != null) {
				Value.PropertyType._Serialize(new SerializationContext(true), Value, writer);
			} else {
				throw new Exception("Value not set in Modification.ExtendResponse.Output.");
			}
		}
	};
}
