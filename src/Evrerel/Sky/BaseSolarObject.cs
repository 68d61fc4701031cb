using System;
using Evrerel.Astronomy;
using Evrerel.MathLib;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


namespace Evrerel.Sky
{
	public class BaseSolarObject
	{
		public float OrbitLocalMultiplier = 1.0f;
		public float OrbitGlobalMultiplier = 1.0f;
		public List<SolarOrbit> orbits;
		private SolarOrbit currentOrbit = null;

		public BaseSolarObject(string name, Evrerel.Astronomy.IBodyMath body, BaseSolarObject parent, double radius, bool isRegular = false, double accuracy = 1) : this(name, radius)
		{
			// For backwward compatibility
			this.orbits = new List<SolarOrbit>() { new SolarOrbit(name, parent, SolarOrbit.OrbitType.Orbiting, body, isRegular, accuracy) };
		}

		public BaseSolarObject(string name, SolarOrbit orbit, double radius) : this(name, radius)
		{
			this.orbits = new List<SolarOrbit>() { orbit };
		}

		public BaseSolarObject(string name, List<SolarOrbit> orbits, double radius) : this(name, radius)
		{
			this.orbits = orbits;
		}

		protected BaseSolarObject(string name, double radius)
		{
			Name = name;
			// Stored radius is the given radius times this fixed factor; e.g. an input of 10000
			// gives about 1.5696. No other member rescales it.
			Radius = radius * 0.0001569612305760477;
		}

		public string Name { get; private set; }

		public double Radius { get; private set; }

		public virtual double Period(double JD)
		{
			SolarOrbit orbit = OrbitByJD(JD);
			return orbit == null ? 0 : orbit.orbit.OrbitPeriod(JD);
		}

		public double SpinPeriod(double JD)
		{
			SolarOrbit orbit = OrbitByJD(JD);
			if (orbit == null)
				return 0;
			if (orbit.bodyMath.HasRotation() && !double.IsInfinity(orbit.bodyMath.RotationPeriod))
				return orbit.bodyMath.RotationPeriod;
			return orbit.orbit.OrbitPeriod(JD);
		}

		public string ParentName(double JD)
		{
			SolarOrbit orbit = OrbitByJD(JD);
			if(orbit != null && orbit.parent != null)
			{
				return orbit.parent.Name;
			}
			return null;
		}

		public BaseSolarObject Parent(double JD)
		{
			SolarOrbit orbit = OrbitByJD(JD);
			return orbit == null ? null : orbit.parent;
		}

		public IEnumerable<BaseSolarObject> AllParents
		{
			get
			{
				return orbits.Select(x => x.parent);
			}
		}

		/// <summary>
		/// Before the first orbit ends, the first orbit is used; from the last orbit's start on,
		/// the last one is used. Otherwise the first orbit whose IsInside(JD) is true wins, and if
		/// none matches the previously returned orbit is kept. Throws on an empty orbits list.
		/// </summary>
		public SolarOrbit OrbitByJD(double JD)
		{
			if (JD < orbits[0].finishJD)
			{
				// Also called when orbits[0].startJD == orbits[0].finishJD, so the orbit is not actually applied.
				// In that case orbits[0] is returned.
				return currentOrbit = orbits[0];
			}
			if (JD >= orbits[orbits.Count - 1].startJD)
			{
				return currentOrbit = orbits[orbits.Count - 1];
			}
			foreach (SolarOrbit orbit in orbits)
			{
				if (orbit.IsInside(JD))
				{
					return currentOrbit = orbit;
				}
			}
			return currentOrbit;
		}

		public int OrbitIndexByJD(double JD)
		{
			if (JD < orbits[0].finishJD)
			{
				// Also called when orbits[0].startJD == orbits[0].finishJD, so the orbit is not actually applied.
				// In that case orbits[0] is returned.
				return 0;
			}
			if (JD >= orbits[orbits.Count - 1].startJD)
			{
				return orbits.Count - 1;
			}
			var id = 0;
			foreach (SolarOrbit orbit in orbits)
			{
				if (orbit.IsInside(JD))
				{
					return id;
				}
				id++;
			}
			// Reached only when no orbit contains JD; the -1 result must be checked by callers
			// before indexing.
			Debug.LogError("BaseSolarObject.OrbitIndexByJD error for " + Name + ", jd = " + JD);
			return -1;
		}

		// Subscribe to this event if you locally cache result of Period(), OrbitSize(), or GetPosition()
		public event System.Action OrbitsNeedToUpdate;

		public void ChangeBody(Evrerel.Astronomy.IBodyMath body)
		{
			// Only the first orbit's name, parent, regularity and accuracy are kept; any further
			// orbits are discarded.
			var orbit = orbits[0];
			// For backwward compatibility
			this.orbits = new List<SolarOrbit>() { new SolarOrbit(orbit.name, orbit.parent, SolarOrbit.OrbitType.Orbiting, body, orbit.regularOrbit, orbit.orbit.Accuracy) };
			_lastPositionJD = double.NaN;
			// Listeners holding values from Period, OrbitSize or GetPosition must drop them
			// because the orbit list was replaced.
			if (OrbitsNeedToUpdate != null)
			{
				// Invalidate GetPositionFromCache() cache
				OrbitsNeedToUpdate();
			}
		}

