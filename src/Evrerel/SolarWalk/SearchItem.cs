using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// One row of the search: its texts and icon, the texts it is found by, and optionally a tab
	/// of child rows.
	/// </summary>
	public class SearchItem
	{
		public SearchItem()
		{
			isSelectable = true;
			isAccessible = true;
		}

		public virtual string displayName { get; set; }
		public virtual string comment { get; set; }
		public virtual string name { get; set; }
		public virtual Texture itemImage { get; set; }
		public virtual object optionalParam { get; set; }

		public IList<string> searchTexts { get; set; }

		public bool isSelectable { get; set; }
		public bool isSearchable { get; set; }
		public bool isAccessible { get; set; }

		/// <summary>
		/// The tab opened from this row.
		/// </summary>
		public SearchTab Children { get; private set; }

		public bool HasChildren
		{
			get { return Children != null; }
		}

		/// <summary>
		/// Makes child the tab opened from this row, one level below parent.
		/// </summary>
		public SearchTab AddChildren(SearchTab child, SearchTab parent)
		{
			Children = child;
			child.Parent = parent;
			return child;
		}
	}
}
