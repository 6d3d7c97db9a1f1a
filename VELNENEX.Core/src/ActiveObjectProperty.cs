/*
 * Passes each pushed modification up to its parent after tagging it with an object detail built
 * from its parent index.
 */
using System;
using VELNENEX.Core.Types;
using VELNENEX.Core.Modification;
using Type = VELNENEX.Core.Types.Type;

namespace VELNENEX.Core
{
	public class ActiveObjectProperty<TPropertyType> : ObjectProperty<TPropertyType>
		where TPropertyType : Object
	{
		public ActiveObjectProperty(IRepository repository, ObjectID objectID, ObjectID classID, VELNENEX.Core.Types.ComplexType complexValueType, bool newObject, ComplexValue._CreateReason reason, bool initModified, Object._ObjectFlags flags)
			: base(repository, objectID, classID, complexValueType, newObject, reason, initModified, flags)
		{
		}

		public override void PushModification(Modification.Modification modification)
		{
			// Tagging comes first, so the parent receives the modification already marked with
			// this property's position.
			modification.AddDetail(new ObjectDetail(_ParentIndex));
			_Parent.PushModification(modification);
		}
	}
}
