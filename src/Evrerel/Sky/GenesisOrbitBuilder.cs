/*
 * Builds a mission's path as five back-to-back Earth-centred SolarOrbit segments: launch, a
 * transfer into a halo, the halo, a blend from the halo into a spline, and the spline loaded from
 * the mission's data. Each segment's finish date is the next one's start date (launchJD, start1,
 * finish2, splineStart), so the list order is also the time order. Closures replace the halo's
 * centre and radius so that, between departure1 and insertion2, it moves from the PosCoef value
 * for point 1 to the value for point 2.
 */
using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class GenesisOrbitBuilder : OrbitBuilder
    {
        public override System.Collections.Generic.List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var earth = Objects.earth.baseObject;
            IBodyMath earthBody = earth.orbits[0].bodyMath;

            double departureJD = 2452230.0000;
            double insertionJD = 2453128.0000;
            double launchJD = missionData.launchJD + 0.05;
            double start1 = departureJD - 30;
            // The span from start1 to insertionJD is 5.75 halo units: start1 = 2452200 and the
            // span is 928 days, so halo ≈ 161.4, departure1 ≈ start1 + 807 and insertion2 ≈ start1
            // + 1049.
            double halo = (insertionJD - start1) / 5.75;
            double departure1 = start1 + 5 * halo;
            double insertion2 = start1 + 6.5 * halo;

            var launch = new LaunchBodyMath(earthBody, null, missionData.launchJD, launchJD, LaunchLonLatAlt(missionData));
            var launchObj = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launch, false);
            launchObj.startJD = missionData.launchJD;
            launchObj.finishJD = launchJD;

            var spline = new SplineBodyMath("MissionOrbits/" + missionData.name);
            var splineObj = new SolarOrbit(obj.name + " spline", earth, SolarOrbit.OrbitType.Passing, spline, false);
            // The spline segment starts 15 days after its first sample and pass2 starts 15 days
            // before it, so the 30-day blend window straddles FirstJD.
            double splineStart = spline.FirstJD + 15;
            splineObj.startJD = splineStart;
            splineObj.finishJD = spline.LastJD;
            spline.MaxValidDate = spline.LastJD;

            double coef1 = LagrangeBodyMath.PosCoef(LagrangeBodyMath.EarthToSunMassRatio, 1);
            double haloR = 23481.065876628472 * (1 - coef1) * 0.5;
            var haloBody = new HaloBodyMath(earthBody, start1, coef1, haloR, -halo);
            var haloObj = new SolarOrbit(obj.name + " halo1", earth, SolarOrbit.OrbitType.Orbiting, haloBody, false);
            haloObj.startJD = start1;

            var passBody1 = new ApolloTwoPointBodyMath(earthBody, launch, haloBody, launchJD, start1, 1);
            var passObj1 = new SolarOrbit(obj.name + " pass1", earth, SolarOrbit.OrbitType.Passing, passBody1, false);
            passObj1.startJD = launchJD;
            passObj1.finishJD = start1;

            var coef2 = LagrangeBodyMath.PosCoef(LagrangeBodyMath.EarthToSunMassRatio, 2);
            haloBody.GetCenter = (double jd) =>
            {
                if (jd < departure1) return coef1;
                if (jd > insertion2) return coef2;
                double dt = (jd - departure1) / (insertion2 - departure1);
                // Cosine ease: dt 0 maps to 0, 0.5 to 0.5 and 1 to 1, with zero slope at both
                // ends, so the centre leaves coef1 and reaches coef2 without a jump in speed.
                dt = System.Math.Cos(System.Math.PI * (1.0 - dt)) * 0.5 + 0.5;
                return coef1 * (1 - dt) + coef2 * dt;
            };
            haloBody.GetRadius = (double jd) =>
            {
                if (jd < departure1) return haloR;
                if (jd > insertion2) return haloR;
                // dt rises from 0 at either end of the transfer to 1 at its midpoint. After
                // easing, the radius dips to 0.65 × haloR halfway and is back to haloR at both
                // ends.
                double dt = System.Math.Min(jd - departure1, insertion2 - jd) * 2 / (insertion2 - departure1);
                dt = System.Math.Cos(System.Math.PI * (1.0 - dt)) * 0.5 + 0.5;
                return haloR * (1.0 - dt * 0.35);
            };

            double finish2 = spline.FirstJD - 15;
            var passBody2 = new TwoPointSplineBodyMath(earthBody, haloBody, spline, finish2, splineStart);
            var passObj2 = new SolarOrbit(obj.name + " pass2", earth, SolarOrbit.OrbitType.Passing, passBody2, false);
            passObj2.startJD = finish2;
            passObj2.finishJD = splineStart;

            haloObj.finishJD = finish2;

            return new System.Collections.Generic.List<SolarOrbit> { launchObj, passObj1, haloObj, passObj2, splineObj };
        }
    }
}
