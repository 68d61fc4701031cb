/*
 * Adapts SatellitesCollection to IExternalSearchSource. StartSearching queues the collection's
 * FindMore work on the Dispatcher with Complete as its callback. Complete turns the satellites
 * into search items through the provider and raises Found.
 */
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public class SatellitesSearchSource : IExternalSearchSource
    {
        public SatellitesSearchSource(SolarWalkSearchProvider provider)
        {
            Provider = provider;
        }

        public SolarWalkSearchProvider Provider { get; private set; }

        public bool IsSearching
        {
            get
            {
                return SatellitesCollection.IsSearching();
            }
        }

        public event System.Action<System.Collections.Generic.IEnumerable<SearchItem>> Found;

        public void StartSearching(string searchText)
        {
            Dispatcher.Add(SatellitesCollection.FindMore(searchText, Complete));
        }

        public void StopSearching()
        {
            SatellitesCollection.CancelSearch();
        }

        private void Complete(System.Collections.Generic.ICollection<SatelliteSolarObject> satellites)
        {
            if (Found != null)
            {
                // A null result is passed on to Found as null rather than as an empty list.
                // Nothing is raised when no handler is attached.
                if (satellites != null)
                    Found(Provider.GetItems(satellites));
                else
                    Found(null);
            }
        }
    }
}
