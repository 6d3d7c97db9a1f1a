/*
 * Server's answer to a login. After the envelope it carries two UInt16 versions, four 16-byte IDs
 * (connection, user, main repository, temporary repository) and two validity flags, written and
 * read in exactly that order.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class LoginResponse : Response
	{
		private UInt16 SerializationVersion;
		private UInt16 ProtocolVersion;
		public ObjectID UserID;
		public ObjectID MainRepositoryID;
		public ObjectID TempRepositoryID;
		public bool UsernameValid;
		public bool PasswordValid;

		/// <summary>
		/// The main repository ID also becomes the envelope's RepositoryID, so it appears twice on
		/// the wire.
		/// </summary>
		public LoginResponse(ObjectID connectionID, ObjectID userID, ObjectID mainRepositoryID, ObjectID tempRepositoryID, bool usernameValid, bool passwordValid)
			: base(Message.msgLoginResponse, mainRepositoryID)
		{

			SerializationVersion = 3;
			ProtocolVersion = RequestedProtocolVersion;
			// Unlike the other responses, this one sets the envelope's ConnectionID, so the client
			// receives the connection ID passed in here.
			ConnectionID = connectionID;
			UserID = userID;
			MainRepositoryID = mainRepositoryID;
			TempRepositoryID = tempRepositoryID;
			UsernameValid = usernameValid;
			PasswordValid = passwordValid;
		}

		public LoginResponse(BinaryReader reader)
			: base(Message.msgLoginResponse, reader)
		{
			SerializationVersion = reader.ReadUInt16();
			ProtocolVersion = reader.ReadUInt16();
			ConnectionID = new ObjectID(reader.ReadBytes(16));
			UserID = new ObjectID(reader.ReadBytes(16));
			MainRepositoryID = new ObjectID(reader.ReadBytes(16));
			TempRepositoryID = new ObjectID(reader.ReadBytes(16));
			UsernameValid = reader.ReadBoolean();
			PasswordValid = reader.ReadBoolean();
		}
		
		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);
			writer.Write(SerializationVersion);
			writer.Write(ProtocolVersion);
			writer.Write(ConnectionID.ToByteArray());
			writer.Write(UserID.ToByteArray());
			writer.Write(MainRepositoryID.ToByteArray());
			writer.Write(TempRepositoryID.ToByteArray());
			writer.Write(UsernameValid);
			writer.Write(PasswordValid);
		}

	}
}
