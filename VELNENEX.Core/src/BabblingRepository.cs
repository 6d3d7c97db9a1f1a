using VELNENEX.Core.Modification;
using VELNENEX.Core.Storage;
using VELNENEX.Core.Types;
using System;


namespace VELNENEX.Core
{
    public class BabblingRepository : ActiveRepository
    {


        public BabblingRepository(string name, IRepository parentRepository, IClientAdapter adapter) : base(name, parentRepository, adapter)
        {}



        // creates a new property formally belonging to this repository, but not actually registering it internally until it has been verified with
        // the server. This guarantees unique ids and avoids having a seperate class for handling them
        override public IPropertyBase _DirectPropertyCreation(IPropertyFactory factory, VELNENEX.Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            IPropertyBase babblingProp = factory._CreateBabblingProperty( valueType, parent, parentIndexType, parentIndex, null, null);
            return babblingProp;
        }

        override public void _DirectPropertyCreation<T>(IPropertyFactory factory, bool isHeaderProperty, VELNENEX.Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, ref T prop)
        {
            prop = factory._CreateBabblingProperty(valueType, parent, parentIndexType, parentIndex, null, null) as T;
        }

        // methods to comply with the IModificationAgent interface - if we have a parentrepository, forward the calls
        public override bool ClientHasInterest(ObjectID objectID, Guid fieldID)
        {
            return (this.ParentRepository != null ? ((IModificationAgent)this.ParentRepository).ClientHasInterest(objectID, fieldID) : false);
        } 

        public override void PushModification(IRepository repository, VELNENEX.Core.Modification.Modification modification)
        {
            if (this.ParentRepository != null)
            ((IModificationAgent)this.ParentRepository).PushModification(repository, modification);
        }
    } 
}
