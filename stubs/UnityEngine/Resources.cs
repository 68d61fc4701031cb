// Stand-in for the Unity engine's Resources: assets read from the files under Assets/Resources next to the build output.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		// The file extensions tried for a path, in this order, and the kind of asset each file gives.
		static readonly (string extension, Type type)[] kinds =
		{
			(".prefab", typeof(GameObject)),
			(".mat", typeof(Material)),
			(".png", typeof(Texture2D)),
			(".jpg", typeof(Texture2D)),
			(".wav", typeof(AudioClip)),
			(".ogg", typeof(AudioClip)),
			(".mp3", typeof(AudioClip)),
			(".txt", typeof(TextAsset)),
			(".json", typeof(TextAsset)),
			(".bytes", typeof(TextAsset))
		};

		// Loaded assets by file, kept only while something else holds them; loading a file again gives the same asset.
		static readonly Dictionary<string, WeakReference<Object>> loaded = new Dictionary<string, WeakReference<Object>>();

		// A null path gives null, like a missing one.
		public static Object Load(string path)
		{
			if (path == null)
				return null;
			return LoadFile(Path.Combine(Application.dataPath, "Resources", path), typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			if (path == null)
				return null;
			return (T)LoadFile(Path.Combine(Application.dataPath, "Resources", path), typeof(T));
		}

		// The asset of a type-fitting kind at basePath plus its extension; null when there is none.
		internal static Object LoadFile(string basePath, Type type)
		{
			foreach (var kind in kinds)
			{
				string file = basePath + kind.extension;
				if (!type.IsAssignableFrom(kind.type) || !File.Exists(file))
					continue;
				WeakReference<Object> reference;
				Object asset;
				if (loaded.TryGetValue(file, out reference) && reference.TryGetTarget(out asset) && asset)
					return asset;
				asset = Read(file, kind.type);
				asset.name = Path.GetFileNameWithoutExtension(file);
				loaded[file] = new WeakReference<Object>(asset);
				return asset;
			}
			return null;
		}

		static Object Read(string file, Type type)
		{
			if (type == typeof(GameObject))
				return PrefabLoader.LoadPrefab(file);
			if (type == typeof(Material))
				return PrefabLoader.LoadMaterial(file);
			if (type == typeof(Texture2D))
			{
				var texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				texture.LoadImage(File.ReadAllBytes(file));
				return texture;
			}
			if (type == typeof(TextAsset))
				return new TextAsset(File.ReadAllText(file));
			return new AudioClip();
		}

		// Drops the loaded assets that nothing holds any more.
		public static AsyncOperation UnloadUnusedAssets()
		{
			GC.Collect();
			var unused = new List<string>();
			foreach (var pair in loaded)
				if (!pair.Value.TryGetTarget(out _))
					unused.Add(pair.Key);
			foreach (string file in unused)
				loaded.Remove(file);
			return new AsyncOperation();
		}

		internal static void Reset()
		{
			loaded.Clear();
		}
	}
}
