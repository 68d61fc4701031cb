/*
 * Collects the information panels' data for one sky object and decides which info items the UI can
 * offer for it. The data comes from several sources: localized text keys, a figures key list in
 * StreamingAssets, and the infographics, calendar, mission and gallery providers. UpdateData
 * refreshes every cached field for the object on top of a navigation stack. The stack is
 * `_iObjects`, paired with `_infoModes`, which holds the info item last opened for each object.
 * AddInfoObject pushes the global selection, RemoveInfoObject pops back, and every InfoMode
 * assignment raises the static OnInfoModeChanged. Choosing a mission or satellite changes the
 * simulation time, leaves orrery mode and replaces the global selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evrerel.Network;
using Evrerel.Service.Gallery;
using Evrerel.Sky;
using Evrerel.Sky.Atlas;
using UnityEngine;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// Lazily created singleton reached through Instance; UI code reads its public lists and
    /// strings after UpdateData has filled them for the current object.
    /// </summary>
    public class InfoProvider
    {
        /// <summary>
        /// Signature of the handler that Init hands out; it receives the name of the info item the
        /// UI just opened.
        /// </summary>
        public delegate void OnInfoItemOpenDelegate(string infoItem);

        /// <summary>
        /// Listeners get the mode name with its first four characters removed, plus the object
        /// shown at the moment of the change.
        /// </summary>
        public delegate void OnInfoModeChangedDelegate(string infoItem, IInfoObject obj);

        public delegate void OnSelectObjectDelegate(IInfoObject obj);

        public static OnSelectObjectDelegate OnSelectObject;

        #region properties

        /// <summary>
        /// Static, and raised on every InfoMode assignment, including assignments that repeat the
        /// current value and the null set when the stack empties.
        /// </summary>
        public static OnInfoModeChangedDelegate OnInfoModeChanged = null;
        private string _infoMode = string.Empty;
        /// <summary>
        /// Top of the navigation stack, or null when nothing is shown; every Update method reads
        /// it.
        /// </summary>
        private IInfoObject _iObject;
        /// <summary>
        /// Parallel to `_iObjects`: entry i holds the full mode name last opened for object i, and
        /// the two lists are always pushed and popped together.
        /// </summary>
        private List<string> _infoModes = new List<string>();
        private List<IInfoObject> _iObjects = new List<IInfoObject>();
        public List<string> facts = new List<string>();
        public List<string> mediaIds = new List<string>();
        /// <summary>
        /// Paired by index with figuresValues; UpdateFigures adds to both only when a value is
        /// non-empty, so the two counts stay equal.
        /// </summary>
        public List<string> figuresKeys = new List<string>();
        public List<string> figuresValues = new List<string>();
        public List<InfographicsItemInfo> infographicsItemsInfo = new List<InfographicsItemInfo>();
        public List<CalendarEvent> calendarEvents = new List<CalendarEvent>();
        public InfoGalleryProvider infoGalleryProvider = null;
        /// <summary>
        /// Null when no object is shown, otherwise whatever the mission provider returned; the
        /// Missions availability check tests both null and Count.
        /// </summary>
        public List<MissionData> objectMissions = null;
        public string generalInfoBody = null;
        public string interiorBody = null;
        public string mythBody = null;
        /// <summary>
        /// UpdateMyth assigns this only when a myth text exists, so read it only while mythBody is
        /// non-empty.
        /// </summary>
        public string mythLink = null;
        public string figuresBody = null;
        public string wikiUrlString = null;
        public InterfaceScript interfaceScript = null;
        /// <summary>
        /// Seconds of real time since startup at the last camera action recorded by
        /// InfoCameraUserAction.
        /// </summary>
        public float infoCameraLastActionTime = 0f;
        public bool cameraReady = false;
        /// <summary>
        /// Invoked at the start of UpdateCurrentObject, before the stack is emptied and the new
        /// selection is taken.
        /// </summary>
        public Action ShowPanelOnCameraAnimationDone;
        /// <summary>
        /// The order of this array is the order of availableItems, because UpdateAvailableItems
        /// walks it front to back.
        /// </summary>
        private readonly string[] totalItems = new string[] {
            "Infographics",
            "Figures",
            "GenInfo",
            "Myth",
            "Missions",
            "Interior",
            "Atlas",
            "Calendar",
            "Gallery",
            "Wiki"
        };
        private static InfoProvider instance = null;
        /// <summary>
        /// Maps menu item names to localization keys for LocalizeItem; "MenuObject" maps to an
        /// empty key.
        /// </summary>
        public Dictionary<string, string> menuItemTags = new Dictionary<string, string>();
        public List<string> availableItems = new List<string>();
        #endregion

        #region constructor
        /// <summary>
        /// Private so that Instance is the only way to create it; Dictionary.Add throws on a
        /// duplicate key, so each menu name may appear only once here.
        /// </summary>
        private InfoProvider()
        {
            menuItemTags.Add ("MenuGenInfo", "InfoAccordionWidget0");
            menuItemTags.Add ("MenuGallery", "InfoGallery");
            menuItemTags.Add ("MenuWiki", "InfoAccordionWidget4");
            menuItemTags.Add ("MenuFigures", "InfoAccordionWidget1");
            menuItemTags.Add ("MenuInfographics", "InfoInfographics");
            menuItemTags.Add ("MenuMyth", "InfoMyth");
            menuItemTags.Add ("MenuInterior", "InfoInterior");
            menuItemTags.Add ("MenuAtlas", "InfoAtlas");
            menuItemTags.Add ("MenuMissions", "InfoMissions");
            menuItemTags.Add ("MenuObject", string.Empty);
            menuItemTags.Add ("MenuCalendar", "InfoCalendar");
            infoGalleryProvider = new InfoGalleryProvider(GalleryProvider.Instance);
        }
        #endregion
        #region events
        public event Action StoreSelected;
        #endregion

        #region accessors
        public IInfoObject InfoObject
        {
            get
            {
                return _iObject;
            }
        }
        #endregion

        #region singleton
        /// <summary>
        /// Creates the instance on first access and returns the same one afterwards.
        /// </summary>
        public static InfoProvider Instance
        {
            get
            {
                if (instance == null)
                    instance = new InfoProvider();
                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Gives the caller a delegate bound to OnInfoItemOpen, so item-open notifications update
        /// both InfoMode and the saved mode of the top stack entry.
        /// </summary>
        public void Init(out OnInfoItemOpenDelegate onInfoItemOpenHandler)
        {
            onInfoItemOpenHandler = OnInfoItemOpen;
        }

        /// <summary>
        /// Raised from GalleryUpdated after availableItems has been recomputed with the gallery
        /// provider's data.
        /// </summary>
        public event Action PopulateGallery;

        /// <summary>
        /// With resetCurrentObject true, the stack is replaced by the current global selection;
        /// with false, the stack is kept and the data is reloaded for `_iObject`.
        /// UpdateAvailableItems runs last because it reads every field the earlier steps set.
        /// </summary>
        public void UpdateData(bool resetCurrentObject = true)
        {
            if (resetCurrentObject)
            {
                UpdateCurrentObject();
                // UpdateCurrentObject pops until _iObject is null and empties both lists, so the
                // new selection is the only entry.
                if (_iObjects.Count == 0)
                {
                    // The new entry starts with an empty mode, which OnInfoItemOpen overwrites
                    // once the UI opens an item.
                    _iObjects.Add(_iObject);
                    _infoModes.Add(string.Empty);
                }
            }

            // GeneralInfo
            UpdateGenInfo();
            // Figures
            UpdateFigures();
            // Infographics
            UpdateInfographics();

            // Myth
            UpdateMyth();
            // Wiki
            UpdateWikiLink();
            // Facts
            UpdateFacts();
            // gallery
            UpdateGallery();

            // Interior
            UpdateInterior();
            // Missions
            UpdateMissions();

            // Atlas
            UpdateAtlas();

            // Calendar
            UpdateCalendar();

            // available items
            UpdateAvailableItems();
        }

        /// <summary>
        /// The setter keeps the full name in `_infoMode` but sends a shortened name to listeners.
        /// </summary>
        public string InfoMode
        {
            get
            {
                return _infoMode;
            }
            set
            {
                _infoMode = value;
                string x = _infoMode;
                // A menu name loses its four-character prefix: "MenuGallery" becomes "Gallery",
                // and a four-character string becomes empty. Null and strings shorter than four
                // characters pass through unchanged.
                if (x != null && x.Length >= 4)
                {
                    x = x.Substring(4);
                }
                if (OnInfoModeChanged != null)
                {
                    OnInfoModeChanged(x, _iObject);
                }
            }
        }

        #region properties

        public string Title
        {
            get
            {
                return (_iObject == null) ? "Info" : _iObject.ShortTitle;
            }
        }
        public string Tag
        {
            get
            {
                return (_iObject == null) ? "Tag" : _iObject.tag;
            }
        }
        public string GalleryTag
        {
            get
            {
                return (_iObject == null) ? null : _iObject.galleryTag;
            }
        }
        /// <summary>
        /// Only a SolarObject has a radius here; it is read from its baseObject and narrowed to
        /// float, and any other object, or none, gives 0.
        /// </summary>
        public float Radius
        {
            get
            {
                SolarObject x = _iObject as SolarObject;
                if (x != null)
                {
                    return (float)x.baseObject.Radius;
                }
                return 0f;
            }
        }
        /// <summary>
        /// A known menu name is first swapped for its tag, so "MenuGallery" is localized as
        /// "InfoGallery"; any other string is localized as given.
        /// </summary>
        public string LocalizeItem(string s)
        {
            if (menuItemTags.ContainsKey(s))
            {
                s = menuItemTags[s];
            }
            return Localization.Localize(s);
        }
        public bool ItemLocked(string s)
        {
            return false;
        }
        public bool ObjectLocked()
        {
            return false;
        }

        public string UnlockText { get { return Localization.Localize("UNLOCK_TEXT", "store"); } }

        public bool Allowed3D
        {
            get
            {
                return (_iObject == null) ? false : _iObject.Allowed3D;
            }
        }
        public bool FactsAvailable
        {
            get
            {
                return (facts.Count > 0 || (ObjectLocked()));
            }
        }
        /// <summary>
        /// Looks up the "/PanelManager" object on every read and asks its AlertManager's rate
        /// center whether "infofact" may be shown; without that component the result is false.
        /// </summary>
        public bool RateAvailable
        {
            get
            {
                Evrerel.Interface.AlertManager ltAlertManager = GameObject.Find("/PanelManager").GetComponent<Evrerel.Interface.AlertManager>();
                bool rateAvailable = ltAlertManager != null && ltAlertManager.RateCenter.AvailableToShow("infofact");
                return rateAvailable;
            }
        }
        /// <summary>
        /// True while an object is shown and the global selection points to a different object; the
        /// casts to object force a reference comparison rather than any overloaded equality.
        /// </summary>
        public bool ShowInfoButton
        {
            get
            {
                return SkyCore.selection.SelectedObject != null && ((object)_iObject != (object)SkyCore.selection.SelectedObject) && (_iObject != null);
            }
        }
        /// <summary>
        /// Dereferences the global selection without a null check, so read it only when
        /// ShowInfoButton is true.
        /// </summary>
        public string InfoButtonCaption
        {
            get
            {
                return SkyCore.selection.SelectedObject.Title;
            }
        }
        /// <summary>
        /// The object that AddInfoObject will push next.
        /// </summary>
        public IInfoObject NextInfoObject
        {
            get
            {
                return SkyCore.selection.SelectedObject;
            }
        }
        #endregion

        #region Custom methods
        /// <summary>
        /// Checks the locked case first, then picks a random fact, then falls back to a fixed key
        /// string.
        /// </summary>
        public string GetFact()
        {
            if (ObjectLocked())
            {
                string text = Localization.Localize("LOCKED_FACT", "store");
                return text;
            }
            if (facts.Count > 0)
            {
                float f = UnityEngine.Random.value;
                // The random value in [0, 1) is scaled to the last index and rounded. With three
                // facts and f = 0.8, the result is 0.8 * 2 + 0.5 = 2.1, which gives index 2.
                int index = (int)(f * (facts.Count - 1) + 0.5f);
                return facts[index];
            }
            return "FACTS_NOT_AVAILABLE";
        }
        private void InfoCameraUserAction()
        {
            infoCameraLastActionTime = Time.realtimeSinceStartup;
        }
        public bool CameraAnimationProcessing { get { return false; } }

        /// <summary>
        /// Every pop in the loop assigns InfoMode, so listeners see each step back until the mode
        /// becomes null. The explicit Clear calls then guarantee empty lists before the selection
        /// is taken as the new `_iObject`.
        /// </summary>
        private void UpdateCurrentObject()
        {
            if (ShowPanelOnCameraAnimationDone != null)
            {
                ShowPanelOnCameraAnimationDone();
            }
            while (_iObject != null)
            {
                RemoveInfoObject();
            }
            _iObjects.Clear();
            _infoModes.Clear();
            _iObject = SkyCore.selection.SelectedObject;
        }

        private List<string> TranslateFiguresHTML(ref string htmlString)
        {
            int startIndex = 0;
            var strTags = new List<string>();
            while (true)
            {
                int beginIndex = htmlString.IndexOf("%%", startIndex);
                if (beginIndex == htmlString.Length || beginIndex == -1)
                {
                    break;
                }
                int endIndex = htmlString.IndexOf("%%", beginIndex + "%%".Length);
                if (endIndex == htmlString.Length || endIndex == -1)
                {
                    break;
                }
                string strTag = htmlString.Substring(beginIndex, endIndex - beginIndex + "%%".Length);
                string strText = Localization.Localize(strTag.Substring("%%".Length, strTag.Length - "%%".Length * 2));
                strTags.Add(strTag.Substring("%%".Length, strTag.Length - "%%".Length * 2 - "_TAG_NAME".Length));
                htmlString = htmlString.Replace(strTag, strText);
                startIndex = beginIndex + strText.Length;
            }
            return strTags;
        }

        /// <summary>
        /// Reflects interiorBody as of the last UpdateData or UpdateInterior call.
        /// </summary>
        public bool IsInteriorAvailable()
        {
            return IsInfoItemAvailable("Interior");
        }

        /// <summary>
        /// Answers from cached fields, so results are only current after the matching Update method
        /// has run; names not listed here give false.
        /// </summary>
        private bool IsInfoItemAvailable(string itemIdentifier)
        {
            if (itemIdentifier == "Object")
            {
                return true;
            }
            if (itemIdentifier == "GenInfo")
            {
                return !string.IsNullOrEmpty (generalInfoBody);
            }
            if (itemIdentifier == "Figures")
            {
                // Figures are offered only when there are figure rows and no infographics, so the
                // two items never both appear.
                return figuresKeys.Count > 0 && !IsInfoItemAvailable("Infographics");
            }
            if (itemIdentifier == "Infographics")
            {
                return infographicsItemsInfo.Count > 0;
            }
            if (itemIdentifier == "Myth")
            {
                return !string.IsNullOrEmpty(mythBody);
            }
            if (itemIdentifier == "Wiki")
            {
                // Both Evrerel's own reachability check and Unity's internetReachability must
                // report a connection, and a wiki URL must exist.
                return (Evrerel.Network.Reachability.NetworkReachability != NetworkReachability.NotReachable) && (Application.internetReachability != NetworkReachability.NotReachable && !string.IsNullOrEmpty(wikiUrlString));
            }

            if (itemIdentifier == "Gallery")
            {
                // Asks the gallery provider for the object's media list at call time rather than
                // using a cached list.
                return GalleryTag != null && infoGalleryProvider.MediaListByObjectTag(GalleryTag).Count > 0;
            }
            if (itemIdentifier == "Interior")
            {
                return !string.IsNullOrEmpty(interiorBody);
            }
            if (itemIdentifier == "Atlas")
            {
                return false;
            }
            if (itemIdentifier == "Missions")
            {
                return objectMissions != null && objectMissions.Count > 0;
            }
            if (itemIdentifier == "Calendar")
            {
                return calendarEvents.Count > 0;
            }
            return false;
        }

        /// <summary>
        /// The list is cleared before the null check, so it is empty while no object is shown. For
        /// example, an object with general info and a myth text gives ["GenInfo", "Myth"].
        /// </summary>
        private void UpdateAvailableItems()
        {
            availableItems.Clear();
            if (_iObject == null)
            {
                return;
            }
            foreach (string item in totalItems)
            {
                if (IsInfoItemAvailable(item))
                {
                    availableItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Starts from an empty URL. The code treats Localize returning its own key as "no entry",
        /// and in that case falls back to the server object's URL. For example, tag "mars" looks up
        /// "wiki_mars".
        /// </summary>
        private void UpdateWikiLink()
        {
            wikiUrlString = string.Empty;
            if (LockObjectManager.IsAdlerVersion)
            {
                return;
            }
            if (_iObject == null)
            {
                return;
            }
            string keyName = "wiki_" + _iObject.tag;
            string text = Localization.Localize(keyName, "info");
            if (keyName == text)
            {
                text = UpdateGenWikiLinkForServerObject();
            }
            // The fallback may return null or empty, and either one leaves wikiUrlString empty.
            if (!string.IsNullOrEmpty(text) && keyName != text)
            {
                wikiUrlString = text;
            }
        }

        /// <summary>
        /// Only non-planet SolarObjects present in ObjectsDB's elliptical table have a server URL;
        /// anything else returns null.
        /// </summary>
        private string UpdateGenWikiLinkForServerObject()
        {
            SolarObject obj = _iObject as SolarObject;
            if (obj == null || obj.type == SkyObjectType.Planet)
            {
                return null;
            }
            EllipticalObject eobj = ObjectsDB.GetElliptical(obj.id);
            if (eobj == null)
            {
                return null;
            }
            return eobj.descriptionURL;
        }
        /// <summary>
        /// Uses the localized "info_&lt;tag&gt;" text when it is present and non-empty, otherwise
        /// the server object's info; when the server has none, the body stays empty.
        /// </summary>
        private void UpdateGenInfo()
        {
            generalInfoBody = string.Empty;
            if (_iObject == null)
            {
                return;
            }
            string keyName = "info_" + _iObject.tag;
            string text = Localization.Localize(keyName, "info");
            if (keyName == text || text.Length == 0)
            {
                text = UpdateGenInfoForServerObject();
                if (text == null)
                {
                    return;
                }
            }
            generalInfoBody = text;
        }

        private string UpdateGenInfoForServerObject()
        {
            SolarObject obj = _iObject as SolarObject;
            if (obj == null || obj.type == SkyObjectType.Planet)
            {
                return null;
            }
            EllipticalObject eobj = ObjectsDB.GetElliptical(obj.id);
            if (eobj == null)
            {
                return null;
            }
            return eobj.info;
        }

        /// <summary>
        /// The myth text comes from "legend_&lt;tag&gt;" and an optional link from
        /// "legend_link_&lt;tag&gt;"; a missing link becomes an empty string.
        /// </summary>
        private void UpdateMyth()
        {
            mythBody = string.Empty;
            if (_iObject == null)
            {
                return;
            }
            string keyName = "legend_" + _iObject.tag;
            string text = Localization.Localize(keyName, "info");
            if (keyName == text || text.Length == 0)
            {
                return;
            }
            string keyLinkName = "legend_link_" + _iObject.tag;
            string linkText = Localization.Localize(keyLinkName, "info");
            if (keyLinkName == linkText || linkText.Length == 0)
            {
                linkText = string.Empty;
            }
            mythBody = text;
            mythLink = linkText;
        }

        /// <summary>
        /// Reads StreamingAssets/Info/Figures/figures_&lt;kind&gt;.txt, where the kind comes from
        /// GetFiguresKind. Each line of that file is a key, and the key is evaluated for the
        /// current Julian date with the sun and the navigator. Keys whose value comes back empty
        /// are dropped.
        /// </summary>
        private void UpdateFigures()
        {
            figuresBody = string.Empty;
            figuresKeys.Clear();
            figuresValues.Clear();
            if (_iObject == null)
            {
                return;
            }
            string infoTag = _iObject.GetFiguresKind();
            string keysListPath = Path.Combine(Application.streamingAssetsPath, Path.Combine("Info", Path.Combine("Figures", "figures_" + infoTag + ".txt")));
            string keysListString = Utils.LoadTextFromStreamingAssets(keysListPath);
            if (keysListString != null)
            {
                using (StringReader sr = new StringReader(keysListString))
                {
                    string line;
                    // Reading stops at the first blank line as well as at the end of the text, so
                    // keys after a blank line are never read.
                    while (!string.IsNullOrEmpty(line = sr.ReadLine()))
                    {
                        string value = _iObject.GetValueForKey(line, TimeManager.Instance.JD, Objects.sun, SkyCore.navigator);
                        if (!string.IsNullOrEmpty(value))
                        {
                            figuresKeys.Add(line);
                            figuresValues.Add(value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs even with no object and passes `_iObject` as it is; a null result from the provider
        /// leaves the list empty.
        /// </summary>
        private void UpdateInfographics()
        {
            infographicsItemsInfo.Clear();
            ICollection<InfographicsItemInfo> infographicsItems = InfographicsProvider.GetInfographicsItems(_iObject);
            if (infographicsItems != null)
            {
                infographicsItemsInfo.AddRange(infographicsItems);
            }
        }

        public bool HasImagesInInfographics
        {
            get { return infographicsItemsInfo.Any(x => x.Type == InfographicsItemType.Image); }
        }

        private void UpdateFacts()
        {
            facts.Clear();
            if (_iObject == null)
            {
                return;
            }
        }

        /// <summary>
        /// Called by the gallery provider with the media list. Availability is recomputed from the
        /// provider itself before PopulateGallery lets the UI fill the gallery.
        /// </summary>
        private void GalleryUpdated(List<string> mediaList)
        {
            UpdateAvailableItems();
            if (PopulateGallery != null)
            {
                PopulateGallery();
            }
        }

        /// <summary>
        /// Does not clear anything when there is no object; the request passes GalleryUpdated as
        /// its callback.
        /// </summary>
        private void UpdateGallery()
        {
            if (_iObject == null)
            {
                return;
            }
            string objectGalleryName = _iObject.galleryTag;
            UnityEngine.Debug.Log("objectGalleryName = " + objectGalleryName);
            infoGalleryProvider.MediaListByObjectTag(objectGalleryName, GalleryUpdated);
        }

        /// <summary>
        /// Takes "interior_&lt;tag&gt;" when that key has a non-empty localized text, otherwise
        /// leaves the body empty.
        /// </summary>
        private void UpdateInterior()
        {
            interiorBody = string.Empty;
            if (_iObject == null)
            {
                return;
            }
            string keyName = "interior_" + _iObject.tag;
            string text = Localization.Localize(keyName, "info");
            if (keyName == text || text.Length == 0)
            {
                return;
            }
            interiorBody = text;
        }

        /// <summary>
        /// The `as` cast passes null to the mission provider when `_iObject` is not a SkyObject.
        /// </summary>
        private void UpdateMissions()
        {
            objectMissions = null;
            if (_iObject == null)
            {
                return;
            }
            objectMissions = MissionDataProvider.Instance.GetMissionsForObject(_iObject as SkyObject);
        }

        private void UpdateAtlas()
        {
        }

        /// <summary>
        /// Like UpdateInfographics, this also runs with no object and leaves the list empty when
        /// the provider returns null.
        /// </summary>
        private void UpdateCalendar()
        {
            calendarEvents.Clear();
            IList<CalendarEvent> events = CalendarProvider.Instance.GetEvents(_iObject);
            if (events != null)
            {
                calendarEvents.AddRange(events);
            }
        }

        /// <summary>
        /// Precondition: the stack must be non-empty, or RemoveAt throws. InfoMode is assigned
        /// before `_iObject` changes when the stack empties, but after it changes when an entry
        /// remains. As a result, listeners receive the removed object in the first case and the
        /// restored object in the second. The return value is false only when no object is left.
        /// </summary>
        public bool RemoveInfoObject()
        {
            _iObjects.RemoveAt(_iObjects.Count - 1);
            _infoModes.RemoveAt(_infoModes.Count - 1);
            if (_iObjects.Count == 0)
            {
                UnityEngine.Debug.Log("_IObject set to NULL");
                InfoMode = null;
                _iObject = null;
                return false;
            }
            IInfoObject infoObject = _iObjects[_iObjects.Count - 1];
            UnityEngine.Debug.Log("Change infoObject to " + infoObject.Title);
            _iObject = infoObject;
            InfoMode = _infoModes[_infoModes.Count - 1];
            return true;
        }

        /// <summary>
        /// Pushes the global selection with a null mode but does not reload the cached data;
        /// UpdateData(false) refreshes the fields for the new top entry without resetting the
        /// stack.
        /// </summary>
        public void AddInfoObject()
        {
            var objectToAdd = NextInfoObject;
            UnityEngine.Debug.Log("Change infoObject to " + objectToAdd.Title);
            _iObjects.Add(objectToAdd);
            _infoModes.Add(null);
            _iObject = objectToAdd;
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Stores the full, unstripped name in the top slot so that RemoveInfoObject can later
        /// restore it; this requires a non-empty stack.
        /// </summary>
        private void OnInfoItemOpen(string infoItem)
        {
            InfoMode = infoItem;
            _infoModes[_infoModes.Count - 1] = _infoMode;
        }
        #endregion
        public void AtlasItemSelected(FeatureData item)
        {
            UnityEngine.Debug.Log(string.Concat(new object[] { item.name, " ", item.lon, " ", item.lat, " ", item.drawSize }));
        }

        /// <summary>
        /// Looks for a mission with the item's tag first, then a satellite, and stops at the first
        /// match. A locked match raises StoreSelected; an unlocked match leaves orrery mode and
        /// becomes the global selection, which in turn makes ShowInfoButton true.
        /// </summary>
        public void MissionItemSelected(MissionData item)
        {
            if (item == null)
            {
                return;
            }
            var objectsMap = Objects.Instance.map;
            if (objectsMap == null)
            {
                return;
            }
            List<SkyObject> missions;
            if (objectsMap.TryGetValue(SkyObjectType.Mission, out missions))
            {
                SkyObject mission = missions.FirstOrDefault(m => m.tag == item.Tag);
                if (mission != null)
                {
                    if (mission.IsLocked())
                    {
                        StoreSelected.Raise();
                    }
                    else
                    {
                        SkyObject currentSkyObject = _iObject as SkyObject;
                        // get time link
                        SolarObject currentSolarObject = _iObject as SolarObject;
                        // Assumes `_iObject` is a SkyObject. A SolarObject is identified by its
                        // objString; any other object by its type number, a dash and its id, so
                        // type 5 with id 12 gives "5-12".
                        string objID = (currentSolarObject != null)
                                        ? currentSolarObject.objString
                                        : ((int)currentSkyObject.type).ToString() + "-" + currentSkyObject.id;

                        // A mission with no time link to this object keeps the time shown.
                        var timeLink = item.tagLinks.FirstOrDefault(link => link.objID == objID);
                        if (timeLink != null) TimeManager.Instance.JD = timeLink.startJD;
                        InterfaceScript.Instance.SetOrreryMode(false, true);
                        SkyCore.selection.SelectedObject = mission;
                    }
                    return;
                }
            }
            List<SkyObject> satellites;
            if (objectsMap.TryGetValue(SkyObjectType.Satellite, out satellites))
            {
                SkyObject satellite = satellites.FirstOrDefault(m => m.tag == item.Tag);
                if (satellite != null)
                {
                    if (satellite.IsLocked())
                    {
                        StoreSelected.Raise();
                    }
                    else
                    {
                        // Satellites have no time link, so the time is reset to the current real
                        // time.
                        TimeManager.Instance.JD = TimeManager.Instance.NowJD;
                        InterfaceScript.Instance.SetOrreryMode(false, true);
                        SkyCore.selection.SelectedObject = satellite;
                    }
                    return;
                }
            }
        }
        
        public List<SkyObject> GetCaptionedObjects()
        {
            UnityEngine.Debug.Log("GetCaptionedObjects returns null");
            return null;
        }
    }
}
