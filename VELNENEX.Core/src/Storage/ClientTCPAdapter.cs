/*
 * Implements the client adapter by turning each call into a request message sent through one
 * TCPClient and waiting for its response; when no response of the expected type arrives, the call
 * returns null, ObjectID.Null or a default value instead. Every request carries the ConnectionID
 * taken over by Login and a fresh sequence number from NextSequence, so Connect and then Login
 * come before the other calls. Objects in responses are unpacked into the local repository
 * registered in _Repositories for the response's RepositoryID, falling back to _Repository.
 * Requests and modification writes share one lock, and server pushes are raised as OutOfBand
 * events and fetched with OutOfBandDequeue.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using log4net;
using VELNENEX.Core.Storage.Message;
using static VELNENEX.Core.Types.Blob;

namespace VELNENEX.Core.Storage
{
    /// <summary>
    /// Client side of the database protocol: every adapter call is sent to the server as a request
    /// message over a TCPClient and answered by one response. Objects arrive serialized and are
    /// read into the proxy repository that stands for the server repository named in the response.
    /// Modification advises pushed by the server are queued as out-of-band messages.
    /// </summary>
    public class ClientTCPAdapter : IClientAdapter
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string m_Host;
        private readonly int m_Port;
        private readonly TCPClient m_Client = new TCPClient();
        /// <summary>
        /// Maps a server repository ID to the local repository that stands for it; RepositoryFor
        /// looks here first and uses _Repository for any ID not entered.
        /// </summary>
        private readonly Dictionary<ObjectID, IRepository> m_Repositories = new Dictionary<ObjectID, IRepository>();
        /// <summary>
        /// Held across sending a request and receiving its response, and across modification
        /// writes, so two threads never interleave messages on the one connection or read each
        /// other's answers.
        /// </summary>
        private readonly object m_RequestLock = new object();
        /// <summary>
        /// Call counters; each counted call increments them before the connection is checked, so
        /// they count attempts rather than answered requests.
        /// </summary>
        private Statistics m_Statistics;
        /// <summary>
        /// Set by Connect, cleared by Disconnect and by the client's ConnectionLost event; while
        /// false, Request and ApplyModification send nothing.
        /// </summary>
        private bool m_Connected;
        /// <summary>
        /// Pre-incremented in NextSequence, so the first request carries 1.
        /// </summary>
        private uint m_Sequence;

        public ClientTCPAdapter(Options options)
        {
            // A null or empty host in the options falls back to localhost; the port is taken as
            // given.
            m_Host = string.IsNullOrEmpty(options.Host) ? "localhost" : options.Host;
            m_Port = options.Port;
            // Re-raises the client's events with this adapter as sender; the lost-connection
            // handler marks the adapter disconnected first, so later requests return null at once
            // instead of writing to the closed connection.
            m_Client.OutOfBand += sender => OutOfBand?.Invoke(this);
            m_Client.ConnectionLost += sender =>
            {
                m_Connected = false;
                ConnectionLost?.Invoke(this);
            };
        }

        public Dictionary<ObjectID, IRepository> _Repositories
        {
            get { return m_Repositories; }
        }

        public IRepository _Repository { get; set; }

        public ObjectID ConnectionID { get; private set; }
        public ObjectID UserID { get; set; }
        public ObjectID MainRepositoryID { get; private set; }
        public ObjectID TempRepositoryID { get; private set; }

        public Statistics Statistics
        {
            get { return m_Statistics; }
        }

        public event OutOfBandEventHandler OutOfBand;
        public event OutOfBandEventHandler ConnectionLost;

        private uint NextSequence()
        {
            return ++m_Sequence;
        }

        /// <summary> sends the request and waits for its response (null on timeout or a lost connection) </summary>
        private Response Request(Request request)
        {
            // Returns null without touching the socket when not connected, which every caller maps
            // to its own empty result.
            if (!m_Connected)
                return null;
            lock (m_RequestLock)
            {
                // Receive is given the request itself, so the send and the wait for its answer
                // happen under one hold of the lock.
                return m_Client.Receive<Response>(request);
            }
        }

        /// <summary> repository that stands for the server repository repositoryID </summary>
        private IRepository RepositoryFor(ObjectID repositoryID)
        {
            IRepository repository;
            if (m_Repositories.TryGetValue(repositoryID, out repository))
                return repository;
            // Unknown repository IDs, including ones never registered, land in the default
            // repository.
            return _Repository;
        }

        #region Connection

        /// <summary> connects to location ("host" or "host:port"), or to the host of the options </summary>
        public bool Connect(string location, CancellationToken token)
        {
            string host = m_Host;
            int port = m_Port;
            if (!string.IsNullOrEmpty(location))
            {
                // The last colon splits host and port: "host:5000" gives host "host" and port
                // 5000, while "host" or "host:abc" keep the whole string as host with the options'
                // port; a leading colon (colon index 0) is not split either.
                int colon = location.LastIndexOf(':');
                int p;
                if (colon > 0 && int.TryParse(location.Substring(colon + 1), out p))
                {
                    host = location.Substring(0, colon);
                    port = p;
                }
                else
                {
                    host = location;
                }
            }
            try
            {
                m_Client.Connect(host, port);
                m_Connected = true;
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Connect to {0}:{1} failed: {2}", host, port, e.Message);
                m_Connected = false;
            }
            return m_Connected;
        }

        public bool IsConnected()
        {
            return m_Connected;
        }

        public void Disconnect()
        {
            m_Connected = false;
            m_Client.Close();
        }

        /// <summary> on success the IDs of connection, user and server repositories are taken over </summary>
        public ObjectID Login(string username, string password, CancellationToken token)
        {
            // Null username or password is sent as an empty string. The login fails unless a
            // LoginResponse arrives with both flags true and a valid user ID; only then are the
            // four IDs overwritten, so a failed login keeps the previous ones.
            LoginResponse response = Request(new LoginRequest(username ?? "", password ?? "")) as LoginResponse;
            if (response == null || !response.UsernameValid || !response.PasswordValid || !response.UserID.IsValid())
                return ObjectID.Null;
            ConnectionID = response.ConnectionID;
            UserID = response.UserID;
            MainRepositoryID = response.MainRepositoryID;
            TempRepositoryID = response.TempRepositoryID;
            return UserID;
        }

        #endregion

        #region Reading

        public IEnumerable<ObjectID> KnownObjects
        {
            // The client keeps no object index of its own, so this enumerates nothing.
            get { return new ObjectID[0]; }
        }

        public IObjectProperty getObject(ObjectID objectID)
        {
            m_Statistics.GetObject++;
            // The response names the server repository the object belongs to, and the object is
            // unpacked into the local repository standing for it.
            GetObjectResponse response = Request(new GetObjectRequest(objectID, ConnectionID, NextSequence())) as GetObjectResponse;
            return response != null ? response.UnpackObject(RepositoryFor(response.RepositoryID)) : null;
        }

        public IObjectProperty GetHeader(ObjectID objectID)
        {
            m_Statistics.GetObject++;
            GetHeaderResponse response = Request(new GetHeaderRequest(objectID, ConnectionID, NextSequence())) as GetHeaderResponse;
            return response != null ? response.UnpackObject(RepositoryFor(response.RepositoryID)) : null;
        }

        public IObjectProperty GetBody(ObjectID objectID)
        {
            m_Statistics.GetObject++;
            GetBodyResponse response = Request(new GetBodyRequest(objectID, ConnectionID, NextSequence())) as GetBodyResponse;
            return response != null ? response.UnpackObject(RepositoryFor(response.RepositoryID)) : null;
        }

        /// <summary> group data is not transferred; the server keeps the groups </summary>
        public GroupMemberData GetGroupData(ObjectID groupID)
        {
            return null;
        }

        public BlobData GetBlob(BlobID blobID)
        {
            GetBlobResponse response = Request(new GetBlobRequest(blobID, ConnectionID, NextSequence())) as GetBlobResponse;
            // A missing or mistyped response yields default(BlobData) rather than null.
            return response != null ? response.BlobValue : default(BlobData);
        }

        public ObjectID getRoot()
        {
            GetRootResponse response = Request(new GetRootRequest(ConnectionID, NextSequence())) as GetRootResponse;
            return response != null ? response.ID : ObjectID.Null;
        }

        public void Preload(ObjectID objectID, Guid containerFieldID, bool getGroup, bool headerOnly)
        {
            m_Statistics.Preloads++;
            // The objects only land in the repository; nothing is returned, and a missing response
            // is ignored.
            PreloadResponse response = Request(new PreloadRequest(objectID, containerFieldID, getGroup, headerOnly, ConnectionID, NextSequence())) as PreloadResponse;
            if (response != null)
                response.UnpackObjects(RepositoryFor(response.RepositoryID));
        }

        #endregion

        #region Writing

        /// <summary> sends the blob to the server; true when the server stored it </summary>
        public bool WriteBlob(ObjectID repositoryID, BlobData blob)
        {
            Response response = Request(new WriteBlob(blob, repositoryID, ConnectionID, NextSequence()));
            // Any response other than ResponseOk, including null when disconnected, counts as not
            // stored.
            return response is ResponseOk;
        }

        /// <summary> the server keeps blobs until it compacts </summary>
        public bool DisposeBlob(ObjectID repositoryID, BlobData blob)
        {
            return false;
        }

        public CreateObjectResponse TryCreateObject(ObjectID repositoryID, ObjectID classID, ObjectID newObjectID, bool frozen = false)
        {
            m_Statistics.CreateObject++;
            // Returns the typed response, or null when none or another type arrived; createObject
            // reduces it to its ID or ObjectID.Null.
            return Request(new CreateObjectRequest(classID, newObjectID, frozen, repositoryID, ConnectionID, NextSequence())) as CreateObjectResponse;
        }

        public CreateObjectResponse TryCreateObject(ObjectID repositoryID, ObjectID classID, bool frozen = false)
        {
            m_Statistics.CreateObject++;
            return Request(new CreateObjectRequest(classID, frozen, repositoryID, ConnectionID, NextSequence())) as CreateObjectResponse;
        }

        public ObjectID createObject(IRepository repository, ObjectID classID, ObjectID newObjectID, bool frozen = false)
        {
            CreateObjectResponse response = TryCreateObject(repository._RepositoryID, classID, newObjectID, frozen);
            return response != null ? response.ID : ObjectID.Null;
        }

        public ObjectID createObject(IRepository repository, ObjectID classID, bool frozen = false)
        {
            CreateObjectResponse response = TryCreateObject(repository._RepositoryID, classID, frozen);
            return response != null ? response.ID : ObjectID.Null;
        }

        public ObjectID searchObject(IRepository repository, ObjectID searchObjectContextID, int maxCount)
        {
            SearchObjectResponse response = Request(new SearchObjectRequest(repository._RepositoryID, searchObjectContextID, maxCount, ConnectionID, NextSequence())) as SearchObjectResponse;
            return response != null ? response.ID : ObjectID.Null;
        }

        public ObjectID Copy(IRepository repository, ObjectID objectID, ObjectID newACL, bool fullCopy, ObjectID excludeCatalogID)
        {
            m_Statistics.Copy++;
            CopyResponse response = Request(new CopyRequest(objectID, repository._RepositoryID, newACL, fullCopy, excludeCatalogID, ConnectionID, NextSequence())) as CopyResponse;
            return response != null ? response.ID : ObjectID.Null;
        }

        /// <summary> local changes go to the server, which applies them and advises the other clients </summary>
        public void ApplyModification(IRepository repository, Modification.Modification modification)
        {
            m_Statistics.ApplyModification++;
            if (!m_Connected)
                return;
            lock (m_RequestLock)
            {
                // Written without waiting for a reply, but still under the request lock so it
                // cannot land inside another request's exchange; Synchronize afterwards waits
                // until the server has processed it.
                m_Client.Write(new ModificationAdvise(modification, repository._RepositoryID, ConnectionID, NextSequence()).ToArray());
            }
        }

        /// <summary> a round trip, so everything sent before has been processed by the server </summary>
        public void Synchronize()
        {
            m_Statistics.Synchronize++;
            // The response is discarded; only the completed round trip matters.
            Request(new NoopRequest(ConnectionID, NextSequence()));
        }

        public void Save()
        {
            m_Statistics.Save++;
            // Save, Compact and Purge discard the response, so a failure or an unanswered request
            // is not reported to the caller.
            Request(new SaveRequest(ConnectionID, NextSequence()));
        }

        public void Compact(bool separateUnused)
        {
            Request(new CompactRequest(ConnectionID, separateUnused, NextSequence()));
        }

        public void Purge(int beforedays)
        {
            Request(new PurgeRequest(ConnectionID, beforedays, NextSequence()));
        }

        public void ShowFileInfo(ObjectID objectID)
        {
            Log.InfoFormat("ShowFileInfo({0}): the archives are on the server", objectID);
        }

        public Message.Message OutOfBandDequeue()
        {
            m_Statistics.OutOfBandDequeue++;
            // Returns the next message the client queued from server pushes, as announced by the
            // OutOfBand event.
            return m_Client.OutOfBandDequeue();
        }

        #endregion
    }
}
