using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The interface root (the scene object "Interface"). It lays out the controls below it, hands
	/// a tap on the sky to the selection, switches the orrery, holds the top bar and opens and
	/// closes the panels: info (the top bar's info button), search (its title), calendar (its menu
	/// button), the store (its sale button, or a locked pick) and, on the first start, the
	/// tutorial. The top bar and the panels are copies of the prefabs the inspector fields name; a
	/// panel starts closed.
	/// </summary>
	public class InterfaceScript : MonoBehaviour
	{
		/// <summary>
		/// Seconds the orrery takes to switch.
		/// </summary>
		const float OrreryTime = 1f;

		/// <summary>
		/// The store's product: the premium subscription, which unlocks every object.
		/// </summary>
		const string PremiumProduct = "premium";

		public static InterfaceScript Instance { get; private set; }

		public TopBar topBar;
		public Panel infoPanel;
		public Panel searchPanel;
		public Panel calendarPanel;
		public Panel tutorialPanel;
		public Panel storePanel;

		readonly List<Panel> panels = new List<Panel>();
		readonly AnimatedFloat orreryProgress = new AnimatedFloat();

		public bool IsInfo { get; private set; }

		SolarWalkSearchProvider searchProvider;
		CalendarProvider calendarProvider;

		// The selection the top bar's title was last set for; null when info mode ends.
		SkyObject titled;

		void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// A copy of the prefab below this object; a panel is added to the panels, closed.
		/// </summary>
		T Create<T>(T prefab) where T : Control
		{
			if (prefab == null)
				return null;
			T control = Instantiate(prefab);
			control.name = prefab.name;
			control.transform.SetParent(transform, false);
			var panel = control as Panel;
			if (panel != null)
			{
				panels.Add(panel);
				panel.SetActive(false);
			}
			return control;
		}

		/// <summary>
		/// The top bar and the panels are made here, after the camera control the viewer puts
		/// below this object, so they lie over it and get the taps first.
		/// </summary>
		void Start()
		{
			topBar = Create(topBar);
			infoPanel = Create(infoPanel);
			searchPanel = Create(searchPanel);
			calendarPanel = Create(calendarPanel);
			tutorialPanel = Create(tutorialPanel);
			storePanel = Create(storePanel);

			searchProvider.ItemSelected += item =>
			{
				CloseAll();
				SkyCore.selection.SelectObjectFromSearch(item.SkyObject, item.SelectTime);
			};
			if (searchPanel != null)
			{
				SearchView searchView = searchPanel.GetComponentsInChildren<SearchView>(true)[0];
				((SearchPanel)searchPanel).Provider = searchProvider;
				searchProvider.SearchView = searchView;
			}
			if (calendarPanel != null)
			{
				((CalendarView)calendarPanel).Provider = calendarProvider;
				// A time picked in the calendar, or its "now", moves the sky's clock.
				calendarPanel.GetComponentsInChildren<CalendarTimePickView>(true)[0].TimePickView.JdSelected += (jd, close) =>
				{
					TimeManager.Instance.JD = jd;
					close();
				};
				calendarPanel.GetComponentsInChildren<CalendarEventsCategoriesView>(true)[0].NowSelected += update =>
				{
					TimeManager.Instance.NowMode = true;
					update();
				};
			}
			// "View" on an event shows its object at the event's time.
			calendarProvider.OnShowEvent = e =>
			{
				CloseAll();
				SkyCore.selection.SelectObjectFromSearch(e.SelectedObject, SelectTime.Exact(e.StartDate.Value));
			};

			// A locked body tapped, a locked or store row of the search, a locked mission of the info
			// panel and a greyed calendar event open the store; a change of the paid state drops the
			// search's store rows. The providers outlive a start, so a handler is added once.
			if (storePanel != null)
				storePanel.GetComponentsInChildren<PremiumButton>(true)[0].StoreId = PremiumProduct;
			SkyCore.selection.StoreSelected += OpenStore;
			searchProvider.StoreSelected += OpenStore;
			InfoProvider.Instance.StoreSelected -= OpenStore;
			InfoProvider.Instance.StoreSelected += OpenStore;
			calendarProvider.StoreSelected -= OpenStore;
			calendarProvider.StoreSelected += OpenStore;
			StoreManager.Instance.OnSubscriptionChanged -= SubscriptionChanged;
			StoreManager.Instance.OnSubscriptionChanged += SubscriptionChanged;

			if (topBar != null)
			{
				topBar.BackButton.OnButtonClick += b => SkyCore.selection.SelectPrevious();
				topBar.OrreryButton.OnButtonClick += b => SetOrreryMode(!States.isOrreryMode, false);
				topBar.InfoButton.OnButtonClick += b =>
				{
					if (IsInfo)
						CloseInfo();
					else
						OpenInfo();
				};
				topBar.TitleButton.OnButtonClick += b => Open(searchPanel);
				topBar.MenuButton.OnButtonClick += b => Open(calendarPanel);
				topBar.SaleButton.OnButtonClick += b => OpenStore();
			}

			if (States.shouldShowTutorial && tutorialPanel != null)
			{
				States.shouldShowTutorial = false;
				States.Save();
				Open(tutorialPanel);
			}
		}

		void Update()
		{
			if (orreryProgress.Processing)
				ApplyOrreryProgress(orreryProgress.Update(Time.deltaTime), true);

			if (topBar != null)
			{
				SkyObject selected = SkyCore.selection.SelectedObject;
				SkyObject previous = SkyCore.selection.PreviousInHistory;
				string previousTitle = previous == null ? string.Empty : previous.ShortTitle;
				// Set when the selection changes or info mode ends, so the info panel's "body - section"
				// title stays.
				if (selected != titled)
				{
					titled = selected;
					topBar.Title.Text = selected == null ? string.Empty : selected.Title;
				}
				if (topBar.Previous.Text != previousTitle)
					topBar.Previous.Text = previousTitle;
				topBar.OrreryButton.SetOn(States.isOrreryMode);
				topBar.InfoButton.SetOn(IsInfo);
			}

			foreach (Transform child in transform)
			{
				Control control = child.GetComponent<Control>();
				if (control != null && child.gameObject.activeSelf)
					control.Layout(null);
			}
		}

		/// <summary>
		/// The search panel gets this provider, whose picks select with their time, and the
		/// calendar panel these events, once they are made.
		/// </summary>
		public void SetProviders(SolarWalkSearchProvider searchProvider, CalendarProvider calendarProvider)
		{
			this.searchProvider = searchProvider;
			this.calendarProvider = calendarProvider;
		}

		/// <summary>
		/// A tap on the sky selects what lies under it.
		/// </summary>
		public void OnClick(Vector2 pos)
		{
			SkyCore.selection.Click(pos);
		}

		/// <summary>
		/// Closes the open panels and leaves info mode; true if anything was open.
		/// </summary>
		public bool CloseAll()
		{
			bool closed = IsInfo;
			IsInfo = false;
			titled = null;
			foreach (Panel panel in panels)
			{
				if (panel.IsOpened)
				{
					panel.Close();
					closed = true;
				}
			}
			return closed;
		}

		void Open(Panel panel)
		{
			if (panel != null)
				panel.Open();
		}

		static void OpenStore()
		{
			Instance.Open(Instance.storePanel);
		}

		static void SubscriptionChanged()
		{
			Instance.searchProvider.UpdateStoreItems();
			Instance.searchProvider.SearchView.ResetContent();
		}

		void OpenInfo()
		{
			IsInfo = true;
			Open(infoPanel);
			// The panel slides in fully and fills its sections for the selection.
			InfoView infoView = (InfoView)infoPanel;
			infoView.ExternalProgress = 1;
			infoView.Prepare(true, true);
		}

		/// <summary>
		/// Leaves info mode and closes the info panel.
		/// </summary>
		public void CloseInfo()
		{
			IsInfo = false;
			titled = null;
			if (infoPanel != null)
				infoPanel.Close();
		}

		/// <summary>
		/// Turns the orrery (bodies and orbits at exaggerated sizes) on or off, over OrreryTime
		/// with the camera keeping its zoom, or at once when a flight or a new selection follows.
		/// </summary>
		public void SetOrreryMode(bool orreryMode, bool immediately)
		{
			States.isOrreryMode = orreryMode;
			States.Save();
			Objects.Instance.ResetGlobalMultiplier(orreryMode);
			float target = orreryMode ? 1 : 0;
			if (immediately)
			{
				orreryProgress.StopAnimation();
				ApplyOrreryProgress(target, false);
			}
			else
			{
				orreryProgress.StartAnimation(target, Objects.Instance.FakeSizeProgress, Curve.NonLinear, OrreryTime);
			}
		}

		void ApplyOrreryProgress(float progress, bool keepZoom)
		{
			SkyViewerScript.TaggedSkyObject follow = SkyCore.skyViewer.FollowTaggedObject;
			double radius = follow == null ? 0 : SkyCore.skyViewer.GetSurfaceRadius(follow.GetObj());
			Objects.Instance.FakeSizeProgress = progress;
			if (keepZoom && follow != null)
				SkyCore.skyViewer.cameraManager.ChangeCameraOnOrreryProgress(follow, radius);
		}

		/// <summary>
		/// A button from the prefab of that name under Prefabs/Interface, placed below parent with
		/// these anchors, that calls onClick when tapped.
		/// </summary>
		public static Button CreateButton(string name, Control.anchor anchorX, Control.anchor anchorY, Transform parent, Button.OnClickDelegate onClick)
		{
			var button = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/" + name))).GetComponent<Button>();
			button.name = name;
			button.transform.SetParent(parent, false);
			button.Anchor = new Control.anchor[] { anchorX, anchorY };
			button.OnButtonClick += onClick;
			return button;
		}
	}
}
