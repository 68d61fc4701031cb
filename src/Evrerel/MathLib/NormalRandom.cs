using System;

namespace Evrerel.MathLib
{
	/// <summary>
	/// Normally distributed random numbers (Box-Muller).
	/// </summary>
	public class NormalRandom
	{
		readonly Random _random;

		public NormalRandom(int seed)
		{
			_random = new Random(seed);
		}

		/// <summary>
		/// A sample with mean 0 and the given standard deviation.
		/// </summary>
		public double Next(double sigma)
		{
			double u1 = 1.0 - _random.NextDouble();
			double u2 = _random.NextDouble();
			return sigma * Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2);
		}
	}
}
