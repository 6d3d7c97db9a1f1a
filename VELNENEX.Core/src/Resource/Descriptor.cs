/*
 * Holds what a resource lookup needs: the manager that supplies the repository, the locator being
 * resolved, and the list of tool IDs to search. Enumerator builds its search on these.
 */
using VELNENEX.Core.Attributes;
using VELNENEX.Core.Types;

namespace VELNENEX.Core.Resource
{
    public class Descriptor
    {
        protected IManager m_Manager;
        private Locator m_Location;
        private IContainerProperty<ObjectID> m_SearchList;

        public Descriptor(IManager manager, Locator location, IContainerProperty<ObjectID> searchList)
        {
            this.m_Manager = manager;
            this.m_Location = location;
            this.m_SearchList = searchList;
        }

        /// <summary>
        /// This is read through the manager on every access, so a null manager makes it throw
        /// NullReferenceException.
        /// </summary>
        public IRepository _Repository
        {
            get { return m_Manager._Repository; }
        }

        /// <summary>
        /// Does nothing when no location is set; otherwise it forwards to the locator.
        /// </summary>
        public virtual void Dirty()
        {
            if (m_Location != null)
            {
                m_Location.Dirty();
            }
        }

        public Locator Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }

        public IContainerProperty<ObjectID> SearchList
        {
            get { return m_SearchList; }
        }
    }
}
