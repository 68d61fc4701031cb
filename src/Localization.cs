using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Text by key, from the tables of the active language: StreamingAssets/Localization/&lt;language&gt;/&lt;table&gt;.txt,
/// one "key&lt;tab&gt;text" per line ("\n" in the text is a line break; blank lines and lines
/// starting with '#' are skipped). A key without an entry comes back as itself.
/// </summary>
public class Localization
{
	const string DefaultTable = "default";

	static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();
	static string language;

	/// <summary>
	/// The language of the device when there are tables for it, otherwise English.
	/// </summary>
	public static string activeLanguageShort
	{
		get
		{
			if (language == null)
			{
				string device = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
				language = Directory.Exists(Path.Combine(Folder, device)) ? device : "en";
			}
			return language;
		}
	}

	static string Folder
	{
		get { return Path.Combine(Application.streamingAssetsPath, "Localization"); }
	}

	public static string Localize(string key)
	{
		return Localize(key, DefaultTable);
	}

	public static string Localize(string key, string table)
	{
		string text;
		if (key != null && GetTranslations(table).TryGetValue(key, out text))
		{
			return text;
		}
		return key;
	}

	/// <summary>
	/// The whole table, read on first use; empty when the language has no such table.
	/// </summary>
	public static Dictionary<string, string> GetTranslations(string table)
	{
		lock (tables)
		{
			Dictionary<string, string> entries;
			if (!tables.TryGetValue(table, out entries))
			{
				entries = new Dictionary<string, string>();
				string path = Path.Combine(Folder, activeLanguageShort, table + ".txt");
				if (File.Exists(path))
				{
					foreach (string line in File.ReadAllLines(path))
					{
						int tab = line.IndexOf('\t');
						if (line.Length == 0 || line[0] == '#' || tab <= 0)
						{
							continue;
						}
						entries[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
					}
				}
				tables[table] = entries;
			}
			return entries;
		}
	}
}
