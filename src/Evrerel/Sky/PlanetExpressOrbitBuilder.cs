/*
 * Builds the chain of orbit segments for two mission ids that end in a fixed Keplerian orbit
 * around the parent, and for a third id that descends from the first one's orbit to a fixed point
 * on the parent. For the first two ids, the branch only sets the hand-off time and the elliptical
 * elements. The shared code after it then chains an Earth launch segment, a Sun-centred two-point
 * spline, a loaded target spline and the ellipse. Each segment's startJD is the previous one's
 * finishJD, so the returned list is contiguous and in time order.
 */
using System;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class PlanetExpressOrbitBuilder : OrbitBuilder
    {
        /// <summary>
        /// Ids 200302201 and 201601701 fall through to the shared construction below, 201601702
        /// returns its own two-segment list early, and any other id throws.
        /// </summary>
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            BaseSolarObject earth = Objects.earth.baseObject;
            BaseSolarObject sun = Objects.sun.baseObject;
            BaseSolarObject planet = parent.baseObject;
            // The parent's first orbit math is the frame for the descent spline and is also passed
            // to the launch for its axis correction.
            IBodyMath planetMath = planet.orbits[0].bodyMath;

            // Pericenter is given in AU here and multiplied by AstroConstants.AU when the ellipse
            // is built.
            double transObjectJD, transObjectElementsEpoch, transObjectPeriod, transObjectPericenter, transObjectEccentricity, transObjectInclination, transObjectAscendingNode, transObjectArgumentOfPericenter, transObjectMeanAnomaly;
            if (obj.id == 200302201)
            {
                // transObjectJD is where the launch segment hands over to the Sun spline, a fixed
                // fraction of a day after launch.
                transObjectJD = missionData.launchJD + 0.07;
                transObjectElementsEpoch = 2453029.475694444;
                transObjectEccentricity = 0.6166313198345862;
                transObjectPericenter = 2.451717010914728E-05;
                transObjectInclination = 60.12885006410812;
                transObjectAscendingNode = 271.1628878880574;
                transObjectArgumentOfPericenter = 348.2381712832721;
                transObjectMeanAnomaly = 5.316308857755326;
                transObjectPeriod = 0.3288281723245167;
            }
            else if (obj.id == 201601701)
            {
                transObjectJD = missionData.launchJD + 0.082;
                transObjectElementsEpoch = 2457690.5;
                transObjectEccentricity = 0.9285606633943351;
                transObjectPericenter = 2.450505375719494E-05;
                transObjectInclination = 26.2603371722642;
                transObjectAscendingNode = 103.856525409857;
                transObjectArgumentOfPericenter = 72.49682280870314;
                transObjectMeanAnomaly = 106.6902212757678;
                transObjectPeriod = 4.084753207679584;
            }
            else if (obj.id == 201601702)
            {
                // This id starts from the orbit built for 201601701, so that mission must already
                // be findable and have an orbit covering this launchJD.
                BaseSolarObject porto = Objects.Instance.FindMissionById(201601701).baseObject;

                double landerOrbitBeginJD = missionData.launchJD;
                // The descent ends 0.001 days before stopJD and the stationary segment covers that
                // last slice, so the two windows touch without overlapping.
                double portoOrbitFinishJD = missionData.stopJD - 0.001;

                IBodyMath portoOrbit = porto.OrbitByJD(landerOrbitBeginJD).bodyMath;

                SolarOrbit stationaryOrbit = CreateStationary(missionData, parent);
                stationaryOrbit.startJD = portoOrbitFinishJD;
                stationaryOrbit.finishJD = missionData.stopJD;

                Vector3D xStart, sStart, xFinish, sFinish;
                // Takes the stationary point's X and S at the descent end as the spline's end
                // state.
                TwoPointSplineBodyMath.SetFinishXS(planetMath, stationaryOrbit.bodyMath, portoOrbitFinishJD, out xStart, out sStart);
                // sRot turns the end S onto -xStart; the next line applies only 20% of that turn
                // and lengthens the result by 1.2, so the arrival direction leans partly toward
                // the negated position.
                QuaternionD sRot = QuaternionD.FromToRotation(sStart.normalized, -xStart.normalized);
                sStart = 1.2 * (QuaternionD.Slerp(QuaternionD.identity, sRot, 0.2) * sStart);

                // The spline starts from the parent craft's orbit as it was at launch and ends at
                // the adjusted X and S, in the planet's frame.
                TwoPointSplineBodyMath landingOrbit = new TwoPointSplineBodyMath(planetMath, portoOrbit, xStart, sStart, landerOrbitBeginJD, portoOrbitFinishJD);
                SolarOrbit landingSolarOrbit = new SolarOrbit(obj.name + " landing", planet, SolarOrbit.OrbitType.Orbiting, landingOrbit, false);
                landingSolarOrbit.startJD = landerOrbitBeginJD;
                landingSolarOrbit.finishJD = portoOrbitFinishJD;
                // The cap matches finishJD, so the spline math's validity ends at the hand-off to
                // the stationary segment.
                landingOrbit.MaxValidDate = portoOrbitFinishJD;

                return new List<SolarOrbit> { landingSolarOrbit, stationaryOrbit };
            }
            else
            {
                throw new InvalidOperationException("Unknown Planet Express");
            }

            // The ellipse uses the ecliptic frame for both frame arguments, and IsRegular is
            // judged from the eccentricity alone.
            EllipticalOrbit transObjectElement = new EllipticalOrbit(transObjectPericenter * AstroConstants.AU, transObjectEccentricity, transObjectInclination, transObjectAscendingNode, transObjectArgumentOfPericenter, transObjectMeanAnomaly, transObjectPeriod, transObjectElementsEpoch);
            BodyMath transObjectBodyMath = new BodyMath(transObjectElement, null, BodyMath.EclipticFrame, BodyMath.EclipticFrame);
            SolarOrbit transObjectOrbit = new SolarOrbit(missionData.name, planet, SolarOrbit.OrbitType.Orbiting, transObjectBodyMath, IsRegular(transObjectEccentricity));
            // Only startJD is set, so the final orbit stays open after the elements epoch.
            transObjectOrbit.startJD = transObjectElementsEpoch;

			// The target spline's first sample fixes where the Sun spline must hand over, and it
			// runs until the elements epoch where the ellipse takes over.
			SplineBodyMath target = new SplineBodyMath("MissionOrbits/" + missionData.name + "Target");
            SolarOrbit targetOrbit = new SolarOrbit(missionData.name + " splineTarget", planet, SolarOrbit.OrbitType.Passing, target);
            double targetOrbitStartJD = target.FirstJD;
            targetOrbit.startJD = targetOrbitStartJD;
            targetOrbit.finishJD = transObjectElementsEpoch;

            LaunchBodyMath launch = new LaunchBodyMath(earth.orbits[0].bodyMath, null,
                missionData.launchJD,
                transObjectJD,
                LaunchLonLatAlt(missionData));
            launch.SetAxisCorrection(planetMath);

            SolarOrbit launchOrbit = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launch, false);
            launchOrbit.startJD = missionData.launchJD;
            launchOrbit.finishJD = transObjectJD;

            // Joins the launch math at transObjectJD to the target spline at its first sample,
            // measured against the Sun's math.
            TwoPointSplineBodyMath transSun = new TwoPointSplineBodyMath(sun.orbits[0].bodyMath, launch, target, transObjectJD, targetOrbitStartJD);

            SolarOrbit transSunOrbit = new SolarOrbit(obj.name + " splineSun", sun, SolarOrbit.OrbitType.Passing, transSun);
            transSunOrbit.startJD = transObjectJD;
            transSunOrbit.finishJD = targetOrbitStartJD;

            // Time order: launch, Sun spline, target spline, final ellipse.
            return new List<SolarOrbit> { launchOrbit, transSunOrbit, targetOrbit, transObjectOrbit };
        }
    }
}
