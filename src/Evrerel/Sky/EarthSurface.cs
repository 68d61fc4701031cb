/*
 * Renders the Earth on top of NewSolidSurface, adding night-side fading by screen size, animated
 * cloud phases and lunar shadows. Init builds the shadow lookup. OnEnable and OnDisable pair the
 * subscriptions to the body's render and sort events.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class EarthSurface : NewSolidSurface
    {
        public float cloudsSpeed = 10;

        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            RegenerateShadowLut();
        }

        void OnEnable()
        {
            if (baseBody != null)
            {
                baseBody.eventMainSurfaceWillRender += OnMainSurfaceWillRender;
            }

            if (baseBody != null)
            {
                baseBody.eventTransparentSort += OnTransparentSorted;
            }
        }

        void OnDisable()
        {
            if (baseBody != null)
            {
                baseBody.eventMainSurfaceWillRender -= OnMainSurfaceWillRender;
            }

            if (baseBody != null)
            {
                baseBody.eventTransparentSort -= OnTransparentSorted;
            }
        }

        void OnMainSurfaceWillRender(BaseBody.WillRenderInfo obj)
        {
            // fade out night part when sattelite is very close to the earth
            float far = 0.45f;
            float near = 0.1f;
            // Unity's InverseLerp clamps, so fade is 0 at or below 0.1 of the screen height and 1
            // at or above 0.45.
            float fade = Mathf.InverseLerp(near, far, obj.verticalScreenSize);
            // fade2 saturates once fade reaches 0.125. A size of 0.1175 gives fade 0.05, fade2 0.4
            // and _NightColor (1.6, 0.8, 0.4, 0.05).
            float fade2 = Mathf.Clamp01(fade * 8);
            meshRenderer.sharedMaterial.SetVector("_NightColor", new Vector4(4 * fade2, 2 * fade2, 1 * fade2, fade));
        }

        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();
            Material mat = meshRenderer.sharedMaterial;
            if (FeatureAvailability.SupportHIEarth) {
                // phase cycles through 0 to 0.5. At Time.time / cloudsSpeed = 0.3, anim is (0.3,
                // 0.8, 0.4), because PingPong(1.6, 1) is 0.4.
                float phase = Mathf.Repeat(Time.time / cloudsSpeed, 1.0f / 2);
                Vector3 anim = new Vector3(phase, phase + 1.0f / 2, Mathf.PingPong((phase + 1.0f / 2) * 2, 1));
                mat.SetVector("_AnimPhase", anim);
            }

            // Moon shadows are written only when FakeSizeProgress is exactly 0; during any
            // fake-size transition they are switched off.
            if (Objects.Instance.FakeSizeProgress == 0)
            {
                WriteShadows(Objects.moon, Objects.sun, new[] { mat });
            }
            else
            {
                DisableShadows(new[] { mat });
            }
        }
    }
}
