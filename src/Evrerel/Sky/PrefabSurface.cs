/*
 * Renders a body's surface from a loaded prefab instead of the mesh renderer that SolidSurface
 * drives. ConfigureLoader points the prefab loader at a subfolder named by the object's tag and
 * hooks LoadingComplete. That callback sets the loaded object's layer and then pushes the
 * transform matrix and material state. Each material update walks the loaded hierarchy
 * recursively, so lodGameObject must exist before the Update* methods run.
 */
using System.IO;
using UnityEngine;
using Evrerel;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class PrefabSurface : SolidSurface
    {
        public PrefabResourceLoaderObject prefabLoader;

        protected override void ConfigureLoader()
        {
            // The tag is appended to whatever sourcePath already holds, so the loader reads from a
            // per-object subfolder of its configured base.
            prefabLoader.sourcePath = Path.Combine(prefabLoader.sourcePath, solarObject.tag);

            // Assigning the callback replaces any callback the loader already had.
            prefabLoader.LoadingComplete = LoadingComplete;
        }

        protected override void Update()
        {
            base.Update();
        }


        public override void LoadResources()
        {
            prefabLoader.LoadResources();
        }


        public override void UnloadResources()
        {
            Debug.Log("Prefab UnloadResources");
            prefabLoader.UnloadResources();
        }






        protected override void LoadingComplete(int lod)
        {
            // The loaded prefab takes this surface's layer so it renders with the same layer
            // settings as the surface itself.
            prefabLoader.lodGameObject.SetLayerRecursively(gameObject.layer);
            UpdateTransformation();
            UpdateMaterial();
        }

        protected override void UpdateTransformation()
        {
            // mvp1 comes from the base surface and is set on every material found under the
            // prefab.
            prefabLoader.lodGameObject.transform.UpdateMaterialRecursively(x => x.SetMatrix("mvp1", mvp1));
        }

        protected override void UpdateMaterial()
        {
            // The light direction is converted into this object's local space before the shaders
            // get it.
            var invertLight = transform.InverseTransformDirection((Vector3)baseBody.bodyObject.LightDirection);
            prefabLoader.lodGameObject.transform.UpdateMaterialRecursively(x => x.SetVector("_LightDir", invertLight));
            Color color = mainColor;
            color.a *= opacity;
            // Unless HasLandingMission is true for either the current or the previous InfoState
            // sky object, the colour is also faded by ExternalAlpha.
            if (!solarObject.HasLandingMission(InfoState.skyObject) && !solarObject.HasLandingMission(InfoState.prevSkyObject))
            {
                color.a *= solarObject.ExternalAlpha;
            }
            UpdateColors(color);
            UpdateShadowIntensity(solarObject.baseObject, SkyCoreBase.Viewer.Position);
            // Keywords are applied through this object's own transform rather than lodGameObject,
            // so they reach the prefab's materials only if it sits beneath this object.
            transform.UpdateMaterialRecursively(x => x.SetKeywords(keywordsOn, keywordsOff));
        }


        protected override void UpdateShadowIntensity(BaseSolarObject obj, Vector3D observer)
        {
            var tan = SkyCoreBase.Viewer.UniversalTan;
            // ps is the body's apparent size in pixels at its position for TimeManager's current
            // JD, as seen from the observer.
            var ps = SkyUtils.PixelSizeByRadius(InfoState.InfoScreenGap, tan, obj.Radius, Vector3D.Distance(observer, obj.GetPosition(TimeManager.Instance.JD, SkyCoreBase.NavigatorCenter)));
            double d = BaseSurface.MagicMissionDistance;
            // The shadow level rises linearly from 0.2 at one pixel to 0.5 once ps reaches
            // MagicMissionDistance; if d were 11 and ps were 6, the ratio is 0.5 and the level is
            // 0.35.
            _shadow = (float)(0.2 + 0.3 * MathEx.clamp((ps - 1.0) / (d - 1.0), 0.0, 1.0));

            // The shader gets both the shadow level and its complement.
            var shadowIntensity = new Vector2(_shadow, 1f - _shadow);

            prefabLoader.lodGameObject.transform.UpdateMaterialRecursively(x => x.SetVector("_ShadowIntensity", shadowIntensity));

        }


        protected override void UpdateColors(Color color)
        {
            prefabLoader.lodGameObject.transform.UpdateMaterialRecursively(x => x.SetColor("_Color", color));
        }

        public override void UpdateFadeColor(Color color)
        {
            prefabLoader.lodGameObject.transform.UpdateMaterialRecursively(x => x.SetColor("_FadeColor", color));
        }

        public override bool IsReady { get { return prefabLoader.IsReady; } }
    }
}
