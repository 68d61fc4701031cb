/*
 * Builds an Earth-to-Mars chain. It starts with a launch and an Earth orbit that begins as a
 * circle of radius RH and stretches linearly to a 6971/221371 perigee/apogee pair by
 * marsInjectionJD. A Sun-centred spline then joins the Earth orbit to a Mars orbit built from the
 * mission's orbit data. Over 50 days the Mars orbit's plane turns to its target. Both
 * planet-centred bodies are built before the transfer, which reads their caches for the hand-off
 * distances and interpolates its altitude between them.
 */
using System;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
  public class MangalyaanOrbitBuilder : OrbitBuilder
  {
    public MangalyaanOrbitBuilder() {}

    public override List<SolarOrbit> CreateOrbits( SolarObject obj, MissionData missionData, SolarObject parent )
    {
      BaseSolarObject earth = Objects.earth.baseObject;
      BaseSolarObject sun = Objects.sun.baseObject;
      BaseSolarObject mars = parent.baseObject;

      double geoJD = missionData.launchJD + 0.1d;
      double marsInjectionJD = 2456627.304861111d;
      double insertionJD = 2456925;
      double RH = 6562.13d;
      // Starts circular (eccentricity 0) with pericenter RH; the delegates below reshape it over
      // time.
      EllipticalOrbit geoEllipse = new EllipticalOrbit( RH, 0d, 0d, 0d, 0d, 0d, 0.06d, geoJD, false );
      // Plane fixed from Earth's direction at marsInjectionJD, not at launch.
      geoEllipse.SetPlaneRotation( earth.GetPosition( marsInjectionJD, Vector3D.zero ).normalized, -Math.PI / 2d );
      DynamicEllipseBodyMath geoEllipseBody = new DynamicEllipseBodyMath( geoEllipse, BodyMath.EclipticFrame );

      double perigee = 6971d;
      double apogee = 221371d;
      geoEllipseBody.GetEccentricity = ( jd ) => {
        double frac = MathEx.clamp01( ( jd - geoJD ) / ( marsInjectionJD - geoJD ) );
        double p = RH * ( 1d - frac ) + perigee * frac;
        double a = RH * ( 1d - frac ) + apogee * frac;
        // 1 − 2/(a/p + 1) equals (a − p)/(a + p): at frac 0 it is 0, at frac 1 it is 214400/228342
        // ≈ 0.939.
        return 1d - 2d / ( a / p + 1d );
      };

      geoEllipseBody.GetPericenter = ( jd ) => {
        double frac = MathEx.clamp01( ( jd - geoJD ) / ( marsInjectionJD - geoJD ) );
        return RH * ( 1d - frac ) + perigee * frac;
      };
      // Called after both delegates are set; the returned date ends the Earth orbit and starts the
      // transfer.
      double transmarsJD = geoEllipseBody.CalculateDynamicPeriods( geoJD, marsInjectionJD );
      SolarOrbit geoOrbit = new SolarOrbit( missionData.name + " geo", earth, SolarOrbit.OrbitType.Orbiting, geoEllipseBody, false );
      geoOrbit.startJD = geoJD;
      geoOrbit.finishJD = transmarsJD;

      SolarOrbit launch = CreateLaunch( missionData, earth, geoEllipseBody, geoJD );

      OrbitData orbitData = missionData.OrbitData;
      EllipticalOrbit marsEllipse = new EllipticalOrbit(
        AstroConstants.Pericenter( orbitData.SemiMajorAxis, orbitData.Eccentricity ), orbitData.Eccentricity, 180d,
        0d, 0d, 0d, orbitData.Period, insertionJD, false
      );
      // Target plane from the mission's inclination, ascending node and argument of pericenter.
      QuaternionD dstPlaneRotation = EllipticalOrbit.PlaneRotation( orbitData.Inclination, orbitData.AscendingNode, orbitData.ArgOfPericenter );
      DynamicEllipseBodyMath marsEllipseBody = new DynamicEllipseBodyMath( marsEllipse, BodyMath.EclipticFrame );
      marsEllipseBody.GetPlaneRotation = ( jd ) => {
        // Slerps from the ellipse's initial plane to the target over 50 days after insertion, then
        // stays at the target because frac is clamped.
        double frac = MathEx.clamp01( ( jd - insertionJD ) / 50d );
        return QuaternionD.Slerp( marsEllipse.orbitPlaneRotation, dstPlaneRotation, frac );
      };
      // Regular flag follows the target eccentricity.
      SolarOrbit marsOrbit = new SolarOrbit( missionData.name, mars, SolarOrbit.OrbitType.Orbiting, marsEllipseBody, OrbitBuilder.IsRegular( orbitData.Eccentricity ) );
      marsOrbit.startJD = insertionJD;

      // Distances from each parent at the two hand-off dates, taken from the caches.
      double transmarsPass = geoEllipseBody.Cache.GetRealPositionFromCache( transmarsJD ).magnitude;
      double marsPass = marsEllipseBody.Cache.GetRealPositionFromCache( insertionJD ).magnitude;
      TwoPointSplineBodyMath launchOrbitBody = new TwoPointSplineBodyMath( sun.orbits[0].bodyMath, geoEllipseBody, marsEllipseBody, transmarsJD, insertionJD );
      launchOrbitBody.GetAltitude = ( jd ) => {
        // Linear blend, e.g. midway between transmarsJD and insertionJD the altitude is the mean
        // of transmarsPass and marsPass.
        double frac = MathEx.clamp01( ( jd - transmarsJD ) / ( insertionJD - transmarsJD ) );
        return transmarsPass * ( 1d - frac ) + marsPass * frac;
      };
      SolarOrbit launchOrbit = new SolarOrbit( obj.name + " transmars", sun, SolarOrbit.OrbitType.Passing, launchOrbitBody, false );
      launchOrbit.startJD = transmarsJD;
      launchOrbit.finishJD = insertionJD;
      return new List<SolarOrbit>( new SolarOrbit[] {
        launch,
        geoOrbit,
        launchOrbit,
        marsOrbit,
      } );
    }
  }
}
