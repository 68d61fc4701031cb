/*
 * Same as the asteroid variant but with the dwarf path prefix: it loads the default dwarf prefab
 * at the body's LOD and pushes the local light direction into its materials.
 */
using System.IO;
using UnityEngine;
using Evrerel.UnityLib;

namespace Evrerel.Sky
{
    public class DefaultDwarfPrefabSurface : PrefabSurface
    {
        protected override void ConfigureLoader()
        {
            base.ConfigureLoader();

            string prefix = PathManager.DwarfSurfacePathPrefix();
            prefabLoader.sourcePath = Path.Combine(prefix, Path.Combine(Path.GetDirectoryName(prefabLoader.sourcePath), "Default_Dwarf_"));

            prefabLoader.NeededLOD = baseBody.LODNumber;
        }

        protected override void UpdateMaterial()
        {
            // The light direction is converted into this transform's local space before it reaches
            // the shader.
            Vector3 invertLight = transform.InverseTransformDirection((Vector3)baseBody.bodyObject.LightDirection);
            Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, mat =>
            {
                mat.SetVector("_LightDir", invertLight);
            });
        }
    }
}
