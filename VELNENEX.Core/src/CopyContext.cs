/*
 * Traversal context for copying objects: it carries a full-copy flag, an optional field catalog of
 * exclusions and the bookkeeping of one copy run. AddObject creates one new object per original
 * and records the old-to-new ID mapping, the group leaders, and the order in which originals were
 * first added. DescendTestField lets a traversal skip the fields that the catalog excludes.
 */
using System;
using System.Collections.Generic;
using VELNENEX.Core.Types.Common;
using VELNENEX.Core.Types.Common.MCF;
using static VELNENEX.Core.Types.Type;

namespace VELNENEX.Core
{
	using System.Runtime.CompilerServices;

    public class CopyContext : TraverseContext
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType);

        public CopyContext (IRepository repository, bool fullCopy, ObjectID excludeCatalogID)
            : base (repository)
        {
            FullCopy = fullCopy;
            // Assigned through the property, so the cached catalog is cleared and a valid ID is
            // logged.
            ExcludeCatalogID = excludeCatalogID;
            m_OldNewMap = new Dictionary<ObjectID, ObjectID> ();
            m_Groups = new List<ObjectID> ();
            m_Order = new Queue<ObjectID> ();
        }

        public Boolean FullCopy
        {
            get
            {
                return m_FullCopy;
            }
            set
            {
                m_FullCopy = value;
            }
        }

        public FieldCatalog ExcludeCatalog
        {
            get
            {
                // Loaded lazily from ExcludeCatalogID; while the result is null, each later read
                // tries the lookup again.
                if (m_ExcludeCatalog == null) {
                    m_ExcludeCatalog = this.Repository.tryGet<FieldCatalog> (ExcludeCatalogID);
                }

                return m_ExcludeCatalog;
            }
            set
            {
                m_ExcludeCatalog = value;
            }
        }

        public ObjectID ExcludeCatalogID
        {
            get
            {
                return m_ExcludeCatalogID;
            }
            set
            {
                m_ExcludeCatalogID = value;
                // Drops the cached catalog so that the next ExcludeCatalog read fetches the one
                // for the new ID.
                ExcludeCatalog = null;

                if (m_ExcludeCatalogID.IsValid ())
                {
                    Log.Info ($"Set Exclude Catalog: {ExcludeCatalogID}");
                }
            }
        }

        public Boolean Exludes (ObjectID complexTypeID, Guid fieldID)
        {
            var catalog = ExcludeCatalog;

            // With no catalog, no field is excluded.
            return (catalog == null) ? false : catalog.Contains (complexTypeID, fieldID);
        }

        public static bool DescendTestField<TContextType>(TContextType context, IComplexProperty current, ComplexField field)
            where TContextType : CopyContext
        {
            // Descend predicate: a field is followed unless the catalog excludes it for the
            // complex type ID of the current value.
            return !context.Exludes (current.ComplexValueType.ObjectID, field._FieldID);
        }

        public void AddObject (Object originalObject)
        {
            // Keyed on the original ID, so adding the same object twice creates only one new
            // object and leaves the order queue unchanged.
            if (!m_OldNewMap.ContainsKey (originalObject.ObjectID))
            {
                Object newObject = m_Repository.create<Object> (originalObject.Class, false);

                if (originalObject._IsGroupLeader)
                {
                    m_Groups.Add (originalObject.ObjectID);
                }

                m_OldNewMap.Add (originalObject.ObjectID, newObject.ObjectID);
                m_Order.Enqueue (originalObject.ObjectID);
            }
        }

        public void OLD_AddObject_OLD (Object originalObject)
        {
            // Unlike AddObject, this creates a new object on every call; a second call for the
            // same original makes Dictionary.Add throw ArgumentException after the second object
            // has been created.
            Object newObject = m_Repository.create<Object> (originalObject.Class, false);

            if (originalObject._IsGroupLeader)
            {
                m_Groups.Add (originalObject.ObjectID);
            }

            m_OldNewMap.Add (originalObject.ObjectID, newObject.ObjectID);

            if (!m_Order.Contains (originalObject.ObjectID))
            {
                m_Order.Enqueue (originalObject.ObjectID);
            }
        }

        protected List<ObjectID> m_Groups;

        protected Dictionary<ObjectID, ObjectID> m_OldNewMap;
        protected Queue<ObjectID> m_Order;
        protected Boolean m_FullCopy;
        protected FieldCatalog m_ExcludeCatalog;
        protected ObjectID m_ExcludeCatalogID;
    }
}
