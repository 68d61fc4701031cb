/*
 * Maps the device quality level to feature switches and sizes, with higher levels enabling more
 * detail.
 */
using Evrerel;
using Evrerel.SolarWalk;

public static class FeatureAvailability
{
	public static bool SupportStarTwinkle
	{
		get
		{
			return Device.Quality > 1;
		}
	}

	public static bool SupportStarTrails
	{
		get
		{
			return Device.Quality > 2;
		}
	}

	/// <returns>0 if unavailable, 3 for simple blur, 2 for gaussian blur</returns>
	public static int SupportInterfaceBlur
	{
		get
		{
			// Quality above 5 gives 2 and above 3 gives 3, so on an integer scale a level of 4 or
			// 5 gets the simple blur.
			if( Device.Quality > 5 )
				return 2;
			if( Device.Quality > 3 )
				return 3;
			return 0;
		}
	}

	public static bool SupportPreloadSelectedObject
	{
		get
		{
			return true;
		}
	}

	public static int StarCoronaResolution
	{
		get
		{
			if( Device.Quality > 8 )
				return 1024; 
			return 256;
		}
	}

	public static int TextureMaxLod
	{
		get
		{
			if( Device.Quality > 7 ) return 5;
			if( Device.Quality > 5 ) return 4;
			return 3;
		}
	}

	public static bool SupportAtmosphereScatteringInPixel
	{
		get
		{
			return Device.Quality > 8;
		}
	}

	public static bool SupportHDRVisualEffects
	{
		get
		{
			// Needs both a quality above 5 and HDR support; States.Load reads this to gate the
			// visual effects setting.
			return Device.Quality > 5 && CamerasEffectsManager.HDRSupported;
		}
	}

	public static bool SupportHIEarth
	{
		get
		{
			return Device.Quality > 4;
		}
	}

	public static bool SupportShadows
	{
		get
		{
			return Device.Quality > 5;
		}
	}
}
