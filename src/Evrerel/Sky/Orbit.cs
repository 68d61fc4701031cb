/*
 * Builds the ordered list of SolarOrbit segments that moves a mission object through time, from
 * launch through transfer and arrival to resting on or orbiting a body. OrbitBuilder supplies
 * shared factories for surface, passing, element-based orbiting and launch segments, and each
 * subclass overrides CreateOrbits for one kind of mission. Within a list, every segment has a
 * startJD/finishJD window, and later body maths are built from the previous phase's math, so one
 * phase picks up where the last ends. The math a segment ends on must therefore exist before the
 * segment that joins it is built, which sets the order of construction. The Philae builder also
 * rebuilds its list whenever its parent raises OrbitsNeedToUpdate.
 */
using System;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

// ReSharper disable once CheckNamespace
namespace Evrerel.Sky
{
    /// <summary>
    /// Picks one of four hard-coded flight plans by obj.id and throws for any other id. Each plan
    /// returns its segments in time order, with each window ending where the next begins.
    /// </summary>
    public class MoonLanderOrbitBuilder : OrbitBuilder
    {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            // The first orbit's bodyMath of Earth and of the parent serve as reference frames for
            // the segments below.
            var earth = Objects.earth.baseObject;
            var parentBase = parent.baseObject;
            var earthPlaneBodyMath = earth.orbits[0].bodyMath;
            var parentPlaneBodyMath = parentBase.orbits[0].bodyMath;
            var launchJD = missionData.launchJD;
            // Launch site 1 gets a heading of 56.1 and every other site gets 0. Only the third and
            // fourth branches pass this value to LaunchBodyMath.
            var launchSiteHeading = missionData.launchSiteID == 1 ? 56.1 : 0.0;
            if (obj.id == 201307001)
            {
                // This value is the first EllipticalOrbit argument, which CreateOrbiting fills
                // with a pericentre distance. It is 100 plus the parent radius scaled by 6371.0.
                var insertionHeight = 100 + parentBase.Radius * 6371.0;
                const double eccentricity = 0.5;
                const double period = 0.15;

                const double insertionJD = 2456632.9118055557;
                const double landingJD = 2456641.0493055554;
                // The landing segment covers the last three periods before touchdown, which is 3 ×
                // 0.15 = 0.45 days.
                const double orbitAroundMoonFinishJD = landingJD - 3 * period;

                // The launch phase lasts 0.08 days, which is about 1.9 hours.
                var finishJD = launchJD + 0.08;

                var launchMath = new LaunchBodyMath(earthPlaneBodyMath, null, launchJD, finishJD, LaunchLonLatAlt(missionData));
                launchMath.SetAxisCorrection(parentPlaneBodyMath);
                var launchOrbit = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launchMath);
                launchOrbit.startJD = launchJD;
                launchOrbit.finishJD = finishJD;

                // The arguments follow the same order as in CreateOrbiting: pericentre,
                // eccentricity 0.5, inclination, node, argument of pericentre, then mean anomaly
                // 180 at epoch insertionJD.
                var dynamicOrbit = new EllipticalOrbit(insertionHeight, eccentricity, 0, 0, 0, 180, period, insertionJD);
                // The orbital plane comes from the parent's motion. Crossing its positions one day
                // apart gives the normal of its path, and the parent direction is turned by -75
                // degrees about that normal to give the plane axis.
                var lunarPosition = parentPlaneBodyMath.GetPosition(insertionJD);
                var lunarPrevPosition = parentPlaneBodyMath.GetPosition(insertionJD - 1);
                var lunarPlaneNormal = Vector3D.Cross(lunarPrevPosition, lunarPosition).normalized;
                var planeAxis = QuaternionD.AngleAxis(-75.0 / 180 * Math.PI, lunarPlaneNormal) * lunarPosition.normalized;
                dynamicOrbit.SetPlaneRotation(planeAxis, Math.PI / 2);
                var dynamicMath = new DynamicEllipseBodyMath(dynamicOrbit, BodyMath.EclipticFrame);
                // Eccentricity shrinks from 0.5 to 0 over one period after insertion, following a
                // sine ease. Halfway through, prc is sin(π/4) ≈ 0.707, so e ≈ 0.5 × 0.293 ≈ 0.146.
                // Before insertion the clamp keeps e at 0.5, and after one period it stays at 0.
                dynamicMath.GetEccentricity = jd =>
                {
                    var prc = MathEx.clamp01((jd - insertionJD) / period);
                    prc = Math.Sin(Math.PI/2 * prc);
                    return eccentricity * (1.0 - prc);
                };
                var dynamicOrbitOrbitIn = new SolarOrbit(missionData.name + " orbiting", parentBase, SolarOrbit.OrbitType.Orbiting, dynamicMath);
                dynamicOrbitOrbitIn.startJD = insertionJD;
                dynamicOrbitOrbitIn.finishJD = orbitAroundMoonFinishJD;

