/*
 * Base behaviour for a rendered sky body that owns surface child objects keyed by name and pushes
 * its transform matrix, colour, opacity and fade colour down to each of them. Init adds the main
 * surfaces. Setting SurfaceMode later computes the wanted surface set and queues enable and
 * disable actions, which Update launches once every surface reports IsReady. Finished actions
 * return through SurfaceActionFinished, which raises OnSurfaceChanged and, in base mode, removes
 * closed surfaces. The surfaces dictionary and surfacesList hold the same surfaces, and AddSurface
 * and RemoveSurface keep them in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.Sky
{
	public abstract class BaseBody : MonoBehaviour, TransparentSorter.ISortHelperObject
	{
		public class WillRenderInfo
		{
			public int cameraId;
			public float verticalScreenSize;
			public Vector3 localCameraPosition;
			public Vector3 worldCameraPosition;
			public float localDistance;
			public float cameraTan;
		}
		public event Action<WillRenderInfo> eventMainSurfaceWillRender;
		public event Action<int, BaseSurface> eventMainSurfaceLoadingComplete;

		public void RaiseMainSurfaceWillRender( WillRenderInfo info )
		{
			if( eventMainSurfaceWillRender != null ) 
				eventMainSurfaceWillRender( info );
		}

		public void RaiseMainSurfaceLoadingComplete( int lod, BaseSurface s )
		{
			if( eventMainSurfaceLoadingComplete != null ) 
				eventMainSurfaceLoadingComplete( lod, s );
		}

		public event Action<TransparentSorter.TransparentOrderInfo> eventTransparentSort;

		public void OnTransparentSort( TransparentSorter.TransparentOrderInfo info )
		{
			if( eventTransparentSort != null )
				eventTransparentSort( info );
		}


		public SolarObject solarObject;
		public IBodyProvider bodyObject;

		public string[] surfaceNames;    // surface name. displayed in Inspector
		public string[] mainSurfaceNames;     // main surface name. display in Inspector
		protected Matrix4x4 mvp1 = Matrix4x4.identity;
		protected Dictionary<string, BaseSurface> surfaces = new Dictionary<string, BaseSurface>();
		protected List<BaseSurface> surfacesList = new List<BaseSurface>();


		private SurfaceActionQueue actionQueue;

		public bool transparentSort;
		private TransparentSorter transparentSorter;

		protected bool _isVisible = false;

		protected Color _mainColor;

		private AnimatedFloat animatedOpacity = new AnimatedFloat();
		private float _opacity = 1.0f;
		/// <summary>
		/// The setter forwards only a changed value, so assigning the current opacity leaves the
		/// surfaces untouched.
		/// </summary>
		public float opacity
		{
			get 
			{
				return _opacity;
			}
			set
			{
				if( _opacity != value )
				{
					_opacity = value;
					foreach( var s in surfacesList )
					{
						s.opacity = _opacity;
					}
				}
			}
		} 

		/// <summary>
		/// ColorModeChanged reads solarObject, set just above, and runs before surfaces are added
		/// so AddSurface hands them the current _mainColor. The action queue is created once and
		/// survives repeated Init calls.
		/// </summary>
		public virtual void Init( SolarObject solarObject, IBodyProvider bodyObject, TransparentSorter sorter = null )
		{
			this.solarObject = solarObject;
			this.bodyObject = bodyObject;
			transparentSorter = sorter;

			ColorModeChanged();

			if( actionQueue == null ) 
			{
				actionQueue = new SurfaceActionQueue( this ); 
			}
			foreach( string name in mainSurfaceNames )
			{
				AddSurface( name, true );
			}
			// AddSurface already copied the current opacity, so this reaches the surfaces only
			// when opacity was not already 1.
			opacity = 1.0f;
		}

		protected virtual void Start()
		{
		}

		/// <summary>
		/// Falls back to surfaceNames when no main names are set, so Init adds those instead; the
		/// style subscription is removed in OnDestroy.
		/// </summary>
		protected virtual void Awake()
		{
			if( mainSurfaceNames == null || mainSurfaceNames.Length == 0 )
			{
				mainSurfaceNames = surfaceNames;
			}
			VisualState.OnStyleChanged += ColorModeChanged;
		}

		public void UpdateSolarObject( SolarObject solarObj )
		{
			this.solarObject = solarObj;
		}

		protected virtual void Update()
		{
			if( animatedOpacity.Processing )
			{
				opacity = animatedOpacity.Update( Time.deltaTime );
			}

			UpdateTransformation(); // hack for updating fade color altitude
			// Queued actions wait until SurfaceMode has set the flag and every surface is ready;
			// the flag clears after one launch.
			if( queueWaitsToLaunch && IsReady )
			{
				actionQueue.Launch();
				queueWaitsToLaunch = false;
			}
		}

		public virtual void UpdateTransformation()
		{ 
			UpdateScale();

			bodyObject.CalculateMatrix( ref mvp1, transform );

			var q = surfacesList.Count;
			for( var i = 0; i < q; ++i )
			{
				var surface = surfacesList[ i ];
				surface.UpdateTransformation( mvp1 );
			}
		}

		public virtual void UpdateFadeColor( Color color )
		{
			foreach( var surface in surfacesList )
			{
				surface.UpdateFadeColor( color ); 
			}
		}

		/// <summary>
		/// True only when every surface has fade colour enabled; an empty list gives true.
		/// </summary>
		public virtual bool EnabledFadeColor
		{
			get
			{
				var res = true;
				var q = surfacesList.Count;
				for( var i = 0; i < q; ++i )
				{
					var surface = surfacesList[ i ];
					res &= surface.EnabledFadeColor;
				}
				return res;
			}
			set
			{
				var q = surfacesList.Count;
				for( var i = 0; i < q; ++i )
				{
					var surface = surfacesList[ i ];
					surface.EnabledFadeColor = value;
				}
			}
		}

		protected virtual void OnEnable()
		{
			// Skips the transform update until solarObject has been set; OnDisable undoes the
			// sorter registration.
			if( solarObject != null ) UpdateTransformation();
			if( transparentSort && transparentSorter != null )
				transparentSorter.AddObject( this, "OnTransparentSorted" );
		}

		protected virtual void OnDisable()
		{
			if( transparentSorter != null ) transparentSorter.RemoveObject( this );
		}

		/// <summary>
		/// Leaves m1 unchanged unless high-quality projection is on. Otherwise it builds m1 from
		/// the viewer position minus obj's offset from tr, plus shift, with near and far planes
		/// from obj at the current time.
		/// </summary>
		public static void CalculateMatrix( ref Matrix4x4 m1,
			SolarObject obj, 
			Transform tr, 
			Vector3D shift, 
			bool withNeighbors = true )
		{
			if( SkyCoreBase.ProjectionHighQuality )
			{
				var position = obj.position - tr.position;
				double near, far;
				obj.GetLocalNearFar( TimeManager.Instance.JD, SkyCoreBase.Viewer, out near, out far, withNeighbors );
				SkyCoreBase.UpdateMatrix( ref m1, SkyCoreBase.Viewer.Position - position + shift, tr.localToWorldMatrix, near, far );
			}
		}

		protected virtual void UpdateScale()
		{
		}

		public virtual void UnloadResources()
		{
			foreach( var surfaceObj in surfacesList )
			{
				surfaceObj.UnloadResources();
			}
		}

		public virtual void LoadResources()
		{
			foreach( var surfaceObj in surfacesList )
			{
				surfaceObj.LoadResources();
			}
		}

		/// <summary>
		/// False as soon as one surface is not ready; true for an empty list.
		/// </summary>
		public virtual bool IsReady
		{
			get
			{
				foreach( var b in surfacesList )
				{
					var subresult = b.IsReady;
					if( !subresult )
						return false;
				}

				return true;
			}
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

		/// <summary>
		/// Reads false only when the animated value is exactly 0. Setting it retargets a running
		/// animation, or else starts one from the current opacity toward 1 or 0, with duration 0.05
		/// while InfoState.IsAnimating and 0.5 otherwise; Update feeds the animated value into
		/// opacity.
		/// </summary>
		public virtual bool OpacityState
		{
			get
			{
				return animatedOpacity.Current == 0.0f ? false : true;
			}
			set
			{
				var val = value ? 1.0f : 0.0f;
				if( animatedOpacity.Processing )
				{
					animatedOpacity.target = val;
				}
				else
				{
					animatedOpacity.StartAnimation( val, opacity, Curve.NonLinear, InfoState.IsAnimating ? 0.05f : 0.5f );
				}
			}
		}

		protected virtual void ColorModeChanged()
		{
			_mainColor = VisualState.GetColorByKey( GetColorName(), "objectColorDefault" );
			foreach( var s in surfacesList )
			{
				s.mainColor = _mainColor;
			}
		}

		/// <summary>
		/// Satellites share one colour key; other bodies use "objectColor" plus the object's name,
		/// e.g. "objectColorMars".
		/// </summary>
		private string GetColorName()
		{
			var type = solarObject.type;
			switch( type )
			{
			case SkyObjectType.Satellite:
				return "objectSatelliteSprite";
			default:
				return "objectColor" + solarObject.name;
			}
		}

		private void OnDestroy()
		{
			VisualState.OnStyleChanged -= ColorModeChanged;
		}

		#region CURRENT_SURFACE_CODE

		/// <summary>
		/// Also false for a name present with a null entry. GetSurface returns null for unknown
		/// names, but SurfaceEnabled and RemoveSurface throw for them.
		/// </summary>
		public bool HasSurface( string surfaceName )
		{
			return surfaces.ContainsKey( surfaceName ) && surfaces[ surfaceName ] != null;
		}

		public BaseSurface GetSurface( string surfaceName )
		{
			if( !surfaces.ContainsKey( surfaceName ) )
			{
				return null;
			}
			return surfaces[ surfaceName ];
		}

		public bool SurfaceEnabled( string surfaceName )
		{
			return surfaces[ surfaceName ].gameObject.activeSelf;
		}

		public bool IsMainSurface( string surfaceName )
		{
			return mainSurfaceNames.Contains( surfaceName ) || surfaceName == "Interior";
		}

		/// <summary>
		/// Creates the surface from its prefab only on first use; later calls reuse it. Either way
		/// it is reparented under this body with an identity local transform, set active or
		/// inactive, and re-initialised with the current colour and opacity.
		/// </summary>
		public void AddSurface( string surfaceName, bool active )
		{
			GameObject surfaceObject;
			if( !surfaces.ContainsKey( surfaceName ) )
			{
				var surfacePrefab = SurfaceLoader.Instance.GetSurfacePrefab( surfaceName );
				surfaceObject = (GameObject)Instantiate( surfacePrefab );
				surfacesList.Add( surfaceObject.GetComponent<BaseSurface>() );
				surfaces[ surfaceName ] = surfaceObject.GetComponent<BaseSurface>();
			}
			else
			{
				surfaceObject = surfaces[ surfaceName ].gameObject;
			}

			surfaceObject.transform.parent = transform;
			surfaceObject.transform.localPosition = Vector3.zero;
			surfaceObject.transform.localScale = Vector3.one;
			surfaceObject.transform.localRotation = Quaternion.identity;
			surfaceObject.SetActive( active );

			var s = surfaceObject.GetComponent<BaseSurface>();
			s.Init( this );
			s.mainColor = _mainColor;
			s.opacity = opacity; // For loading new texture LOD
		}

		public void RemoveSurface( string surfaceName )
		{
			// Removed from both collections before destruction so later loops never meet the
			// destroyed surface.
			var l = surfaces[ surfaceName ];
			surfacesList.Remove( l );
			surfaces.Remove( surfaceName );
			Destroy( l.gameObject );
		}

		/// <summary>
		/// A missing surface is first added inactive. An immediate call launches it at once;
		/// otherwise it is queued for Update.
		/// </summary>
		public void EnableSurface( string surfaceName, bool immediate )
		{
			if( !HasSurface( surfaceName ) )
			{
				AddSurface( surfaceName, false );
			}

			if( immediate )
			{
				surfaces[ surfaceName ].Launch( true );
				return;
			}

			var a = new SurfaceAction( surfaceName, true );
			actionQueue.Enqueue( a );
		}

		public void DisableSurface( string surfaceName, bool immediate )
		{
			// An unknown name is ignored here rather than added.
			if( !HasSurface( surfaceName ) )
				return;

			if( immediate )
			{
				surfaces[ surfaceName ].Launch( false );
				return;
			}

			var a = new SurfaceAction( surfaceName, false );
			actionQueue.Enqueue( a );
		}

		/// <summary>
		/// Rebuilds the wanted surface set for a mode name. An empty value turns base mode on,
		/// which removes closed surfaces when their actions finish; an unregistered name falls back
		/// to "BaseMode". The entry "Main" expands to mainSurfaceNames, or in "InteriorMode" to the
		/// first main surface plus those containing "Atmo" or "Ring". Example: main names Earth and
		/// EarthClouds in InteriorMode give just Earth.
		/// </summary>
		public string SurfaceMode
		{
			set
			{
				Debug.Log( "Turn Mode " + value + " for " + solarObject.name );

				actionQueue.UpdatePriority();

				string mode = value;
				_baseModeOn = mode == string.Empty;
				if( !SurfaceLoader.Instance.surfaceModes.ContainsKey( mode ) )
				{
					mode = "BaseMode";
				}
				List<string> newMode = SurfaceLoader.Instance.surfaceModes[ mode ]; // names of surfaces
				var justNewMode = new List<string>();

				for( int i = 0; i < newMode.Count; i++ )
				{
					if( newMode[ i ] == "Main" ) // In mode is "Main" then populate justNewMode lity with Main surfaces i.e. mainSurfaceNames
					{
						if( mode == "InteriorMode")
						{
							justNewMode.Add( mainSurfaceNames[0] );
							foreach (string name in mainSurfaceNames)
							{
								if( name.Contains( "Atmo" ) || name.Contains("Ring") )
								{
									justNewMode.Add( name );
								}
							}

						}
						else
						{
							foreach (string name in mainSurfaceNames)
							{
								justNewMode.Add(name);
							}
						}
					}
					else
					{
						justNewMode.Add( newMode[ i ] ); // if not "Main" surface then just copy surface name to list
					}
				}

				// Only queues disable actions, so the dictionary is not modified while its keys
				// are enumerated.
				foreach( string surfaceName in surfaces.Keys ) // Turn off surfaces stored in "surfaces" if its name is not in we just computed "justNewMode" name i.e. new surface set
				{
					if( !justNewMode.Contains( surfaceName ) ) 
					{
						DisableSurface( surfaceName, false );
					}
				}

				// Missing surfaces are created inactive here before their enable is queued.
				foreach( string name in justNewMode ) // Enable new "justNewMode" surface names i.e. turn them on
				{
					EnableSurface( name, false );
				}

				actionQueue.Optimize( 0 );

				// The launch happens in Update once all surfaces, including ones just added, are
				// ready.
				queueWaitsToLaunch = true;
			}
		}

		public static System.Action<BaseBody, string> OnSurfaceChanged;

		public void SurfaceActionFinished( SurfaceAction surfaceAction )
		{
			if( surfaceAction == null )
			{
				Debug.LogError( "SurfaceActionFinished ERROR: surface action is NULL" );
				return;
			}

			if( OnSurfaceChanged != null ) OnSurfaceChanged( this, surfaceAction.SurfaceName );

			// In base mode a surface that finished closing is removed and destroyed rather than
			// kept hidden.
			if( _baseModeOn && !surfaceAction.Open )
			{
				RemoveSurface( surfaceAction.SurfaceName );
			}
		}

		private bool _baseModeOn;
		private bool queueWaitsToLaunch;

		#endregion

		public virtual int LODNumber()
		{
			return bodyObject.LODNumber();
		}

		/// <summary>
		/// These explicit implementations forward to the MonoBehaviour members for
		/// TransparentSorter.
		/// </summary>
		bool TransparentSorter.ISortHelperObject.isActiveAndEnabled
		{
			get { return base.isActiveAndEnabled; }
		}

		Transform TransparentSorter.ISortHelperObject.transform
		{
			get { return base.transform; }
		}

	}

}
