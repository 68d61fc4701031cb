/*
 * Fills a tab with the satellites of one named category that SatellitesCollection loads on its own
 * schedule. LoadImpl subscribes to RefreshNeeded, requests the category and returns false so the
 * tab is not yet treated as loaded. The handler ignores refreshes for other categories,
 * unsubscribes on the first match, adds the satellites and then calls OnLoaded.
 */
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public class SatellitesCategorySearchTab : SolarWalkSearchTab
    {
        public SatellitesCategorySearchTab(SolarWalkSearchProvider provider, string title, string categoryName)
            : base(provider, title, false)
        {
            CategoryName = categoryName;
        }

        public string CategoryName { get; private set; }

        protected override bool LoadImpl()
        {
			// The handler is attached before LoadCategory, so a refresh raised during that call is
			// still caught.
			SatellitesCollection.RefreshNeeded += HandleSatellitesRefreshed;
            SatellitesCollection.LoadCategory(CategoryName, true, true);
            return false; // Set false because we will call OnLoaded after satellites loaded
        }

        private void HandleSatellitesRefreshed(string categoryName)
        {
            if (categoryName == CategoryName)
            {
                SatellitesCollection.RefreshNeeded -= HandleSatellitesRefreshed;
                var category = SatellitesCollection.FindCategory(categoryName);
                if (category != null)
                {
                    AddSatellites(category.satellites);
                }
                // OnLoaded runs even when FindCategory finds nothing, so the tab still finishes
                // loading with its single empty section.
                OnLoaded();
            }
        }

        private void AddSatellites(System.Collections.Generic.ICollection<SatelliteSolarObject> satellites)
        {
            // The untitled section is added before the null check, so a category without a
            // satellite list still leaves one empty section.
            var section = AddSection(null);
            if (satellites == null) return;

            foreach (var moon in satellites)
            {
                section.AddItem(Provider.GetItem(moon));
            }
        }
    }
}
