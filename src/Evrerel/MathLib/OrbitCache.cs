using System;
using System.Collections.Generic;
using Evrerel.Astronomy;

namespace Evrerel.MathLib
{
	/// <summary>
	/// Positions of one body math by Julian date, relative to its parent. A regular orbit (a
	/// smooth, nearly circular one) is sampled on a grid of JDs, a step of Accuracy/360 of its
	/// period, and read between the samples by cubic interpolation; any other orbit is computed
	/// at each date asked. The last date asked is remembered either way.
	/// </summary>
	public class OrbitCache
	{
		const double SamplesPerPeriod = 360;
		const int MaxSamples = 4096;

		readonly string _name;
		readonly IBodyMath _body;
		readonly Func<double, Vector3D> _parentPosition;
		readonly bool _regular;

		readonly Dictionary<long, Vector3D> _samples = new Dictionary<long, Vector3D>();
		double _step;

		double _lastJD = double.NaN;
		Vector3D _lastPosition;
		double _lastRealJD = double.NaN;
		Vector3D _lastRealPosition;

		/// <summary>
		/// parentPosition gives the parent's own real position at a date (zero for a body
		/// without a parent).
		/// </summary>
		public OrbitCache(string name, IBodyMath body, Func<double, Vector3D> parentPosition, bool regularOrbit, double accuracy)
		{
			_name = name;
			_body = body;
			_parentPosition = parentPosition;
			_regular = regularOrbit;
			Accuracy = accuracy;
		}

		public double Accuracy { get; private set; }

		/// <summary>
		/// The position relative to the parent.
		/// </summary>
		public Vector3D GetPositionFromCache(double jd)
		{
			if (jd != _lastJD)
			{
				_lastPosition = _regular ? Interpolate(jd) : _body.GetPosition(jd);
				_lastJD = jd;
			}
			return _lastPosition;
		}

		/// <summary>
		/// The position relative to the parent plus the parent's real position, i.e. relative to
		/// the root of the parent chain (the Sun).
		/// </summary>
		public Vector3D GetRealPositionFromCache(double jd)
		{
			if (jd != _lastRealJD)
			{
				_lastRealPosition = GetPositionFromCache(jd) + _parentPosition(jd);
				_lastRealJD = jd;
			}
			return _lastRealPosition;
		}

		public double OrbitPeriod(double jd)
		{
			return _body.OrbitPeriod(jd);
		}

		public double OrbitSize(double jd)
		{
			return _body.OrbitSize(jd);
		}

		public override string ToString()
		{
			return _name;
		}

		/// <summary>
		/// Catmull-Rom through the four grid samples around jd. A period that is not a positive
		/// finite number leaves no grid, and the position is computed directly.
		/// </summary>
		Vector3D Interpolate(double jd)
		{
			double period = _body.OrbitPeriod(jd);
			double step = period / SamplesPerPeriod * Accuracy;
			if (!(step > 0) || double.IsInfinity(step))
				return _body.GetPosition(jd);
			if (step != _step || _samples.Count > MaxSamples)
			{
				_samples.Clear();
				_step = step;
			}
			double f = jd / step;
			long k = (long)Math.Floor(f);
			double t = f - k;
			if (t == 0)
				return Sample(k);
			// Near the ends of the valid dates the body stands still past them, which the curve
			// would round off.
			if ((k - 1) * step < _body.MinValidDate || (k + 2) * step > _body.MaxValidDate)
				return _body.GetPosition(jd);
			// Nor would it join the two orbits at a switch from one to the next (the period changes).
			if (_body.OrbitPeriod((k - 1) * step) != period || _body.OrbitPeriod((k + 2) * step) != period)
				return _body.GetPosition(jd);
			Vector3D p0 = Sample(k - 1), p1 = Sample(k), p2 = Sample(k + 1), p3 = Sample(k + 2);
			double t2 = t * t, t3 = t2 * t;
			return 0.5 * (2 * p1 + (p2 - p0) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t2 + (3 * p1 - p0 - 3 * p2 + p3) * t3);
		}

		Vector3D Sample(long k)
		{
			Vector3D p;
			if (!_samples.TryGetValue(k, out p))
			{
				p = _body.GetPosition(k * _step);
				_samples[k] = p;
			}
			return p;
		}
	}
}
