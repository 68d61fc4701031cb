// Stand-in for the Unity engine's Font: a fixed-pitch face whose requested glyphs get cells in a 16x16 font texture; draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Font : Object
	{
		const int Cells = 16;

		// Raised when the font texture is rebuilt, which moves the glyphs to new cells.
		public static event Action<Font> textureRebuilt;

		// Glyph (character and pixel size) to its cell in the font texture.
		readonly Dictionary<long, int> cells = new Dictionary<long, int>();

		Material _material;

		// The material that draws the font's text, holding the font texture.
		public Material material
		{
			get
			{
				if (_material == null)
				{
					_material = new Material(Shader.Find("GUI/Text Shader"));
					_material.name = "Font Material";
					var texture = new Texture2D(256, 256, TextureFormat.ARGB32, false);
					texture.name = "Font Texture";
					_material.mainTexture = texture;
				}
				return _material;
			}
		}

		static long Key(char c, int size) { return ((long)size << 16) | c; }

		// Glyph metrics of the stand-in face: every glyph advances 0.6 of the size; ascent 0.8, descent 0.2.
		internal static int Advance(int size) { return (int)Math.Ceiling(size * 0.6); }
		internal static int LineHeight(int size) { return size; }

		// Puts the characters in the font texture; when it is full it is rebuilt with only these characters.
		public void RequestCharactersInTexture(string characters, int size)
		{
			var missing = new List<char>();
			foreach (char c in characters)
				if (!cells.ContainsKey(Key(c, size)) && !missing.Contains(c))
					missing.Add(c);
			if (missing.Count == 0)
				return;
			bool rebuild = cells.Count + missing.Count > Cells * Cells;
			if (rebuild)
				cells.Clear();
			foreach (char c in missing)
				if (cells.Count < Cells * Cells)
					cells[Key(c, size)] = cells.Count;
			if (rebuild && textureRebuilt != null)
				textureRebuilt(this);
		}

		// False when the character has not been put in the font texture at that size.
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
		{
			info = new CharacterInfo();
			int cell;
			if (!cells.TryGetValue(Key(ch, size), out cell))
				return false;
			if (!char.IsWhiteSpace(ch))
			{
				info.minX = 0;
				info.maxX = Advance(size);
				info.minY = -(int)Math.Round(size * 0.2);
				info.maxY = (int)Math.Round(size * 0.8);
			}
			float u0 = (float)(cell % Cells) / Cells, v0 = (float)(cell / Cells) / Cells, d = 1f / Cells;
			info.uvBottomLeft = new Vector2(u0, v0);
			info.uvBottomRight = new Vector2(u0 + d, v0);
			info.uvTopLeft = new Vector2(u0, v0 + d);
			info.uvTopRight = new Vector2(u0 + d, v0 + d);
			return true;
		}
	}
}
