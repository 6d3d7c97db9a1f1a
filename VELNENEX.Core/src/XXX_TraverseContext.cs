using System.Collections.Generic;
using VELNENEX.Core.ObjectAccess;

namespace VELNENEX.Core
{
    /// <summary>
    /// Base for walking an object graph breadth-first: IDs wait in m_Remaining and are recorded in
    /// m_Done once handled.
    /// </summary>
    public class XXX_TraverseContext<TDoneInfo>
    {
        protected IRepository m_Repository;

        ///IDs and info of objecst already done (structure is given in derived class)
        protected Dictionary<ObjectID, TDoneInfo> m_Done;

        ///IDs of objecst that must be done later
        protected Queue<ObjectID> m_Remaining;

        ///Constructor
        public XXX_TraverseContext(IRepository repository)
        {
            m_Repository = repository;
            m_Done = new Dictionary<ObjectID, TDoneInfo>();
            m_Remaining = new Queue<ObjectID>();
        }

        public void AddRemaining(ObjectID obj)
        {
            // Invalid IDs and IDs already done are ignored, but an ID already waiting can still be
            // queued again.
            if (obj.IsValid() && !m_Done.ContainsKey(obj))
                m_Remaining.Enqueue(obj);
        }
    }
}
