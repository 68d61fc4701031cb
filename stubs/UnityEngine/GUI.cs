// Stand-in for the Unity engine's GUI (immediate-mode GUI): draws nothing, and as no GUI events are raised no button is ever clicked.
namespace UnityEngine
{
	public static class GUI
	{
		public static void Box(Rect position, string text) { }
		public static bool Button(Rect position, string text) { return false; }
	}
}
