/*
 * Solid surface shaded through gradient lookup textures and rim parameters, and able to receive
 * one body's shadow. LoadingComplete pushes the lighting LUT and rim settings into the shared
 * material, then raises the body's loading event. UpdateMaterial keeps _Color faded by opacity.
 * WriteShadows derives umbra and penumbra geometry from a light body and a shadowing body.
 * OnWillRenderObject reports camera distance and apparent size through the body's will-render
 * event.
 */
using UnityEngine;

namespace Evrerel.Sky
{
    public class NewSolidSurface : SolidSurface
    {
        public Color RimColor;
        public float Power = 3f;
        public float Density = 10f;
        public Gradient lightingColor = new Gradient();
        public Gradient shadowColor = new Gradient();
        Texture2D shadowLut;
        Texture2D lightingLut;

        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            RegenerateLightingLut();
        }

        /// <summary>
        /// A single instance is refilled and reused on each render callback.
        /// </summary>
        BaseBody.WillRenderInfo info = new BaseBody.WillRenderInfo();

        protected override void LoadingComplete(int lod)
        {
            base.LoadingComplete(lod);

            var mat = meshRenderer.sharedMaterial;

            mat.SetTexture("_LightingLut", lightingLut);

            mat.SetFloat("_Power", Power);
            mat.SetFloat("_Density", Density);
            mat.SetColor("_RimColor", RimColor);

            // Raised after the material is configured, so listeners see the final settings.
            baseBody.RaiseMainSurfaceLoadingComplete(lod, this);
        }

        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();

            var mat = meshRenderer.sharedMaterial;

            Color c = mainColor;
            c.a = c.a * this.opacity;

