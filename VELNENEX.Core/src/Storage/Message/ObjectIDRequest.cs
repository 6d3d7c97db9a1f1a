/*
 * Request base for messages about one object. It appends a 16-byte object ID after the repository
 * envelope, and subclasses read it through ID and follow it with their own fields.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class ObjectIDRequest : Request
	{
		private ObjectID m_ID;

		public ObjectIDRequest(byte msgType, ObjectID id, ObjectID repositoryID, ObjectID clientID, uint sequence)
			: base(msgType, repositoryID, clientID, sequence)
		{
			m_ID = id;
		}

		public ObjectIDRequest(byte msgType, BinaryReader reader)
			: base(msgType, reader)
		{
			m_ID = new ObjectID(reader.ReadBytes(16));
		}

		public ObjectID ID
		{
			get
			{
				return m_ID;
			}
			set
			{
				m_ID = value;
			}
		}

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);
			// Writes exactly 16 bytes, matching the 16 bytes the reader constructor reads.
			writer.Write(ID.ToByteArray(), 0, 16);
		}
	}
}
