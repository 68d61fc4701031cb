/*
 * Builds a Mars orbiter chain of launch, Sun-centred transfer and Mars orbit, with per-object
 * launch length and insertion date. For one object the Mars orbit starts at eccentricity 0.5 and
 * relaxes to the target while its plane slerps to the target elements. For the other it uses the
 * target elements directly. The transfer is a two-point spline from the launch body to the Mars
 * body, so both exist before it is built.
 */
using System;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
  public class MarsOrbiterOrbitBuilder : OrbitBuilder
  {
    public MarsOrbiterOrbitBuilder() {}

    public override List<SolarOrbit> CreateOrbits( SolarObject obj, MissionData missionData, SolarObject parent )
    {
      BaseSolarObject earth = Objects.earth.baseObject;
      BaseSolarObject sun = Objects.sun.baseObject;
      BaseSolarObject mars = parent.baseObject;

      // Launch lasts 0.043 or 0.012 day; any other id throws.
      double endLaunchJD, insertionJD;
      if ( obj.id == 200502901 ) {
        endLaunchJD = missionData.launchJD + 0.043d;
        insertionJD = 2453805.3916666666d;
      } else if ( obj.id == 197104901 ) {
        endLaunchJD = missionData.launchJD + 0.012d;
        insertionJD = 2441288d;
      } else {
        throw new InvalidOperationException( "Unknown Mars Orbiter" );
      }

      LaunchBodyMath launchBody = new LaunchBodyMath( earth.orbits[0].bodyMath, null, missionData.launchJD, endLaunchJD, LaunchLonLatAlt( missionData ), 0d );
      launchBody.SetAxisCorrection( mars.orbits[0].bodyMath );
      SolarOrbit launch = new SolarOrbit( obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launchBody, false );
      launch.startJD = missionData.launchJD;
      launch.finishJD = endLaunchJD;

      DynamicEllipseBodyMath marsCenteredOrbitBody = null;
      OrbitData orbitData = missionData.OrbitData;
      // Angle between forward and Mars's heliocentric position at insertion; the · 360 / π / 2
      // below treats it as radians and turns it into degrees.
      double shiftFromPerimars = Vector3D.Angle( Vector3D.forward, mars.GetPosition( insertionJD, Vector3D.zero ) );
      if ( obj.id == 200502901 ) {
        // Starting eccentricity before the blend toward orbitData.Eccentricity.
        double srcEccentricity = 0.5d;
        QuaternionD dstPlaneRotation = EllipticalOrbit.PlaneRotation( orbitData.Inclination, orbitData.AscendingNode, orbitData.ArgOfPericenter );
        EllipticalOrbit ellipse = new EllipticalOrbit(
          AstroConstants.Pericenter( orbitData.SemiMajorAxis, orbitData.Eccentricity ), srcEccentricity,
          0d, 0d, 90d + shiftFromPerimars * 360d / Math.PI / 2d, 180d,
          orbitData.Period, insertionJD, false
        );
        marsCenteredOrbitBody = new DynamicEllipseBodyMath( ellipse, BodyMath.EclipticFrame );
        marsCenteredOrbitBody.GetPlaneRotation = ( jd ) => {
          // Plane goes from the ellipse's initial plane to the target over 50 days after
          // insertion.
          double frac = MathEx.clamp01( ( jd - insertionJD ) / 50d );
          return QuaternionD.Slerp( ellipse.orbitPlaneRotation, dstPlaneRotation, frac );
        };
        marsCenteredOrbitBody.GetEccentricity = ( jd ) => {
          // Holds 0.5 for half a period after insertion, then blends over two periods; e.g. at
          // insertion + 1.5 periods frac is 0.5, giving the mean of 0.5 and the target.
          double frac = MathEx.clamp01( ( jd - insertionJD - orbitData.Period / 2d ) / ( 2d * orbitData.Period ) );
          return srcEccentricity * ( 1d - frac ) + orbitData.Eccentricity * frac;
        };
      } else {
        // Target eccentricity and inclination are used from the start, with no reshaping
        // delegates.
        EllipticalOrbit ellipse = new EllipticalOrbit(
          AstroConstants.Pericenter( orbitData.SemiMajorAxis, orbitData.Eccentricity ), orbitData.Eccentricity,
          orbitData.Inclination, 0d, -90d + shiftFromPerimars * 360d / Math.PI / 2d, 0d,
          orbitData.Period, insertionJD, false
        );
        marsCenteredOrbitBody = new DynamicEllipseBodyMath( ellipse, BodyMath.EclipticFrame );
      }

      SolarOrbit marsOrbit = new SolarOrbit( missionData.name, mars, SolarOrbit.OrbitType.Orbiting, marsCenteredOrbitBody, false );
      marsOrbit.startJD = insertionJD;
      // Spans endLaunchJD to insertionJD between the launch body and the Mars body.
      TwoPointSplineBodyMath transmarsBody = new TwoPointSplineBodyMath( sun.orbits[0].bodyMath, launchBody, marsCenteredOrbitBody, endLaunchJD, insertionJD );
      SolarOrbit transmarsOrbit = new SolarOrbit( obj.name + " transmars", sun, SolarOrbit.OrbitType.Passing, transmarsBody, false );
      transmarsOrbit.startJD = endLaunchJD;
      transmarsOrbit.finishJD = insertionJD;

      return new List<SolarOrbit> { launch, transmarsOrbit, marsOrbit };
    }
  }
}
