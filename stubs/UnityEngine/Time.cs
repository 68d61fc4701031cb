// Stand-in for the Unity engine's Time: a fixed step per frame; the clocks advance with the frames the EngineLoop runs.
namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get { return 1f / 60f; } }

		public static int frameCount { get; private set; }

		public static float time { get { return frameCount * deltaTime; } }

		// Frames stand for real time too, so runs repeat exactly.
		public static float realtimeSinceStartup { get { return time; } }

		// There is one level, loaded at the start.
		public static float timeSinceLevelLoad { get { return time; } }

		internal static void NextFrame()
		{
			frameCount++;
		}

		internal static void Reset()
		{
			frameCount = 0;
		}
	}
}
