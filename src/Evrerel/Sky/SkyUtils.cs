namespace Evrerel.Sky
{
	public class SkyUtils
	{
		/// <summary>
		/// Spectral classes, hottest first.
		/// </summary>
		public enum SpectralType
		{
			O,
			B,
			A,
			F,
			G,
			K,
			M
		}

		/// <summary>
		/// The diameter in pixels of a sphere of this radius at this distance, on a screen of this
		/// height whose half field of view has this tangent.
		/// </summary>
		public static float PixelSizeByRadius(double height, double tan, double radius, double distance)
		{
			return (float)(radius * height / (tan * distance));
		}

		/// <summary>
		/// The spectral class for a B-V colour index (main-sequence bounds).
		/// </summary>
		public static SpectralType SpectralTypeByBV(double bv)
		{
			if (bv < -0.30)
				return SpectralType.O;
			if (bv < -0.02)
				return SpectralType.B;
			if (bv < 0.30)
				return SpectralType.A;
			if (bv < 0.58)
				return SpectralType.F;
			if (bv < 0.81)
				return SpectralType.G;
			if (bv < 1.40)
				return SpectralType.K;
			return SpectralType.M;
		}
	}
}
