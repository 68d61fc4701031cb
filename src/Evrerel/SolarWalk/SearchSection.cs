/*
 * Keeps a section's rows in the order they were added, under a title set once; Items hands out the
 * live list, so edits through it change the section.
 */
using System.Collections.Generic;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// A run of rows under an optional title.
	/// </summary>
	public class SearchSection
	{
		readonly List<SearchItem> items = new List<SearchItem>();

		public SearchSection(string title)
		{
			Title = title;
		}

		public string Title { get; private set; }

		public IList<SearchItem> Items
		{
			get { return items; }
		}

		/// <summary>
		/// Duplicates are kept, so a caller that needs unique rows must check Contains first.
		/// </summary>
		public void AddItem(SearchItem item)
		{
			items.Add(item);
		}

		public void AddItems(IEnumerable<SearchItem> newItems)
		{
			items.AddRange(newItems);
		}

		public void Clear()
		{
			items.Clear();
		}
	}
}
