/*
 * Keeps the sky view's camera state (rotation, position, field of view) and a stack of objects the
 * camera follows, and answers per-object questions that rendering asks each frame: pixel size,
 * orbit pixel size, surface radius, visibility, detail level and trajectory alpha. Init must run
 * before other calls: it places the camera and subscribes OnUpdateSelection, which resets the
 * follow stack to the selected object; UpdateFollowedObject then climbs, steps back or re-parents
 * along that stack and tells CameraManager about every change. UpdateZeroPoint picks a tracked
 * object whose position becomes the origin for star positions. Size and visibility results go
 * through per-object caches that InvalidateCaches clears.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Evrerel.Sky;
using Evrerel.MathLib;
using Evrerel.Astronomy;
using Time = UnityEngine.Time;

namespace Evrerel.SolarWalk{
	/// <summary>
	/// Acts as the scene's IViewer: field-of-view values are mirrored into cached cosine and
	/// tangent values, and the camera rotation is kept together with its forward vector.
	/// </summary>
	public class SkyViewerScript : MonoBehaviour, Evrerel.Sky.IViewer
	{
		/// <summary>
		/// Receives rotation and field of view changes and is told about every follow change; it
		/// also supplies camera distance and fly-to state.
		/// </summary>
		public CameraManager cameraManager;
		private float innerScale;
		private float innerUniversalFov = MaxFov;
		/// <summary>
		/// Starts as the cosine of half of MaxFov so that visibility tests work before the first
		/// UpdateFOV.
		/// </summary>
		private double innerUniversalCos = Math.Cos( MaxFov / 2.0f * (Math.PI / 180.0) );

		private double innerUniversalTan = Math.Tan( MaxFov / 2.0f * (Math.PI / 180.0) );
		/// <summary>
		/// Tangent of half the camera field of view; unlike innerUniversalTan it follows the value
		/// passed to UpdateFOV rather than the universal angle.
		/// </summary>
		private double innerTan = Math.Tan( MaxFov / 2.0f * (Math.PI / 180.0) );
		
		public float SMALL_ORBIT_SIZE { get; private set; }
		public float BIG_ORBIT_SIZE { get; private set; }
		public float SMALL_OBJECT_SIZE { get; private set; }
		public float BIG_OBJECT_SIZE { get; private set; }
		public double SMALL_ORBIT_SCREEN_ANGLE { get; private set; }
		public double BIG_ORBIT_SCREEN_ANGLE { get; private set; }

		private AnimatedVector4D animatedDirection = new AnimatedVector4D ();
		private AnimatedFloat animatedScale = new AnimatedFloat ();

		private System.Action<float> animationProgressChanged;

		[SerializeField]
		private SolarFadeScript _fadeScript;
		
		/// <summary>
		/// Object whose position is the current zero point; chosen only in UpdateZeroPoint.
		/// </summary>
		private SkyObject _trackedObject = null;
		public SkyObject TrackedObject
		{
			get
			{
				return _trackedObject;
			}
		}
		
		private TaggedSkyObject _followObject = null;
		public TaggedSkyObject FollowTaggedObject
		{
			get
			{
				return _followObject;
			}
			// Every assignment first stores the old value as the previous follow object, which
			// CameraManager receives to animate the switch.
			set
			{
				_prevFollowObject = _followObject;
				_followObject = value;
			}
		}
		public SkyObject FollowObject
		{
			get
			{
				if (_followObject == null)
					return null;
				
				return _followObject.GetObj ();
			}
		}
		
		private TaggedSkyObject _prevFollowObject = null;
		
		public TaggedSkyObject PrevFollowTaggedObject
		{
			get
			{
				return _prevFollowObject;
			}
		}

		/// <summary>
		/// Follow chain: entry 0 is always the selection, and each later entry is a wider context
		/// reached by UpdateFollowedObject; the last entry normally equals FollowTaggedObject.
		/// </summary>
		List<TaggedSkyObject> followStack = new List<TaggedSkyObject> ();
		
		private void AddFollowObject( SkyObject obj, string followTag, bool onSelection )
		{
			// A new selection restarts the chain, so the object ends up at index 0.
			if( onSelection )
				followStack.Clear ();

			FollowTaggedObject = new TaggedSkyObject (obj, followTag);
			followStack.Add( FollowTaggedObject );

			cameraManager.ChangeCameraOnUpdateFollowObject( PrevFollowTaggedObject, FollowTaggedObject, onSelection );
		}
		
		/// -1 - undefined (deleted)
		/// 0 - selection
		/// 1 - orbiting solar object
		/// 2 - orbiting solar object moon
		/// 3 - another orbiting solar object's moon
		public int ZoomStage( TaggedSkyObject extObj )
		{
			// IndexOf compares TaggedSkyObject by reference, since the class does not override
			// Equals, so a fresh wrapper around the same object returns -1.
			return followStack.IndexOf( extObj );
		}
		
		public TaggedSkyObject GetObjectForStage( int stage )
		{
			if (stage >= 0 && stage < followStack.Count) {
				return followStack[stage];
			}
			
			Debug.LogError ("SkyViewerScript.GetObjectForStage with stage = " + stage + " error");
			return null;
		}
		
		private void OnUpdateSelection()
		{
			// Reselecting the same object leaves the follow chain as it is.
			if( SkyCore.selection.PreviousSelectedObject == SkyCore.selection.SelectedObject )
				return;
			
			AddFollowObject( SkyCore.selection.SelectedObject, "base", true );
		}
		
		/// <summary>
		/// 0 - none
		/// 1 - FollowNext
		/// -1 - FollowCurrent 
		/// </summary>
		public int followStageDelta = 0;
		
		public void ResetFollowStack()
		{
			// Keeps only the selection entry and follows it again; the stack must hold at least
			// one entry.
			followStack.RemoveRange (1, followStack.Count - 1);
			FollowTaggedObject = followStack [0];
		}

		public void UpdateFollowStackForInspector()
		{
		}

		public void UpdateFollowedObject(int forceUpdate = 0)
		{
			// With no requested step, only a selected mission is checked: if the body at stack
			// index 1 is no longer its real parent, the chain is re-parented automatically.
			if (followStageDelta == 0 && forceUpdate == 0) {
				SkyObject selectedObject = SkyCore.selection.SelectedObject;
				if (selectedObject.type != SkyObjectType.Mission)
					return;

				if (followStack.Count >= 2) {
					MissionSolarObject missionObject = selectedObject as MissionSolarObject;
					SolarObject currentlyFollowObject = followStack [1].GetObj () as SolarObject;

					SolarObject realParent = SkyCore.solar.GetParentSolarObject (missionObject, -1);
					if( currentlyFollowObject != realParent )
					{
						// Reach of the followed body: ten times its surface radius at maximal
						// zoom, or the distance to its outermost moon if that is larger.
						double probableMaxRadius = 10.0 * currentlyFollowObject.SurfaceRadiusAtMaximalZoom;
						IList<SolarObject> moons = SkyCore.solar.GetMoons (currentlyFollowObject);
						if (moons.Count > 0) {
							probableMaxRadius = Math.Max (probableMaxRadius, (moons [moons.Count - 1].realPosition - currentlyFollowObject.realPosition).magnitude);
						}
						
						double realRadius = (missionObject.realPosition - currentlyFollowObject.realPosition).magnitude;
						
						bool updated = false;

						// The mission has left the followed body's neighbourhood by 20% margin;
						// when that body's own parent is the mission's real parent, the chain
						// moves up one level to that parent.
						if (realRadius > 1.2 * probableMaxRadius) {
							if (SkyCore.solar.GetParentSolarObject (currentlyFollowObject) == realParent) {
								if (followStack.Count == 2) {
									// With only two entries the parent is pushed as a new follow
									// target tagged auto, which also moves the camera.
									AddFollowObject (realParent, "auto", false);
								}
								// Entry 1 is about to be removed, so a previous-follow reference
								// to it is moved to the selection.
								if (_prevFollowObject == followStack [1]) {
									_prevFollowObject = followStack [0];
								}
								
								followStack.RemoveAt (1);
								updated = true;
							}
						}

						if (!updated) {
							// Otherwise, if the mission lies within twenty surface radii of its
							// real parent (or within its outermost moon's distance), that parent
							// is put at index 1 and the old entry, now at index 2, is removed.
							double probableMaxRadiusAfterShift = 20.0 * realParent.SurfaceRadiusAtMaximalZoom;
							IList<SolarObject> realParentMoons = SkyCore.solar.GetMoons (realParent);
							if (realParentMoons.Count > 0) {
								probableMaxRadiusAfterShift = Math.Max (probableMaxRadiusAfterShift, (realParentMoons [realParentMoons.Count - 1].realPosition - realParent.realPosition).magnitude);
							}
							double radiusAfterShift = (missionObject.realPosition - realParent.realPosition).magnitude;
							
							if (radiusAfterShift < probableMaxRadiusAfterShift) {
								TaggedSkyObject taggedRealParentToSet = new TaggedSkyObject (realParent, "base");
								followStack.Insert (1, taggedRealParentToSet);
								
								bool changeCamera = false;
								// A count of three after the insert means the chain was selection
								// plus one body, so the inserted parent becomes the follow target
								// and the camera is switched before the old entry is dropped.
								if (followStack.Count == 3) {
									FollowTaggedObject = taggedRealParentToSet;
									changeCamera = true;
								}
								if (changeCamera) {
									
									cameraManager.ChangeCameraOnUpdateFollowObject (PrevFollowTaggedObject, FollowTaggedObject, false);
								}
								
								followStack.RemoveAt (2);
							}
						}
					}
				}
				return;
			}

			// Step back: follow the entry before the last one, switch the camera, then drop the
			// last entry; a chain holding only the selection is left unchanged.
			if (followStageDelta == -1 || forceUpdate == -1) {
				if (followStack.Count > 1) {
					FollowTaggedObject = followStack [followStack.Count - 2];
					
					cameraManager.ChangeCameraOnUpdateFollowObject (PrevFollowTaggedObject, FollowTaggedObject, false);
					followStack.RemoveAt (followStack.Count - 1);
				}
				return;
			}

			// Step outward: follow the followed body's parent, with special handling when that
			// parent is the planet with id 9.
			if (followStageDelta == 1 || forceUpdate == 1) {
				SolarObject followedSolarObject = FollowObject as SolarObject;
				if (followedSolarObject != null) {
					SolarObject parent = SkyCore.solar.GetParentSolarObject (followedSolarObject, -1);
					if( parent != null && parent.type == SkyObjectType.Planet && parent.id == 9 )
					{
						// For child id 91 the step goes one level further up, past id 9; for child
						// id 92 it goes to the first moon returned for id 9.
						if( followedSolarObject.id == 91 )
						{
							parent = SkyCore.solar.GetParentSolarObject (parent, -1);
						}
						else if( followedSolarObject.id == 92 )
						{
							IList<SolarObject> plutoMoons = SkyCore.solar.GetMoons( parent );
							parent = plutoMoons[0];
						}
						
					}

					if( parent != null )
					{
						AddFollowObject (parent, "base", false);
					}
					else
					{
						// With no parent, tags decide the next level: a planet followed as base or
						// auto moves to the Sun tagged solar, unless the Sun is the selection;
						// solar, base or auto then move to the Sun tagged star; star is the last
						// level.
						string followTag = FollowTaggedObject.GetTag();
						if( ( followTag == "base" || followTag == "auto" ) && followedSolarObject.type == SkyObjectType.Planet && SkyCore.selection.SelectedObject != Objects.sun )
						{
							AddFollowObject (Objects.sun, "solar", false);
						}
						else
						{
							if( followTag == "solar" || followTag == "base" || followTag == "auto" )
							{
								AddFollowObject (Objects.sun, "star", false);
							}
						}
					}
				}
				else
				{
					// An object that is not a SolarObject goes straight to the Sun at the star
					// level.
					AddFollowObject (Objects.sun, "star", false);
				}
				
				return;
			}
		}
		
		virtual public QuaternionD Rotation
		{
			set
			{
				// Normalizing keeps the forward vector unit length; Forward, Up and Right, as well
				// as WorldToScreenCenteredPoint, all read this rotation.
				_observerCameraRotation = value.normalized;			
				_observerCameraDirection = _observerCameraRotation*Vector3D.forward;
				
				Quaternion quaterion = (Quaternion)_observerCameraRotation;
				cameraManager.SetCamerasRotation (quaterion);
			}
			
			get
			{
				return _observerCameraRotation;
			}
		}
		
		public QuaternionD ExtRotation
		{
			set
			{
				_observerCameraExtRotation = value.normalized;
			}
			
			get
			{
				return _observerCameraExtRotation;
			}
		}
		
		public Vector3D Forward
		{
			get
			{
				return _observerCameraDirection;
			}
		}
		
		Vector3D _observerCameraPosition = Vector3D.zero;
		public Vector3D Position
		{
			set
			{
				_observerCameraPosition = value;
			}
			
			get
			{
				return _observerCameraPosition;
			}
		}
		
		public Vector3D Up
		{
			get
			{
				// Up and Right are computed from the rotation on every call, so they never go
				// stale.
				return Rotation * Vector3D.up;
			}
		}
		
		public Vector3D Right
		{
			get
			{
				return Rotation * Vector3D.right;
			}
		}

		public double TargetFov(SkyObject obj)
		{
			return FieldOfView;
		}
		
		public float MaxFOV
		{
			get
			{
				return 180f;
			}
		}

		public void Awake () 
		{
			// Each cache is filled by calling the matching Get method with the object; the second
			// (frame) argument is ignored by the lambdas.
			pixelSizeCached = new CacheEx<SkyObject, int, float> ((x, f) => GetPixelSize (x));
			pixelOrbitSizeCached = new CacheEx<SkyObject, int, float> ((x, f) => GetPixelOrbitSize (x));
			visibleCached = new CacheEx<SkyObject, int, bool> ((x, f) => GetVisibility (x));
			surfaceRadiusCached = new CacheEx<SkyObject, int, double> ((x, f) => GetSurfaceRadius (x));

			// Object sizes follow the shorter screen side, for example 1080 gives 10.8 and 108
			// pixels, while orbit sizes scale with Utils.PixelScale.
			float min = Math.Min (Screen.width, Screen.height);
			float scale = Utils.PixelScale ();
			SMALL_ORBIT_SIZE = 20 * scale;
			BIG_ORBIT_SIZE = 100 * scale;
			SMALL_OBJECT_SIZE = min * 0.01f;
			BIG_OBJECT_SIZE = min * 0.1f;
			// Angles between view direction and orbit normal, 60 and 89 degrees in radians, across
			// which TrajectoryAlpha fades an orbit seen close to edge-on.
			SMALL_ORBIT_SCREEN_ANGLE = 60.0 * Math.PI / 180.0;
			BIG_ORBIT_SCREEN_ANGLE = 89.0 * Math.PI / 180.0;

			if (_fadeScript != null) {
				// The fade overlay stays disabled until FadeSpaceOutAnimated turns it on.
				_fadeScript.enabled = false;
			}
		}

		/// <summary>
		/// Evaluated once when the class is set up; FovByScale returns 30 if no viewer is
		/// registered then.
		/// </summary>
		public static float MaxFov = FovByScale(0);
		private static float StarRadius = StarSurface.BaseStarSize;

		public void Init () {
			// Starts rotated a quarter turn about the up axis, with the camera 5e10 units back
			// along the view direction.
			Rotation = QuaternionD.AngleAxis (Math.PI / 2.0, Vector3D.up);			
			cameraManager.CameraDistance = 5e10f;
			Position = -Forward * cameraManager.CameraDistance;

			SkyCore.selection.UpdateSelection += OnUpdateSelection;

			// Alpha applied to objects: orbiting objects fade as time speed rises relative to
			// their orbital period.
			SolarObject.ExternalAlphaFunction = (SolarObject obj) => {
				if (obj.type == SkyObjectType.Satellite) {
					double p = TimeManager.Instance.JDspeed;
					double per = obj.TrajectoryObject.TrajectoryPeriod (TimeManager.Instance.JD);
					// Satellites: ratio of time speed to period x, alpha 1 - 2x, so 0.25 gives 0.5
					// and any ratio of 0.5 or more hides them.
					double x = Math.Abs (p) / per;
					return 1.0f - Mathf.Clamp01 ((float)x * 2.0f);
				} else if (obj.type == SkyObjectType.Mission) {
					double per = obj.TrajectoryObject.TrajectoryPeriod (TimeManager.Instance.JD);
					// Missions fade only when they have a finite period below
					// Trajectory.MaxPeriod, at half the satellite rate: a ratio of 1 gives 0.5.
					if (per != 0 && per < Trajectory.MaxPeriod) {
						double p = TimeManager.Instance.JDspeed;
						double x = Math.Abs (p) / per;
						return 1.0f - Mathf.Clamp01 ((float)x * 0.5f);
					}
				}

				return 1.0f;
			};
		}

		public void OnMove2( Vector2[] pos, Vector2[] deltaPos )
		{
			{
				float d1 = (pos[1] - pos[0]).magnitude;
				float d2 = (pos[1] - deltaPos[1] - pos[0] + deltaPos[0] ).magnitude;

				if( d1 == 0.0f || d2 == 0.0f )
					return;

				float minD = Mathf.Max (20.0f, Screen.dpi / 2.5f);
				float delta = Mathf.Max (0.0f, minD - Mathf.Min (d1, d2));
				d1 += delta;
				d2 += delta;
			}
		}
		
		public static float FovByScale( double scale )
		{
			// The scale argument is not used; the result is the registered viewer's camera field
			// of view, or 30 degrees with no viewer.
			if (SkyCore.skyViewer == null)
				return 30.0f;
			
			return SkyCore.skyViewer.FieldOfView;
		}
		
		public static float ScaleByFov( double fov )
		{
			return 1.0f;
		}
		
		public float Scale
		{
			get
			{
				return innerScale;
			}
			
			set
			{
				// Storing the scale recomputes the field of view through FovByScale and pushes it
				// to the cameras via UpdateFOV.
				innerScale = value;
				innerUniversalFov = FovByScale( value );

				UpdateFOV (cameraFOVbyUniversal (innerUniversalFov));
			}
		}
		
		public float Height
		{
			get
			{
				return cameraManager.MainCamera.pixelHeight;
			}
		}
		
		public float UniversalHeight
		{
			get
			{
				// Longer screen side in pixels, so the value stays the same in portrait and
				// landscape.
				return Mathf.Max (cameraManager.MainCamera.pixelHeight, cameraManager.MainCamera.pixelWidth);
			}
		}
		
		public static float universalFOVbyCamera( double cameraFOV )
		{
			return (float)cameraFOV;
		}
		
		public static float cameraFOVbyUniversal( double universalFOV )
		{
			return (float)universalFOV;
		}
		
		public float UniversalFieldOfView
		{
			get
			{
				return innerUniversalFov;
			}
			
			set
			{
				// Each of the three field-of-view setters keeps innerUniversalFov, innerScale and
				// the trigonometric caches in step before the cameras change.
				innerUniversalFov = value;
				innerScale = ScaleByFov( innerUniversalFov );
				UpdateFOV (cameraFOVbyUniversal( value ));
			}
		}
		
		public double UniversalCos {
			get
			{
				return innerUniversalCos;
			}
		}
		
		public double UniversalTan {
			get
			{
				return innerUniversalTan;
			}
		}
		
		public double Tan {
			get
			{
				return innerTan;
			}
		}
		
		public float FieldOfView
		{
			get
			{
				return cameraManager.MainCamera.fieldOfView;
			}
			
			set
			{
				innerUniversalFov = universalFOVbyCamera( value );
				innerScale = ScaleByFov( innerUniversalFov );

				UpdateFOV (value);
			}
		}

		protected virtual void UpdateFOV( float value )
		{
			// Half-angle values used everywhere else: 60 degrees gives cos 30° ≈ 0.866 and tan ≈
			// 0.577.
			innerUniversalCos = Math.Cos( innerUniversalFov * 0.5f * (Math.PI / 180.0) );
			innerUniversalTan = Math.Tan( innerUniversalFov * 0.5f * (Math.PI / 180.0) );
			innerTan = Math.Tan( value * 0.5f * (Math.PI / 180.0) );
			
			cameraManager.SetFieldOfView (value);
		}
		
		void Update()
		{
			// Reads back whatever field of view the camera has now, so the cached cosine and
			// tangent follow changes made outside this class.
			UniversalFieldOfView = cameraManager.MainCamera.fieldOfView;
			cameraManager.UpdateFOV ();
		}

		Vector3D _zeroPoint = Vector3D.zero;
		
		public void UpdateZeroPoint()
		{
			// The distances below compare how near the camera is to the current tracked object and
			// to the follow object; a missing object counts as infinitely far.
			SkyObject prevZeroPointObject = _trackedObject;
			double prevZeroPointDistance = double.MaxValue;
			
			if (prevZeroPointObject != null) {
				prevZeroPointDistance = (Position - prevZeroPointObject.GetPositionForZeroPoint ()).magnitude;
			}
			
			double followZeroPointDistance = double.MaxValue;
			if (FollowTaggedObject != null) {
				followZeroPointDistance = (Position - FollowObject.GetPositionForZeroPoint ()).magnitude;
			}

			var flyToObject = cameraManager.FlyToObject;
			var flyFromObject = cameraManager.FlyFromObject;

			// No flight: track the follow object. Flight to a star: track that star at once. Any
			// other flight not starting at a star: switch to the follow object only once the
			// camera is at least as close to it as to the old one.
			if (flyFromObject == null && flyToObject == null) {
				_trackedObject = FollowObject;
			} else if (flyToObject != null && flyToObject.type == SkyObjectType.Star) {
				if (_trackedObject != flyToObject) {
					_trackedObject = flyToObject;
					Debug.Log ("Set STAR trackedObject: " + _trackedObject.Title);
				}
			} else if (flyFromObject == null || flyFromObject.type != SkyObjectType.Star) {
				if (followZeroPointDistance <= prevZeroPointDistance) {
					_trackedObject = FollowObject;
				}
			}
			
			// Requires a tracked object by now; its scaled position at the current time becomes
			// the origin for the scene.
			_zeroPoint = _trackedObject.GetScaledRealPosition (TimeManager.Instance.JD);
			
			// Star positions are re-based only when the tracked object changed, so each star's
			// position becomes its real position minus the new zero point.
			if (prevZeroPointObject != TrackedObject) {
				bool needUpdate = false;
				foreach (Star star in Objects.Instance.map[SkyObjectType.Star]) {
					star.position = star.realPosition - _zeroPoint;

					if (star == _trackedObject) {
						needUpdate = true;
					}
				}
				
				SkyCore.starsScript.UpdateStarsPositions (_zeroPoint);
			}
		}
		
		public Vector3D ZeroPoint
		{
			get
			{
				return _zeroPoint;
			}
		}
		
		public double Near
		{
			get
			{
				return cameraManager.MainCamera.nearClipPlane;
			}
		}
		
		public double Far
		{
			get
			{
				return cameraManager.MainCamera.farClipPlane;
			}
		}
		
		public double FarMNear
		{
			get
			{
				return Far - Near;
			}
		}
		
		public const double StarNearClipPlane = 0.1;
		public const double FarMinusNear = 4194304;
		
		Vector3D WTSCPVector = Vector3D.forward;
		
		public Vector3D WorldToScreenCenteredPoint(ref Vector3D world)
		{
			// Rotates the world vector into the camera frame with the camera quaternion; ans is
			// the depth along the view direction.
			double pqx = _observerCameraRotation.x * world.x + _observerCameraRotation.y * world.y + _observerCameraRotation.z * world.z;
			double pqy = _observerCameraRotation.w * world.x - _observerCameraRotation.y * world.z + _observerCameraRotation.z * world.y;
			double pqz = _observerCameraRotation.w * world.y - _observerCameraRotation.z * world.x + _observerCameraRotation.x * world.z;
			double pqw = _observerCameraRotation.w * world.z - _observerCameraRotation.x * world.y + _observerCameraRotation.y * world.x;
			
			double ans = pqx *_observerCameraRotation.z + pqw * _observerCameraRotation.w + pqy * _observerCameraRotation.y - pqz * _observerCameraRotation.x;
			
			// Points on or behind the camera plane return Vector3D.back, whose negative z makes
			// GetVisibility reject them.
			if (ans <= 0.0f)
				return Vector3D.back;
			
			double px = pqx * _observerCameraRotation.x + pqy * _observerCameraRotation.w + pqz * _observerCameraRotation.z - pqw * _observerCameraRotation.y;
			double py = pqx * _observerCameraRotation.y + pqz * _observerCameraRotation.w + pqw * _observerCameraRotation.x - pqy * _observerCameraRotation.z;
			// Perspective scale in pixels from screen centre: for height 1080, tan 0.577 and depth
			// 10, one unit sideways maps to about 93.5 pixels.
			double scale = Screen.height / 2.0 / Tan / ans;
			
			// Only x and y are written; z keeps 1 from Vector3D.forward, which callers read as in
			// front of the camera.
			WTSCPVector.x = px * scale;
			WTSCPVector.y = py * scale;
			
			return WTSCPVector;
		}

		QuaternionD _observerCameraExtRotation = QuaternionD.identity;
		QuaternionD _observerCameraRotation = QuaternionD.identity;
		
		Vector3D _observerCameraDirection = Vector3D.forward;

		CacheEx<SkyObject, int, float> pixelSizeCached;
		CacheEx<SkyObject, int, float> pixelOrbitSizeCached;
		CacheEx<SkyObject, int, double> surfaceRadiusCached;
		CacheEx<SkyObject, int, bool> visibleCached;

		public void InvalidateCaches() {
			pixelSizeCached.Invalidate ();
			pixelOrbitSizeCached.Invalidate ();
			visibleCached.Invalidate ();
			surfaceRadiusCached.Invalidate ();
		}

		private float GetPixelOrbitSize(SkyObject obj) {
			// Zero when the object has no orbit, or no orbit period (see OrbitRadius); otherwise
			// the orbit radius is projected at the object's distance from the camera.
			double r = OrbitRadius (obj);
			if (r == 0.0) {
				return 0.0f;
			}
			
			Vector3D realObjPosition = obj.position;
			double distance = Vector3D.Distance (realObjPosition, Position);
			return SkyUtils.PixelSizeByRadius (Height, Tan, r, distance);
		}
		
		private float GetPixelSize( SkyObject obj )
		{
			{
				// Stars all share StarRadius, so their size depends only on distance; objects that
				// are neither stars nor SolarObject get 0.
				if (obj is Star) {
					
					Vector3D realObjPosition = obj.position;
					double distance = Vector3D.Distance (realObjPosition, Position);
					return SkyUtils.PixelSizeByRadius (Height, Tan, StarRadius, distance);
				}
				else
				{
					SolarObject solarObject = obj as SolarObject;
					if( solarObject == null )
						return 0;

					if (obj.IsElliptical) {
						// Elliptical objects are drawn only while selected or followed, unless a
						// mission is selected.
						if (!IsNeeded (solarObject) && SkyCore.selection.SelectedObjectType != SkyObjectType.Mission) {
							return 0.0f;
						}
					}

					Vector3D realObjPosition = solarObject.position;
					double distance = Vector3D.Distance (realObjPosition, Position);

					double surfaceRadius = SurfaceRadius (solarObject);

					float pixelSize = SkyUtils.PixelSizeByRadius (Height, Tan, surfaceRadius, distance);
					
					// Missions and satellites show their true size only when it reaches the
					// minimum and they are the current or previous selection; otherwise they stay
					// at the minimum marker size.
					if( obj.type == SkyObjectType.Mission || obj.type == SkyObjectType.Satellite )
					{
						if( pixelSize >= solarObject.MinAllowablePixelSize )
						{
							if( obj == SkyCore.selection.SelectedObject || obj == SkyCore.selection.PreviousSelectedObject )
								return pixelSize;
						}
						
						return solarObject.MinAllowablePixelSize;
					}
					
					// Other bodies: true size when large enough; planets, and comets inside the
					// tail distance, are held at the minimum.
					if( pixelSize >= solarObject.MinAllowablePixelSize )
						return pixelSize;
					
					if (obj.type == SkyObjectType.Planet) {
						return solarObject.MinAllowablePixelSize;
					} else if (obj.type == SkyObjectType.Comet) {
						if (solarObject.realPosition.magnitude < SolarObject.MaxCometTailDistance) {
							return solarObject.MinAllowablePixelSize;
						}
					}
					
					if( IsNeeded( solarObject ) || TrackedObject == solarObject )
						return solarObject.MinAllowablePixelSize;
					
					// Remaining bodies fade in with Scale: factor Scale*10-1 clamped to 0..1, so
					// 0.1 gives nothing and 0.2 or more gives the full minimum size.
					return Mathf.Clamp01( Scale * 10f - 1f ) * solarObject.MinAllowablePixelSize;
				}
			}
		}
		
		public float PixelSize( SkyObject obj )
		{
			// The frame count is passed to the cache together with the object, so repeated calls
			// in one frame can reuse the value.
			return pixelSizeCached.CachedData (obj, Time.frameCount);
		}

		public float PixelOrbitSize( SkyObject obj )
		{
			return pixelOrbitSizeCached.CachedData (obj, Time.frameCount);
		}

		public double GetSurfaceRadius( SkyObject obj )
		{
			{
				// Type checks run in this order, so the more specific kinds are handled before the
				// SolarObject branch; anything unmatched falls back to StarRadius.
				if (obj is Santa) {
					return (obj as Santa).SurfaceRadius;
				}
				
				if( obj is Constellation )
					return (obj as Constellation).RadiusInScene;
				
				if( obj is Star )
					return StarRadius;
				
				if( obj is SolarObject )
				{
					SolarObject solar = obj as SolarObject;
					// A zero base radius makes the radius scale itself the radius instead of a
					// multiplier.
					if (solar.baseObject.Radius == 0.0)
						return solar.currentRadiusScale;
					
					return solar.baseObject.Radius * solar.currentRadiusScale;
				}
				
				return StarRadius;
			}
		}
		public double SurfaceRadius( SkyObject obj )
		{
			return surfaceRadiusCached.CachedData (obj, Time.frameCount);
		}

		private bool IsFixedRadiusOrbit(SolarOrbit orbit) {
			IBodyMath mt = orbit.bodyMath;
			// Fixed-radius orbits use one of the three listed ellipse body maths; OrbitRadius uses
			// this to choose between parent distance and trajectory size.
			return (mt is MultiEllipseBodyMath) || (mt is DynamicEllipseBodyMath) || (mt is MergeEllipseBodyMath);
		}
		
		static SolarObject.ExternalAlphaDelegate bij;

		public bool GetVisibility(Vector3D direction, double pixelSize)
		{
			Vector3D localPoint = WorldToScreenCenteredPoint (ref direction);
			if (localPoint.z <= 0) {
				return false;
			}
			// Visible while the centre lies no more than half of pixelSize beyond a screen edge:
			// width 1920 with pixelSize 40 accepts |x| below 980.
			return (2 * Math.Abs (localPoint.x) - Screen.width < pixelSize) && (2 * Math.Abs (localPoint.y) - Screen.height < pixelSize);
		}
		
		public bool GetScreenVisibility(SkyObject obj)
		{
			return GetVisibility (obj.GetDirection (this), PixelSize (obj));
		}
		
		public bool GetFastVisibility(SkyObject obj)
		{
			Vector3D localDirection = obj.GetDirection (this);
			// Cone test against cos of half the universal field of view; it accepts any direction
			// within that angle of Forward when the direction is unit length.
			return Vector3D.Dot (Forward, localDirection) >= UniversalCos;
		}
		
		public bool GetRealVisibility(SkyObject obj)
		{
			// Same rules as the cached visibility but without the shortcut for selected or
			// followed objects.
			return GetVisibility (obj, false);
		}
		
		private bool GetVisibility(SkyObject obj, bool useSelection = true)
		{
			if (useSelection && IsNeeded (obj)) {
				return true;
			}
			
			// While fake sizes are in progress only planets and stars can be visible.
			if (Objects.Instance.FakeSizeProgress != 0f && obj.type != SkyObjectType.Planet && obj.type != SkyObjectType.Star) {
				return false;
			}
			
			if (obj.type == SkyObjectType.Mission || obj.type == SkyObjectType.Satellite) {
				
				MissionSolarObject mission = obj as MissionSolarObject;
				// Missions and satellites are hidden when artificial objects are off (unless
				// selected), outside their launch-to-stop time span, or too faint unless selected.
				if (!States.isArtificialObjects && obj != SkyCore.selection.SelectedObject) {
					return false;
				}
				
				if (TimeManager.Instance.JD < mission.LaunchJD) {
					
					return false;
				}
				
				if (TimeManager.Instance.JD > mission.StopJD) {
					
					return false;
				}
				
				if (!(mission.ExternalAlpha > 0.2f) && obj != SkyCore.selection.SelectedObject) {
					return false;
				}

				BaseSolarObject parentBaseObject = mission.baseObject.Parent (TimeManager.Instance.JD);
				SolarObject parentSolarObject = SkyCore.solar.GetSolarObjectFromBase (parentBaseObject);
				if (IsVisible (parentSolarObject)) {
					Vector3D parentPosition = parentBaseObject.GetPosition (TimeManager.Instance.JD, ZeroPoint);
					Vector3D objPosition = obj.position;
					// Hidden when the segment from the object to the camera passes within the
					// visible parent's radius of its centre, meaning the parent blocks it.
					double separation = Vector3D.DistanceToSegment (parentPosition, objPosition, Position);
					bool noOccultation = separation >= parentBaseObject.Radius;
					if (!noOccultation) {
						return false;
					}
				}

				if (mission.IsPoint) {
					// Point missions are hidden whenever some non-moon planet's distance to them
					// projects to under twice SMALL_ORBIT_SIZE pixels, so they would sit on top of
					// that planet.
					for( int countI = Objects.Instance.planets.Count, idxI = 0; idxI != countI; idxI++ )
					{
						SolarObject planet = Objects.Instance.planets[ idxI ] as SolarObject;
						if (planet == null || planet.IsMoon)
							continue;

						double distance = Vector3D.Distance (planet.position, mission.position);
						
						double localPixelSize = SkyUtils.PixelSizeByRadius (Height, Tan, distance, (Position - planet.position).magnitude);
						
						if (localPixelSize < SMALL_ORBIT_SIZE * 2) {
							return false;
						}
					}
				}

				double parentPixelSize = PixelSize (parentSolarObject);
				// Shown when the parent appears larger than BIG_OBJECT_SIZE and the orbit
				// multiplier is nonzero; otherwise the orbit or the gap to the follow object must
				// exceed BIG_ORBIT_SIZE pixels.
				bool showObject = parentPixelSize > BIG_OBJECT_SIZE && mission.baseObject.OrbitLocalMultiplier != 0.0f;

				if (showObject)
					return true;

				double realOrbitPixelSize = PixelOrbitSize (obj);
				double followObjectSeparation = SkyUtils.PixelSizeByRadius (Height, Tan, (obj.position - FollowObject.position).magnitude, cameraManager.CameraDistance);

				return Math.Max (followObjectSeparation, realOrbitPixelSize) > BIG_ORBIT_SIZE;
			}
			else
			{
				// A camera inside targetScale times the surface radius (less a 0.1 shift) hides
				// the body: with radius 1 the Sun hides within 1.2 units; the id pairs below are
				// exempt.
				double targetScale = SkyCoreBase.SelectedObject is MissionSolarObject ? 1.00005 : (obj == Objects.sun ? 1.1 : 1.01);
				float posShiftOrbitSize = 0.1f;
				if (Vector3D.Distance (Position, obj.position) - posShiftOrbitSize <= targetScale * SurfaceRadius (obj)) {
					if (obj.id != 1000012 || SkyCoreBase.SelectedObject.id != 200400603) {
						if (obj.id != 3 || obj.type != SkyObjectType.Planet) {
							if (SkyCoreBase.SelectedObject.id != 199600801 || obj.id != 2000433) {								
								return false; 
							}
						}
					}
				}
				
				// For this mission and comet pairing, a stationary mission hides the comet when
				// the camera distance is below 2e-4 or when the mission is followed and the camera
				// is not flying.
				if (SkyCoreBase.SelectedObject is MissionSolarObject && SkyCoreBase.SelectedObject.id == 200400603) {
					if (obj.type == SkyObjectType.Comet && obj.id == 1000012) {
						if( SkyCoreBase.SelectedObject.IsStationar() )
						{
							double obsAlt = cameraManager.CameraDistance;
							
							if (obsAlt < 2e-4) {
								return false;
							}
							
							if (!cameraManager.Flying && SkyCoreBase.SelectedObject == FollowObject) {
								return false;
							}
						}
					}
				}
				
				if (obj is SolarObject) {
					// Elliptical bodies appear only when selected, previously selected, or the
					// current parent of a selected mission.
					if (obj.IsElliptical) {
						
						bool isInitialParnstEarth = false;
						
						if( SkyCore.selection.SelectedObject is MissionSolarObject )
						{
							SkyObject selParent = SkyCore.selection.SelectedObject.GetParent(TimeManager.Instance.JD);
							if( selParent == obj )
							{
								isInitialParnstEarth = true;
							}
						}
						
						if (!isInitialParnstEarth && SkyCore.selection.SelectedObject != obj && SkyCore.selection.PreviousSelectedObject != obj) {
							return false;
						}												
					}
					
					float orbitSize = PixelOrbitSize (obj);
					// Bodies without orbit or period (orbit size 0 and period 0) stay visible;
					// others need an orbit larger than SMALL_ORBIT_SIZE pixels.
					return orbitSize > SMALL_ORBIT_SIZE || (orbitSize == 0 && (obj as SolarObject).baseObject.Period (TimeManager.Instance.JD) == 0);
				}			
				
				float pixel = PixelSize (obj);
				// Objects that are not SolarObject need a positive pixel size and a position on
				// screen.
				return pixel > 0 && GetVisibility (obj.GetDirection (this), pixel);
			}
		}

		public bool IsVisible( SkyObject obj )
		{
			return visibleCached.CachedData( obj, Time.frameCount );
		}
		
		public bool IsNeeded( SkyObject obj )
		{
			// Needed objects bypass size and distance culling: the selection, the followed object,
			// and one asteroid paired with one mission by id.
			return 
				SkyCore.selection.SelectedObject == obj || 
				FollowObject == obj || 
				(SkyCoreBase.SelectedObject is MissionSolarObject && SkyCoreBase.SelectedObject.id == 201605701 && obj.type == SkyObjectType.Asteroid && obj.id == 2101955);
		}
		
		public int LODNumber( SolarObject solarObject )
		{
			if (solarObject is MissionSolarObject)
			{
				if( solarObject is SatelliteSolarObject )
				{
					// Satellites get level 2 only while selected or previously selected; every
					// other mission gets level 0.
					if( SkyCore.selection.SelectedObject == solarObject || SkyCore.selection.PreviousSelectedObject == solarObject )
						return 2;
					
					return 0;
				}
				
				return 0;
			}
			
			double Taph = Math.Tan (TargetFov (solarObject) * 0.5 * (Math.PI / 180.0));
			float height = UniversalHeight;
			float pixelSize = PixelSize (solarObject);
			
			int lod = 0;
			
			// Pixel size picks the level, for example 100 pixels gives 2; the result is capped at
			// FeatureAvailability.TextureMaxLod.
			if (pixelSize < 32.0f) {
				lod = 0;
			} else if (pixelSize < 64.0f) {
				lod = 1;
			} else if (pixelSize < 384.0f) {
				lod = 2;
			} else if (pixelSize < 768.0f) {
				lod = 3;
			} else if (pixelSize < 1536.0f) {
				lod = 4;
			} else {
				lod = 5;
			}
			
			if (lod > FeatureAvailability.TextureMaxLod) {
				lod = FeatureAvailability.TextureMaxLod;
			}
			
			return lod;
		}
		
		public float LODCoef( SolarObject solarObject, float minLOD, float maxLOD )
		{
			
			double Taph = Math.Tan (TargetFov (solarObject) * 0.5 * (Math.PI / 180.0));
			
			float height = UniversalHeight;
			
			float pixelSize = SkyUtils.PixelSizeByRadius (height, Taph, SkyCore.Viewer.SurfaceRadius (solarObject), SkyCore.InfoTargetDistance (solarObject));
			// Level log2(2·size)-6: 32 pixels gives 0 and 256 gives 3, clamped to the range and
			// mapped to 0..1, so with range 0..4 the value 256 gives 0.75; minLOD and maxLOD must
			// differ.
			float lod = Mathf.Clamp (Mathf.Log (pixelSize * 2, 2) - 6, minLOD, maxLOD);
			
			lod = (lod - minLOD) / (maxLOD - minLOD);
			
			return lod;
		}

		public float TrajectoryAlpha( ITrajectoryObject obj ) 
		{
			// Inspector override shows every trajectory fully.
			if (SkyCore.Instance.TrajectoryAlphaOneForInspector) {
				return 1;
			}

			double t = TimeManager.Instance.JD + obj.TrajectoryTimeShift;
			Vector3D focus = obj.TrajectoryFocus( t, this, true ) - Position;
			double focusRadius = focus.magnitude;
			
			double r = obj.TrajectorySize(t, true);
			
			// k rises from 0 to 1 as the orbit grows from SMALL_ORBIT_SIZE to BIG_ORBIT_SIZE
			// pixels; with 20 and 100 an orbit of 60 pixels gives 0.5.
			double ps = SkyUtils.PixelSizeByRadius(Height, Tan, r, focusRadius);
			double k = MathEx.clamp01( ( ps - SMALL_ORBIT_SIZE ) / ( BIG_ORBIT_SIZE - SMALL_ORBIT_SIZE ) );
			
			double planetAlphaSvid = 1.0f;
			SolarTrajectoryObject solarTrajectory = obj as SolarTrajectoryObject;
			if (k > 0) {
				if (solarTrajectory == null || !solarTrajectory.solar.IsPoint) {
					Vector3D objPosition = obj.TrajectoryPosition (t, true);
					double distanceObjPlus = (objPosition + focus).magnitude;
					double objSize = obj.TrajectoryObjectSize (true);
					
					double pixelSize = SkyUtils.PixelSizeByRadius (Height, Tan, objSize, distanceObjPlus);
					// The orbit fades out as the body itself grows from SMALL_OBJECT_SIZE to
					// BIG_OBJECT_SIZE pixels; point objects skip this factor.
					planetAlphaSvid = MathEx.clamp01 ((BIG_OBJECT_SIZE - pixelSize) / (BIG_OBJECT_SIZE - SMALL_OBJECT_SIZE));
				}
			}
			
			// более универсально через PixelOrbitSize, но там просчет по map, 
			// по этому возьмем priod у obj.TrajectoryPeriod
			
			double angleSvid = 1.0f;
			
			if (k * planetAlphaSvid > 0 && solarTrajectory != null && !(solarTrajectory.solar is MissionSolarObject)) {
				Vector3D tsp = obj.TrajectoryPosition (t, true);
				
				// A second sample a thousandth of a period later gives the direction of motion; if
				// it matches, the first sample is moved back instead so the difference is nonzero.
				double startSvidPeriod = obj.TrajectoryPeriod (t) / 1000.0;
				
				Vector3D tsp2 = obj.TrajectoryPosition (t + startSvidPeriod, true);
				
				if (tsp2 == tsp)
					tsp = obj.TrajectoryPosition (t - startSvidPeriod, true);
				
				Vector3D p = Vector3D.Cross (tsp, tsp2 - tsp).normalized;
				
				// Angle between view and orbit normal: 0 when the orbit is seen face-on, 90
				// degrees edge-on; the factor is 1 up to 60 degrees, 0 from 89, 0.5 at 74.5.
				double angle = Math.Acos (Math.Abs (Vector3D.Dot (Forward, p)));
				
				angleSvid = MathEx.clamp01 ((BIG_ORBIT_SCREEN_ANGLE - angle) / (BIG_ORBIT_SCREEN_ANGLE - SMALL_ORBIT_SCREEN_ANGLE));
			}
			
			double zeroPointAlphaSvid = 1.0f;
			
			if (k * planetAlphaSvid * angleSvid > 0) {
				double followSize = PixelSize (FollowObject) / UnityEngine.Screen.height;
				
				if (solarTrajectory != null && !(solarTrajectory.solar is MissionSolarObject)) {
					
					// When the body is hidden or off screen, the orbit fades as the follow object
					// fills from StarNearClipPlane (0.1) to half of the screen height.
					if(!IsVisible(solarTrajectory.solar) || !GetScreenVisibility(solarTrajectory.solar))
						zeroPointAlphaSvid = 1.0 - MathEx.RemapToRange(followSize, StarNearClipPlane, 0.5, 0.0, 1.0);
				}
			}
			
			if (SkyCore.Instance.LogSelectedObjectTrajectoryAlphaForInspector && solarTrajectory != null && solarTrajectory.solar == SkyCore.selection.SelectedObject) {
				Debug.Log ("Trajectory alpha " + k + " " + planetAlphaSvid + " " + angleSvid + " " + zeroPointAlphaSvid);
			}
			
			// Each factor is computed only while the product of the previous ones is positive, and
			// the final alpha is their product.
			float targetValue = (float)(k * planetAlphaSvid * angleSvid * zeroPointAlphaSvid);
			
			float currentValue = TrajectoryManager.Instance.GetTrajectory( obj, this ).Alpha;
			// Moves the trajectory's current alpha toward the target with step Time.deltaTime * 5,
			// so the change spreads over frames.
			MathEx.go_to( ref currentValue, targetValue, Time.deltaTime * 5f );
			return currentValue;
		}
		
		public bool FadeSpaceInAnimated(Action<bool> completion)
		{
			// Returns false when no fade script is assigned; the completion callback is then never
			// called.
			if (_fadeScript == null) {
				return false;
			}
			
			_fadeScript.FadeSpaceInAnimated ((bool finished) => {
				if (finished) {
					// The overlay is disabled only after the fade-in finishes, so an interrupted
					// fade leaves it enabled.
					_fadeScript.enabled = false;
				}
				if (completion != null) {
					completion (finished);
				}
			});
			
			return true;
		}
		
		public bool FadeSpaceOutAnimated(Action<bool> completion)
		{
			if (_fadeScript == null) {
				return false;
			}
			
			// Fading out needs the overlay enabled first, since Awake and a finished fade-in
			// disable it.
			if (!_fadeScript.enabled) {
				_fadeScript.enabled = true;
			}
			
			_fadeScript.FadeSpaceOutAnimated ((bool finished) => {
				if (completion != null) {
					completion (finished);
				}
			});
			
			return true;
		}

		public double OrbitRadius( SkyObject obj )
		{
			if (obj.TrajectoryObject == null) {
				return 0.0;
			}

			double t = TimeManager.Instance.JD;
			double objectOrbitPeriod = obj.TrajectoryObject.TrajectoryPeriod (t);
			MissionSolarObject mission = obj as MissionSolarObject;
			SolarObject followSolarObject = FollowObject as SolarObject;
			// For the selected mission the radius is meant to cover the whole trip around the
			// followed body.
			if (mission != null && mission == SkyCore.selection.SelectedObject) {
				bool isInitialParentEarth = false;
				
				BaseSolarObject currentBaseObject = mission.baseObject;
				
				int currentBaseObjectOrbitIndexByJD = currentBaseObject.OrbitIndexByJD (t);
				SolarOrbit currentBaseObjectOrbitByJD = currentBaseObject.orbits [currentBaseObjectOrbitIndexByJD];
				
				SolarOrbit followBaseObjectFixedRadiusOrbit = null;
				
				// Searches later orbit phases for one that circles the followed body with a
				// fixed-radius model.
				while (currentBaseObjectOrbitIndexByJD < currentBaseObject.orbits.Count - 1) {
					++currentBaseObjectOrbitIndexByJD;

					SolarOrbit testOrbit = currentBaseObject.orbits [currentBaseObjectOrbitIndexByJD];
					if (testOrbit.parent == followSolarObject.baseObject && IsFixedRadiusOrbit(testOrbit)) {
						followBaseObjectFixedRadiusOrbit = testOrbit;
						break;
					}
				}

				bool isFixedRadiusOrbit = IsFixedRadiusOrbit(currentBaseObjectOrbitByJD);
				
				// Unless the current orbit is fixed-radius around the followed body, the radius is
				// 1.2 times the mission's distance from that body, raised to 1.2 times the later
				// orbit's size if one was found.
				isInitialParentEarth = !isFixedRadiusOrbit || (currentBaseObjectOrbitByJD.parent != followSolarObject.baseObject);

				if (isInitialParentEarth) {
					
					Vector3D vectSun = mission.baseObject.GetHeliocentricEclipticPosition (t);
					
					if (followSolarObject != null && followSolarObject != mission) {
						Vector3D vectEarth = followSolarObject.baseObject.GetHeliocentricEclipticPosition (t);
						vectSun -= vectEarth;
					}

					double heliocentricAlpha = 1.2 * vectSun.magnitude;
					double minHeliocentricAlpha = heliocentricAlpha;
					
					if (followBaseObjectFixedRadiusOrbit != null) {
						double tmpHeliocentricAlpha = followBaseObjectFixedRadiusOrbit.orbit.OrbitSize (t) * 1.2;
						minHeliocentricAlpha = Math.Max (tmpHeliocentricAlpha, minHeliocentricAlpha);
					}

					return minHeliocentricAlpha;
				} else {
					if (objectOrbitPeriod == 0) {
						return 0.0;
					}
					
					// Otherwise, and for every other object, the trajectory size is used (1.2
					// times for the selected mission), or 0 when the period is zero.
					return obj.TrajectoryObject.TrajectorySize (t, true) * 1.2;
				} 
			} else {
				if (objectOrbitPeriod == 0) {
					return 0.0;
				}
				
				return obj.TrajectoryObject.TrajectorySize (t, true);
			}
		}

		
		/// <summary>
		/// Pairs an object with the follow level tag ("base", "auto", "solar" or "star") that
		/// UpdateFollowedObject reads to choose the next step.
		/// </summary>
		public class TaggedSkyObject
		{
			private SkyObject SkyObj;
			private string Tag;
			
			public TaggedSkyObject( SkyObject _followSkyObject, string _followTag )
			{
				SkyObj = _followSkyObject;
				Tag = _followTag;
			}
			
			public SkyObject GetObj()
			{
				return SkyObj;
			}
			
			public string GetTag()
			{
				return Tag;
			}
		}
	}
}
