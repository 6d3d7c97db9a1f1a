namespace VELNENEX.Core
{
	/// <summary> typed access to objects of a repository </summary>
	public interface IObjectAccess
	{
		/// <summary>
		/// Typed access; TryGet is the form that can fail without throwing.
		/// </summary>
		T TryGet<T>(ObjectID objectId) where T : Object;
		IObjectProperty TryGetObject(ObjectID objectID);

		T Create<T>() where T : Object;
		T Create<T>(ObjectID classId) where T : Object;
		T Create<T>(ObjectID classId, ObjectID objectId) where T : Object;

		/// <summary>
		/// Contains and Exists are separate queries and need not agree.
		/// </summary>
		bool Contains(ObjectID objectID);
		bool Exists(ObjectID objectID);
	}
}
