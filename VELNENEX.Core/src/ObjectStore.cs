/*
 * Abstract base for an object store that can pass work on to an optional slave store given at
 * construction. applyModification is the only call that chains: it forwards to the slave when
 * there is one, so overrides should call the base to keep the chain going. authorize and connect
 * do nothing by default. The virtual addObject, createObject(classID) and getObject throw unless a
 * subclass overrides them, and the two-argument createObject throws too.
 */
using System;

namespace VELNENEX.Core
{
    public abstract class ObjectStore
    {
        private ObjectStore m_SlaveStore;

        public ObjectStore()
            : this(null)
        {
        }

        public ObjectStore(ObjectStore slaveStore)
        {
            m_SlaveStore = slaveStore;
        }

        public virtual void applyModification()
        {
            if (m_SlaveStore != null)
                m_SlaveStore.applyModification();
        }

        public virtual void authorize()
        {
		}

        public virtual void connect()
        {
		}

        public virtual void addObject(ObjectID objectID, IComplexProperty obj)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual IComplexProperty createObject(ObjectID classID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IComplexProperty createObject(ObjectID classID, ObjectID newObjectID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual IComplexProperty getObject(ObjectID objectID)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