                // This spline bridges the end of launchMath at finishJD to dynamicMath at
                // insertionJD. Its window therefore matches those same two dates.
                var splineMath = new ApolloTwoPointBodyMath(earthPlaneBodyMath, launchMath, dynamicMath, finishJD, insertionJD);
                var splineOrbitIn = new SolarOrbit(obj.name + " spline", earth, SolarOrbit.OrbitType.Passing, splineMath);
                splineOrbitIn.startJD = finishJD;
                splineOrbitIn.finishJD = insertionJD;

                // The surface segment is created before landingMath because LandingBodyMath takes
                // its bodyMath as the end point of the descent.
                var onParent = CreateStationary(missionData, parent);
                onParent.startJD = landingJD;
                var landingMath = new LandingBodyMath(parentPlaneBodyMath, dynamicMath, onParent.bodyMath,
                    orbitAroundMoonFinishJD, landingJD);
                var landingOrbit = new SolarOrbit(obj.name + " landing", parentBase, SolarOrbit.OrbitType.Orbiting, landingMath);
                landingOrbit.startJD = orbitAroundMoonFinishJD;
                landingOrbit.finishJD = landingJD;

                return new List<SolarOrbit>
                    {
                        launchOrbit,
                        splineOrbitIn,
                        dynamicOrbitOrbitIn,
                        landingOrbit,
                        onParent
                    };
            }
            // This plan has a launch followed by one spline that ends at an impact point at
            // missionData.stopJD.
            if (obj.id == 195901401)
            {
                var impactJD = missionData.stopJD;
                // 1/120 of a day is a 12-minute launch phase.
                var finishJD = launchJD + 1/120.0;
                var stationLonLatAlt = StationaryLonLatAlt(missionData, parent);
                var rotation = LaunchBodyMath.LocalRotation(parentPlaneBodyMath, impactJD);
                // StationaryLonLatAlt packs (lon, lat, altitude). The surface direction is turned
                // by the parent's local rotation at impact, scaled by the altitude in z, and then
                // added to the parent's ecliptic position.
                var lra = rotation * MathEx.LonLatDegToDecart(stationLonLatAlt.x, stationLonLatAlt.y);
                var cpos = parentBase.GetEclipticPosition(impactJD);
                var ipos = cpos + lra * stationLonLatAlt.z;

                // x points along the parent's position. y is normal to the plane through its
                // positions at impact and one day earlier.
                var x = cpos.normalized;
                var y = Vector3D.Cross(x, parentBase.GetEclipticPosition(impactJD - 1)).normalized;

                // up bisects x and y. head is mostly along x with a small -y part, scaled to
                // length 10, and serves as the arrival vector of the spline.
                var up = (x + y).normalized;
                var head = (x - y * 0.1).normalized * 10;

                var launchMath = new LaunchBodyMath(earthPlaneBodyMath, LaunchLonLatAlt(missionData), up, y, launchJD, finishJD);
                var launchOrbit = new SolarOrbit(obj.name + " launch", earth,
                    SolarOrbit.OrbitType.Orbiting, launchMath);
                launchOrbit.startJD = launchJD;
                launchOrbit.finishJD = finishJD;

                var splineMath = new ApolloTwoPointBodyMath(earthPlaneBodyMath, launchMath, ipos, head, finishJD, impactJD);
                var splineOrbit = new SolarOrbit(obj.name + " spline", earth, SolarOrbit.OrbitType.Passing, splineMath);
                splineOrbit.startJD = finishJD;
                splineOrbit.finishJD = impactJD;
                // This stops the spline from being evaluated past the impact.
                splineMath.MaxValidDate = impactJD;

                return new List<SolarOrbit> {launchOrbit, splineOrbit};
            }
            // All three ids share this plan. The first id uses the defaults below, and the other
            // two override the impact date and the launch length d.
            if (obj.id == 196600601 || obj.id == 196604501 || obj.id == 196800101)
            {
                var impactJD = 2439160.281597222;
                var d = launchJD + 0.055;
                if (obj.id == 196604501)
                {
                    impactJD = 2439278.762222222;
                    d = launchJD + 0.017;
                }
                else if (obj.id == 196800101)
                {
                    impactJD = 2439865.5455590277;
                    d = launchJD + 0.03;
                }
                // The final drop segment lasts dr = 0.01 days and starts at startDR.
                const double dr = 0.01;
                var startDR = impactJD - dr;

                var onParent = CreateStationary(missionData, parent);
                onParent.startJD = impactJD;
                onParent.finishJD = missionData.stopJD;

                var splineMath = new LaunchBodyMath(earthPlaneBodyMath, null, launchJD, d, LaunchLonLatAlt(missionData), launchSiteHeading);
                splineMath.SetAxisCorrection(parentPlaneBodyMath);
                var splineOrbit = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, splineMath);
                splineOrbit.startJD = launchJD;
                splineOrbit.finishJD = d;

