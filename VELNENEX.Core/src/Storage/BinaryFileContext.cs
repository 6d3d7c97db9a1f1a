using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using log4net;

namespace VELNENEX.Core.Storage
{
    /// <summary>
    /// The set of numbered zip archives of one kind (objects or blobs) in a database directory.
    /// Archives are only ever appended: every save writes a new file with the next number, and the
    /// newest entry of an ID wins. Entries are named "Root" (16 bytes root GUID), "O{id}" (object),
    /// "G{id}" (group) and "B{id}" (blob). The maps tell in which archive the current entry of an
    /// ID lives; opened archives are kept open up to MaxOpenFiles.
    /// </summary>
    public class BinaryFileContext
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string FileNameFormat = "{0:000000}.{1}";
        public const string CompactDirectoryName = "Compact";

        /// <summary> archive and entry index of the newest entry of an object </summary>
        public struct FileMappingData
        {
            public int FileNo;
            public long Index;

            public FileMappingData(int fileNo, long index)
            {
                FileNo = fileNo;
                Index = index;
            }
        }

        /// <summary> stream of a newly created archive </summary>
        public class OutputStream
        {
            public FileStream FileStream;

            public OutputStream(FileStream fileStream)
            {
                FileStream = fileStream;
            }
        }

        private readonly string m_Extension;
        private readonly int m_MaxOpenFiles;
        private string m_Location;
        private int m_HighestFileNo;
        private readonly Dictionary<ObjectID, FileMappingData> m_ObjectFileMap = new Dictionary<ObjectID, FileMappingData>();
        private readonly Dictionary<BlobID, int> m_BlobFileMap = new Dictionary<BlobID, int>();
        private readonly Dictionary<ObjectID, int> m_GroupInfoFileMap = new Dictionary<ObjectID, int>();
        private readonly Dictionary<int, ObjectID> m_Roots = new Dictionary<int, ObjectID>();
        private readonly Dictionary<int, ZipFile> m_OpenFiles = new Dictionary<int, ZipFile>();
        private readonly LinkedList<int> m_OpenOrder = new LinkedList<int>();

        public BinaryFileContext(int maxOpenFiles, string extension)
        {
            m_MaxOpenFiles = Math.Max(1, maxOpenFiles);
            m_Extension = extension;
        }

        /// <summary> context on a directory that is created when missing (compaction target) </summary>
        public BinaryFileContext(string location, int maxOpenFiles, string extension)
            : this(maxOpenFiles, extension)
        {
            Directory.CreateDirectory(location);
            _Location = location;
        }

        public int MaxOpenFiles
        {
            get { return m_MaxOpenFiles; }
        }

        /// <summary> database directory; setting it reads the directories of all archives found there </summary>
        public string _Location
        {
            get { return m_Location; }
            set
            {
                CloseAll();
                m_Location = value;
                Scan();
            }
        }

        public int HighestFileNo
        {
            get { return m_HighestFileNo; }
        }

        public IEnumerable<ObjectID> KnownObjects
        {
            get { return m_ObjectFileMap.Keys; }
        }

        public IEnumerable<BlobID> KnownBlobs
        {
            get { return m_BlobFileMap.Keys; }
        }

        public Dictionary<ObjectID, FileMappingData> ObjectFileMap
        {
            get { return m_ObjectFileMap; }
        }

        public Dictionary<BlobID, int> BlobFileMap
        {
            get { return m_BlobFileMap; }
        }

        public Dictionary<ObjectID, int> GroupInfoFileMap
        {
            get { return m_GroupInfoFileMap; }
        }

        public string FileSearchPattern
        {
            get { return "*." + m_Extension; }
        }

        /// <summary> format of backup directory names; the time stamp sorts as text in time order </summary>
        public string BackupDirFormat
        {
            get { return "Backup_{0:yyyyMMdd_HHmmss}"; }
        }

        public string BackupDirPattern
        {
            get { return "Backup_*"; }
        }

        public string BuildFilename(int fileNo)
        {
            return Path.Combine(m_Location ?? "", string.Format(FileNameFormat, fileNo, m_Extension));
        }

