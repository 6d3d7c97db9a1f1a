/*
 * Request message that carries one blob to a child repository. The blob is held either decoded or
 * as raw bytes, and each form is built from the other on first access and then kept. When the
 * message is processed, a blob already in the shared cache is acknowledged at once; otherwise it
 * is written to the child repository named by RepositoryID and then cached.
 */
using System;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using VELNENEX.Core._Ref;
using VELNENEX.Core.Types;
using BlobData = VELNENEX.Core.Types.Blob.BlobData;

namespace VELNENEX.Core.Storage.Message
{
    public class WriteBlob : Request
    {
        public WriteBlob(BlobData blob, ObjectID repositoryID, ObjectID clientID, uint sequence)
            : base(32, repositoryID, clientID, sequence)
        {
            this.BlobValue = blob;
        }

        /// <summary>
        /// After the base reads its header, every byte left in the stream is taken as the encoded
        /// blob. Decoding waits until BlobValue is read.
        /// </summary>
        public WriteBlob(BinaryReader reader)
            : base(32, reader)
        {
            this.m_BlobValue = null;
            this.m_BlobData = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
        }

        #region Properties

        private BlobData? m_BlobValue;
        public BlobData BlobValue
        {
            // Uses the decoded value if present. Otherwise it decodes the raw bytes and keeps the
            // result for later reads, and returns BlobData.Empty when neither form is set.
            get
            {
                if (m_BlobValue.HasValue)
                {
                    return m_BlobValue.Value;
                }
                else if (m_BlobData != null)
                {
                    m_BlobValue = Core.Types.Blob._FromByteArray(m_BlobData);
                    return m_BlobValue.Value;
                }
                else
                {
                    return Core.Types.Blob.BlobData.Empty;
                }
            }
            // Stores only the decoded value; any bytes already held in m_BlobData stay as they
            // are.
            set
            {
                m_BlobValue = value;
            }
        }
        
        private Byte[] m_BlobData;
        public Byte[] BlobData
        {
            get
            {
                // Encodes from BlobValue only when no bytes are held yet. With neither form set,
                // the result is null.
                if (m_BlobData == null && m_BlobValue.HasValue)
                {
                    m_BlobData = Core.Types.Blob._BlobToByteArray(this.BlobValue, true);
                }
                return m_BlobData;
            }
            set
            {
                m_BlobData = value;
            }
        }
        
        #endregion
        
        #region Methods

        /// <summary>
        /// The blob bytes follow the base header with no length prefix, which is why the reader
        /// constructor reads to the end of the stream.
        /// </summary>
        public override void Output(BinaryWriter writer)
        {
            base.Output(writer);
            writer.Write(this.BlobData);
        }

        public override void ProcessMessage(IConnectionManager<Connection> transportManager, IRepository repository, IServerClient<Connection> client)
        {
            // A blob whose ID is already in the shared cache is acknowledged with Ok and not
            // written again.
            if (!BlobCache.Cache.Exists(BlobValue.ID))
            {
                if (BlobValue.HasData)
                {
                    IRepository childRepository;
                    if (repository.BaseRepository._ChildRepositories.TryGetValue(RepositoryID, out childRepository))
                    {
                        BlobCache.Cache.Add(BlobValue.ID, BlobValue, BlobValue.Size);
                        childRepository.WriteBlob(BlobValue);
                        client.Write((new ResponseOk()).ToArray());
                    }
                    else
                    {
                        Console.WriteLine("ERROR:  (WriteBlob.ProcessMessage) RepositoryID:  {0} not found !", RepositoryID);
                        client.Write((new ResponseNotFound()).ToArray());
                    }
                }
                else
                {
                    // A blob without data gets the same NotFound reply as an unknown repository.
                    client.Write((new ResponseNotFound()).ToArray());
                }
            }
            else
            {
                client.Write((new ResponseOk()).ToArray());
            }
        }

        #endregion
    }
}
