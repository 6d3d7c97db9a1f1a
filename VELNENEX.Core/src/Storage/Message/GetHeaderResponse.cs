/*
 * Carries one object's header from the repository side to a requester. The sending side holds a
 * live object, and Output serializes that object's header after the common envelope. The receiving
 * side keeps the remaining bytes raw in ObjectData. UnpackObject later decodes them into an object
 * property and fills ObjectValue.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class GetHeaderResponse : Response
	{
		public const int Version = 1;
		private Object m_ObjectValue;
		private byte[] m_ObjectData;

		public GetHeaderResponse(Object obj, ObjectID repositoryID)
			:
			base(Message.msgGetHeaderResponse,
				 repositoryID)
		{
			m_ObjectValue = obj;
		}

		public GetHeaderResponse(BinaryReader reader)
			:
			base(Message.msgGetHeaderResponse,
				 reader)
		{
			m_ObjectValue = null;
			// The header payload has no length prefix and runs to the end of the stream, so this
			// message must be the last thing in the buffer it is read from.
			m_ObjectData = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
		}

		public GetHeaderResponse(byte[] buffer, int offset, int length, ObjectID repositoryID)
			:
			base(Message.msgGetHeaderResponse,
				 repositoryID)
		{
			m_ObjectValue = null;
			// Copies length bytes starting at offset; for example, offset 10 and length 3 copy
			// buffer[10], buffer[11] and buffer[12].
			m_ObjectData = new byte[length];
			int j = offset;
			for (int i = 0; i < length; i++)
				m_ObjectData[i] = buffer[j++];
		}

		public VELNENEX.Core.IObjectProperty UnpackObject(IRepository repository)
		{
			VELNENEX.Core.IObjectProperty objectProperty;
			BinaryReader reader = new BinaryReader(new MemoryStream(m_ObjectData, false));

			objectProperty = VELNENEX.Core.Types.ObjectType._DeserializeHeader(repository, reader);
			ObjectValue = objectProperty.ObjectValue;

			return objectProperty;
		}

		public Object ObjectValue
		{
			get
			{
				return m_ObjectValue;
			}
			set
			{
				m_ObjectValue = value;
			}
		}

		public byte[] ObjectData
		{
			get
			{
				return m_ObjectData;
			}
			set
			{
				m_ObjectData = value;
			}
		}

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);
			// Needs ObjectValue to be set by the first constructor, the setter or UnpackObject; a
			// message built from a reader holds null here until it is unpacked.
			ObjectValue._Property.ComplexValueType._SerializeHeader(new VELNENEX.Core.SerializationContext(true), ObjectValue._Property, writer);
		}

	}
}
