/*
 * Preloads a list of meshes, textures and prefabs read from a JSON file in streaming assets, using
 * the shared LodResourceLoader. Awake reads the config into a map whose value for each entry is
 * null while pending. It then resets all entries to pending and releases unused persistent cache
 * entries. Finally it queues an asynchronous load for each pending entry. Each load callback
 * writes a non-null value for its entry and recomputes IsComplete, which becomes true once no
 * entry is still null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	public class ResourceCacheLoader: MonoBehaviour
	{
  public event Action LoadingCompleted;
        public bool IsComplete { get; private set; }
        public float Progress { get; private set; }
        /// <summary>
        /// Keys compare by reference because CacheItem does not override Equals, so a duplicated
        /// config entry becomes a second key and is loaded twice.
        /// </summary>
        Dictionary<CacheItem, bool?> resources = new Dictionary<CacheItem, bool?>();

        /// <summary>
        /// A missing file or JSON whose root is not an object leaves the map empty. Sections are
        /// read as meshes, then textures, then prefabs.
        /// </summary>
        void LoadConfig(string path)
        {
            string confString = Utils.LoadTextFromStreamingAssets(path);
            if (confString == null)
            {
                return;
            }

            var dict = MiniJSON.Json.Deserialize(confString) as Dictionary<string, object>;
            if (dict == null)
            {
                return;
            }

            ParseItems(dict, "meshes", CacheItem.ResourceType.Mesh);
            ParseItems(dict, "textures", CacheItem.ResourceType.Texture);
            ParseItems(dict, "prefabs", CacheItem.ResourceType.Prefab);
        }

        void ParseItems(Dictionary<string, object> data, string name, CacheItem.ResourceType type)
	{
			List<object> items = data[name] as List<object>;
			// An empty or non-list section adds nothing; entries that are not JSON objects, or
			// that fail to parse, are skipped.
			if (items == null || items.Count == 0)
			{
				return;
			}

			foreach (object item in items)
			{
				Dictionary<string, object> itemObj = item as Dictionary<string, object>;
				if (itemObj == null)
				{
					continue;
				}
				CacheItem cacheItem = ParseItem(itemObj, type);
				if (cacheItem != null)
					resources[cacheItem] = null;
			}
	}

        /// <summary>
        /// Needs "lod", "path" and "type" keys. A missing key or an unconvertible value throws,
        /// which is caught and logged, and the entry is returned as null. "prefix" is optional.
        /// </summary>
        CacheItem ParseItem(Dictionary<string, object> obj, CacheItem.ResourceType resourceType)
        {
            try
            {
                int lodInt = Convert.ToInt32(obj["lod"]);
                string p = obj["path"] as string;
                int type = Convert.ToInt32(obj["type"]);
                string prefInt = null;
                                if (obj.ContainsKey("prefix"))
                                {
                                    prefInt = obj["prefix"] as string;
                                }

                // A negative lod becomes null, so {"lod": -1, "path": "a", "type": 0} yields lod
                // null with path "a".
                return new CacheItem()
                {
                    lod = lodInt < 0 ? new int? () : lodInt,
                    path = p,
                    type = (ResourceSourceType)type,
                    resourceType = resourceType,
                    prefix = prefInt
                };
                    }
            catch
            {
                Debug.Log("SelectionPanelCache: can't parse item: "+obj);
            }
            return null;
        }


        class CacheItem
        {
            public int? lod;
            public ResourceSourceType type;
            public string path;
            public ResourceType resourceType;
            public string prefix;


            public enum ResourceType
            {
                Mesh = 0,
                Texture = 1,
                Prefab = 2,
            }

            public override string ToString()
            {
                return $"path: {this.path} lod: {this.lod} type: {this.type} resType: {this.resourceType}";
            }
        }

        /// <summary>
        /// Only entries still null are queued, so entries that already have a result are not
        /// requested again.
        /// </summary>
        void PrepareResources()
        {
            foreach (var pair in resources)
            {
                if (pair.Value != null)
                {
                    continue;
                }
                CacheItem item = pair.Key;

                switch (item.resourceType)
                {
                    case CacheItem.ResourceType.Mesh:
                        LodResourceLoader.MainLoader.EnqueueLoadMeshAsync(item.path, item.lod, x => ResourceLoaded(item, x == null), item.type, null, true);
                        break;
                    case CacheItem.ResourceType.Texture:
                        LodResourceLoader.MainLoader.EnqueueLoadTextureAsync(item.path, item.lod, x => ResourceLoaded(item, x == null), item.type, null, true);
                        break;
                    case CacheItem.ResourceType.Prefab:
                        string p = item.path;
                        // Prefab entries with the prefix "satellite" get the satellite model path
                        // prefix joined in front of their path.
                        if (item.prefix == "satellite")
                        {
                            p = Path.Combine(PathManager.SatelliteModelPathPrefix(), p);
                        }
                        LodResourceLoader.MainLoader.EnqueueLoadGameObjectAsync(
                            p,
                            item.lod,
                            x => ResourceLoaded(item, x == null),
                            item.type,
                            null,
                            true
                        );
                        break;
                }
            }
        }

        /// <summary>
        /// IsComplete scans every entry on each callback, so it turns true only with the last
        /// outstanding result.
        /// </summary>
        void ResourceLoaded(CacheItem item, bool success)
        {
            resources[item] = success;
            IsComplete = !resources.Any(x => !x.Value.HasValue);
        }

        /// <summary>
        /// Builds a new map with the same keys and every value null, then frees unused persistent
        /// resources in the cache.
        /// </summary>
        void Clear()
        {
            bool? notLoaded = null;
            resources = resources.ToDictionary(x => x.Key, x => notLoaded);
            LodResourceCache.RemoveAndDisposeUnusedPersistentResources();
            Progress = 0;
            IsComplete = false;
        }

        /// <summary>
        /// The order matters: the config fills the map, Clear marks every entry pending, and
        /// PrepareResources queues the pending entries.
        /// </summary>
        void Awake()
        {
            LoadConfig(Path.Combine(Application.streamingAssetsPath, "CachedObjects.json"));
            Clear();
            PrepareResources();
        }
	}
}
