using System.Collections.Generic;

namespace Evrerel.Sky
{
	public static class DictionaryExtensions
	{
		/// <summary>
		/// The value for key, or otherwise when the key is absent.
		/// </summary>
		public static TValue GetOrElse<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue otherwise)
		{
			TValue value;
			return dictionary.TryGetValue(key, out value) ? value : otherwise;
		}
	}
}
