/*
 * Runs the calendar screen that holds three lists: all events, event categories and search
 * results, with a tab bar choosing between the first two. Init wires the tab bar, the search
 * field, the back button and the list click handlers, and both UpdateView and UpdateData call it
 * before doing anything else. UpdateView decides which list is visible (any search text wins over
 * the selected tab), and UpdateData asks the Provider for the matching events or categories and
 * fills the lists. Taps on events open the event view, and taps on categories open the category
 * view on its info or events tab.
 */
using Evrerel.Interface;
using Evrerel.Sky;
using System;
using UnityEngine;
using System.Linq;

namespace Evrerel.SolarWalk
{
    public class CalendarEventsCategoriesView : CalendarSubview
    {
        [SerializeField] private TabControl _eventsCategoriesTabControl;
        [SerializeField] private Control _eventsCategoriesTabSafeZoneControl;
        [SerializeField] private CalendarGeneralEventList _eventList;
        [SerializeField] private CalendarCategoryList _categoryList;
        [SerializeField] private CalendarEventList _searchList;
        [SerializeField] private Evrerel.Interface.NavigationBar _searchBar;
        private EditText _searchText;
        private Button _backButton;

        public event System.Action< Action > NowSelected; 

        private void Start()
        {
            // When a safe-zone control is assigned, every tab element is moved under it so the
            // tabs are laid out inside that area.
            if (this._eventsCategoriesTabSafeZoneControl != null)
            {
                foreach (var tabEl in this._eventsCategoriesTabControl.elements)
                {
                    tabEl.Value.transform.parent = this._eventsCategoriesTabSafeZoneControl.transform;
                }
            }
        }

        private void OnDestroy()
        {
            // Detaches the list handlers that Init attached, including the shared event handlers
            // on the search list.
            this._eventList.ItemClicked -= this.EventList_ItemClicked;
            this._eventList.ItemInfoClicked -= this.EventList_ItemInfoClicked;
            this._categoryList.ItemClicked -= this.CategoryList_ItemClicked;
            this._categoryList.ItemDetailClicked -= this.CategoryList_ItemDetailClicked;
            this._searchList.ItemClicked -= this.EventList_ItemClicked;
            this._searchList.ItemInfoClicked -= this.EventList_ItemInfoClicked;
        }

        public override void OnLayout()
        {
            base.OnLayout();
            
            if (this._eventsCategoriesTabSafeZoneControl != null)
            {
                // The tab bar's height becomes the safe zone's height plus its lower border
                // offset, e.g. 44 + 20 = 64, so the bar covers the whole safe area.
                this._eventsCategoriesTabControl.DesignSize.y = this._eventsCategoriesTabSafeZoneControl.DesignSize.y + this._eventsCategoriesTabSafeZoneControl.BorderMin.y;
            }
        }
        
        protected override bool Init()
        {
            // Everything below depends on base.Init returning true; a false result makes callers
            // skip nothing else, since UpdateView and UpdateData ignore the return value.
            if (!base.Init())
                return false;

            var panel = this.CalendarView.ListClippingPanel;

            // Each list keeps a clipping panel it already has and otherwise shares the calendar
            // view's list clipping panel, which UpdateView later resizes for whichever list is
            // visible.
            if (this._eventList.clippingPanel == null)
                this._eventList.clippingPanel = panel;
            
            if (this._categoryList.clippingPanel == null)
                this._categoryList.clippingPanel = panel;

            if (this._searchList.clippingPanel == null)
                this._searchList.clippingPanel = panel;

            // Only the events list starts visible; UpdateView switches lists later.
            this._categoryList.SetActive(false);
            this._searchList.SetActive(false);


            // Every child with a CheckBox becomes a tab, and the one named "Events" starts
            // selected; UpdateView tells pages apart by these same names, "Events" and
            // "Categories".
            foreach (Transform t in this._eventsCategoriesTabControl.transform)
            {
                CheckBox b = t.GetComponent<CheckBox>();
                if (b != null)
                {
                    this._eventsCategoriesTabControl.AddElement(b, false);

                    if (b.name == "Events") 
                        this._eventsCategoriesTabControl.SelectElement(b);
                }
            }

            this._eventsCategoriesTabControl.OnElementSelected += TabSelected;

            this._eventList.CurrentTimeButton.OnButtonClick += CurrentTimeButtonClicked;
            
            this._eventList.TimePickerButton.OnButtonClick += TimePickerButtonClicked;

            // The search field and back button are found by child path under the navigation bar,
            // so renaming those objects breaks this lookup.
            this._searchText = this._searchBar.transform.Find("SearchBar/EditField").GetComponent<EditText>();
            this._searchText.SetActive(true);
            this._searchText.OnTextChanged += this.SearchTextChanged;

            this._backButton = this._searchBar.transform.Find("BackButton").GetComponent<Button>();
            this._backButton.OnButtonClick += this.BackButtonClicked;

            this._eventList.ItemClicked += EventList_ItemClicked;
            this._eventList.ItemInfoClicked += EventList_ItemInfoClicked;
            
            this._categoryList.ItemClicked += CategoryList_ItemClicked;
            this._categoryList.ItemDetailClicked += CategoryList_ItemDetailClicked;

            // The search list uses the same handlers as the events list; the handlers read the
            // clicked list from the sender, so either list works.
            this._searchList.ItemClicked += EventList_ItemClicked;
            this._searchList.ItemInfoClicked += EventList_ItemInfoClicked;

            UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
            
            return true;
        }

