using System;
using System.Collections.Generic;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// What the search shows: its tabs, the searchable rows and the results tab, and how rows look
	/// and what a tap on one does. Subclasses fill the tabs.
	/// </summary>
	public class SearchProvider
	{
		/// <summary>
		/// The rows found for the search text, in one section; NothingFoundItem when there are none.
		/// </summary>
		public class ResultsTab : SearchTab
		{
			readonly SearchProvider provider;
			SearchSection section;

			public ResultsTab(SearchProvider provider) : base("SEARCH")
			{
				this.provider = provider;
				Text = string.Empty;
			}

			public SearchItem NothingFoundItem { get; set; }

			public string Text { get; private set; }

			/// <summary>
			/// Searches the index and starts the external sources for text.
			/// </summary>
			public void Search(string text)
			{
				foreach (IExternalSearchSource source in provider.ExternalSources)
				{
					source.StopSearching();
				}
				Text = text ?? string.Empty;
				UpdateResults();
				if (Text.Length > 0)
				{
					foreach (IExternalSearchSource source in provider.ExternalSources)
					{
						source.StartSearching(Text);
					}
				}
			}

			public void UpdateResults()
			{
				ClearSections();
				section = null;
				if (Text.Length > 0)
				{
					List<SearchItem> found = new List<SearchItem>();
					provider.FilterItems(Text, ref found);
					section = AddSection(null);
					if (found.Count > 0)
					{
						section.AddItems(found);
					}
					else if (NothingFoundItem != null)
					{
						section.AddItem(NothingFoundItem);
					}
				}
				OnLoaded();
			}

			internal void AddFound(IEnumerable<SearchItem> items)
			{
				if (section == null || items == null)
				{
					return;
				}
				section.Items.Remove(NothingFoundItem);
				foreach (SearchItem item in items)
				{
					if (!section.Items.Contains(item))
					{
						section.AddItem(item);
					}
				}
				if (section.Items.Count == 0 && NothingFoundItem != null)
				{
					section.AddItem(NothingFoundItem);
				}
				OnLoaded();
			}
		}

		readonly List<SearchItem> searchable = new List<SearchItem>();
		readonly List<IExternalSearchSource> externalSources = new List<IExternalSearchSource>();

		public SearchProvider()
		{
			Tabs = new List<SearchTab>();
			SearchResults = new ResultsTab(this);
		}

		public List<SearchTab> Tabs { get; private set; }

		public ResultsTab SearchResults { get; private set; }

		/// <summary>
		/// Sources whose finds are added to the results as they come.
		/// </summary>
		public IList<IExternalSearchSource> ExternalSources
		{
			get { return externalSources; }
		}

		public void AddExternalSource(IExternalSearchSource source)
		{
			externalSources.Add(source);
			source.Found += SearchResults.AddFound;
		}

		public virtual IEnumerable<SearchItem> Items
		{
			get { return searchable; }
		}

		public virtual void AddToSearchableItems(SearchItem item)
		{
			searchable.Add(item);
		}

		/// <summary>
		/// Adds to result the searchable rows with a search text holding filterString, ignoring case.
		/// </summary>
		public virtual void FilterItems(string filterString, ref List<SearchItem> result)
		{
			foreach (SearchItem item in Items)
			{
				IEnumerable<string> texts = item.searchTexts ?? (IEnumerable<string>)new string[] { item.displayName };
				foreach (string text in texts)
				{
					if (text != null && text.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) >= 0)
					{
						result.Add(item);
						break;
					}
				}
			}
		}

		/// <summary>
		/// A tap on a row; false when the row cannot be selected.
		/// </summary>
		public virtual bool SelectItem(SearchItem searchItem)
		{
			return searchItem != null && searchItem.isSelectable;
		}

		/// <summary>
		/// An icon control drawn instead of the row's image; null for the image.
		/// </summary>
		public virtual Control GetCustomIcon(SearchItem searchItem)
		{
			return null;
		}

		public virtual SearchColorTags GetColorTags(SearchItem searchItem, SearchTab searchTab)
		{
			return new SearchColorTags("cellTextColor", "cellBottomTextColor", null);
		}

		public virtual ListItemDetails.ItemDetailsType GetItemDetailType(SearchItem searchItem, SearchTab searchTab)
		{
			return searchItem.HasChildren ? ListItemDetails.ItemDetailsType.Pointer : ListItemDetails.ItemDetailsType.None;
		}

		public virtual string GetItemPrefabPath(int tabIndex, int section, int index)
		{
			return "Prefabs/Interface/SearchItem";
		}

		public virtual bool GetPlayClickOnItemAudio(int tabIndex, int section, int index)
		{
			return true;
		}
	}
}
