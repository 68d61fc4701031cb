/*
 * Draws a planet's ring mesh through the LOD loader. Each frame the ring is turned about its local
 * up axis to face the light, and the ring shadow texture is stretched according to the light's
 * elevation. ConfigureLoader points the loader at the tag's texture folder and at a mesh named
 * after the tag plus "Rings", and requests a Shadow texture. Show and Hide drive an alpha
 * animation that UpdateMaterial applies while it runs. Both report that visibility has changed
 * before their fade starts rather than after it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Evrerel;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class RingSurface : SolidSurface
    {
        static Func<int, Dictionary<string, LodMaterialTextureLoadParams>> bsl;
        private AnimatedFloat anim = new AnimatedFloat();
        public float animationTime = 0.35f;

        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            // Snaps the fade to fully opaque with zero duration.
            anim.StartAnimation(1f, 1f, Curve.NonLinear, 0.0f);
        }

        protected override void LoadingComplete(int lod)
        {
            base.LoadingComplete(lod);
        }

        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();
            // The light is measured in the body-aligned frame; the localRotation assigned below
            // then replaces that rotation with a pure turn about the up axis.
            transform.rotation = baseBody.bodyObject.Rotation;
            var lightposition = baseBody.bodyObject.LightPosition;
            var localLight = transform.InverseTransformPoint((Vector3)lightposition);
            // The light's bearing around the up axis, turned half a revolution; for example, a
            // light along +z gives atan2(0, 1) = 0 and so an angle of 180.
            float angle = Mathf.Atan2(localLight.x, localLight.z) * Mathf.Rad2Deg + 180;
            // The light's height over its horizontal distance, times 1.5, with a floor of 0.1. For
            // example, a light at 45 degrees elevation gives 1.5, and a light in the ring plane
            // gives 0.1.
            float scaleY = Mathf.Max(0.1f, Mathf.Abs(localLight.y) / Mathf.Sqrt(localLight.z * localLight.z + localLight.x * localLight.x) * 1.5f);
            transform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
            meshRenderer.sharedMaterial.SetTextureScale("_ShadowTex", new Vector2(1, scaleY));



            // The fade writes to the shared material, so every renderer sharing that material sees
            // it.
            if (anim.Processing)
            {
                Color c = meshRenderer.sharedMaterial.color;
                c.a *= anim.Update(Time.deltaTime);
                meshRenderer.sharedMaterial.color = c;
            }

        }

        protected override void ConfigureLoader()
        {
            lodLoader.NeededLOD = baseBody.LODNumber;
            lodLoader.MaterialLoaded = LoadingComplete;

            lodLoader.texturesPath = Path.Combine(lodLoader.texturesPath, solarObject.tag);
            // The mesh path extends the loader's existing meshPath with the tag plus "Rings".
            lodLoader.meshPath = Path.Combine(lodLoader.meshPath, solarObject.tag + "Rings");
            // The callback ignores its int argument and always asks for the single Shadow texture.
            lodLoader.materialTextureNameParams = x => new Dictionary<string, LodMaterialTextureLoadParams>
            {
                {
                    "Shadow",
                    new LodMaterialTextureLoadParams{Name =  "PlanetRings/Shadow"}
                }
            };
        }

        protected override void Show()
        {
            if (gameObject.activeSelf && !anim.Processing)
            {
                OnShowDone();
            }
            else
            {
                // Completion is reported before the fade-in starts. OnFinish is cleared so that a
                // pending hide callback cannot deactivate the object after it has been shown
                // again.
                OnShowDone();
                gameObject.SetActive(true);
                anim.StartAnimation(1, anim.Current, Curve.NonLinear, animationTime);
                anim.OnFinish = null;

                UpdateTransformation();
            }
        }

        protected override void Hide()
        {
            if (!gameObject.activeSelf && !anim.Processing)
            {
                OnHideDone();
            }
            else
            {
                if (VisibilityChangeFinished != null)
                {
                    VisibilityChangeFinished();
                }
                // Visibility change is reported above; the object itself is deactivated only when
                // the fade-out ends.
                anim.StartAnimation(0, anim.Current, Curve.NonLinear, animationTime);
                anim.OnFinish = () =>
                {
                    gameObject.SetActive(false);
                };
            }
        }
    }
}
