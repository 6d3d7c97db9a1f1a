/*
 * Sends a compaction request whose only payload is one boolean, written after the base fields and
 * passed to the repository's Compact when processed.
 */
using Lang = System.Linq;
using System;
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class CompactRequest:Request
	{
		bool m_separateUnused;
		public CompactRequest(ObjectID clientID, bool separateUnused, UInt32 sequence) : base(11, ObjectID.Null, clientID, sequence)
		{
			m_separateUnused=separateUnused;

		}

		public CompactRequest(BinaryReader reader) : base(11, reader)
		{
			try
			{
				// If reading the flag throws, such as at the end of the stream, the flag falls
				// back to false and the message is still built.
				m_separateUnused=reader.ReadBoolean();
			}
			catch(Exception)
			{
				m_separateUnused=false;
			}
		}

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);

			writer.Write(m_separateUnused);
		}

		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{
			repository.Compact( m_separateUnused );
		}
	}
}
