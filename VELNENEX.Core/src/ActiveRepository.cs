using System;

using VELNENEX.Core.Storage;
using VELNENEX.Core.Types;


namespace VELNENEX.Core
{
    public class ActiveRepository : Repository
    {
        public ActiveRepository(string name, IRepository parentRepository, IClientAdapter adapter)
            : base(name, parentRepository, adapter, typeof(ActiveObjectProperty<>))
        {
        }

        public override IObjectProperty createObject(ObjectID classID, ObjectID newID, bool frozen = false)
        {
            IObjectProperty o = base.createObject(classID, newID, frozen);
            return o;
        }

        public override IObjectProperty createObject(ObjectID classID, bool frozen = false)
        {
            return createObject(classID, ObjectID.New(), frozen);
        }

        #region new

        public override IPropertyBase _DirectPropertyCreation(IPropertyFactory factory, VELNENEX.Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex)
        {
            IPropertyBase propertyObject = factory._CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, null, null);
            return propertyObject;
        }

        public override void _DirectPropertyCreation<T>(IPropertyFactory factory, bool isHeaderProperty, VELNENEX.Core.Types.Type valueType, IPropertyBase parent, System.Type parentIndexType, object parentIndex, ref T prop)
        {
            prop = factory._CreateSourceProperty(valueType, parent, parentIndexType, parentIndex, null, null) as T;
        }

        #endregion

        #region di

        public override void PushModification(IRepository repository, VELNENEX.Core.Modification.Modification modification)
        {
            Console.WriteLine("WARNING: ({0}.PushModification) Not implemented", this.GetType().Name);
        }

        public override void ApplyModification(VELNENEX.Core.Modification.Modification modification, VELNENEX.Core.Modification.Detail detail)
        {
            VELNENEX.Core.Modification.ObjectDetail objectDetail = detail as VELNENEX.Core.Modification.ObjectDetail;
            if (objectDetail != null)
            {
                IComplexProperty o = getObject(objectDetail.ObjectID);
                if (o != null)
                {
                    o.ApplyModification(modification, objectDetail.Link);
                }
            }
        }
        #endregion
    }
}
