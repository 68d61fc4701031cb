/*
 * Builds the search catalogue for the solar-system view. The constructor finds the scene's solar
 * and panel components, creates three tabs and loads each; loading can call back into GetItems,
 * which creates rows on demand. Rows are cached per object-and-time pair in two dictionaries, and
 * only rows created in SearchItems go into the shared search index, which FilterItems later
 * queries. SelectItem sends a chosen row either to StoreSelected or to ItemSelected, first
 * swapping a refreshed satellite for the object now in the sky. The remaining overrides pick
 * colours, icons and detail markers per row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using System.Linq;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    public class SolarWalkSearchProvider : SearchProvider
    {
        const string NO_MORE_SATELLITES = "NO_MORE_SATELLITES";
        const string LOAD_MORE_SATELLITES = "LOAD_MORE_SATELLITES";
        const string NOTHING_FOUND = "NOTHING_FOUND";

        public SolarWalkSearchProvider()
        {
            // Both scene objects must exist when the provider is built: GameObject.Find returns
            // null otherwise, and GetComponent on it then throws.
            SolarScript = GameObject.Find("Sky/Solar").GetComponent<SolarScript>();
            PanelManager = GameObject.Find("PanelManager").GetComponent<PanelManager>();

            // The dictionaries are created before the tabs load because a tab's LoadImpl, such as
            // StarsSearchTab's, calls GetItems, which writes into SearchItems.
            SearchItems = new Dictionary<TimedSkyObject, SearchItem>(200);
            HierarchyItems = new Dictionary<TimedSkyObject, SearchItem>(200);

            Tabs.Add(new SolarSystemSearchTab(this));
            Tabs.Add(new StarsSearchTab(this));
            Tabs.Add(new MissionsSearchTab(this));

            foreach (var tab in Tabs)
                tab.Load();

            // The placeholder row is named and labelled by the localized NOTHING_FOUND key, cannot
            // be selected, and is not searchable.
            SearchResults.NothingFoundItem = CreateFakeSearchItem(NOTHING_FOUND, null, null, false);
        }

        public event Action<SolarWalkSearchItem> ItemSelected;
        public event Action StoreSelected;

        /// <summary>
        /// The same object can have one row here, keyed by its linked mission's time, and another
        /// in SearchItems, keyed by the time GetMissionItem computes or by Nothing.
        /// </summary>
        Dictionary<TimedSkyObject, SearchItem> HierarchyItems { get; set; }
        Dictionary<TimedSkyObject, SearchItem> SearchItems { get; set; }
        public SearchView SearchView { get; set; }
        public SolarScript SolarScript { get; private set; }
        public PanelManager PanelManager { get; private set; }

        /// <summary>
        /// Store sections are emptied only when the premium delegate is set and returns true; tabs
        /// of other types are skipped by OfType.
        /// </summary>
        public void UpdateStoreItems()
        {
            if (Unlocker.PremiumAccessEnabled != null && Unlocker.PremiumAccessEnabled())
            {
                foreach (var tab in Tabs.OfType<SolarWalkSearchTab>())
                    if (tab.StoreSection != null)
                        tab.StoreSection.Clear();
            }
        }

        public override IEnumerable<SearchItem> Items { get { return SearchItems.Values; } }
        /// <summary>
        /// Planets come straight from SolarScript. Asteroid, dwarf and comet lists are fresh copies
        /// of the object map, sorted by Title; Pluto is inserted at the front of the dwarfs, but
        /// the sort then moves it into title order. Any other type yields an empty sequence.
        /// </summary>
        public IEnumerable<SolarObject> GetObjects(SkyObjectType type)
        {
            switch (type)
            {
                case SkyObjectType.Planet:
                    return SolarScript.SunAndPlanets;
                case SkyObjectType.Asteroid:
                case SkyObjectType.Dwarf:
                case SkyObjectType.Comet:
                    List<SolarObject> result = Objects.Instance.map[type].Cast<SolarObject>().ToList();
                    if (type == SkyObjectType.Dwarf)
                        result.Insert(0, Objects.Instance.SolarObjectByTag("Pluto"));
                    result.Sort((x, y) => { return x.Title.CompareTo(y.Title); });
                    return result;
            }

            return Enumerable.Empty<SolarObject>();
        }
        /// <summary>
        /// Order is planets, dwarfs, asteroids, comets; each read of this property rebuilds and
        /// re-sorts the lists.
        /// </summary>
        public IEnumerable<SolarObject> AllParentSolarObjects
        {
            get 
            {
                return GetObjects(SkyObjectType.Planet)
                    .Concat(GetObjects(SkyObjectType.Dwarf))
                    .Concat(GetObjects(SkyObjectType.Asteroid))
                    .Concat(GetObjects(SkyObjectType.Comet));
            }
        }
        /// <summary>
        /// Matched on the Unity object name: the Sun has no moons, and Pluto's list holds only
        /// Charon, found by tag.
        /// </summary>
        public IEnumerable<SolarObject> GetMoons(SolarObject solarObject)
        {
            if (solarObject.name == "Sun") return Enumerable.Empty<SolarObject>();
            if (solarObject.name == "Pluto") return new List<SolarObject> { Objects.Instance.SolarObjectByTag("Charon") };
            return SolarScript.GetMoons(solarObject);
        }

        /// <summary>
        /// Always keyed with SelectTime.Nothing in SearchItems, so repeated calls for one object
        /// return the same cached row.
        /// </summary>
        public SearchItem GetItem(SkyObject skyObject)
        {
            return GetItem(SearchItems, skyObject, SelectTime.Nothing);
        }

        /// <summary>
        /// One hierarchy row per linked mission, sorted by display name with string.CompareTo.
        /// </summary>
        public IEnumerable<SearchItem> GetMissionItems(SolarObject solarObject)
        {
            var missions = SolarScript.GetMissions(solarObject);
            List<SearchItem> itms = new List<SearchItem>();
            for (int i = 0; i != missions.Count; i++)
            {
                itms.Add(GetMissionItem(missions[i]));
            }
            itms.Sort((x, y) => { return x.displayName.CompareTo(y.displayName); });
            return itms;
        }
        /// <summary>
        /// The searchable row's time window depends on the mission: a stationary mission uses its
        /// stationary orbit, a satellite uses its last orbit with SatelliteBodyMath, and the
        /// mission with this id spans from the start of its second orbit to the end of its
        /// third-from-last, which needs at least three orbits.
        /// </summary>
        private SearchItem GetMissionItem(LinkedMission linkedMission)
        {
            var mission = linkedMission.Mission;
            SelectTime time;
            if (mission.IsStationaryMission)
                time = SelectTime.ExactOrNothing(mission.StationaryOrbit.startJD, mission.StationaryOrbit.finishJD);
            else if (mission is SatelliteSolarObject)
            {
                var orbit = mission.baseObject.orbits.LastOrDefault(x => x.bodyMath is Astronomy.SatelliteBodyMath);
                time = orbit == null ? SelectTime.Nothing : SelectTime.ExactOrNothing(orbit.startJD, orbit.finishJD);
            }
            else if (mission.id == 199600801) 
                time = SelectTime.ExactOrNothing(mission.baseObject.orbits[1].startJD, mission.baseObject.orbits[mission.baseObject.orbits.Count - 3].finishJD);
            else 
                time = SelectTime.Nothing;

            // Only makes sure the searchable, indexed row exists with the computed window; the
            // returned value is discarded.
            GetItem(SearchItems, linkedMission.Mission, time);

            // The row returned for the tree is keyed by the linked mission's own SelectTime, not
            // by the window computed above.
            SearchItem treeItem = GetItem(HierarchyItems, linkedMission.Mission, linkedMission.SelectTime);
            return treeItem;
        }
        /// <summary>
        /// Select is lazy, so rows are created and indexed only when the caller enumerates the
        /// result, for example in section.AddItems.
        /// </summary>
        public IEnumerable<SearchItem> GetItems<T>(IEnumerable<T> skyObjects) where T : SkyObject
        {
            return skyObjects.Select(x => GetItem(x)).Cast<SearchItem>();
        }

        /// <summary>
        /// Get-or-create: a new row is built only when the key is missing and is always marked
        /// searchable. The reference check means only rows created in SearchItems are added to the
        /// search index; rows created in HierarchyItems are not indexed here.
        /// </summary>
        SearchItem GetItem(Dictionary<TimedSkyObject, SearchItem> items, SkyObject skyObject, SelectTime time)
        {
            SearchItem item;
            var timedObj = new TimedSkyObject(skyObject, time);
            if (!items.TryGetValue(timedObj, out item))
            {
                item = new SolarWalkSearchItem(skyObject, true, true, time);
                item.isSearchable = true;
                items[timedObj] = item;
                if (items == SearchItems)
                    AddToSearchableItems(item);
            }

            return item;
        }

        /// <summary>
        /// The isSelectable flag feeds both boolean constructor arguments. When no display name or
        /// comment is given, the name is localized as the label and the comment is left empty.
        /// Search texts are cleared and the row is flagged unsearchable.
        /// </summary>
        public SearchItem CreateFakeSearchItem(string name, string displayName = null, string comment = null, bool isSelectable = true)
        {
            var group = new SearchObjectGroup(name, SkyObjectType.None);
            var item = new SolarWalkSearchItem(group, isSelectable, isSelectable, SelectTime.Nothing);
            item.displayName = displayName != null ? Localization.Localize(displayName) : Localization.Localize(name);
            item.comment = comment != null ? Localization.Localize(comment) : string.Empty;
            item.searchTexts.Clear();
            item.isSearchable = false;
            return item;
        }

        /// <summary>
        /// The base class must accept the selection first. Special names return true without
        /// raising ItemSelected; any other row is cast to SolarWalkSearchItem, and the cast throws
        /// for other row types.
        /// </summary>
        public override bool SelectItem(SearchItem searchItem)
        {
            if (!base.SelectItem(searchItem)) return false;

            if (searchItem.name == "STORE")
            {
                StoreSelected.Raise();
                return true;
            }

            if (searchItem.name == NO_MORE_SATELLITES || searchItem.name == NOTHING_FOUND)
            {
                return true;
            }
          
            // A refreshed satellite is a new object of the same tag (SolarScript.UpdateSatellites):
            // the row, made for the old one, takes the object the sky now moves.
            var walkItem = (SolarWalkSearchItem)searchItem;
            var inSky = walkItem.SkyObject is SatelliteSolarObject ? SolarScript.FindObjectByTag(walkItem.SkyObject.tag) : null;
            if (inSky != null)
                walkItem.SkyObject = inSky.solarObject;
            // This read comes after any satellite swap, so it sees the object now in the sky.
            SkyObject obj = ((SolarWalkSearchItem)searchItem).SkyObject;
            // Without an ItemSelected subscriber, nothing is raised here, not even StoreSelected
            // for a locked object. An object that is neither locked nor available is ignored, but
            // the method still returns true.
            if (obj != null && ItemSelected != null)
            {
                if (obj.IsLocked())
                {
                    StoreSelected.Raise();
                }
                else if (LockObjectManager.IsObjectAvailable(obj))
                {
                    ItemSelected((SolarWalkSearchItem)searchItem);
                }
            }

            return true;
        }

        public override string GetItemPrefabPath(int tabIndex, int section, int index)
        {
            return "Prefabs/Interface/SearchItem";
        }

        public override SearchColorTags GetColorTags(SearchItem searchItem, SearchTab searchTab)
        {
            // The cast runs before the name check, so a row of another type throws even when it is
            // the store row.
            var searchWalkItem = (SolarWalkSearchItem)searchItem;

            if (searchItem.name == "STORE" && LimitedTimeOfferEngine.Instance.ShouldShowInterfaceElement("SEARCH"))
                return new SearchColorTags("LTOMainTitleColor", "LTOTextColor", "LTOMainTitleColor");

            // Selectable rows whose object is locked get the darker text tags; all other rows get
            // the normal ones.
            return searchWalkItem.isSelectable && searchWalkItem.SkyObject.IsLocked() ? new SearchColorTags("cellDarkTextColor", "cellDarkBottomTextColor", null) : new SearchColorTags("cellTextColor", "cellBottomTextColor", null);
        }

        /// <summary>
        /// Only rows with children outside the SearchResults tab show a marker: a finish button if
        /// they are selectable, otherwise a pointer.
        /// </summary>
        public override ListItemDetails.ItemDetailsType GetItemDetailType(SearchItem searchItem, SearchTab searchTab)
        {
            if (searchItem.HasChildren && searchTab != SearchResults)
                return searchItem.isSelectable ? ListItemDetails.ItemDetailsType.FinishButton : ListItemDetails.ItemDetailsType.Pointer;

            return ListItemDetails.ItemDetailsType.None;
        }

        public override bool GetPlayClickOnItemAudio(int tabIndex, int section, int index)
        {
            return false;
        }

        public override Control GetCustomIcon(SearchItem searchItem)
        {
            if (searchItem.name == "STORE")
            {
                // Loads either LTOIcon or StoreIcon, depending on whether the offer is active, and
                // instantiates a new copy on each call.
                GameObject storeGameObject = Resources.Load<GameObject>("Prefabs/Interface/Search/" + (LimitedTimeOfferEngine.Instance.IsOfferActive ? "LTO" : "Store") + "Icon");
                return UnityEngine.Object.Instantiate(storeGameObject).GetComponent<Control>();
            }
            else
            {
                return base.GetCustomIcon(searchItem);
            }
        }

        public override void AddToSearchableItems(SearchItem item)
        {
            SearchIndex.Instance.AddItem(item);
        }

        /// <summary>
        /// Fills result in place from the shared index's substring match.
        /// </summary>
        public override void FilterItems(string filterString, ref List<SearchItem> result)
        {
            SearchIndex.Instance.FindExactSubsting(filterString, ref result);
        }
    }

    public class SolarWalkSearchTab : SearchTab
    {
        public SolarWalkSearchTab(SolarWalkSearchProvider provider, string title, bool isSearchable = false)
            : base(title, isSearchable)
        {
            Provider = provider;
        }

        public SolarWalkSearchProvider Provider { get; private set; }

        public SearchSection StoreSection { get; private set; }


        /// <summary>
        /// Every tab starts with an untitled section kept as StoreSection, which UpdateStoreItems
        /// clears. Subclasses call this first so it stays the first section.
        /// </summary>
        protected override bool LoadImpl()
        {
            StoreSection = AddSection(null);
            return true;
        }

        protected void AddItems<T>(SearchSection section, IEnumerable<T> skyObjects) where T : SkyObject
        {
            section.AddItems(Provider.GetItems(skyObjects));
        }
    }

    public class StarsSearchTab : SolarWalkSearchTab
    {
        public StarsSearchTab(SolarWalkSearchProvider provider) : base(provider, "STAR", true)
        {
        }

        protected override bool LoadImpl()
        {
            base.LoadImpl();

			// Stars are sorted by ascending magnitude, so the brightest come first; the cast
			// throws if the star map holds anything other than Star.
			AddItems(AddSection(null), Objects.Instance.map[SkyObjectType.Star].OrderBy(x => ((Star)x).magnitude));
            return true;
        }
    }
}
