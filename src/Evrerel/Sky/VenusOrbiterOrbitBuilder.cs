/*
 * Builds a launch, a transfer and an arrival orbit for one of three recognised objects; each id
 * picks the transfer start, the arrival date and two plane angles, and other ids throw. The
 * arrival ellipse uses the mission's stored orbit data. It starts in a plane tilted by the chosen
 * angles and turns toward the stored plane. The transfer is a circle fitted between the launch's
 * cached end point and the arrival ellipse's start, with its radius and height interpolated
 * between the two.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Evrerel.MathLib;

using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	public class VenusOrbiterOrbitBuilder : OrbitBuilder
	{
		public VenusOrbiterOrbitBuilder()
		{
		}

		public override List<SolarOrbit> CreateOrbits(SolarObject obj,
			MissionData missionData, SolarObject parent)
		{
			BaseSolarObject parentObj = Objects.earth.baseObject;

			BaseSolarObject sun = Objects.sun.baseObject;

			BaseSolarObject target = parent.baseObject;

			double transvenusJD;

			double insertionJD;

			double parameter, parameter2;

			if (obj.id == 198305301)
			{
				transvenusJD = missionData.launchJD + 0.044;
				insertionJD = 2445618;
				parameter = 78.0;
				parameter2 = 25.0;
			}
			else if (obj.id == 198305401)
			{
				transvenusJD = missionData.launchJD + 0.044;
				insertionJD = 2445622;
				parameter = 78.0;
				parameter2 = 25.0;
			}
			else if (obj.id == 197805101)
			{
				transvenusJD = missionData.launchJD + 0.047;
				insertionJD = 2443847;
				parameter = 81.0;
				parameter2 = 10.0;
			}
			else
			{
				throw new InvalidOperationException("Unknown Venus Orbiter");
			}

			// Site id 1 gives 56.10 and any other site 0.0; the value is passed as the launch
			// math's last argument.
			double launchingLat = (missionData.launchSiteID == 1) ? 56.10 : 0.0;

			LaunchBodyMath launchMath = new LaunchBodyMath(parentObj.orbits[0].bodyMath,
				null, missionData.launchJD, transvenusJD, LaunchLonLatAlt(missionData), launchingLat);
			launchMath.SetAxisCorrection(target.orbits[0].bodyMath);
			SolarOrbit launchOrbit = new SolarOrbit(obj.name + " launch", parentObj,
				SolarOrbit.OrbitType.Orbiting, launchMath, false);
			launchOrbit.startJD = missionData.launchJD;
			launchOrbit.finishJD = transvenusJD;

			OrbitData initData = missionData.OrbitData;

			double venusEccentricity = initData.Eccentricity;
			double finishPeri = AstroConstants.Pericenter(initData.SemiMajorAxis, venusEccentricity);
			double inclination = 0.0;
			double ascendingNode = 0.0;
			double meanAnomaly = 0.0;

			Vector3D startPlanarShift = target.GetPosition(insertionJD, Vector3D.zero).normalized;

			// The plane axis is the target's direction at arrival, turned about the up axis by
			// parameter2 degrees. The ellipse plane is then rotated about that axis by parameter
			// degrees.
			startPlanarShift = QuaternionD.AngleAxis(parameter2 * (Math.PI / 180.0), Vector3D.up) * startPlanarShift;

			Astronomy.Planets.Celestia.EllipticalOrbit venusEllipse = new Astronomy.Planets.Celestia.EllipticalOrbit(
				finishPeri, venusEccentricity,
				inclination, ascendingNode, 0.0, meanAnomaly,
				initData.Period, insertionJD, false);
			venusEllipse.SetPlaneRotation(startPlanarShift, parameter * (Math.PI / 180.0));

			DynamicEllipseBodyMath venusMath = new DynamicEllipseBodyMath(venusEllipse, BodyMath.EclipticFrame);

			QuaternionD finishRotation = Astronomy.Planets.Celestia.EllipticalOrbit.PlaneRotation(
				initData.Inclination, initData.AscendingNode, initData.ArgOfPericenter);

			venusMath.GetPlaneRotation = (jd) =>
			{
				// Slerps from the starting plane to the stored plane over 50 orbital periods after
				// insertion. Because t is clamped, earlier dates keep the starting plane and later
				// ones keep the stored plane.
				double t = MathEx.clamp01((jd - insertionJD) / (50.0 * initData.Period));

				return QuaternionD.Slerp(venusEllipse.orbitPlaneRotation, finishRotation, t);
			};

			SolarOrbit venusOrbit = new SolarOrbit(missionData.name, target,
				SolarOrbit.OrbitType.Orbiting, venusMath, IsRegular(initData.Eccentricity));
			venusOrbit.startJD = insertionJD;

			Vector3D transvenusPass = launchMath.Cache.GetRealPositionFromCache(transvenusJD);
			Vector3D venusPass = venusMath.Cache.GetRealPositionFromCache(insertionJD);

			// Both end points are flattened by dropping their up component; GetCorrection adds the
			// dropped heights back later.
			Vector3D v1 = transvenusPass - transvenusPass.y * Vector3D.up;
			Vector3D v2 = venusPass - venusPass.y * Vector3D.up;
			double R1 = v1.magnitude * 6371.0;
			double R2 = v2.magnitude * 6371.0;

			double angle = Vector3D.Angle(v1, v2);
			if (Vector3D.Cross(v1, v2).y > 0)
			{
				angle = 2.0 * Math.PI - angle;
			}

			// The circle must sweep the angle between the end points in the transfer time; with
			// 100 days and a half turn (π), the period is 200 days.
			double period = (insertionJD - transvenusJD) * 2.0 * Math.PI / angle;

			Astronomy.Planets.Celestia.EllipticalOrbit venusTransEllipse = new Astronomy.Planets.Celestia.EllipticalOrbit(R1, 0, 0, 0, 0, 0, period, transvenusJD, false);
			venusTransEllipse.SetPlaneRotation(v1.normalized, -Math.PI / 2.0);

			DynamicEllipseBodyMath venusTransVenus = new DynamicEllipseBodyMath(venusTransEllipse, BodyMath.EclipticFrame);
			venusTransVenus.GetPericenter = (jd) =>
			{
				// The radius goes linearly from R1 at transvenusJD to R2 at insertionJD.
				double t = MathEx.clamp01((jd - transvenusJD) / (insertionJD - transvenusJD));

				return R1 * (1.0 - t) + R2 * t;
			};
			venusTransVenus.GetCorrection = (jd) =>
			{
				double t = MathEx.clamp01((jd - transvenusJD) / (insertionJD - transvenusJD));
				return (transvenusPass.y * (1.0 - t) + venusPass.y * t) * Vector3D.up;
			};

			SolarOrbit transvesusOrbit = new SolarOrbit(obj.name + " transvenus", sun,
				SolarOrbit.OrbitType.Passing, venusTransVenus, false);
			transvesusOrbit.startJD = transvenusJD;
			transvesusOrbit.finishJD = insertionJD;

			return new List<SolarOrbit>() { launchOrbit, transvesusOrbit, venusOrbit };
		}
	}
}
