using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The list of a search tab: section titles as headers, each row from the provider's prefab
	/// with its texts, icon, colours and details part. A tap on a row that only groups others
	/// opens its tab, any other row goes to the provider; the details button of a selectable
	/// parent opens its tab. A search text shows the provider's results instead.
	/// </summary>
	public class SearchView : ListControl
	{
		const float ItemSpace = 48;
		const float HeaderSpace = 28;

		SearchProvider provider;
		SearchTab tab;
		SearchTab browsedTab;

		public SearchProvider Provider
		{
			get { return provider; }
			set
			{
				provider = value;
				ShowTab(provider != null && provider.Tabs.Count > 0 ? provider.Tabs[0] : null);
			}
		}

		public SearchTab CurrentTab
		{
			get { return tab; }
		}

		public void ShowTab(SearchTab newTab)
		{
			if (tab != null)
			{
				tab.Loaded -= TabLoaded;
			}
			tab = newTab;
			if (tab != null)
			{
				tab.Loaded += TabLoaded;
			}
			if (provider == null || tab != provider.SearchResults)
			{
				browsedTab = tab;
			}
			ResetContent();
			ScrollToPos(0);
		}

		/// <summary>
		/// Goes to the tab this one was opened from; false at a top tab.
		/// </summary>
		public bool Back()
		{
			if (tab == null || tab.Parent == null)
			{
				return false;
			}
			ShowTab(tab.Parent);
			return true;
		}

		/// <summary>
		/// Shows the rows found for text, or the browsed tab again for an empty text.
		/// </summary>
		public void Search(string text)
		{
			provider.SearchResults.Search(text);
			ShowTab(string.IsNullOrEmpty(text) ? browsedTab : provider.SearchResults);
		}

		void TabLoaded(SearchTab loaded)
		{
			ResetContent();
		}

		int TabIndex
		{
			get { return provider.Tabs.IndexOf(tab); }
		}

		SearchItem Item(int section, int index)
		{
			return tab[section].Items[index];
		}

		public override int SectionCount()
		{
			return tab == null ? 0 : tab.Sections.Count;
		}

		public override int ItemCount(int section)
		{
			return tab[section].Items.Count;
		}

		public override float GetItemSpace(int section, int index)
		{
			return ItemSpace;
		}

		public override float GetHeaderSpace(int section)
		{
			return string.IsNullOrEmpty(tab[section].Title) || tab[section].Items.Count == 0 ? 0 : HeaderSpace;
		}

		public override Control CreateHeader(int section)
		{
			GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/HeaderWithComment"));
			ListItem header = go.GetComponent<ListItem>();
			header.Text = tab[section].Title;
			header.Comment = string.Empty;
			UIUtils.ChangeStyleRecursively(go.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			return header;
		}

		public override Control CreateItem(int section, int index)
		{
			SearchItem searchItem = Item(section, index);
			GameObject go = (GameObject)Instantiate(Resources.Load(provider.GetItemPrefabPath(TabIndex, section, index)));
			ListItem row = go.GetComponent<ListItem>();
			row.Text = searchItem.displayName;
			row.Comment = searchItem.comment;

			Control icon = provider.GetCustomIcon(searchItem);
			Texture image = searchItem.itemImage;
			if (icon == null && image != null)
			{
				GameObject iconObject = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/Search/Icon"));
				icon = iconObject.GetComponent<Control>();
				Sprite sprite = iconObject.GetComponentInChildren<Sprite>();
				if (sprite != null)
				{
					sprite.SetTexture(image);
				}
			}
			row.Left = icon;

			ListItemDetails details = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/ListItemDetails"))).GetComponent<ListItemDetails>();
			details.Anchor = new Control.anchor[] { Control.anchor.MAX_SIDE, Control.anchor.CENTER };
			details.CurrentType = provider.GetItemDetailType(searchItem, tab);
			details.OnDetailClick = (who) => OnDetailClick(section, index);
			row.Right = details;

			SearchColorTags tags = provider.GetColorTags(searchItem, tab);
			row.TextColorTag = tags.TitleColorTag ?? row.TextColorTag;
			row.CommentColorTag = tags.CommentColorTag ?? row.CommentColorTag;
			SpriteBase iconSprite = icon != null ? icon.GetComponentInChildren<SpriteBase>() : null;
			if (iconSprite != null)
			{
				iconSprite.colorTag = tags.IconColorTag ?? iconSprite.colorTag;
			}
			row.OnButtonClick = (who) => OnItemClick(section, index);
			UIUtils.ChangeStyleRecursively(go.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			return row;
		}

		public override void OnItemClick(int section, int index)
		{
			SearchItem searchItem = Item(section, index);
			if (provider.GetPlayClickOnItemAudio(TabIndex, section, index))
			{
				Audio.PlayClick();
			}
			if (searchItem.HasChildren && !searchItem.isSelectable)
			{
				ShowTab(searchItem.Children);
			}
			else
			{
				provider.SelectItem(searchItem);
			}
		}

		void OnDetailClick(int section, int index)
		{
			SearchItem searchItem = Item(section, index);
			if (searchItem.HasChildren)
			{
				ShowTab(searchItem.Children);
			}
		}
	}
}
