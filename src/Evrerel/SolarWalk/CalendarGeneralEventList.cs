/*
 * Shows the event list with an extra "today" row inserted at TodayIndex. The list only reserves
 * that slot: CreateItem returns a hidden placeholder for it and maps each later row to its event
 * index minus one. A separately instantiated CalendarTodayRow is placed by OnLayout, following the
 * slot while it is in view and otherwise held at one of two fixed offsets. Setting Events or
 * TodayIndex resets the content, and those setters and InitialViewIndex schedule a scroll that
 * runs at the end of the frame.
 */
using System.Collections.Generic;
using Evrerel.Interface;
using UnityEngine;
using System.Collections;
using System.Linq;

namespace Evrerel.SolarWalk
{
public class CalendarGeneralEventList : CalendarEventList
{
	[SerializeField]
	GameObject _todayPrefab;

	CalendarTodayRow _todayControl;

	Control _dummyRow;

	/// <summary>
	/// Event index to bring into view; -1 means no scroll.
	/// </summary>
	int _initialViewIndex = -1;

	/// <summary>
	/// Row index of the today row. At -1 there is none, and every row index equals its event index.
	/// </summary>
	int _todayIndex = -1;

	public Button CurrentTimeButton {
		get {
			InitTodayControl ();
			return _todayControl.currentTimeButton;
		}
	}

	public Button TimePickerButton {
		get {
			InitTodayControl ();
			return _todayControl.timePickerButton;
		}
	}

	void InitTodayControl ()
	{
		if (_todayControl != null) {
			return;
		}
		// Created lazily by the button properties or by OnLayout, and parented to this list.
		_todayControl = ((GameObject)Instantiate (_todayPrefab)).GetComponent<CalendarTodayRow> ();
		_todayControl.transform.parent = transform;
	}

	void InitDummyRow ()
	{
		if (_dummyRow != null) {
			return;
		}

		// One shared, inactive placeholder fills the row at TodayIndex, so the base list still has
		// a control for that slot.
		var go = new GameObject ("DummyRow");
		_dummyRow = go.AddComponent<Control> ();
		go.transform.parent = transform;
		go.SetActive (false);
	}

	public int InitialViewIndex {
		get { return _initialViewIndex; }
		set {
			_initialViewIndex = value;
			ScrollToInitialViewIndex ();
		}
	}

	public int TodayIndex {
		get { return _todayIndex; }
		set {
			// An unchanged value returns early, skipping the content reset and the scroll.
			if (_todayIndex == value) {
				return;
			}
			_todayIndex = value;
			ResetContent ();
			ScrollToInitialViewIndex ();
		}
	}

	public override IList<CalendarEvent> Events {
		set {
			base.Events = value;
			ResetContent ();
			ScrollToInitialViewIndex ();
		}
	}

	void OnDestroy ()
	{
		if (_dummyRow != null) {
			_dummyRow.transform.parent = null;
			_dummyRow = null;
		}
		base.OnDestroy ();
	}

	public override void OnLayout ()
	{
		base.OnLayout ();

		if (_todayIndex >= 0) {
			InitTodayControl ();
			Vector2 _contentSize = this.size;
			var itemView = GetItem (0, _todayIndex);
			// The row follows the slot while the slot's BorderMax.y lies between 0 and content
			// height minus the row height.
			if (itemView != null && itemView.BorderMax.y >= 0f &&
				itemView.BorderMax.y < _contentSize.y - _todayControl.DesignSize.y) {
				_todayControl.BorderMax = itemView.BorderMax;
			} else {
				// Otherwise the row sticks: at content height minus its height when the first
				// visible row comes before today, and at zero when the list has scrolled past
				// today. An int.MaxValue result leaves the row where it is.
				var viewRange = FirstVisibleItem;
				if (viewRange.Value != int.MaxValue) {
					if (viewRange.Value < _todayIndex) {
						_todayControl.BorderMax = new Vector2 (0f, _contentSize.y - _todayControl.DesignSize.y);
					} else {
						_todayControl.BorderMax = Vector2.zero;
					}
				}
			}
		}
	}

	public override int ItemCount (int section)
	{
		return base.ItemCount (section) + (_todayIndex >= 0 ? 1 : 0);
	}

	public override float GetItemSpace (int section, int index)
	{
		// The slot is exactly as tall as the today row's design height, so the floating row fits
		// it.
		if (index == _todayIndex) {
			return _todayControl.DesignSize.y;
		}
		return base.GetItemSpace (section, index);
	}

	public override Control CreateItem (int section, int index)
	{
		// Example with TodayIndex 3: rows 0 to 2 show events 0 to 2, row 3 is the placeholder, and
		// row 4 shows event 3.
		int baseIndex = index;
		bool showFirstEventTopSeparator = true;
		if (_todayIndex >= 0) {
			if (index > _todayIndex) {
				baseIndex = index - 1;
			} else if (index == _todayIndex) {
				InitDummyRow ();
				return _dummyRow;
			} else if (index == _todayIndex - 1) {
				showFirstEventTopSeparator = false;
			}
		}

		var item = base.CreateItem (section, baseIndex) as CalendarEventItemView;
		if (item != null && item.Separator.gameObject.activeSelf != showFirstEventTopSeparator) {
			item.Separator.gameObject.SetActive (showFirstEventTopSeparator);
		}

		return item;
	}

	public override void OnItemClick (int section, int index)
	{
		// The today row is no event; rows after it map back to event index - 1, as in CreateItem.
		if (index != _todayIndex) {
			base.OnItemClick (section, _todayIndex >= 0 && index > _todayIndex ? index - 1 : index);
		}
	}

	public override bool WillItemDestroy (Control ctrl, int section, int index)
	{
		// The placeholder is shared and reused, so the base list must not destroy it.
		if (index == _todayIndex) {
			return false;
		}

		return base.WillItemDestroy (ctrl, section, index);
	}

	void ScrollToInitialViewIndex ()
	{
		// A coroutine cannot start on an inactive object, so no scroll is scheduled while this
		// list is inactive.
		if (gameObject.activeInHierarchy) {
			StartCoroutine (ScrollToInitialViewIndexCoroutine ());
		}
	}

	IEnumerator ScrollToInitialViewIndexCoroutine ()
	{
		// Waits for the end of the frame so the reset content is laid out before the scroll.
		yield return new WaitForEndOfFrame ();

		var events = Events;
		if (events == null) {
			yield break;
		}

		var i = _initialViewIndex;
		// A target at or after the today row moves one row down to account for it.
		if (_todayIndex >= 0 && i >= _todayIndex) {
			++i;
		}

		if (i >= 0) {
			// Backs off by the number of 96-unit rows that fit in the view height plus 24. A
			// height of 456 gives (456 + 24) / 96 = 5, so target row 11 scrolls to row 6. The
			// result is then clamped to 0..events.Count.
			i -= ((int)size.y + 24) / 96;
			i = Mathf.Clamp (i, 0, events.Count);
			ScrollToItem (0, i, false);
		}
	}
}
}
