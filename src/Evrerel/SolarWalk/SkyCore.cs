using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The program's start: the one object the player creates. On Awake it loads the settings,
	/// installs the clock and the hooks, fills the catalogue, builds the scene, initialises the
	/// viewer and the solar system and selects the Earth; then each frame, before the scene's
	/// components update, it moves the clock and the positions.
	/// The scene comes from the prefab Prefabs/Scene: an inactive root whose children are the
	/// scene's root objects, taken out one by one so each wakes in the order the code needs.
	/// </summary>
	public class SkyCore : SkyCoreBase
	{
		/// <summary>
		/// The scene's root objects, in the order they wake: the interface before the viewer,
		/// whose camera control goes below the interface.
		/// </summary>
		static readonly string[] SceneRoots =
		{
			"Interface", "SkyViewer", "Sky", "Selection", "Captions", "PanelManager", "CamerasEffects", "BlurScreen",
			"SpaceSoundLoader", "FPSmeter"
		};

		public static SkyCore Instance { get; private set; }
		public static SkyViewerScript skyViewer { get; private set; }
		public static SelectionScript selection { get; private set; }
		public static SolarScript solar { get; private set; }
		public static SolarWalkStarsScript starsScript { get; private set; }
		public static INavigator navigator { get; private set; }

		public bool TrajectoryAlphaOneForInspector;
		public bool LogSelectedObjectTrajectoryAlphaForInspector;

		/// <summary>
		/// True from the start until the first flight (out to the solar system and in to the
		/// Earth) ends or a touch breaks it.
		/// </summary>
		public bool InitialFlight { get; private set; }

		void Awake()
		{
			Instance = this;

			States.Load();
			SolarWalkTimeManager clock = SolarWalkTimeManager.Instance;
			SetHooks();

			// The catalogue lives as long as the program; a later start (after the scene was
			// destroyed) keeps it.
			if (Objects.Instance.solarObjects == null)
			{
				Objects.Instance.Fill();
				Objects.Instance.FillNinth();
				Objects.Instance.FillMissionsFromProvider(MissionDataProvider.Instance);
			}
			Objects.Instance.UpdateRealPositions(clock.JD);
			Objects.Instance.UpdatePositions(Vector3D.zero, clock.JD);

			Transform scene = ((GameObject)Instantiate(Resources.Load("Prefabs/Scene"))).transform;
			skyViewer = scene.Find("SkyViewer").GetComponent<SkyViewerScript>();
			selection = scene.Find("Selection").GetComponent<SelectionScript>();
			solar = scene.Find("Sky/Solar").GetComponent<SolarScript>();
			starsScript = scene.Find("Sky/Stars").GetComponent<SolarWalkStarsScript>();
			Viewer = skyViewer;
			Selection = selection;
			navigator = new EarthNavigator();
			TrajectoryManager.Instance = new TrajectoryManager(scene.Find("Sky/Trajectories"), Resources.Load<GameObject>("Prefabs/Trajectory"));
			foreach (string name in SceneRoots)
			{
				scene.Find(name).SetParent(null, false);
			}
			Destroy(scene.gameObject);

			skyViewer.Init();
			solar.Init();
			// Once a start, as solar.Init asks for the asteroids and comets: the calendar and the
			// satellite categories ask their servers for newer files.
			CalendarProvider.Instance.UpdateData(null);
			Objects.Instance.RequestSatellites();
			InterfaceScript.Instance.SetProviders(new SolarWalkSearchProvider(), CalendarProvider.Instance);

			InterfaceScript.Instance.SetOrreryMode(States.isOrreryMode, true);
			skyViewer.InvalidateCaches();
			selection.SelectedObject = Objects.earth;
			InitialFlight = true;
		}

		/// <summary>
		/// Where the program's parts find their models, colours and satellites. The surfaces name
		/// the folder of their models themselves (Asteroids, Comets, Dwarfs, Missions, Fakeland,
		/// Interiors, under the resources' root); satellite models lie in Satellites.
		/// </summary>
		static void SetHooks()
		{
			PathManager.MissionSurfacePathPrefix = solarObject => solarObject is SatelliteSolarObject ? "Satellites" : string.Empty;
			PathManager.FakelandSurfacePathPrefix = solarObject => string.Empty;
			PathManager.InteriorSurfacePathPrefix = () => string.Empty;
			PathManager.SatelliteModelPathPrefix = () => "Satellites";
			PathManager.AsteroidSurfacePathPrefix = () => string.Empty;
			PathManager.DwarfSurfacePathPrefix = () => string.Empty;
			PathManager.CometSurfacePathPrefix = () => string.Empty;
			PathManager.SmallSurfacePathPrefix = () => string.Empty;

			VisualState.GetColorByKey = (key, defaultKey) =>
			{
				Color color;
				return Styles.Instance.ColorByKey(key, out color) ? color : Styles.Instance.ColorByKey(defaultKey);
			};
			Styles.Instance.OnModeChanged -= VisualState.StyleChanged;
			Styles.Instance.OnModeChanged += VisualState.StyleChanged;

			SatellitesCollection.priorityCategories = new List<string> { SolarScript.MainCategoryName };
		}

		void Update()
		{
			double jd = TimeManager.Instance.Update();
			Objects.Instance.UpdateRealPositions(jd);
			skyViewer.UpdateFollowedObject();
			skyViewer.UpdateZeroPoint();
			Objects.Instance.UpdatePositions(skyViewer.ZeroPoint, jd);
			skyViewer.InvalidateCaches();
			starsScript.UpdateSelectedStar(selection.SelectedObject as Star);
			MouseManager.Update();

			if (InitialFlight && !skyViewer.cameraManager.Flying)
				InitialFlight = false;
		}

		/// <summary>
		/// A touch during the first flight skips the rest of it: the camera, turned as it is,
		/// goes to the distance at which the flight would have framed the selection.
		/// </summary>
		public void BreakInitialFlight()
		{
			if (!InitialFlight)
				return;
			InitialFlight = false;
			var solarObject = selection.SelectedObject as SolarObject;
			skyViewer.cameraManager.FixCamera(solarObject == null ? (double?)null : InfoTargetDistance(solarObject), null, true);
		}

		/// <summary>
		/// Sets the clock's speed range for what the camera now follows: at most a tenth of its
		/// period per second, so an orbit takes at least ten seconds (the whole range for a body
		/// without a period). optimal switches to the optimal speed.
		/// </summary>
		public void UpdateSpeedForCurrentView(bool optimal)
		{
			SkyObject followed = skyViewer.FollowObject;
			double period = followed == null || followed.TrajectoryObject == null ? 0 : followed.TrajectoryObject.TrajectoryPeriod(TimeManager.Instance.JD);
			SolarWalkTimeManager.Instance.UpdateSpeeds(period > 0 ? period / 10 : double.MaxValue);
			if (optimal)
				SolarWalkTimeManager.Instance.IsOptimal(true);
		}

		/// <summary>
		/// The distance at which the camera frames the body when it is selected: its radius fills
		/// 0.7 of the screen height (0.5 for a body on a stationary orbit).
		/// </summary>
		public static double InfoTargetDistance(SolarObject solarObject)
		{
			double fill = solarObject.IsStationar() ? 0.5 : 0.7;
			return Viewer.SurfaceRadius(solarObject) / (Viewer.Tan * fill);
		}
	}
}
