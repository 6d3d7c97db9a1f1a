/*
 * Requests one blob by its 16-byte BlobID. The blob is served from the shared BlobCache when
 * present, otherwise from the main repository, and the answer is a GetBlobResponse or
 * ResponseNotFound.
 */
using Lang = System.Linq;
using System;
using System.IO;

namespace VELNENEX.Core.Storage.Message
{
	public class GetBlobRequest : Request
	{
		#region Members

		private BlobID m_ID;

		#endregion

		public GetBlobRequest(BlobID id, ObjectID clientID, UInt32 sequence)
			: base(30, ObjectID.Null, clientID, sequence)
		{
			this.ID = id;
		}

		public GetBlobRequest(BinaryReader reader) : base(30, reader)
		{
			m_ID = new BlobID(reader.ReadBytes(16));
		}

		#region Properties

		public BlobID ID
		{
			get { return m_ID; }
			set { m_ID = value; }
		}

		#endregion

		public override void Output(BinaryWriter writer)
		{
			base.Output(writer);

			writer.Write(ID.ToByteArray(), 0, 16);
		}

		public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
		{

			if (BlobCache.Cache.Exists(this.ID) )
			{
				Types.Blob.BlobData blob = BlobCache.Cache[this.ID];
				client.Write(new GetBlobResponse(blob, repository._RepositoryID).ToArray());
			}
			else
			{
				if (ID.IsValid())
				{
					Types.Blob.BlobData blob = new Types.Blob.BlobData();
					blob = repository.MainRepository.GetBlob(this.ID);
					// HasData being false means the repository returned nothing for this ID, and
					// the client then gets ResponseNotFound.
					if (blob.HasData)
					{
						// A blob loaded from the repository is added to the cache along with its
						// size. It is marked not dirty because it was just read from storage.
						BlobCache.Cache.Add(blob.ID, blob, blob.Size);
						BlobCache.Cache.MarkDirty(blob.ID, false);
						client.Write(new GetBlobResponse(blob, repository._RepositoryID).ToArray());
					}
					else
					{
						Console.WriteLine("ERROR:  (GetBlobRequest.ProcessMessage) Blob not found ID: {0}", this.ID);
						client.Write(new ResponseNotFound().ToArray());
					}
				}
				else
				{
					client.Write(new ResponseNotFound().ToArray());
				}
			}
		}
	}
}
