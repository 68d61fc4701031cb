/*
 * Shows a ProManager effect, loaded from a prefab, around a body. It fades the effect with the
 * body's on-screen size and animates its alpha on show and hide. LoadingComplete parents the
 * loaded object under this transform, caches its ProManager and sets the item scale; every later
 * use of pro depends on that having run. On each main-surface render event a distance fade and an
 * active flag are computed, and Update applies that flag and the animated colour. Transparent-sort
 * events set the effect material's render queue.
 */
using UnityEngine;

using Evrerel.MathLib;
using Evrerel;
namespace Evrerel.Sky
{
    public class ProminencesSurface : BaseSurface
    {

        /// <summary>
        /// Added to the base queue of 2000 ahead of the sort order, so this surface can be shifted
        /// relative to others with the same order.
        /// </summary>
        public int RenderQueueOffset;
        /// <summary>
        /// Animated multiplier on mainColor. It advances only inside UpdateMaterial, which Update
        /// calls only once the loader is ready.
        /// </summary>
        private AnimatedFloat alphaAnim = new AnimatedFloat();
        private ProManager pro;
        /// <summary>
        /// Duration of the show and hide fades, in the same units as the Time.deltaTime fed to the
        /// animation.
        /// </summary>
        private float animationTime = 0.3f;

        public PrefabResourceLoaderObject prefabLoader;

        protected override void ConfigureLoader()
        {
            prefabLoader.LoadingComplete = LoadingComplete;
        }

        protected void LoadingComplete(int lod)
        {
            prefabLoader.lodGameObject.transform.parent = transform;
            prefabLoader.lodGameObject.SetLayerRecursively(gameObject.layer);
            pro = prefabLoader.lodGameObject.GetComponent<ProManager>();
            pro.ItemsScale = 0.1f;
            UpdateTransformation();
            UpdateMaterial();
        }

        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            // Snaps the fade to fully opaque with zero duration, so the effect shows at full
            // strength until a Hide runs.
            alphaAnim.StartAnimation(1.0f, 1.0f, Curve.NonLinear, 0.0f);


        }
        private void OnEnable()
        {
            // baseBody is null until Init, so if the component is enabled before Init, nothing
            // subscribes here until it is enabled again.
            if (baseBody != null)
            {
                baseBody.eventMainSurfaceWillRender += OnMainSurfaceWillRender;
            }
            if (baseBody != null)
            {
                baseBody.eventTransparentSort += OnTransparentSorted;
            }

        }

        private void OnDisable()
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
        /// <summary>
        /// Written by the render event and read by Update; it stays false until the first render
        /// event after loading.
        /// </summary>
        bool prominenceShouldBeActive;
        private void OnMainSurfaceWillRender(BaseBody.WillRenderInfo obj)
        {
            if (!prefabLoader.IsReady) return;
            float arg = 0.45f;
            double window = 0.1f;
            // Maps a vertical screen size between 0.1 and 0.45 onto 0 to 1. For example, a size of
            // 0.275 gives 0.5, and any size at or below 0.1 gives 0, which clears
            // prominenceShouldBeActive.
            var alpha = Mathf.InverseLerp((float)window, arg, obj.verticalScreenSize);
            prominenceShouldBeActive = !alpha.Zero();
            pro.material.SetFloat("_DistanceFade", alpha);
        }

        protected override void Update()
        {
            base.Update();
            if (prefabLoader.IsReady)
            {
                // SetActive is called only when the state actually changes.
                if (pro.gameObject.activeSelf != prominenceShouldBeActive)
                {
                    pro.gameObject.SetActive(prominenceShouldBeActive);
                }
                UpdateMaterial();
            }

        }

        public override void LoadResources()
        {
            prefabLoader.LoadResources();
        }

        public override void UnloadResources()
        {
            prefabLoader.UnloadResources();
        }


        protected override void UpdateTransformation()
        {
        }


        public override void UpdateFadeColor(Color color)
        {
            pro.material.SetColor("_FadeColor", color);
        }

        protected override void UpdateMaterial()
        {

            Color c = mainColor;
            // Multiplying the whole Color scales the RGB channels as well as alpha.
            c *= alphaAnim.Update(Time.deltaTime);

            pro.color = c;
            pro.material.SetKeywords(keywordsOn, keywordsOff);
        }

        private void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
        {
            if (pro != null)
            {
                // For example, order 3 with an offset of 5 gives queue 2035.
                var q = 2000 + RenderQueueOffset + info.order * 10;
                pro.material.renderQueue = q;

            }
        }

        public override bool IsReady
        {
            get
            {
                return prefabLoader.IsReady;
            }
        }

        protected override void Show()
        {
            // Already visible with no fade running, so completion is reported at once.
            if (gameObject.activeSelf && !alphaAnim.Processing)
            {
                OnShowDone();
            }
            else
            {
                gameObject.SetActive(true);
                // Fades up from the current alpha, so an interrupted hide reverses from where it
                // stopped.
                alphaAnim.StartAnimation(1, alphaAnim.Current, Curve.NonLinear, animationTime);
                alphaAnim.OnFinish = () =>
                {
                    OnShowDone();
                };
            }
        }



        protected override void Hide()
        {
            if (!gameObject.activeSelf && !alphaAnim.Processing)
            {
                OnHideDone();
            }
            else
            {
                // The object stays active here; OnHideDone is called only when the fade-out
                // finishes.
                alphaAnim.StartAnimation(0, alphaAnim.Current, Curve.NonLinear, animationTime);
                alphaAnim.OnFinish = OnHideDone;
            }
        }


    }
}
