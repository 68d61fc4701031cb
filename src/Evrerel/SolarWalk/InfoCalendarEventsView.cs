/*
 * A calendar subview that lists events and opens the event view for the one tapped. Init, which
 * UpdateView and UpdateData both call, borrows the calendar's clipping panel when the list has
 * none and subscribes to both click events; OnDestroy removes them. UpdateData pushes Events into
 * the list only once events are set or the provider reports a failed update. It then lays out the
 * list and hides the wait wheel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.SolarWalk
{
    public class InfoCalendarEventsView : CalendarSubview
    {
        [SerializeField]
        CalendarEventList _eventList;

        IList<CalendarEvent> _events;
        public IList<CalendarEvent> Events {
            get { return _events; }
            set { _events = value; }
        }

        void OnDestroy()
        {
            _eventList.ItemClicked -= EventList_ItemClicked;
            _eventList.ItemInfoClicked -= EventList_ItemInfoClicked;
        }

        protected override bool Init()
        {
            if (!base.Init())
            {
                return false;
            }

            if (_eventList.clippingPanel == null)
            {
                _eventList.clippingPanel = CalendarView.ListClippingPanel;
            }
            _eventList.AreIconsHidden = false;

            _eventList.ItemClicked += EventList_ItemClicked;
            _eventList.ItemInfoClicked += EventList_ItemInfoClicked;

            Evrerel.Interface.UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
            return true;
        }

        void UpdateView()
        {
            Init();
            _eventList.SetActive(true);
            // The clipping panel is laid out from the list's top and bottom borders.
            CalendarView.LayoutListClippingPanel(new Vector2(0, _eventList.BorderMin.y), new Vector2(0, _eventList.BorderMax.y));
        }

        public override void WillBePresented(CalendarSubview previousView)
        {
            base.WillBePresented(previousView);
            UpdateView();
        }

        public override void UpdateData()
        {
            Init();

            var provider = Provider;
            if (provider == null) return;

            var events = Events;

            _eventList.Formatter = provider.Formatter;
            // While events are null and the update has not failed, the list and the wait wheel are
            // left untouched.
            if (provider.FailedToUpdateData || events != null)
            {
                _eventList.Events = events;
                _eventList.Layout(_eventList.parent);
                CalendarView.WaitWheel.SetActive(false);
            }
        }

        void EventList_ItemClicked(object sender, CalendarListItemClickedEventArgs e)
        {
            var eventList = sender as CalendarEventList;
            // Indexes beyond the list's events are ignored. A row click and an info click both
            // open the same event view.
            if (eventList == null || e.Index >= eventList.Events.Count)
            {
                return;
            }

            CalendarEventView.PresentEventViewAnimated(CalendarView, eventList.Events[e.Index]);
        }

        void EventList_ItemInfoClicked(object sender, CalendarListItemClickedEventArgs e)
        {
            var eventList = sender as CalendarEventList;
            if (eventList == null || e.Index >= eventList.Events.Count)
            {
                return;
            }

            CalendarEventView.PresentEventViewAnimated(CalendarView, eventList.Events[e.Index]);
        }
    }
}
