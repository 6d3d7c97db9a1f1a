/*
 * Writes a set of objects into one CSV file, grouped by complex type. Export resets the collection
 * state and then passes each ID to Add. Add descends into Dictionary children, records each ID
 * once, and groups non-folder objects by their type's ID. If anything was collected, the file is
 * created and the Writer property exposes the open stream to each _ExportCSV call. For each type,
 * the type object is written first, followed by its members, each ending with a line break.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VELNENEX.Core;

namespace VELNENEX.Core
{
    public class ExportCSVContext
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // local params variables
        IRepository m_Repository;
        StreamWriter m_Writer;
        /// <summary>
        /// Passing true makes the writer emit a UTF-8 byte order mark at the start of the file.
        /// </summary>
        System.Text.Encoding encoding = new System.Text.UTF8Encoding(true);
        String m_DirectoryName;
        String m_FileName;
        String m_Extension;
        String m_FilePath;
        int m_ObjectCount;

        // local vars.
        Dictionary<ObjectID, List<ObjectID>> classMap;
        HashSet<ObjectID> ObjectsDone;

        public StreamWriter Writer
        {
            get
            {
                return m_Writer;
            }
        }

        public ExportCSVContext(IRepository repository, string filepath)
        {
            m_Repository = repository;
            // The file is opened at this full path. The directory falls back to '.' when the given
            // path has no directory part.
            m_FilePath = Path.GetFullPath(filepath);
            m_DirectoryName = Path.GetDirectoryName(filepath);
            if (String.IsNullOrEmpty(m_DirectoryName))
            {
                m_DirectoryName = ".";
            }
            m_FileName = Path.GetFileNameWithoutExtension(filepath);
            m_Extension = Path.GetExtension(filepath);
        }

        /// <summary>
        /// Clears the collection state on each call, so one context can export several times. Add
        /// relies on the sets created here.
        /// </summary>
        public void Export(List<ObjectID> objectIDs)
        {
            // Initialize local variables
            m_ObjectCount = 0;
            ObjectsDone = new HashSet<ObjectID>();
            classMap = new Dictionary<ObjectID, List<ObjectID>>();

            // Scan through the list of objectIDs, and create the map of objects.
            foreach(ObjectID id in objectIDs)
            {
                Add(id);
            }
            // short circuit if no objects found
            if (m_ObjectCount == 0) return;

            // Actually export the CSV files
            try
            {
                FileInfo info = new FileInfo(m_FilePath);

                // FileInfo.Create overwrites any existing file at this path.
                using (Stream stream = info.Create())
                {
                    using (m_Writer = new StreamWriter(stream, encoding))
                    {
                        foreach (KeyValuePair<ObjectID, List<ObjectID>> entry in classMap)
                        {
                            // If the type object cannot be loaded, its whole group of members is
                            // skipped.
                            IObjectProperty op = m_Repository.TryGetObject(entry.Key);
                            if (op == null) continue;

                            Object o = op.ObjectValue;
                            o._ComplexType._ExportCSV(this, op);
                            foreach (ObjectID oid in entry.Value)
                            {
                                IObjectProperty op2 = m_Repository.TryGetObject(oid);
                                if (op2 != null)
                                {
                                    op2.ObjectValue._ComplexType._ExportCSV(this, (op2));
                                }
                                // A line break follows each member even when its object could not
                                // be loaded, which leaves an empty line.
                                Writer.WriteLine();

                            }

                        }

                    }

                }
            }

            catch (Exception ex)
            {

                Log.ErrorFormat("(ExportCSVContext) {0}\n{1}", ex.Message, ex.StackTrace);
                // Rethrows after logging, so the caller still sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Walks folders depth first: a Dictionary is not exported itself, only its children are.
        /// Because each ID is marked done before the lookup, repeated or cyclic references and IDs
        /// that fail to load are each visited only once.
        /// </summary>
        public void Add(ObjectID objectID)
        {
            if (ObjectsDone.Contains(objectID))
                return;

            ObjectsDone.Add(objectID);

            Object obj = m_Repository.TryGetObject(objectID)?.ObjectValue;
            if (obj == null)
                return;

            Dictionary d = obj as Dictionary;
            if (d != null)
            {
                foreach (var id in d.Objects)
                {
                    Add(id);
                }
                // NOTE: skip dictionary objects.
                return;
            }

            List<ObjectID> nextmap = null;

            // Groups objects by their complex type's ID and creates the group on first use.
            if (classMap.ContainsKey(obj._ComplexType.ObjectID))
            {
                nextmap = classMap[obj._ComplexType.ObjectID];
            }
            else {
                nextmap = new List<ObjectID>();
                classMap.Add(obj._ComplexType.ObjectID, nextmap);
            }

            if (nextmap.Contains(obj.ObjectID))
                return;

            nextmap.Add(obj.ObjectID);
            ++m_ObjectCount;

        }

    }
}
