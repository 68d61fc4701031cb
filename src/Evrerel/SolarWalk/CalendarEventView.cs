using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The details of one calendar event: its description and a "view" button that hands the event
	/// to CalendarProvider.ShowEvent to be shown in the sky. Subclasses add the picture and the
	/// full-screen gallery.
	/// </summary>
	public abstract class CalendarEventView : CalendarSubview
	{
		[SerializeField]
		protected CalendarInfoList _infoList;

		/// <summary>
		/// Optional: a bar with the event's name ("CalendarTitle") and a "BackButton".
		/// </summary>
		[SerializeField]
		NavigationBar _titleBar;

		protected BigGalleryView _bigGalleryView;

		public CalendarInfoList InfoList { get { return _infoList; } }

		public CalendarEvent Event { get; set; }

		/// <summary>
		/// Slides the event's details in over the calendar's top view. A greyed-out event opens
		/// the store instead (CalendarProvider.EventDetailsWillBePresented).
		/// </summary>
		public static void PresentEventViewAnimated(CalendarView calendarView, CalendarEvent ev)
		{
			var eventView = calendarView.GetCalendarSubview<CalendarEventView>();
			if (eventView == null || !calendarView.Provider.EventDetailsWillBePresented(ev))
			{
				return;
			}

			eventView.Event = ev;
			calendarView.PresentAnimated(eventView);
		}

		protected override bool Init()
		{
			if (!base.Init())
			{
				return false;
			}

			if (_infoList.clippingPanel == null)
			{
				_infoList.clippingPanel = CalendarView.ListClippingPanel;
			}
			_infoList.ViewButton.OnButtonClick += ViewButtonClicked;

			if (_titleBar != null)
			{
				_titleBar.transform.Find("BackButton").GetComponent<Button>().OnButtonClick += delegate(Button sender) { OnBackButtonPressed(); };
			}

			return true;
		}

		public override void UpdateData()
		{
			Init();

			var provider = Provider;
			_infoList.SetText(provider.Formatter.FormatDescription(Event));
			_infoList.IsViewButtonHidden = provider.IsViewEventButtonHidden(Event);

			if (_titleBar != null)
			{
				_titleBar.transform.Find("CalendarTitle").GetComponent<SpriteText>().Text = provider.Formatter.FormatName(Event);
			}
		}

		public override void WillBePresented(CalendarSubview previousView)
		{
			base.WillBePresented(previousView);

			CalendarView.LayoutListClippingPanel(new Vector2(0, _infoList.BorderMin.y), new Vector2(0, _infoList.BorderMax.y));
		}

		void ViewButtonClicked(Button sender)
		{
			Audio.PlayClick();
			Provider.ShowEvent(Event);
		}

		/// <summary>
		/// Closes the full-screen gallery back into the event's picture.
		/// </summary>
		public abstract void HideBigGallery();

		/// <summary>
		/// Back closes the full-screen gallery if it is open, else goes back from the event.
		/// </summary>
		public void OnBackButtonPressed()
		{
			if (_bigGalleryView != null && _bigGalleryView.gameObject.activeSelf)
			{
				HideBigGallery();
			}
			else
			{
				Audio.PlayClick();
				CalendarView.DismissAnimated();
			}
		}
	}
}
