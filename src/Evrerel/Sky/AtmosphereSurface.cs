/*
 * Renders a body's atmosphere with two materials: an outer shell drawn on this object, and an
 * inner material added to the main surface's renderer once that surface finishes loading. Init
 * bakes two 64-pixel lookup textures from the gradients, creates both materials and subscribes to
 * the loading event; OnEnable subscribes to the per-render and transparent-sort events. Before
 * each main-surface render, OnMainSurfaceWillRender uses the camera distance and screen size to
 * set fades, keywords and scattering constants, and records whether the outer shell should be
 * visible. Update then reapplies colors, light direction and keywords to both materials and
 * switches the outer renderer to match that flag.
 */
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.Sky
{
    public class AtmosphereSurface : BaseSurface
    {
        public float MiddlePower = 0;

        [Range(0.0f, 1.0f)]
        public float Fog = 0;

        private Material innerMaterial;
        private Material outerMaterial;

        private Texture2D atmosphereLut;
        private Texture2D lightingLut;
        private Vector3 lightDir;

        #region Static stuff
        public Color Color = Color.white;
        public float Brightness = 1.0f;

        #region Lighting
        public Gradient LightingBrightness = new Gradient();
        public Gradient LightingColor = new Gradient();

        [Range(0, 5)]
        public float MieSharpness = 2;

        [Range(0.0f, 10)]
        public float MieStrength = 1.0f;

        [Range(0, 10)]
        public float RayleighStrength = 0.1f;
        #endregion

        #region Atmosphere
        [Range(0, 1)]
        public float MiddleRatio = 0.5f;
        public float OuterPower = 3.0f;
        public float OuterMeshRadius = 1.0f;
        public float InnerMeshRadius = 1.0f;
        public Gradient DensityColor = new Gradient();
        public float DensityScale = 1.0f;
        public float Height = 0.1f;
        #endregion
        #endregion

        #region Inner variables
        public Color waveLength = new Color(0.650f, 0.570f, 0.475f, 1.0f);
        public float ESun = 15.0f;
        public float Kr = 0.0025f;
        public float Km = 0.0015f;
        public float rayleighScaleDepth = 0.25f;
        #endregion

        #region Calculated stuff
        /// <summary>
        /// With InnerMeshRadius 1, Height 0.1 and MiddleRatio 0.5, OuterRadius is 1.1, MiddleHeight
        /// is 0.05 and MiddleRadius is 1.05.
        /// </summary>
        public float OuterRadius { get { return InnerMeshRadius + Height; } }
        public float MiddleHeight { get { return MiddleRatio * Height; } }
        public float MiddleRadius { get { return InnerMeshRadius + MiddleRatio * Height; } }

        #endregion

        MeshRenderer outerRenderer;
        MeshRenderer innerRenderer;

        MeshFilter outerMeshFilter;
        MeshFilter innerMeshFilter;

        /// <summary>
        /// Returns the reciprocal of f raised to the power p. With waveLength red 0.65 and p 4,
        /// this is 1 / 0.1785 ≈ 5.60.
        /// </summary>
        private float pow(float f, int p)
        {
            return 1.0f / Mathf.Pow(f, p);
        }

        #region Base Implementation

        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            // The inner material and IsReady both depend on this event having fired.
            bb.eventMainSurfaceLoadingComplete += OnMainSurfaceLoadingComplete;

            // Scales the outer shell to 1.03 times its parent's scale.
            transform.localScale = new Vector3(1.03f, 1.03f, 1.03f);
            {
                lightingLut = Helper.CreateTempTexture2D(1, 64, TextureFormat.ARGB32, false, false, true);
                for (int i = 0; i < lightingLut.height; i++)
                {
                    // Row i samples its gradient at i / 64, so t runs from 0 to 63/64 and never
                    // reaches exactly 1. Clamp wrapping keeps lookups at the ends from wrapping
                    // around.
                    float t = i / (float)lightingLut.height;

                    Color brightness = LightingBrightness.Evaluate(t);
                    Color color = LightingColor.Evaluate(t);

                    Color final = brightness * color;
                    // The alpha channel holds the grayscale brightness of the tinted color.
                    final.a = final.grayscale;

                    lightingLut.SetPixel(0, i, final);
                }
                lightingLut.wrapMode = TextureWrapMode.Clamp;
                lightingLut.Apply();
            }
            {
                atmosphereLut = Helper.CreateTempTexture2D(1, 64, TextureFormat.ARGB32, false, false, true);
                for (int i = 0; i < atmosphereLut.height; i++)
                {
                    float t = i / (float)atmosphereLut.height;

                    atmosphereLut.SetPixel(0, i, DensityColor.Evaluate(t));
                }

                atmosphereLut.wrapMode = TextureWrapMode.Clamp;
                atmosphereLut.Apply();
            }

            // Materials
            {
                innerMaterial = Helper.CreateTempMaterial("Evrerel/AtmosphereInner");
                outerMaterial = Helper.CreateTempMaterial("Evrerel/AtmosphereOuter");

                outerMaterial.SetTexture("_AtmosphereLut", atmosphereLut);
                outerMaterial.SetTexture("_LightingLut", lightingLut);
                outerMaterial.SetFloat("_AtmosphereScale", DensityScale);

                outerRenderer = GetComponent<MeshRenderer>();
                outerMeshFilter = GetComponent<MeshFilter>();

                // Only the outer material is assigned here; the inner one is attached to the main
                // surface in OnMainSurfaceLoadingComplete.
                outerRenderer.material = outerMaterial;

                innerMaterial.SetColor("_InvWaveLength", new Color(pow(waveLength[0], 4), pow(waveLength[1], 4), pow(waveLength[2], 4), 1));

                // With the defaults, krESun = 0.0025 × 15 = 0.0375 and kr4PI = 0.0025 × 4π ≈
                // 0.0314. OnMainSurfaceWillRender rewrites the same values on every render, so
                // inspector changes take effect there.
                float krESun = Kr * ESun;
                float kmESun = Km * ESun;
                float kr4PI = Kr * 4.0f * Mathf.PI;
                float km4PI = Km * 4.0f * Mathf.PI;

                innerMaterial.SetFloat("_KrESun", krESun);
                innerMaterial.SetFloat("_KmESun", kmESun);
                innerMaterial.SetFloat("_Kr4PI", kr4PI);
                innerMaterial.SetFloat("_Km4PI", km4PI);
                innerMaterial.SetFloat("_ScaleDepth", rayleighScaleDepth);
                
                // Runs once now so both materials already have light and color values before the
                // first Update.
                UpdateMaterial();
            }
        }

        void OnEnable()
        {
            // Subscriptions happen only if baseBody is already set. An enable that runs before
            // Init therefore gets no render or sort callbacks until the next enable.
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

        void OnMainSurfaceLoadingComplete(int lod, BaseSurface surface)
        {
            var surfaceRenderer = surface.gameObject.GetComponent<MeshRenderer>();
            // The main surface's mesh filter is kept so that OnMainSurfaceWillRender can copy its
            // mesh into the outer shell, and so that IsReady turns true.
            innerMeshFilter = surface.gameObject.GetComponent<MeshFilter>();
            
            Helper.AddMaterial(surfaceRenderer, innerMaterial);
        }

        #endregion

        /// <summary>
        /// Blends MiddlePower toward OuterPower by altitude. Wherever the LightingBrightness alpha
        /// at the camera's light angle is low, the altitude is pushed up by its remaining distance
        /// to 1. For altitude 0.4, an alpha of 0 gives 0.4 + 0.6 = 1 and returns OuterPower, while
        /// an alpha of 1 leaves 0.4. lightDir comes from the last UpdateMaterial call.
        /// </summary>
        float CalculateOuterPower(Vector3 cameraPosition, float clampedAltitude)
        {
            // Calculate the original position
            Vector3 position = (cameraPosition - transform.position).normalized;

            // Calculate how high we've come above the atmosphere
            float extra = 1.0f - clampedAltitude;

            // Check how much the camera is seeing the dark side
            float light = Vector3.Dot(lightDir, position);

            // Determine the visibility
            Color vis = LightingBrightness.Evaluate(light * 0.5f + 0.5f);

            // Mix the extra power into the clampedAltitude
            clampedAltitude += (1.0f - vis.a) * extra;

            // Calculate the power
            return Mathf.Lerp(MiddlePower, OuterPower, clampedAltitude);
        }

        protected override void Update()
        {
            UpdateMaterial();

            // OnMainSurfaceWillRender writes outerRendererShouldBeActive, so the renderer state
            // follows the most recent render callback.
            if (outerRenderer.enabled != outerRendererShouldBeActive)
            {
                outerRenderer.enabled = outerRendererShouldBeActive;
            }
        }

        protected override void UpdateMaterial()
        {
            // vertexRescale maps OuterRadius onto OuterMeshRadius; for example, OuterMeshRadius 1
            // and OuterRadius 1.1 give about 0.909, which is folded into the world-to-local
            // matrix. The color's alpha is mainColor.a times opacity.
            float vertexRescale = Helper.Divide(OuterMeshRadius, OuterRadius);
            Matrix4x4 worldToLocal = Helper.Scaling(vertexRescale) * transform.worldToLocalMatrix;
            Color color = Helper.Brighten(Color, Brightness);
            color.a = mainColor.a * opacity;

            Vector3 lightPosition = (Vector3)baseBody.bodyObject.LightPosition;
            lightDir = (Vector3)baseBody.bodyObject.LightDirection;
            Vector3 localLightDir = transform.InverseTransformDirection(lightDir);

            outerMaterial.SetVector("_LightDir", localLightDir);
            outerMaterial.SetVector("_LightPosition", lightPosition);
            outerMaterial.SetColor("_Color", color);
            outerMaterial.SetMatrix("_WorldToLocal", worldToLocal);
            Helper.WriteMie(MieSharpness, MieStrength, outerMaterial);
            Helper.WriteRayleigh(RayleighStrength, outerMaterial);

            innerMaterial.SetVector("_LightDir", localLightDir);
            innerMaterial.SetColor("_Color", color);

            // The keywords collected by EnableKeyword and DisableKeyword reach both materials
            // here.
            Helper.SetKeywords(outerMaterial, keywordsOn, keywordsOff);
            Helper.SetKeywords(innerMaterial, keywordsOn, keywordsOff);
        }

        public override void UpdateFadeColor(Color color)
        {
            outerMaterial.SetColor("_FadeColor", color);
            innerMaterial.SetColor("_FadeColor", color);
        }

        private void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
        {
            // Each sort order reserves 10 queue slots starting at 2000, and the inner material
            // sits 2 above the outer one; for example, order 3 gives 2030 for the outer material
            // and 2032 for the inner one.
            innerMaterial.renderQueue = 2002 + info.order * 10;
            outerMaterial.renderQueue = 2000 + info.order * 10;
        }

        /// <summary>
        /// Below 0.2 gives 0, below 0.3 gives 1, below 0.5 gives 2, and 0.5 or more gives 3.
        /// </summary>
        int GetLODByVerticalScreenSize(float ss)
        {
            if (ss < 0.2)
            {
                return 0;
            }
            else if (ss < 0.3)
            {
                return 1;
            }
            else if (ss < 0.5)
            {
                return 2;
            }

            return 3;
        }

        bool outerRendererShouldBeActive;

        private void OnMainSurfaceWillRender(BaseBody.WillRenderInfo obj)
        {
            // The camera's clamped 0..1 position between MiddleRadius and OuterRadius. With radii
            // 1.05 and 1.1, a local distance of 1.075 gives 0.5.
            float normalizedAltitude = Mathf.InverseLerp(MiddleRadius, OuterRadius, obj.localDistance);

            float a = 0, b = 0;

            float innerRadius = Helper.Divide(InnerMeshRadius, OuterRadius);
            float w = Helper.Divide(obj.localDistance, OuterRadius);
            float fadeEnd = 0.45f;
            float fadeStart = 0.1f;
            // Fade ramps from 0 at a vertical screen size of 0.1 to 1 at 0.45. At or below 0.1 it
            // is zero, and the next Update disables the outer renderer.
            float fade = Mathf.InverseLerp(fadeStart, fadeEnd, obj.verticalScreenSize);
            outerMaterial.SetFloat("_DistanceFade", fade);
            outerRendererShouldBeActive = !Helper.Zero(fade);
            float f = 1.0f - Fog;
            Helper.CalculateAtmosphereThicknessAtHorizon(innerRadius, 1.0f, w, out a, out b);
            
            // w is the camera distance in units of OuterRadius, so w above 1 means the camera is
            // outside the shell. The keyword reaches the outer material right away and the inner
            // one on the next UpdateMaterial.
            if (w > 1.0f)
            {
                EnableKeyword("SGT_A");
            }
            else
            {
                DisableKeyword("SGT_A");
            }

            Helper.SetKeywords(outerMaterial, keywordsOn, keywordsOff);
            
            // b from the horizon calculation is scaled by 1 - Fog, so a higher Fog shrinks the
            // product and raises the reciprocal.
            outerMaterial.SetFloat("_HorizonLengthRecip", Helper.Reciprocal(b * f));
            outerMaterial.SetFloat("_Power", CalculateOuterPower(obj.worldCameraPosition, normalizedAltitude));

            // Until the main surface has loaded, the shell keeps its own mesh and the inner
            // scattering values are not refreshed. After that, the shell reuses the main surface's
            // mesh, drawn with this object's transform.
            if (innerMeshFilter != null)
            {
                outerMeshFilter.sharedMesh = innerMeshFilter.sharedMesh;
                // outerFactor is 1 / Height, so Height 0.1 gives 10, and with rayleighScaleDepth
                // 0.25, scaleOverScaleDepth is 40. The camera position and its squared length are
                // in the main surface's local space.
                float outerFactor = 1f / (OuterRadius - InnerMeshRadius);
                float scaleOverScaleDepth = outerFactor / rayleighScaleDepth;
                Vector3 localCamPos = innerMeshFilter.transform.InverseTransformPoint(obj.worldCameraPosition);
                float cameraHeight2 = localCamPos.sqrMagnitude;

                innerMaterial.SetFloat("_OuterRadius", OuterRadius);
                innerMaterial.SetFloat("_OuterRadius2", OuterRadius * OuterRadius);
                innerMaterial.SetFloat("_InnerRadius", InnerMeshRadius);
                innerMaterial.SetFloat("_Scale", outerFactor);
                innerMaterial.SetFloat("_ScaleOverScaleDepth", scaleOverScaleDepth);
                innerMaterial.SetFloat("_ScaleRadius", innerMeshFilter.transform.lossyScale.x);
                innerMaterial.SetVector("_CameraPos", localCamPos);
                innerMaterial.SetFloat("_CameraHeight2", cameraHeight2);

                float krESun = Kr * ESun;
                float kmESun = Km * ESun;
                float kr4PI = Kr * 4.0f * Mathf.PI;
                float km4PI = Km * 4.0f * Mathf.PI;

                innerMaterial.SetColor("_InvWaveLength", new Color(pow(waveLength[0], 4), pow(waveLength[1], 4), pow(waveLength[2], 4), 1));
                innerMaterial.SetFloat("_KrESun", krESun);
                innerMaterial.SetFloat("_KmESun", kmESun);
                innerMaterial.SetFloat("_Kr4PI", kr4PI);
                innerMaterial.SetFloat("_Km4PI", km4PI);
                innerMaterial.SetFloat("_ScaleDepth", rayleighScaleDepth); 
            }
        }

		/// <summary>
		/// Both transformation overrides are empty, so BaseSurface's mvp1 write never reaches this
		/// surface's materials.
		/// </summary>
		public override void UpdateTransformation (Matrix4x4 mvp1)
		{

		}

		protected override void UpdateTransformation ()
		{

		}

		public override bool IsReady {
			// True once OnMainSurfaceLoadingComplete has stored the main surface's mesh filter.
			get { return innerMeshFilter != null;}
		}
    }
}