                // pos is the surface point at impact as given by the stationary math. vel2 points
                // opposite to it with length 5 and is the arrival vector of the drop.
                var pos = onParent.bodyMath.GetPosition(impactJD);
                var vel2 = -pos.normalized * 5;

                Vector3D posStart, velStart;
                TwoPointSplineBodyMath.SetStartXS(earthPlaneBodyMath, parentPlaneBodyMath, impactJD, out posStart, out velStart);
                var planeNormal = Vector3D.Cross(posStart, parentPlaneBodyMath.GetPosition(impactJD - 1)).normalized;
                // The start direction is rotated by -30 degrees about the plane normal and scaled
                // to length 20.
                var vel1 = (QuaternionD.AngleAxis(-30.0 / 180 * Math.PI, planeNormal) *posStart.normalized) * 20;
                // pos1 is backed off from the impact point by vel1 × dr, so moving at vel1 for the
                // 0.01-day drop would reach posStart + pos. The offset is 20 × 0.01 = 0.2 long.
                var pos1 = posStart + pos - vel1 * dr;

                var secondMath = new ApolloTwoPointBodyMath(earthPlaneBodyMath, splineMath, pos1, vel1, d, startDR);
                var secondOrbit = new SolarOrbit(obj.name + " spline", earth, SolarOrbit.OrbitType.Passing, secondMath);
                secondOrbit.startJD = d;
                secondOrbit.finishJD = startDR;

                // The drop is built in the parent's frame. It starts from the end of secondMath
                // and ends at pos with vel2 over the last dr.
                var thirdMath = new TwoPointSplineBodyMath(parentPlaneBodyMath, secondMath, pos, vel2, startDR, impactJD);
                var thirdOrbit = new SolarOrbit(obj.name + " drop", parentBase, SolarOrbit.OrbitType.Passing, thirdMath);
                thirdOrbit.startJD = startDR;
                thirdOrbit.finishJD = impactJD;

