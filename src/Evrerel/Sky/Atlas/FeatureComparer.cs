using System.Collections.Generic;

namespace Evrerel.Sky.Atlas
{
	/// <summary>
	/// Orders features by name.
	/// </summary>
	public class FeatureComparer : IComparer<FeatureData>
	{
		public int Compare(FeatureData x, FeatureData y)
		{
			return string.CompareOrdinal(x.name, y.name);
		}
	}
}
