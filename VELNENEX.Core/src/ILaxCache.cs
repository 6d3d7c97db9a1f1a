using System;
using System.Collections.Generic;

namespace VELNENEX.Core
{
	/// <summary> cache that holds its values strongly or weakly </summary>
	public interface ILaxCache<TKey, TValue> where TValue : class
	{
		/// <summary>
		/// Cache that can demote entries to weak references so they can be collected while still
		/// being findable if alive.
		/// </summary>
		string Name { get; set; }
		bool Enabled { get; set; }
		int Count { get; }

		bool ContainsKey(TKey key);
		/// <summary>
		/// IsAlive covers both strong entries and weak entries whose target has not been collected.
		/// </summary>
		bool IsAlive(TKey key);
		bool IsWeakAndAlive(TKey key);
		bool TryGetValue(TKey key, out TValue value);
		TValue GetValue(TKey key);
		TValue this[TKey key] { get; }

		/// <summary>
		/// Counters of weakly held objects and of weak objects already collected.
		/// </summary>
		ulong TotalWeakObjects { get; }
		ulong TotalCollectedObjects { get; }

		void Release(TKey id);
		void Hold(TKey id);

		/// <summary>
		/// Dirty entries track unsaved objects; MarkClean without a key clears every entry.
		/// </summary>
		void MarkDirty(TKey key, bool dirty);
		void MarkDirty(TKey key);
		void MarkClean(TKey key);
		void MarkClean();

		IEnumerable<TValue> Values { get; }
		IEnumerable<TKey> Keys { get; }

		/// <summary>
		/// Releases up to releaseCount entries matching selector and returns how many were
		/// released.
		/// </summary>
		ulong ReleaseObjects(ulong releaseCount, Func<TValue, bool> selector);
		ulong HoldReleasedObjects();
	}
}
