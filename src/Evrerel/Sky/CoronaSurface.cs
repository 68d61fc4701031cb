/*
 * Draws a star corona as a cluster of randomly rotated textured quads. Their texture is
 * regenerated every frame by rendering ringMesh with a generator material into a temporary render
 * texture. OnEnable subscribes to the body's render and sort events, creates both materials and
 * attaches the shared quad mesh. Update then calls UpdateMaterial, which renders the texture first
 * and then binds it to the planes material with colour, opacity and the fade animation. OnDisable
 * unsubscribes and releases the texture, and OnDestroy frees the materials.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.UnityLib;

namespace Evrerel.Sky
{
    public class CoronaSurface : BaseSurface
    {
        /// <summary>
        /// Passed to Helper.BeginRandomSeed in CreateMesh, so the same seed yields the same plane
        /// orientations.
        /// </summary>
        [Seed]
        public int Seed = 0;

        /// <summary>
        /// Static, so every corona shares it; it is built once, with the Seed and Radius of
        /// whichever instance is enabled first.
        /// </summary>
        private static Mesh planeMesh;
        private Material planesMaterial;

        public Mesh ringMesh;
        public Texture noiseTexture;
        public Texture maskTexture;

        /// <summary>
        /// Allocated lazily in RenderCorona and released in OnDisable.
        /// </summary>
        public RenderTexture coronaTexture;

        private Material coronaMaterial;

        /// <summary>
        /// CreateMesh overwrites this with 20 or 10, depending on SupportHIEarth, before building
        /// the planes.
        /// </summary>
        public int PlaneCount = 8;
        public float Radius = 1.0f;

        public float FadePower = 2.0f;
        public float ClipPower = 2.0f;

        AnimatedFloat alphaAnim = new AnimatedFloat();
        float animationTime = .3f;

        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            // set invisible
            alphaAnim.StartAnimation(1.0f, 0.0f, Curve.NonLinear);
        }

        void OnMainSurfaceWillRender(BaseBody.WillRenderInfo obj)
        {
            if (baseBody.bodyObject != null && baseBody.bodyObject.UseFakeDistance)
            {
                float maxSize = 15.0f / 1000.0f;

                // When the body appears smaller than 0.015 of the screen height, the shader gets
                // the ratio: a size of 0.005 gives _FakeDistance 3.
                if (obj.verticalScreenSize < maxSize)
                {
                    EnableKeyword("FAKE_DISTANCE");
                    planesMaterial.SetFloat("_FakeDistance", maxSize / obj.verticalScreenSize);
                }
                else
                {
                    DisableKeyword("FAKE_DISTANCE");
                }

                Helper.SetKeywords(planesMaterial, keywordsOn, keywordsOff);
            }
        }

        private void OnEnable()
        {
            if (baseBody != null)
            {
                baseBody.eventMainSurfaceWillRender += OnMainSurfaceWillRender;
            }

            if (baseBody != null)
            {
                baseBody.eventTransparentSort += OnTransparentSorted;
            }

            // Create material
            if (planesMaterial == null)
            {
                planesMaterial = Helper.CreateTempMaterial("Evrerel/CoronaPlanes");
            }

            // The renderer draws with planesMaterial; coronaMaterial is only used for the
            // off-screen pass in RenderCorona.
            if (coronaMaterial == null)
            {
                coronaMaterial = Helper.CreateTempMaterial("Evrerel/CoronaGenerator");
                coronaMaterial.SetTexture("_MainTex", noiseTexture);
                coronaMaterial.SetTexture("_MaskTex", maskTexture);

                // Assign material to GameObject
                MeshRenderer mr = Helper.GetOrAddComponent<MeshRenderer>(gameObject);
                mr.sharedMaterial = planesMaterial;
            }

            if (planeMesh == null)
            {
                CreateMesh();
            }

            MeshFilter mf = Helper.GetOrAddComponent<MeshFilter>(gameObject);
            mf.sharedMesh = planeMesh;

            UpdateMaterial();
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

            if (coronaTexture != null)
			{
				// Clearing the field makes RenderCorona allocate a fresh texture after the next
				// enable.
				RenderTexture.ReleaseTemporary(coronaTexture);
				coronaTexture = null;
			}
        }

        private void OnDestroy()
        {
            Helper.Destroy(coronaMaterial);
            Helper.Destroy(planesMaterial);
        }

        void CreateMesh()
        {
            if (FeatureAvailability.SupportHIEarth) {
                PlaneCount = 20;
            } else {
                PlaneCount = 10;
            }
            planeMesh = new Mesh();

            ProceduralMesh.Clear();

            Helper.BeginRandomSeed(Seed);

            // Each plane is a quad of side 2 * Radius centred on the origin, turned by a uniformly
            // random rotation, with one normal for all four corners.
            for (int i = 0; i < PlaneCount; i++)
            {
                var rotation = Random.rotationUniform;
                Vector3 right = rotation * (Radius * Vector3.right);
                Vector3 up = rotation * (Radius * Vector3.up);
                Vector3 forward = rotation * Vector3.forward;

                ProceduralMesh.PushPosition(-right + up);
                ProceduralMesh.PushPosition(right + up);
                ProceduralMesh.PushPosition(-right - up);
                ProceduralMesh.PushPosition(right - up);

                ProceduralMesh.PushNormal(forward);
                ProceduralMesh.PushNormal(forward);
                ProceduralMesh.PushNormal(forward);
                ProceduralMesh.PushNormal(forward);

                ProceduralMesh.PushCoord1(new Vector2(0.0f, 1.0f));
                ProceduralMesh.PushCoord1(new Vector2(1.0f, 1.0f));
                ProceduralMesh.PushCoord1(new Vector2(0.0f, 0.0f));
                ProceduralMesh.PushCoord1(new Vector2(1.0f, 0.0f));
            }

            ProceduralMesh.SplitQuads();
            planeMesh = ProceduralMesh.Pop();
            ProceduralMesh.Discard(true);
            planeMesh.RecalculateBounds();
        }

        void RenderCorona()
        {
            coronaMaterial.color = mainColor;

            // The active target is restored at the end, so the off-screen pass leaves the current
            // render target unchanged.
            RenderTexture savedTarget = RenderTexture.active;

            int resultCount = FeatureAvailability.StarCoronaResolution;

            if (coronaTexture == null)
            {
                // Half-float colour is used only at 512 or more pixels per side and when the
                // format is supported. Since the texture is created once, later resolution changes
                // apply only after OnDisable releases it.
                if (resultCount >= 512 && Utils.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf))
                {
                    coronaTexture = RenderTexture.GetTemporary(resultCount, resultCount, 0, RenderTextureFormat.ARGBHalf);
                }
                else
                {
                    coronaTexture = RenderTexture.GetTemporary(resultCount, resultCount, 0, RenderTextureFormat.Default);
                }
            }

            RenderTexture.active = coronaTexture;
            coronaMaterial.SetPass(0);
            GL.PushMatrix();
            {
                GL.LoadIdentity();
                GL.LoadOrtho();
                GL.Clear(false, true, Color.clear);

                // In the orthographic 0 to 1 space, scaling by 0.5 and moving to (0.5, 0.5) maps a
                // mesh spanning -1 to 1 onto the whole texture.
                Graphics.DrawMeshNow(ringMesh, Matrix4x4.TRS(new Vector3(0.5f, 0.5f, 0), Quaternion.identity, new Vector3(0.5f, 0.5f, 0.5f)));
            }
            GL.PopMatrix();
            RenderTexture.active = savedTarget;
        }

        protected override void Update()
        {
            base.Update();
            UpdateMaterial();
        }

        protected override void UpdateMaterial()
        {
            // Rendering comes first, so the texture bound below is the one made this frame.
            RenderCorona();
            Color col = mainColor;

            col *= opacity;
            // The colour is scaled by the show/hide animation value, which advances by the frame
            // time.
            col *= alphaAnim.Update(Time.deltaTime);
            planesMaterial.SetTexture("_MainTex", coronaTexture);
            planesMaterial.SetColor("_Color", col);
            planesMaterial.SetVector("_WorldPosition", transform.position);
            planesMaterial.SetFloat("_FadePower", FadePower);
            planesMaterial.SetFloat("_ClipPower", ClipPower);

            Helper.SetKeywords(planesMaterial, keywordsOn, keywordsOff);
        }

        void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
        {
            // Orders step by 10 queue slots: order 3 gives 2031, two slots after the halo's 2029
            // for the same order.
            int queue = 2001 + info.order * 10;
            planesMaterial.renderQueue = queue;
        }

        public override bool IsReady => true;

        protected override void UpdateTransformation()
        {
        }

        public override void UpdateFadeColor(Color color)
        {
            planesMaterial.SetColor("_FadeColor", color);
        }

        protected override void Show()
        {
            // An already visible, idle corona reports done at once. Otherwise alpha fades from its
            // current value to 1 over animationTime, and OnShowDone runs when the fade finishes.
            if (gameObject.activeSelf && !alphaAnim.Processing)
            {
                OnShowDone();
                return;
            }
            gameObject.SetActive(true);
            alphaAnim.StartAnimation(1.0f, alphaAnim.Current, Curve.NonLinear, animationTime);
            alphaAnim.OnFinish = () => { OnShowDone(); };
        }

        protected override void Hide()
        {
            if (!gameObject.activeSelf && !alphaAnim.Processing)
            {
                OnHideDone();
                return;
            }
            // Hide only fades alpha to 0; it does not deactivate the game object here.
            alphaAnim.StartAnimation(0.0f, alphaAnim.Current, Curve.NonLinear, animationTime);
            alphaAnim.OnFinish = () => { OnHideDone(); };
        }
    }
}
