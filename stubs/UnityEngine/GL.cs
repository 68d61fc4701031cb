// Stand-in for the Unity engine's GL: immediate-mode calls are accepted and draw nothing (there is no graphics device).
namespace UnityEngine
{
	public static class GL
	{
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadIdentity() { }
		public static void LoadOrtho() { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}
}
