using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// The surface prefabs, under Prefabs/Solar/Surfaces by name, and the surfaces each info mode
	/// shows; "Main" there stands for the body's main surfaces.
	/// </summary>
	public class SurfaceLoader
	{
		static SurfaceLoader instance;

		public static SurfaceLoader Instance
		{
			get
			{
				if (instance == null)
					instance = new SurfaceLoader();
				return instance;
			}
		}

		public readonly Dictionary<string, List<string>> surfaceModes = new Dictionary<string, List<string>>
		{
			{ "BaseMode", new List<string> { "Main" } },
			{ "InteriorMode", new List<string> { "Main", "Interior" } },
			{ "MissionsMode", new List<string> { "Main", "Missions" } }
		};

		public GameObject GetSurfacePrefab(string surfaceName)
		{
			return Resources.Load<GameObject>("Prefabs/Solar/Surfaces/" + surfaceName);
		}
	}
}
