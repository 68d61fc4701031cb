/*
 * Builds the solar system search tab as a tree. A first untitled section lists the planets, then
 * one group item each for dwarfs, asteroids and comets, each opening its own child tab. Every
 * object with moons or missions gets a nested child tab with Moons and Missions sections, built
 * recursively. The three group tabs are stored by type, so when Objects raises SolarObjectsUpdate
 * their first sections are cleared and refilled, the search results are refreshed and OnLoaded is
 * called. When premium access is reported disabled, a store item whose text follows
 * LimitedTimeOfferEngine's offer state goes into the store section.
 */
using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// Search tab for solar system objects (planets, dwarfs, asteroids, comets, moons)
    /// </summary>
    public class SolarSystemSearchTab : SolarWalkSearchTab
    {
        /// <summary>
        /// Holds the Dwarf, Asteroid and Comet group tabs once LoadImpl has run. Before that it is
        /// empty, so LoadType does nothing.
        /// </summary>
        private Dictionary<SkyObjectType, SearchTab> _children;

        public SolarSystemSearchTab(SolarWalkSearchProvider provider) : base(provider, "SOLAR", true)
        {
            _children = new Dictionary<SkyObjectType, SearchTab>();

            // Subscribed at construction, so an update arriving before LoadImpl refills nothing
            // but still refreshes the results and calls OnLoaded.
            Objects.Instance.SolarObjectsUpdate += UpdateSolarObjects;
        }

        /// <summary>
        /// Constructs a search underlying index.
        /// </summary>
        /// <returns>True if search ready , otherwise will block engine from starting the search.</returns>
        protected override bool LoadImpl()
        {
            base.LoadImpl();

            if (Unlocker.PremiumAccessEnabled != null && !Unlocker.PremiumAccessEnabled())
            {
                SearchItem storeItem;
                if (LimitedTimeOfferEngine.Instance.ShouldShowInterfaceElement("SEARCH"))
                    storeItem = Provider.CreateFakeSearchItem("STORE", "LTO_TITLE");
                else
                    storeItem = Provider.CreateFakeSearchItem("STORE", "SEARCH_SOLAR_STORE_TITLE",
                    "SEARCH_SOLAR_STORE_COMMENT");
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
                        var item = Provider.CreateFakeSearchItem("STORE", "SEARCH_SOLAR_STORE_TITLE",
                    "SEARCH_SOLAR_STORE_COMMENT");
                        storeItem.displayName = item.displayName;
                        storeItem.comment = item.comment;
                    }
                };
                StoreSection.AddItem(storeItem);
            }

            // Add planets to first section
            var firstSection = AddSection(null);
            var planets = Provider.GetObjects(SkyObjectType.Planet);
            foreach (var solarObject in planets)
            {
                AddSolarObject(firstSection, solarObject, this);
            }

            // Each type is paired with the name given to its SearchObjectGroup, which that object
            // localizes into its Title. The group item's displayName then passes that Title
            // through Localize once more.
            foreach (var item in new Dictionary<SkyObjectType, string> { { SkyObjectType.Dwarf, "dwarfs" }, { SkyObjectType.Asteroid, "asteroids" }, { SkyObjectType.Comet, "comets" } })
            {
                var key = item.Key;
                var child = new SearchObjectGroup(item.Value, key);
                // Group items are accessible but not selectable and carry SelectTime.Nothing.
                // Their role is to open the child tab attached just below.
                var groupItem = new SolarWalkSearchItem(child,
                    isAccessible: true, isSelectable: false, selectTime: SelectTime.Nothing) { displayName = Localization.Localize(child.Title) };
                firstSection.AddItem(groupItem);

                var tab = groupItem.AddChildren(new SearchTab(groupItem.displayName), this);
                // LoadType reads the child tab's section at index 0, so this section must exist
                // before LoadType is called a few lines further on.
                tab.AddSection(null); // Because there will be no planets in this tab.
                // Assigning through the indexer replaces an existing entry on a repeated load
                // instead of throwing on the duplicate key.
                _children[key] = tab;

                LoadType(key);
            }

            return true;
        }

        /// <summary>
        /// Recursive method add objects, moons and missions to given section.
        /// </summary>
        private void AddSolarObject(SearchSection section, SolarObject solarObject, SearchTab parent)
        {
            SearchItem item = Provider.GetItem(solarObject);
            section.AddItem(item);

            var moons = Provider.GetMoons(solarObject);
            var missionItems = Provider.GetMissionItems(solarObject);
            // Each object with moons or missions gets a child tab. For example, a planet with one
            // moon and two missions gets a child tab named after it, holding a Moons section with
            // the moon (recursing again) and a Missions section with both items. Objects with
            // neither stay plain leaf items.
            var hasMoons = moons.Count() != 0;
            var hasMission = missionItems.Count() != 0;
            bool haveChilds = hasMoons || hasMission;
            if (haveChilds)
            {
                var childTab = item.AddChildren(new SearchTab(item.displayName), parent);
                if (hasMoons)
                {
                    var moonSection = childTab.AddSection(Localization.Localize("SEARCH_SECTION_MOONS"));
                    foreach (var moon in moons)
                    {
                        // The new child tab is passed as the parent, so each moon's own child tab
                        // nests one level deeper.
                        AddSolarObject(moonSection, moon, childTab);
                    }
                }
                if (hasMission)
                {
                    var missionSection = childTab.AddSection(Localization.Localize("SEARCH_SECTION_MISSIONS"));
                    missionSection.AddItems(missionItems);
                }
            }
        }

        private void UpdateSolarObjects(object sender)
        {
            LoadType(SkyObjectType.Dwarf);
            LoadType(SkyObjectType.Asteroid);
            LoadType(SkyObjectType.Comet);
            Provider.SearchResults.UpdateResults();
            OnLoaded();
        }

        /// <summary>
        /// Types without a stored tab are ignored. For stored ones, the first section is emptied
        /// and refilled from the provider's current objects, so repeated updates don't duplicate
        /// entries.
        /// </summary>
        private void LoadType(SkyObjectType type)
        {
            SearchTab child;
            if (_children.TryGetValue(type, out child))
            {
                var section = child[0];
                section.Clear();

                var objects = Provider.GetObjects(type);
                foreach (var solarObject in objects)
                {
                    AddSolarObject(section, solarObject, child);
                }
            }
        }
    }
}
