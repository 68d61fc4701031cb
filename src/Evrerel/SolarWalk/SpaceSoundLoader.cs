/*
 * Builds positional sounds for sky objects from SpaceSounds.json in streaming assets. Start parses
 * the file into a map from object tag to a list of sound entries. ReloadSounds, which relies on
 * Start having run, then finds each tagged object and rebuilds its sounds. Each entry becomes a
 * surface sound at lon/lat or a center sound, made from a prefab, parented to the object's model
 * and given a clip from an external bundle or from Resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	public class SpaceSoundLoader : MonoBehaviour
	{
		Dictionary<string, object> _allSounds;

		/// <summary>
		/// Optional hook; when it is null or returns null, clips load from Resources only.
		/// </summary>
		public static Func<AssetBundle> GetExternalAssetBundle;

		#region Variables

		[SerializeField] SelectionScript _selectionScript;
		[SerializeField] SolarScript _solarScript;
		[SerializeField] SkyViewerScript _skyViewerScript;

		[SerializeField] GameObject _centerPrefab;
		[SerializeField] GameObject _surfacePrefab;

		[SerializeField] Camera _mainCamera;

		void Start()
		{
			var path = Path.Combine( Application.streamingAssetsPath, "SpaceSounds.json" );
			// The casts require the JSON root to be an object and throw if it is another JSON
			// type.
			_allSounds = (Dictionary<string, object>)MiniJSON.Json.Deserialize( Utils.LoadTextFromStreamingAssets( path ) );

			ReloadSounds();
		}

		public void ReloadSounds()
		{
			foreach( var obj in _allSounds )
			{
				var key = obj.Key;
				var o = _solarScript.FindObjectByTag( key );
				CreateSoundsForObject( o, key );
			}
		}

		public void CreateSoundsForObject( Evrerel.Sky.SkyGameObject skyGameObject, string key )
		{
			if( skyGameObject == null )
				return;

			Transform parentTransform = null;

			var body = skyGameObject as SolarGameObject;
			if( body != null )
				parentTransform = body.BodyObject.transform;

			var star = skyGameObject as StarGameObject;
			if( star != null )
				parentTransform = star.model.transform;

			// Existing AudioSource children are removed first, so calling this again replaces the
			// object's sounds rather than duplicating them; a key absent from the JSON then leaves
			// the object silent.
			foreach( Transform child in parentTransform )
				if( child.gameObject.GetComponent<AudioSource>() != null )
					GameObject.DestroyObject( child.gameObject );

			object sounds;
			if( _allSounds.TryGetValue( key, out sounds ) )
			{
				if( skyGameObject != null )
				{
					foreach( Dictionary<string, object> list in (List<object>)sounds )
					{
						CreateSpaceSound( list, skyGameObject );
					}
				}
			}
		}

		SpaceSound CreateSpaceSound( Dictionary<string, object> sound,
									 Evrerel.Sky.SkyGameObject skyGameObject )
		{
			object lon, lat;

			// radius and sound are required, since the dictionary indexer throws on a missing key;
			// Convert accepts integer or fractional JSON numbers alike.
			var radiusScale = Convert.ToSingle( sound["radius"] );
			var audioClipName = Convert.ToString( sound["sound"] );

			// A surface sound needs both lon and lat; an entry with only one of them becomes a
			// center sound.
			if( sound.TryGetValue( "lon", out lon ) && sound.TryGetValue( "lat", out lat ) )
				return CreateSurfaceSound( skyGameObject, audioClipName, Convert.ToSingle( lat ), Convert.ToSingle( lon ), radiusScale );

			return CreateCenterSound( skyGameObject, audioClipName, radiusScale );
		}

		public SpaceSound CreateSurfaceSound( Evrerel.Sky.SkyGameObject skyGameObject, string audioClipName, float lat, float lon, float radiusScale )
		{
			var spaceSound = CreateSpaceSoundBase( _surfacePrefab, skyGameObject, audioClipName );

			spaceSound.Lon = lon;
			spaceSound.Lat = lat;
			spaceSound.RadiusScale = radiusScale;

			return spaceSound;
		}

		public SpaceSound CreateCenterSound( Evrerel.Sky.SkyGameObject skyGameObject, string audioClipName, float radiusScale )
		{
			var spaceSound = CreateSpaceSoundBase( _centerPrefab, skyGameObject, audioClipName );
			spaceSound.RadiusScale = radiusScale;

			return spaceSound;
		}

		SpaceSound CreateSpaceSoundBase( GameObject prefab,
										 Evrerel.Sky.SkyGameObject skyGameObject,
										 string audioClipName )
		{
			var spaceSound = GameObject.Instantiate( prefab ).GetComponent<SpaceSound>();

			// ReSharper disable once UseStringInterpolation
			spaceSound.name = string.Format( "SpaceSound ({0})", audioClipName );

			spaceSound.SkyGameObject = skyGameObject;

			spaceSound.SelectionScript = _selectionScript;
			spaceSound.SkyViewerScript = _skyViewerScript;
			spaceSound.MainCamera = _mainCamera;

			// Passing false keeps the prefab's local position, rotation and scale relative to the
			// new parent.
			var body = skyGameObject as SolarGameObject;
			if( body != null )
				spaceSound.transform.SetParent( body.BodyObject.transform, false );

			var star = skyGameObject as StarGameObject;
			if( star != null )
				spaceSound.transform.SetParent( star.model.transform, false );

			AudioClip audioClip = null;
			if( GetExternalAssetBundle != null )
			{
				// The bundle is searched by file name only, while Resources uses the full relative
				// path under Sounds/, so a name like moons/echo is looked up as echo in the
				// bundle.
				var externalAssetBundle = GetExternalAssetBundle();
				if( externalAssetBundle != null )
					audioClip = externalAssetBundle.LoadAsset( Path.GetFileName( audioClipName ), typeof( AudioClip ) ) as AudioClip;
			}

			if( audioClip == null )
				audioClip = Resources.Load<AudioClip>( "Sounds/" + audioClipName );

			spaceSound.GetComponent<AudioSource>().clip = audioClip;

			return spaceSound;
		}

		#endregion
	}
}
