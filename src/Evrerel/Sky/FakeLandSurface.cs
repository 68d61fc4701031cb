/*
 * Loads a landscape prefab for objects on a stationary orbit, choosing the prefab by the name of
 * the orbit's parent. It fades the landscape in near the end of a fly-to. UpdateMaterial pushes
 * the local light direction into every material and scales alpha by FlyShift. It sets shadow
 * intensity from the parent body only while the current orbit uses StationaryBodyMath.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.UnityLib;

namespace Evrerel.Sky
{
    public class FakeLandSurface : PrefabSurface
    {
        public delegate float FlyShiftDelegate(SkyObject obj);
        /// <summary>
        /// When set, this overrides the InfoState-based progress for every instance.
        /// </summary>
        public static FlyShiftDelegate FlyShiftFunction;

        private float StartShift = 0.98f;

        protected override void ConfigureLoader()
        {
            // base.ConfigureLoader is not called here, so only the fields set below change the
            // loader.
            prefabLoader.LoadingComplete = LoadingComplete;

            string path = PathManager.FakelandSurfacePathPrefix(solarObject);
            ResourceSourceType sourceType = PathManager.UseStreamingAssets ? ResourceSourceType.StreamingAsset : ResourceSourceType.Bundle;
            var stationaryOrbit = solarObject.baseObject.orbits.FirstOrDefault(x => x.orbitType == SolarOrbit.OrbitType.Stationary);

            if (stationaryOrbit != null)
            {
                var center = stationaryOrbit.parent;
                // Parents whose name starts with "67" begin their fade earlier in the fly
                // progress.
                if (center.Name.StartsWith("67"))
                    StartShift = 0.7f;

                // Slashes in the parent name become underscores so that the name forms a single
                // path segment.
                prefabLoader.sourcePath = Path.Combine(path, Path.Combine(prefabLoader.sourcePath, center.Name.Replace("/", "_")));
                prefabLoader.sourceType = sourceType;
            }
        }

        private float FlyShift
        {
            get
            {
                if (FlyShiftFunction != null)
                    return FlyShiftFunction(solarObject);

                if (solarObject == InfoState.skyObject)
                    return InfoState.FlyProgress;
                if (solarObject == InfoState.prevSkyObject)
                    return 1.0f - InfoState.FlyProgress;
                return 0;
            }
        }

        protected override void UpdateMaterial()
        {
            Vector3 inverseLight = transform.InverseTransformDirection((Vector3)baseBody.bodyObject.LightDirection);
            Utils.UpdateMaterialRecursively(transform, mat =>
            {
                mat.SetVector("_LightDir", inverseLight);
            });

            Color c = mainColor;
            float fly = FlyShift;
            // Alpha stays 0 until fly passes StartShift and reaches 1 at fly = 1. With 0.98, fly
            // 0.99 gives 0.5; with 0.7, fly 0.85 gives 0.5.
            float fadeIn = Mathf.Clamp01((fly - StartShift) / (1 - StartShift));
            c.a *= opacity * fadeIn;
            UpdateColors(c);

            if (solarObject.baseObject.OrbitByJD(TimeManager.Instance.JD).bodyMath is StationaryBodyMath)
            {
                UpdateShadowIntensity(solarObject.baseObject.Parent(TimeManager.Instance.JD), SkyCoreBase.Viewer.Position);
            }
            else
            {
                Utils.UpdateMaterialRecursively(prefabLoader.lodGameObject.transform, mat =>
                {
                    // Off a stationary orbit, every material under the LOD object gets a fixed
                    // intensity of (0.5, 0.5).
                    mat.SetVector("_ShadowIntensity", Vector2.one * 0.5f);
                });
            }
        }
    }
}
