// Stand-in for the Unity engine's PlayerPrefs: settings kept in PlayerPrefs.json under Application.persistentDataPath, written on every Set.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// One table per value type, as Unity keeps the type with each key.
		class Table
		{
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
		}

		static Table table;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		// Loaded on first use.
		static Table Values
		{
			get
			{
				if (table == null)
					table = File.Exists(FilePath) ? JsonSerializer.Deserialize<Table>(File.ReadAllText(FilePath)) : new Table();
				return table;
			}
		}

		// A key holds one value of one type.
		static void Remove(string key)
		{
			Values.Ints.Remove(key);
			Values.Floats.Remove(key);
			Values.Strings.Remove(key);
		}

		static void Save()
		{
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}

		public static int GetInt(string key, int defaultValue)
		{
			int value;
			return Values.Ints.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			float value;
			return Values.Floats.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Values.Strings.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Remove(key);
			Values.Ints[key] = value;
			Save();
		}

		public static void SetFloat(string key, float value)
		{
			Remove(key);
			Values.Floats[key] = value;
			Save();
		}

		public static void SetString(string key, string value)
		{
			Remove(key);
			Values.Strings[key] = value;
			Save();
		}

		// Read again from the file on next use (the folder may have changed).
		internal static void Reset()
		{
			table = null;
		}
	}
}
