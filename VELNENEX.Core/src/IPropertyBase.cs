namespace VELNENEX.Core
{
	using log4net;
	using VELNENEX.Core.Exceptions;
	using VELNENEX.Core.Expression;
	using VELNENEX.Core.Types;
	using System;
	using Type = VELNENEX.Core.Types.Type;

	/// <summary> provide an interface to traverse the ownership tree mimic a 2-dimensional hierarchy </summary>
	public interface IPropertyBase : IModificationAgent
	{
		/// <summary> repository hosting this object tree </summary>
		IRepository _Repository { get; }

		/// <summary> container object of this property </summary>
		Object _This { get; }

		/// <summary> points to the complex property whose scope contains this property </summary>
		ComplexValue _ComplexScope { get; }

		/// <summary> traverse parents until the object (which holds the repository) is found </summary>
		IObjectProperty _Object { get; }

		/// <summary> method that answers the top field of a property list </summary>
		Guid _GetTopField(Guid candidate);
		/// <summary>
		/// Top-level field under which this property sits within its object.
		/// </summary>
		Guid _TopField { get; }

		/// <summary> fill a modification with context information towards the object </summary>
		void PropertyModified(IPropertyBase sender, object oldValue);

		/// <summary> forward from the inner most container to its parents recursively </summary>
		Type _GetChildType(object childIndex);

		/// <summary> parent property used to describe a tree of properties </summary>
		IPropertyBase _Parent { get; }

		/// <summary> react on value change notification of child property to reflect modification of value in change of parent(s) </summary>
		/// <param name="oldValue">value being in place when the child was modified</param>
		/// <param name="origin">refers to the child that was modified</param>
		/// <seealso cref="_Parent"/>
		void OnChildValueChanged(object oldValue, IPropertyBase origin);

		/// <summary>
		/// Declared value type of the property, from the repository's own type system.
		/// </summary>
		Type PropertyType { get; }
		bool IsEmpty { get; }

		/// <summary> meta information to access a ressource </summary>
		bool ClientHasInterest();
		/// <summary>
		/// Asks whether any client is interested in the given field of this property's object.
		/// </summary>
		bool ClientHasInterest(Guid fieldID);

		void PushModification(VELNENEX.Core.Modification.Modification modification);
	}
}