		public virtual Vector3D GetEclipticPosition(double JD)
		{
			SolarOrbit orbit = OrbitByJD(JD);
			// Unlike Period and OrbitSize, a null orbit is not handled here.
			return orbit.orbit.GetPositionFromCache(JD);
		}

		public virtual double OrbitSize(double JD)
		{
			SolarOrbit orbit = OrbitByJD(JD);
			return orbit == null ? 0 : orbit.orbit.OrbitSize(JD);
		}

		#region GetPositions

		// Multiplied by number to better visibility of planets in solar system.
		private double _lastPositionJD;
		private Vector3D _lastPosition;
		private Vector3D _lastLocalPosition;
		private Vector3D _lastPositionScaled;

		/// <summary>
		/// Get heliocentric position for planet in ecliptic coordinatess
		/// </summary>
		public Vector3D GetHeliocentricEclipticPosition(double JD, bool scaled = false)
		{
			SolarOrbit orbit = OrbitByJD(JD);
			// Positions past the orbit's end are frozen at finishJD.
			if (orbit != null && JD > orbit.finishJD)
			{
				JD = orbit.finishJD;
			}

			// Cache
			if (_lastPositionJD != JD)
			{
				_lastPositionJD = JD;
				_lastPosition = _lastLocalPosition = orbit.orbit.GetPositionFromCache(JD);
				if (orbit.parent != null)
				{
					_lastPosition += orbit.parent.GetHeliocentricEclipticPosition(JD);
				}
			}

			if(!scaled)
				return _lastPosition;

			// Re-calc on any OrbitMultiplier change
			_lastPositionScaled = _lastLocalPosition * OrbitLocalMultiplier * OrbitGlobalMultiplier;
			if (orbit.parent != null)
			{
				_lastPositionScaled += orbit.parent.GetHeliocentricEclipticPosition(JD, true);
			}

			return _lastPositionScaled;
		}

		#endregion
		
		// Add entry here if the orbit has optimized GetSelfRotation that already takes body's axial tilt into account
		public bool FixedRotationOrbit(SolarOrbit orbit)
		{
			return orbit.bodyMath is StationaryBodyMath
				|| orbit.bodyMath is SatelliteBodyMath
			    || orbit.bodyMath as DynamicEllipseBodyMath != null;
		}
		
