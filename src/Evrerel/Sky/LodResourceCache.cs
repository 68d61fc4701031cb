using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// The assets LodResourceLoader has read, by source, type and path. An asset stays while it has
	/// users; a persistent one (preloaded) stays until RemoveAndDisposeUnusedPersistentResources.
	/// </summary>
	public static class LodResourceCache
	{
		class Entry
		{
			public Object asset;
			public bool persistent;
			// One item per use, so a user holding the asset twice must release it twice.
			public readonly List<object> users = new List<object>();
		}

		static readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

		internal static void Add(string key, Object asset)
		{
			entries[key] = new Entry { asset = asset };
		}

		/// <summary>
		/// The asset under key, now also used by user (none when null); null when nothing is kept
		/// under key.
		/// </summary>
		internal static Object Use(string key, object user, bool persistent)
		{
			Entry entry;
			if (!entries.TryGetValue(key, out entry))
				return null;
			if (user != null)
				entry.users.Add(user);
			entry.persistent |= persistent;
			return entry.asset;
		}

		/// <summary>
		/// Ends one use of the asset by user; an asset nobody uses any more is dropped unless it is
		/// persistent.
		/// </summary>
		internal static void Release(string key, object user)
		{
			Entry entry;
			if (entries.TryGetValue(key, out entry) && entry.users.Remove(user) && entry.users.Count == 0 && !entry.persistent)
				entries.Remove(key);
		}

		public static void RemoveAndDisposeUnusedPersistentResources()
		{
			foreach (var key in entries.Where(x => x.Value.persistent && x.Value.users.Count == 0).Select(x => x.Key).ToList())
				entries.Remove(key);
			Resources.UnloadUnusedAssets();
		}

		internal static void Clear()
		{
			entries.Clear();
		}
	}
}