                return new List<SolarOrbit> {splineOrbit, secondOrbit, thirdOrbit, onParent};
            }
            // All three ids share this plan. The defaults belong to the first id, and the branches
            // below override them.
            if (obj.id == 197009501 || obj.id == 197300101 || obj.id == 197408401)
            {
                var landingJD = 2440907.657523148;
                var lunarOrbitalInsertionJD = 2440905.5;
                var insertionHeight = 85.0 + parentBase.Radius * 6371.0;
                var finishHeight = 85.0 + parentBase.Radius * 6371.0;
                var period = 0.08055555555555556;
                var inclination = 141.0;
                var finishJD = launchJD + 0.055;
                var transferJD = lunarOrbitalInsertionJD - 0.035;

                if (obj.id == 197300101)
                {
                    landingJD = 2441698.440972222;
                    lunarOrbitalInsertionJD = 2441694.5;
                    insertionHeight = 100 + parentBase.Radius * 6371.0;
                    finishHeight = 90 + parentBase.Radius * 6371.0;
                    period = 0.08194444444444444;
                    inclination = 60;
                    finishJD = launchJD + 0.056;
                    // Here the transfer is placed a whole number of periods before landing, less a
                    // small offset. The default instead places it 0.035 days before orbit
                    // insertion.
                    transferJD = landingJD - 36 * period - 0.02;
                }
                else if (obj.id == 197408401)
                {
                    landingJD = 2442357.5;
                    lunarOrbitalInsertionJD = 2442353.5;
                    insertionHeight = 104 + parentBase.Radius * 6371.0;
                    finishHeight = 94 + parentBase.Radius * 6371.0;
                    period = 0.08263888888888889;
                    inclination = 138;
                    finishJD = launchJD + 0.055;
                    transferJD = landingJD - 48 * period + 0.014;
                }

                // This simplifies to e = (insertion − finish) / (insertion + finish). With
                // finishHeight as pericentre, the apocentre becomes finish × (1+e)/(1−e), which
                // equals insertionHeight. Equal heights give e = 0.
                var eccentricity = (2.0 / ((finishHeight / insertionHeight) + 1)) - 1;
                var landingJDpre = landingJD - 3 * period;
                // A retrograde target inclination (strictly between 90 and 270) flips the starting
                // plane by 180 degrees. For example, 141 adds 180 and 60 adds 0.
                var startInclination = ApolloOrbitBuilder.MoonInclination + (inclination > 90 && inclination < 270 ? 180 : 0);

                var onParent = CreateStationary(missionData, parent);
                onParent.startJD = landingJD;
                onParent.finishJD = missionData.stopJD;

                var launchMath = new LaunchBodyMath(earthPlaneBodyMath, null, launchJD, finishJD, LaunchLonLatAlt(missionData), launchSiteHeading);
                launchMath.SetAxisCorrection(parentPlaneBodyMath);
                var launchOrbit = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launchMath);
                launchOrbit.startJD = launchJD;
                launchOrbit.finishJD = finishJD;
                var earthFar = new DynamicEllipseBodyMath(new EllipticalOrbit(finishHeight, eccentricity, startInclination, 0, 0, 0, period, lunarOrbitalInsertionJD), BodyMath.EclipticFrame);
                // Inclination moves from startInclination to inclination over one period starting
                // at transferJD, along a cosine ease. At r = 0 the result is 0, at r = 0.5 it is
                // 0.5, and at r = 1 it is 1. Outside that span the clamp holds the end values.
                earthFar.GetInclination = delegate (double jd) {
                    var result = MathEx.clamp01((jd - transferJD) / period);
                    result = Math.Cos(Math.PI * (result - 1)) * 0.5 + 0.5;
                    return inclination * result + startInclination * (1.0 - result);
                };
                // The trailing true fills the same argument that CreateOrbiting sets from
                // IsRegular.
                var earthFarOrbit = new SolarOrbit(obj.name + " seleno", parentBase, SolarOrbit.OrbitType.Orbiting, earthFar, true);
                earthFarOrbit.startJD = transferJD;
                earthFarOrbit.finishJD = landingJDpre;

                var landingMath = new LandingBodyMath(parentPlaneBodyMath, earthFar, onParent.bodyMath,
                    landingJDpre, landingJD);
                var landingOrbit = new SolarOrbit(obj.name + " landing", parentBase, SolarOrbit.OrbitType.Orbiting, landingMath);
                landingOrbit.startJD = landingJDpre;
                landingOrbit.finishJD = landingJD;

                // This joins the end of launch to earthFar at transferJD, so earthFar must already
                // exist.
                var apolloTwoPoint = new ApolloTwoPointBodyMath(earthPlaneBodyMath, launchMath, earthFar,
                    finishJD, transferJD, 0.7);
                var apolloTwoPointOrbit = new SolarOrbit(obj.name + " spline", earth, SolarOrbit.OrbitType.Passing, apolloTwoPoint);
                apolloTwoPointOrbit.startJD = finishJD;
                apolloTwoPointOrbit.finishJD = transferJD;

                return new List<SolarOrbit>
                {
                    launchOrbit,
                    apolloTwoPointOrbit,
                    earthFarOrbit,
                    landingOrbit,
                    onParent
                };
            }
            throw new InvalidOperationException("Unknown Moon Lander");
        }
    }
    public abstract class OrbitBuilder
    {
        /// <summary>
        /// This multiplies a parent's radius for surface positions. It is read when
        /// CreateStationary, StationaryLonLatAlt and the Osiris and Philae builders run, so
        /// changing it affects segments built afterwards.
        /// </summary>
        public static double MagicStationaryLift = 1.01;

        public abstract List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent);

        /// <summary>
        /// The test is on absolute value: an eccentricity of 0.5 counts as regular, while 0.6 does
        /// not.
        /// </summary>
        public static bool IsRegular(double eccentricity)
        {
            return Math.Abs(eccentricity) < 0.6;
        }
        /// <summary>
        /// Returns (lon, lat, 1). If the provider finds no site for the id, it falls back to fixed
        /// coordinates.
        /// </summary>
        public static Vector3D LaunchLonLatAlt(MissionData missionData)
        {
            var launchSite = LaunchSitesProvider.Instance.GetLaunchSiteById(missionData.launchSiteID);
            return new Vector3D(
                launchSite == null ? -80.5 : launchSite.lon,
                launchSite == null ? 28.5 : launchSite.lat,
                1);
        }

        public SolarOrbit CreateDefault(MissionData missionData, SolarObject parent)
        {
            // A missing parent is logged, and the sun is used instead, so the call still returns a
            // segment.
            if (parent == null)
            {
                UnityEngine.Debug.LogError("Parent for mission " + missionData.name + " is null");
                parent = Objects.sun;
            }
            var orbitData = missionData.OrbitData;
            // The placeholder sits at latitude and longitude 0, at twice the parent radius,
            // against the parent's orbit at JD 0. No time window is set on it.
            var bodyMath = new StationaryBodyMath(parent.baseObject.OrbitByJD(0).bodyMath, 0, 0, parent.baseObject.Radius * 2);
            var orbit = new SolarOrbit(missionData.name, parent.baseObject, SolarOrbit.OrbitType.Passing, bodyMath, false, 1.0);
            return orbit;
        }

        public SolarOrbit CreateOrbiting(MissionData missionData, SolarObject parent, ReferenceFrame orbitFrame)
        {
            var orbitData = missionData.OrbitData;
            // The semi-major axis is converted to a pericentre because EllipticalOrbit takes the
            // pericentre as its first argument. The elements are read in the equator frame and
            // placed in orbitFrame.
            var body = new BodyMath(
               new EllipticalOrbit(
               AstroConstants.Pericenter(orbitData.SemiMajorAxis, orbitData.Eccentricity),
               orbitData.Eccentricity, orbitData.Inclination,
               orbitData.AscendingNode, orbitData.ArgOfPericenter,
               orbitData.MeanAnomaly,
               orbitData.Period, orbitData.Epoch),
               null, BodyMath.EquatorFrame, orbitFrame);
            var orbit = new SolarOrbit(missionData.name, parent.baseObject, SolarOrbit.OrbitType.Orbiting, body, IsRegular(orbitData.Eccentricity));

            return orbit;
        }

        public SolarOrbit CreateStationary(MissionData missionData, SolarObject parent)
        {
            var orbitData = missionData.OrbitData;
            // StationaryBodyMath takes latitude before longitude, which is the reverse of the
            // packing in StationaryLonLatAlt. Callers set the time window themselves.
            var bodyMath = new StationaryBodyMath(parent.baseObject.OrbitByJD(0).bodyMath, orbitData.Latitude, orbitData.Longitude, parent.baseObject.Radius * MagicStationaryLift);
            var orbit = new SolarOrbit(missionData.name, parent.baseObject, SolarOrbit.OrbitType.Stationary, bodyMath, true, 1.0);
            return orbit;
        }
        /// <summary>
        /// Packs (lon, lat, altitude) in the same x/y order as LaunchLonLatAlt, so either result
        /// can go to MathEx.LonLatDegToDecart(x, y).
        /// </summary>
        public static Vector3D StationaryLonLatAlt(MissionData missionData, SolarObject parent)
        {
            return new Vector3D(missionData.OrbitData.Longitude, missionData.OrbitData.Latitude, parent.baseObject.Radius * MagicStationaryLift);
        }

        public SolarOrbit CreatePassing(MissionData missionData, SolarObject parent)
        {
            var orbitData = missionData.OrbitData;
            // The altitude here is the parent radius times orbitData.Orbit, rather than the fixed
            // lift used for stationary segments.
            var bodyMath = new StationaryBodyMath(parent.baseObject.OrbitByJD(0).bodyMath, orbitData.Latitude, orbitData.Longitude, parent.baseObject.Radius * orbitData.Orbit);
            var orbit = new SolarOrbit(missionData.name, parent.baseObject, SolarOrbit.OrbitType.Passing, bodyMath, false, 1.0);
            return orbit;
        }

        public SolarOrbit CreateLaunch(MissionData missionData, BaseSolarObject fromObject, IBodyMath next, double finishJD)
        {
            // Uses the same heading rule as MoonLanderOrbitBuilder. The launch ends by handing
            // over to next at finishJD.
            var launchSiteHeading = missionData.launchSiteID == 1 ? 56.1 : 0.0;
            var bodyMath = new LaunchBodyMath(fromObject.orbits[0].bodyMath, next, missionData.launchJD, finishJD, LaunchLonLatAlt(missionData), launchSiteHeading);
            var orbit = new SolarOrbit(missionData.name + " launch", fromObject,
                SolarOrbit.OrbitType.Orbiting, bodyMath);
            orbit.startJD = missionData.launchJD;
            orbit.finishJD = finishJD;
            return orbit;
        }
    }

    public class OrbitingOrbitBuilder : OrbitBuilder
    {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var orbits = new List<SolarOrbit>();
            // Produces one element-based orbit read in the parent's equator frame.
            orbits.Add(CreateOrbiting(missionData, parent, parent.baseObject.EquatorFrame));
            return orbits;
        }
    }

    public class OsirisOrbitBuilder : OrbitBuilder
    {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var earth = Objects.earth.baseObject;
            var sun = Objects.sun.baseObject;
            // The target is looked up by its numeric id. Its first orbit supplies the frame for
            // the idle phase.
            var target = Objects.Instance.FindSolarObjectById(2101955).baseObject;
            var earthPlaneBodyMath = earth.orbits[0].bodyMath;
            var sunPlaneBodyMath = sun.orbits[0].bodyMath;
            var targetBodyMath = target.orbits[0].bodyMath;
            // The spline is loaded from a path named after the object, and its last date is taken
            // as the landing time.
            var spline = new SplineBodyMath("MissionOrbits/" + obj.name);
            var landingJD = spline.LastJD;
            // This changes the shared missionData. stopJD becomes 0.0104166… days, or 15 minutes,
            // after landing, which sets the end of the landing segment.
            missionData.stopJD = landingJD + 0.010416666666666666;
            var landingLonLatAlt = new Vector3D(-113.636667, 40.494167, MagicStationaryLift);
            var stationaryTillJD = missionData.launchJD + 0.05;
            // The idle phase runs from startChillJD to finishChillJD, and the spline is pulled
            // closest to the target at chillJD.
            const double startChillJD = 2458347.5;
            const double chillJD = 2459034.5;
            const double finishChillJD = 2459276.5;
            var targetRadius = 3.861246272170774e-05;
            var distance = 1.01 * targetRadius;

            var idleMath = new LagrangeBodyMath(sunPlaneBodyMath, targetBodyMath, 0, 1, 1);
            // The offset from the target keeps the spline's direction, but its length blends from
            // distance (1.01 × target radius) at chillJD to the spline's own offset once |jd −
            // chillJD| ≥ 365. The blend uses a cosine ease. At 182.5 days the length is halfway
            // between the two.
            idleMath.GetDeviation = jd =>
            {
                var dev = spline.GetPosition(jd) - targetBodyMath.GetPosition(jd);
                var len = dev.magnitude;
                dev /= len;
                var prc = MathEx.clamp01(Math.Abs(jd - chillJD) / 365);

                var prc2 = 0.5 - 0.5 * Math.Cos(prc * Math.PI);

                len = distance * (1.0 - prc2) + len * prc2;
                return dev * len;
            };

            var idleOrbit = new SolarOrbit(obj.name + " onTarget", sun, SolarOrbit.OrbitType.Orbiting, idleMath);
            idleOrbit.startJD = startChillJD;
            idleOrbit.finishJD = finishChillJD;

            // Both transfer segments share one spline instance. The corrections below therefore
            // change the path of both, and they differ only in their windows.
            var sunOrbitIn = new SolarOrbit(obj.name + " spline1", sun, SolarOrbit.OrbitType.Passing, spline);
            var sunOrbitOut = new SolarOrbit(obj.name + " spline2", sun, SolarOrbit.OrbitType.Passing, spline);

            Vector3D posStart, velStart;
            // The end of the spline is pinned to Earth's cached position at landing, offset by the
            // lift along y. y lies in the plane of the arrival velocity and the landing direction,
            // with the site turned by Earth's rotation at stopJD.
            TwoPointSplineBodyMath.SetStartXS(earthPlaneBodyMath, spline, landingJD, out posStart, out velStart);
            var destinationDirection = MathEx.LonLatDegToDecart(landingLonLatAlt.x, landingLonLatAlt.y);
            var rotation = LaunchBodyMath.LocalRotation(earthPlaneBodyMath, missionData.stopJD);
            destinationDirection = rotation * destinationDirection;
            var x = Vector3D.Cross(velStart, destinationDirection).normalized;
            var y = -Vector3D.Cross(velStart, x).normalized;
            spline.FinishCorrection(earthPlaneBodyMath.Cache.GetPositionFromCache(landingJD) + y * MagicStationaryLift, landingJD, 30);

            Vector3D posStart2, velStart2;
            // This runs after FinishCorrection, so it reads the already-corrected spline. The
            // start is pinned the same way at stationaryTillJD, using the rotation at launchJD and
            // y2 without the leading minus sign.
            TwoPointSplineBodyMath.SetStartXS(earthPlaneBodyMath, spline, stationaryTillJD, out posStart2, out velStart2);
            var destinationDirection2 = MathEx.LonLatDegToDecart(landingLonLatAlt.x, landingLonLatAlt.y);
            var rotation2 = LaunchBodyMath.LocalRotation(earthPlaneBodyMath, missionData.launchJD);
            destinationDirection2 = rotation2 * destinationDirection2;
            var x2 = Vector3D.Cross(velStart2, destinationDirection2).normalized;
            var y2 = Vector3D.Cross(velStart2, x2).normalized;
            spline.StartCorrection(earthPlaneBodyMath.Cache.GetPositionFromCache(stationaryTillJD) + y2 * MagicStationaryLift, stationaryTillJD, 30);

            sunOrbitIn.startJD = stationaryTillJD;
            sunOrbitIn.finishJD = startChillJD;
            sunOrbitOut.startJD = finishChillJD;
            sunOrbitOut.finishJD = landingJD;
            // This keeps the spline from being evaluated before the launch segment hands over to
            // it.
            spline.MinValidDate = stationaryTillJD;

            // The descent runs from the corrected spline end at landingJD to the fixed landing
            // coordinates by stopJD.
            var landingMath = new LandingBodyMath(earthPlaneBodyMath, spline, landingLonLatAlt, landingJD, missionData.stopJD);
            var landingOrbit = new SolarOrbit(obj.name + " landing", earth, SolarOrbit.OrbitType.Orbiting, landingMath);
            landingOrbit.startJD = landingJD;
            landingOrbit.finishJD = missionData.stopJD;

            // The launch segment ends at stationaryTillJD, where the start-corrected spline takes
            // over.
            var bodyMath = new LaunchBodyMath(earthPlaneBodyMath, spline, missionData.launchJD, stationaryTillJD, LaunchLonLatAlt(missionData));
            var wholeOrbit = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, bodyMath);
            wholeOrbit.startJD = missionData.launchJD;
            wholeOrbit.finishJD = stationaryTillJD;

            var orbits = new List<SolarOrbit>
            {
                wholeOrbit,
                sunOrbitIn,
                idleOrbit,
                sunOrbitOut,
                landingOrbit
            };
            return orbits;
        }
    }

    public class PassingOrbitBuilder : OrbitBuilder
    {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var orbits = new List<SolarOrbit>();
            // Produces one segment at a fixed latitude and longitude, at the height set by
            // orbitData.Orbit.
            orbits.Add(CreatePassing(missionData, parent));
            return orbits;
        }
    }

    public class PathfinderOrbitBuilder : OrbitBuilder
    {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var earth = Objects.earth.baseObject;
            var sun = Objects.sun.baseObject;
            var mars = parent.baseObject;
            var finishJD = missionData.launchJD + 0.055;
            const double landingJDpre = 2450634.2061921298;
            // landingJD is 0.01 days before landingJDpre. The descent therefore runs from
            // landingJD to landingJDpre, and then the surface segment starts.
            var landingJD = landingJDpre - 0.01;

            var earthLaunch = new LaunchBodyMath(earth.orbits[0].bodyMath, null, missionData.launchJD, finishJD, LaunchLonLatAlt(missionData));
            earthLaunch.SetAxisCorrection(mars.orbits[0].bodyMath);
            var earthOrbit = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, earthLaunch);
            earthOrbit.startJD = missionData.launchJD;
            earthOrbit.finishJD = finishJD;

            var onParent = CreateStationary(missionData, parent);
            onParent.startJD = landingJDpre;

            Vector3D sunB, sunV;
            // Only the velocity sunV is used. It tilts the entry direction below.
            TwoPointSplineBodyMath.SetFinishXS(sun.orbits[0].bodyMath, mars.orbits[0].bodyMath, landingJD, out sunB, out sunV);

            var stationPos = onParent.bodyMath.GetPosition(landingJD);
            // The entry direction is the opposite of the station position plus ten times the unit
            // velocity, normalized.
            var landingV1 = (-stationPos + sunV.normalized * 10).normalized;
            var landingMath = new LandingBodyMath(mars.orbits[0].bodyMath,
                OrbitBuilder.StationaryLonLatAlt(missionData, parent),
                landingV1, 
                landingJD, landingJDpre);
            var landingOrbit = new SolarOrbit(obj.name + " landing", mars,
                SolarOrbit.OrbitType.Orbiting, landingMath);
            landingOrbit.startJD = landingJD;
            landingOrbit.finishJD = landingJDpre;

            // The transfer is built last because it ends on landingMath. It runs in the sun's
            // frame from the end of the Earth launch to landingJD.
            var transfer = new TwoPointSplineBodyMath(sun.orbits[0].bodyMath, earthLaunch, landingMath,
                finishJD, landingJD);
            var transferOrbit = new SolarOrbit(obj.name + " transmars", sun,
                SolarOrbit.OrbitType.Passing, transfer);
            transferOrbit.startJD = finishJD;
            transferOrbit.finishJD = landingJD;

            return new List<SolarOrbit>
            {
                earthOrbit,
                transferOrbit,
                landingOrbit,
                onParent
            };
        }
    }

    public class PhilaeOrbitBuilder : OrbitBuilder
    {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {

            // Every call adds another handler. When the parent raises the event, the handler
            // rebuilds the list and assigns it straight to the object's orbits.
            parent.baseObject.OrbitsNeedToUpdate += () =>
            {
                obj.baseObject.orbits = CreateOrbits(missionData, parent);
            };
            return CreateOrbits(missionData, parent);
        }

        private List<SolarOrbit> CreateOrbits(MissionData missionData, SolarObject parent)
        {
            var earth = Objects.earth.baseObject;
            var sun = Objects.sun.baseObject;
            var mars = parent.baseObject;
            // The carrier mission is found by name. Its orbit at launchJD is where the descent
            // begins.
            var rosetta = Objects.Instance.MissionByName("Rosetta").baseObject;
            var parentPlaneBodyMath = mars.orbits[0].bodyMath;
            var launchJD = missionData.launchJD;

            // Each entry packs x = date, y = longitude, z = latitude and w = altitude. The
            // altitude is converted below by dividing by 6371.0.
            var landingPts = new Vector4D[]
            {
                new Vector4D(2456974.1486574076, -14.3, -11.6, 2.3825),
                new Vector4D(2456974.1805555555, -2, -8, 2.420),
                new Vector4D(2456974.2259953702, +3.8, 3.8, 2.5440),
                new Vector4D(2456974.2300578705, +5.6, 5.6, 2.531),
            };
            var landingPoints = new Vector3D[4];
            var landingLraPoints = new Vector3D[4];
            var landingAltitues = new double[4];
            for (var i = 0; i != 4; ++i)
            {
                // Each surface direction is turned by the parent's local rotation at that point's
                // own date. It is then scaled by the lifted altitude into a position.
                landingPoints[i] = (mars.GetLocalRotation(landingPts[i].x) * MathEx.LonLatDegToDecart(landingPts[i].y, landingPts[i].z));
                landingAltitues[i] = OrbitBuilder.MagicStationaryLift * landingPts[i].w / 6371.0;
                landingLraPoints[i] = landingPoints[i] * landingAltitues[i];
            }

            // Each hop scales the velocity of its end by its own factor. The third hop uses the
            // smaller factor of 0.007.
            var landingDR = new[] { 0.01, 0.01, 0.007, 0.01 };
            // The first segment falls from the carrier's orbit onto the first point, arriving
            // along the negative surface direction scaled by 0.01.
            var earlyLanding = new TwoPointSplineBodyMath(parentPlaneBodyMath, rosetta.OrbitByJD(launchJD).bodyMath, landingLraPoints[0],
                -landingPoints[0] * landingDR[0], launchJD, landingPts[0].x);

            var earlyLandingOrbit = new SolarOrbit(missionData.name + " landing", mars, SolarOrbit.OrbitType.Passing, earlyLanding);
            earlyLandingOrbit.startJD = launchJD;
            earlyLandingOrbit.finishJD = landingPts[0].x;

            var orbits = new List<SolarOrbit>{earlyLandingOrbit};

            // The loop builds three hops that join the four points in order. Each hop's velocities
            // come from the rotation that carries one surface direction onto the next.
            for (var i = 0; i != 3; ++i)
            {
                var rot = QuaternionD.FromToRotation(landingPoints[i], landingPoints[i + 1]);
                var v0 = rot * landingPoints[i] * landingDR[i + 1];
                var v1 = QuaternionD.Inverse(rot) * (-landingPoints[i + 1]) * landingDR[i + 1];

                var splineBodyMath = new TwoPointSplineBodyMath(parentPlaneBodyMath,
                    landingLraPoints[i], v0,
                    landingLraPoints[i + 1], v1,
                    landingPts[i].x, landingPts[i + 1].x);

                var splineOrbit = new SolarOrbit(missionData.name + " spline " + (i + 1), mars,
                    SolarOrbit.OrbitType.Passing, splineBodyMath);
                splineOrbit.startJD = landingPts[i].x;
                splineOrbit.finishJD = landingPts[i + 1].x;
                // This limits each hop to its own window, so it is not evaluated past the next
                // point.
                splineBodyMath.MaxValidDate = landingPts[i + 1].x;
                orbits.Add(splineOrbit);
            }

            // The object rests at the last point's latitude, longitude and lifted altitude until
            // stopJD.
            var onParent = new StationaryBodyMath(parentPlaneBodyMath, landingPts[3].z, landingPts[3].y, landingAltitues[3]);
            var onParentOrbit = new SolarOrbit(missionData.name, parent.baseObject, SolarOrbit.OrbitType.Stationary, onParent, true, 1.0);
            onParentOrbit.startJD = landingPts[3].x;
            onParentOrbit.finishJD = missionData.stopJD;
            orbits.Add(onParentOrbit);

            return orbits;
        }
    }
}
