/*
 * Ordered container property whose value is a ContainerValue of child properties, each child
 * holding its slot number in _ParentIndex. The Do methods perform extend, append, remove and move.
 * They keep each child's index equal to its slot, then call PropertyModified and raise, in order,
 * the specific event, CollectionChanged and ContainerChanged. The public and Apply entry points
 * are virtual and here simply call the Do methods, so subclasses can add pushing or deferral
 * around them. New children are built by the container type's component type, and null slots are
 * filled lazily when read.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;

using VELNENEX.Core;
using VELNENEX.Core.Types;
using VELNENEX.Core.Modification;

namespace VELNENEX.Core
{
  public class ContainerSourceProperty<TPropertyType, TParentIndexType>
    :
    SourceProperty<ContainerValue<IValueProperty<TPropertyType>>, TParentIndexType>, 
    IContainerValueProperty<TPropertyType>
  {
    #region Events

    public event ValueAddEventHandler ValueAdded;
    public event ValueRemoveEventHandler ValueRemoved;
    public event ValueMovedEventHandler ValueMoved;
    public event ContainerChangedEventHandler ContainerChanged;
    public event System.EventHandler<ValueChangedEventArgs> ContainerChildValueChanged;
    public event NotifyCollectionChangedEventHandler CollectionChanged;

    #endregion

    #region Constructor

    public ContainerSourceProperty (VELNENEX.Core.Types.Type propertyType, IPropertyBase parent, TParentIndexType parentIndex)
      :
      base (propertyType, parent, parentIndex, new ContainerValue<IValueProperty<TPropertyType>> ())
    {
      // Child value changes come in through the base ChildValueChanged event and are raised again
      // as ContainerChildValueChanged, with this container as the sender.
      ChildValueChanged += new ValueChangedEventHandler (ContainerSourceProperty_ChildValueChanged);
    }

    private void ContainerSourceProperty_ChildValueChanged (IPropertyBase sender, ValueChangedEventArgs e)
    {
      if (ContainerChildValueChanged != null)
      {
        ContainerChildValueChanged (this, e);
      }
    }

    #endregion

    #region Enumerable implementation

    /// <summary>
    /// Walks by index through the indexer, so null slots are created along the way and Count is
    /// read again at each step.
    /// </summary>
    public IEnumerator<TPropertyType> GetEnumerator ()
    {
      for (int I = 0; I < Count; I++)
      {
        yield return this[I];
      }
    }

    #endregion

    public IEnumerable<IValueProperty<TPropertyType>> Properties
    { 
      get
      {
        for (int I = 0; I < Count; I++)
        {
          yield return ValueProperty (I);
        }
      }
    }

    #region Container changed event

    /// <summary>
    /// ContainerChanged is followed by OnChildValueChanged with a null sender, so listeners to
    /// child changes also hear about structural changes.
    /// </summary>
    protected void OnContainerChanged ()
    {
      if (ContainerChanged != null)
      {
        ContainerChanged (this, new ContainerChangedEventArgs ());
      }

      OnChildValueChanged (null, this);
    }

    protected void OnValueAdd (int newIndex, IValueProperty<TPropertyType> newItem)
    {
      if (ValueAdded != null)
      {
        ValueAdded (this, new ValueAddedEventArgs (newIndex));
      }

      if (CollectionChanged != null)
      {
        // The event carries the child's value, not the child property, as the changed item.
        CollectionChanged (this, new NotifyCollectionChangedEventArgs (System.Collections.Specialized.NotifyCollectionChangedAction.Add, newItem.Value, newIndex));
      }

      OnContainerChanged ();
    }

    protected void OnValueRemove (int index, IValueProperty<TPropertyType> removedItem, object removedValue)
    {
      if (ValueRemoved != null)
      {
        ValueRemoved (this, new ValueRemovedEventArgs (index, removedItem, removedValue));
      }

      if (CollectionChanged != null)
      {
        CollectionChanged (this, new NotifyCollectionChangedEventArgs (System.Collections.Specialized.NotifyCollectionChangedAction.Remove, removedItem.Value, index));
      }

      OnContainerChanged ();
    }

    protected void OnValueMove (int oldIndex, int newIndex, IValueProperty<TPropertyType> item)
    {
      if (ValueMoved != null)
      {
        ValueMoved (this, new ValueMovedEventArgs (oldIndex, newIndex));
      }

      if (CollectionChanged != null)
      {
        // Arguments follow the NotifyCollectionChangedEventArgs move order: item, new index, then
        // old index.
        CollectionChanged (this, new NotifyCollectionChangedEventArgs (NotifyCollectionChangedAction.Move, item.Value, newIndex, oldIndex));
      }

      OnContainerChanged ();
    }

    #endregion

    #region Object overrides

    public override ContainerValue<IValueProperty<TPropertyType>> Value
    {
      get
      {
        return base.Value;
      }
      set
      {
        // Children with no parent are adopted, and existing _ParentIndex values are kept. The
        // foreach casts each element, so every element must be a ChildProperty<int>.
        if (value != null)
        {
          foreach (ChildProperty<int> child in value)
          {
            if (child._Parent == null)
            {
              child._Parent = this;
            }
          }
        }

        base.Value = value;
      }
    }

    #endregion

    #region ApplyModification

    public override void ApplyModification (Modification.Modification modification, Modification.Detail detail)
    {
      // A null detail means the modification targets the container itself. It is applied and
      // targets are re-evaluated, and only a ValueChanged also raises OnValueChanged with the
      // collection held before.
      if (detail == null)
      {
        var oldValue = _Value;
        modification.ApplyToContainer (this);
        EvalTargets ();

        if (modification is ValueChanged)
        {
          OnValueChanged (oldValue, this);
        }
      }
      else
      {
        IndexDetail indexCoords = detail as IndexDetail;

        if (indexCoords != null)
        {
          // An IndexDetail sends the modification to the child at that index with the inner
          // detail. An out-of-range index yields null, and the modification is dropped.
          IPropertyBase subject = Property (indexCoords.Index);

          if (subject != null)
          {
            subject.ApplyModification (modification, indexCoords.Link);
          }
        }
        else
        {
          Console.WriteLine ("ERROR  : ({0}.ApplyModification) Detail != null ! : {1}", this.GetType ().Name, detail.GetType ().Name);
        }
      }
    }

    #endregion

    #region CRUD Functions

    public void TestFactory ()
    {
    }

    /// <summary>
    /// Appends a plain SourceProperty with no type, without calling PropertyModified and without
    /// raising container events.
    /// </summary>
    public int AddObsolete (TPropertyType item)
    {
      int newIndex = Value.Count;
      VELNENEX.Core.Types.Type valueType = null;
      IValueProperty<TPropertyType> newItem = new SourceProperty<TPropertyType, int> (valueType, this, newIndex, item);

      Value.Add (newItem);

      return newIndex;
    }

    public void Clear ()
    {
      // Empties the collection directly, without calling PropertyModified and without raising this
      // class's container events.
      _Value.Clear ();
    }

    /// <summary>
    /// PropertyType must be a Container. Its component type builds the child from this parent, the
    /// int index type and the index, and returns it through the ref argument.
    /// </summary>
    public IValueProperty<TPropertyType> DelegateCreateProperty (VELNENEX.Core.Types.Type valueType, int newIndex)
    {
      Container inContainer = PropertyType as Container;

      IValueProperty<TPropertyType> newItem = null;
      inContainer._ComponentType._DelegateCreateProperty<IValueProperty<TPropertyType>> (valueType, this, typeof (int), newIndex, ref newItem);

      return newItem;
    }

    public IValueProperty<TPropertyType> DelegateCreateProperty (int newIndex)
    {
      Container inContainer = PropertyType as Container;

      IValueProperty<TPropertyType> newItem = DelegateCreateProperty (inContainer._ComponentType, newIndex);

      return newItem;
    }

    public IPropertyBase Extend (VELNENEX.Core.Types.Type type)
    {
      // The index is taken before Add, so it equals the new child's slot. No events are raised
      // here; DoExtend and DoAppend raise them.
      int newIndex = Value.Count;
      IValueProperty<TPropertyType> newItem = DelegateCreateProperty (type, newIndex);

      Value.Add (newItem);

      return newItem;
    }

    public IPropertyBase Extend ()
    {
      Container inContainer = PropertyType as Container;

      return Extend (inContainer._ComponentType);
    }


    public IPropertyBase DoExtend (ObjectID typeID)
    {
      // The type ID is resolved through the repository. The child must be a ChildProperty<int> so
      // that its index can be read for the add event.
      IValueProperty<TPropertyType> child = Extend (((IObjectAccess) _Repository).TryGet<VELNENEX.Core.Types.Type> (typeID)) as IValueProperty<TPropertyType>;
      PropertyModified (this, null);
      OnValueAdd ((child as ChildProperty<int>)._ParentIndex, child);

      return child;
    }

    public virtual IPropertyBase ApplyExtend (ObjectID typeID, byte[] itemData) // itemData is unused for native containers
    {
      return DoExtend (typeID);
    }

    public virtual void Extend (ObjectID typeID)
    {
      DoExtend (typeID);
    }

    public virtual bool ContainsID (ObjectID objID)
    {
      // Each child must be an IValueProperty<ObjectID>. The scan is linear and stops at the first
      // match.
      foreach (IValueProperty<ObjectID> child in Value)
      {
        if (child.Value.Equals (objID))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Returns the slot of the first child whose value equals objID, or -1 if no child matches.
    /// </summary>
    public int IndexOf (ObjectID objID)
    {
      int index = 0;

      foreach (IValueProperty<ObjectID> child in Value)
      {
        if (child.Value.Equals (objID))
        {
          return index;
        }

        index++;
      }

      return -1;
    }

    public void DoAppend (ObjectID typeID, ObjectID id)
    {
      IValueProperty<TPropertyType> childProp = Extend (((IObjectAccess) _Repository).TryGet<VELNENEX.Core.Types.Type> (typeID)) as IValueProperty<TPropertyType>;
      IValueProperty<ObjectID> child = childProp as IValueProperty<ObjectID>;

      // A new child that does not hold an ObjectID stays in the collection, but it gets no value
      // and no events are raised. Otherwise its value is set, with notification and a pushed
      // modification, before the container reports the add.
      if (child != null)
      {
        child.SetValue (id, true, true);
        PropertyModified (this, null);

        OnValueAdd ((childProp as ChildProperty<int>)._ParentIndex, childProp);
      }
    }

    public virtual void ApplyAppend (ObjectID typeID, ObjectID id)
    {
      DoAppend (typeID, id);
    }

    public virtual void Append (ObjectID typeID, ObjectID id)
    {
      DoAppend (typeID, id);
    }

    public void Append (Object obj)
    {
      Append (obj.Class, obj.ObjectID);
    }

    public void DoRemove (int index)
    {
      // An out-of-range index is ignored and no events are raised.
      if (0 <= index && index < Value.Count)
      {
        IValueProperty<TPropertyType> child = Value[index];

        Value.RemoveAt (index);

        // Later children each move down one slot and their indices drop by one. Example: removing
        // index 1 from a, b, c, d leaves c at 1 and d at 2.
        for (int i = index; i < Value.Count; i++)
        {
          ChildProperty<int> childProp = Value[i] as ChildProperty<int>;

          if (childProp != null)
          {
            childProp._ParentIndex -= 1;
          }
        }

        PropertyModified (this, null);
        // The remove event receives both the removed child and its value as read at removal.
        OnValueRemove (index, child, child._Value);
      }
    }

    public virtual void ApplyRemove (int index)
    {
      DoRemove (index);
    }

    public virtual void Remove (int index)
    {
      DoRemove (index);
    }

    public void DoMove (int oldIndex, int newIndex)
    {
      // A backward move shifts the items from newIndex to oldIndex - 1 up one slot. Example:
      // moving 3 to 1 in a, b, c, d writes c to 3, b to 2 and d to 1, giving a, d, b, c. Equal
      // indices, or any index out of range, change nothing and raise no event.
      if (0 <= newIndex && newIndex < oldIndex && oldIndex < Value.Count)
      {
        ChildProperty<int> item = Value[oldIndex] as ChildProperty<int>;

        for (int i = oldIndex; i > newIndex; i--)
        {
          ChildProperty<int> shiftedItem = Value[i - 1] as ChildProperty<int>;

          if (shiftedItem != null)
          {
            shiftedItem._ParentIndex = i;
          }

          Value[i] = shiftedItem as IValueProperty<TPropertyType>;
        }

        if (item != null)
        {
          item._ParentIndex = newIndex;
        }

        Value[newIndex] = item as IValueProperty<TPropertyType>;

        PropertyModified (this, null);

        OnValueMove (oldIndex, newIndex, Value[newIndex]);
      }
      else
      {
       // A forward move shifts the items from oldIndex + 1 to newIndex down one slot and sets each
       // shifted child's index to its new slot. Example: moving 1 to 3 in a, b, c, d gives a, c,
       // d, b.
       if (0 <= oldIndex && oldIndex < newIndex && newIndex < Value.Count)
        {
          ChildProperty<int> item = Value[oldIndex] as ChildProperty<int>;

          for (int i = oldIndex; i < newIndex; i++)
          {
            ChildProperty<int> shiftedItem = Value[i + 1] as ChildProperty<int>;

            if (shiftedItem != null)
            {
              shiftedItem._ParentIndex = i;
            }

            Value[i] = shiftedItem as IValueProperty<TPropertyType>;
          }

          if (item != null)
          {
            item._ParentIndex = newIndex;
          }

          Value[newIndex] = item as IValueProperty<TPropertyType>;

          PropertyModified (this, null);

          OnValueMove (oldIndex, newIndex, Value[newIndex]);
        }
      }
    }

    public virtual void ApplyMove (int oldIndex, int newIndex)
    {
      DoMove (oldIndex, newIndex);
    }

    public virtual void Move (int oldIndex, int newIndex)
    {
      DoMove (oldIndex, newIndex);
    }

    #endregion

    #region IManyListProperty<TPropertyType> Members

    public virtual int Count
    {
      get 
      {
        // Returns zero when no collection is set.
        if (Value != null)
        {
          return Value.Count;
        }

        return 0;
      }
    }

    public IValueProperty<TPropertyType> ValueProperty (int i)
    {
      // An out-of-range index returns null. A null slot within range is filled with a new child of
      // the component type, after a console warning, and that child is returned.
      if (0 <= i && i < Value.Count)
      {
        if (Value[i] == null)
        {
          Console.WriteLine ("*** WARNING:  (ContainerSourceProperty.ValueProperty) Value[I] is NULL ! ***");
          var createdValue = DelegateCreateProperty (i);
          Value[i] = createdValue;
        }

        return Value[i];
      }

      return null;
    }

    public IPropertyBase Property (int i)
    {
      return ValueProperty (i);
    }

    /// <summary>
    /// An out-of-range index throws. The getter returns the child's value, and the setter writes
    /// into the existing child instead of replacing it.
    /// </summary>
    public virtual TPropertyType this[int i]
    {
      get
      {
        if ((i < 0) || (Value.Count <= i))
        {
          throw new Exception (string.Format ("Container[{0}] index out of range : {1}", Value.Count, i));
        }

        if (0 <= i && i < Value.Count)
        {
          return ValueProperty (i).Value;
        }

        return default (TPropertyType);
      }

      set
      {
        if ((i < 0) || (Value.Count <= i))
        {
          throw new Exception (string.Format ("Container[{0}] index out of range : {1}", Value.Count, i));
        }

        if (0 <= i && i < Value.Count)
        {
          ValueProperty (i).Value = value;
        }
      }
    }

    #endregion

    #region Enumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
    {
      return GetEnumerator ();
    }

    #endregion
  }
}
