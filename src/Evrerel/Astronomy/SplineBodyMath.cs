using System;
using System.Collections.Generic;
using System.Globalization;
using Evrerel.MathLib;
using UnityEngine;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// A trajectory through knots (date, position, velocity) relative to its parent, read between
	/// the knots by cubic Hermite curves; outside the knots it goes on in straight lines.
	///
	/// Trajectory file: a text asset under Resources, loaded by its path without extension
	/// ("MissionOrbits/Cassini" = Resources/MissionOrbits/Cassini.txt). One knot per line:
	///     jd x y z
	/// the Julian date and the position relative to the parent in km, ecliptic J2000 (x to the
	/// equinox, z to the ecliptic north pole), numbers separated by spaces or tabs, '.' as the
	/// decimal point, dates increasing. Blank lines and lines starting with '#' are skipped. The
	/// velocities are taken from the neighbouring knots.
	///
	/// Start and finish corrections pull the trajectory onto another path (or point) at a date,
	/// growing smoothly over the given number of days, so that neighbouring segments meet.
	/// </summary>
	public class SplineBodyMath : BaseBodyMath
	{
		class Correction
		{
			public IBodyMath target;
			public Vector3D targetPosition;
			public double jd;
			public double duration;
			public bool finish;
			public bool resolved;
			public Vector3D offset;
		}

		readonly double[] dates;
		readonly Vector3D[] positions;
		readonly Vector3D[] velocities;
		readonly List<Correction> corrections = new List<Correction>();
		bool resolving;

		public SplineBodyMath(string path)
		{
			TextAsset asset = Resources.Load<TextAsset>(path);
			if (asset == null)
			{
				throw new ArgumentException("No trajectory " + path);
			}
			var knotDates = new List<double>();
			var knots = new List<Vector3D>();
			foreach (string line in asset.text.Split('\n'))
			{
				string trimmed = line.Trim();
				if (trimmed.Length == 0 || trimmed[0] == '#')
				{
					continue;
				}
				string[] parts = trimmed.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				knotDates.Add(double.Parse(parts[0], CultureInfo.InvariantCulture));
				// km, ecliptic (x, y, z) -> Earth radii in Unity's frame (x, north, y).
				knots.Add(new Vector3D(double.Parse(parts[1], CultureInfo.InvariantCulture),
				                       double.Parse(parts[3], CultureInfo.InvariantCulture),
				                       double.Parse(parts[2], CultureInfo.InvariantCulture)) / 6371.0);
			}
			dates = knotDates.ToArray();
			positions = knots.ToArray();
			velocities = new Vector3D[positions.Length];
			for (int i = 0; i < positions.Length; i++)
			{
				int a = Math.Max(0, i - 1), b = Math.Min(positions.Length - 1, i + 1);
				velocities[i] = b > a ? (positions[b] - positions[a]) / (dates[b] - dates[a]) : Vector3D.zero;
			}
		}

		/// <summary>
		/// Knots given directly: positions in Earth radii, velocities in Earth radii per day.
		/// </summary>
		public SplineBodyMath(Vector3D[] positions, Vector3D[] velocities, double[] dates)
		{
			this.positions = positions;
			this.velocities = velocities;
			this.dates = dates;
		}

		public double FirstJD
		{
			get { return dates[0]; }
		}

		public double LastJD
		{
			get { return dates[dates.Length - 1]; }
		}

		/// <summary>
		/// Pulls the trajectory onto target's position at jd, the pull growing over the days
		/// before jd.
		/// </summary>
		public void FinishCorrection(IBodyMath target, double jd, double duration)
		{
			corrections.Add(new Correction { target = target, jd = jd, duration = duration, finish = true });
		}

		/// <summary>
		/// Pulls the trajectory onto position (relative to this trajectory's parent) at jd.
		/// </summary>
		public void FinishCorrection(Vector3D position, double jd, double duration)
		{
			corrections.Add(new Correction { targetPosition = position, jd = jd, duration = duration, finish = true });
		}

		/// <summary>
		/// Starts on target's position at jd, the pull fading over the days after jd.
		/// </summary>
		public void StartCorrection(IBodyMath target, double jd, double duration)
		{
			corrections.Add(new Correction { target = target, jd = jd, duration = duration });
		}

		public void StartCorrection(Vector3D position, double jd, double duration)
		{
			corrections.Add(new Correction { targetPosition = position, jd = jd, duration = duration });
		}

		Vector3D Knots(double jd)
		{
			int last = dates.Length - 1;
			if (jd <= dates[0])
			{
				return positions[0] + velocities[0] * (jd - dates[0]);
			}
			if (jd >= dates[last])
			{
				return positions[last] + velocities[last] * (jd - dates[last]);
			}
			int i = Array.BinarySearch(dates, jd);
			if (i >= 0)
			{
				return positions[i];
			}
			i = ~i - 1;
			return Hermite(positions[i], velocities[i], positions[i + 1], velocities[i + 1], dates[i], dates[i + 1], jd);
		}

		/// <summary>
		/// The offset that puts the trajectory on the correction's target at its date. A target path
		/// may have another parent: the parent of this trajectory is found from this trajectory's
		/// cache a moment before the date (the cache remembers that moment, not the date itself).
		/// </summary>
		void Resolve(Correction c)
		{
			c.resolved = true;
			if (c.target == null)
			{
				return;
			}
			double before = c.jd - 1e-6;
			resolving = true;
			Vector3D parent = Cache.GetRealPositionFromCache(before) - Cache.GetPositionFromCache(before);
			resolving = false;
			c.targetPosition = c.target.Cache.GetRealPositionFromCache(c.jd) - parent;
		}

		protected override Vector3D Position(double jd)
		{
			Vector3D p = Knots(jd);
			if (resolving)
			{
				return p;
			}
			if (corrections.Exists(c => !c.resolved))
			{
				foreach (Correction c in corrections)
				{
					if (!c.resolved)
					{
						Resolve(c);
					}
				}
				foreach (Correction c in corrections)
				{
					c.offset = c.targetPosition - CorrectedBefore(c);
				}
			}
			foreach (Correction c in corrections)
			{
				double w = c.finish ? SmoothStep(c.jd - c.duration, c.jd, jd) : 1 - SmoothStep(c.jd, c.jd + c.duration, jd);
				p += c.offset * w;
			}
			return p;
		}

		// The position at the correction's date with the corrections listed before it applied.
		Vector3D CorrectedBefore(Correction correction)
		{
			Vector3D p = Knots(correction.jd);
			foreach (Correction c in corrections)
			{
				if (c == correction)
				{
					break;
				}
				double w = c.finish ? SmoothStep(c.jd - c.duration, c.jd, correction.jd) : 1 - SmoothStep(c.jd, c.jd + c.duration, correction.jd);
				p += c.offset * w;
			}
			return p;
		}

		public override double OrbitPeriod(double jd)
		{
			return LastJD - FirstJD;
		}
	}
}
