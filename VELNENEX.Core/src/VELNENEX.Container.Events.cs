/*
 * Event argument types for container changes. The add, remove and move types carry the affected
 * slot indices, and the container-changed type carries no data.
 */
using System;

using VELNENEX.Core;

namespace VELNENEX.Core
{
  public class ValueAddedEventArgs : EventArgs
  {
    public int NewIndex;

    public ValueAddedEventArgs (int newIndex)
    {
      this.NewIndex = newIndex;
    }
  }

  public class ValueRemovedEventArgs : EventArgs
  {
    public int RemovedIndex;
    /// <summary>
    /// The removed child's _Value as read at removal; RemovedProp is the child property itself.
    /// </summary>
    public object RemovedValue;
    public IPropertyBase RemovedProp;

    public ValueRemovedEventArgs (int removedIndex, IPropertyBase removedProp, object removedValue)
    {
      this.RemovedIndex = removedIndex;
      this.RemovedProp = removedProp;
      this.RemovedValue = removedValue;
    }
  }

  public class ValueMovedEventArgs : EventArgs
  {
    public int OldIndex;
    /// <summary>
    /// Destination slot; OldIndex is the slot the item held before the move.
    /// </summary>
    public int NewIndex;

    public ValueMovedEventArgs (int oldIndex, int newIndex)
    {
      this.OldIndex = oldIndex;
      this.NewIndex = newIndex;
    }
  }

  public class ContainerChangedEventArgs : EventArgs
  {
    public ContainerChangedEventArgs ()
    {
    }
  }
}
