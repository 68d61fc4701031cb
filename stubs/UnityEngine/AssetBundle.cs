// Stand-in for the Unity engine's AssetBundle: a folder of asset files, read like Resources.
using System;
using System.IO;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		readonly string folder;

		// Stand-in only: a bundle made of the asset files in folder (Unity builds bundles in the editor).
		public AssetBundle(string folder)
		{
			this.folder = folder;
		}

		// The asset named name (no extension) of that type; null when there is none.
		public Object LoadAsset(string name, Type type)
		{
			return Resources.LoadFile(Path.Combine(folder, name), type);
		}
	}
}
