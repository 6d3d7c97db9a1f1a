using VELNENEX.Core.Modification;
using VELNENEX.Core.RuntimeSupport;
using VELNENEX.Core.Storage.Message;
using VELNENEX.Core.Types;
using String = System.String;
using DateTime = System.DateTime;
using static VELNENEX.Core.Types.Blob;
using VELNENEX.Core.Types.Change;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace VELNENEX.Core.Storage
{
    public class BinaryFileAdapter : IClientAdapter
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const int DefaultMaxOpenFiles = 128;
        public const int            Version = 1; // Archive Version
        public const string ObjectArchiveExtension = "VELNENEX";
        public const string   BlobArchiveExtension = "BLB";

        private BinaryFileContext m_ObjectContext;
        private BinaryFileContext m_BlobContext;

        public IEnumerable<ObjectID> KnownObjects
        {
            get
            {
                foreach (var key in m_ObjectContext.KnownObjects)
                {
                    yield return key;
                }
            }
        }
        public int HighestFileNo
        {
            get
            {
                return m_ObjectContext.HighestFileNo;
            }
        }

        #region StatisticsCount

        private Statistics m_Statistics;

        public void applyModification()
        {
            m_Statistics.ApplyModification++;
        }

        public void Synchronize()
        {
            m_Statistics.Synchronize++;
        }

        public Statistics Statistics { get { return m_Statistics; } }

        #endregion StatisticsCount

        /// <summary>
        /// Formats a millisecond count for logs. Under one second it gives zero-padded
        /// milliseconds, e.g. 250 gives "00:00.0250". Otherwise it gives hours, minutes and
        /// seconds, rounding half a second or more up, e.g. 3723600 gives "01:02:04".
        /// </summary>
        public static string hhmmss(long msecs)
        {
            if (msecs<1000) return string.Format("00:00.{0:0000}",msecs);
            var secs = (int)(msecs / 1000);
            msecs -= (secs * 1000);
            var min = secs / 60;
            secs   -= (min * 60);
            var hrs = min / 60;
                min -= (hrs * 60);
            if (500<=msecs) ++secs;
            return string.Format("{0:00}:{1:00}:{2:00}",hrs,min,secs);
        }

        #region Constructor/Connector
        private BinaryFileAdapter(int maxOpenFiles)
        {
            m_ObjectContext = new BinaryFileContext(maxOpenFiles, BinaryFileAdapter.ObjectArchiveExtension);
            m_BlobContext   = new BinaryFileContext(maxOpenFiles, BinaryFileAdapter.BlobArchiveExtension);
        }

        public BinaryFileAdapter() : this(BinaryFileAdapter.DefaultMaxOpenFiles) { }

        public BinaryFileAdapter(IRepository repository)
            : this()
        {
            this._m_Repository = repository;
        }

        private Dictionary<ObjectID, IRepository> _m_Repositories = new Dictionary<ObjectID, IRepository>();

        public Dictionary<ObjectID, IRepository> _Repositories { get { return _m_Repositories; } }

        private IRepository _m_Repository = null;

        public IRepository _Repository { get { return _m_Repository; } set { _m_Repository = value; } }

        public ObjectID ConnectionID { get { return ObjectID.Null; } }
        public ObjectID UserID { get; set; }
        public ObjectID MainRepositoryID { get { return ObjectID.Null; } }
        public ObjectID TempRepositoryID { get { return ObjectID.Null; } }

        public event OutOfBandEventHandler OutOfBand { add { } remove { } }
        public event OutOfBandEventHandler ConnectionLost { add { } remove { } }
        public Message.Message OutOfBandDequeue() { return null; }

        public ObjectID Login(string username, string password, CancellationToken token)
        {
            // Benutzerdaten werden im Moment nicht verwendet
            Log.Warn("LOGIN Not imlemented for BinaryFileAdapter");
            return ObjectID.Null;
        }

        /// <summary>
        /// Returns true only if a write rule on the folder applies to a role of the current Windows
        /// user and no applying write rule denies access. A relative location is resolved against
        /// the current directory.
        /// </summary>
        public bool Connect(string location, CancellationToken token)
        {
            if (string.IsNullOrEmpty(location)) return false;
            if (!Directory.Exists(location)) return false;

            string resultPth = location;

            // Absolute Pfade wegen Service, der ist im System32 Verzeichnis gestartet und kann relative paths nicht auflösen
            var curPth = Directory.GetCurrentDirectory();
            var isAbs = Path.IsPathRooted(location);
            Log.Info("CurrentDir at connect: " + curPth);
            if (!isAbs)
            {
                string absPath = Path.GetFullPath(Path.Combine(curPth, location));
                Log.Info("non rooted DB-location: " + location + ", resulting absolute DB-location: " + absPath);
                resultPth = absPath;
            }
            else
            {
                Log.Info("rooted DB-Location: " + resultPth + " , no translation done");
            }

            bool isSet = false;
            // Folders outside Windows carry no NT access rules; write access is granted when the
            // folder takes a file.
            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                string probe = Path.Combine(resultPth, Path.GetRandomFileName());
                try { File.WriteAllBytes(probe, new byte[0]); File.Delete(probe); }
                catch (Exception) { return false; }
                m_ObjectContext._Location = resultPth;
                m_BlobContext  ._Location = resultPth;
                return true;
            }
            try
            {
                DirectoryInfo info = new DirectoryInfo(location);
                DirectorySecurity dSecurity = info.GetAccessControl();

                var rules = dSecurity.GetAccessRules(true, true, typeof(NTAccount));
                // Get the user token for the current windows user
                WindowsIdentity wi = WindowsIdentity.GetCurrent();
                WindowsPrincipal wp = new WindowsPrincipal(wi);

                foreach (AuthorizationRule rule in rules)
                {
                    var fsAccessRule = rule as FileSystemAccessRule;
                    if (fsAccessRule == null)
                        continue;

                    if ((fsAccessRule.FileSystemRights & (FileSystemRights.Write)) > 0)
                    {
                        var ntAccount = rule.IdentityReference as NTAccount;
                        if (ntAccount == null)
                        {
                            continue;
                        }

                        if (!wp.IsInRole(ntAccount.Value))
                        {
                            continue;
                        }

                        // Any applying deny rule ends the check with false, even after an allow
                        // rule already set the location.
                        if (fsAccessRule.AccessControlType == AccessControlType.Deny)
                            return false;

                        // The location is set at the first applying allow rule; later rules can
                        // still reject it.
                        if (!isSet)
                        {
                            m_ObjectContext._Location = resultPth;
                            m_BlobContext  ._Location = resultPth;
                            isSet = true;
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (Exception e)
            {
                Log.Error(string.Format(".Connect: {0}", e));
                return false;
            }
            // When no applying write rule is found, the contexts keep their old location and the
            // result is false.
            return isSet;
        }

        public bool IsConnected()
        {
            // The main repository counts as connected once at least one archive exists; other
            // repositories defer to their main repository's adapter.
            if (_Repository == _Repository.MainRepository) return (0 < HighestFileNo);
            return _Repository.MainRepository.Adapter.IsConnected();
        }

        public void Disconnect() { }
        #endregion

        #region Get Data

        #region Data Read Function

        public ObjectID getRoot()
        {
            ObjectID id = this.m_ObjectContext.GetRoot();
            return id;
        }

        public IObjectProperty getObject(ObjectID objectID)
        {
            IObjectProperty _CurrentObject = null;
            using (var objStream = this.m_ObjectContext.ObjectInputStream(objectID))
            {
                if (objStream != null)
                {
                    var objReader = new BinaryReader(objStream);
                    _CurrentObject = ObjectType._DeserializeData(_Repository , objReader);
                }
            }
            return _CurrentObject;
        }

        public IObjectProperty GetHeader(ObjectID objectID)
        {
            IObjectProperty _CurrentObject = this.getObject(objectID);
            return _CurrentObject;
        }

        public IObjectProperty GetBody(ObjectID objectID)
        {
            return null;
        }

        /// <summary>
        /// Throws when the group has no archive mapping; returns null when the mapping exists but
        /// the entry stream cannot be opened.
        /// </summary>
        public GroupMemberData GetGroupData(ObjectID groupID)
        {
            GroupMemberData retVal = null;
            int fileIdx = 0;
            if (m_ObjectContext.GroupInfoFileMap.TryGetValue(groupID, out fileIdx))
            {
                var gStream = this.m_ObjectContext._GetInputStream(fileIdx, string.Format("G{0}",groupID));
                if (gStream != null)
                {
                    retVal = new GroupMemberData(new BinaryReader(gStream));
                }
            }
            else
            {
                throw new Exception("Group ID: " + groupID.ToString() + " not found in Database");
            }
            return retVal;
        }

        /// <summary>
        /// A missing blob is logged and yields default(BlobData) instead of an exception.
        /// </summary>
        public BlobData GetBlob(BlobID blobID)
        {
            BlobData retVal;
            using (var bStream = this.m_BlobContext.BlobInputStream( blobID))
            {
                if (bStream != null)
                {
                    var bReader = new BinaryReader(bStream);
                    retVal = Blob._Deserialize(new DeserializationContext(), bReader);
                }
                else 
                {
                    Log.Error(string.Format("Blob ID: {0} not found in archive.", blobID));
                    retVal = default(BlobData);
                }
            }
            return retVal;
        }

        #endregion

        #region Data Write Function
        private HashSet<VELNENEX.Core.BlobID> m_ModifiedBlobs = new HashSet<VELNENEX.Core.BlobID>();

        /// <summary>
        /// Returns true if the blob is already archived. Otherwise it queues the blob ID for the
        /// next blob save; repeated calls add it only once.
        /// </summary>
        public bool WriteBlob(ObjectID repositoryID, BlobData blob)
        {
            bool retVal;
            if (m_BlobContext.Contains(blob.ID))
            {
                retVal = true;
            }
            else
            {
                retVal = false;
                if (!m_ModifiedBlobs.Contains(blob.ID))
                {
                    m_ModifiedBlobs.Add(blob.ID);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Removes the blob from the pending save set. The result tells whether an archived copy
        /// exists.
        /// </summary>
        public bool DisposeBlob(ObjectID repositoryID, BlobData blob)
        {
            bool retVal = m_BlobContext.Contains(blob.ID);
            if (m_ModifiedBlobs.Contains(blob.ID))
            {
                m_ModifiedBlobs.Remove(blob.ID);
            }

            return retVal;
        }

        #endregion

        #endregion

        #region Preload
        public virtual void Preload(ObjectID objectID, Guid containerFieldID, bool getGroup, bool headerOnly)
        {
        }
        #endregion

        #region Create New Object

        public CreateObjectResponse TryCreateObject(ObjectID repositoryID, ObjectID classID, ObjectID newObjectID, bool frozen = false)
        {
            return null;
        }

        public CreateObjectResponse TryCreateObject(ObjectID repositoryID, ObjectID classID, bool frozen = false)
        {
            return null;
        }

        public ObjectID createObject(IRepository repository, ObjectID classID, ObjectID newObjectID, bool frozen = false)
        {
            return Standard.NullObjectID;
        }

        public ObjectID createObject(IRepository repository, ObjectID classID, bool frozen = false)
        {
            return Standard.NullObjectID;
        }
        public ObjectID searchObject(IRepository repository, ObjectID searchObjectContextID, int maxCount)
        {
            return Standard.NullObjectID;
        }
        public ObjectID Copy(IRepository repository, ObjectID objectID, ObjectID newACL, bool fullCopy, ObjectID excludeCatalogID)
        {
            return Standard.NullObjectID;
        }

        #endregion

        #region SaveObjects

        public void ApplyModification(IRepository repository, Modification.Modification modification)
        {
        }

        private void SaveRoot(ZipSerializationContext zipContext, ObjectID rootID)
        {
            // The root entry holds just the 16 bytes of the root GUID.
            var msEntry = new MemoryStream();
            var bwEntry = new BinaryWriter(msEntry);
            // Save Database Root
            bwEntry.Write(rootID.ToByteArray(), 0, 16); // GUID RootID
            zipContext.Enqueue(new ZipSerializationContext.ZipEntry(msEntry, "Root", "Database Root", DateTime.Now));
        }

        /// <summary>
        /// Only modified or force-modified objects are written. Flags are cleared only after the
        /// entry is queued, so an object that fails to serialize stays modified for the next save.
        /// </summary>
        private void SaveObjects(ZipSerializationContext zipContext,
                                                List<IObjectProperty> objectsToSave)
        {
            var serializeContext = new SerializationContext(false);
            foreach (var obj in objectsToSave)
            {
                if (obj.Modified || obj.ForceModified)
                {
                    Object oValue = obj.ComplexValue as Object;
                    // Expression results are serialized only for frozen objects.
                    serializeContext.SerializeExprResults = oValue._IsFrozen;

                    #region DEBUG_FSTAG
                    // tag records the last step reached, so the log shows where serialization
                    // failed.
                    int tag = -1;
                    #endregion
                    try
                    {
                        tag++;
                        var msEntry = new MemoryStream();
                        tag++;
                        var bwEntry = new BinaryWriter(msEntry);
                        tag++;
                        obj.ComplexValueType._SerializeData(serializeContext, (IComplexProperty)obj, bwEntry);
                        tag++;
                        zipContext.Enqueue(new ZipSerializationContext.ZipEntry(msEntry, string.Format("O{0}",oValue.ObjectID), oValue._ComplexType.Name + "[" + oValue.Name + "]", oValue.ModificationDate));
                        tag++;
                        obj.Modified = false;
                        tag++;
                        obj.ForceModified = false;
                        tag++;
                        obj.JustCreated = false;
                        tag = 99;
                    }
                    catch (Exception e)
                    {
                        Log.Error(string.Format("saving object: {0}\nexception at {1}:{2}:{3}", e.Message, tag, oValue.ObjectID, oValue.FullPath()));
                        var ex = e;
                        tag = 0;
                        while (ex != null)
                        {
                            Log.Info(string.Format("---{0}---", tag++));
                            Log.Error(ex.Message + "\n" + ex.StackTrace);
                            ex = ex.InnerException;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes each modified group as its own entry, named G plus the group ID, and then clears
        /// its Modified flag.
        /// </summary>
        private void SaveGroups(ZipSerializationContext zipContext, List<GroupInfo> groupsToSave)
        {
            var rep = this._Repository;
            foreach (var group in groupsToSave)
            {
                if (group.Modified)
                {
                    var msEntry = new System.IO.MemoryStream();
                    var bwEntry = new System.IO.BinaryWriter(msEntry);
                    var group_name = rep.tryGet<Object>(group.GroupID).Name;
                    var gmd = new GroupMemberData(group);
                    gmd.Write(bwEntry);
                    zipContext.Enqueue(new ZipSerializationContext.ZipEntry(msEntry, string.Format("G{0}", group.GroupID), "Group[" + group_name + "]", DateTime.Now));
                    group.Modified = false;
                }
            }
        }

        private void SaveBlobs(ZipSerializationContext zipContext, IEnumerable<BlobID> blobsToSave)
        {
            foreach (var i in blobsToSave)
            {
                if (BlobCache.Cache.Exists(i))
                {
                    var blob = BlobCache.Cache[i];
                    {
                        try
                        {
                            var msEntry = new MemoryStream();
                            var bwEntry = new BinaryWriter(msEntry);
                            Blob._SerializeBlob(blob, bwEntry, true);
                            zipContext.Enqueue(
                                    new ZipSerializationContext.ZipEntry(msEntry,
                                                                            string.Format("B{0}",blob.ID),
                                                                            blob.MimeType ?? "",
                                                                            DateTime.Now));
                        }
                        catch (Exception e)
                        {
                            Log.Error("saving blob " + blob.ID.ToString() + " : " + e.Message);
                        }
                    }
                }
                else
                {
                    Log.Error(string.Format("Blob ID: {0} does not exist in Blob-Cache", i));
                }
            }
        }

        /// <summary>
        /// Writes all pending blobs into one new blob archive. The pending set and the dirty marks
        /// in the cache are cleared only when the archive file could be created; otherwise they
        /// stay for the next save.
        /// </summary>
        private void SaveBlobs()
        {
            if ((m_BlobContext != null) && (0 < m_ModifiedBlobs.Count))
            {
                var saveStream = m_BlobContext.Create();
                Log.Info(string.Format("Save - Blobs: {0} to {1}", m_ModifiedBlobs.Count, m_BlobContext.BuildFilename(m_BlobContext.HighestFileNo)));
                if (saveStream != null)
                {
                    var zipContext = new ZipSerializationContext(saveStream, true /*isFileSave*/);
                    SaveBlobs(zipContext, m_ModifiedBlobs);
                    zipContext.Close(); // save ZipDirectory and close file stream
                    m_BlobContext.Update();
                    foreach (var i in m_ModifiedBlobs)
                    {
                        BlobCache.Cache.MarkDirty(i, false);
                    }
                    m_ModifiedBlobs.Clear();
                    Log.Info("SaveBlobs done");
                }
                else
                {
                    Log.Fatal("Unable to create new file");
                }
            }
        }

        /// <summary>
        /// Writes the root, modified objects and modified groups into one new object archive. No
        /// archive is created when there is nothing to save.
        /// </summary>
        public void SaveObjects()
        {
            var groupMgr = GroupManager.GetGroupManager(this._Repository);
            List<IObjectProperty> objectsToSave = new List<IObjectProperty>();
            foreach (var iobj in this._Repository.ModifiedObjects)
            {
                if (iobj.Modified || iobj.ForceModified)
                {
                    objectsToSave.Add(iobj);
                }
            }
            List<GroupInfo> groupsToSave = new List<GroupInfo>();
            foreach (var group in groupMgr.KnownGroups)
            {
                if (group.Modified)
                {
                    var owner = this._Repository.tryGet<Object>(group.GroupID);
                    // A group is saved only when its owner object is found and belongs to this
                    // repository.
                    if ((owner != null) && (owner._Repository == this._Repository))
                    {
                        groupsToSave.Add(group);
                    }
                }
            }

            if ((0 < objectsToSave.Count) || (0 < groupsToSave.Count))
            {
                this.m_Statistics.Save++;

                var saveStream = this.m_ObjectContext.Create();
                Log.Info(string.Format("Save - Objects: {0}  Groups: {1}  to {2}", objectsToSave.Count, groupsToSave.Count, m_ObjectContext.BuildFilename(m_ObjectContext.HighestFileNo)));
                if (saveStream != null)
                {
                    var zipContext = new ZipSerializationContext(saveStream, true /*isFileSave*/);
                    // Every object archive gets a root entry, written before the objects.
                    SaveRoot(zipContext, this._Repository.Root);
                    SaveObjects(zipContext, objectsToSave);
                    SaveGroups(zipContext, groupsToSave);
                    // The zip directory must be written before Update refreshes the context from
                    // the new file.
                    zipContext.Close(); // save ZipDirectory and close file stream
                    this.m_ObjectContext.Update();
                    Log.Info("SaveObjects done");
                }
                else
                {
                    Log.Fatal("Unable to create new file");
                }
            }
            else
            {
                Log.Info(string.Format("Save - Objects: {0}  Groups: {1}", objectsToSave.Count, groupsToSave.Count));
            }
        }

        public void ShowFileInfo(ObjectID objectID)
        {
            this.m_ObjectContext._ObjectInfo(objectID);
        }

        /// <summary>
        /// Objects are saved before blobs, each into its own new archive.
        /// </summary>
        public void Save()
        {
            SaveObjects();
            SaveBlobs();
        }

        /// <summary>
        /// Copies the given objects from the src archives into one new dst archive. The src
        /// archives are read in ascending file number, so each one is opened only once.
        /// </summary>
        public void CopyObjects(BinaryFileContext src, BinaryFileContext dst, IEnumerable<ObjectID> objects, ObjectID root)
        {
            var last2000 = new DateTime(2012,1,1);
            var copyObjs = objects as ObjectID[] ?? objects.ToArray();
            Log.Info(string.Format("Start Copy objects from {0} files", src.HighestFileNo));
            var zipContext = new ZipSerializationContext( dst.Create(), true );
            // open streams and calculate min and max index
            var stopwatch = Stopwatch.StartNew();
            var cnt = 0;
            // minFile and maxFile bound the archive numbers that hold mapped objects; only that
            // range is scanned.
            int minFile = src.HighestFileNo;
            int maxFile = 0;
            foreach (var p in src.ObjectFileMap)
            {
                if (p.Value.FileNo   < minFile) minFile = p.Value.FileNo;
                if (   maxFile < p.Value.FileNo  ) maxFile = p.Value.FileNo;
            }

            // sequential copy from active to current file --> open and close files only once
            int fidx = minFile;
            ZipFile zipFile = src.Open(minFile);
            for (; fidx <= maxFile; fidx++)
            {
                // Each pass copies only the objects whose mapping points into archive fidx, so
                // entries are written grouped by source file.
                foreach (var Id in copyObjs)
                {
                    BinaryFileContext.FileMappingData info;
                    // Invalid IDs and IDs with no mapping in src are skipped, never copied.
                    if (Id.IsValid() && src.ObjectFileMap.TryGetValue(Id, out info))
                    {
                        if (info.FileNo == fidx)
                        {
                            if (null == zipFile)
                            {
                                zipFile = src.Open(fidx);
                            }
                            var entry = (null == zipFile) ? null : zipFile[(int)info.Index];
                            if (entry != null)
                            {
                                var data = zipFile.GetInputStream(entry);
                                DateTime modifContext;
                                // Entries dated on or before 2012-01-01 get the current time as
                                // their date; later dates are kept.
                                if (DateTime.Compare(last2000, entry.DateTime) < 0)
                                    modifContext = entry.DateTime;
                                else
                                    modifContext = DateTime.Now;
                                zipContext.Enqueue(new ZipSerializationContext.ZipEntry(data, string.Format("O{0}", Id), entry.Comment, modifContext));
                                cnt++;
                            }
                        }
                    }
                }
                // Clearing the handle makes the next archive with a matching object open its own
                // file.
                zipFile = null;
            }
            // finally save root entry 
            SaveRoot(zipContext, root);
            cnt++;
            stopwatch.Stop();
            Log.Info(string.Format("Copied {0} objects in {1}", cnt, hhmmss(stopwatch.ElapsedMilliseconds)));
            zipContext.Close();
        }

        /// <summary>
        /// Lists the archive numbers, from 1 up to HighestFileNo, that hold a G entry for the guid.
        /// Returns null instead of an empty list when none do.
        /// </summary>
        public List<int> GetFiles(Guid guid)
        {
            var backups = new List<int>();
            int cnt = 0;
            while (cnt < this.HighestFileNo)
            {
                ++cnt;
                if (this.m_ObjectContext.GetIndex(cnt, "G", guid) >= 0)
                {
                    backups.Add(cnt);
                }
            }
            if (0 < backups.Count) return backups;
            return null;
        }

        /// <summary>
        /// Returns -1 when the object has no archive mapping.
        /// </summary>
        public int GetFileNo(ObjectID id)
        {
            BinaryFileContext.FileMappingData data;
            if (this.m_ObjectContext.ObjectFileMap.TryGetValue(id, out data))
                return data.FileNo;
            return -1;
        }

        /// <summary>
        /// Rewrites the database into a compact directory and swaps it in. The old archives are
        /// kept in a backup directory. With separateUnused, objects not reachable from the root are
        /// copied apart from the reachable ones.
        /// </summary>
        public void Compact(bool separateUnused)
        {
            Log.Info(string.Format("(Compact) --- started --- separate unused:{0}", separateUnused));
            long usedCnt = 0, oldCnt = 0;
            HashSet<ObjectID> usedObjects = new HashSet<ObjectID>();
            HashSet<ObjectID> freeObjects = null; // objects not in repository but existing in old database
            if (separateUnused)
            {
                // count before
                foreach (var i in this._Repository.ModifiedObjects)
                {
                    usedCnt++;
                }

                // 1. traverse from root
                var treeWalkContext = new TraverseContext(this._Repository);
                treeWalkContext.TryGet = true;
                // Every object reached from the root counts as used; TryGet lets the walk fetch
                // objects not yet loaded.
                treeWalkContext.Traverse<object, TraverseContext>(this._Repository.Root, (context, current) => usedObjects.Add(current.ObjectID));
                // 2. identify unused objects: all object IDs which are not used and exist in repository
                // count after
                foreach (var i in this._Repository.ModifiedObjects)
                {
                    oldCnt++;
                }
                // 3. save repository
                this.Save();
            }
            else
            {
                // Without separation every archived object counts as used, so nothing is dropped.
                this.Save();
                // Copy all known objects
                foreach (var objID in this.m_ObjectContext.KnownObjects)
                {
                    if (!usedObjects.Contains(objID))
                    {
                        usedObjects.Add(objID);
                    }
                }
            }

            if (separateUnused) 
            { 
                freeObjects = new HashSet<ObjectID>();
                // 1. find all objects existing in database but not in repository
                foreach (var objID in this.m_ObjectContext.KnownObjects)
                {
                    if (!usedObjects.Contains(objID))
                    {
                        freeObjects.Add(objID);
                    }
                }
                Log.Info(string.Format("(Compact) Modified before traverse:   {0}",usedCnt));
                Log.Info(string.Format("(Compact) Modified after  traverse:   {0}",oldCnt));
                Log.Info(string.Format("(Compact) Used Objects:               {0}", usedObjects.Count));
                Log.Info(string.Format("(Compact) Objects in Repository:      {0}", this._Repository.LocalCount));
                Log.Info(string.Format("(Compact) Objects outside Repository: {0}", freeObjects.Count));
            }


            var location = this.m_ObjectContext._Location;
            var backup   = this.m_ObjectContext.BuildBackupDirectoryName();
            var compact  = this.m_ObjectContext.BuildCompactDirectoryName();
            var work     = Path.Combine(location, compact);

            var srcObjContext = this.m_ObjectContext;
            var srcBlbContext = this.m_BlobContext;
            // All source files are closed before the new contexts take over, and the source
            // contexts are read again only for copying.
            srcObjContext.CloseAll();
            srcBlbContext.CloseAll();
            this.m_ObjectContext = new BinaryFileContext(work, srcObjContext.MaxOpenFiles, BinaryFileAdapter.ObjectArchiveExtension);
            this.m_BlobContext = new BinaryFileContext(work, srcBlbContext.MaxOpenFiles, BinaryFileAdapter.BlobArchiveExtension);
            // copy blobs in thread
            var copyBlobs = new ThreadCopyBlobs(srcBlbContext, this.m_BlobContext, srcBlbContext.KnownBlobs);
            var thread = new Thread(copyBlobs.ThreadProcedure);
            thread.Start();

            // step one copy freeObjects to compact directory first, so that it can be purged without destroying state consistency
            if (null != freeObjects)
                if (0 < freeObjects.Count)
                {
                    // Free objects get a null root, so the root of the current state is written
                    // only into the second archive.
                    CopyObjects(srcObjContext, this.m_ObjectContext, freeObjects, ObjectID.Null);
                }
            // step 2 copy objects of current state, save it in a second file
            CopyObjects(srcObjContext, this.m_ObjectContext, usedObjects, this._Repository.Root);

            Log.Info("Nach CopyObjects und vor CopyBlobs.WaitThreadDone");
            // wait for blobs
            copyBlobs.WaitThreadDone();


            // Old files are moved to backup, compacted ones are activated
            srcObjContext.MoveDown(backup);
            srcBlbContext.MoveDown(backup);
            this.m_ObjectContext.MoveUp(compact, location);
            this.m_BlobContext.MoveUp(compact, location);

            Log.Info("--- Compact finished ---");
        }

        /// <summary>
        /// Deletes backup directories older than beforedays days. Directory names are compared as
        /// strings with a name built from BackupDirFormat, so their string order must match time
        /// order.
        /// </summary>
        public void Purge(int beforedays)
        {
            try
            {
                var backupDirectories = Directory.GetDirectories(m_ObjectContext._Location, m_ObjectContext.BackupDirPattern);
                var testDirName = string.Format(m_ObjectContext.BackupDirFormat, DateTime.Now.AddDays(-beforedays), 0);
                Log.Info(string.Format("Backup Directories in {0} before {1} days", m_ObjectContext._Location, beforedays));
                Log.Info("Test Pattern " + testDirName);
                int cmp, i = backupDirectories.Length;
                while (0 < i)
                {
                    i--;
                    var dirName = Path.GetFileName(backupDirectories[i]);
                    cmp = String.Compare(dirName, testDirName);
                    if (cmp < 0)
                    {
                        // this timestamp is before...
                        try
                        {
                            // Only object and blob archive files are deleted. A directory is
                            // removed only if nothing else is left in it, and any remaining files
                            // are logged.
                            var files = Directory.GetFiles(backupDirectories[i], m_ObjectContext.FileSearchPattern);
                            var j = files.Length;
                            while (0 < j)
                            {
                                j--;
                                File.Delete(files[j]);
                                Log.Info("deleted " + files[j]);
                            }
                            files = Directory.GetFiles(backupDirectories[i], m_BlobContext.FileSearchPattern);
                            j = files.Length;
                            while (0 < j)
                            {
                                j--;
                                File.Delete(files[j]);
                                Log.Info("deleted " + files[j]);
                            }
                            files = Directory.GetFiles(backupDirectories[i]);
                            if (0 == files.Length)
                            {
                                Directory.Delete(backupDirectories[i]);
                                Log.Info("deleted " + backupDirectories[i]);
                            }
                            else
                            {
                                Log.Warn("not empty " + backupDirectories[i] + " :");
                                for (j = 0; j < files.Length; j++)
                                {
                                    Log.Warn("left file " + files[j]);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error("inner try : " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("outer try : " + e.Message);
            }
        }
        #endregion
    }
}
