/*
 * Asteroid prefab surface: it points the prefab loader at the asteroid prefix and the body's LOD,
 * and pushes the light direction into the loaded LOD's materials.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{	
	public class AsteroidPrefabSurface : PrefabSurface 
	{
		protected override void ConfigureLoader()
		{
			base.ConfigureLoader();
			var surfacePathPrefix = PathManager.AsteroidSurfacePathPrefix();
			// Builds on the sourcePath left by the base step, e.g. "Eros" becomes the prefix
			// combined with "Eros_".
			prefabLoader.sourcePath = System.IO.Path.Combine(surfacePathPrefix, prefabLoader.sourcePath + "_");
			prefabLoader.NeededLOD = baseBody.LODNumber;
		}

		protected override void UpdateMaterial()
		{
			var invertLight = transform.InverseTransformDirection((Vector3)baseBody.bodyObject.LightDirection);
			Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, x=>x.SetVector("_LightDir", invertLight));
		}
	}
}
