// Stand-in for the Unity engine's Handheld: a desktop player plays no full-screen movie; the request is logged.
namespace UnityEngine
{
	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			Debug.Log("Handheld.PlayFullScreenMovie: " + path);
			return false;
		}
	}

	public enum FullScreenMovieControlMode
	{
		Full = 0
	}

	public enum FullScreenMovieScalingMode
	{
		AspectFit = 1
	}
}
