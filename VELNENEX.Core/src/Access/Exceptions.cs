using System;

namespace VELNENEX.Core.Access
{
	/// <summary>
	/// Thrown when an object has not been found
	/// </summary>
	public class ObjectNotFoundException : ObjectAccessException
	{
		/// <summary>
		/// Some description about the object that was searched for, as used during the operation (e.g ID)
		/// </summary>
		public string ObjectDescription { get; }

		/// <summary>
		/// Some description about the object that was relative to this search.
        /// For example: Search image 'xy', relative to (ID dictionary) 'path/to/dict/'.
		/// </summary>
		public string RelativeObjectDescription { get; }

		/// <summary>
		/// The object the exception relates to, during search. That could e.g. be the dictionary where this search was going to start. Optional.
        /// For example: Search image 'xy', relative to (ID dictionary) 'path/to/dict/'.
		/// </summary>
		public Object RelativeSource { get; }

		/// <summary>
		/// The ID is stored as text in ObjectDescription.
		/// </summary>
		public ObjectNotFoundException(ObjectID id) : this(id.ToString())
		{ }

		public ObjectNotFoundException(string objectDescription) : this(objectDescription, null, null)
		{ }

		public ObjectNotFoundException(string objectDescription, string relativeObjectDescription, Object relativeSource) : base(null, null)
		{
			ObjectDescription = objectDescription;
			RelativeObjectDescription = relativeObjectDescription;
			RelativeSource = relativeSource;
		}

		/// <summary>
		/// Copies the descriptive fields and keeps the original exception as the inner one.
		/// </summary>
		public ObjectNotFoundException(ObjectNotFoundException e) : base(null, e)
		{
			ObjectDescription = e.ObjectDescription;
			RelativeObjectDescription = e.RelativeObjectDescription;
			RelativeSource = e.RelativeSource;
		}
	}

	/// <summary>
	/// Thrown when the type of an object is not compatible with the target container.
	/// </summary>
	public class IncompatibleTypeException : ObjectAccessException
	{
		public Object SourceObject { get; }
		public IContainerBase TargetContainer { get; }
		/// <summary>
		/// Resolved from the container each time it is read, and null when there is no container.
		/// </summary>
		public Object TargetObject => TargetContainer?._This;

        /// <summary>
        /// Used when no source object is known, only a type ID.
        /// </summary>
        public IncompatibleTypeException(IContainerBase targetContainer) : base(null, null)
		{
			TargetContainer = targetContainer;
		}

		public IncompatibleTypeException(Object sourceObject, IContainerBase targetContainer) : base(null, null)
		{
			SourceObject = sourceObject;
			TargetContainer = targetContainer;
		}
    }

	/// <summary>
	/// Thrown when the target is a subordinate of the source. Prevents operations that would end up in a dead loop in the repository.
	/// </summary>
	public class TargetIsSubordinateException : ObjectAccessException
	{
		public Object SourceObject { get; }
		public Object TargetObject { get; }

        public TargetIsSubordinateException(Object sourceObject, Object targetObject) : base(null, null)
		{
			SourceObject = sourceObject;
			TargetObject = targetObject;
		}
    }
}
