/*
 * Point-sprite view of a selected star, parented to that star's StarGameObject.
 */
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	public class StarPoint : StarSelectedGameObject
	{
		public bool ResetSelectionTime;
		protected bool _isVisible;

		protected override Vector3 GetStarPositionForMesh(Star currentStar)
		{
			// Zero, because the parent already sits at the star's position.
			return Vector3.zero;
		}
		
		protected override void Update()
		{
			// One-shot flag consumed by the next Update, restarting selectionTime on real time.
			if (ResetSelectionTime)
			{
				ResetSelectionTime = false;
				selectionTime = Time.realtimeSinceStartup;
			}
			
			base.Update();
		}
		
		public virtual bool IsVisible
		{
			get
			{
				return _isVisible;
			}
			
			set
			{
				_isVisible = value;
			}
		}
		
		
		public void Init ( Evrerel.Sky.Star starObject, Transform parent )
		{
			CurrentStar         = starObject;	
			transform.parent    = parent;
		}
		
		public float PixelSize {
			get {
				return 8;
			}
		}
			
	}
}
