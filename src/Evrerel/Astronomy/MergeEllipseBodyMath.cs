using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// Moves from one path to another: between startJD and finishJD the position blends (smoothly)
	/// from the first path's to the second's. Both are taken relative to planet, the parent of this
	/// segment.
	/// </summary>
	public class MergeEllipseBodyMath : BaseBodyMath
	{
		readonly IBodyMath planet;
		readonly IBodyMath from;
		readonly IBodyMath to;
		readonly double startJD;
		readonly double finishJD;

		public MergeEllipseBodyMath(IBodyMath planet, IBodyMath from, IBodyMath to, double startJD, double finishJD)
		{
			this.planet = planet;
			this.from = from;
			this.to = to;
			this.startJD = startJD;
			this.finishJD = finishJD;
		}

		protected override Vector3D Position(double jd)
		{
			double w = SmoothStep(startJD, finishJD, jd);
			return RelativePosition(planet, from, jd) * (1 - w) + RelativePosition(planet, to, jd) * w;
		}

		public override double OrbitPeriod(double jd)
		{
			return to.OrbitPeriod(jd);
		}
	}
}