            mat.SetColor("_Color", c);
        }

        protected void RegenerateLightingLut()
        {
            // Recreates the texture only when it is missing or not 1x64. Otherwise the pixels are
            // rewritten in place.
            if (lightingLut == null || lightingLut.width != 1 || lightingLut.height != 64)
            {
                Helper.Destroy(lightingLut);

                lightingLut = Helper.CreateTempTexture2D(1, 64, TextureFormat.ARGB32, false, false, true);
            }

            for (int i = 0; i < lightingLut.height; i++)
            {
                // Samples the gradient at i/64, so the values run from 0 to 63/64.
                float v = (float)i / lightingLut.height;

                lightingLut.SetPixel(0, i, lightingColor.Evaluate(v));
            }

            lightingLut.wrapMode = TextureWrapMode.Clamp;
            lightingLut.Apply();
        }

        protected void RegenerateShadowLut()
        {
            if (shadowLut == null || shadowLut.width != 1 || shadowLut.height != 64)
            {
                Helper.Destroy(shadowLut);

                shadowLut = Helper.CreateTempTexture2D(1, 64, TextureFormat.ARGB32, false, false, true);
            }

            for (int i = 0; i < shadowLut.height; i++)
            {
                float v = (float)i / shadowLut.height;
                Color c = shadowColor.Evaluate(v);
                shadowLut.SetPixel(0, i, c);
            }
            // The last texel is forced to white, overriding the gradient there.
            shadowLut.SetPixel(0, shadowLut.height - 1, Color.white);

            shadowLut.wrapMode = TextureWrapMode.Clamp;
            shadowLut.Apply();
        }

        public void WriteShadows(SolarObject shadowObject, SolarObject lightObject, params Material[] materials)
        {
            float lightRadius = (float)lightObject.baseObject.Radius;
            float localRadius = (float)baseBody.bodyObject.Radius;
            Vector3 localSurfacePoint = (Vector3)baseBody.bodyObject.Position;
            Vector3 sunPoint = (Vector3)lightObject.position;
            float shadowRadius = (float)shadowObject.baseObject.Radius;
            Vector3 shadowPos = (Vector3)shadowObject.position;
            float shadowDistance = Vector3.Distance(sunPoint, shadowPos);
            float localShadowDistance = Vector3.Distance(localSurfacePoint, shadowPos);
            float localUmbra = shadowRadius;

            // Angle from the difference between the light and shadow radii over their distance.
            float gamma = Mathf.Asin((lightRadius - shadowRadius) / shadowDistance);

            if (gamma != 0)
            {
                // When gamma is 0, the umbra stays at the shadowing body's radius.
                float u = shadowRadius / gamma;
                localUmbra = Mathf.Abs(u - (localShadowDistance - localRadius)) * Mathf.Tan(gamma);
            }

            // Unit vector from the light toward the shadowing body.
            Vector3 dirToSun = (shadowPos - sunPoint) / shadowDistance;

            // Lies on the line toward the light at fraction Rs/(Rl+Rs). For example, radii 10 and
            // 1 put it 1/11 of the way.
            Vector3 umbraCenter = shadowPos + (sunPoint - shadowPos) * shadowRadius / (lightRadius + shadowRadius);
            float sigma = Mathf.Asin(shadowRadius / Vector3.Distance(umbraCenter, shadowPos));
            float localShadowSize = shadowRadius + localShadowDistance * Mathf.Tan(sigma);

            float localProjection = Mathf.Cos(sigma) * Vector3.Distance(umbraCenter, localSurfacePoint);
            Vector3 shadowPoint = umbraCenter + dirToSun * localProjection;

            // The shadow is written only when the shadowing body is closer to the light than this
            // body. Otherwise the keyword is turned off.
            if (shadowDistance < Vector3.Distance(sunPoint, localSurfacePoint))
            {
                string shadowIndex = "_Shadow1";

                for (int i = 0; i < materials.Length; i++)
                {
                    Material mat = materials[i];

                    // Null entries in the array are skipped.
                    if (mat == null)
                        continue;

                    mat.SetTexture(shadowIndex + "Texture", shadowLut);

            		mat.SetVector(shadowIndex + "SP", shadowPoint);
            		mat.SetVector(shadowIndex + "SPNormal", (-dirToSun));
            		mat.SetFloat(shadowIndex + "SPDistance", localProjection);
            		mat.SetFloat(shadowIndex + "ShadowSize", localShadowSize);
            		mat.SetFloat(shadowIndex + "PenumbraSize", localShadowSize - localUmbra);
            		// Multipliers of 0.5 over the umbra radius and over the penumbra width.
            		mat.SetFloat(shadowIndex + "UmbraK", 0.5f / localUmbra);
                    mat.SetFloat(shadowIndex + "PenumbraK", 0.5f / (localShadowSize - localUmbra));

                    mat.SetVector("_ShadowSRPos", localSurfacePoint);
                    mat.EnableKeyword("SHADOW_1");
                }
            }
            else
            {
                for (int i = 0; i < materials.Length; i++)
                {
                    Material mat = materials[i];

                    if (mat == null)
                        continue;

                    mat.DisableKeyword("SHADOW_1");
                }
            }
        }

        public void DisableShadows(params Material[] materials)
        {
            for (int i = 0; i < materials.Length; i++)
            {
                Material mat = materials[i];

                if (mat == null)
                    continue;

                mat.DisableKeyword("SHADOW_1");
            }
        }

        protected virtual void OnWillRenderObject()
        {
            var currCam = Camera.current;

            if (currCam == null || solarObject == null)
                return;

            // Measured in local units, so the distance accounts for this transform's scale.
            var localCameraPosition = transform.InverseTransformPoint(currCam.transform.position);
            // arctg fov/2 == tan fov/2
            float d = localCameraPosition.magnitude;
            float t = Mathf.Tan(currCam.fieldOfView / 2f * Mathf.Deg2Rad);
            float p = 1f / d;
            // Vertical apparent size 1/(d·tan(fov/2)). For example, d = 10 at a 60° field of view
            // gives about 0.173.
            float vscreenSize = p / t;

            info.cameraId = currCam.GetInstanceID();
            info.localCameraPosition = localCameraPosition;
            info.worldCameraPosition = currCam.transform.position;
            info.localDistance = d;
            info.cameraTan = t;
            info.verticalScreenSize = vscreenSize;
            baseBody.RaiseMainSurfaceWillRender(info);
        }
    }
}
