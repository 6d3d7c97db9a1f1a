using System.Collections.Generic;

namespace VELNENEX.Core
{
    /// <summary>
    /// Runs the search described by a stored search-context object (ISearchContextObject): the
    /// object is reset to its root dictionary, its candidates are enumerated and each one it
    /// accepts is handed out by getNext, at most maxCount of them.
    /// </summary>
    public class SearchContext
    {
        private readonly IRepository m_Repository;
        private readonly ObjectID m_SearchObjectContextID;
        private readonly int m_MaxCount;
        private ISearchContextObject m_SearchObject;
        private IEnumerator<ObjectID> m_Candidates;
        private int m_Found;

        public SearchContext(IRepository repository, ObjectID searchObjectContextID, int maxCount)
        {
            m_Repository = repository;
            m_SearchObjectContextID = searchObjectContextID;
            m_MaxCount = maxCount;
        }

        /// <summary> next accepted object, ObjectID.Null when the search is exhausted </summary>
        protected ObjectID getNext()
        {
            if (m_Candidates == null)
            {
                m_SearchObject = m_Repository.tryGet<Object>(m_SearchObjectContextID) as ISearchContextObject;
                if (m_SearchObject == null)
                    return ObjectID.Null;
                m_SearchObject.Reset(m_SearchObject.RootDictID, m_MaxCount);
                if (!m_SearchObject.StartSearching())
                    return ObjectID.Null;
                m_Candidates = m_SearchObject.InternHandler().GetEnumerator();
            }
            while (m_Found < m_MaxCount && m_Candidates.MoveNext())
            {
                ObjectID candidate = m_Candidates.Current;
                if (m_SearchObject.ProcessSelectedObject(candidate))
                {
                    m_Found++;
                    return candidate;
                }
            }
            return ObjectID.Null;
        }
    }
}