        private void UpdateView()
        {
            this.UpdateView(false);
        }

        /// <summary>
        /// With search text present, the tab bar and the other lists are hidden and the search list
        /// is shown. Otherwise the selected tab's name picks the page, and a tab with any other
        /// name leaves the visibility unchanged.
        /// </summary>
        private void UpdateView(bool doNotResetEventListScrollPos)
        {
            Init();
            
            var searchText = this._searchText != null ? this._searchText.GetText() : null;
            if (!string.IsNullOrEmpty(searchText))
            {
                this._eventsCategoriesTabControl.SetActive(false);
                this._categoryList.SetActive(false);
                this._eventList.SetActive(false);
                this._searchList.SetActive(true);
                // The clipping panel's lower offset is taken from the visible list's BorderMax.y,
                // so the visible area matches the list being shown.
                this.CalendarView.LayoutListClippingPanel(new Vector2(0, 0), new Vector2(0, this._searchList.BorderMax.y));
            }
            else
            {
                CheckBox cb = this._eventsCategoriesTabControl.GetSelected();
                string pageName = cb != null ? cb.name : null;
                if (pageName == "Events")
                {
                    this._searchList.SetActive(false);
                    this._categoryList.SetActive(false);
                    this._eventList.SetActive(true);
                    // The events list scrolls back to the Provider's "now" index unless the caller
                    // asks to keep the current position.
                    if (!doNotResetEventListScrollPos)
                    {
                        this._eventList.InitialViewIndex = this.Provider.FindSolarWalkNowIndex(this._eventList.Events);
                    }

                    this._eventsCategoriesTabControl.SetActive(true);
                    this.CalendarView.LayoutListClippingPanel(new Vector2(0, 0), new Vector2(0, this._eventList.BorderMax.y));
                }
                else if (pageName == "Categories")
                {
                    this._searchList.SetActive(false);
                    this._eventList.SetActive(false);
                    this._categoryList.SetActive(true);
                    this._eventsCategoriesTabControl.SetActive(true);
                    this.CalendarView.LayoutListClippingPanel(new Vector2(0, 0), new Vector2(0, this._categoryList.BorderMax.y));
                }
            }
        }

        public override void WillBePresented(CalendarSubview previousView)
        {
            base.WillBePresented(previousView);

            // Returning from an event's detail view keeps the events list's scroll position; any
            // other previous view resets it to "now".
            this.UpdateView(previousView is CalendarEventView);
        }

        public override void DidPresented(CalendarSubview previousView)
        {
            base.DidPresented(previousView);
            // The search field is shown only while this view is presented and is hidden again in
            // WillBeDismissed.
            this._searchText.SetVisibility(true);
        }

        public override void WillBeDismissed(CalendarSubview nextView)
        {
            base.WillBeDismissed(nextView);
            this._searchText.SetVisibility(false);
        }

        public override void UpdateData()
        {
            Init();

            var provider = this.Provider;
            if (provider == null)
                return;

            // Search text selects which data is fetched: a filtered event list for the search, or
            // else the full event list together with the categories.
            var searchText = this._searchText != null ? this._searchText.GetText() : null;
            if (!string.IsNullOrEmpty(searchText))
            {
                var searchItems = provider.GetEvents(searchText);

                this._searchList.Formatter = provider.Formatter;

                // A list is replaced, and the wait wheel hidden, only when the Provider returned
                // data or reported a failed update; a null result without a failure leaves both as
                // they are.
                if (provider.FailedToUpdateData || searchItems != null)
                {
                    this._searchList.Events = searchItems;
                    this._searchList.Layout(this._searchList.get_parent());
                    this.CalendarView.WaitWheel.SetActive(false);
                }
            }
            else
            {

                var events = provider.GetEvents();

                this._eventList.Formatter = provider.Formatter;
                
                if (provider.FailedToUpdateData || events != null)
                {
                    this._eventList.Events = events;
                    // TodayIndex and InitialViewIndex are both derived from the same event list
                    // the Provider just returned.
                    this._eventList.TodayIndex = provider.FindTodayIndex(events);
                    this._eventList.InitialViewIndex = provider.FindSolarWalkNowIndex(events);
                    
                    this._eventList.Layout(this._eventList.get_parent());
                    this.CalendarView.WaitWheel.SetActive(false);
                }

                var categories = provider.GetCategories();

                this._categoryList.Formatter = provider.Formatter;

                if (provider.FailedToUpdateData || categories != null)
                {
                    this._categoryList.Categories = categories;
                    this._categoryList.Layout(this._categoryList.get_parent());
                    this.CalendarView.WaitWheel.SetActive(false);
                }
            }
        }

