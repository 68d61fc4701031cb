/*
 * Builds the missions search tab. After the base load, it adds a store item when premium access is
 * reported as disabled. It then walks every parent solar object from the provider, recursing
 * through moons, and adds one section titled with the object's Title for each object that has
 * mission items. LoadImpl returns true, so the tab needs no later OnLoaded call.
 */
using System.Linq;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// Search tab for missions
    /// </summary>
    public class MissionsSearchTab : SolarWalkSearchTab
    {
        public MissionsSearchTab(SolarWalkSearchProvider provider) : base(provider, "SATELLITES", true)
        {
        }

        /// <summary>
        /// Constructs a search underlying index.
        /// </summary>
        /// <returns>True if search ready , otherwise will block engine from starting the search.</returns>
        protected override bool LoadImpl()
        {
            base.LoadImpl();

            // With no premium-check delegate assigned, the null test skips the store item
            // entirely, so it is only added when the delegate exists and returns false.
            if (Unlocker.PremiumAccessEnabled != null && !Unlocker.PremiumAccessEnabled())
            {
                SearchItem storeItem;
                if (LimitedTimeOfferEngine.Instance.ShouldShowInterfaceElement("SEARCH"))
                    storeItem = Provider.CreateFakeSearchItem("STORE", "LTO_TITLE");
                else
                    storeItem = Provider.CreateFakeSearchItem("STORE", "SEARCH_MISSIONS_STORE_TITLE",
                    "SEARCH_MISSIONS_STORE_COMMENT");
                // The handler builds a fresh item only to copy its displayName and comment onto
                // the captured storeItem. The instance already placed in StoreSection changes in
                // place and is never swapped out.
                LimitedTimeOfferEngine.Instance.OfferActiveChanged += () =>
                {
                    if (LimitedTimeOfferEngine.Instance.ShouldShowInterfaceElement("SEARCH"))
                    {
                        var item = Provider.CreateFakeSearchItem("STORE", "LTO_TITLE");
                        storeItem.displayName = item.displayName;
                        storeItem.comment = item.comment;
                    }
                    else
                    {
                        var item = Provider.CreateFakeSearchItem("STORE", "SEARCH_MISSIONS_STORE_TITLE",
                    "SEARCH_MISSIONS_STORE_COMMENT");
                        storeItem.displayName = item.displayName;
                        storeItem.comment = item.comment;
                    }
                };
                StoreSection.AddItem(storeItem);
            }

            foreach (var solarObject in Provider.AllParentSolarObjects)
            {
                AddMissions(solarObject);
            }
            return true;
        }

        /// <summary>
        /// Runs depth first: an object's own section is added before its moons' sections. An object
        /// without missions gets no section, but its moons are still visited. For example, a planet
        /// with no missions whose moon has two missions yields just one section, titled with the
        /// moon's Title, holding those two items.
        /// </summary>
        private void AddMissions(SolarObject solarObject)
        {
            var missionItems = Provider.GetMissionItems(solarObject);
            if (missionItems.Any())
            {
                AddSection(solarObject.Title).AddItems(missionItems);
            }
            var moons = Provider.GetMoons(solarObject);
            foreach (var moon in moons)
            {
                AddMissions(moon);
            }
        }
    }
}
