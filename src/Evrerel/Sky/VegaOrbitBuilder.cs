/*
 * Builds a launch and three chained two-point ellipse legs around the Sun for one of two
 * recognised objects, and throws for other ids. The legs go from Earth to a flyby point near the
 * parent body, then through a 45-day correction leg, then to a deposit point near the object
 * tagged 1P_Halley. A stored fallback point is used when that object is absent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Evrerel.MathLib;

using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	public class VegaOrbitBuilder : OrbitBuilder
	{
		public VegaOrbitBuilder()
		{
		}

		public override List<SolarOrbit> CreateOrbits(SolarObject obj,
			MissionData missionData, SolarObject parent)
		{
			BaseSolarObject parentObj = Objects.earth.baseObject;
			BaseSolarObject sun = Objects.sun.baseObject;
			BaseSolarObject target = parent.baseObject;

			SolarObject halleySolarObject = Objects.Instance.SolarObjectByTag("1P_Halley");

			Vector3D targetHelPosition;
			double helTargetJD, helDipositJD, helDepositDistance;

			if (obj.id == 198412501)
			{
				helTargetJD = 2446228.0;
				helDipositJD = 2446496.0;
				
				helDepositDistance = 1.3953853398210643;

				targetHelPosition = new Vector3D(
					15818.9484,
					-1544.5549,
					16696.9768);
			}
			else if (obj.id == 198412801)
			{
				helTargetJD = 2446232.0;
				helDipositJD = 2446499.0;
				helDepositDistance = 1.2603986815256631;

				targetHelPosition = new Vector3D(17436.8689,
					-2004.6436,
					16588.0141);
			}
			else
			{
				throw new InvalidOperationException("Unknown Vega");
			}

			// When the tagged object is loaded, its heliocentric position at the deposit date
			// replaces the hard-coded vector.
			if (halleySolarObject != null)
			{
				targetHelPosition = halleySolarObject.baseObject.GetHeliocentricEclipticPosition(helDipositJD, false);
			}

			double earthVenusPassingDistance = 5.0;

			double launchJD = missionData.launchJD + 0.08;
			Vector3D launchPosition = parentObj.GetHeliocentricEclipticPosition(launchJD, false);
			// Scaling by 1 + d/|v| lengthens the vector by exactly d, so a position 100 long
			// becomes 101.5.
			launchPosition *= 1.0 + 1.5 / launchPosition.magnitude;

			Vector3D helTargetPosition = target.GetHeliocentricEclipticPosition(helTargetJD, false);
			helTargetPosition *= 1.0 + earthVenusPassingDistance / helTargetPosition.magnitude;

			// The constructor takes the flyby end first and the launch end second, each paired
			// with its own date.
			TwoPointEllipseBodyMath transVenusMath = new TwoPointEllipseBodyMath(
				helTargetPosition,
				launchPosition,
				helTargetJD, launchJD);

			SolarOrbit passOrbit = new SolarOrbit(obj.name + " transvenus", sun,
				SolarOrbit.OrbitType.Passing, transVenusMath, false);
			passOrbit.startJD = launchJD;
			passOrbit.finishJD = helTargetJD;

			// launch
			SolarOrbit launchOrbit = CreateLaunch(missionData, parentObj, transVenusMath, launchJD);

			double correctionJD = helTargetJD + 45.0;
			// Evaluated 45 days after the flyby date, which is past the end of passOrbit, then
			// scaled to 95% of its distance from the Sun.
			Vector3D correctionPosition = transVenusMath.GetPosition(correctionJD) * 0.95;

			TwoPointEllipseBodyMath transVenusMath2 = new TwoPointEllipseBodyMath(
				helTargetPosition,
				correctionPosition,
				helTargetJD, correctionJD);

			SolarOrbit correctionOrbit = new SolarOrbit(obj.name + " correction", sun,
				SolarOrbit.OrbitType.Passing, transVenusMath2, false);
			correctionOrbit.startJD = helTargetJD;
			correctionOrbit.finishJD = correctionJD;

			SolarOrbit depositOrbit;
			// Moves y toward zero by the deposit distance whatever its sign; for example, the
			// first object's fallback -1544.5549 becomes about -1543.1595.
			targetHelPosition.y -= Math.Sign(targetHelPosition.y) * helDepositDistance;

			TwoPointEllipseBodyMath transVenusMath3 = new TwoPointEllipseBodyMath(
				correctionPosition,
				targetHelPosition,
				correctionJD, helDipositJD);

			depositOrbit = new SolarOrbit(obj.name + " transhalley", sun,
				SolarOrbit.OrbitType.Passing, transVenusMath3, false);
			depositOrbit.startJD = correctionJD;

			return new List<SolarOrbit>() { launchOrbit, passOrbit, correctionOrbit, depositOrbit };
		}
	}
}
