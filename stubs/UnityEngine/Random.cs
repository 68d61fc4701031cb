// Stand-in for the Unity engine's Random: pseudo-random numbers with Unity's range rules, seeded per run.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random generator = new System.Random();

		// The numbers from here on repeat for the same seed.
		public static void InitState(int seed) { generator = new System.Random(seed); }

		// Uniform in [0, 1], both ends included.
		public static float value { get { return (float)(generator.Next(0x1000001) / (double)0x1000000); } }

		// A float between min and max, both included.
		public static float Range(float min, float max) { return min + (max - min) * value; }

		// An int from min included to max excluded; min when they are equal, (max, min] when max is below min.
		public static int Range(int min, int max)
		{
			if (min < max)
				return generator.Next(min, max);
			if (min == max)
				return min;
			return max + 1 + generator.Next(min - max);
		}

		// A rotation drawn uniformly from all orientations (Shoemake's method).
		public static Quaternion rotationUniform
		{
			get
			{
				double u1 = generator.NextDouble(), u2 = generator.NextDouble(), u3 = generator.NextDouble();
				double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
				return new Quaternion(
					(float)(a * Math.Sin(2.0 * Math.PI * u2)),
					(float)(a * Math.Cos(2.0 * Math.PI * u2)),
					(float)(b * Math.Sin(2.0 * Math.PI * u3)),
					(float)(b * Math.Cos(2.0 * Math.PI * u3)));
			}
		}
	}
}