        public string BuildBackupDirectoryName()
        {
            return string.Format(BackupDirFormat, DateTime.Now, 0);
        }

        public string BuildCompactDirectoryName()
        {
            return CompactDirectoryName;
        }

        public bool Contains(BlobID blobID)
        {
            return m_BlobFileMap.ContainsKey(blobID);
        }

        public bool Contains(ObjectID objectID)
        {
            return m_ObjectFileMap.ContainsKey(objectID);
        }

        private void Clear()
        {
            m_HighestFileNo = 0;
            m_ObjectFileMap.Clear();
            m_BlobFileMap.Clear();
            m_GroupInfoFileMap.Clear();
            m_Roots.Clear();
        }

        /// <summary> number of an archive file name of this kind, 0 if the name is no archive </summary>
        private int FileNumber(string path)
        {
            if (!string.Equals(Path.GetExtension(path), "." + m_Extension, StringComparison.OrdinalIgnoreCase))
                return 0;
            int no;
            return int.TryParse(Path.GetFileNameWithoutExtension(path), out no) && no > 0 ? no : 0;
        }

        private void Scan()
        {
            Clear();
            if (string.IsNullOrEmpty(m_Location) || !Directory.Exists(m_Location))
                return;
            List<int> numbers = new List<int>();
            foreach (string file in Directory.GetFiles(m_Location))
            {
                int no = FileNumber(file);
                if (no > 0)
                    numbers.Add(no);
            }
            numbers.Sort();
            foreach (int no in numbers)
            {
                ReadDirectory(no);
            }
        }

