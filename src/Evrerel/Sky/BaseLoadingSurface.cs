/*
 * Surface whose readiness and resource loading are handed to a BaseResourceLoaderObject on the
 * same game object; its materials are refreshed each frame once that loader is ready.
 */
using UnityEngine;

namespace Evrerel.Sky
{
	public class BaseLoadingSurface : BaseSurface
	{
		private BaseResourceLoaderObject _loader;

		protected BaseResourceLoaderObject loader {
			get {
				// Unity's null check also fetches the component again if the cached one was
				// destroyed.
				if (_loader == null) {
					_loader = this.gameObject.GetComponent<BaseResourceLoaderObject> ();
				}
				return _loader;
			}
		}

		protected virtual void LoadingComplete (int lod)
		{
			UpdateTransformation ();
			UpdateMaterial ();
		}

		protected override void Update ()
		{

			base.Update ();
			if (this.loader.IsReady) {
				this.UpdateMaterial ();
			}
		}

		public override void LoadResources ()
		{

			this.loader.LoadResources ();
		}

		public override void UnloadResources ()
		{

			this.loader.UnloadResources ();
		}

		public override bool IsReady {
			get { return this.loader.IsReady; }
		}
	}
}
