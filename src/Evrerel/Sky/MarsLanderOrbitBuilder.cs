/*
 * Builds a Mars lander chain: a launch, a Sun-centred spline loaded by object name, a Bezier drop
 * to Mars, and a stationary final state from a per-object touchdown date. The spline is cut at the
 * earlier of its last date and 0.1 day before touchdown. The drop bridges from that cut to the
 * stationary body.
 */
using System;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
  public class MarsLanderOrbitBuilder : OrbitBuilder
  {
    public MarsLanderOrbitBuilder() {}

    public override List<SolarOrbit> CreateOrbits( SolarObject obj, MissionData missionData, SolarObject parent )
    {
      BaseSolarObject earth = Objects.earth.baseObject;
      BaseSolarObject sun = Objects.sun.baseObject;
      BaseSolarObject mars = parent.baseObject;
      double stationaryJD;
      // Touchdown date per object id; any other id throws.
      if ( obj.id == 200302701 )
        stationaryJD = 2453008.690972222d;
      else if ( obj.id == 200303201 )
        stationaryJD = 2453029.7118055555d;
      else if ( obj.id == 201107001 )
        stationaryJD = 2456145.720798611d;
      else if ( obj.id == 200703401 )
        stationaryJD = 2454612.495648148d;
      else
        throw new InvalidOperationException( "Unknown Mars Lander" );

      SplineBodyMath spline = new SplineBodyMath( "MissionOrbits/" + obj.name );

      SolarOrbit passOrbit = new SolarOrbit( obj.name + " spline", sun, SolarOrbit.OrbitType.Passing, spline, false );
      // e.g. a spline ending after touchdown is cut at stationaryJD − 0.1.
      double splineFinishJD = Math.Min( spline.LastJD, stationaryJD - 0.1d );
      passOrbit.finishJD = splineFinishJD;
      SolarOrbit launch;
      double finishLaunchJD = spline.FirstJD;
      // One object gets an explicit 0.06-day launch instead of CreateLaunch, and the spline is
      // bent to start from that launch's final position.
      if ( obj.id == 200303201 ) {
        finishLaunchJD = missionData.launchJD + 0.06d;
        LaunchBodyMath launchBody = new LaunchBodyMath( earth.orbits[0].bodyMath, null, missionData.launchJD, finishLaunchJD, LaunchLonLatAlt( missionData ), 0d );
        launchBody.SetAxisCorrection( mars.orbits[0].bodyMath );
        launch = new SolarOrbit( obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launchBody, false );
        launch.startJD = missionData.launchJD;
        launch.finishJD = finishLaunchJD;
        Vector3D pos = launchBody.Cache.GetRealPositionFromCache( finishLaunchJD );
        spline.StartCorrection( pos, finishLaunchJD, 1d );
      } else {
        launch = CreateLaunch( missionData, earth, spline, finishLaunchJD );
      }

      // finishLaunchJD is the spline's FirstJD except in the explicit-launch case, where it is
      // launchJD + 0.06.
      spline.MinValidDate = finishLaunchJD;
      passOrbit.startJD = finishLaunchJD;
      SolarOrbit stationary = CreateStationary( missionData, parent );
      stationary.startJD = stationaryJD;
      // Blends from the spline at splineFinishJD to the stationary body at stationaryJD in Mars's
      // frame; SetLanding follows.
      BezierBodyMath bezierBody = new BezierBodyMath( mars.orbits[0].bodyMath, spline, stationary.bodyMath, splineFinishJD, stationaryJD, 0.1d, 1d );
      bezierBody.SetLanding( 1d );
      SolarOrbit drop = new SolarOrbit( obj.name + " drop", mars, SolarOrbit.OrbitType.Orbiting, bezierBody, false );
      drop.startJD = splineFinishJD;
      drop.finishJD = stationaryJD;
      return new List<SolarOrbit>( new SolarOrbit[] {
        launch,
        passOrbit,
        drop,
        stationary,
      } );
    }
  }
}
