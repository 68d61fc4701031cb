/*
 * Shows one selected star as a point sprite or as a 3D body, chosen by on-screen pixel size, and
 * loads or unloads body resources. Init binds a star, creating the body from a prefab on first use
 * and reusing it afterwards; Init(null) turns the object off. UpdateVisibility, called each frame
 * by the star script, fades alpha, places the object and hands over to UpdateSurface.
 */
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	public class StarGameObject : SkyGameObject
	{
		public Star star;
		private float alpha;
		public StarBody model;
		public StarPoint point;
		
		public override SkyObject SkyObject
		{
			get { return star; }
		}
		
		
		private StarBody CreateBody(string name)
		{
			var prefab = Resources.Load(!FeatureAvailability.SupportHIEarth ? "Prefabs/Solar/StarLow" : "Prefabs/Solar/Star") as GameObject;
			if( prefab == null ){
				return null;
			}
			
			var go = Instantiate( prefab ).GetComponent<StarBody>();
			go.Init (star, transform, transparentSorter);
			go.gameObject.SetActive(false);
			
			return go;
		}
		
		public void Init( Star star )
		{
			if (star == null)
			{
				this.star = null;
				name = "empty";
				gameObject.SetActive(false);
				return;
			}
			
			gameObject.SetActive(true);
			
			this.star = star;
			name = star.Title;

			// Body, resources and sounds are created once. Later stars reuse the body through
			// Init, starting hidden.
			if (model == null) {
				model = CreateBody(star.name);
				model.LoadResources();
				FindObjectOfType<SpaceSoundLoader>().CreateSoundsForObject( this, "Star" );
			}
			else
			{
				model.Init (star, transform, transparentSorter);
				model.gameObject.SetActive(false);
			}

			if (point != null)
			{
				point.Init(star, transform);
				point.gameObject.SetActive(true);
			}
		}
		
		private void UpdateSurface(bool isVisible)
		{
			var pointPixelSizes = point.PixelSize;
			var pixelSize = SkyCore.skyViewer.PixelSize(star);
			
			point.IsVisible = isVisible;
			model.IsVisible = isVisible;
			
			// True while the star spans under 16 pixels (twice StarPoint's fixed 8), and then the
			// point view is used.
			bool visibleModel = pointPixelSizes * 2 > pixelSize;
			
			if (visibleModel)
			{
				ChangeSurfaceState(false);
			}
			
			if (FeatureAvailability.SupportPreloadSelectedObject && visibleModel)
			{
				// When preloading, resources are kept only while the star is busy.
				if (!model.IsReady && SkyCoreBase.IsBusy(star))
					model.LoadResources();
				
				if (model.IsReady && !SkyCoreBase.IsBusy(star))
					model.UnloadResources();
			}

			// An unready body starts loading while the point stays for this frame; a ready body
			// replaces the point.
			if (!visibleModel && isVisible)
			{
				if (!model.IsReady)
				{
					model.LoadResources();
					visibleModel = true;
				}
				else
					ChangeSurfaceState(true);
			}
		}
		
		/// <summary>
		/// The body is shown only when inactive, with its transform updated first. Hiding it
		/// restores the point and frees resources unless the star is busy.
		/// </summary>
		private void ChangeSurfaceState(bool state)
		{
			if (state)
			{
				if (model != null)
				{
					if (!model.gameObject.activeSelf) 
					{
						point.gameObject.SetActive(!state);
						model.UpdateTransformation();
						model.gameObject.SetActive(state);
					}
				}
			}
			else
			{
				if(model != null && model.gameObject.activeSelf)
				{
					point.gameObject.SetActive(!state);
					model.gameObject.SetActive(state);
					
					if (!SkyCoreBase.IsBusy(star))
						model.UnloadResources();
				}
				else if (!point.gameObject.activeSelf)
					point.gameObject.SetActive(!state);
			}
		}
		
		
		public void UpdateVisibility()
		{
			var selected = SkyCore.Viewer.TrackedObject == star;
			bool activity = IsActive;
			UpdateAlpha(selected, activity);
			
			// Stays on while alpha is positive or the star is tracked; once off, UpdateVisibility
			// returns early.
			if ((alpha > 0 || selected) != gameObject.activeSelf)
				gameObject.SetActive(alpha > 0 || selected);

			if (!gameObject.activeSelf)
				return;

			transform.localPosition = (Vector3)star.position;
			
			var isVisible = SkyCore.Viewer.IsVisible(star);
			
			UpdateSurface(isVisible);
		}
		
		
		bool IsActive
		{
			get
			{
				return gameObject.activeSelf;
			}
		}
		
		/// <summary>
		/// Alpha steps toward 1 over 0.5 s while active and untracked, equals infoFade while
		/// tracked, and sinks toward 0 over 0.1 s once inactive.
		/// </summary>
		void UpdateAlpha(bool selected, bool activity)
		{
			float noselfalpha;
			float masterAlpha = InfoState.infoFade;
			
			if (activity) {
				if (!selected) {
					MathEx.go_to(ref alpha, 1, Time.deltaTime / 0.5f);
					noselfalpha = alpha*alpha*alpha*masterAlpha;
				}
				else {
					alpha = masterAlpha;
					noselfalpha = alpha;
				}
			}
			else {
				MathEx.go_to(ref alpha, 0, Time.deltaTime / 0.1f);
				noselfalpha = alpha*alpha*alpha;
				noselfalpha *= masterAlpha;
			}
		}
		
		
		public void UpdateColors(Color pointColor, Color tailColor, Color modelColor)
		{
		}
	}
}
