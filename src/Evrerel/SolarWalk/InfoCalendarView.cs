using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The calendar page of the info panel: the selected object's events, and one event's details
	/// on top of them.
	/// </summary>
	public class InfoCalendarView : CalendarView
	{
		[SerializeField]
		InfoCalendarEventsView _eventsView;

		[SerializeField]
		InfoCalendarEventView _eventView;

		public IList<CalendarEvent> Events
		{
			get { return _eventsView.Events; }
			set { _eventsView.Events = value; }
		}

		/// <summary>
		/// True at the events list, where back leaves the calendar page.
		/// </summary>
		public bool CantGoBack
		{
			get { return NavigationStack.Count < 2; }
		}

		protected override bool Init()
		{
			if (!base.Init())
			{
				return false;
			}

			_eventView.SetActive(false);
			PresentInitialWithoutAnimation(_eventsView);

			return true;
		}

		/// <summary>
		/// Goes back to the events list and fills it with Events.
		/// </summary>
		public void ShowObjectEvents()
		{
			Init();
			while (DismissWithoutAnimation())
			{
			}
			_eventsView.UpdateData();
		}

		public override T GetCalendarSubview<T>(string name)
		{
			if (_eventsView is T)
			{
				return _eventsView as T;
			}
			if (_eventView is T)
			{
				return _eventView as T;
			}
			return null;
		}
	}
}
