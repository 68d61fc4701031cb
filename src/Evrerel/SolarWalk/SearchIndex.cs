using System;
using System.Collections.Generic;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The searchable rows, found by a part of one of their search texts (or of the shown name),
	/// ignoring case; rows whose text starts with the part come first.
	/// </summary>
	public class SearchIndex
	{
		static SearchIndex instance;

		readonly List<SearchItem> items = new List<SearchItem>();

		public static SearchIndex Instance
		{
			get { return instance ?? (instance = new SearchIndex()); }
		}

		public void AddItem(SearchItem item)
		{
			items.Add(item);
		}

		/// <summary>
		/// Adds the rows holding text to result, after those already there and without repeats.
		/// </summary>
		public void FindExactSubsting(string text, ref List<SearchItem> result)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			List<SearchItem> starting = new List<SearchItem>();
			List<SearchItem> containing = new List<SearchItem>();
			foreach (SearchItem item in items)
			{
				int best = int.MaxValue;
				IEnumerable<string> texts = item.searchTexts ?? (IEnumerable<string>)new string[] { item.displayName };
				foreach (string t in texts)
				{
					int at = t == null ? -1 : t.IndexOf(text, StringComparison.OrdinalIgnoreCase);
					if (at >= 0)
					{
						best = Math.Min(best, at);
					}
				}
				if (best == 0)
				{
					starting.Add(item);
				}
				else if (best != int.MaxValue)
				{
					containing.Add(item);
				}
			}
			foreach (SearchItem item in starting)
			{
				if (!result.Contains(item))
				{
					result.Add(item);
				}
			}
			foreach (SearchItem item in containing)
			{
				if (!result.Contains(item))
				{
					result.Add(item);
				}
			}
		}
	}
}
