using System.Collections.Generic;

namespace Evrerel.Sky.Atlas
{
	/// <summary>
	/// Orders categories by name.
	/// </summary>
	public class CategoryComparer : IComparer<Category>
	{
		public int Compare(Category x, Category y)
		{
			return string.CompareOrdinal(x.name, y.name);
		}
	}
}
