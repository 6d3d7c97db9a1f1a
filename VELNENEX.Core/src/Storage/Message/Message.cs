/*
 * Base of the storage wire protocol. Every message starts with a type byte, a 16-byte connection
 * ID and a UInt32 sequence, which Output writes. Subclasses append their own fields after calling
 * base.Output and read them back in the same order in their reader constructors. Create reads the
 * type byte and dispatches to the matching reader constructor, ToArray turns any message into
 * bytes, and ProcessMessage is the server-side handler that requests override.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public abstract class Message
	{
		public const UInt16 RequestedProtocolVersion = 1;

		// message  types
		protected const byte msgGetRootRequest = 1;
		/// <summary>
		/// Each value is the first byte on the wire, and Create's switch maps it back to a class. A
		/// new type therefore needs a constant here and a case there, and the values must stay
		/// distinct.
		/// </summary>
		protected const byte msgGetRootResponse = 2;
		protected const byte msgGetObjectRequest = 3;
		protected const byte msgGetObjectResponse = 4;
		protected const byte msgCreateObjectRequest = 5;
		protected const byte msgCreateObjectResponse = 6;
		protected const byte msgCopyRequest = 7;
		protected const byte msgCopyResponse = 8;
		protected const byte msgModificationAdvise = 9;
		protected const byte msgSaveRequest = 10;
		protected const byte msgCompactRequest = 11;
		protected const byte msgNoopRequest = 12;
		protected const byte msgNoopResponse = 13;
		protected const byte msgLoginRequest = 14;
		protected const byte msgLoginResponse = 15;
		protected const byte msgPreloadRequest = 16;
		protected const byte msgPreloadResponse = 17;
		protected const byte msgResponseOk = 20;
		protected const byte msgResponseNotFound = 21;
		protected const byte msgResponseNoAccess = 22;
		protected const byte msgGetHeaderRequest = 23;
		protected const byte msgGetHeaderResponse = 24;
		protected const byte msgGetBodyRequest = 25;
		protected const byte msgGetBodyResponse = 26;
		protected const byte msgPurgeRequest = 27;
		protected const byte msgSearchObjectRequest = 28;
		protected const byte msgSearchObjectResponse = 29;
		protected const byte msgGetBlobRequest = 30;
		protected const byte msgGetBlobResponse = 31;
		protected const byte msgWriteBlob = 32;

		/// <summary>
		/// Create reads the type byte but does not store it here; each subclass passes its own
		/// constant to the base constructor instead.
		/// </summary>
		private byte m_MsgType;
		private ObjectID m_ConnectionID;
		private UInt32 m_Sequence;

		/// <summary>
		/// Leaves the connection ID and sequence at their defaults; responses reach this
		/// constructor through RepositoryMessage's two-argument constructor.
		/// </summary>
		public Message(byte msgType)
		{
			m_MsgType = msgType;
		}

		public Message(byte msgType, ObjectID connectionID, uint sequence)
		{
			m_MsgType = msgType;
			m_ConnectionID = connectionID;
			m_Sequence = sequence;
		}

		/// <summary>
		/// Expects Create to have already consumed the type byte; it then reads the 16-byte
		/// connection ID and the sequence.
		/// </summary>
		public Message(byte msgType, BinaryReader reader)
			:
			this(msgType, ObjectID.Null, 0)
		{
			m_ConnectionID = new ObjectID(reader.ReadBytes(16));
			m_Sequence = reader.ReadUInt32();
		}


		public byte MsgType
		{
			get
			{
				return m_MsgType;
			}
			set
			{
				m_MsgType = value;
			}
		}

		public ObjectID ConnectionID
		{
			get
			{
				return m_ConnectionID;
			}
			set
			{
				m_ConnectionID = value;
			}
		}

		public UInt32 Sequence
		{
			get
			{
				return m_Sequence;
			}
			set
			{
				m_Sequence = value;
			}
		}

		public static Message Create(BinaryReader reader)
		{
			Message message = null;

			byte check = reader.ReadByte(); // get the envelope id

			switch (check)
			{
				case msgGetRootRequest:
					message = new GetRootRequest(reader);
					break;
				case msgGetRootResponse:
					message = new GetRootResponse(reader);
					break;
				case msgGetObjectRequest:
					message = new GetObjectRequest(reader);
					break;
				case msgGetObjectResponse:
					message = new GetObjectResponse(reader);
					break;
				case msgCreateObjectRequest:
					message = new CreateObjectRequest(reader);
					break;
				case msgCreateObjectResponse:
					message = new CreateObjectResponse(reader);
					break;
				case msgSearchObjectRequest:
					message = new SearchObjectRequest(reader);
					break;
				case msgSearchObjectResponse:
					message = new SearchObjectResponse(reader);
					break;
				case msgCopyRequest:
					message = new CopyRequest(reader);
					break;
				case msgCopyResponse:
					message = new CopyResponse(reader);
					break;
				case msgModificationAdvise:
					ModificationAdvise mad = new ModificationAdvise(reader);
					// Copies the envelope's connection ID and sequence into the decoded
					// modification, matching what the sending constructor does before Output.
					mad.Modification.ConnectionID = mad.ConnectionID;
					mad.Modification.SequenceNo = mad.Sequence;
					message = mad;
					break;
				case msgSaveRequest:
					message = new SaveRequest(reader);
					break;
				case msgCompactRequest:
					message = new CompactRequest(reader);
					break;
				case msgPurgeRequest:
					message = new PurgeRequest(reader);
					break;
				case msgNoopRequest:
					message = new NoopRequest(reader);
					break;
				case msgNoopResponse:
					message = new NoopResponse(reader);
					break;
				case msgLoginRequest:
					message = new LoginRequest(reader);
					break;
				case msgLoginResponse:
					message = new LoginResponse(reader);
					break;
				case msgPreloadRequest:
					message = new PreloadRequest(reader);
					break;
				case msgPreloadResponse:
					message = new PreloadResponse(reader);
					break;
				case msgGetHeaderRequest:
					message = new GetHeaderRequest(reader);
					break;
				case msgGetHeaderResponse:
					message = new GetHeaderResponse(reader);
					break;
				case msgGetBodyRequest:
					message = new GetBodyRequest(reader);
					break;
				case msgGetBodyResponse:
					message = new GetBodyResponse(reader);
					break;
				case msgGetBlobRequest:
					message = new GetBlobRequest(reader);
					break;
				case msgGetBlobResponse:
					message = new GetBlobResponse(reader);
					break;
				case msgWriteBlob:
					message = new WriteBlob(reader);
					break;
				// Any type byte without a case leaves message null, so callers must check the
				// result.
				default:
					break;
			}

			return message;
		}

		public static Message Create(byte[] buffer, int offset, int length)
		{
			// The stream covers only the slice of buffer from offset for length bytes, so payload
			// readers that consume the rest of the stream stop at the end of this slice.
			BinaryReader reader = new BinaryReader(new MemoryStream(buffer, offset, length, false));

			Message envelope = Create(reader);

			return envelope;
		}

		public virtual void Output(BinaryWriter writer)
		{
			// The envelope is 1 + 16 + 4 = 21 bytes before any subclass field.
			writer.Write(m_MsgType);
			writer.Write(m_ConnectionID.ToByteArray());
			writer.Write(m_Sequence);
		}

		public virtual byte[] ToArray()
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);

			Output(writer);

			// Flush pushes anything the BinaryWriter has buffered into the stream before its bytes
			// are copied out.
			writer.Flush();

			return stream.ToArray();
		}

		public virtual void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{
			// The default handler only logs; nothing is written back to the client.
			Console.WriteLine("WARNING: ({0}.ProcessMessage) not implemented.", GetType().FullName);
		}

	}
}
