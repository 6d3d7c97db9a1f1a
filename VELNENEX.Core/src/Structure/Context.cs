/*
 * Builds a graph of which objects reference which, starting from a list of object IDs. Identify
 * runs the inherited traversal with DescendTest as the descend callback. Each visited parent/child
 * pair passes through AddReference, which creates or reuses one entry per ID in Structure.
 * Children the traversal does not enter are marked external.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace VELNENEX.Core.Structure
{
    public class Context<TEntry> : TraverseContext where TEntry : Entry, new()
    {
        /// <summary>
        /// One entry per distinct object ID, filled only by AddReference; Identify returns this map
        /// populated.
        /// </summary>
        public Dictionary<ObjectID, TEntry> Structure = new Dictionary<ObjectID, TEntry>();

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public Context(IRepository repository)
            : base(repository, true, true, true)
        {
        }

        public void AddReference(Object main, Object child, bool external)
        {
            TEntry mainentry;
            if (!Structure.TryGetValue(main.ObjectID, out mainentry))
            {
                mainentry = new TEntry();
                mainentry.Repository = main._Repository;
                mainentry.ObjectID = main.ObjectID;
                // A parent is created non-external; if it first appeared as a child, it keeps the
                // flag it got then.
                mainentry.External = false;
                Structure.Add(main.ObjectID, mainentry);
            }

            TEntry childentry;
            if (!Structure.TryGetValue(child.ObjectID, out childentry))
            {
                childentry = new TEntry();
                childentry.Repository = child._Repository;
                childentry.ObjectID = child.ObjectID;
                childentry.External = external;
                Structure.Add(child.ObjectID, childentry);
            }
            else
                childentry.External = childentry.External & external;
            // Counts every call on the child but stores the child in the parent's list only once.
            mainentry.AddUsing(childentry);
        }

        public bool DescendTest<TContextType>(TContextType context, Object current, Object child) where TContextType : TraverseContext
        {
            var descend = DescendDictGroup(context, current, child);
            // Objects the traversal will not descend into are recorded as external leaves of the
            // graph.
            AddReference(current, child, !descend);
            return descend;
        }

        public Context<TEntry> Identify(List<ObjectID> objects)
        {
            Stopwatch sw = new Stopwatch();

            Log.InfoFormat(">>>> Identify {0} objects and there children>>>>", objects.Count);
            sw.Start();
            this.Traverse<object, Context<TEntry>>(objects, null, DescendTest<Context<TEntry>>);
            sw.Stop();
            // Milliseconds become minutes rounded to two places: 90000 ms gives 1.5.
            var ts = Math.Round((double)sw.ElapsedMilliseconds / 1000 / 60, 2);

            Log.InfoFormat("<<<< Identify {0} objects found in {1} minutes <<<<", this.Structure.Count, ts);
            return this;
        }
    }
}
