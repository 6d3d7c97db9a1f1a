/*
 * Carries an object's body in one of two forms. On the server it holds the object, and Output
 * serializes the object's property through its complex value type. On the client it holds the
 * remaining raw bytes, and UnpackObject deserializes them against a repository, stores the
 * resulting object and returns the property.
 */
using ObjectAccess = VELNENEX.Core.ObjectAccess;
using Type = VELNENEX.Core.Types.Type;
using Lang = System.Linq;
using System;
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class GetBodyResponse : Response
	{
		public const int Version = 1;
		private Core.Object m_ObjectValue;
		private Byte[] m_ObjectData;

		public GetBodyResponse(Core.Object obj, ObjectID repositoryID) : base(26, repositoryID) { this.m_ObjectValue = obj; }

		public GetBodyResponse(BinaryReader reader) : base(26, reader)
		{
			this.m_ObjectValue = null;
			this.m_ObjectData = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
		}

		public GetBodyResponse(Byte[] buffer, Int32 offset, Int32 length, ObjectID repositoryID) : base(26, repositoryID)
		{
			this.m_ObjectValue = null;
			this.m_ObjectData = new byte[length];
			int idx = offset;
			for (int i = 0; i < length; i++)
				this.m_ObjectData[i] = buffer[idx++];
		}

		/// <summary>
		/// Requires ObjectData to be set, as the reader and buffer constructors do. The memory
		/// stream over it is opened as not writable.
		/// </summary>
		public IObjectProperty UnpackObject(IRepository repository)
		{
			IObjectProperty ret;
			BinaryReader reader = new BinaryReader(new System.IO.MemoryStream(m_ObjectData, false));

			ret = VELNENEX.Core.Types.ObjectType._DeserializeBody(repository, reader);
			ObjectValue = ret.ObjectValue;
			return ret;

		}


		#region Properties


		public Core.Object ObjectValue
		{
			get { return m_ObjectValue; }
			set { m_ObjectValue = value; }
		}

		public byte[] ObjectData
		{
			get { return m_ObjectData; }
			set { m_ObjectData = value; }
		}

		#endregion

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);
			// Requires ObjectValue, which comes from the object constructor, UnpackObject or the
			// setter.
			ObjectValue._Property.ComplexValueType._SerializeBody(new SerializationContext(true), ObjectValue._Property, writer);
		}
	}
}
