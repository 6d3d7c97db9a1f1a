/*
 * Holds one node of the reference graph that Context builds: an object's ID and repository, an
 * external flag, a count of incoming references and the distinct children it uses. GetData
 * resolves the node back to the stored object through its repository. It logs and returns null
 * when the ID, the repository or the stored object is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace VELNENEX.Core.Structure
{
    public class Entry
    {
        public ObjectID ObjectID;
        public IRepository Repository;

        public bool External;
        /// <summary>
        /// Incremented on the child by each AddUsing call, repeated references included.
        /// </summary>
        public int RefCount = 0;
        /// <summary>
        /// Child IDs already in Uses, so the same child is not listed twice.
        /// </summary>
        HashSet<ObjectID> Usings = new HashSet<ObjectID>();
        public List<Entry> Uses = new List<Entry>();

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        public Entry()
        {
            Repository = null;
            ObjectID = ObjectID.Null;
            External = false;
            RefCount = 0;

        }
        public virtual void AddUsing(Entry child)
        {
            // The count rises before the duplicate check, so adding one child twice gives RefCount
            // 2 but a single Uses item.
            child.RefCount++;
            if (!Usings.Contains(child.ObjectID))
            {
                Usings.Add(child.ObjectID);
                Uses.Add(child);
            }
        }
        public Object GetData()
        {
            if (ObjectID.IsNull())
            {
                Log.Error("Entry with NULL-ID");
                return null;
            }
            if (Repository == null)
            {
                StackTrace stackTrace = new StackTrace();           // get call stack
                // Frame 1 is the method that called GetData, so the log names the caller.
                Log.Error($"Entry {ObjectID} has no repository, call from {stackTrace.GetFrame(1).GetMethod().Name}");
                return null;
            }
            IObjectProperty prop = Repository.TryGetObject(ObjectID);

            if (prop == null)
            {
                StackTrace stackTrace = new StackTrace();           // get call stack
                Log.Error($"Entry {ObjectID} no data found, call from {stackTrace.GetFrame(1).GetMethod().Name}");
                return null;
            }
            return prop.ObjectValue;
        }
    }
}
