using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The interface styles, read from the text asset Resources/Styles: one "key = value" per line,
/// the value a colour (#RRGGBB or #RRGGBBAA) or a font size (a whole number); "//" starts a comment.
/// </summary>
public class Styles
{
	static Styles instance;

	readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
	readonly Dictionary<string, int> fontSizes = new Dictionary<string, int>();

	public event Action OnModeChanged;

	public static Styles Instance
	{
		get { return instance ?? (instance = new Styles()); }
	}

	Styles()
	{
		TextAsset asset = Resources.Load<TextAsset>("Styles");
		if (asset == null)
		{
			Debug.LogError("Styles: Resources/Styles is missing");
			return;
		}
		foreach (string rawLine in asset.text.Split('\n'))
		{
			string line = rawLine;
			int comment = line.IndexOf("//", StringComparison.Ordinal);
			if (comment >= 0)
			{
				line = line.Substring(0, comment);
			}
			int eq = line.IndexOf('=');
			if (eq < 0)
			{
				continue;
			}
			string key = line.Substring(0, eq).Trim();
			string value = line.Substring(eq + 1).Trim();
			int fontSize;
			if (value.StartsWith("#"))
			{
				colors[key] = ParseColor(value);
			}
			else if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out fontSize))
			{
				fontSizes[key] = fontSize;
			}
		}
	}

	static Color ParseColor(string hex)
	{
		uint rgba = uint.Parse(hex.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		if (hex.Length == 7)
		{
			rgba = (rgba << 8) | 0xFF;
		}
		return new Color((rgba >> 24) / 255f, ((rgba >> 16) & 0xFF) / 255f, ((rgba >> 8) & 0xFF) / 255f, (rgba & 0xFF) / 255f);
	}

	/// <summary>
	/// The colour of key; white when there is none.
	/// </summary>
	public Color ColorByKey(string key)
	{
		Color color;
		ColorByKey(key, out color);
		return color;
	}

	public bool ColorByKey(string key, out Color color)
	{
		if (key != null && colors.TryGetValue(key, out color))
		{
			return true;
		}
		color = Color.white;
		return false;
	}

	/// <summary>
	/// The font size of key; 14 when there is none.
	/// </summary>
	public int FontSizeByKey(string key)
	{
		int fontSize;
		return key != null && fontSizes.TryGetValue(key, out fontSize) ? fontSize : 14;
	}
}
