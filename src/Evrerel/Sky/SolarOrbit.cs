/*
 * Holds one body's orbit around its parent. The constructor wraps the IBodyMath in an OrbitCache
 * whose parent-position callback is GetRealParentPosition, then stores that cache in
 * bodyMath.Cache, so the math and its cache are linked. Positions therefore chain through each
 * parent's cache, and startJD and finishJD bound when this orbit applies.
 */
using System;
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	public class SolarOrbit
	{
		public enum OrbitType
		{
			Orbiting, // === Регулярный. Работает вечно
			Stationary,
			Passing,
		}

		public delegate QuaternionD GetSelfRotationDelegate(double JD);
		
		public OrbitType orbitType;
		public bool regularOrbit;
		public IBodyMath bodyMath;
		public OrbitCache orbit;
		public BaseSolarObject parent;
		public string name;
		public GetSelfRotationDelegate GetSelfRotation;
		public SolarOrbit(string name, BaseSolarObject parent, IBodyMath bodyMath, bool regularOrbit, double accuracy = 1.0) : this(name, parent, OrbitType.Orbiting, bodyMath, regularOrbit, accuracy)
		{
		}
		
		public double startJD = Double.NegativeInfinity;
		public double finishJD = Double.PositiveInfinity;

		public SolarOrbit(string name, BaseSolarObject parent, OrbitType orbitType, IBodyMath bodyMath, bool isRegular = false, double accuracy = 1.0, int objectType = 0)
		{
            this.name = name;
			this.parent = parent;
			orbit = new OrbitCache(name, bodyMath, GetRealParentPosition, isRegular, accuracy);

			this.bodyMath = bodyMath;
			this.bodyMath.Cache = orbit;
			this.orbitType = orbitType;
			this.regularOrbit = isRegular;

			// GetSelfRotation stays null for bodies without rotation, so callers must check it.
			if (bodyMath.HasRotation())
			{
				GetSelfRotation = (JD) => {
					QuaternionD equator = this.bodyMath.GetEquatorOrientation(JD);
					QuaternionD spin = this.bodyMath.GetSpin(JD);
					return QuaternionD.Rh2Lh2(QuaternionD.Conjugate(spin * equator) );
				};
			}
		}

		/// <summary>
		/// Takes other's cache, math and rotation delegate; startJD and finishJD are not taken and
		/// keep their infinite defaults.
		/// </summary>
		public SolarOrbit(string name, SolarOrbit other)
		{
			this.name = name;
			this.parent = other.parent;
			this.orbit = other.orbit;
			this.bodyMath = other.bodyMath;
			this.orbitType = other.orbitType;
			this.regularOrbit = other.regularOrbit;
			this.GetSelfRotation = other.GetSelfRotation;
		}

		public string LogString
		{
			get
			{
				var str = String.Empty;
				str += bodyMath + "("+(parent == null ? "null" : parent.Name) + "), type = " + orbitType;
				return str;
			}
		}

		public Vector3D GetRealParentPosition(double jd)
		{
			// A root sits at the origin; otherwise the parent picks its orbit for jd, so positions
			// recurse up to the root.
			if (parent == null)
			{
			    return Vector3D.zero;
			}
			return parent.OrbitByJD(jd).orbit.GetRealPositionFromCache(jd);
		}
		/// <summary>
		/// Half-open range: a JD equal to finishJD is outside, and with the defaults every finite
		/// JD is inside.
		/// </summary>
		public bool IsInside(double JD)
		{
			return startJD <= JD && JD < finishJD;
		}
	}
}
