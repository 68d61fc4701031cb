// Stand-in for the Unity engine's Input: the state that the player or a test sets (stand-in-only setters), read by the code.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<int> mouseButtons = new HashSet<int>();
		static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

		static Touch[] touches = new Touch[0];

		public static int touchCount { get { return touches.Length; } }

		// Set: stand-in only. Screen pixels, origin at the bottom left.
		public static Vector3 mousePosition { get; set; }

		// Set: stand-in only. The characters typed this frame ('\b' backspace, '\n' or '\r' return), read during the
		// next frame the EngineLoop runs.
		public static string inputString { get; set; } = string.Empty;

		public static float GetAxisRaw(string axisName)
		{
			float value;
			return axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}

		public static bool GetMouseButton(int button)
		{
			return mouseButtons.Contains(button);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return keysUp.Contains(key);
		}

		// Stand-in only: the raw value of an axis ("Horizontal", "Vertical") until set again.
		public static void SetAxisRaw(string axisName, float value)
		{
			axes[axisName] = value;
		}

		// Stand-in only: holds a mouse button (0 left, 1 right, 2 middle) down or lets it go.
		public static void SetMouseButton(int button, bool down)
		{
			if (down)
				mouseButtons.Add(button);
			else
				mouseButtons.Remove(button);
		}

		// Stand-in only: fingers down at these screen positions, in the order they came (none: all lifted).
		public static void SetTouches(params Vector2[] positions)
		{
			touches = System.Array.ConvertAll(positions, p => new Touch { position = p });
		}

		// Stand-in only: the key reads as released during the next frame the EngineLoop runs.
		public static void SetKeyUp(KeyCode key)
		{
			keysUp.Add(key);
		}

		internal static void EndFrame()
		{
			keysUp.Clear();
			inputString = string.Empty;
		}

		internal static void Reset()
		{
			axes.Clear();
			mouseButtons.Clear();
			keysUp.Clear();
			touches = new Touch[0];
			mousePosition = Vector3.zero;
			inputString = string.Empty;
		}
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public enum KeyCode
	{
		Escape = 27,
		C = 99,
		O = 111
	}
}
