/*
 * Builds seven back-to-back segments: launch, a transfer from a spinning point near Earth into a
 * halo, the halo, a spline into Earth-centred ellipses, those ellipses, a spline into a
 * sun-centred ellipse, and that ellipse. Each bridging spline is built from the body maths on
 * either side of it, so those bodies and their closures must be set up first. Each boundary date
 * is shared by the two segments it joins. Corrections ramp in over fixed date windows, so the
 * ellipses pass through points derived from the moon's and giacobini's states at moonJD and
 * giacJD.
 */
using System;
using System.Linq;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class ICEOrbitBuilder : OrbitBuilder
    {
        public override System.Collections.Generic.List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var earth = Objects.earth.baseObject;
            var sun = Objects.sun.baseObject;
            var moon = Objects.moon.baseObject;
            var giacobini = Objects.Instance.FindSolarObjectById(1000032).baseObject;

            IBodyMath earthBody = earth.orbits[0].bodyMath;
            IBodyMath sunBody = sun.orbits[0].bodyMath;
            IBodyMath moonBody = moon.orbits[0].bodyMath;
            IBodyMath giacBody = giacobini.orbits[0].bodyMath;

            double launchJD = missionData.launchJD + 0.07;
            double insertionJD = launchJD + 40; // arrival...
            double departure1JD = 2445079;
            double insertion2JD = 2445296.5;
            double moonJD = 2445691.2805555556;
            double giacJD = 2446319.9597222223;

            double phStart = 0.7853981633974483;
            // Chosen so that the interval from insertionJD to departure1JD is exactly 8 −
            // phStart/(2π) halo periods.
            double haloPeriod = (departure1JD - insertionJD) / (8 - phStart / (2 * Math.PI));
            double haloR = 100;
            var haloCoef1 = LagrangeBodyMath.PosCoef(LagrangeBodyMath.EarthToSunMassRatio, 1);
            var haloCoef2 = LagrangeBodyMath.PosCoef(LagrangeBodyMath.EarthToSunMassRatio, 2);
            var haloPeriodStart = phStart;

            Vector3D moonPos, moonVel; TwoPointSplineBodyMath.SetStartXS(earthBody, moonBody, moonJD, out moonPos, out moonVel);
            Vector3D earthPos1, earthVel1; TwoPointSplineBodyMath.SetStartXS(sunBody, earthBody, moonJD, out earthPos1, out earthVel1);
            Vector3D giacPos, giacVel; TwoPointSplineBodyMath.SetStartXS(sunBody, giacBody, giacJD, out giacPos, out giacVel);

            var haloBody = new HaloBodyMath(earthBody, insertionJD, haloCoef1, haloR, haloPeriod, haloPeriodStart);
            haloBody.GetCenter = (double jd0) =>
            {
                double ph = (jd0 - insertionJD) / haloPeriod;
                double dCoef = 0;
                // dCoef stays 0 before departure1JD and eases from 0 there to 1 at insertion2JD,
                // moving the centre from haloCoef1 to haloCoef2.
                if (jd0 > departure1JD)
                {
			        dCoef = (jd0 - departure1JD) / (insertion2JD - departure1JD);
			        dCoef = 0.5 - 0.5 * Math.Cos(dCoef * Math.PI);
                }
                // The 0.03 term adds a small oscillation of the centre, 3% of the gap between the
                // two coefficients, with a period of two halo periods.
                return haloCoef1 + (haloCoef2 - haloCoef1) * (dCoef + 0.03 * Math.Cos(ph * Math.PI));
            };
            var haloObj = new SolarOrbit(obj.name + " halo", earth, SolarOrbit.OrbitType.Orbiting, haloBody, false);

            Vector3D smoothence = QuaternionD.AngleAxis(5.340707511102648, Vector3D.up) * earthBody.GetPosition(launchJD).normalized * 1.1;
            Vector3D spinVel = Vector3D.Cross(smoothence, Vector3D.up).normalized * 104.71975511965978;
            var apollo = new ApolloTwoPointBodyMath(earthBody, smoothence, spinVel, haloBody, launchJD, insertionJD, 5, 10);
            var apolloObj = new SolarOrbit(obj.name + " pass", earth, SolarOrbit.OrbitType.Orbiting, apollo, false);
            apolloObj.startJD = launchJD;
            apolloObj.finishJD = insertionJD;
            haloObj.startJD = insertionJD;
            haloObj.finishJD = insertion2JD;

            // Attaches the launch to the transfer's body math at launchJD, so the two segments
            // meet.
            var launchObj = CreateLaunch(missionData, earth, apolloObj.bodyMath, launchJD);

            #region Ellipses around sun
            // Body math data
            double apoInner = 23481.065876628472 * (haloCoef2 - 1);
            double peri = 3;
            double[] eps = new double[] { 2445325.5, 2445427, 2445445.5, 2445608.5, 2445625.5, 2445693.5 };
            double[] apoJD = new double[] { 2445371.0, 2445664.0 };
            // apos holds one apoapsis per entry of eps: the inner value alternates with 85, 80 and
            // 90, and each pairs with peri 3 as periapsis.
            double[] apos = new double[] { apoInner, 85, apoInner, 80, apoInner, 90 };

            Vector3D asteroidAtInsertion = haloBody.GetPosition(insertion2JD);
            Vector3D insertionPeriapsis = -asteroidAtInsertion.normalized * peri;
            Vector3D apoapsis = earthBody.GetPosition(apoJD[0]) * (haloCoef2 - 1);
            double smallEcc = (apoapsis.magnitude - peri) / (apoapsis.magnitude + peri);
            // The period is 4 × (eps[1] − eps[0]) = 4 × 101.5 = 406 days, with eps[0] as the
            // epoch.
            var surface1 = new EllipticalOrbit(peri * 6371, smallEcc, 0, 0, 0, 0, 2 * (eps[1] - eps[0]) * 2, eps[0], false);
            surface1.SetPlaneRotation(insertionPeriapsis.normalized, Math.PI * -0.5);

            var surfaceLine = new DynamicEllipseBodyMath(surface1, BodyMath.EclipticFrame);
            // Replaces the fixed plane set above: the orbit plane is recomputed at each date from
            // the direction opposite Earth's position.
            surfaceLine.GetPlaneRotation = (double jd) =>
            {
                Vector3D earthToCenter = -earthBody.GetPosition(jd).normalized;
                return EllipticalOrbit.PlaneRotation(earthToCenter, Math.PI * -0.5);
            };

            surfaceLine.Epoches = new System.Collections.Generic.List<double>(eps);
            // Eccentricity changes per epoch. For example, the second epoch has apo 85, giving (85
            // − 3)/(85 + 3) ≈ 0.93.
            surfaceLine.GetEccentricity = (jd) =>
            {
                int ei = surfaceLine.EpochIndex(jd);
                double apo = apos[ei];
                return (apo - peri) / (apo + peri);
            };

            // Accuracy
            Vector3D moonPos0 = surfaceLine.GetPosition(moonJD);
            Vector3D propagatedPos = moonPos + (QuaternionD.AngleAxis(0.9424777960769379, Vector3D.down) * moonPos.normalized);
            // correction is the gap at moonJD between the uncorrected ellipse and the moon's
            // position plus a rotated unit-length offset.
            Vector3D correction = propagatedPos - moonPos0;
            surfaceLine.GetCorrection = (double jd) =>
            {
                double apo2 = apoJD.Last();
                // bt is 0 at the last apoJD (2445664) and 1 at moonJD (≈ 2445691.3), clamped
                // outside that window. The full correction therefore applies from moonJD on, and
                // half of it applies midway through the window.
                double bt = (jd - apo2) / (moonJD - apo2);
                return (MathEx.clamp01(bt)) * correction;
            };

            var ellipsesObj = new SolarOrbit(obj.name + " ellipses", earth, SolarOrbit.OrbitType.Orbiting, surfaceLine, false);
            double ellipses1start = eps[0] - 1;
            double ellipses1finish = moonJD - 0.07;
            ellipsesObj.startJD = ellipses1start;
            ellipsesObj.finishJD = ellipses1finish;
            #endregion

            // Bridges from the halo at insertion2JD (2445296.5) to the ellipses at ellipses1start
            // (2445324.5), a 28-day leg.
            var ellipses1 = new TwoPointSplineBodyMath(earthBody, haloBody, surfaceLine, insertion2JD, ellipses1start);
            var ellipses1Obj = new SolarOrbit(obj.name + " spline1", earth, SolarOrbit.OrbitType.Orbiting, ellipses1, false);
            ellipses1Obj.startJD = insertion2JD;
            ellipses1Obj.finishJD = ellipses1start;

            #region Ellipses around earth
            double giacObliquity = giacPos.magnitude;
            double smallSemiMajorAxis = 21837.39126526448;

            double smallApoapsis = giacObliquity;
            double smallPeriapsis = smallSemiMajorAxis;
            // The apoapsis is giacobini's distance from the sun at giacJD and the periapsis is the
            // fixed value above; the eccentricity follows from (ra − rp)/(ra + rp).
            double smallEccentricity = (smallApoapsis - smallPeriapsis) / (smallApoapsis + smallPeriapsis);
            // The inclination, in degrees, is the negated elevation of giacPos above the plane
            // normal to the up axis.
            double angle = -Math.Asin(giacPos.y / giacPos.magnitude) * (180 / Math.PI);

            double smallOrbitPeriodDays = 355;

            var surface2 = new EllipticalOrbit(smallSemiMajorAxis * 6371, 
                smallEccentricity, angle, 105.77, 90, 0, smallOrbitPeriodDays, giacJD - smallOrbitPeriodDays/2, false);
            var surfaceLine2 = new DynamicEllipseBodyMath(surface2, BodyMath.EclipticFrame);

            Vector3D moonAtFlyBy = surfaceLine2.GetPosition(moonJD);


            Vector3D estimatedPos = earthPos1 + moonPos + (QuaternionD.AngleAxis(Math.PI / 2, Vector3D.down) * moonPos.normalized);

            Vector3D correction2 = estimatedPos - moonAtFlyBy;
            surfaceLine2.GetCorrection = (double jd) =>
            {
                // Unlike the first correction, this one is full at moonJD and fades to zero by
                // giacJD, so the ellipse starts at estimatedPos and returns to its own path.
                double bt = (jd - moonJD) / (giacJD - moonJD);
                return (MathEx.clamp01(1 - bt)) * correction2;
            };

            double return1JD = 2456880.2611111114;
            double return2JD = 2463089;
            Vector3D fromGiac = -giacPos;
            // Keeps only the horizontal part of the direction away from giacobini. corrDir2 turns
            // that direction half a turn, so it points along giacPos's horizontal part.
            fromGiac = (fromGiac - Vector3D.up * fromGiac.y).normalized;
            Vector3D corrDir1 = QuaternionD.AngleAxis(0.22689280275926285, Vector3D.up) * fromGiac;
            QuaternionD corrFrame1 = EllipticalOrbit.PlaneRotation(corrDir1, Math.PI * -0.5);
            Vector3D corrDir2 = QuaternionD.AngleAxis(Math.PI, Vector3D.up) * fromGiac;
            QuaternionD corrFrame2 = EllipticalOrbit.PlaneRotation(corrDir2, Math.PI * -0.5);
            QuaternionD frame = surface2.orbitPlaneRotation;
            surfaceLine2.GetPlaneRotation = (double jd) =>
            {
                // Before return1JD, the plane turns from the orbit's own plane toward corrFrame1
                // over giacJD to return1JD; the clamp holds the original plane before giacJD.
                // After return1JD, it turns on to corrFrame2 by return2JD.
                if (jd < return1JD)
                    return QuaternionD.Slerp(frame, corrFrame1, MathEx.clamp01((jd - giacJD) / (return1JD - giacJD)));
                return QuaternionD.Slerp(corrFrame1, corrFrame2, MathEx.clamp01((jd - return1JD) / (return2JD - return1JD)));
            };
            surfaceLine2.GetMeanAnomalyInEpoch = (double jd) =>
            {
                // Adds a mean-anomaly offset that ramps from 0 at giacJD to 41.69 at return1JD and
                // stays there afterwards.
                double bt = MathEx.clamp01((jd - giacJD) / (return1JD - giacJD));
                return bt * 41.69;
            };

            var ellipsesObj2 = new SolarOrbit(obj.name + " ellipses2", sun, SolarOrbit.OrbitType.Orbiting, surfaceLine2, false);
            ellipsesObj2.startJD = moonJD;
            #endregion

            // Bridges from the Earth-centred ellipses at ellipses1finish to the sun-centred
            // ellipse at moonJD.
            var ellipses2 = new TwoPointSplineBodyMath(earthBody, surfaceLine, surfaceLine2, ellipses1finish, moonJD);
            var ellipses2Obj = new SolarOrbit(obj.name + " spline2", earth, SolarOrbit.OrbitType.Orbiting, ellipses2, false);
            ellipses2Obj.startJD = ellipses1finish;
            ellipses2Obj.finishJD = moonJD;

            return new System.Collections.Generic.List<SolarOrbit>
            {
                launchObj,
                apolloObj, haloObj,
                ellipses1Obj, ellipsesObj,
                ellipses2Obj,
                ellipsesObj2,
            };
        }
    }
}
