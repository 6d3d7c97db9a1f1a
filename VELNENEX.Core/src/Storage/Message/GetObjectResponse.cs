/*
 * Uses the same envelope-plus-raw-payload pattern as the header response, but for an object's full
 * data. Output serializes the object through _SerializeData, and the reading constructor keeps the
 * rest of the stream as ObjectData. UnpackObject decodes that data with
 * ObjectType._DeserializeData and stores the resulting object in ObjectValue.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class GetObjectResponse : Response
	{
		private Object m_ObjectValue;
		private byte[] m_ObjectData;

		public GetObjectResponse(Object obj, ObjectID repositoryID)
			:
			base(Message.msgGetObjectResponse,
				 repositoryID)
		{
			m_ObjectValue = obj;
		}

		public GetObjectResponse(BinaryReader reader)
			:
			base(Message.msgGetObjectResponse,
				 reader)
		{
			m_ObjectValue = null;
			// Takes every byte left in the stream; when Message.Create builds the stream over a
			// buffer slice, that is the rest of the slice.
			m_ObjectData = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
		}

		public GetObjectResponse(byte[] buffer, int offset, int length, ObjectID repositoryID)
			:
			base(Message.msgGetObjectResponse,
				 repositoryID)
		{
			m_ObjectValue = null;
			m_ObjectData = new byte[length];
			int j = offset;
			for (int i = 0; i < length; i++)
				m_ObjectData[i] = buffer[j++];
		}

		public VELNENEX.Core.IObjectProperty UnpackObject(IRepository repository)
		{
			VELNENEX.Core.IObjectProperty objectProperty;
			BinaryReader reader = new BinaryReader(new MemoryStream(m_ObjectData, false));

			objectProperty = VELNENEX.Core.Types.ObjectType._DeserializeData(repository, reader);
			// Caches the decoded object so that a later Output call or ObjectValue read sees it.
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
			// Dereferences ObjectValue, so it fails for a received message that has not been
			// unpacked or given an object.
			ObjectValue._Property.ComplexValueType._SerializeData(new VELNENEX.Core.SerializationContext(true), ObjectValue._Property, writer);
		}

	}
}
