using log4net;
using VELNENEX.Core.Exceptions;
using VELNENEX.Core.Types;
using System;
using Tools.General;

namespace VELNENEX.Core.Resource
{
	/// <summary> resource manager </summary>
	public interface IManager
	{
		/// <summary>
		/// Resolves resources by locator or by tool name and keys, and records which objects use
		/// them.
		/// </summary>
		IRepository _Repository { get; }

		/// <summary> find a resource in the cache or report the locator for update </summary>
		Descriptor<T> FindResource<T>(Locator locator, Descriptor<T>.ChangedEventHandler handler) where T : Object;

		/// <summary> find a best match for a resource in the cache or report the locator for update </summary>
		Descriptor<T> FindResource<T>(Descriptor<T>.ChangedEventHandler handler, string[] toolName, params ObjectID[] keys) where T : Object;

		/// <summary>
		/// Class-specific lookup that combines two key sets with the class ID.
		/// </summary>
		Descriptor<T> FindClassResource<T>(Descriptor<T>.ChangedEventHandler handler, string[] toolName, ObjectID[] keys1, ObjectID classID, ObjectID[] keys2) where T : Object;

		/// <summary>
		/// The handler is notified when the found descriptor changes.
		/// </summary>
		T GetResource<T>(Descriptor<T>.ChangedEventHandler handler, string[] toolName, params ObjectID[] keys) where T : Object;

		/// <summary> find a best match for a resource in the cache and return immediately the default resource if not found or report the locator for update </summary>
		T GetResource<T>(string[] toolName, params ObjectID[] keys) where T : Object;

		/// <summary> find a resource in the cache or report the locator for update </summary>
		Enumerator<T> EnumerateResources<T>(Locator locator, Enumerator<T>.ChangedEventHandler handler) where T : Object;

		/// <summary>
		/// Enumerates the matching resources without change notification.
		/// </summary>
		Enumerator<T> EnumerateResources<T>(Locator locator) where T : Object;

		/// <summary>
		/// Records that object id uses the resource; RemoveResourceUsage undoes it.
		/// </summary>
		void AddResourceUsage(ObjectID id, Descriptor resource);

		void RemoveResourceUsage(ObjectID id, Descriptor resource);

		/// <summary>
		/// Current usage recorded for the object.
		/// </summary>
		Usage GetResourceUsage(ObjectID id);
	}
}
