using System;
using System.Collections.Generic;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// A page of the search made of sections. Load fills it through LoadImpl; a LoadImpl that
	/// returns false finishes later by calling OnLoaded.
	/// </summary>
	public class SearchTab
	{
		readonly List<SearchSection> sections = new List<SearchSection>();

		public SearchTab(string title, bool isSearchable = false)
		{
			Title = title;
			IsSearchable = isSearchable;
		}

		public string Title { get; private set; }
		public bool IsSearchable { get; private set; }
		public bool IsLoaded { get; private set; }

		/// <summary>
		/// The tab this one was opened from, for going back.
		/// </summary>
		public SearchTab Parent { get; internal set; }

		public event Action<SearchTab> Loaded;

		public IList<SearchSection> Sections
		{
			get { return sections; }
		}

		public SearchSection this[int index]
		{
			get { return sections[index]; }
		}

		public SearchSection AddSection(string title)
		{
			SearchSection section = new SearchSection(title);
			sections.Add(section);
			return section;
		}

		protected void ClearSections()
		{
			sections.Clear();
		}

		public void Load()
		{
			IsLoaded = false;
			if (LoadImpl())
			{
				OnLoaded();
			}
		}

		protected virtual bool LoadImpl()
		{
			return true;
		}

		public void OnLoaded()
		{
			IsLoaded = true;
			if (Loaded != null)
			{
				Loaded(this);
			}
		}
	}
}
