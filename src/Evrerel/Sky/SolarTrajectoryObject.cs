using System;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	/// <summary>
	/// The path of a solar object relative to the parent it has at each date.
	/// </summary>
	public class SolarTrajectoryObject : ITrajectoryObject
	{
		SolarOrbit _lastOrbit;
		TrajectoryOrbit _lastTrajectoryOrbit;

		public SolarTrajectoryObject(SolarObject solar)
		{
			this.solar = solar;
		}

		public SolarObject solar { get; private set; }

		/// <summary>
		/// The orbit segment in effect at jd.
		/// </summary>
		public TrajectoryOrbit TrajectoryOrbit(double jd)
		{
			SolarOrbit orbit = solar.baseObject.OrbitByJD(jd);
			if (orbit != _lastOrbit)
			{
				_lastOrbit = orbit;
				_lastTrajectoryOrbit = new TrajectoryOrbit(orbit.bodyMath);
			}
			return _lastTrajectoryOrbit;
		}

		/// <summary>
		/// Past the end of its segment a body stays where the segment ends, as its own position
		/// does.
		/// </summary>
		public Vector3D TrajectoryPosition(double jd, bool scaled)
		{
			SolarOrbit orbit = solar.baseObject.OrbitByJD(jd);
			Vector3D position = orbit.orbit.GetPositionFromCache(Math.Min(jd, orbit.finishJD));
			return scaled ? position * Multiplier : position;
		}

		public Vector3D TrajectoryFocus(double jd, IViewer viewer, bool scaled)
		{
			BaseSolarObject parent = solar.baseObject.Parent(jd);
			Vector3D focus = parent == null ? Vector3D.zero : parent.GetHeliocentricEclipticPosition(jd, scaled);
			return focus - viewer.ZeroPoint;
		}

		public double TrajectoryPeriod(double jd)
		{
			return solar.baseObject.Period(jd);
		}

		public double TrajectorySize(double jd, bool scaled)
		{
			double size = solar.baseObject.OrbitSize(jd);
			return scaled ? size * Multiplier : size;
		}

		public double TrajectoryObjectSize(bool scaled)
		{
			return scaled ? solar.baseObject.Radius * solar.currentRadiusScale : solar.baseObject.Radius;
		}

		/// <summary>
		/// A solar object's path is drawn at the current date.
		/// </summary>
		public double TrajectoryTimeShift
		{
			get { return 0; }
		}

		/// <summary>
		/// The orrery scale of the path: local times global orbit multiplier.
		/// </summary>
		public float Multiplier
		{
			get { return solar.baseObject.OrbitLocalMultiplier * solar.baseObject.OrbitGlobalMultiplier; }
		}
	}
}
