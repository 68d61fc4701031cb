using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia.Rotation
{
	/// <summary>
	/// A spin at a constant rate about a fixed pole. Angles in degrees: the pole is tilted by
	/// inclination from the reference frame's north about the ascending node of the body's
	/// equator, which lies ascendingNode from the frame's x axis; the prime meridian is offset
	/// from that node at epoch and turns 360 degrees each period days (a negative period turns it
	/// backwards).
	/// </summary>
	public class UniformRotationModel : RotationModel
	{
		readonly double period;
		readonly double offset;
		readonly double epoch;
		readonly QuaternionD equator;

		public UniformRotationModel(double period, double offset, double epoch, double inclination, double ascendingNode)
		{
			this.period = period;
			this.offset = offset * MathEx.Deg2Rad;
			this.epoch = epoch;
			equator = QuaternionD.AngleAxis(-inclination * MathEx.Deg2Rad, Vector3D.right) * QuaternionD.AngleAxis(-ascendingNode * MathEx.Deg2Rad, Vector3D.up);
		}

		public override double Period
		{
			get { return period; }
		}

		public override QuaternionD ComputeEquatorOrientation(double jd)
		{
			return equator;
		}

		public override QuaternionD ComputeSpin(double jd)
		{
			double turns = (jd - epoch) / period;
			double meridian = 2 * Math.PI * (turns - Math.Floor(turns)) + offset;
			return QuaternionD.AngleAxis(-meridian, Vector3D.up);
		}
	}
}
