/*
 * Builds the orbit chain for two lander mission ids: an Earth launch segment, a Sun-centred
 * cruise, a parent-centred descent and a stationary segment at the landing site. Per-id constants
 * set the launch-to-cruise hand-off, the landing window and whether the launch gets an axis
 * correction. Then one of two cruise models is chosen by id. Id 201804601 flies a circle arc from
 * the launch end to a point just outside the landing site. Id 197807801 flies a zero-eccentricity
 * ellipse whose radius and height are blended linearly from the launch end to a point offset from
 * the planet, and its returned list ends with the descent. The stationary segment is built before
 * either branch because both read its positions to aim the cruise and the descent.
 */
using System;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class PlanetLanderOrbitBuilder : OrbitBuilder
    {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
        	BaseSolarObject earth = Objects.earth.baseObject;
            BaseSolarObject sun = Objects.sun.baseObject;
            BaseSolarObject planet = parent.baseObject;
            IBodyMath planetMath = planet.orbits[0].bodyMath;

            // landingStartJD always lies a fixed span before landingEndJD (0.1 days for one id,
            // 0.05 for the other). class0Rotation and axisCorrection keep these defaults for id
            // 197807801.
            double transPlanetJD, landingStartJD, landingEndJD;
            double class0Rotation = 0;
            bool axisCorrection = true;
            if (missionData.id == 197807801)
            {
                transPlanetJD = missionData.launchJD + 0.059;
                landingEndJD = missionData.stopJD;
                landingStartJD = landingEndJD - 0.1;
            }
            else if (missionData.id == 201804601) // InSight
            {
                transPlanetJD = missionData.launchJD + 0.027;
                // A fixed landing JD rather than stopJD, so for this id the stationary segment
                // covers the time from touchdown to stopJD.
                landingEndJD = 2458449.3333333335;
                landingStartJD = landingEndJD - 0.05;
                class0Rotation = -60;
                axisCorrection = false;
            }
            else
            {
                throw new InvalidOperationException("Unknown Planet Lander");
            }

            // Only id 201804601 changes class0Rotation (to -60) and also skips the axis
            // correction.
            LaunchBodyMath launchOrbit = new LaunchBodyMath(earth.orbits[0].bodyMath, null, missionData.launchJD,
                                     transPlanetJD, LaunchLonLatAlt(missionData), class0Rotation);
            if (axisCorrection)
            {
                launchOrbit.SetAxisCorrection(planetMath);
            }
            SolarOrbit launchOrbitInfo = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launchOrbit);
            launchOrbitInfo.startJD = missionData.launchJD;
            launchOrbitInfo.finishJD = transPlanetJD;

            SolarOrbit stationaryOrbit = CreateStationary(missionData, parent);
            stationaryOrbit.startJD = landingEndJD;
            stationaryOrbit.finishJD = missionData.stopJD;

            if (missionData.id == 201804601) // InSight
            {
                Vector3D transPlanetStart, transPlanetFinish, landingStart, landingFinish, transPlanetTarget, landingTarget;

                // Start state of the arc: the launch math's X and S at transPlanetJD, taken
                // against the Sun's math.
                TwoPointSplineBodyMath.SetStartXS(sun.orbits[0].bodyMath, launchOrbit, transPlanetJD, out transPlanetStart, out transPlanetFinish);

                // End state: the landing site's X and S at the start of the descent, against the
                // Sun's math.
                TwoPointSplineBodyMath.SetFinishXS(sun.orbits[0].bodyMath, stationaryOrbit.bodyMath, landingStartJD, out transPlanetTarget, out landingTarget);
                // Pushes the arc's end 0.02 units outward along the direction of the site's
                // position at landingStartJD, so the cruise stops short of the site and the
                // descent covers the rest.
                transPlanetTarget = transPlanetTarget + stationaryOrbit.bodyMath.GetPosition(landingStartJD).normalized * 0.02;

                // Arguments are start X, end X, start S, end S, then the two dates.
                TwoPointCircleBodyMath transPlanetOrbit = new TwoPointCircleBodyMath(
                transPlanetStart,
                transPlanetTarget,
                transPlanetFinish,
                landingTarget,
                transPlanetJD,
                landingStartJD);

                SolarOrbit transPlanetOrbitInfo = new SolarOrbit(obj.name + " transPlanet", sun,
                  SolarOrbit.OrbitType.Passing, transPlanetOrbit);
                transPlanetOrbitInfo.startJD = transPlanetJD;
                transPlanetOrbitInfo.finishJD = landingStartJD;

                // The descent spline starts from the arc at landingStartJD and ends on the
                // stationary math at landingEndJD, in the planet's frame.
                TwoPointSplineBodyMath landingOrbit = new TwoPointSplineBodyMath(planetMath, transPlanetOrbit, stationaryOrbit.bodyMath, landingStartJD, landingEndJD);
                SolarOrbit landingOrbitInfo = new SolarOrbit(obj.name + " landing", planet,
                  SolarOrbit.OrbitType.Orbiting, landingOrbit);
                landingOrbitInfo.startJD = landingStartJD;
                landingOrbitInfo.finishJD = landingEndJD;
                landingOrbit.MaxValidDate = landingEndJD;

                return new List<SolarOrbit> { launchOrbitInfo, transPlanetOrbitInfo, landingOrbitInfo, stationaryOrbit };
            }
            else
            {
                // The cruise target is 10 units from the planet's position at landing start, along
                // that position's direction rotated by 50 * MathEx.dpi about Vector3D.down.
                Vector3D planetJDPositionVector = parent.baseObject.GetPosition(landingStartJD, Vector3D.zero);

                QuaternionD r = QuaternionD.AngleAxis(50 * MathEx.dpi, Vector3D.down);
                Vector3D planetPass = planetJDPositionVector + (r * planetJDPositionVector.normalized) * 10;
                Vector3D transPlanetPass = launchOrbit.Cache.GetRealPositionFromCache(transPlanetJD);
                
                // Both end points are split into an in-plane part with y removed and a height y.
                // The ellipse models the in-plane motion, and GetCorrection adds the height back.
                Vector3D transPlanetPassIn0XZ = transPlanetPass - transPlanetPass.y * Vector3D.up;
                Vector3D planetPassIn0XZ = planetPass - planetPass.y * Vector3D.up;

                // Both radii are scaled by the same 6371 factor, so the blend between them in
                // GetPericenter stays consistent.
                double transPlanetPericenter = transPlanetPassIn0XZ.magnitude * 6371d;
                double planetPericenter = planetPassIn0XZ.magnitude * 6371d;
                double dA = Vector3D.Angle(transPlanetPassIn0XZ, planetPassIn0XZ);

                // When the cross product's y is positive, the sweep is taken as 2*pi minus the
                // angle, choosing the other direction around.
                if (Vector3D.Cross(transPlanetPassIn0XZ, planetPassIn0XZ).y > 0)
                {
                    dA = 2 * MathEx.pi - dA;
                }

                // With zero eccentricity and angles this is a circle, and the period makes exactly
                // dA be swept during the cruise: period = duration * 2*pi / dA. For example, 200
                // days over dA = pi gives a period of 400.
                EllipticalOrbit transPlanetEllipticalOrbit = new EllipticalOrbit(
                    transPlanetPericenter,
                    0,
                    0,
                    0,
                    0,
                    0,
                    (landingStartJD - transPlanetJD) * 2 * MathEx.pi / dA,
                    transPlanetJD);
                transPlanetEllipticalOrbit.SetPlaneRotation(transPlanetPassIn0XZ.normalized, -MathEx.pihalf);

                DynamicEllipseBodyMath transPlanetDynamicBodyMath = new DynamicEllipseBodyMath(transPlanetEllipticalOrbit, BodyMath.EclipticFrame);
                // f runs from 0 at transPlanetJD to 1 at landingStartJD and is clamped outside
                // that window, so the radius moves linearly between the two end radii. For
                // example, halfway through, f = 0.5 gives their average.
                transPlanetDynamicBodyMath.GetPericenter = delegate (double jd)
                {
                    double f = MathEx.clamp01((jd - transPlanetJD) / (landingStartJD - transPlanetJD));
                    return transPlanetPericenter * (1 - f) + planetPericenter * f;
                };
                // Blends the two heights with the same f, restoring the y that the in-plane split
                // removed.
                transPlanetDynamicBodyMath.GetCorrection = delegate (double jd)
                {
                    double f = MathEx.clamp01((jd - transPlanetJD) / (landingStartJD - transPlanetJD));
                    return (transPlanetPass.y * (1 - f) + planetPass.y * f) * Vector3D.up;
                };

                SolarOrbit transPlanetOrbit = new SolarOrbit(obj.name + " transPlanet", sun, 
                  SolarOrbit.OrbitType.Passing, transPlanetDynamicBodyMath);
                transPlanetOrbit.startJD = transPlanetJD;
                transPlanetOrbit.finishJD = landingStartJD;

                Vector3D landingEndVector = stationaryOrbit.bodyMath.GetPosition(landingEndJD);
                // The end correction has length 5 along the negated site position.
                Vector3D landingEndCorrection = -landingEndVector.normalized * 5;
                TwoPointSplineBodyMath landingOrbit = new TwoPointSplineBodyMath(planetMath, transPlanetDynamicBodyMath, landingEndVector,
                  landingEndCorrection, landingStartJD, landingEndJD);

                SolarOrbit landingOrbitInfo = new SolarOrbit(obj.name + " landing", planet, 
                  SolarOrbit.OrbitType.Orbiting, landingOrbit);
                landingOrbitInfo.startJD = landingStartJD;
                landingOrbitInfo.finishJD = landingEndJD;
                landingOrbit.MaxValidDate = landingEndJD;

                // This list holds launch, cruise and descent only.
                return new List<SolarOrbit> { launchOrbitInfo, transPlanetOrbit, landingOrbitInfo };
            }
        }
    }
}
