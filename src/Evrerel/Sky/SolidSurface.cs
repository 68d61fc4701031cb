/*
 * Base for surfaces drawn from a mesh that the LOD loader fills in. ConfigureLoader picks mesh and
 * texture folders for moons or planets, and LoadingComplete then pushes the transformation and the
 * material. UpdateMaterial sends keywords, the light direction, a faded colour and a size-based
 * shadow level to the shader. Subclasses can change those steps through the virtual UpdateColors,
 * UpdateShadowIntensity and UpdateLightDir. The material's render queue is reset whenever the body
 * raises its transparent sort event.
 */
using System.IO;
using UnityEngine;

using Evrerel.MathLib;
using Evrerel;
namespace Evrerel.Sky
{
    public class SolidSurface : BaseLoadingSurface
    {
        /// <summary>
        /// Null when the loader is of another type; every use in this class assumes it is a
        /// LodResourceLoaderObject.
        /// </summary>
        protected LodResourceLoaderObject lodLoader { get { return loader as LodResourceLoaderObject; } }

        protected virtual void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
        {
            var mr = meshRenderer.sharedMaterial;
            // For example, order 2 with offset 0 gives queue 2020, which leaves nine queue values
            // between consecutive orders for offsets.
            var q = 2000 + RenderQueueOffset + info.order * 10;
            mr.renderQueue = q;
        }

        public int RenderQueueOffset;
        /// <summary>
        /// Last computed shadow level; it stays 0.2 until UpdateShadowIntensity first runs.
        /// </summary>
        protected float _shadow = 0.2f;

        private void OnEnable()
        {
            if (baseBody != null)
            {
                baseBody.eventTransparentSort += OnTransparentSorted;
            }
        }

        private void OnDisable()
        {
            if (baseBody != null)
            {
                baseBody.eventTransparentSort -= OnTransparentSorted;
            }
        }


        protected override void ConfigureLoader()
        {

            lodLoader.NeededLOD = baseBody.LODNumber;
            lodLoader.MaterialLoaded = LoadingComplete;

            if (solarObject.IsMoon)
            {
                // Moons use fixed folders under Moons, while planets extend the loader's existing
                // texturesPath.
                lodLoader.texturesPath = Path.Combine("Moons", solarObject.tag);
                lodLoader.meshPath =
                    (solarObject.ObjectModelType == ModelType.Custom ?
                        Path.Combine("Moons", solarObject.tag) :
                        Path.Combine("Planets", "Default"));
            }
            else
            {
                lodLoader.texturesPath = Path.Combine(lodLoader.texturesPath, solarObject.tag);

                lodLoader.meshPath =
                    (solarObject.ObjectModelType == ModelType.Custom ?
                        Path.Combine("Planets", solarObject.tag) :
                        Path.Combine("Planets", "Default"));
            }

            // Set for every non-custom model, which all use the Default mesh folder.
            lodLoader.meshAndMaterialAreNotSynced = solarObject.ObjectModelType != ModelType.Custom;






        }

        protected override void UpdateMaterial()
        {
            // Keywords go on the shared material, while colour, shadow and light go through
            // Renderer.material, which Unity gives as a per-renderer instance.
            meshRenderer.sharedMaterial.SetKeywords(keywordsOn, keywordsOff);

            UpdateLightDir(baseBody.bodyObject.LightDirection);
            Color color = mainColor;
            color.a = color.a * opacity;
            if (!solarObject.HasLandingMission(InfoState.skyObject) && !solarObject.HasLandingMission(InfoState.prevSkyObject))
            {
                color.a = color.a * solarObject.ExternalAlpha;
            }

            UpdateColors(color);
            UpdateShadowIntensity(solarObject.baseObject, SkyCoreBase.Viewer.Position);
        }

        protected virtual void UpdateShadowIntensity(BaseSolarObject obj, Vector3D observer)
        {
            var tan = SkyCoreBase.Viewer.UniversalTan;
            var ps = SkyUtils.PixelSizeByRadius(InfoState.InfoScreenGap, tan, obj.Radius, Vector3D.Distance(observer, obj.GetPosition(TimeManager.Instance.JD, SkyCoreBase.NavigatorCenter)));
            double d = BaseSurface.MagicMissionDistance;
            // For example, a ps of 1 or below gives 0.2, and a ps at or above MagicMissionDistance
            // gives 0.5.
            _shadow = (float)(0.2 + 0.3 * MathEx.clamp((ps - 1.0) / (d - 1.0), 0.0, 1.0));
            UpdateShadowIntensity(_shadow);

        }
        public float Shadow { get { return _shadow; } }

        /// <summary>
        /// Called by the LOD loader as its MaterialLoaded callback.
        /// </summary>
        protected override void LoadingComplete(int lod)
        {
            UpdateTransformation();
            UpdateMaterial();
        }

        protected virtual void UpdateColors(Color color)
        {
            meshRenderer.material.SetColor("_Color", color);
        }

        protected virtual void UpdateShadowIntensity(float shadow)
        {
            meshRenderer.material.SetVector("_ShadowIntensity", new Vector2(shadow, 1.0f - shadow));
        }

        protected virtual void UpdateLightDir(Vector3D light)
        {
            // The light direction is given to the shader in this object's local space.
            meshRenderer.material.SetVector("_LightDir", transform.InverseTransformDirection((Vector3)light));
        }
    }
}
