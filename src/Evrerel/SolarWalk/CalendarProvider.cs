/*
 * Keeps the calendar's events, event types and categories in memory. Each set comes from a JSON
 * file cached under the temporary cache path, with a bundled copy in streaming assets as the
 * fallback. The three Request methods download one file each, then re-parse it into the matching
 * field. UpdateData runs all three and rebuilds events and categories once every answer is in.
 * Load order matters: events take their type from _eventTypes, and categories are kept only if a
 * loaded event matches them. Queries, search and local notifications for events in the next 30
 * days all read these in-memory lists.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Evrerel.Network;
using Evrerel.Service.Gallery;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// The constructor is public, so besides the shared Instance other instances can be built, and
    /// each one loads every file and reschedules notifications on its own.
    /// </summary>
    public class CalendarProvider
    {
        private static CalendarProvider _instance = null;

        /// <summary>
        /// Created on first access, and that access pays for the constructor's file parsing and
        /// notification rescheduling.
        /// </summary>
        public static CalendarProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CalendarProvider();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Each calendar notification carries this key in its user info, with the event ID as the
        /// value, and RemoveNotifications cancels just the notifications that carry it.
        /// </summary>
        public static string CalendarEventIDKey = "SLW2_CalendarEventID";

        /// <summary>
        /// Caches the last search: the key is the search text and the value is the events that
        /// matched it. It is set back to null whenever _events is replaced, so a later search never
        /// filters a stale list.
        /// </summary>
        private KeyValuePair<string, List<CalendarEvent>>? _lastSearchEventsResult = null;

        /// <summary>
        /// Set once in the constructor, although serverUrl is read again on every request. When
        /// true, requests use _all_docs range queries and DownloadFile.Load; otherwise they fetch
        /// plain .txt files with DownloadFile.LoadWithDate.
        /// </summary>
        private bool _loadFromCouch;

        private List<CalendarEvent> _events = new List<CalendarEvent>();
        /// <summary>
        /// Keyed by each type's own ID. Lookups build the key as "eventType_2_" plus the event's
        /// TypeID, so they only hit when the stored IDs use that form.
        /// </summary>
        private Dictionary<string, CalendarEventType> _eventTypes = new Dictionary<string, CalendarEventType>();
        /// <summary>
        /// Holds only categories that matched at least one loaded event when LoadCategories last
        /// ran.
        /// </summary>
        private List<CalendarCategory> _categories = new List<CalendarCategory>();
        // This machine's server (stubs/servers) unless the environment variable CALENDAR_SERVER_URL
        // names another; read at each request, as the provider lives as long as the program.
        private string serverUrl { get { return Environment.GetEnvironmentVariable("CALENDAR_SERVER_URL") ?? "http://localhost:8765/calendars/SolarWalk2/v6/"; } }

        /// <summary>
        /// PlayerPrefs key for a time zone name. UpdateCalendarNotifications compares it with the
        /// current standard zone name and clears it to "" when notifications are switched off.
        /// </summary>
        private string TimeZoneKey = "TimeZone";

        private ICalendarFormatter _formatter = new CalendarFormatter();

        public ICalendarFormatter Formatter
        {
            get
            {
                return _formatter;
            }
        }

        public CalendarImageProvider imageProvider = new CalendarImageProvider(GalleryProvider.Instance);
        private string _calendarDir;
        /// <summary>
        /// The directory is resolved and created on first use, then reused. Downloads write into
        /// it, and LoadCalendarJSON reads from it before falling back to LocalCalendarDir.
        /// </summary>
        private string CalendarDir
        {
            get
            {
                if (_calendarDir == null)
                {
                    _calendarDir = System.IO.Path.Combine(Application.temporaryCachePath, "Calendar");
                    if (!System.IO.Directory.Exists(_calendarDir))
                    {
                        System.IO.Directory.CreateDirectory(_calendarDir);
                    }
                }
                return _calendarDir;
            }
        }

        /// <summary>
        /// Holds the bundled copies of the calendar files, which are used when the cached copy is
        /// missing or doesn't parse.
        /// </summary>
        private string LocalCalendarDir
        {
            get
            {
                return System.IO.Path.Combine(Application.streamingAssetsPath, "calendar");
            }
        }

        /// <summary>
        /// Load order matters here. LoadEvents reads _eventTypes to set each event's TypeOfEvent,
        /// and LoadCategories reads _events, so types must come first and categories last.
        /// </summary>
        public CalendarProvider()
        {
            // This is a plain substring test on the URL, so any server URL containing "couchdb"
            // switches every request to the query form.
            _loadFromCouch = serverUrl.Contains("couchdb");

            _eventTypes = LoadEventTypes();
            _events = LoadEvents();
            _lastSearchEventsResult = null;
            _categories = LoadCategories();

            // forced is true, so notifications are rebuilt on every construction when the setting
            // is on, whatever time zone is stored.
            UpdateCalendarNotifications(States.isCalendarNotificationOn, true);
        }

        /// <summary>
        /// downloadingEvents keeps a second events download from starting while one is running.
        /// eventsDownloaded collects the callbacks of every caller that arrives in the meantime.
        /// </summary>
        bool downloadingEvents = false;
        Action<bool> eventsDownloaded;
        /// <summary>
        /// The callback is added before the busy check. If a second call arrives mid-download, it
        /// starts nothing new, but its callback still gets the first download's result.
        /// </summary>
        public void RequestEvents(Action<bool> eventsUpdated)
        {
            // In query mode the range "event_2" to "event_3" with include_docs returns rows that
            // each hold a doc. LoadEvents expects that same rows/doc shape from the plain file
            // too.
            string url = _loadFromCouch ? serverUrl + "_all_docs?start_key=\"event_2\"&end_key=\"event_3\"&include_docs=true" : serverUrl + "events.txt";
            string filePath = System.IO.Path.Combine(CalendarDir, "events.txt");

            eventsDownloaded += eventsUpdated;

            if (downloadingEvents == false)
            {
                downloadingEvents = true;

                if (_loadFromCouch)
                {
                    DownloadFile.Load(new Uri(url), filePath, delegate(DownloadFile.DownloadStatus status)
                                      {
                        bool success = false;
                        // LoadEvents always returns a list, so in this branch success is true
                        // exactly when the status is Completed.
                        if (status == DownloadFile.DownloadStatus.Completed)
                        {
                            _events = LoadEvents();
                            _lastSearchEventsResult = null;
                            success = (_events != null);
                        }
                        // Every waiting callback gets the same result. Then the list is cleared
                        // and the flag is dropped, so the next call starts a fresh download.
                        if (eventsDownloaded != null)
                        {
                            eventsDownloaded(success);
                        }
                        eventsDownloaded = null;
                        downloadingEvents = false;
                    }, false);
                }
                else
                {
                    DownloadFile.LoadWithDate(new Uri(url), filePath, delegate(DownloadFile.DownloadStatus status)
                                              {
                        // On NotModified the cached file, already loaded, stays as it is.
                        bool success = status == DownloadFile.DownloadStatus.NotModified;
                        if (status == DownloadFile.DownloadStatus.Completed)
                        {
                            _events = LoadEvents();
                            _lastSearchEventsResult = null;
                            success = (_events != null);

                            UpdateCalendarNotifications(States.isCalendarNotificationOn, true);
                        }
                        if (eventsDownloaded != null)
                        {
                            eventsDownloaded(success);
                        }
                        eventsDownloaded = null;
                        downloadingEvents = false;
                    }, false);
                }
            }
        }

        /// <summary>
        /// Keeps an event only if it has a name, a media ID and a type ID known to
        /// CalendarEventType.TypeByID. Occultations and meteor showers are dropped, and so are
        /// conjunctions involving any object whose ID starts with "1-".
        /// </summary>
        bool ShouldAddEvent(CalendarEvent ev)
        {
            if (string.IsNullOrEmpty(ev.Name))
            {
                return false;
            }

            if (string.IsNullOrEmpty(ev.MediaID))
            {
                return false;
            }

            // This checks the static CalendarEventType.TypeByID, not this instance's _eventTypes.
            // An event can pass here and still get a null TypeOfEvent in LoadEvents.
            if (!CalendarEventType.TypeByID.ContainsKey("eventType_2_" + ev.TypeID))
            {
                return false;
            }

            if (ev.IsOfType(EventType.Occultation))
            {
                return false;
            }

            if (ev.IsOfType(EventType.MeteorShower))
            {
                return false;
            }

            if (ev.IsOfType(EventType.Conjunction))
            {
                // Object IDs have the form "<type>-<id>", so this drops conjunctions with any
                // object of type number 1.
                foreach (string id in ev.ObjectIDs)
                {
                    if (id.StartsWith("1-"))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds one CalendarEvent per row doc, looks up its type and filters it with
        /// ShouldAddEvent. It returns the list sorted by start date and never returns null. If the
        /// file can't be read, the result is an empty list.
        /// </summary>
        List<CalendarEvent> LoadEvents()
        {
            var events = new List<CalendarEvent>();

            var parsedJson = LoadCalendarJSON("events.txt");
            if (parsedJson != null)
            {
                // The parsed object must contain "rows"; the Dictionary indexer throws
                // KeyNotFoundException if it doesn't.
                var parsedRows = parsedJson["rows"] as List<object>;
                if (parsedRows != null)
                {
                    foreach (IDictionary row in parsedRows)
                    {
                        var doc = row["doc"] as IDictionary;
                        if (doc != null)
                        {
                            var ev = new CalendarEvent(doc);
                            ev.TypeOfEvent = _eventTypes.GetOrElse("eventType_2_" + ev.TypeID, null);
                            if (ShouldAddEvent(ev))
                            {
                                events.Add(ev);
                            }
                        }
                    }
                }
            }

            // sort by date
            events.Sort(delegate(CalendarEvent x, CalendarEvent y)
            {
                // Every kept event needs a StartDate, because .Value on a missing one throws
                // InvalidOperationException. FindIndex and AddNotifications both depend on this
                // ascending order.
                return x.StartDate.Value.CompareTo(y.StartDate.Value);
            });

            // Records how many events are new, but only when a list was already loaded and the new
            // one is longer. For example, 120 loaded before and 125 now stores "5" with today's
            // date. On the constructor's first load _events is still empty, so nothing is
            // recorded.
            if (_events.Count != 0 && events.Count > _events.Count)
            {
                var newEvents = events.Count - _events.Count;

                // ToShortDateString follows the current culture, so the stored date text changes
                // with the device's locale.
                PlayerPrefs.SetString("CalendarDate",System.DateTime.Now.ToShortDateString());
                PlayerPrefs.SetString("CalendarCount", newEvents.ToString());
            }

            return events;
        }

        /// <summary>
        /// These work like the events download flag and callback list, but for the event types
        /// file.
        /// </summary>
        bool downloadingEventTypes = false;
        Action<bool> eventTypesDownloaded;
        public void RequestEventTypes(Action<bool> eventTypesUpdated)
        {
            // Query mode asks for docs between the keys "eventType_2" and "eventType_3".
            string url = _loadFromCouch ? serverUrl + "_all_docs?start_key=\"eventType_2\"&end_key=\"eventType_3\"&include_docs=true" : serverUrl + "eventTypes.txt";
            string filePath = System.IO.Path.Combine(CalendarDir, "eventTypes.txt");

            eventTypesDownloaded += eventTypesUpdated;

            if (downloadingEventTypes == false)
            {
                downloadingEventTypes = true;

                if (_loadFromCouch)
                {
                    DownloadFile.Load(new Uri(url), filePath, delegate(DownloadFile.DownloadStatus status)
                                      {
                        bool success = false;
                        if (status == DownloadFile.DownloadStatus.Completed)
                        {
                            // Events already loaded keep the TypeOfEvent objects taken from the
                            // old dictionary until LoadEvents runs again, as UpdateData does at
                            // the end.
                            _eventTypes = LoadEventTypes();
                            success = (_eventTypes != null);
                        }
                        if (eventTypesDownloaded != null)
                        {
                            eventTypesDownloaded(success);
                        }
                        eventTypesDownloaded = null;
                        downloadingEventTypes = false;
                    }, false);
                }
                else
                {
                    DownloadFile.LoadWithDate(new Uri(url), filePath, delegate(DownloadFile.DownloadStatus status)
                                              {
                        // NotModified counts as success, because the cached file is already the
                        // current one.
                        bool success = status == DownloadFile.DownloadStatus.NotModified;
                        if (status == DownloadFile.DownloadStatus.Completed)
                        {
                            _eventTypes = LoadEventTypes();
                            success = (_eventTypes != null);
                        }
                        if (eventTypesDownloaded != null)
                        {
                            eventTypesDownloaded(success);
                        }
                        eventTypesDownloaded = null;
                        downloadingEventTypes = false;
                    }, false);
                }
            }
        }

        /// <summary>
        /// Returns the cached copy when it is non-empty and parses to a JSON object; otherwise it
        /// parses the bundled copy. The result is null when neither yields an object, and every
        /// Load method treats that as an empty set.
        /// </summary>
        Dictionary<string, object> LoadCalendarJSON(string filename)
        {
            string cachedCalendarPath = System.IO.Path.Combine(CalendarDir, filename);
            string JSON = Utils.LoadTextFromStreamingAssets(cachedCalendarPath);

            Dictionary<string, object> parsedJson = null;
            if (!string.IsNullOrEmpty(JSON))
            {
                parsedJson = JsonDeserialize(JSON) as Dictionary<string, object>;
                if (parsedJson != null)
                    return parsedJson;
            }

            // This runs both when the cached text is empty and when it parses to something other
            // than an object.
            JSON = Utils.LoadTextFromStreamingAssets(System.IO.Path.Combine(LocalCalendarDir, filename));
            parsedJson = JsonDeserialize(JSON) as Dictionary<string, object>;
            return parsedJson;
        }

        /// <summary>
        /// Maps each type's ID to its type. Dictionary.Add throws ArgumentException on a repeated
        /// ID, so a file with two docs sharing an ID makes this method throw.
        /// </summary>
        Dictionary<string, CalendarEventType> LoadEventTypes()
        {
            var types = new Dictionary<string, CalendarEventType>();

            var parsedJson = LoadCalendarJSON("eventTypes.txt");
            if (parsedJson != null)
            {
                var parsedRows = parsedJson["rows"] as List<object>;
                if (parsedRows != null)
                {
                    foreach (IDictionary row in parsedRows)
                    {
                        var doc = row["doc"] as IDictionary;
                        if (doc != null)
                        {
                            var type = new CalendarEventType(doc);
                            types.Add(type.ID, type);
                        }
                    }
                }
            }

            return types;
        }

        /// <summary>
        /// These work like the events download flag and callback list, but for the categories file.
        /// </summary>
        bool downloadingCategories = false;
        Action<bool> categoriesDownloaded;
        public void RequestCategories(Action<bool> categoriesUpdated)
        {
            // Query mode asks for docs between the keys "category_2" and "category_3".
            string url = _loadFromCouch ? serverUrl + "_all_docs?start_key=\"category_2\"&end_key=\"category_3\"&include_docs=true" : serverUrl + "categories.txt";
            string filePath = System.IO.Path.Combine(CalendarDir, "categories.txt");

            categoriesDownloaded += categoriesUpdated;

            if (downloadingCategories == false)
            {
                downloadingCategories = true;

                if (_loadFromCouch)
                {
                    DownloadFile.Load(new Uri(url), filePath, delegate(DownloadFile.DownloadStatus status)
                                      {
                        bool success = false;
                        if (status == DownloadFile.DownloadStatus.Completed)
                        {
                            // This filters against the _events in memory at this moment. When
                            // events and categories refresh together, UpdateData rebuilds
                            // categories again after all three files are in.
                            _categories = LoadCategories();
                            success = (_categories != null);
                        }
                        if (categoriesDownloaded != null)
                        {
                            categoriesDownloaded(success);
                        }
                        categoriesDownloaded = null;
                        downloadingCategories = false;
                    }, false);
                }
                else
                {
                    DownloadFile.LoadWithDate(new Uri(url), filePath, delegate(DownloadFile.DownloadStatus status)
                                              {
                        bool success = status == DownloadFile.DownloadStatus.NotModified;
                        if (status == DownloadFile.DownloadStatus.Completed)
                        {
                            _categories = LoadCategories();
                            success = (_categories != null);
                        }
                        if (categoriesDownloaded != null)
                        {
                            categoriesDownloaded(success);
                        }
                        categoriesDownloaded = null;
                        downloadingCategories = false;
                    }, false);
                }
            }
        }

        /// <summary>
        /// Accepts every category. All of the real filtering happens in LoadCategories before this
        /// is called.
        /// </summary>
        bool ShouldAddCategory(CalendarCategory category)
        {
            return true;
        }

        /// <summary>
        /// Drops categories that no loaded event would match. A type category needs its type in
        /// _eventTypes and an event whose type matches it. An object category needs its object ID
        /// used by some event. Categories of other kinds pass through.
        /// </summary>
        List<CalendarCategory> LoadCategories()
        {
            var categories = new List<CalendarCategory>();

            if (_events == null)
                return categories;

            var parsedJson = LoadCalendarJSON("categories.txt");
            if (parsedJson != null)
            {
                var parsedRows = parsedJson["rows"] as List<object>;
                if (parsedRows != null)
                {
                    // The distinct type IDs and object IDs are gathered once, so each category is
                    // checked against these sets rather than the full event list.
                    var objectIDSet = new HashSet<string>();
                    var typeIDSet = new HashSet<string>();
                    foreach (CalendarEvent ev in _events)
                    {
                        typeIDSet.Add(ev.TypeID);
                        foreach (string objectID in ev.ObjectIDs)
                        {
                            objectIDSet.Add(objectID);
                        }
                    }

                    foreach (IDictionary row in parsedRows)
                    {
                        var doc = row["doc"] as IDictionary;
                        if (doc == null)
                        {
                            continue;
                        }

                        // Create returns null for docs it doesn't turn into a category, and those
                        // are skipped.
                        var category = CalendarCategory.Create(doc);
                        if(category == null)
                        {
                            continue;
                        }

                        var typeCategory = category as CalendarCategoryByType;
                        if (typeCategory != null)
                        {
                            // A category naming a type missing from _eventTypes matches no event.
                            typeCategory.eventType = _eventTypes.GetOrElse("eventType_2_" + (category as CalendarCategoryByType).EventTypeID, null);
                            bool found = false;
                            foreach (string typeID in typeIDSet)
                            {
                                // If eventType is null, this test never passes, found stays false,
                                // and the category is dropped.
                                if (typeCategory.eventType != null && CalendarEvent.EventTypeMatchesCategoryType(typeID, typeCategory.eventType.ID))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                category = null;
                            }
                        }

                        var objectCategory = category as CalendarCategoryByObject;
                        if (objectCategory != null)
                        {
                            if (!objectIDSet.Contains(objectCategory.ObjectID))
                            {
                                category = null;
                            }
                        }

                        if (category != null && ShouldAddCategory(category))
                        {
                            categories.Add(category);
                        }
                    }
                }
            }

            // Object categories come before type categories, and within each kind they are ordered
            // by name. For example, object "Mars", type "Eclipses" and object "Jupiter" sort as
            // Jupiter, Mars, Eclipses.
            categories.Sort(delegate(CalendarCategory x, CalendarCategory y)
            {
                if (x is CalendarCategoryByType && y is CalendarCategoryByObject)
                {
                    return 1;
                }
                if (x is CalendarCategoryByObject && y is CalendarCategoryByType)
                {
                    return -1;
                }
                return x.Name.CompareTo(y.Name);
            });

            return categories;
        }

        /// <summary>
        /// Returns MiniJSON's result, or null after logging when it throws, so callers only need to
        /// check for null.
        /// </summary>
        static object JsonDeserialize(string json)
        {
            try
            {
                var result = MiniJSON.Json.Deserialize(json);

                return result;
            }
            catch (Exception x)
            {
                Debug.LogError("CalendarProvider.JsonDeserialize: error: " + x.Message + " " + x.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Reset to false when UpdateData starts, then set to true only if any of its three
        /// downloads failed.
        /// </summary>
        public bool FailedToUpdateData { get; private set; }

        /// <summary>
        /// Returns the index of the first case-insensitive, culture-invariant match, or -1 for no
        /// match or a null string.
        /// </summary>
        static int MatchRegex(string str, string regex)
        {
            if (str == null)
                return -1;
            var m = System.Text.RegularExpressions.Regex.Match(str, regex,
                                                               System.Text.RegularExpressions.RegexOptions.IgnoreCase |
                                                               System.Text.RegularExpressions.RegexOptions.CultureInvariant);
            return m.Success ? m.Index : -1;
        }

        /// <summary>
        /// Parses an ID such as "3-42" into type number 3 and id 42, then returns the first object
        /// with id 42 in Objects.Instance.map for that type. It returns null on a malformed ID, a
        /// type out of range, or a missing type list or object.
        /// </summary>
        public static SkyObject GetSkyObjectByObjectId(string objId)
        {
            if (objId == null)
            {
                return null;
            }

            // Empty pieces are discarded, so "3--42" parses the same as "3-42".
            var parts = objId.Split(new char[]
                                    {'-'}, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                return null;
            }

            var typeNumber = -1;
            var idNumber = -1;
            // The type number must lie from 0 up to one less than the number of SkyObjectType
            // values.
            if (!int.TryParse(parts[0], out typeNumber) || typeNumber < 0 || typeNumber >= SKY_OBJECT_TYPES_COUNT)
            {
                return null;
            }

            if (!int.TryParse(parts[1], out idNumber))
            {
                return null;
            }

            var objType = (SkyObjectType)typeNumber;
            var objsForType = Objects.Instance.map;
            if (objsForType == null)
            {
                return null;
            }
            List<SkyObject> objectList = null;
            if (!objsForType.TryGetValue(objType, out objectList))
            {
                return null;
            }
            return objectList.FirstOrDefault(obj => obj.id == idNumber);
        }

        /// <summary>
        /// The read-only view wraps the list as it is now. A later reload assigns a new list to
        /// _events, so an older view keeps showing the old events.
        /// </summary>
        public IList<CalendarEvent> GetEvents()
        {
            return _events.AsReadOnly();
        }

        /// <summary>
        /// Returns events in _events order, which is by start date. Type categories match on
        /// ev.IsOfType with the category's type ID, and object categories match on HasObjectID. A
        /// category of neither kind yields an empty list. Type categories from GetCategories always
        /// have eventType set, because LoadCategories drops those without one.
        /// </summary>
        public IList<CalendarEvent> GetEvents(CalendarCategory category)
        {
            var items = new List<CalendarEvent>();

            var eventTypeCategory = category as CalendarCategoryByType;
            if (eventTypeCategory != null)
            {
                foreach (CalendarEvent ev in _events)
                {
                    if (ev.IsOfType(eventTypeCategory.eventType.ID))
                    {
                        items.Add(ev);
                    }
                }
            }

            var eventObjectCategory = category as CalendarCategoryByObject;
            if (eventObjectCategory != null)
            {
                foreach (CalendarEvent ev in _events)
                {
                    if (ev.HasObjectID(eventObjectCategory.ObjectID))
                    {
                        items.Add(ev);
                    }
                }
            }

            return items.AsReadOnly();
        }

        /// <summary>
        /// Matches each event's formatted name, then its type name, then the titles of its
        /// resolvable sky objects. A null search returns null. When the new text extends the
        /// previous one, only the previous hits are searched: after "ma", a search for "mar"
        /// filters the "ma" results. This works because any word-start match for "mar" is also one
        /// for "ma".
        /// </summary>
        public IList<CalendarEvent> GetEvents(string searchString)
        {
            if (searchString == null)
                return null;

            var events = _events;
            if (_lastSearchEventsResult != null)
            {
                if (searchString.StartsWith(_lastSearchEventsResult.Value.Key))
                {
                    events = _lastSearchEventsResult.Value.Value;
                }
            }

            // The search text must match at the start of a word. For example "mar" matches "Mars"
            // and "Red Mars" but not "Omar".
            string regex = @"(\s|^)" + System.Text.RegularExpressions.Regex.Escape(searchString);

            // The checks stop at the first field that matches. Object IDs that don't resolve to a
            // sky object are skipped.
            var items = events.Where(delegate(CalendarEvent e)
                                     {
                string str = null;

                str = Formatter.FormatName(e);
                if (MatchRegex(str, regex) >= 0)
                {
                    return true;
                }

                str = e.TypeOfEvent != null ? e.TypeOfEvent.Name : null;
                if (MatchRegex(str, regex) >= 0)
                {
                    return true;
                }

                var objIDs = e.ObjectIDs;
                if (objIDs != null)
                {
                    foreach (string objId in objIDs)
                    {
                        var obj = GetSkyObjectByObjectId(objId);
                        if (obj != null)
                        {
                            str = obj.Title;
                            if (MatchRegex(str, regex) >= 0)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            });
            // ToList runs the lazy Where once, so the cache holds a fixed result for the next
            // search to narrow.
            _lastSearchEventsResult = new KeyValuePair<string, List<CalendarEvent>>(searchString, items.ToList());
            return _lastSearchEventsResult.Value.Value.AsReadOnly();
        }

        /// <summary>
        /// Null when obj is not a SkyObject (or null). The ID is built in the same
        /// "&lt;type&gt;-&lt;id&gt;" form used by events.
        /// </summary>
        public IList<CalendarEvent> GetEvents(IInfoObject obj)
        {
            var so = obj as SkyObject;
            if (so == null)
                return null;
            // For example, type 3 with id 42 gives "3-42"; the leading string.Empty makes the +
            // operations string concatenation.
            var objId = string.Empty + (int)so.type + "-" + so.id;

            var items = new List<CalendarEvent>();

            foreach (CalendarEvent ev in _events)
            {
                if (ev.HasObjectID(objId))
                {
                    items.Add(ev);
                }
            }

            return items.AsReadOnly();
        }

        public IList<CalendarCategory> GetCategories()
        {
            return _categories.AsReadOnly();
        }

        public delegate void ShowEventDelegate(CalendarEvent e);

        /// <summary>
        /// This is a plain delegate field, so assigning it replaces any earlier handler.
        /// </summary>
        public ShowEventDelegate OnShowEvent;

        /// <summary>
        /// Does nothing, including the analytics log, when no handler is set.
        /// </summary>
        public void ShowEvent(CalendarEvent e)
        {
            if (OnShowEvent != null)
            {
                Analytics.LogEvent("Calendar", "Show Event", e.Name, false);
                OnShowEvent(e);
            }
        }

        /// <summary>
        /// Only type categories hide event icons; object categories and any other kind show them.
        /// </summary>
        public bool AreCategoryEventIconsHidden(CalendarCategory c)
        {
            return c is CalendarCategoryByType;
        }

        /// <summary>
        /// The button is hidden when the event has no selected object, when it is a new-photo
        /// release, or when LockObjectManager reports the object as unavailable.
        /// </summary>
        public bool IsViewEventButtonHidden(CalendarEvent ev)
        {
            var objUnlocked = (ev.SelectedObject != null) && LockObjectManager.IsObjectAvailable(ev.SelectedObject);
            return ev.SelectedObject == null || ev.IsOfType(EventType.NewPhotoReleased) || !objUnlocked;
        }

        public void UpdateTimePicker(TimePickView timePickView)
        {
            timePickView.timePicker.Time = new TimeStruct(Evrerel.Sky.TimeManager.Instance.JD);
        }

        public void ShowCurrentTime()
        {
            Evrerel.Sky.TimeManager.Instance.NowMode = true;
        }

        public event Action StoreSelected;

        /// <summary>
        /// For a grayed-out event, raises StoreSelected instead and returns false so the details
        /// are not shown; any other event returns true.
        /// </summary>
        public bool EventDetailsWillBePresented(CalendarEvent ev)
        {
            if (Formatter.IsGrayedOut(ev))
            {
                if (StoreSelected != null)
                {
                    StoreSelected.Raise();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the real current time, while FindSolarWalkNowIndex uses the app's own time from
        /// TimeManager.
        /// </summary>
        public int FindTodayIndex(IList<CalendarEvent> events)
        {
            double now = TimeUtils.GetNowJD();
            return FindIndex(now, events);
        }

        public int FindSolarWalkNowIndex(IList<CalendarEvent> events)
        {
            double sw_now = Evrerel.Sky.TimeManager.Instance.JD;
            return FindIndex(sw_now, events);
        }

        /// <summary>
        /// Returns the index of the first event starting at or after jd, so the list must be sorted
        /// by start date. With starts 10, 20 and 30, jd 15 gives 1 and jd 35 gives 3 (the count). A
        /// null list gives 0, and an event with no StartDate never matches.
        /// </summary>
        int FindIndex(double jd, IList<CalendarEvent> events)
        {
            if (events == null)
            {
                return 0;
            }

            for (int i = 0; i < events.Count; i++)
            {
                if (events[i].StartDate >= jd)
                {
                    return i;
                }
            }

            return events.Count;
        }

        /// <summary>
        /// Raises DataRequested right away, then queues the three downloads with Dispatcher.Add.
        /// Completion runs once, after all three have answered.
        /// </summary>
        public void UpdateData(Action<bool> completion)
        {
            FailedToUpdateData = false;
            OnDataRequested();

            Dispatcher.Add(delegate
                           {
                // A null here means that file has not answered yet; finalHandler waits until all
                // three hold a value.
                bool? eventsAreOk = null;
                bool? eventTypesAreOk = null;
                bool? categoriesAreOk = null;

                Action finalHandler = () =>
                {
                    if (!eventsAreOk.HasValue || !eventTypesAreOk.HasValue || !categoriesAreOk.HasValue)
                    {
                        return;
                    }

                    // The answers come in any order, so the events and categories are rebuilt
                    // from the files in the constructor's order once all three are in.
                    _events = LoadEvents();
                    _lastSearchEventsResult = null;
                    _categories = LoadCategories();

                    // For example, if types and categories succeed but events fail, the result is
                    // false and FailedToUpdateData becomes true.
                    bool success = eventsAreOk.Value && eventTypesAreOk.Value && categoriesAreOk.Value;

                    FailedToUpdateData = !success;
                    OnDataRequestFinished(success);

                    if (completion != null)
                    {
                        completion(success);
                    }
                };

                // Each Request method also reloads its own field when it gets an answer, so each
                // file is parsed again here in finalHandler.
                RequestEvents(delegate(bool success)
                              {
                    eventsAreOk = success;
                    finalHandler();
                });

                RequestEventTypes(delegate(bool success)
                                  {
                    eventTypesAreOk = success;
                    finalHandler();
                });

                RequestCategories(delegate(bool success)
                                  {
                    categoriesAreOk = success;
                    finalHandler();
                });
            });
        }

        public event EventHandler<CalendarDataRequestFinishedEventArgs> DataRequestFinished;

        protected void OnDataRequestFinished(bool success)
        {
            if (DataRequestFinished != null)
            {
                DataRequestFinished(this, new CalendarDataRequestFinishedEventArgs(success));
            }
        }

        public event EventHandler<EventArgs> DataRequested;

        protected void OnDataRequested()
        {
            if (DataRequested != null)
            {
                DataRequested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Has an empty body, so calling it does nothing.
        /// </summary>
        public void PrintNotifications()
        {
        }

        /// <summary>
        /// When on and not forced, returns early if the stored zone name equals the current
        /// standard zone name. Otherwise it cancels every calendar notification and schedules new
        /// ones. When off, it clears the stored name and only cancels.
        /// </summary>
        public void UpdateCalendarNotifications(bool on, bool forced = false)
        {
            string currentZone = System.TimeZone.CurrentTimeZone.StandardName;

            if (on)
            {
                string storedZone = PlayerPrefs.GetString(TimeZoneKey, "");

                //on == true. So. if zone exist and forced = false, do nothing 
                if ((currentZone == storedZone) && !forced)
                    return;

                RemoveNotifications();
                AddNotifications();
            }
            else
            {
                PlayerPrefs.SetString(TimeZoneKey, "");
                RemoveNotifications();
            }
        }

        void AddNotifications()
        {
            /*
             * "Each time app comes to Foreground, calendar notifications should be enabled, but only for next 30 days."
             */
            try
            {
                double nowJD = Evrerel.Sky.TimeManager.Instance.NowJD;
                double dayfraction = 1.0 / 24.0 * 10; // 10:00 AM
                double lastJD = TimeUtils.StartOfDay(nowJD - dayfraction) + dayfraction; // Do not add more than one notification within the day. 10:00 AM previous day

                // Sorted order lets the loop stop at the first event more than 30 days past now.
                // Events at or before lastJD are skipped.
                foreach (CalendarEvent ev in _events)
                {
                    double evJD = ev.StartDate.Value;

                    if (evJD - nowJD > 30)
                    {
                        break;
                    }

                    if (evJD > lastJD)
                    {
                        //Notify at 10 am in the day of the event
                        double alertJD =
                            TimeUtils.StartOfDay(evJD - dayfraction) + dayfraction; // 10:00 AM the day of the event
                        double daysDif = (alertJD - lastJD);

                        // Two events that map to the same mark give a difference of 0, so only the
                        // first event of that day is announced. Each alert must come more than
                        // half a day after the last one.
                        if (daysDif > 0.5)
                        {
                            string title = "Solar Walk 2";

                            var notification = new NotificationScript.LocalNotification(TimeUtils.JDToUTC(alertJD),
                                AlertBody(ev), title, new Dictionary<string, string> {{CalendarEventIDKey, ev.EventID}});
                            Singleton<NotificationScript>.Instance.ScheduleLocalNotifications(new List<NotificationScript.LocalNotification>{notification});

                            // Advancing lastJD here is what stops a second alert from being
                            // scheduled on the same day.
                            lastJD = alertJD;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Debug.Log("StoreManager.UpdateNotifications: exception: " + x.Message + "\n" + x.StackTrace);
            }
        }

        /// <summary>
        /// Schedules four notifications 0.001388... of a day ahead, about two minutes: two at that
        /// time and two shifted by the local zone offset in days. Their user-info keys are not
        /// CalendarEventIDKey, so RemoveNotifications leaves them in place.
        /// </summary>
        public void SetTestNotification()
        {
            double nowJD = Evrerel.Sky.TimeManager.Instance.NowJD;
            double alertJD = nowJD + 0.001388888888888889;
            double timeZoneOffset = TimeUtils.LocalZoneHour(alertJD) / 24.0;

            Debug.LogWarning("Set test notification nowJD = " + nowJD + ", now date1 = " + TimeUtils.JDToUTC(nowJD) +
                             ", now date2 = " + TimeUtils.UtcTime(nowJD) + ", TimeZone = " +
                             System.TimeZone.CurrentTimeZone.StandardName);
            Debug.LogWarning("Set test notification at JD = " + alertJD + ", fire date1 = " + TimeUtils.JDToUTC(alertJD) +
                             ", fire date2 = " + TimeUtils.UtcTime(alertJD) + ", TimeZone = " +
                             System.TimeZone.CurrentTimeZone.StandardName);

            var notification1 = new NotificationScript.LocalNotification(TimeUtils.JDToUTC(alertJD), "test1", "Title",
                new Dictionary<string, string> {{"testid-1", "testid-1"}});
            Singleton<NotificationScript>.Instance.ScheduleLocalNotifications(new List<NotificationScript.LocalNotification>{notification1});

            var notification2 = new NotificationScript.LocalNotification(TimeUtils.JDToUTC(alertJD + timeZoneOffset), "test2", "Title",
                new Dictionary<string, string> {{"testid-2", "testid-2"}});
            Singleton<NotificationScript>.Instance.ScheduleLocalNotifications(new List<NotificationScript.LocalNotification>{notification2});

            var notification3 = new NotificationScript.LocalNotification(TimeUtils.JDToUTC(alertJD), "test3", "Title",
                new Dictionary<string, string> {{"testid-3", "testid-3"}});
            Singleton<NotificationScript>.Instance.ScheduleLocalNotifications(new List<NotificationScript.LocalNotification>{notification3});

            var notification4 = new NotificationScript.LocalNotification(TimeUtils.JDToUTC(alertJD + timeZoneOffset), "test4", "Title",
                new Dictionary<string, string> {{"testid-4", "testid-4"}});
            Singleton<NotificationScript>.Instance.ScheduleLocalNotifications(new List<NotificationScript.LocalNotification>{notification4});
        }

        /// <summary>
        /// Picks the alert text by testing event types in order, and the first match wins. The
        /// %object% placeholder gets the selected object's title, or an empty string when there is
        /// none.
        /// </summary>
        string AlertBody(CalendarEvent ev)
        {
            string title = ev.SelectedObject != null ? ev.SelectedObject.Title : string.Empty;

            if (ev.IsOfType(EventType.Anniversary) || ev.IsOfType(EventType.AstronautBirthday) ||
                ev.IsOfType(EventType.AstronomerBirthday) || ev.IsOfType(EventType.InternationalAstronomyHolidays))
                return ev.Name;

            if (ev.IsOfType(EventType.Equinox))
            {
                return Localization.Localize("event_push_alert_Equinox", "events");
            }

            if (ev.IsOfType(EventType.MoonAtPerigee))
            {
                return Localization.Localize("event_push_alert_Perigee", "events");
            }

            if (ev.IsOfType(EventType.MoonAtApogee))
            {
                return Localization.Localize("event_push_alert_Apogee", "events");
            }

            if (ev.IsOfType(EventType.Occultation))
            {
                return Localization.Localize("event_push_alert_Occultation", "events")
                    .Replace("%object%", title);
            }

            if (ev.IsOfType(EventType.Opposition))
            {
                return Localization.Localize("event_push_alert_Opposition", "events")
                    .Replace("%object%", title);
            }

            if (ev.IsOfType(EventType.ClosestApproach))
            {
                return Localization.Localize("event_push_alert_ClosestApproach", "events")
                    .Replace("%object%", title);
            }

            if (ev.IsOfType(EventType.Elongation))
            {
                return Localization.Localize("event_push_alert_Elongation", "events")
                    .Replace("%object%", title);
            }

            if (ev.IsOfType(EventType.Perihelion))
            {
                return Localization.Localize("event_push_alert_Perihelion", "events")
                    .Replace("%object%", title);
            }

            if (ev.IsOfType(EventType.NewMoon))
            {
                return Localization.Localize("event_push_alert_Default0", "events")
                    .Replace("%event%", Localization.Localize("NewMoon"));
            }

            if (ev.IsOfType(EventType.FirstQuarterMoon))
            {
                return Localization.Localize("event_push_alert_Default0", "events")
                    .Replace("%event%", Localization.Localize("MoonFirstQuarter"));
            }

            if (ev.IsOfType(EventType.FullMoon))
            {
                return Localization.Localize("event_push_alert_Default0", "events")
                    .Replace("%event%", Localization.Localize("FullMoon"));
            }

            if (ev.IsOfType(EventType.LastQuarterMoon))
            {
                return Localization.Localize("event_push_alert_Default0", "events")
                    .Replace("%event%", Localization.Localize("MoonLastQuarter"));
            }

            if (ev.IsOfType(EventType.Conjunction))
            {
                string alert = string.Empty;
                // The three-object template applies only to exactly three IDs; any other count
                // uses the general conjunction text.
                if (ev.ObjectIDs.Count == 3)
                {
                    alert = Localization.Localize("event_push_alert_Conjunction3", "events");
                }
                else
                {
                    alert = Localization.Localize("event_push_alert_Conjunction", "events");
                }

                // Placeholders are numbered by resolved objects only. If the second of three IDs
                // doesn't resolve, the first and third titles fill %object1% and %object2%.
                int i = 1;
                foreach (string id in ev.ObjectIDs)
                {
                    var obj = GetSkyObjectByObjectId(id);
                    if (obj != null)
                    {
                        alert = alert.Replace("%object" + i + "%", obj.Title);
                        i++;
                    }
                }
                return alert;
            }

            if (ev.IsOfType(EventType.Solstice))
            {
                var startDate = ev.StartDate;
                // A solstice with no StartDate falls through to the later checks and ends up with
                // the default text. Month 6 picks the June text, and any other month picks
                // December.
                if (startDate.HasValue)
                {
                    if (new TimeStruct(startDate.Value).Month == 6)
                        return Localization.Localize("event_push_alert_SolsticeJune", "events");
                    else
                        return Localization.Localize("event_push_alert_SolsticeDecember", "events");
                }
            }

            if (ev.IsOfType(EventType.LunarEclipse))
            {
                return Localization.Localize("event_push_alert_Default0", "events")
                    .Replace("%event%", Localization.Localize("LunarEclipse"));
            }

            if (ev.IsOfType(EventType.SolarEclipse) || ev.IsOfType(EventType.AnnularSolarEclipse) ||
                ev.IsOfType(EventType.TotalSolarEclipse) || ev.IsOfType(EventType.HybridSolarEclipse))
            {
                return Localization.Localize("event_push_alert_Default0", "events")
                    .Replace("%event%", Localization.Localize("SolarEclipse"));
            }

            // UnityEngine.Random.Range with int arguments excludes the upper bound. It always
            // returns 1 here, so variantIndex is 0 and the key is event_push_alert_Default0.
            int variantIndex = UnityEngine.Random.Range(1, 2) - 1;
            return Localization.Localize("event_push_alert_Default" + variantIndex, "events")
                .Replace("%event%", ev.Name);
        }

        /// <summary>
        /// Collects every scheduled notification whose user info holds CalendarEventIDKey and
        /// cancels them in a single call. Notifications with no user info or with other keys are
        /// left alone. Exceptions are logged and not rethrown.
        /// </summary>
        void RemoveNotifications()
        {
            try
            {
                var slw2Notifications = new List<NotificationScript.LocalNotification>();

                var allNotifications = Singleton<NotificationScript>.Instance.ScheduledLocalNotifications;
                foreach (NotificationScript.LocalNotification notification in allNotifications)
                {
                    if (notification.UserInfo == null)
                    {
                        continue;
                    }

                    if (notification.UserInfo.ContainsKey(CalendarEventIDKey))
                    {
                        slw2Notifications.Add(notification);
                        continue;
                    }
                }

                if (slw2Notifications.Count > 0)
                {
                    Singleton<NotificationScript>.Instance.CancelLocalNotifications(slw2Notifications);
                    NativeLog.Log("RemoveNotification Done");
                }
            }
            catch (Exception x)
            {
                Debug.Log("CalendarProvider.RemoveNotifications: exception: " + x.Message + "\n" + x.StackTrace);
            }
        }

        /// <summary>
        /// The exclusive upper bound that GetSkyObjectByObjectId checks an ID's type number
        /// against.
        /// </summary>
        private static readonly int SKY_OBJECT_TYPES_COUNT = Enum.GetValues(typeof(SkyObjectType)).Length;
    }
}
