using VELNENEX.Core.Exceptions;
using VELNENEX.Core.Expression;
using VELNENEX.Core.Modification;
using VELNENEX.Core.Types;
using static VELNENEX.Core.Types.Blob;
using VELNENEX.Core.Types.Persistence;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Tools.General;
using VELNENEX.Core.Query.Code;

namespace VELNENEX.Core 
{
	using Type = VELNENEX.Core.Types.Type;

	/// <summary>
	/// Minimal add and remove contract.
	/// </summary>
	public interface IContainer
	{
		void add();
		void remove();
	}

	public delegate void ValueRemoveEventHandler(IContainerBase sender, ValueRemovedEventArgs e);
	public delegate void ValueAddEventHandler(object sender, ValueAddedEventArgs e);
	public delegate void ValueMovedEventHandler(object sender, ValueMovedEventArgs e);
	public delegate void ContainerChangedEventHandler(IContainerBase sender, ContainerChangedEventArgs e);

	/// <summary>
	/// Property that knows its position within its container.
	/// </summary>
	public interface IIndexProperty
	{
		int Index { get; set; }
	}

	/// <summary> non-generic base interface of container properties </summary>
	public interface IContainerBase : IPropertyBase, IEnumerable, INotifyCollectionChanged
			, IModificationAgent, INotificationProperty
		{
		/// <summary>
		/// Count and Property(i) give indexed access to the child properties.
		/// </summary>
		int Count { get; }
		IPropertyBase Property(int i);

		void Clear();
		/// <summary>
		/// Extend appends a new child of the given type and returns it.
		/// </summary>
		IPropertyBase Extend(Type type);
		IPropertyBase DoExtend(ObjectID typeID);
		IPropertyBase ApplyExtend(ObjectID typeID, byte[] itemData);
		void Extend(ObjectID typeID);

		/// <summary>
		/// Each operation comes in three forms: Do, Apply (applying a received modification) and
		/// the public call.
		/// </summary>
		void DoAppend(ObjectID typeID, ObjectID id);
		void ApplyAppend(ObjectID typeID, ObjectID id);
		void Append(ObjectID typeID, ObjectID id);
		void Append(Object obj);

		/// <summary>
		/// IndexOf locates the position of an object ID in the container.
		/// </summary>
		bool ContainsID(ObjectID id);
		int IndexOf(ObjectID id);
		void DoRemove(int index);
		void ApplyRemove(int index);
		void Remove(int index);

		/// <summary>
		/// Moves an entry from oldIndex to newIndex.
		/// </summary>
		void DoMove(int oldIndex, int newIndex);
		void ApplyMove(int oldIndex, int newIndex);
		void Move(int oldIndex, int newIndex);

		/// <summary>
		/// Fine-grained add, remove and move events, alongside INotifyCollectionChanged.
		/// </summary>
		event ValueAddEventHandler ValueAdded;
		event ValueRemoveEventHandler ValueRemoved;
		event ValueMovedEventHandler ValueMoved;
		event ContainerChangedEventHandler ContainerChanged;
		event EventHandler<ValueChangedEventArgs> ContainerChildValueChanged;
	}

	/// <summary> generic interface, only common operations </summary>
	public interface IContainerProperty<TPropertyType> : IContainerBase, IEnumerable<TPropertyType>
		{
		/// <summary> collection of child properties </summary>
		IEnumerable<IValueProperty<TPropertyType>> Properties { get; }

		/// <summary> object access to list of base types </summary>
		TPropertyType this[int i] { get; set; }
	}
}
