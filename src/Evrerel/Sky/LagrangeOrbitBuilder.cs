/*
 * Builds the three orbits for a spacecraft bound for a Sun–Earth Lagrange point: a launch, a
 * transfer, and a final orbit about the Lagrange point. The mission id picks the launch length,
 * the Lagrange index, a factor passed to LagrangeBodyMath and a phase value. The id then picks one
 * of four ways to build the transfer: a reshaping ellipse around Earth, a chain of six ellipses, a
 * two-point pass, or a spline loaded by object name. Each branch starts the Lagrange body's
 * Lissajous deviation at the date its transfer ends. The final Lagrange orbit then begins at that
 * same date.
 */
using System;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
  /// <summary>
  /// Only the mission ids tested in CreateOrbits are supported; any other id throws before any
  /// orbit is built.
  /// </summary>
  public class LagrangeOrbitBuilder : OrbitBuilder
  {
    public LagrangeOrbitBuilder() {}

    /// <summary>
    /// Returns launch, transfer and Lagrange orbits in time order; parent is not read.
    /// </summary>
    public override List<SolarOrbit> CreateOrbits( SolarObject obj, MissionData missionData, SolarObject parent )
    {
      BaseSolarObject earth = Objects.earth.baseObject;
      BaseSolarObject sun = Objects.sun.baseObject;
      IBodyMath earthBody = earth.orbits[0].bodyMath;
      SolarOrbit launchOrbit = null;
      // Lagrange index handed to LagrangeBodyMath; only one listed id sets it to 2.
      int lagrange = 1;
      // Days from launchJD to the end of launch; every non-throwing branch assigns it, and the
      // six-ellipse branch also uses it as the period of its first, circular ellipse.
      double launchDur;
      double lagrangeFactor = 1d;
      // Phase argument for LissajoisDeviation, read only by the two-point and spline branches; the
      // other two branches pass 0.
      double deltaPhase = 0d;
      if ( missionData.id == 199407101 ) {
        launchDur = 0.07d;
        lagrangeFactor = 1.002d;
      } else if ( missionData.id == 199506501 ) {
        launchDur = 0.07d;
        lagrangeFactor = 1.001d;
        deltaPhase = 30d;
      } else if ( missionData.id == 199704501 ) {
        launchDur = 0.07d;
        lagrangeFactor = 1.001d;
      } else if ( missionData.id == 201500701 ) {
        launchDur = 3d / 100d;
        deltaPhase = 45d;
      } else if ( missionData.id == 201507001 ) {
        launchDur = 6d / 100d;
      } else if ( missionData.id == 201307401 ) {
        launchDur = 3d / 100d;
        lagrange = 2;
        deltaPhase = 170d;
      } else {
        throw new InvalidOperationException( "Unknown Lagrange" );
      }

      // End of the launch and start of the transfer, e.g. launchJD + 0.07 for the first three ids.
      double finishLaunchJD = missionData.launchJD + launchDur;
      // Built before branching because every branch reads its positions or cache and installs its
      // GetDeviation.
      LagrangeBodyMath earthSunLagrange = new LagrangeBodyMath( sun.orbits[0].bodyMath, earthBody, LagrangeBodyMath.EarthToSunMassRatio, lagrangeFactor, lagrange );
      // Parented to the Sun; its startJD is set at the end from whichever finishJD the branch
      // chose.
      SolarOrbit lagrangeOrbit = new SolarOrbit( obj.name + " lagrange", sun, SolarOrbit.OrbitType.Orbiting, earthSunLagrange, false );
      if ( missionData.id == 199407101 ) {
        double orbitDur = 17.5d;
        double lastApopsisJD = 2453005.5d;
        double apopsis = 70.63255375922147d;
        // Radial gap between Earth's and the Lagrange point's distance from the Sun at
        // lastApopsisJD; it becomes the apocenter the ellipse grows toward.
        double lastApopsis = earthBody.GetPosition( lastApopsisJD ).magnitude - earthSunLagrange.GetPosition( lastApopsisJD ).magnitude;
        double pericenter = 1.1d;
        double lastPericenter = 5d;
        Vector3D earthDir = earthBody.GetPosition( finishLaunchJD ).normalized;
        // e = (ra − rp)/(ra + rp); with 70.63 and 1.1 this is about 0.969.
        double ecc = ( apopsis - pericenter ) / ( apopsis + pericenter );

        EllipticalOrbit ellipse = new EllipticalOrbit( pericenter * 6371d, ecc, 0d, 0d, 0d, 0d, orbitDur, finishLaunchJD, false );
        // Plane is set from Earth's heliocentric direction; GetPlaneRotation below recomputes it
        // per date so the plane follows Earth.
        ellipse.SetPlaneRotation( earthDir, -Math.PI / 2d );
        DynamicEllipseBodyMath dynamicEllipse = new DynamicEllipseBodyMath( ellipse, BodyMath.EclipticFrame );

        // Pericenter moves linearly from 1.1 to 5 (times 6371) between finishLaunchJD and
        // lastApopsisJD, then holds because frac is clamped to [0,1].
        dynamicEllipse.GetPericenter = ( jd ) => {
          double frac = MathEx.clamp01( ( jd - finishLaunchJD ) / ( lastApopsisJD - finishLaunchJD ) );
          return ( pericenter * ( 1d - frac ) + lastPericenter * frac ) * 6371d;
        };

        // Uses the same interpolation as the pericenter, so at frac 0 it equals ecc and at frac 1
        // it is (lastApopsis − 5)/(lastApopsis + 5).
        dynamicEllipse.GetEccentricity = ( jd ) => {
          double frac = MathEx.clamp01( ( jd - finishLaunchJD ) / ( lastApopsisJD - finishLaunchJD ) );
          double a = apopsis * ( 1d - frac ) + lastApopsis * frac;
          double p = pericenter * ( 1d - frac ) + lastPericenter * frac;
          return ( a - p ) / ( a + p );
        };

        dynamicEllipse.GetPlaneRotation = ( jd ) => {
          Vector3D pos = earthBody.GetPosition( jd ).normalized;
          return EllipticalOrbit.PlaneRotation( pos, -Math.PI / 2d );
        };

        // Called only after the shape delegates are set; insertion is placed half of the period at
        // that returned date later.
        double perigeeJD = dynamicEllipse.CalculateDynamicPeriods( finishLaunchJD, lastApopsisJD );
        double lastPeriod = dynamicEllipse.OrbitPeriod( perigeeJD );
        double insertionJD = perigeeJD + lastPeriod / 2d;

        // Lissajous motion starts at insertionJD, the date the transfer segment ends.
        earthSunLagrange.GetDeviation = ( jd ) => earthSunLagrange.LissajoisDeviation( jd, insertionJD, 100d, 25d, 0d, 1.1d, 1.3d, 0.1d );

        Vector3D earthPos = earth.GetPosition( insertionJD, Vector3D.zero );
        // Lagrange position at insertion relative to Earth, plus lastApopsis along Earth's
        // direction; GetCorrection fades this offset in.
        Vector3D delta = earthSunLagrange.Cache.GetPositionFromCache( insertionJD ) - earthPos + earthPos.normalized * lastApopsis;
        dynamicEllipse.GetCorrection = (jd) => {
          if ( jd < perigeeJD )
            return Vector3D.zero;
          // frac runs 0→1 over the half period from perigeeJD to insertionJD; the cosine maps 0→0,
          // 0.5→0.5, 1→1 for a smooth ramp to the full offset at insertion.
          double frac = ( jd - perigeeJD ) * 2d / lastPeriod;
          frac = Math.Cos( Math.PI * ( 1d - frac ) ) * 0.5d + 0.5d;
          return delta * frac;
        };

        launchOrbit = new SolarOrbit( obj.name + " ellipse", earth, SolarOrbit.OrbitType.Orbiting, dynamicEllipse, false );
        launchOrbit.finishJD = insertionJD;
      } else if ( missionData.id == 201507001 ) {
        double insertionJD = 2457434.5;
        // Shared pericenter of every ellipse in the chain.
        double RH = 6562.13d;
        double period = launchDur;
        // Despite its name, holds the Earth–Lagrange radial gap at the fixed insertionJD; scaled
        // by 6371 it becomes the sixth apocenter.
        double lastPeriod = earthBody.GetPosition( insertionJD ).magnitude - earthSunLagrange.GetPosition( insertionJD ).magnitude;
        List<EllipticalOrbit> ellipses = new List<EllipticalOrbit>();
        double jd = finishLaunchJD;
        for ( int i = 0; i != 6; ++i ) {
          // Far radius (stored as pericenter): RH·(i+1)², i.e. RH, 4RH, 9RH, 16RH, 25RH, then the
          // Lagrange gap for i = 5.
          double pericenter = i < 5 ? RH * Math.Pow( 1d + i, 2d ) : lastPeriod * 6371d;
          // For i = 0 both radii equal RH, so the first ellipse is a circle.
          double ecc = ( pericenter - RH ) / ( pericenter + RH );
          // Period scales with semi-major axis^1.5 against a circle of radius RH lasting
          // launchDur; i = 1 gives a = 2.5RH and period ≈ 3.95·launchDur.
          period = launchDur * Math.Pow( ( pericenter + RH ) / ( 2d * RH ), 1.5d );
          EllipticalOrbit ellipticalOrbit = new EllipticalOrbit( RH, ecc, 0d, 0d, 0d, 0d, period, jd, false );
          // Each plane follows Earth's direction at the middle of that ellipse's time span.
          ellipticalOrbit.SetPlaneRotation( earthBody.GetPosition( jd + period / 2d ).normalized, -Math.PI / 2d );
          ellipses.Add( ellipticalOrbit );
          // Ellipses run back to back, so jd ends at the chain's last date.
          jd += period;
        }

        MultiEllipseBodyMath multiEllipse = new MultiEllipseBodyMath( ellipses );
        launchOrbit = new SolarOrbit( obj.name + " ellipses", earth, SolarOrbit.OrbitType.Orbiting, multiEllipse, false );

        // Half of the last ellipse's period before the chain ends; period still holds that last
        // value here.
        insertionJD = jd - period / 2d;
        double LissajoisR = 50d;

        earthSunLagrange.GetDeviation = ( jdate ) => earthSunLagrange.LissajoisDeviation( jdate, insertionJD, 87d, LissajoisR, 0d, 4d / 3d, 4d / 3d, 0.5d );

        Vector3D earthPos = earthBody.GetPosition( insertionJD );
        QuaternionD lookrot = QuaternionD.LookRotation( -earthPos.normalized, Vector3D.up );
        Vector3D fromMultiEllipse = multiEllipse.GetPosition( insertionJD ) + lookrot * ( Vector3D.up * LissajoisR );
        // Offset still missing at insertion between the Lagrange position and the chain position
        // raised by LissajoisR along lookrot's up, all relative to Earth.
        Vector3D delta = earthSunLagrange.Cache.GetPositionFromCache( insertionJD ) - fromMultiEllipse - earthPos;
        multiEllipse.GetCorrection = (jdate) => {
          // frac is 1 until the last half period, then falls to 0 at insertionJD. pos goes (0,0) →
          // (1,0.5) → (0,1), and delta's weight cos(fracπ/2) goes 0 → 1. At insertion this adds
          // LissajoisR along lookrot's up plus the full delta.
          double frac = MathEx.clamp01( ( insertionJD - jdate ) * 2d / period );
          Vector3D pos = new Vector3D( Math.Sin( frac * Math.PI ), 0.5d + 0.5d * Math.Cos( frac * Math.PI ), 0d );
          pos = LissajoisR * ( lookrot * pos );
          return pos + delta * Math.Cos( frac * Math.PI / 2d );
        };

        launchOrbit.finishJD = insertionJD;
      } else if ( missionData.id == 199704501 ) {
        // The pass lasts a fixed 115 days after launch ends.
        double insertionJD = finishLaunchJD + 115d;

        earthSunLagrange.GetDeviation = ( jd ) => earthSunLagrange.LissajoisDeviation( jd, insertionJD, -100d, 25d, deltaPhase, 1.1d, 1.3d, 0.1d );

        // Earth's direction at launch end, turned 171° about up and scaled by 1.1.
        Vector3D ap = QuaternionD.AngleAxis( 171d * Math.PI / 180d, Vector3D.up ) * earthBody.GetPosition( finishLaunchJD ).normalized * 1.1d;
        // Perpendicular to ap and up, with length 6000·π/180 ≈ 104.7.
        Vector3D pe = Vector3D.Cross( ap, Vector3D.up ).normalized * ( 6000d * Math.PI / 180d );
        ApolloTwoPointBodyMath apolloPass = new ApolloTwoPointBodyMath( earthBody, ap, pe, earthSunLagrange, finishLaunchJD, insertionJD, 1d );

        launchOrbit = new SolarOrbit( obj.name + " pass", earth, SolarOrbit.OrbitType.Orbiting, apolloPass, false );
        launchOrbit.finishJD = insertionJD;
      } else {
        // Remaining ids load a precomputed spline named after the object; this transfer is
        // Sun-centred and Passing, unlike the Earth-centred branches.
        SplineBodyMath spline = new SplineBodyMath( "MissionOrbits/" + obj.name );
        launchOrbit = new SolarOrbit( obj.name + " spline", sun, SolarOrbit.OrbitType.Passing, spline, false );
        launchOrbit.finishJD = spline.LastJD;

        earthSunLagrange.GetDeviation = ( jd ) => earthSunLagrange.LissajoisDeviation( jd, spline.LastJD, 100d, 25d, deltaPhase, 1d, 1d, 0.2d );
        // The Lagrange body is handed over with its deviation already installed, using the same
        // 100 as the deviation call.
        spline.FinishCorrection( earthSunLagrange, spline.LastJD, 100d );
      }

      // Overrides any start the spline itself defines, so every transfer begins where launch ends.
      launchOrbit.startJD = finishLaunchJD;
      lagrangeOrbit.startJD = launchOrbit.finishJD;
      // CreateLaunch receives the transfer's body math and finishLaunchJD, the date the transfer
      // starts.
      SolarOrbit launch = CreateLaunch( missionData, earth, launchOrbit.bodyMath, finishLaunchJD );
      return new List<SolarOrbit>() { launch, launchOrbit, lagrangeOrbit };

    }
  }
}