        /// <summary> enters the entries of one archive into the maps (later archives override earlier ones) </summary>
        private void ReadDirectory(int fileNo)
        {
            if (fileNo > m_HighestFileNo)
                m_HighestFileNo = fileNo;
            string fileName = BuildFilename(fileNo);
            if (!File.Exists(fileName))
                return;
            try
            {
                ZipFile zip = Open(fileNo);
                foreach (ZipEntry entry in zip)
                {
                    string name = entry.Name;
                    if (name == "Root")
                    {
                        using (Stream s = zip.GetInputStream(entry))
                        {
                            byte[] id = new BinaryReader(s).ReadBytes(16);
                            if (id.Length == 16)
                                m_Roots[fileNo] = new ObjectID(id);
                        }
                    }
                    else if (name.Length > 1)
                    {
                        Guid guid;
                        if (!Guid.TryParse(name.Substring(1), out guid))
                            continue;
                        switch (name[0])
                        {
                            case 'O':
                                m_ObjectFileMap[new ObjectID(guid)] = new FileMappingData(fileNo, entry.ZipFileIndex);
                                break;
                            case 'G':
                                m_GroupInfoFileMap[new ObjectID(guid)] = fileNo;
                                break;
                            case 'B':
                                m_BlobFileMap[new BlobID(guid.ToString())] = fileNo;
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(string.Format("reading archive {0}: {1}", fileName, e.Message));
            }
        }

        /// <summary> root object of the newest archive that names a valid root </summary>
        public ObjectID GetRoot()
        {
            for (int no = m_HighestFileNo; no > 0; no--)
            {
                ObjectID root;
                if (m_Roots.TryGetValue(no, out root) && root.IsValid())
                    return root;
            }
            return ObjectID.Null;
        }

        /// <summary> opens (or returns the already open) archive; the least recently opened is closed beyond MaxOpenFiles </summary>
        public ZipFile Open(int fileNo)
        {
            ZipFile zip;
            if (m_OpenFiles.TryGetValue(fileNo, out zip))
                return zip;
            string fileName = BuildFilename(fileNo);
            if (!File.Exists(fileName))
                return null;
            while (m_OpenFiles.Count >= m_MaxOpenFiles && m_OpenOrder.Count > 0)
            {
                int oldest = m_OpenOrder.First.Value;
                m_OpenOrder.RemoveFirst();
                m_OpenFiles[oldest].Close();
                m_OpenFiles.Remove(oldest);
            }
            zip = new ZipFile(File.OpenRead(fileName));
            m_OpenFiles[fileNo] = zip;
            m_OpenOrder.AddLast(fileNo);
            return zip;
        }

        public void CloseAll()
        {
            foreach (ZipFile zip in m_OpenFiles.Values)
            {
                zip.Close();
            }
            m_OpenFiles.Clear();
            m_OpenOrder.Clear();
        }

        /// <summary> stream of the named entry of an archive, null if archive or entry is missing </summary>
        public Stream _GetInputStream(int fileNo, string entryName)
        {
            ZipFile zip = Open(fileNo);
            if (zip == null)
                return null;
            int index = zip.FindEntry(entryName, true);
            if (index < 0)
                return null;
            return ReadFully(zip, zip[index]);
        }

        /// <summary> the entry is copied to memory, so the caller may hold the stream after the archive closed </summary>
        private static Stream ReadFully(ZipFile zip, ZipEntry entry)
        {
            MemoryStream result = new MemoryStream();
            using (Stream s = zip.GetInputStream(entry))
            {
                s.CopyTo(result);
            }
            result.Position = 0;
            return result;
        }

        public Stream ObjectInputStream(ObjectID objectID)
        {
            FileMappingData data;
            if (!m_ObjectFileMap.TryGetValue(objectID, out data))
                return null;
            ZipFile zip = Open(data.FileNo);
            if (zip == null)
                return null;
            return ReadFully(zip, zip[(int)data.Index]);
        }

        public Stream BlobInputStream(BlobID blobID)
        {
            int fileNo;
            if (!m_BlobFileMap.TryGetValue(blobID, out fileNo))
                return null;
            return _GetInputStream(fileNo, string.Format("B{0}", blobID));
        }

        /// <summary> index of the entry prefix+guid in an archive, -1 if not there </summary>
        public int GetIndex(int fileNo, string prefix, Guid guid)
        {
            ZipFile zip = Open(fileNo);
            if (zip == null)
                return -1;
            return zip.FindEntry(prefix + guid.ToString(), true);
        }

        /// <summary> creates the next archive file; HighestFileNo names it from now on </summary>
        public OutputStream Create()
        {
            if (string.IsNullOrEmpty(m_Location))
                return null;
            try
            {
                FileStream fs = new FileStream(BuildFilename(m_HighestFileNo + 1), FileMode.CreateNew, FileAccess.Write);
                m_HighestFileNo++;
                return new OutputStream(fs);
            }
            catch (IOException e)
            {
                Log.Error(string.Format("creating archive {0}: {1}", BuildFilename(m_HighestFileNo + 1), e.Message));
                return null;
            }
        }

        /// <summary> reads the directory of the archive written last </summary>
        public void Update()
        {
            ReadDirectory(m_HighestFileNo);
        }

        /// <summary> moves all archives of this kind into the sub directory backupDirectory </summary>
        public void MoveDown(string backupDirectory)
        {
            CloseAll();
            string target = Path.Combine(m_Location, backupDirectory);
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(m_Location))
            {
                if (FileNumber(file) > 0)
                    File.Move(file, Path.Combine(target, Path.GetFileName(file)));
            }
            Clear();
        }

        /// <summary> moves the archives of this kind from location/compactDirectory up into location and reads them </summary>
        public void MoveUp(string compactDirectory, string location)
        {
            CloseAll();
            string source = Path.Combine(location, compactDirectory);
            foreach (string file in Directory.GetFiles(source))
            {
                if (FileNumber(file) > 0)
                    File.Move(file, Path.Combine(location, Path.GetFileName(file)));
            }
            if (Directory.GetFileSystemEntries(source).Length == 0)
                Directory.Delete(source);
            _Location = location;
        }

        /// <summary> logs the archives that hold an entry of the object </summary>
        public void _ObjectInfo(ObjectID objectID)
        {
            for (int no = 1; no <= m_HighestFileNo; no++)
            {
                int index = GetIndex(no, "O", objectID.ToGuid());
                if (index >= 0)
                    Log.InfoFormat("Object {0}: {1} entry #{2}", objectID, BuildFilename(no), index);
            }
        }
    }
}
