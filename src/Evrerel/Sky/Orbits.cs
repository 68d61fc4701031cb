/*
 * Builds the timed chain of trajectory segments (SolarOrbit objects, each with a position model
 * and a start/finish Julian date) for two families of missions, keyed by hard-coded ids. Each
 * CreateOrbits call picks a parameter set by id, throws InvalidOperationException for unknown ids,
 * builds the position models (ellipses, two-point ellipses, splines, launch and landing blends)
 * and returns the segments in time order. Later segments often reuse an earlier one's position
 * model or end state, so the order in which segments are built matters. All times are Julian
 * dates, and durations are fractions of a day.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Evrerel.MathLib;
using Evrerel.Astronomy;
using Celestia = Evrerel.Astronomy.Planets.Celestia;
using VectorHelp = Evrerel.MathLib.Vector3D;

namespace Evrerel.Sky
{

    public class VikingOrbitBuilder : OrbitBuilder
    {
        public VikingOrbitBuilder() { }

        /// <summary>
        /// Orbiter ids get launch, transfer and parking-orbit segments, while lander ids get
        /// descent and surface segments. Both share the same parking ellipse, so a lander leaves
        /// from the same orbit its paired orbiter arrives on.
        /// </summary>
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            BaseSolarObject earth = Objects.earth.baseObject;
            BaseSolarObject sun = Objects.sun.baseObject;
            BaseSolarObject mars = parent.baseObject;

            // marsOrbiting is the arrival time in orbit, marsOrbitingOrigin is when descent starts
            // and marsLanding is touchdown. marsLaunch ends the Earth launch segment.
            double marsLaunch, marsOrbiting, marsOrbitingOrigin, marsLanding;
            
            double 
                marsResEcc, 
                marsResOrbitPeriod, 
                marsResInclination, 
                marsResheight;
            
            if (obj.id == 197507501 || obj.id == 197507503)
            {
                marsLaunch = missionData.launchJD + 0.05;
                marsOrbiting = 2442949;
                marsOrbitingOrigin = 2442979.86875;
                marsLanding = 2442979.995138889;
                marsResheight = 320 + mars.Radius * 6371;
                marsResEcc = 0.882213138;
                marsResOrbitPeriod = 1.9691666666666665;
                marsResInclination = -1.790707812546182;
            }
            else if (obj.id == 197508301 || obj.id == 197508303)
            {
                marsLaunch = missionData.launchJD + 0.057;
                marsOrbiting = 2442998;
                marsOrbitingOrigin = 2443025.3194328705;
                marsLanding = 2443025.456944444;
                marsResheight = 302 + mars.Radius * 6371;
                marsResEcc = 0.816299166;
                marsResOrbitPeriod = 1.0033333333333332;
                marsResInclination = -1.319468914507713;
            }
            else
            {
                throw new System.InvalidOperationException("Unknown Viking");
            }
            // Moves the arrival time by a whole number of orbital periods so it sits in phase with
            // marsOrbitingOrigin. For the first pair: (2442979.86875 - 2442949) / 1.9691667 + 0.5
            // ≈ 16.18, which truncates to 16, so arrival becomes 2442979.86875 - 16 × 1.9691667 ≈
            // 2442948.362.
            marsOrbiting = marsOrbitingOrigin - marsResOrbitPeriod * (int)((marsOrbitingOrigin - marsOrbiting) / marsResOrbitPeriod + 0.5);
            VectorHelp landingPos = mars.GetPosition(marsOrbiting, VectorHelp.zero);
            // Lifts the point outward along Mars's position vector by the height, divided by the
            // same 6371 factor used when the height was built.
            landingPos += landingPos.normalized * marsResheight / 6371;
            // Reduces to the unit direction of Mars's position vector at arrival, and is used as
            // the axis that tilts the orbit plane.
            VectorHelp inclinationAxis = (landingPos - mars.GetPosition(marsOrbiting, VectorHelp.zero)).normalized;
            Celestia.EllipticalOrbit marsResOrbit = new Celestia.EllipticalOrbit(marsResheight, marsResEcc, 0, 0, 0, 0, marsResOrbitPeriod, marsOrbiting);
            marsResOrbit.SetPlaneRotation(inclinationAxis, marsResInclination);

            // The parking ellipse is a plain BodyMath, and the lander's descent segment also reads
            // it as its starting orbit.
            BodyMath marsResMath = new BodyMath(marsResOrbit, null, BodyMath.EclipticFrame, BodyMath.EclipticFrame);
            SolarOrbit marsResOrbitObj = new SolarOrbit(obj.name + " orbiting", mars, SolarOrbit.OrbitType.Orbiting, marsResMath, false);
            marsResOrbitObj.startJD = marsOrbiting;
            
            if (obj.id == 197507501 || obj.id == 197508301)
            {
                LaunchBodyMath marsLaunchMath = new LaunchBodyMath(earth.orbits[0].bodyMath, null, missionData.launchJD, marsLaunch, LaunchLonLatAlt(missionData));
                marsLaunchMath.SetAxisCorrection(mars.orbits[0].bodyMath);
                SolarOrbit marsLaunchOrbitObj = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, marsLaunchMath, false);
                marsLaunchOrbitObj.startJD = missionData.launchJD;
                marsLaunchOrbitObj.finishJD = marsLaunch;

                // The position at the end of the launch segment becomes the second fixed point of
                // the transfer ellipse, so the launch segment must be built first.
                VectorHelp marsLaunchPos = marsLaunchMath.Cache.GetRealPositionFromCache(marsLaunch);

                // The transfer ellipse joins the launch end point with the lifted arrival point at
                // the two matching times, so the craft arrives where the parking orbit begins.
                TwoPointEllipseBodyMath toMars = new TwoPointEllipseBodyMath(landingPos, marsLaunchPos, marsOrbiting, marsLaunch);
                SolarOrbit toMarsOrbit = new SolarOrbit(obj.name + " transmars", sun, SolarOrbit.OrbitType.Passing, toMars, false);
                toMarsOrbit.startJD = marsLaunch;
                toMarsOrbit.finishJD = marsOrbiting;

                return new List<SolarOrbit> { marsLaunchOrbitObj, toMarsOrbit, marsResOrbitObj };
            }
            else
            {
                // The surface segment is built first because its position model is the target the
                // descent blends into.
                SolarOrbit marsLandingOrbit = CreateStationary(missionData, parent);
                marsLandingOrbit.startJD = marsLanding;

                // Descent blends from the parking-orbit model into the stationary surface model
                // between marsOrbitingOrigin and marsLanding.
                LandingBodyMath toMarsMath = new LandingBodyMath(mars.orbits[0].bodyMath, marsResMath, marsLandingOrbit.bodyMath, marsOrbitingOrigin, marsLanding);
                SolarOrbit toMarsOrbit = new SolarOrbit(obj.name + " landing", mars, SolarOrbit.OrbitType.Orbiting, toMarsMath, false);
                toMarsOrbit.startJD = marsOrbitingOrigin;
                toMarsOrbit.finishJD = marsLanding;

                return new List<SolarOrbit> { toMarsOrbit, marsLandingOrbit };
            }
        }

    }

    public class VostokOrbitBuilder : OrbitBuilder
    {
        public VostokOrbitBuilder() { }

        /// <summary>
        /// Adds a clock offset to a Julian date as a fraction of a day. For example, 0 h 17 m 39 s
        /// adds 1059 / 86400 ≈ 0.01226. Hours may exceed 24, as in the 53-hour offset used below.
        /// </summary>
        double hms(double from, int h, int m, double sec)
        {
            double res = from + (h * 3600 + m * 60 + sec) / 86400;
            return res;
        }

        /// <summary>
        /// Every branch sets orbitJD (orbit reached), landingJD (descent begins), geoIncl and a
        /// geoOrbit. Branches that also set landingOrbit replace the default landing segment built
        /// after the branches.
        /// </summary>
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            double orbitJD;
            BaseSolarObject earth = Objects.earth.baseObject;
            IBodyMath localRotation = earth.orbits[0].bodyMath;
            SolarOrbit geoOrbit = null;
            
            SolarOrbit landingOrbit = null;
			double landingJD;
            double geoIncl = 0;

            if (missionData.id == 196101201)
            {
                orbitJD = 2437401.761805556;
                landingJD = 2437401.809027778;
                double eccentricity = 0.0110200000;
                geoIncl = 64.95;
                double node = -35, argument = 53, mean0 = 0;

                // The period is given in hours and converted to days here.
                double orbitT = 1.489 / 24;

                Celestia.EllipticalOrbit geo = new Celestia.EllipticalOrbit(6540, eccentricity, geoIncl, node, argument, mean0, orbitT, missionData.launchJD);
                BodyMath geoMath = new BodyMath(geo, null, localRotation);

                geoOrbit = new SolarOrbit(obj.name + " geo", earth, SolarOrbit.OrbitType.Orbiting, geoMath, true);
            }
			else if (missionData.id == 201407701)
			{
                orbitJD = hms(missionData.launchJD, 0, 17, 39);
				landingJD = hms(missionData.launchJD, 4, 13, 41);
                geoIncl = 28.8;
                double node1 = 95, argument1 = 80;
                double node2 = 80, argument2 = 95;

                double peri1 = 6556.07410;
                double peri2 = 7259.35568;
                double apo2 = 12179.10806;

                // Eccentricity from the two apsides, (b - a) / (b + a). The first orbit spans
                // peri1 to peri2 (≈ 0.0509), and the second spans peri1 to apo2 (≈ 0.300).
                double ecc1 = (peri2 - peri1) / (peri2 + peri1);
                double ecc2 = (apo2 - peri1) / (apo2 + peri1);

                // The whole orbital stay is taken to be one revolution on each ellipse.
                double period1days = landingJD - missionData.launchJD;

                // By Kepler's third law, the second period is period1 × (a2 / a1)^1.5. Here that
                // ratio is (18735.18 / 13815.43)^1.5 ≈ 1.579, so period1 ≈ 0.17617 / 2.579 ≈
                // 0.0683 days.
                double period1 = period1days / (1 + Math.Pow((apo2 + peri1) / (peri2 + peri1), 1.5));

                Celestia.EllipticalOrbit geo = new Celestia.EllipticalOrbit(peri1, ecc1, geoIncl, node1, argument1, 0, period1, missionData.launchJD);
                DynamicEllipseBodyMath geoMath = new DynamicEllipseBodyMath(geo, BodyMath.EquatorFrame);
                // Epoches[1] is where the first revolution ends and the eccentricity switches.
                // Epoches[0] and Epoches[2] bound the plane-rotation blend.
                geoMath.Epoches = new double[] { missionData.launchJD, missionData.launchJD + period1, landingJD, landingJD + period1days - period1 }.ToList();
                geoMath.GetEccentricity = (JD) =>
                {
                    if (JD < geoMath.Epoches[1])
                    {
                        return ecc1;
                    }
                    else
                    {
                        return ecc2;
                    }
                };

                QuaternionD rotate1 = Celestia.EllipticalOrbit.PlaneRotation(geoIncl, node1, argument1);
                QuaternionD rotate2 = Celestia.EllipticalOrbit.PlaneRotation(geoIncl, node2, argument2);
                // The weight is 0 at launch and 1 at landingJD, so the plane turns gradually from
                // rotate1 to rotate2. The two rotations swap the node and argument values.
                geoMath.GetPlaneRotation = (JD) =>
                {
                    double w = (JD - geoMath.Epoches[0]) / (geoMath.Epoches[2] - geoMath.Epoches[0]);
                    return QuaternionD.Slerp(rotate1, rotate2, w);
                };

                geoOrbit = new SolarOrbit(obj.name + " geo", earth, SolarOrbit.OrbitType.Orbiting, geoMath, true);
            }
            else if (missionData.id == 201510001)
            {
                orbitJD = hms(missionData.launchJD, 0, 13, 49);
                landingJD = hms(missionData.launchJD, 1, 4, 00);
                geoIncl = 5.4;
                double finalOrientation = hms(missionData.launchJD, 0, 33, 0);

                const double percentOfStartRadius = 1.06466802699733170137091837623275654810976707292573640108081698;
                const double percentOfLandingRadius = 1.0188353476691255527489201732180450847936859077255363152112894;
                    
                // Longitudes are measured relative to the launch site's longitude (the x component
                // of LaunchLonLatAlt).
                double startLon = 20 - OrbitBuilder.LaunchLonLatAlt(missionData).x;
                double landingLon = 140 - OrbitBuilder.LaunchLonLatAlt(missionData).x;

                VectorHelp point1 = MathEx.LonLatDegToDecart(startLon, geoIncl) * percentOfStartRadius;
                VectorHelp point2 = MathEx.LonLatDegToDecart(landingLon, missionData.OrbitData.Latitude) * percentOfLandingRadius;

                TwoPointEllipseBodyMath geoMath = new TwoPointEllipseBodyMath(point1, point2, finalOrientation, landingJD);
                // Ties both fixed points to Earth's orientation at launch, so they keep their
                // place relative to the ground.
                geoMath.orbitFrame = earth.GetLocalRotation(missionData.launchJD);

                geoOrbit = new SolarOrbit(obj.name + " geo", earth, SolarOrbit.OrbitType.Orbiting, geoMath, true);
            }
			else if (missionData.id == 198103401)
			{
                orbitJD = hms(missionData.launchJD, 0, 8, 50);
                landingJD = hms(missionData.launchJD, 53, 58, 54);
                geoIncl = 40.3;

                const double period = 5388.0 / 86400;
                const double node = 260, argument = 45, mean0 = 0;

                const double peri1 = 6521;
                const double peri2 = 6611;
                const double apo2 = 6622;

                double ecc2 = (apo2 - peri2) / (apo2 + peri2);

                Celestia.EllipticalOrbit geo = new Celestia.EllipticalOrbit(peri1, ecc2, geoIncl, node, argument, mean0, period, missionData.launchJD);
                DynamicEllipseBodyMath shuttleMath0 = new DynamicEllipseBodyMath(geo, BodyMath.EquatorFrame);

                shuttleMath0.GetPericenter = (double JD) =>
                {
                    // The pericenter rises linearly from peri1 to peri2 over half a period after
                    // orbitJD and then holds. For example, a quarter period in gives x = 0.5 and a
                    // pericenter of 6566.
                    double x = MathEx.clamp01((JD - orbitJD) * 2 / period);
                    return peri1 * (1 - x) + peri2 * x;
                };

                geoOrbit = new SolarOrbit(obj.name + " geo", earth, SolarOrbit.OrbitType.Orbiting, shuttleMath0, true);

                SolarOrbit earthStationary = CreateStationary(missionData, parent);

                // The spline knots run from the start of descent (taken from the orbit) to the
                // stationary point at stopJD. Intermediate knots are derived from the stationary
                // model's state and then bent and scaled by fixed factors.
                VectorHelp[] positions = new VectorHelp[4];
                VectorHelp[] velocities = new VectorHelp[4];
                
                const double timeStep = 60.0 / 86400;

                double airplanePeriod = 720.0 / 86400;

                double[] dates = new double[] 
                {
                    landingJD,
                    missionData.stopJD - airplanePeriod,
                    missionData.stopJD - timeStep,
                    missionData.stopJD 
                };
                
                TwoPointSplineBodyMath.SetStartXS(localRotation, shuttleMath0, dates[0], out positions[0], out velocities[0]);
                TwoPointSplineBodyMath.SetStartXS(localRotation, earthStationary.bodyMath, missionData.stopJD - 4 * timeStep, out positions[1], out velocities[1]);
                TwoPointSplineBodyMath.SetStartXS(localRotation, earthStationary.bodyMath, dates[3], out positions[3], out velocities[3]);

                positions[1] *= 1.0031392246115208;
                velocities[1] = 2.6 * (QuaternionD.AngleAxis(Math.PI * 0.1, positions[1]) * velocities[1]);

                velocities[3] = QuaternionD.AngleAxis(Math.PI * 0.8, positions[3]) * velocities[3];
                velocities[3] -= 0.4 * positions[3];

                // With both velocities equal, the averaged back-step places knot 2 one timeStep
                // before the final point along that straight line.
                velocities[2] = velocities[3];
                positions[2] = positions[3] - (velocities[2] + velocities[3]) * timeStep / 2;

                SplineBodyMath bodyMath = new SplineBodyMath(positions, velocities, dates);
                // The spline is limited to the last knot date.
                bodyMath.MaxValidDate = dates[3];
                landingOrbit = new SolarOrbit(obj.name + " airplane", earth, SolarOrbit.OrbitType.Orbiting, bodyMath, false);
                // The lambda reads landingOrbit when it is called, after the variable has been
                // assigned.
                landingOrbit.GetSelfRotation = (JD) =>
                {
                    return GetShuttleRotation(landingOrbit, JD);
                };
			}
            else if (missionData.id == 198810001)
            {
                orbitJD = hms(missionData.launchJD, 0, 8, 0);
                landingJD = hms(missionData.launchJD, 3, 00, 0);
                geoIncl = 51.6;

                const double period = 5390.0 / 86400;
                const double node = 110, argument = 60, mean0 = 0;

                const double peri1 = 6521;
                const double peri2 = 6618;
                const double apo2 = 6627;

                double ecc2 = (apo2 - peri2) / (apo2 + peri2);

                Celestia.EllipticalOrbit geo = new Celestia.EllipticalOrbit(peri1, ecc2, geoIncl, node, argument, mean0, period, missionData.launchJD);
                DynamicEllipseBodyMath atlantisMath = new DynamicEllipseBodyMath(geo, BodyMath.EquatorFrame);

                atlantisMath.GetPericenter = (double JD) =>
                {
                    double x = MathEx.clamp01((JD - orbitJD) * 2 / period);
                    return peri1 * (1 - x) + peri2 * x;
                };

                geoOrbit = new SolarOrbit(obj.name + " geo", earth, SolarOrbit.OrbitType.Orbiting, atlantisMath, true);

                SolarOrbit earthStationary = CreateStationary(missionData, parent);

                VectorHelp[] positions = new VectorHelp[5];
                VectorHelp[] velocities = new VectorHelp[5];

                double airplanePeriod = 600.0 / 86400;
                double timeStep = 120.0 / 86400;
                double secondStep = 60.0 / 86400;

                double[] dates = new double[]
                {
                    landingJD,
                    missionData.stopJD - airplanePeriod - timeStep,
                    missionData.stopJD - airplanePeriod,
                    missionData.stopJD - secondStep,
                    missionData.stopJD
                };
                
                TwoPointSplineBodyMath.SetStartXS(localRotation, atlantisMath, dates[0], out positions[0], out velocities[0]);
                TwoPointSplineBodyMath.SetStartXS(localRotation, earthStationary.bodyMath, missionData.stopJD - 3 * secondStep, out positions[2], out velocities[2]);
                TwoPointSplineBodyMath.SetFinishXS(localRotation, earthStationary.bodyMath, dates[4], out positions[4], out velocities[4]);

                // This must run before velocities[2] is rescaled on the next lines, because
                // velocities[1] copies the unrotated value.
                positions[2] *= 1.0031392246115208;
                velocities[1] = 2.5 * velocities[2];
                velocities[2] = 3 * (QuaternionD.AngleAxis(Math.PI * -0.35, positions[2]) * velocities[2]);
                // Steps back over timeStep with the average of the two knot velocities, so knot 1
                // is consistent with knot 2.
                positions[1] = positions[2] - (velocities[1] + velocities[2]) * timeStep / 2;

                velocities[4] = QuaternionD.AngleAxis(Math.PI * 1, positions[4]) * velocities[4];
                velocities[4] -= 0.6 * positions[4];
                velocities[3] = 1.5 * velocities[4];
                // Knot 3 is placed secondStep before the final point in the same way.
                positions[3] = positions[4] - (velocities[3] + velocities[4]) * secondStep / 2;

                SplineBodyMath bodyMath = new SplineBodyMath(positions, velocities, dates);
                bodyMath.MaxValidDate = dates[4];
                landingOrbit = new SolarOrbit(obj.name + " airplane", earth, SolarOrbit.OrbitType.Orbiting, bodyMath, false);
                landingOrbit.GetSelfRotation = (JD) =>
                {
                    return GetShuttleRotation(landingOrbit, JD);
                };
            }
			else
			{
				throw new System.InvalidOperationException("Unknown Vostok");
			}
            geoOrbit.startJD = orbitJD;
            geoOrbit.finishJD = landingJD;

            // The launch segment ends in the orbit model at orbitJD, so geoOrbit's bodyMath must
            // be complete by now.
            LaunchBodyMath launchMath = new LaunchBodyMath(localRotation, geoOrbit.bodyMath, missionData.launchJD, orbitJD, OrbitBuilder.LaunchLonLatAlt(missionData), geoIncl);
            SolarOrbit launchOrbitObj = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launchMath, false);
            launchOrbitObj.startJD = missionData.launchJD;
            launchOrbitObj.finishJD = orbitJD;

            if (landingOrbit == null)
            {
                // The default landing blends from the orbit model to the fixed surface point
                // between landingJD and stopJD.
                LandingBodyMath landingMath = new LandingBodyMath(localRotation, geoOrbit.bodyMath, OrbitBuilder.StationaryLonLatAlt(missionData, parent), landingJD, missionData.stopJD);
                landingOrbit = new SolarOrbit(obj.name + " landing", earth, SolarOrbit.OrbitType.Orbiting, landingMath, false);
            }
            landingOrbit.startJD = landingJD;
            landingOrbit.finishJD = missionData.stopJD;

            return new List<SolarOrbit> { launchOrbitObj, geoOrbit, landingOrbit };
        }

        /// <summary>
        /// Builds an attitude for the spline segment. The look direction is the recent direction of
        /// motion, the up direction is the radial direction made perpendicular to it, and a bank
        /// angle comes from how the direction of motion changes over the next 0.001 day.
        /// </summary>
        QuaternionD GetShuttleRotation(SolarOrbit solarOrbit, double JD) 
        {
            const double startEndTime = 0.001;
            const double dt = 0.00005;
            Vector3D pos1 = solarOrbit.bodyMath.GetPosition(JD);
            // A backward difference over dt (≈ 4.3 s) gives the current direction of motion.
            Vector3D up1 = (pos1 - solarOrbit.bodyMath.GetPosition(JD - dt)).normalized;
            Vector3D forward = pos1.normalized;
            forward = (forward - Vector3D.Dot(up1, forward) * up1).normalized;

            // The look-ahead is capped at finishJD so that it never samples past the segment.
            double baseJD = Math.Min(solarOrbit.finishJD, JD + startEndTime);
            Vector3D up2 = (solarOrbit.bodyMath.GetPosition(baseJD) - solarOrbit.bodyMath.GetPosition(baseJD - dt)).normalized;
            // The sine of the turn between the current and the upcoming motion direction, measured
            // about the forward axis, is used as the bank.
            double angle = Vector3D.Dot(forward, Vector3D.Cross(up2, up1));

            angle = MathEx.clamp(Math.Asin(angle), -Math.PI / 2, Math.PI / 2);
            // The bank fades in from zero at startJD to its full value after startEndTime.
            angle *= MathEx.clamp01((JD - solarOrbit.startJD) / startEndTime);
            QuaternionD result = QuaternionD.AngleAxis(angle, up1) * QuaternionD.LookRotation(up1, forward);
            return result;
        }
    }
}
