// Stand-in for the Unity engine's GUIStyle: keeps its settings and lays text out on one line with the Font stand-in's metrics.
namespace UnityEngine
{
	public class GUIStyle
	{
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public TextClipping clipping { get; set; }
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
		public bool stretchWidth { get; set; }
		public bool stretchHeight { get; set; }
		public bool richText { get; set; }
		public bool wordWrap { get; set; }

		float TextWidth(string text) { return (text == null ? 0 : text.Length) * Font.Advance(fontSize); }

		public Vector2 CalcSize(GUIContent content)
		{
			return new Vector2(TextWidth(content.text), Font.LineHeight(fontSize));
		}

		public float CalcHeight(GUIContent content, float width)
		{
			return Font.LineHeight(fontSize);
		}

		// Top-left of the cursor before character cursorStringIndex, with the line centred in position (MiddleCenter).
		public Vector2 GetCursorPixelPosition(Rect position, GUIContent content, int cursorStringIndex)
		{
			float left = position.x + (position.width - TextWidth(content.text)) / 2f;
			float top = position.y + (position.height - Font.LineHeight(fontSize)) / 2f;
			return new Vector2(left + cursorStringIndex * Font.Advance(fontSize), top);
		}
	}
}
