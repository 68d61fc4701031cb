/*
 * Builds four orbits for a mission that goes from Earth to an orbit around a second body. A launch
 * runs into a spline, loaded by object name, that passes Earth until its last date. A merge
 * segment around the Moon then spans the next half day, using the Moon's, the spline's and the
 * final orbit's body math. The final orbit comes from CreateOrbiting around parent.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
  public class LroOrbitBuilder : OrbitBuilder
  {
    public LroOrbitBuilder() {}

    public override List<SolarOrbit> CreateOrbits( SolarObject obj, MissionData missionData, SolarObject parent )
    {
      BaseSolarObject earth = Objects.earth.baseObject;
      BaseSolarObject moon = Objects.moon.baseObject;
      SplineBodyMath splineBody = new SplineBodyMath( "MissionOrbits/" + obj.name );
      double earthOrbitJD = splineBody.LastJD;
      // The merge window is 0.5 day past the spline's end; the final orbit starts only then.
      double moonOrbitJD = splineBody.LastJD + 0.5d;

      SolarOrbit passOrbit = new SolarOrbit( obj.name + " spline", earth, SolarOrbit.OrbitType.Passing, splineBody, false );
      passOrbit.startJD = splineBody.FirstJD;
      passOrbit.finishJD = earthOrbitJD;

      SolarOrbit leo = CreateLaunch( missionData, earth, splineBody, splineBody.FirstJD );
      // Built with Earth's equator frame although its parent is the passed-in body.
      SolarOrbit mare = CreateOrbiting( missionData, parent, earth.EquatorFrame );
      mare.startJD = moonOrbitJD;
      // Blends from splineBody at earthOrbitJD to mare's body math at moonOrbitJD; the Moon's own
      // body math comes first.
      MergeEllipseBodyMath mergeEllipseBody = new MergeEllipseBodyMath( moon.orbits[0].bodyMath, splineBody, mare.bodyMath, earthOrbitJD, moonOrbitJD );
      SolarOrbit mergeOrbit = new SolarOrbit( obj.name + " merge", moon, SolarOrbit.OrbitType.Orbiting, mergeEllipseBody, mare.regularOrbit );
      mergeOrbit.startJD = earthOrbitJD;
      mergeOrbit.finishJD = moonOrbitJD;

      return new List<SolarOrbit>(new SolarOrbit[] {
        leo,
        passOrbit,
        mergeOrbit,
        mare,
      });
    }
  }
}
