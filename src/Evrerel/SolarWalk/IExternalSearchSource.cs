using System;
using System.Collections.Generic;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// A source searched beside the index, whose results come later through Found.
	/// </summary>
	public interface IExternalSearchSource
	{
		bool IsSearching { get; }

		event Action<IEnumerable<SearchItem>> Found;

		void StartSearching(string searchText);

		void StopSearching();
	}
}
