// Stands in for the MiniJSON plug-in, over System.Text.Json: objects become Dictionary<string, object>, arrays List<object>, whole numbers long, other numbers double.
using System.Collections.Generic;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Returns null for null or malformed text, as MiniJSON does.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				using (var document = JsonDocument.Parse(json))
					return ToObject(document.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var dict = new Dictionary<string, object>();
					foreach (var property in element.EnumerateObject())
						dict[property.Name] = ToObject(property.Value);
					return dict;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (var item in element.EnumerateArray())
						list.Add(ToObject(item));
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long whole;
					return element.TryGetInt64(out whole) ? (object)whole : element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
