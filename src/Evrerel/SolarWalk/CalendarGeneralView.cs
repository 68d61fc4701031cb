/*
 * Root calendar screen that holds four subviews and switches between them. Init hides all but the
 * events-and-categories view and presents that one first. Each Show method refuses while a
 * transition is animating. Otherwise it dismisses without animation until DismissWithoutAnimation
 * returns false, prepares the target view and presents it without animation, returning whether
 * that succeeded.
 */
using UnityEngine;

namespace Evrerel.SolarWalk
{
public class CalendarGeneralView : CalendarView
{
	[SerializeField]
	CalendarEventsCategoriesView _eventsCategoriesView;

	[SerializeField]
	CalendarCategoryView _categoryView;

	[SerializeField]
	CalendarEventView _eventView;

	[SerializeField]
	CalendarTimePickView _timePickView;

	protected override bool Init ()
	{
		if (!base.Init ()) {
			return false;
		}

		_categoryView.SetActive (false);
		_eventView.SetActive (false);
		_timePickView.SetActive (false);

		PresentInitialWithoutAnimation (_eventsCategoriesView);

		return true;
	}

	public bool ShowEventInfo (CalendarEvent e)
	{
		if (e == null) {
			return false;
		}
		if (IsAnimating) {
			return false;
		}
		// Empty loop that repeats until nothing more is dismissed.
		while (DismissWithoutAnimation ()) {
		}
		_eventView.Event = e;

		return PresentWithoutAnimation (_eventView);
	}

	public bool ShowCategoryInfo (CalendarCategory c)
	{
		if (c == null) {
			return false;
		}
		if (IsAnimating) {
			return false;
		}
		while (DismissWithoutAnimation ()) {
		}
		// The info tab is selected before the category is assigned.
		_categoryView.SelectInfoTab ();
		_categoryView.Category = c;

		return PresentWithoutAnimation (_categoryView);
	}

	public bool ShowTimePicker ()
	{
		if (IsAnimating) {
			return false;
		}
		while (DismissWithoutAnimation ()) {
		}

		return PresentWithoutAnimation (_timePickView);
	}

	/// <summary>
	/// The name is ignored. Fields are tested in the order shown, so a T that matches several of
	/// them returns the earliest.
	/// </summary>
	public override T GetCalendarSubview<T> (string name)
	{
		if (_eventsCategoriesView is T) {
			return _eventsCategoriesView as T;
		}
		if (_categoryView is T) {
			return _categoryView as T;
		}
		if (_eventView is T) {
			return _eventView as T;
		}
		if (_timePickView is T) {
			return _timePickView as T;
		}
		return null;
	}
}
}
