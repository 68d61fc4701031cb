// Stand-in for the Unity engine's CharacterInfo: a glyph's pixel box and its corners in the font texture.
namespace UnityEngine
{
	public struct CharacterInfo
	{
		public int minX { get; internal set; }
		public int maxX { get; internal set; }
		public int minY { get; internal set; }
		public int maxY { get; internal set; }
		public Vector2 uvBottomLeft { get; internal set; }
		public Vector2 uvBottomRight { get; internal set; }
		public Vector2 uvTopLeft { get; internal set; }
		public Vector2 uvTopRight { get; internal set; }
	}
}
