/*
 * Response base carrying a result object ID and a status ID, each 16 bytes, after the repository
 * envelope. ObjectID.Null fills whichever one is unused, as GetRootResponse does for the status.
 */
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class ObjectIDResponse : Response
	{
		private ObjectID m_ID;
		private ObjectID m_StatusID;

		public ObjectIDResponse(byte msgType, ObjectID id, ObjectID repositoryID, ObjectID statusID)
			:
			base(msgType,
				 repositoryID)
		{
			m_ID = id;
			m_StatusID = statusID;
		}

		public ObjectIDResponse(byte msgType, BinaryReader reader)
			:
			base(msgType,
				 reader)
		{
			ID = new ObjectID(reader.ReadBytes(16));
			// Reads in the same order as Output: the ID first, then StatusID.
			StatusID = new ObjectID(reader.ReadBytes(16));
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

		public ObjectID StatusID
		{
			get
			{
				return m_StatusID;
			}
			set
			{
				m_StatusID = value;
			}
		}

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);

			writer.Write(ID.ToByteArray(), 0, 16);
			writer.Write(StatusID.ToByteArray(), 0, 16);
		}
	}
}
