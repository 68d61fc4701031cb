/*
 * Unity component that gives one SolarObject its scene presence. Create instantiates a point body
 * and, for selectable objects, a surface body from Resources prefabs; both are parented here and
 * start inactive. Each frame Update moves the transform to solarObject.position, sets visibility
 * and calls ChangeState to fade between point and surface, loading or unloading surface resources
 * around the switch. Create must run before the first Update, which reads solarObject without a
 * null check; only OnEnable guards it.
 */
using System;
using System.Linq;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	public class SolarGameObject : SkyGameObject
	{
		public SolarObject solarObject;
		private BaseBody surfaceBody;
		private BaseBody pointBody;

		public float OrbitLocalMultiplierforEditor;
		public float OrbitGlobalMultiplierForEditor;

		public SolarGameObject()
		{
		}
		
		public override SkyObject SkyObject { get { return solarObject; } }
		public BaseBody BodyObject { get { return surfaceBody; } }

		public void Create(SolarObject solarObject)
		{
			this.solarObject = solarObject;
			name = solarObject.tag;
			// With ModelType.None both bodies stay null, and Update only moves the transform.
			if (solarObject.ObjectModelType != ModelType.None)
			{
				surfaceBody = LoadSurface();
				pointBody = LoadPoint();
				InitSurfaceState();
				if (SkyCoreBase.Viewer.IsNeeded(solarObject) && null != surfaceBody)
				{
					surfaceBody.LoadResources();
				}
			}
		}

		private BaseBody LoadPoint()
		{
			switch (solarObject.type)
			{
			case SkyObjectType.Comet: return CreateBody<PointBody>("CometPoint");
			case SkyObjectType.Mission: return CreateBody<PointBody>("MissionPoint");
			case SkyObjectType.Satellite: return CreateBody<PointBody>("SatellitePoint");
			case SkyObjectType.Planet:
				if (solarObject.id == 0) 
				{
					return CreateBody<PointBody>("SunPoint");
				}
				return CreateBody<PointBody>("Point");
			default : return CreateBody<PointBody>("Point");
			}
		}

		/// <summary>
		/// Maps the tag to a prefab name, and later checks override earlier ones. E.g. an Asteroid
		/// tagged "Ceres" becomes "DefaultAsteroidWithPrefab", while a Dwarf tagged "Vesta" first
		/// becomes "AsteroidWithPrefab" and then, matching no dwarf name, "DefaultDwarfWithPrefab".
		/// </summary>
		private BaseBody LoadSurface()
		{
			if (!solarObject.IsSelectable)
			{
				return null;
			}

			string tag = solarObject.tag;
			if (tag == "Earth" && !FeatureAvailability.SupportHIEarth)
			{
				tag = "EarthLow";
			}
			if (tag == "Sun" && !FeatureAvailability.SupportHIEarth)
			{
				tag = "SunLow";
			}
			if (tag.StartsWith("67P") || tag.StartsWith("9P"))
			{
				tag = "CometWithPrefab";
			}
			if ((new []{ "Eros", "Bennu", "1I_", "Itokawa", "Vesta", "Mathilde", "Ryugu"}).Any(x =>tag.StartsWith(x)))
			{
				tag = "AsteroidWithPrefab";
			}
			else if (solarObject.type == SkyObjectType.Asteroid)
			{
				tag = "DefaultAsteroidWithPrefab";
			}
			if (solarObject.type == SkyObjectType.Dwarf &&
			    (! (new []{ "Eris", "Makemake", "Haumea", "Sedna"}).Any(x =>tag.StartsWith(x))))
			{
				tag = "DefaultDwarfWithPrefab";
			}

			var b = CreateBody<SolarBody>(tag);
			if (null != b)
			{
				return b;
			}
			else
			{
				// No prefab under the derived name, so a generic prefab is chosen by type; this
				// can still return null.
				switch (solarObject.type)
				{
					case SkyObjectType.Dwarf: return CreateBody<SolarBody>("Dwarf");
					case SkyObjectType.Asteroid: return CreateBody<SolarBody>("Asteroid");
					case SkyObjectType.Comet: return CreateBody<SolarBody>("Comet");
					case SkyObjectType.Mission:
						return CreateBody<SolarBody>(solarObject.IsStationaryMission ? "LandingMission" : "Mission");
					case SkyObjectType.Satellite: return CreateBody<SolarBody>("Mission");
					default:
						if (solarObject.ObjectModelType == ModelType.Simple)
						{
							return CreateBody<SolarBody>("PlanetBody");
						}
						return CreateBody<SolarBody>("PlanetHardBody");
				}	
			}
		}
		
		/// <summary>
		/// Returns null when Prefabs/Solar/&lt;name&gt; is missing; otherwise the instance is
		/// initialised for solarObject and deactivated, leaving ChangeState to show it.
		/// </summary>
		BaseBody CreateBody<T>(String name) where T : BaseBody
		{
			GameObject prefab = Resources.Load("Prefabs/Solar/" + name) as GameObject;
			if (prefab == null) 
			{
				return null;
			}
			var body = (BaseBody) Instantiate(prefab).GetComponent<T>();
			body.transform.parent = transform;
			body.Init(solarObject, new SolarBodyProvider(solarObject), transparentSorter);
			body.gameObject.SetActive(false);
			
			return body;
		}

		public void ResetSolarObject(SolarObject solarObj)
		{
			solarObject = solarObj;
			// Either body may be null when Create did not build it.
			if (null != surfaceBody)
			{
				surfaceBody.UpdateSolarObject(solarObj);
			}
			if (null != pointBody)
			{
				pointBody.UpdateSolarObject(solarObj);
			}
		}

		static public float InitSurfaceStateTime = 0;
		/// <summary>
		/// With both bodies inactive, ChangeState activates the surface at once; satellites are
		/// left to Update.
		/// </summary>
		void InitSurfaceState()
		{
			if (!solarObject.IsPoint && surfaceBody != null)
			{
				if (solarObject is SatelliteSolarObject)
				{
					return;
				}
				ChangeState(pointBody, surfaceBody);
			}
		}

		void OnEnable()
		{
			if (solarObject != null)
			{
				Update();
			}
		}

		void Update()
		{
			OrbitLocalMultiplierforEditor = solarObject.baseObject.OrbitLocalMultiplier;
			OrbitGlobalMultiplierForEditor = solarObject.baseObject.OrbitGlobalMultiplier;
			transform.localPosition = (Vector3)solarObject.position;

			if (null != pointBody)
			{
				bool isPoint = solarObject.IsPoint;
				bool isShown = SkyCoreBase.Viewer.IsVisible(solarObject);
				pointBody.IsVisible = isShown;
				if (null != surfaceBody)
				{
					surfaceBody.IsVisible = isShown;
				}

				// Falls back to the point when the object is a point or hidden, unless it has a
				// landing mission for InfoState.skyObject; with no surface, ChangeState just
				// activates the point.
				if (isPoint || (!isShown && !solarObject.HasLandingMission(InfoState.skyObject)))
				{
					ChangeState(surfaceBody, pointBody);
				}

				// Чтобы при просмотре очищать старые ресурсы, разрядка памяти
				if (FeatureAvailability.SupportPreloadSelectedObject && isPoint && null != surfaceBody)
				{
					bool surfaceBodyIsReady = surfaceBody.IsReady;
					if (!surfaceBodyIsReady && SkyCoreBase.IsBusy(solarObject))
					{
						surfaceBody.LoadResources();
					}
					if (surfaceBodyIsReady && !SkyCoreBase.IsBusy(solarObject) && !surfaceBody.gameObject.activeInHierarchy)
					{
						surfaceBody.UnloadResources();
					}
				}
				// The surface is shown only after IsReady turns true: loading is requested first,
				// and ChangeState runs on a later frame.
				if (!isPoint && pointBody.IsVisible && null != surfaceBody)
				{
					if (!surfaceBody.IsReady)
					{
						surfaceBody.LoadResources();
					}
					else
					{
						ChangeState(pointBody, surfaceBody);
					}
				}
			}
		}
		
		/// <summary>
		/// Driven once per frame, this advances a cross-fade over several calls. The first call
		/// sets opacity targets and activates to; while both are active, a fade heading the other
		/// way is turned around; once to.opacity reaches 1.0, from is deactivated and unloaded if
		/// the object is not busy. A null side just hides or shows the other.
		/// </summary>
		void ChangeState(BaseBody from, BaseBody to)
		{
			if (null == to && null == from)
			{
				return;
			}

			if (null == to)
			{
				if (from.gameObject.activeSelf)
				{
					from.gameObject.SetActive(false);
				}
				return;
			}

			if (null == from)
			{
				if (!to.gameObject.activeSelf)
				{
					to.gameObject.SetActive(true);
				}
				return;
			}
			
			if (from.gameObject.activeSelf && !to.gameObject.activeSelf)
			{
				from.OpacityState = false;
				to.OpacityState = true;
				to.UpdateTransformation();
				to.gameObject.SetActive(true);
			}
			else if (from.gameObject.activeSelf && to.gameObject.activeSelf && to.OpacityState == false)
			{
				from.OpacityState = false;
				to.OpacityState = true;
			}
			else if (from.gameObject.activeSelf && to.gameObject.activeSelf && to.opacity == 1.0f)
			{
				from.gameObject.SetActive(false);
				if (!SkyCoreBase.IsBusy(solarObject))
				{
					from.UnloadResources();
				}
			}
			else if (!from.gameObject.activeSelf && !to.gameObject.activeSelf)
			{
				to.OpacityState = true;
				to.UpdateTransformation();
				to.gameObject.SetActive(true);
			}
		}
	}
}
