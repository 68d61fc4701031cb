/*
 * Comet surface loaded from a prefab. Its source path is set under the comet directory, and its
 * materials receive the light direction in this object's local space.
 */
using UnityEngine;

namespace Evrerel.Sky
{
	public class CometPrefabSurface : PrefabSurface
	{
		protected override void ConfigureLoader ()
		{
			base.ConfigureLoader ();

            string tempDir = PathManager.CometSurfacePathPrefix();                
			// Rewrites sourcePath in place, so running this twice would stack the prefix and the
			// suffix.
			prefabLoader.sourcePath = System.IO.Path.Combine (tempDir, prefabLoader.sourcePath + "_");
            prefabLoader.NeededLOD = baseBody.LODNumber;
		}

		protected override void UpdateMaterial ()
		{
			Vector3 invertLight = transform.InverseTransformDirection((Vector3)baseBody.bodyObject.LightDirection);
			prefabLoader.lodGameObject.transform.UpdateMaterialRecursively(x => x.SetVector("_LightDir", invertLight));
		}
	}
}
