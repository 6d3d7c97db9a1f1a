using System.Collections.Generic;

namespace VELNENEX.Core
{
	/// <summary> context of an object search </summary>
	public interface ISearchContextObject
	{
		/// <summary>
		/// Restarts the search from rootID, stopping at maxCount results.
		/// </summary>
		void Reset(ObjectID rootID, int maxCount);
		void ResetProperties();
		bool StartSearching();
		bool ProcessSelectedObject(ObjectID selectedID);
		IEnumerable<ObjectID> InternHandler();

		ObjectID ObjectID { get; }
		ObjectID RootDictID { get; }
		IRepository _Repository { get; }
	}
}
