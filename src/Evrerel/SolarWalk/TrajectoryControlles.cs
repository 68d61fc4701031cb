/*
 * Shows orbit trajectories in the sky viewer: planets when States.isOrbits is on, and the selected
 * object whenever it is not a planet. Update watches isOrbits for changes. When it turns off,
 * every trajectory except the selected object's is hidden, and when it turns on they are shown
 * again. Update also ticks TrajectoryManager every frame.
 */
using UnityEngine;
using Debug = Evrerel.Debug;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	public class TrajectoryControlles : MonoBehaviour
	{
		/// <summary>
		/// Read when a trajectory is shown, so changing them affects only later ShowTrajectory
		/// calls.
		/// </summary>
		public static double PlanetTrajectoryDotPart = 0.75;
		public static double MissionTrajectoryDotPart = 0.75;

		/// <summary>
		/// Starts false, so when isOrbits is true the first Update counts as a change and reruns
		/// the show pass, in which trajectories already shown are skipped.
		/// </summary>
		bool previousVisible;

		void Start()
		{
			if( States.isOrbits )
			{
				var planets = Objects.Instance.map[SkyObjectType.Planet];
				foreach( SolarObject planet in planets )
					ShowObjectTrajectory( planet );
			}

			if( !Objects.Instance.map[SkyObjectType.Planet].Contains( SkyCore.selection.SelectedObject ) )
				ShowObjectTrajectory( SkyCore.selection.SelectedObject );
		}

		public static void ShowObjectTrajectory( SkyObject obj )
		{
			// A trajectory that is already shown is left as it is, so repeated calls add nothing.
			if( TrajectoryManager.Instance.GetTrajectoryObjects( SkyCore.skyViewer ).Contains( obj.TrajectoryObject ) )
				return;

			if( obj.type == SkyObjectType.Planet )
			{
				Color color;
				bool result = Styles.Instance.ColorByKey( "objectColor" + obj.name, out color );
				if( !result )
				{
					// Without a style color, a random vector is normalized to unit length, e.g.
					// (1, 1, 0) becomes about (0.71, 0.71, 0).
					var clr = new Vector3( 
											UnityEngine.Random.Range( 0f, 1f ), 
											UnityEngine.Random.Range( 0f, 1f ),
											UnityEngine.Random.Range( 0f, 1f ) ).normalized;
					color = new Color( clr.x, clr.y, clr.z, 1 );
				}
				TrajectoryManager.Instance.ShowTrajectory( obj.TrajectoryObject, SkyCore.skyViewer, obj.name, PlanetTrajectoryDotPart, color, color );
			}
			else
			{
				double dotPart = obj is MissionSolarObject ? MissionTrajectoryDotPart : PlanetTrajectoryDotPart;
				TrajectoryManager.Instance.ShowTrajectory( obj.TrajectoryObject, SkyCore.skyViewer, obj.name, dotPart, Styles.Instance.ColorByKey( "lineSelectedColor" ), Styles.Instance.ColorByKey( "dotSelectedColor" ) );
			}
		}

		void Update()
		{
			if( States.isOrbits != previousVisible ) // The visibility of trajectories was changed
			{
				if( !States.isOrbits )
				{
					var trajetories = TrajectoryManager.Instance.GetTrajectoryObjects( SkyCore.skyViewer );
					for( int i = trajetories.Count - 1; i >= 0; i-- ) // Foreach cannot be used since trajectories can be changed in the loop
					{
						var trajectory = trajetories[i];

						// The selected object's trajectory stays visible even with orbits turned
						// off.
						if( SkyCore.selection.SelectedObject.TrajectoryObject != null )
							if( trajectory == SkyCore.selection.SelectedObject.TrajectoryObject )
								continue;

						TrajectoryManager.Instance.HideTrajectory( trajectory, SkyCore.skyViewer );
					}
				}
				else
				{
					for( int i = 0; i != Objects.Instance.planets.Count; i ++ ) // Foreach cannot be used since conetnst can be changed in the loop
					{
						var planet = Objects.Instance.planets[i] as SolarObject;
						ShowObjectTrajectory(planet);
					}

					if( !Objects.Instance.map[SkyObjectType.Planet].Contains( SkyCore.selection.SelectedObject ) )
						ShowObjectTrajectory( SkyCore.selection.SelectedObject );
				}

				previousVisible = States.isOrbits;
			}

			TrajectoryManager.Instance.Update( false );
		}
	}
}
