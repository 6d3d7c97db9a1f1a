/*
 * Container that defers local edits to the repository. Extend, Append, Remove and Move only push a
 * request and count it as outstanding. The collection changes when the matching Apply call
 * arrives, and that call lowers the count. Reads through Count, ContainsID and the indexer first
 * synchronize the repository whenever requests are outstanding.
 */
using System;
using System.Linq;

using VELNENEX.Core;
using VELNENEX.Core.Types;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core
{
  public class ContainerProxyProperty<TPropertyType, TParentIndexType>
    :
    ContainerSourceProperty<TPropertyType, TParentIndexType>, 
    IProxyProperty
  {
    /// <summary>
    /// Number of pushed requests not yet applied. The Apply methods decrement it only while it is
    /// above zero, so it never goes negative.
    /// </summary>
    private int _m_OutstandingMods;

    public ContainerProxyProperty (VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex)
      :
      base (propertyType, parent, parentIndex)
    {
    }

    public int _OutstandingMods
    {
      get
      {
        return _m_OutstandingMods;
      }

      protected set
      {
        _m_OutstandingMods = value;
      }
    }

    /// <summary>
    /// Example: after two Extend calls the count is 2. Reading Count calls _Synchronize and resets
    /// the count to 0, and any Apply calls that arrive afterwards leave it at 0.
    /// </summary>
    protected void _SyncCheck ()
    {
      if (_OutstandingMods > 0)
      {
        _Repository._Synchronize ();
        _OutstandingMods = 0;
      }
    }

    public override ContainerValue<IValueProperty<TPropertyType>> Value
    {
      get
      {
        return base.Value;
      }
      set
      {
        base.Value = value;
      }
    }

    public override int Count
    {
        get
        {
          _SyncCheck ();

          return base.Value.Count;
        }
    }

    public override bool ContainsID (ObjectID objID)
    {
      _SyncCheck ();

      bool result = false;

      // The loop runs over a snapshot list, so changes to the collection during the loop do not
      // stop enumeration. Each child must be an IValueProperty<ObjectID>.
      foreach (IValueProperty<ObjectID> child in Value.ToList ())
      {
        if (child.Value.Equals (objID))
        {
          result = true;
          break;
        }
      }

      return result;
    }

    public override TPropertyType this[int i]
    {
      get
      {
        _SyncCheck ();

        return base[i];
      }
      set
      {
        _SyncCheck ();

        base[i] = value;
      }
    }

    public override IPropertyBase ApplyExtend (ObjectID typeID, byte[] itemData) // itemData is unused for native containers
    {
      if (_OutstandingMods > 0)
      {
        _OutstandingMods--;
      }

      return DoExtend (typeID);
    }

    /// <summary>
    /// Nothing changes locally here. The new item appears only when ApplyExtend is called for this
    /// request.
    /// </summary>
    public override void Extend (ObjectID typeID)
    {
      PushModification (new Extend (typeID));

      _OutstandingMods++;
    }

    public override void ApplyAppend (ObjectID typeID, ObjectID id)
    {
      if (_OutstandingMods > 0)
      {
        _OutstandingMods--;
      }

      DoAppend (typeID, id);
    }

    public override void Append (ObjectID typeID, ObjectID id)
    {
      PushModification (new Append (typeID, id));

      _OutstandingMods++;
    }

    public override void ApplyRemove (int index)
    {
      if (_OutstandingMods > 0)
      {
        _OutstandingMods--;
      }

      DoRemove (index);
    }

    public override void Remove (int index)
    {
      PushModification (new Remove (index));

      _OutstandingMods++;
    }

    public override void ApplyMove (int oldIndex, int newIndex)
    {
      if (_OutstandingMods > 0)
      {
        _OutstandingMods--;
      }

      DoMove (oldIndex, newIndex);
    }

    public override void Move (int oldIndex, int newIndex)
    {
      PushModification (new Move (oldIndex, newIndex));

      _OutstandingMods++;
    }
  }
}
