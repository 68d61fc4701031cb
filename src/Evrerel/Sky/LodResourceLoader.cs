using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Evrerel.Sky
{
	/// <summary>
	/// Reads meshes, textures and prefabs for the surfaces. A request for an asset already in
	/// LodResourceCache is done at once and calls nothing back; any other waits in the queue and
	/// calls back (with null when there is no such asset) when the loader's next Update reads it.
	/// A path with a level of detail is the path followed by the level's number. The asset stays
	/// cached while it has users (user, when given, is one until it releases it) or, when
	/// persistent, until LodResourceCache.RemoveAndDisposeUnusedPersistentResources.
	/// </summary>
	public class LodResourceLoader : MonoBehaviour
	{
		static LodResourceLoader mainLoader;

		public static LodResourceLoader MainLoader
		{
			get
			{
				if (mainLoader == null)
					mainLoader = new GameObject("LodResourceLoader").AddComponent<LodResourceLoader>();
				return mainLoader;
			}
		}

		public class Worker<T> where T : Object
		{
			internal string key;
			internal string path;
			internal ResourceSourceType sourceType;
			internal object user;
			internal bool persistent;

			public bool IsCompleted { get; private set; }
			public LodResource<T> LoadedResource { get; private set; }

			/// <summary>
			/// Takes the asset from the cache, or reads it there; false when it is not cached and
			/// read is false.
			/// </summary>
			internal bool Complete(bool read)
			{
				var asset = LodResourceCache.Use(key, user, persistent) as T;
				if (asset == null)
				{
					if (!read)
						return false;
					asset = Read(path, typeof(T), sourceType) as T;
					if (asset == null)
						Debug.LogWarning("LodResourceLoader: no " + typeof(T).Name + " " + path + " in " + sourceType);
					else
					{
						LodResourceCache.Add(key, asset);
						LodResourceCache.Use(key, user, persistent);
					}
				}
				IsCompleted = true;
				LoadedResource = asset == null ? null : new LodResource<T>(key, asset);
				return true;
			}
		}

		readonly List<Action> queue = new List<Action>();

		public Worker<Mesh> EnqueueLoadMeshAsync(string path, int? lod, Action<LodResource<Mesh>> loaded, ResourceSourceType sourceType, object user = null, bool persistent = false)
		{
			return Request(path, lod, loaded, sourceType, user, persistent, false);
		}

		public Worker<Texture> EnqueueLoadTextureAsync(string path, int? lod, Action<LodResource<Texture>> loaded, ResourceSourceType sourceType, object user = null, bool persistent = false)
		{
			return Request(path, lod, loaded, sourceType, user, persistent, false);
		}

		/// <summary>
		/// As EnqueueLoadTextureAsync, but read before the requests already waiting.
		/// </summary>
		public Worker<Texture> LoadTextureAsync(string path, int? lod, Action<LodResource<Texture>> loaded, ResourceSourceType sourceType, object user = null, bool persistent = false)
		{
			return Request(path, lod, loaded, sourceType, user, persistent, true);
		}

		public Worker<GameObject> EnqueueLoadGameObjectAsync(string path, int? lod, Action<LodResource<GameObject>> loaded, ResourceSourceType sourceType, object user = null, bool persistent = false)
		{
			return Request(path, lod, loaded, sourceType, user, persistent, false);
		}

		Worker<T> Request<T>(string path, int? lod, Action<LodResource<T>> loaded, ResourceSourceType sourceType, object user, bool persistent, bool first) where T : Object
		{
			if (lod.HasValue)
				path += lod.Value;
			var worker = new Worker<T>
			{
				key = typeof(T).Name + ":" + sourceType + ":" + path,
				path = path, sourceType = sourceType, user = user, persistent = persistent
			};
			if (!worker.Complete(false))
			{
				Action read = () =>
				{
					worker.Complete(true);
					if (loaded != null)
						loaded(worker.LoadedResource);
				};
				queue.Insert(first ? 0 : queue.Count, read);
			}
			return worker;
		}

		/// <summary>
		/// Reads the requests waiting at the start of the frame; the ones made meanwhile wait for
		/// the next.
		/// </summary>
		void Update()
		{
			var waiting = queue.ToArray();
			queue.Clear();
			foreach (var read in waiting)
				read();
		}

		// The cached assets belong to the loader's scene.
		void OnDestroy()
		{
			LodResourceCache.Clear();
		}

		/// <summary>
		/// A mesh is kept as a model: a prefab whose MeshFilter holds it. Bundles are read from,
		/// and files are, StreamingAssets or the local data folder; a file is an image.
		/// </summary>
		static Object Read(string path, Type type, ResourceSourceType sourceType)
		{
			if (type == typeof(Mesh))
			{
				var model = Read(path, typeof(GameObject), sourceType) as GameObject;
				var filter = model == null ? null : model.GetComponent<MeshFilter>();
				return filter == null ? null : filter.sharedMesh;
			}
			if (sourceType == ResourceSourceType.Resources)
			{
				var asset = Resources.Load(path);
				return type.IsInstanceOfType(asset) ? asset : null;
			}
			bool local = sourceType == ResourceSourceType.LocalAssetBundle || sourceType == ResourceSourceType.LocalFile;
			string file = Path.Combine(local ? Application.persistentDataPath : Application.streamingAssetsPath, path);
			if (sourceType == ResourceSourceType.LocalFile || sourceType == ResourceSourceType.StreamingAssetsFile)
			{
				foreach (var extension in new[] { ".png", ".jpg" })
				{
					if (type.IsAssignableFrom(typeof(Texture2D)) && File.Exists(file + extension))
					{
						var texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
						texture.LoadImage(File.ReadAllBytes(file + extension));
						return texture;
					}
				}
				return null;
			}
			return new AssetBundle(Path.GetDirectoryName(file)).LoadAsset(Path.GetFileName(file), type);
		}
	}
}
