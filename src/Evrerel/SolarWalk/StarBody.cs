/*
 * Builds the 3D model of one catalog star, taking its color, parent and spectral type from the
 * star, and picks a detail level from its on-screen size.
 */
using System.Linq;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	public class StarBody : BaseStarBody
	{
		public SkyObject                    skyObject;
		
		public void Init ( Star starObject, Transform parent, TransparentSorter sorter )
		{
			skyObject = starObject;
			_mainColor = starObject.color;
			
			transform.parent    = parent;
			// Must precede base.Init, which applies this type's palette.
			spectralType = SkyUtils.SpectralTypeByBV(starObject.bv);

			base.Init (null, null, sorter);
		}
		
		public virtual float PixelSize
		{
			get 
			{ 
				return SkyCore.skyViewer.PixelSize(skyObject);
			}
		}
		
		public override void UpdateTransformation ()
		{
			transform.localScale    = Vector3.one * StarSurface.BaseStarSize;
			transform.localRotation = skyObject.GetLocalRotation(TimeManager.Instance.JD);
		}	
		
		public override int LODNumber ()
		{
			var sizePix = !FeatureAvailability.SupportPreloadSelectedObject ?
				(Screen.height * StarSurface.BaseStarSize / SkyCore.Viewer.Tan) :  Mathf.Max(Screen.width, Screen.height) / 2;

			// For example, sizePix 300 gives 600, then 512, then log2 of 9, minus 6 = LOD 3. Under
			// one pixel gives 0.
			return sizePix < 1 ? 0 : Mathf.Clamp((int) Mathf.Log(Mathf.ClosestPowerOfTwo((int)sizePix * 2), 2) - 6, 0, StarSurface.MAX_LODS);
		}
		
	}
}
