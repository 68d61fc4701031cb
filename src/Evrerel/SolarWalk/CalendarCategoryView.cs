/*
 * Shows one calendar category as two tabs: an info page with the formatted title, description and
 * image, and a list of the category's events. Init builds the info list and a full-screen gallery
 * from prefabs and wires the tab, back-button and event-list handlers. It runs only once per
 * instance because of the base guard. UpdateData pulls text, media and events from the provider
 * for the current Category. UpdateView switches which list is active and refits the owning
 * CalendarView's shared clipping panel. Clicking an event pushes an event view onto the calendar's
 * navigation stack.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// View showing category caption, description and event list.
	/// </summary>
	public class CalendarCategoryView : CalendarSubview
	{
		[SerializeField]
		CalendarEventList _eventList;
		
		[SerializeField]
		GameObject _infoListPrefab;

		CalendarGeneralInfoList _infoList;

		BigGalleryView _bigGalleryView;
		
		[SerializeField]
		TabControl _tabControl;
		
		[SerializeField]
		CheckBox _infoCheckBox;

		[SerializeField]
		CheckBox _eventsCheckBox;

		[SerializeField]
		NavigationBar _titleBar;
		SpriteText _titleControl;

		Button _backButton;

		CalendarCategory _category;
		
		
		/// <summary>
		/// Assigning the same category again is ignored. The setter does not refresh content, so
		/// UpdateData must run afterwards to show a new category.
		/// </summary>
		public CalendarCategory Category
		{
			get
			{
				return _category;
			}
			
			set
			{
				if (_category == value)
				{
					return;
				}
				
				_category = value;
			}
		}
		
		/// <summary>
		/// Removes the event-list handlers added in Init so the list stops calling into this view
		/// once it is destroyed.
		/// </summary>
		void OnDestroy()
		{
			_eventList.ItemClicked -= EventList_ItemClicked;
			_eventList.ItemInfoClicked -= EventList_ItemInfoClicked;
		}

		public override void OnLayout()
		{
			base.OnLayout();

			// Splits the tab control's width between the two check boxes. For example, a width of
			// 301 gives the info tab 150 and the events tab 151, and the events tab's min border
			// starts at 150 so the two tabs meet exactly.
			float width = _tabControl.get_size(true).x;
			_infoCheckBox.DesignSize = new Vector2((int)(width / 2f), _infoCheckBox.DesignSize.y);
			_infoCheckBox.BorderMax = new Vector2(width - _infoCheckBox.DesignSize.x, _infoCheckBox.BorderMax.y);

			_eventsCheckBox.DesignSize = new Vector2(width - _infoCheckBox.DesignSize.x, _eventsCheckBox.DesignSize.y);
			_eventsCheckBox.BorderMin = new Vector2(_infoCheckBox.DesignSize.x, _eventsCheckBox.BorderMin.y);
		}
		
		/// <summary>
		/// Returns false and does nothing if the view was already initialised, which lets
		/// UpdateView and UpdateData call it before any other work.
		/// </summary>
		protected override bool Init()
		{
			if (base.Init() == false)
			{
				return false;
			}
			
			// Uses the calendar's shared list clipping panel only when the event list has none
			// assigned.
			if (_eventList.clippingPanel == null)
			{
				_eventList.clippingPanel = CalendarView.ListClippingPanel;
			}


			_infoList = (Instantiate(_infoListPrefab) as GameObject).GetComponent<CalendarGeneralInfoList>();
			_infoList.clippingPanel = CalendarView.ListClippingPanel;
			_infoList.transform.parent = transform;
			// Pushes the info list's max border out by the tab control's max border plus its
			// height, so the list clears the tabs.
			_infoList.BorderMax = new Vector2(_infoList.BorderMax.x, _tabControl.BorderMax.y + _tabControl.DesignSize.y);
			
			_infoList.ImageTopOffset = 10;
			_infoList.IsViewButtonHidden = true;
			_infoList.FullscreenButton.OnButtonClick = FullscreenButtonClicked;
			
			// The info list starts with no date and hidden; UpdateView activates it when the info
			// tab is selected.
			_infoList.SetDate(null);
			_infoList.SetActive(false);

			_eventList.SetActive(false);

			_tabControl.AddElement(_infoCheckBox);
			_tabControl.AddElement(_eventsCheckBox);

			_tabControl.OnElementSelected += TabSelected;
			

			// These children are found by name under the title bar, so each named child must exist
			// with the expected component.
			_titleControl = _titleBar.transform.Find("CalendarTitle").GetComponent<SpriteText>();

			_backButton = _titleBar.transform.Find("BackButton").GetComponent<Button>();
			_backButton.OnButtonClick += BackButtonClicked;
			SimpleWaitWheel navigationWheel = _titleBar.transform.Find("NavigationWaitWheel").GetComponent<SimpleWaitWheel>();
			navigationWheel.SetActive(false);
			
			_eventList.ItemClicked += EventList_ItemClicked;
			_eventList.ItemInfoClicked += EventList_ItemInfoClicked;
			

			// The gallery is created from a resource prefab, parented to this view and kept hidden
			// until FullscreenButtonClicked shows it; its close delegate goes through
			// HideBigGallery.
			_bigGalleryView = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/Info/BigGallery"))).GetComponent<BigGalleryView>();
			_bigGalleryView.transform.parent = transform;
			_bigGalleryView.ImageScaleMode = ScaleMode.ASPECT_FIT;
			_bigGalleryView.Anchor = new Control.anchor[2];
			
			if (_bigGalleryView != null)
			{
				_bigGalleryView.SetActive(false);
				
				_bigGalleryView.PictureProvider = Provider.imageProvider;

				_bigGalleryView.CloseDelegate = HideBigGallery;
			}
			
			// Applies the shared style colours and font sizes to everything created above, so it
			// runs last.
			UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			
			return true;
		}

		public void SelectInfoTab()
		{
			_tabControl.SelectElement(_infoCheckBox);
		}
		
		public void SelectEventsTab()
		{
			_tabControl.SelectElement(_eventsCheckBox);
		}

		/// <summary>
		/// Calling the idempotent Init here makes the view usable even if Start has not run yet.
		/// Only the list matching the selected tab is activated. The calendar's clipping panel is
		/// fitted from that list's min border to the title bar height. If neither check box is
		/// selected, nothing is toggled.
		/// </summary>
		void UpdateView()
		{
			Init();
			_infoList.Layout(_infoList.get_parent());
			
			CheckBox tabSelected = _tabControl.GetSelected();
			
			if (tabSelected == _infoCheckBox)
			{
				_eventList.SetActive(false);
				_infoList.SetActive(true);

				CalendarView.LayoutListClippingPanel(new Vector2(0, _infoList.BorderMin.y), new Vector2(0, _titleBar.DesignSize.y));
				
				// The info list is laid out again after the clipping panel has moved.
				_infoList.Layout(_infoList.get_parent());
			}
			else if (tabSelected == _eventsCheckBox)
			{
				_infoList.SetActive(false);
				_eventList.SetActive(true);

				CalendarView.LayoutListClippingPanel(new Vector2(0, _eventList.BorderMin.y), new Vector2(0, _titleBar.DesignSize.y));
			}
		}
		
		public override void WillBePresented(CalendarSubview previousView)
		{
			base.WillBePresented(previousView);
			
			UpdateView();
		}
		
		/// <summary>
		/// Returns early, keeping the previous content, when there is no provider or category. The
		/// image key is the media ID prefixed with "medium_2_", so media "abc" requests
		/// "medium_2_abc"; without media, null is passed instead.
		/// </summary>
		public override void UpdateData()
		{
			Init();
			
			CalendarProvider provider = Provider;
			CalendarCategory category = Category;

			if (provider == null || category == null)
			{
				return;
			}
			
			_titleControl.Text = provider.Formatter.FormatName(category);
			
			CalendarView.WaitWheel.SetActive(false);
			
			_infoList.SetText(provider.Formatter.FormatDescription(category));
			if (string.IsNullOrEmpty(category.MediaID) == false)
			{
				_infoList.SetImage(provider.imageProvider, "medium_2_" + category.MediaID);
			}
			else
			{
				_infoList.SetImage(provider.imageProvider, null);
			}
			
			_infoList.SetDate(null);
			_infoList.Layout(_infoList.get_parent());

			System.Collections.Generic.IList<CalendarEvent> events = provider.GetEvents(category);
			
			_eventList.Formatter = provider.Formatter;
			// The event list is refreshed when events are available or when the provider's update
			// failed, in which case Events may be set to null. Otherwise the list keeps its
			// current contents.
			if (provider.FailedToUpdateData || events != null)
			{
				_eventList.AreIconsHidden = provider.AreCategoryEventIconsHidden(Category);
				_eventList.Events = events;

				_eventList.Layout(_eventList.get_parent());
			}
		}
		
		
		
		void BackButtonClicked(Button sender)
		{
			Audio.PlayClick();
			
			CalendarView.DismissAnimated();
		}
		
		void TabSelected(TabControl who, CheckBox sender)
		{
			Audio.PlayClick();
			
			UpdateView();
		}
		
		void FullscreenButtonClicked(Button sender)
		{
			Audio.PlayClick();

			// Sizes the gallery to the full screen in design units, which are screen pixels
			// divided by PixelScale. Its min border is this view's negated position plus half this
			// view's size, minus half the gallery size.
			_bigGalleryView.DesignSize = new Vector2(Screen.width, Screen.height) / PixelScale;
			
			_bigGalleryView.BorderMin = -get_position() / PixelScale + get_size(false) * 0.5f / PixelScale - _bigGalleryView.DesignSize * 0.5f;
			
			_infoList.ShowFullscreenImage(_bigGalleryView);
		}

		void HideBigGallery()
		{
			_infoList.HideBigGallery(_bigGalleryView);
		}
		
		/// <summary>
		/// Indices at or beyond the event count are ignored. Otherwise the selection is logged
		/// under the event's name and an event view is pushed onto the calendar's stack.
		/// </summary>
		void EventList_ItemClicked(object sender, CalendarListItemClickedEventArgs e)
		{
			if (e.Index >= _eventList.Events.Count)
			{
				return;
			}
			
			CalendarEvent evt = _eventList.Events[e.Index];

			Analytics.LogEvent("CalendarCategoryView", "Event Selected", evt.Name);
			
			CalendarEventView.PresentEventViewAnimated(CalendarView, evt);
		}
		
		/// <summary>
		/// Same bounds check and navigation as a plain item click, without the analytics log.
		/// </summary>
		void EventList_ItemInfoClicked(object sender, CalendarListItemClickedEventArgs e)
		{
			if (e.Index >= _eventList.Events.Count)
			{
				return;
			}
			
			CalendarEventView.PresentEventViewAnimated(CalendarView, _eventList.Events[e.Index]);
		}
	}
}
