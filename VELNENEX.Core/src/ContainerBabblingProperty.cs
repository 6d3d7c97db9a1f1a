/*
 * Container that echoes every change. Both local calls and applied incoming changes make the edit
 * at once and then push a matching modification, so applied changes are broadcast again. Extend
 * reports the created item through ExtendResponse rather than through a plain extend request.
 */
using VELNENEX.Core;
using VELNENEX.Core.Types;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core
{
  public class ContainerBabblingProperty<TPropertyType, TParentIndexType>
    :
    ContainerSourceProperty<TPropertyType, TParentIndexType>
  {
    public ContainerBabblingProperty (VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex)
      :
      base (propertyType, parent, parentIndex)
    {    
    }

    /// <summary>
    /// The push comes after DoExtend so that the response can carry the item just created.
    /// </summary>
    public override IPropertyBase ApplyExtend (ObjectID typeID, byte[] itemData) // itemData is unused for native containers
    {
      IPropertyBase item = DoExtend (typeID);

      PushModification (new ExtendResponse (typeID, item));

      return item;
    }

    public override void Extend (ObjectID typeID)
    {
      IPropertyBase item = DoExtend (typeID);

      PushModification (new ExtendResponse (typeID, item));
    }

    public override void ApplyAppend (ObjectID typeID, ObjectID id)
    {
      DoAppend (typeID, id);

      PushModification (new Append (typeID, id));
    }

    public override void Append (ObjectID typeID, ObjectID id)
    {
      DoAppend (typeID, id);

      PushModification (new Append (typeID, id));
    }

    /// <summary>
    /// DoRemove and DoMove skip out-of-range indices without any sign, and the modification is
    /// pushed in either case.
    /// </summary>
    public override void ApplyRemove (int index)
    {
      DoRemove (index);

      PushModification (new Remove (index));
    }

    public override void Remove (int index)
    {
      DoRemove (index);

      PushModification (new Remove (index));
    }

    public override void ApplyMove (int oldIndex, int newIndex)
    {
      DoMove (oldIndex, newIndex);

      PushModification (new Move (oldIndex, newIndex));
    }

    public override void Move (int oldIndex, int newIndex)
    {
      DoMove (oldIndex, newIndex);

      PushModification (new Move (oldIndex, newIndex));
    }
  }
}
