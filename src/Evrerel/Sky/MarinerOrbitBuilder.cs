/*
 * Builds a chain that flies past Venus and then Mercury. The chain runs from a launch from Earth,
 * to a Sun-centred transfer to a Venus flyby at stages[0], to a second transfer to Mercury at
 * stages[1]. Three back-to-back Sun-centred ellipses then run until stopJD. Each flyby point is
 * the planet's heliocentric position moved out by a multiple of its radius; the Venus point and
 * velocity are also rotated and scaled. The second transfer's end state is read from the ellipse
 * chain, so the chain is built before that transfer.
 */
using System;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
  public class MarinerOrbitBuilder : OrbitBuilder
  {
    public MarinerOrbitBuilder() {}

    public override List<SolarOrbit> CreateOrbits( SolarObject obj, MissionData missionData, SolarObject parent )
    {
      BaseSolarObject earth = Objects.earth.baseObject;
      BaseSolarObject sun = Objects.sun.baseObject;
      BaseSolarObject venus = Objects.Instance.SolarObjectByTag( "Venus" ).baseObject;
      BaseSolarObject mercury = Objects.Instance.SolarObjectByTag( "Mercury" ).baseObject;

      IBodyMath sunBody = sun.orbits[0].bodyMath;
      IBodyMath venusBody = venus.orbits[0].bodyMath;
      IBodyMath mercuryBody = mercury.orbits[0].bodyMath;

      // Launch lasts 1/36 day, i.e. 40 minutes.
      double venusInjectionJD = missionData.launchJD + 1d / 36d;
      // Segment boundaries: stages[0] pairs with Venus, stages[1..3] with Mercury.
      double[] stages = new double[] { 2442084.0423611114d, 2442136.1990509257d, 2442312.2493055556d, 2442488.2773495372d };

      LaunchBodyMath launchBody = new LaunchBodyMath( earth.orbits[0].bodyMath, null, missionData.launchJD, venusInjectionJD, LaunchLonLatAlt( missionData ), 0d );
      SolarOrbit launchOrbit = new SolarOrbit( obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launchBody, false );
      launchOrbit.startJD = missionData.launchJD;
      launchOrbit.finishJD = venusInjectionJD;

      // Flyby offsets as multiples of the target planet's radius, one per entry of stages.
      double[] deltaR = new double[] { 1.96d * venus.Radius, 1.29d * mercury.Radius, 20.27d * mercury.Radius, 1.13d * mercury.Radius };
      Vector3D startPos, startVel;
      // Transfer starts from the launch body's heliocentric state at venusInjectionJD.
      TwoPointSplineBodyMath.SetStartXS( sunBody, launchBody, venusInjectionJD, out startPos, out startVel );
      Vector3D[] finishPositions = new Vector3D[4];
      Vector3D[] finishVelocities = new Vector3D[4];
      TwoPointSplineBodyMath.SetFinishXS( sunBody, venusBody, stages[0], out finishPositions[0], out finishVelocities[0] );
      // Moves the Venus point by deltaR[0] along its direction turned 45° about down; its velocity
      // is turned 18° and scaled by 1.4.
      finishPositions[0] += ( QuaternionD.AngleAxis( 45d * Math.PI / 180d, Vector3D.down ) * finishPositions[0].normalized ) * deltaR[0];
      finishVelocities[0] = 1.4d * ( QuaternionD.AngleAxis( 18d * Math.PI / 180d, Vector3D.down ) * finishVelocities[0] );

      for ( int i = 1; i != 4; ++i ) {
        TwoPointSplineBodyMath.SetFinishXS( sunBody, mercuryBody, stages[i], out finishPositions[i], out finishVelocities[i] );
        // Scaling by 1 + d/|r| pushes the point radially out to length |r| + d.
        finishPositions[i] *= 1d + deltaR[i] / finishPositions[i].magnitude;
      }

      BaseBodyMath launchOrbitBody = new TwoPointCircleBodyMath( startPos, finishPositions[0], startVel, finishVelocities[0], venusInjectionJD, stages[0] );
      SolarOrbit venusOrbit = new SolarOrbit( obj.name + " transvenus", sun, SolarOrbit.OrbitType.Passing, launchOrbitBody, false );
      venusOrbit.startJD = venusInjectionJD;
      venusOrbit.finishJD = stages[0];

      List<EllipticalOrbit> orbits = new List<EllipticalOrbit>();
      for ( int i = 1; i != 4; ++i ) {
        // j is 2, 3, 3, so the periods are stages[2]−stages[1], stages[3]−stages[2], and that last
        // span again.
        int j = Math.Min( 3, i + 1 );
        // Pericenter is the flyby distance times 6371, eccentricity fixed at 0.25, epoch at the
        // flyby date.
        EllipticalOrbit ellipse = new EllipticalOrbit( finishPositions[i].magnitude * 6371d, 0.25d, 0d, 0d, 0d, 0d, stages[j] - stages[j - 1], stages[i], false );
        ellipse.SetPlaneRotation( finishPositions[i].normalized, -Math.PI / 2d );
        orbits.Add( ellipse );
      }

      MultiEllipseBodyMath multiEllipse = new MultiEllipseBodyMath( orbits );
      SolarOrbit ellipses = new SolarOrbit( obj.name + " ellipses", sun, SolarOrbit.OrbitType.Orbiting, multiEllipse, false );
      ellipses.startJD = stages[1];
      ellipses.finishJD = missionData.stopJD;
      // Replaces the Mercury endpoint computed above with the chain's own state at stages[1],
      // which the second transfer then ends on.
      TwoPointSplineBodyMath.SetFinishXS( sunBody, multiEllipse, stages[1], out finishPositions[1], out finishVelocities[1] );
      // Starts from the adjusted Venus state, the same one the first transfer ends with.
      TwoPointCircleBodyMath circleBody = new TwoPointCircleBodyMath( finishPositions[0], finishPositions[1], finishVelocities[0], finishVelocities[1], stages[0], stages[1] );
      SolarOrbit mercury2Orbit = new SolarOrbit( obj.name + " merc", sun, SolarOrbit.OrbitType.Passing, circleBody, false );
      mercury2Orbit.startJD = stages[0];
      mercury2Orbit.finishJD = stages[1];

      return new List<SolarOrbit> { launchOrbit, venusOrbit, mercury2Orbit, ellipses };
    }
  }
}
