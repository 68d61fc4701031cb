/*
 * Builds a comet mission's path: Earth launch, a Sun-centred spline loaded from data, a dynamic
 * ellipse around the comet driven by a keyframe table, and a final spline down to a point on the
 * comet. The public override subscribes to the parent's OrbitsNeedToUpdate and then builds once.
 * The private overload does the work and reads the comet's current orbit math, so the handler
 * reruns it and replaces the object's whole orbit list. Keyframes are interpolated with a cosine
 * ease, and the orbit plane eases between two orientations over the manoeuvre window.
 */
using System;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class RosettaOrbitBuilder : OrbitBuilder
    {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            parent.baseObject.OrbitsNeedToUpdate += () => obj.baseObject.orbits = CreateOrbits(missionData, parent);
            return CreateOrbits(missionData, parent);
        }
        
        private List<SolarOrbit> CreateOrbits(MissionData missionData, SolarObject parent)
        {
            BaseSolarObject earth = Objects.earth.baseObject;
            BaseSolarObject sun = Objects.sun.baseObject;
            BaseSolarObject comett = parent.baseObject;

            // The comet orbit active at stopJD is the frame for the surface point and the final
            // spline.
            IBodyMath comettMath = comett.OrbitByJD(missionData.stopJD).bodyMath;

            // Hand-off from the Sun spline to the comet-centred ellipse; it is also the first
            // keyframe's time.
            double transPlanetJD = 2456875.879467593;
            SplineBodyMath transSpline = new SplineBodyMath("MissionOrbits/" + missionData.name + "Sun");
            SolarOrbit sunOrbit = new SolarOrbit(missionData.name + " splineSun", sun, SolarOrbit.OrbitType.Passing, transSpline);
            sunOrbit.startJD = transSpline.FirstJD;
            sunOrbit.finishJD = transPlanetJD;

            SolarOrbit launchOrbit = CreateLaunch(missionData, earth, transSpline, transSpline.FirstJD);

            double stillJD = 2456998, maneurJD = 2457655.875, descentJD = 2457661.3680555555;
            // Keyframes as (JD, pericenter, eccentricity) in x, y, z. GetValue needs them sorted
            // by x, ascending.
            Vector3D[] data = {
                new Vector3D(transPlanetJD, 100, 0.90),
                new Vector3D(2456887, 100, 0),
                new Vector3D(2456890, 80, 0),
                new Vector3D(2456894, 50, 0),
                new Vector3D(2456904, 50, 0),
                new Vector3D(2456911, 30, 0),
                new Vector3D(2456925, 30, 0),
                new Vector3D(2456930, 20, 0),
                new Vector3D(2456932, 19, 0),
                new Vector3D(2456941, 10, 0),
                new Vector3D(2456946, 10, 0),
                new Vector3D(2456962, 50, 0),
                new Vector3D(2456973.057638889, 50, 0),
                new Vector3D(2456974.057638889, 22.5, 0),
                new Vector3D(2456976, 50, 0),
                new Vector3D(2456978, 50, 0),
                new Vector3D(2456981, 30, 0),
                new Vector3D(2456995, 20, 0),
                new Vector3D(stillJD, 20, 0.1),
                new Vector3D(maneurJD, 5, 0.7),
                new Vector3D(2457657.9305555555, 5, 0.7),
                new Vector3D(descentJD, 7, 0.7),
            };

            // The initial pericenter and eccentricity come from the first keyframe; afterwards the
            // delegates below supply them for each date.
            EllipticalOrbit transOrbitElement = new EllipticalOrbit(data[0].y, data[0].z, 10, 0, 45, 0, 6, transPlanetJD);
            DynamicEllipseBodyMath transOrbitMath = new DynamicEllipseBodyMath(transOrbitElement, BodyMath.EclipticFrame);
            transOrbitMath.GetPericenter = delegate (double jd)
            {
                return GetValue(jd, data).y;
            };
            transOrbitMath.GetEccentricity = delegate (double jd)
            {
                return GetValue(jd, data).z;
            };

            transOrbitMath.CalculateDynamicPeriods(stillJD, maneurJD);
            // Mean anomaly in epoch ramps linearly from 0 at stillJD to 200 at maneurJD and is
            // held outside that window. For example, midway gives 100.
            transOrbitMath.GetMeanAnomalyInEpoch = delegate (double jd)
            {
                return 200 * MathEx.clamp01((jd - stillJD) / (maneurJD - stillJD));
            };
            QuaternionD qq1 = transOrbitElement.orbitPlaneRotation;
            // qq2 is qq1 turned by pi about forward, then by pi/6 about down.
            QuaternionD qq2 = qq1 * QuaternionD.AngleAxis(MathEx.pi, Vector3D.forward) * QuaternionD.AngleAxis(-MathEx.pi / 6, Vector3D.down);
            transOrbitMath.GetPlaneRotation = delegate (double jd)
            {
                // Cosine ease: f is 0 at maneurJD, 0.5 midway and 1 at descentJD, with zero slope
                // at both ends, so the plane starts and stops turning gently.
                double f = MathEx.clamp01((jd - maneurJD) / (descentJD - maneurJD));
                f = Math.Cos(MathEx.pi * (1d - f)) * 0.5d + 0.5d;
                return QuaternionD.Slerp(qq1, qq2, f);
            };

            SolarOrbit transPlanetOrbit = new SolarOrbit(missionData.name, comett, SolarOrbit.OrbitType.Orbiting, transOrbitMath);
            transPlanetOrbit.startJD = transPlanetJD;
            // The ellipse ends at the last keyframe, which is descentJD.
            transPlanetOrbit.finishJD = data[data.Length - 1].x;

            // Adjusts the Sun spline's end toward the ellipse at transPlanetJD with 100 as the
            // correction argument.
            transSpline.FinishCorrection(transOrbitMath, transPlanetJD, 100);

            // Target point at fixed coordinates 20 and -38 on the comet, with 0.8 of the parent's
            // radius as the last argument.
            IBodyMath rouzettaMath = new StationaryBodyMath(comettMath, 20, -38, parent.Radius * 0.8);
            Vector3D descentPosition = rouzettaMath.GetPosition(missionData.stopJD);
            Vector3D ajsdh = transOrbitMath.GetPosition(descentJD);
            // End correction is the average velocity over the final leg: the gap from the ellipse
            // at descentJD to the surface point, divided by the days until stopJD.
            Vector3D endCorrection = 1 * (descentPosition - ajsdh) / (missionData.stopJD - descentJD);
            TwoPointSplineBodyMath toRouzettaMath = new TwoPointSplineBodyMath(comettMath, transOrbitMath, descentPosition,
                endCorrection, descentJD, missionData.stopJD);
            SolarOrbit toRouzettaOrbit = new SolarOrbit(missionData.name + " final", comett, SolarOrbit.OrbitType.Orbiting, toRouzettaMath);
            toRouzettaOrbit.startJD = descentJD;
            toRouzettaOrbit.finishJD = missionData.stopJD;
            // The cap matches finishJD, so the final spline's validity ends at stopJD.
            toRouzettaMath.MaxValidDate = missionData.stopJD;
            
            return new List<SolarOrbit> { launchOrbit, sunOrbit, transPlanetOrbit, toRouzettaOrbit };
        }

        /// <summary>
        /// Finds the first keyframe later than jd. Before the first keyframe it returns data[0],
        /// and at or after the last it returns the last, unchanged. Between two keyframes it eases
        /// with the cosine curve. For example, jd = 2456888.5 lies between 2456887 (100) and
        /// 2456890 (80): f = 0.5, the eased f = 0.5, and the pericenter is 90.
        /// </summary>
        private Vector3D GetValue(double jd, Vector3D[] data)
        {
            int i;
            for (i = 0; i != data.Length; i++)
            {
                if (data[i].x > jd)
                {
                    break;
                }
            }

            if (i == 0) return data[0];
            if (i == data.Length) return data[data.Length - 1];
            {
                double f = (jd - data[i - 1].x) / (data[i].x - data[i - 1].x);
                f = Math.Cos(MathEx.pi * (1d - f)) * 0.5d + 0.5d;
                // All three components are blended, so x comes back as jd itself.
                return data[i - 1] * (1 - f) + data[i] * f;
            }
        }
    }
}
