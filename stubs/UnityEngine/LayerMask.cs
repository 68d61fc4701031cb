// Stand-in for the Unity engine's LayerMask: layer names to numbers (Unity's built-in layers, then user layers 8-31).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		// The project's layer table is not in the sources: a name that is not built in gets the next
		// free user layer the first time it is asked for, and keeps it for the run.
		static readonly Dictionary<string, int> layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
		};
		static int nextUserLayer = 8;

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
				return -1;
			int layer;
			if (!layers.TryGetValue(layerName, out layer))
			{
				if (nextUserLayer > 31)
					return -1;
				layer = nextUserLayer++;
				layers.Add(layerName, layer);
			}
			return layer;
		}
	}
}
