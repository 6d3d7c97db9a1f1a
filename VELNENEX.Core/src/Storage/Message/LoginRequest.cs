/*
 * Opens a session: the client sends serialization and protocol versions plus credentials. On the
 * server, ProcessMessage hands the request to the connection's Login and writes back whatever
 * LoginResponse it returns.
 */
using System;
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class LoginRequest : Request
	{
		private UInt16 SerializationVersion;
		private UInt16 ProtocolVersion;
		public String Username = "";
		public String Password = "";

		public LoginRequest(String username, String password)
			: base(Message.msgLoginRequest, ObjectID.Null, ObjectID.Null, 0)
		{

			SerializationVersion = 3;
			ProtocolVersion = RequestedProtocolVersion;
			// Null credentials become empty strings because BinaryWriter.Write(string) rejects
			// null.
			Username = (((username != null) ? username : ""));
			Password = (((password != null) ? password : ""));
		}

		public LoginRequest(BinaryReader reader)
			: base(Message.msgLoginRequest, reader)
		{
			// The read order must match Output: two UInt16 versions, then two length-prefixed
			// strings.
			SerializationVersion = reader.ReadUInt16();
			ProtocolVersion = reader.ReadUInt16();
			Username = reader.ReadString();
			Password = reader.ReadString();
		}

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);
			writer.Write(SerializationVersion);
			writer.Write(ProtocolVersion);
			writer.Write(Username);
			writer.Write(Password);
		}

		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{
			LoginResponse loginResponse = client.Connection.Login(this);

			client.Write(loginResponse.ToArray());
		}

	}
}
