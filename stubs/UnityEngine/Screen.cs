// Stand-in for the Unity engine's Screen: a fixed size and dpi that a test may change (stand-in-only setters).
namespace UnityEngine
{
	public static class Screen
	{
		// Set: stand-in only.
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 96f;

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		internal static void Reset()
		{
			width = 1280;
			height = 720;
			dpi = 96f;
			sleepTimeout = SleepTimeout.SystemSetting;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}
}