        private void TabSelected(TabControl who, CheckBox sender)
        {
            Audio.PlayClick();
            this.UpdateView();
        }

        private void BackButtonClicked(Button sender)
        {
            Audio.PlayClick();
            // With search text present, the first tap clears it and hides and then shows the field
            // again; with the field empty, the tap closes the calendar.
            if (!String.IsNullOrEmpty(this._searchText.GetText()))
            {
                this._searchText.SetText(string.Empty);
                this._searchText.SetVisibility(false);
                this._searchText.SetVisibility(true);
            }
            else
            {
                this.CalendarView.Close();
            }
        }

        private void SearchTextChanged(Evrerel.Interface.EditText who, string text)
        {
            // UpdateView runs first so the right list is visible before UpdateData fills it for
            // the new text.
            this.UpdateView();
            this.UpdateData();
        }
        
        private void CurrentTimeButtonClicked(Evrerel.Interface.Button sender)
        {
            Audio.PlayClick();

            // The refresh is queued on the Dispatcher rather than run directly. A NowSelected
            // subscriber receives it to call once the time has changed; without a subscriber it is
            // queued right away. The refresh resets the events list to the "now" index.
            Action updateAction = () => Dispatcher.Add(() => this.UpdateView());
            
            if (this.NowSelected != null)
            {
                this.NowSelected.Invoke(updateAction);
            }
            else
            {
                updateAction(); 
            }
        }
        
        private void TimePickerButtonClicked(Evrerel.Interface.Button sender)
        {
            var timePickView = this.CalendarView.GetCalendarSubview<CalendarTimePickView>();
            // Without a time-picker subview the tap is ignored, and no click sound plays.
            if (timePickView == null)
                return;
            Audio.PlayClick();
            this.CalendarView.PresentAnimated(timePickView);
        }
        
        private void EventList_ItemClicked(object sender, CalendarListItemClickedEventArgs e)
        {
            CalendarEventList list = sender as CalendarEventList;
            // Ignores clicks from a sender that is not an event list, and indexes at or beyond the
            // list's event count.
            if (list == null || e.Index >= list.Events.Count)
                return;

            var calendarEvent = list.Events[e.Index];
            
            // Only a row tap is logged to analytics; the info tap below opens the same event view
            // without logging.
            Analytics.LogEvent("CalendarEventCategoryView", "Event Selected", calendarEvent.Name);
            CalendarEventView.PresentEventViewAnimated(this.CalendarView, calendarEvent);
        }

        private void EventList_ItemInfoClicked(object sender, CalendarListItemClickedEventArgs e)
        {
            CalendarEventList list = sender as CalendarEventList;
            if (list == null || e.Index >= list.Events.Count)
                return;

            var calendarEvent = list.Events[e.Index];
            CalendarEventView.PresentEventViewAnimated(this.CalendarView, calendarEvent);
        }

        private void CategoryList_ItemClicked(object sender, CalendarListItemClickedEventArgs e)
        {
            // An index past the end of the categories is ignored, as is a missing category
            // subview.
            if (e.Index >= this._categoryList.Categories.Count)
                return;

            var categoryView = this.CalendarView.GetCalendarSubview<CalendarCategoryView>();
            if (categoryView == null)
                return;

            CalendarCategory category = this._categoryList.Categories[e.Index];
            Analytics.LogEvent("CalendarEventCategoryView", "Category Info", category.Name);
            // A row tap opens the category view on its info tab, while the detail tap below opens
            // it on its events tab.
            categoryView.SelectInfoTab();
            categoryView.Category = category;
            this.CalendarView.PresentAnimated(categoryView);
        }

        private void CategoryList_ItemDetailClicked(object sender, CalendarListItemClickedEventArgs e)
        {
            if (e.Index >= this._categoryList.Categories.Count)
                return;

            var categoryView = this.CalendarView.GetCalendarSubview<CalendarCategoryView>();
            if (categoryView == null)
                return;

            CalendarCategory category = this._categoryList.Categories[e.Index];
            Analytics.LogEvent("CalendarEventCategoryView", "Category Selected", category.Name);
            categoryView.SelectEventsTab();
            categoryView.Category = category;
            this.CalendarView.PresentAnimated(categoryView);
        }
    }
}