		/// <summary>
		/// Rotation from heliocentric ecliptic to body's local equatorial.
		/// Taking into an account precession, nutation and inclination.
		/// Does not takes eccentricity in account, use IBodyMath.PrimeMeridianDirection for correction
		/// </summary>
		public virtual QuaternionD GetLocalRotation(double JD)
		{
			SolarOrbit orbit = OrbitByJD(JD);
			if (orbit == null)
			{
				return QuaternionD.identity;
			}
			
			// Direction to body direction in point JD2
			double JD2 = JD + Math.Min(0.001, Period(JD) / 1000);
			// Both sample instants must lie inside the current orbit, so near finishJD the pair is
			// shifted back to end exactly at finishJD.
			if (JD2 > orbit.finishJD)
			{
				JD2 = orbit.finishJD;
				JD = JD2 - Math.Min(0.001, Period(JD) / 1000);
			}
			
			if (orbit.GetSelfRotation != null)
			{
				return orbit.GetSelfRotation(JD);
			}

			Vector3D p1 = GetHeliocentricEclipticPosition(JD, false);
			Vector3D p2 = GetHeliocentricEclipticPosition(JD2, false);

			// Requires a parent here; orbits without GetSelfRotation and without a parent throw.
			Vector3D pl1 = p1 - orbit.parent.GetHeliocentricEclipticPosition(JD, false);
			Vector3D pl2 = p2 - orbit.parent.GetHeliocentricEclipticPosition(JD2, false);
			
			Vector3D axisTemp = (pl2 - pl1).normalized;
			Vector3D n = pl1.normalized;
			// Component of the motion direction perpendicular to the radius vector, used as the
			// forward axis with the radius as up.
			Vector3D axis = (axisTemp - Vector3D.Dot(axisTemp, n) * n).normalized;
			// Radius component perpendicular to the motion, used as up when the raw motion
			// direction is forward for non-fixed orbits.
			Vector3D axis2 = (n - Vector3D.Dot(axisTemp, n) * axisTemp).normalized;
			// Zero InitialRotationQuaternion with regards to prime meridian, so a body's spin is correct.

			QuaternionD orbitalPlaneRotation = QuaternionD.identity;
			if (FixedRotationOrbit(orbit))
			{
				orbitalPlaneRotation = QuaternionD.LookRotation(axis, n);
			}
			else
			{
				axis = axisTemp;
				n = axis2;
				orbitalPlaneRotation = QuaternionD.LookRotation(axis, n);

				// Slerp
				
				int orbitId = -1;
				for (int i = 0; i < orbits.Count; i++){
					if (orbits[i] == orbit){
						orbitId = i;
						break;
					}
				}
				int orbitIdLeft = orbitId - 1;
				int orbitIdRight = orbitId + 1;

				// timeQuadRatio == 0 for start of the orbit and 1 at the time point, where quadratic deviation is maximum
				double timeQuadRatio = 0.1;
				double periodConstrained = Math.Min(orbit.finishJD - orbit.startJD, 365);
				double timeQuad = Math.Min(1, timeQuadRatio * periodConstrained);
				double timeBegin = JD - orbit.startJD;
				double timeEnd = orbit.finishJD - JD;
				double needLerp = -1;
	
				BaseSolarObject withDir = null;
				QuaternionD? rotFromDirLocal = null;
				Vector3D pl1Next = pl1, pl2Next = pl2;
				
				// Left side of the orbit
				if (timeBegin < timeQuad && orbitIdLeft >= 0){
					var orbitNext = orbits[orbitIdLeft];
					var isFixed = FixedRotationOrbit(orbitNext);
					// Fixed-rotation neighbours blend fully at the boundary, others only halfway,
					// so the two sides meet at the same mix for non-fixed pairs.
					double factor = isFixed ? 1 : 0.5;
					// Weight goes from factor at the orbit boundary down to 0 at the end of the
					// window.
					needLerp = factor * MathEx.clamp(1 - timeBegin / timeQuad, 0, 1);
					withDir = orbitNext.parent;
					
					if (isFixed){
						// Craters are calculated consistently with planet rotation, 
						// there is no need to use a small interval for calculation
						if (orbitNext.GetSelfRotation == null){
							// JD, JD2, p1 and p2 are replaced with samples at the neighbour's
							// boundary so the target rotation matches that orbit's frame there.
							JD = orbitNext.finishJD;
							JD2 = JD + 0.001;
							p1 = GetHeliocentricEclipticPosition(JD, false);
							p2 = GetHeliocentricEclipticPosition(JD2, false);
						}else{
							// This result is a best, but may not contain pre-generated geodata
							rotFromDirLocal = orbitNext.GetSelfRotation(orbitNext.finishJD);
						}
					}
				}
				// Right side of the orbit
				else if(timeEnd < timeQuad && orbitIdRight < orbits.Count)
				{
					var orbitNext = orbits[orbitIdRight];
					var isFixed = FixedRotationOrbit(orbitNext);
					double factor = isFixed ? 1 : 0.5;
					needLerp = factor * MathEx.clamp(1 - timeEnd / timeQuad, 0, 1);
					withDir = orbitNext.parent;
					
					if (isFixed)
					{
						if (orbitNext.GetSelfRotation == null)
						{
							JD = orbitNext.startJD;
							JD2 = JD + 0.001;
							p1 = GetHeliocentricEclipticPosition(JD, false);
							p2 = GetHeliocentricEclipticPosition(JD2, false);
						}
						else
						{
							rotFromDirLocal = orbitNext.GetSelfRotation(orbitNext.startJD);
						}
					}
				}
				// Blending happens only when the neighbouring orbit has a different parent; for
				// the same parent the frames already agree.
				if (withDir != null && withDir != orbit.parent){
					if (!rotFromDirLocal.HasValue){
						pl1Next = p1 - withDir.GetHeliocentricEclipticPosition(JD, false);
						pl2Next = p2 - withDir.GetHeliocentricEclipticPosition(JD2, false);
						
						var axisTempNext = (pl2Next - pl1Next).normalized;
						var nNext = pl1Next.normalized;
						
						var axisNext = (axisTempNext - Vector3D.Dot(axisTempNext, nNext) * nNext).normalized;
						rotFromDirLocal = QuaternionD.LookRotation(axisNext, pl1Next.normalized);
					}
					
					// Both quaternions are normalized before Slerp so accumulated drift does not
					// distort the interpolation.
					orbitalPlaneRotation = orbitalPlaneRotation.normalized;
					rotFromDirLocal = rotFromDirLocal.Value.normalized;

					orbitalPlaneRotation = QuaternionD.Slerp(orbitalPlaneRotation, rotFromDirLocal.Value, needLerp);
				}
			}

			return orbitalPlaneRotation;
		}

		public virtual QuaternionD GetRotationEquatorialToVsop(double JD)
		{
			QuaternionD res = GetLocalRotation(JD);
			SolarOrbit orbit = OrbitByJD(JD);
			if (orbit != null && orbit.parent != null)
			{
				// Parent rotation is applied on the left, building the chain from the outermost
				// parent inward.
				res = orbit.parent.GetRotationEquatorialToVsop(JD) * res;
			}
			return res;
		}

		public Vector3D GetPosition(double JD, Vector3D zeroPoint)
		{
			return GetHeliocentricEclipticPosition(JD, true) - zeroPoint;
		}

		public Evrerel.Astronomy.ReferenceFrame EquatorFrame
		{
			get
			{
				// The frame is always taken from the orbit in effect at J2000, whatever the
				// current time.
				return new BodyMeanEquatorFrame(OrbitByJD(Evrerel.Astronomy.Time.J2000).bodyMath);
			}
		}
	}
}
