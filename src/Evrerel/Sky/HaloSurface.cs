/*
 * Draws a glow as a single textured quad that is turned toward the camera before each render of
 * the main surface. OnEnable subscribes to the body's render and sort events, creates the material
 * and attaches a quad mesh shared by all halos. Each frame, UpdateMaterial scales the colour field
 * by opacity and by the show/hide fade. The render queue is set just below the corona's for the
 * same sort order.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.UnityLib;

namespace Evrerel.Sky
{
    public class HaloSurface : BaseSurface
    {
        public Texture texture;

        /// <summary>
        /// Static, so every halo shares one quad, built by the first instance to be enabled.
        /// </summary>
        private static Mesh planeMesh;
        private Material planesMaterial;

        public Color color;

        /// <summary>
        /// The quad spans from -Radius to Radius, so it is 4 by 4 units.
        /// </summary>
        private float Radius = 2.0f;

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

                // Below 0.015 of the screen height the ratio goes to the shader: a size of 0.003
                // gives _FakeDistance 5.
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
            // This runs before every render of the main surface, so the quad keeps facing the
            // camera.
            transform.LookAt(obj.worldCameraPosition);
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
                planesMaterial = Helper.CreateTempMaterial("Evrerel/Halo");
                // The texture is assigned only when the material is created, so later changes to
                // texture do not reach it.
                planesMaterial.SetTexture("_MainTex", texture);

                // Assign material to GameObject
                MeshRenderer mr = Helper.GetOrAddComponent<MeshRenderer>(gameObject);
                mr.sharedMaterial = planesMaterial;
            }

            if (planeMesh == null)
            {
                // Unlike the corona planes, this quad gets positions and UVs only, and no normals.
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
        }

        private void OnDestroy()
        {
            Helper.Destroy(planesMaterial);
        }

        void CreateMesh()
        {
            planeMesh = new Mesh();

            ProceduralMesh.Clear();

            Vector3 right = Radius * Vector3.right;
            Vector3 up = Radius * Vector3.up;
            Vector3 forward = Vector3.forward;

            ProceduralMesh.PushPosition(-right + up);
            ProceduralMesh.PushPosition(right + up);
            ProceduralMesh.PushPosition(-right - up);
            ProceduralMesh.PushPosition(right - up);

            ProceduralMesh.PushCoord1(new Vector2(0.0f, 1.0f));
            ProceduralMesh.PushCoord1(new Vector2(1.0f, 1.0f));
            ProceduralMesh.PushCoord1(new Vector2(0.0f, 0.0f));
            ProceduralMesh.PushCoord1(new Vector2(1.0f, 0.0f));

            ProceduralMesh.SplitQuads();
            planeMesh = ProceduralMesh.Pop();
            ProceduralMesh.Discard(true);
            planeMesh.RecalculateBounds();
        }

        protected override void Update()
        {
            base.Update();
            UpdateMaterial();
        }

        protected override void UpdateMaterial()
        {
            // The colour comes from the color field rather than mainColor.
            Color col = color;

            col *= opacity;
            // The show/hide animation advances here by the frame time and scales the colour.
            col *= alphaAnim.Update(Time.deltaTime);
            planesMaterial.SetColor("_Color", col);
            planesMaterial.SetVector("_WorldPosition", transform.position);

            Helper.SetKeywords(planesMaterial, keywordsOn, keywordsOff);
        }

        void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
        {
            // The halo sits two queue slots before the corona of the same order: order 3 gives
            // 1999 + 30 = 2029.
            int queue = 1999 + info.order * 10;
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
            // A visible, idle halo reports done at once. Otherwise it is activated and alpha fades
            // to 1 over animationTime before OnShowDone runs.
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
            // Hide only fades alpha to 0 and leaves the game object active.
            if (!gameObject.activeSelf && !alphaAnim.Processing)
            {
                OnHideDone();
                return;
            }
            alphaAnim.StartAnimation(0.0f, alphaAnim.Current, Curve.NonLinear, animationTime);
            alphaAnim.OnFinish = () => { OnHideDone(); };
        }
    }
}
