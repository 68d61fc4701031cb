/*
 * Plays one positional sound attached under a sky object's model. Each frame, Update scales the
 * AudioSource's hearing range by the object's current radius scale and starts or stops playback to
 * match IsPlaying. Unless the sound is centered, Update also places the source in the lon/lat
 * direction at _distanceRatio of the camera distance.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	public class SpaceSound : MonoBehaviour
	{
		public SkyGameObject SkyGameObject { get; set; }

		public SelectionScript SelectionScript { get; set; }

		public SkyViewerScript SkyViewerScript { get; set; }

		public Camera MainCamera { get; set; }

		public float Lat { get; set; }

		public float Lon { get; set; }

		float _radiusScale;
		public float RadiusScale { set { _radiusScale = value; } }

		[SerializeField] AudioSource _audioSource;
		[Range( 0, 1 )] [SerializeField] float _distanceRatio;
		[SerializeField] bool _isCentered;

		void Update()
		{
			var scale = _radiusScale;
			// For a solar object, a _radiusScale of 2 with currentRadiusScale 3 gives a
			// maxDistance of 6.
			var cso = SkyGameObject.SkyObject as SolarObject;
			if( cso != null )
				scale *= cso.currentRadiusScale;

			if( _audioSource.maxDistance != scale )
				_audioSource.maxDistance = scale;


			var newIsPlaying = IsPlaying;
			if( _audioSource.isPlaying != newIsPlaying )
			{
				// A clip that is still loading is not started; isPlaying stays false, so the next
				// frame tries again.
				if( newIsPlaying && _audioSource.clip.loadState != AudioDataLoadState.Loading )
					_audioSource.Play();
				if( !newIsPlaying )
					_audioSource.Stop();
			}

			// Dividing by the parent's x scale converts the world-space camera distance into the
			// parent's local units, which holds when the parent is scaled evenly on all axes.
			if( !_isCentered )
				transform.localPosition =
										  _distanceRatio
										  * (Vector3)MathEx.LonLatDegToDecart( Lon, Lat )
										  * CameraDistance
										  / transform.parent.localScale.x;
		}

		public float ObjectRadius
			{
				get
				{
					var gameObject = SkyGameObject as SolarGameObject;
					if( gameObject != null )
						return (float)gameObject.solarObject.baseObject.Radius;

					return StarSurface.BaseStarSize;
				}
			}

		public float CameraDistance
			{
				get { return Vector3.Distance( transform.parent.position, MainCamera.transform.position ); }
			}

		public bool IsPlaying
			{
				get
				{
					if( !States.isPlanetSounds )
						return false;

					if( States.isOrreryMode )
						return SelectionScript.SelectedObject == SkyGameObject.SkyObject;
					
					return true;
				}
			}
	}
}
