namespace VELNENEX.Core {
	using VELNENEX.Core.Exceptions;
	using VELNENEX.Core.Expression;
	using VELNENEX.Core.Storage.Message;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Tracks groups of objects under a group leader ID.
	/// </summary>
	public interface IGroupManager
	{
		IEnumerable<GroupInfo> KnownGroups { get; }

		/// <summary>
		/// With create set, a missing group is created instead of the lookup failing.
		/// </summary>
		GroupInfo GetGroup(ObjectID leaderID, bool create = false);

		void RegisterGroup(Object obj, GroupMemberData data, bool modified);

		/// <summary> if the group isn't already registered then do it now </summary>
		void Register(Object obj, bool modified);

		/// <summary> Update HAT entry if the object value changed and notify other objects </summary>
		void ObjectValueChanged(IValueProperty<ObjectID> prop, ObjectID oldID);

		/// <summary> check container for entries that point to objectID </summary>
		void ObjectValueRemoved(IContainerBase container, ObjectID removedID);
		
		/// <summary> find a particular named member in a particular group </summary>
		ObjectID FindMember(ObjectID groupID, string name);

		/// <summary> find a particular named member in a particular group from a more general context </summary>
		Object FindMember(IDependenceTarget target, ObjectID groupID, string name);

		/// <summary>
		/// Keeps member names and group assignments up to date.
		/// </summary>
		void Unregister(Object obj);
		/// <summary>
		/// By default a rename also marks the group as modified.
		/// </summary>
		void NameModified(ObjectID groupID, ObjectID memberID, String oldName, String newName, bool setModified = true);
		void GroupModified(Object member, ObjectID oldGroupID, ObjectID newGroupID);
		/// <summary>
		/// A null name means no specific member is requested.
		/// </summary>
		bool ShowGroupMember(ObjectID groupID, String name = null);
	}
}
