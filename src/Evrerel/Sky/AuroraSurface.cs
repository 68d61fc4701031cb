/*
 * Fades and sorts an aurora prefab that a PrefabResourceLoaderObject loads. Init calls
 * ConfigureLoader, which hooks LoadingComplete; that handler parents the loaded object under this
 * surface and copies its layer. Show and Hide animate alphaAnim, and each Update writes
 * mainColor.a times that alpha into every material's _Opacity. The main-surface render callback
 * also writes _Opacity from a screen-size fade and decides whether the loaded object stays active,
 * and Update then applies that decision.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	public class AuroraSurface : BaseSurface
	{
		public PrefabResourceLoaderObject prefabLoader;

		public override void Init (BaseBody baseBody)
		{
			base.Init (baseBody);
            // Target and start are both 1.0, so opacity holds at full until Show or Hide starts
            // another animation.
            alphaAnim.StartAnimation(1.0f, 1.0f, Curve.NonLinear, 0f);
        }

        void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
        {
            if (prefabLoader.IsReady)
            {
                // Queues start at 3003 and step by 10 per sort order, so order 2 gives 3023;
                // nothing happens until the prefab is loaded.
                prefabLoader.lodGameObject.transform.UpdateMaterialRecursively(x => x.renderQueue = 3003 + info.order * 10);
            }
        }

        protected override void ConfigureLoader ()
		{
			prefabLoader.LoadingComplete = LoadingComplete;
		}

		protected void LoadingComplete(int lod)
		{
			prefabLoader.lodGameObject.transform.parent = transform;
			// Sets the layer on every child, so the loaded prefab renders on the same layer as
			// this surface.
			prefabLoader.lodGameObject.SetLayerRecursively(gameObject.layer);
			UpdateTransformation();
            UpdateMaterial();
        }

        bool lodGameObjectShouldBeActive;
        AnimatedFloat alphaAnim = new AnimatedFloat();
        float animationTime = 0.3f;

        #region Base Implementation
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

        private void OnMainSurfaceWillRender(BaseBody.WillRenderInfo obj)
        {
            if (!prefabLoader.IsReady) return;

            float fadeEnd = 0.45f;
            float fadeStart = 0.1f;
            // Fade is 0 at a vertical screen size of 0.1 and 1 at 0.45; at zero, the next Update
            // deactivates the loaded object.
            float fade = Mathf.InverseLerp(fadeStart, fadeEnd, obj.verticalScreenSize);
            lodGameObjectShouldBeActive = !Helper.Zero(fade);
            prefabLoader.lodGameObject.transform.UpdateMaterialRecursively(x => x.SetFloat("_Opacity", mainColor.a * fade));
        }
        #endregion

		protected override void Update ()
        {
            base.Update();
            alphaAnim.Update(Time.deltaTime);
            UpdateMaterial();
			
            // lodGameObject is null before loading, so its active state is synced only once it
            // exists.
            if (prefabLoader.lodGameObject != null && prefabLoader.lodGameObject.activeSelf != lodGameObjectShouldBeActive)
            {
                prefabLoader.lodGameObject.SetActive(lodGameObjectShouldBeActive);
            }
		}

		public override void LoadResources ()
		{
			prefabLoader.LoadResources();
        }

		public override void UnloadResources ()
		{
			prefabLoader.UnloadResources();
        }

        protected override void UpdateTransformation()
        {
			// Do nothing
        }

        public override void UpdateFadeColor(Color color)
        {
        }

        protected override void UpdateMaterial()
        {
            if (prefabLoader.IsReady)
            {
                float alpha = alphaAnim.Current;
                prefabLoader.lodGameObject.transform.UpdateMaterialRecursively(x => x.SetFloat("_Opacity", mainColor.a * alpha));
            }
        }

		public override bool IsReady { get { return true; } }

        protected override void Show()
        {
            if (gameObject.activeSelf && !alphaAnim.Processing)
                OnShowDone();
            else
            {
                gameObject.SetActive(true);
                // Starts from the current alpha, so reversing a running Hide continues from where
                // the fade stands.
                alphaAnim.StartAnimation(1.0f, alphaAnim.Current, Curve.NonLinear, animationTime);
                alphaAnim.OnFinish = () => OnShowDone();
            }
        }

        protected override void Hide()
        {
            if (!gameObject.activeSelf && !alphaAnim.Processing)
                OnHideDone();
            else
            {
                alphaAnim.StartAnimation(0.0f, alphaAnim.Current, Curve.NonLinear, animationTime);
                alphaAnim.OnFinish = OnHideDone;
            }
        }
    }
}
