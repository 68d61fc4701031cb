/*
 * Loads a default asteroid prefab whose path is rebuilt from the asteroid prefix, and feeds the
 * body's light direction, in local space, to every material in the loaded LOD.
 */
using System.IO;
using UnityEngine;
using Evrerel.UnityLib;

namespace Evrerel.Sky
{
    public class DefaultAsteroidPrefabSurface : PrefabSurface
    {
        protected override void ConfigureLoader()
        {
            base.ConfigureLoader();

            string prefix = PathManager.AsteroidSurfacePathPrefix();
            // base.ConfigureLoader must run first, because the directory is taken from the
            // sourcePath it sets.
            prefabLoader.sourcePath = Path.Combine(prefix, Path.Combine(Path.GetDirectoryName(prefabLoader.sourcePath), "Default_Asteroid_"));

            prefabLoader.NeededLOD = baseBody.LODNumber;
        }

        protected override void UpdateMaterial()
        {
            Vector3 invertLight = transform.InverseTransformDirection((Vector3)baseBody.bodyObject.LightDirection);
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, mat =>
            {
                mat.SetVector("_LightDir", invertLight);
            });
        }
    }
}
