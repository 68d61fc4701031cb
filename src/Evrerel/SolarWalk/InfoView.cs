/*
 * Runs the object information panel: a menu of sections, a slider panel that shows the chosen
 * section's content, a short-facts strip and a rating banner, all placed by hand on every layout
 * pass. Awake wires the child controls, the menu buttons and the provider callbacks. Prepare(true,
 * …) reloads provider data, parks the slider off-screen and refills every list through
 * UpdateOnEnabled, which then picks a section through OnButtonClick and MenuButtonClicked. The
 * slider is a state machine in SliderState, moved by switchAnimation between sliderPosBegin and
 * sliderPosEnd. OnLayout advances the animations before SliderLayout, ShortFactsLayout, RateLayout
 * and MenuLayout, because the facts and rate layouts read the sliderProgress that SliderLayout has
 * just written.
 */
using UnityEngine;
using Evrerel;
using Evrerel.Interface;
using Evrerel.MathLib;
using System.Collections.Generic;
using System;
using Evrerel.Sky.Atlas;
using Evrerel.Sky;

// Depends on some per-object parameters:
//   -- Allowed3D

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Panel whose content, menu, slider, facts strip and rating banner are all positioned from
	/// OnLayout rather than by a base anchor, as PanelAnchorX reports Custom.
	/// </summary>
	public class InfoView : Panel
	{
		/// <summary>
		/// Slider position state, changed only inside this class by the Open/Close/Hide helpers, by
		/// Prepare, and by the OnFinish callbacks of switchAnimation.
		/// </summary>
		public SliderState SliderState { get; private set; }
		
		/// <summary>
		/// Assigned by infoProvider.Init in Awake. It is called with the section name when a
		/// section is selected, and with null when leaving an object or closing info.
		/// </summary>
		public InfoProvider.OnInfoItemOpenDelegate OnInfoItemOpen;
		
		public bool IsFactsOpened
		{
			get
			{
				return FactsHeight > 0;
			}
		}
		
		/// <summary>
		/// Visible height of the facts strip: its BorderMin.y runs from 0 (fully shown) down to
		/// minus its size (hidden), so with DesignSize.y 80 and BorderMin.y -20 this is 60; an
		/// inactive strip counts as 0.
		/// </summary>
		public float FactsHeight
		{
			get
			{
				return factView.gameObject.activeSelf ?
						factView.BorderMin.y + factView.DesignSize.y :
						0;
			}
		}
		
		public bool IsRateOpened
		{
			get
			{
				return RateHeight > 0;
			}
		}
		
		/// <summary>
		/// Same measure for the rating banner, whose BorderMin.y is driven by RateLayout between 0
		/// and -DesignSize.y.
		/// </summary>
		public float RateHeight
		{
			get
			{
				return rateView.gameObject.activeSelf ?
						rateView.BorderMin.y + rateView.DesignSize.y :
						0;
			}
		}

		/// <summary>
		/// DoInit must run first so that the info button exists before Update reads it.
		/// </summary>
		private void Start()
		{
			DoInit();
			OnEnableImplEvrerel();
			// When the sky selection changes while info is shown, the rating view is closed and
			// all content is rebuilt for the new selection without opening any section (open is
			// false).
			SkyCore.selection.UpdateSelection += () =>
			{
				if (IsOpened || InterfaceScript.Instance.IsInfo)
				{
					if (null != rateView && rateView.isActiveAndEnabled)
						((RateView)rateView).Close();

					Prepare(true, false);
				}
			};
		}
		
		/// <summary>
		/// Creates the floating info button and pins the object-switch fade at its full value.
		/// </summary>
		private void DoInit()
		{
			// With both values at 1 and zero duration, Current becomes 1 whatever the argument
			// order, so AppearanceProgress is not scaled to zero before any switch happens.
			switchObjectAnimation.StartAnimation(1f, 1f, Curve.Linear, 0);
			// The button is parented to the safe-zone control when one is assigned in the
			// inspector, otherwise directly to this panel.
			infoButton = (DynamicButton)InterfaceScript.CreateButton(
				"InfoButton",
				Control.anchor.CENTER, Control.anchor.MIN_SIDE,
				safeZoneControl != null ? safeZoneControl.transform : transform,
				OnButtonClick);
			// Starts invisible. Update raises the alpha only under the conditions it checks each
			// frame.
			infoButton.SetAlpha(0f, true);
			infoButton.interfaceAnimationSpeed = 10;
			UIUtils.ChangeStyleRecursively(infoButton.gameObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
			infoButton.Layout(this);
		}

		/// <summary>
		/// Leaves the current info object. Clicks are ignored while the slider, the object fade or
		/// the provider's camera animation is still running, so the transitions cannot overlap.
		/// </summary>
		private void BackButonClick(Button who)
		{
			if (switchObjectAnimation.Processing || switchAnimation.Processing || infoProvider.CameraAnimationProcessing)
				return;
			Audio.PlayClick();
			// The removal is deferred until the content has faded out. OnFinish is cleared at the
			// end so that later fades do not repeat this step.
			switchObjectAnimation.OnFinish = delegate {
				OnInfoItemOpen(null);
				// RemoveInfoObject returning false closes the panel. Otherwise ShowPanel is queued
				// for the end of the camera move, and the panel is rebuilt with no section opened.
				bool opened = !infoProvider.RemoveInfoObject();
				if (opened)
					Opened = false;
				else
				{
					infoProvider.ShowPanelOnCameraAnimationDone += ShowPanel;
					Prepare(true, false);
				}
				switchObjectAnimation.OnFinish = null;
			};
			switchObjectAnimation.StartAnimation(0f, 1f, Curve.NonLinear, animationDuration);
		}
		
		/// <summary>
		/// MenuLayout advances menu items by its own literal 52, not by this constant.
		/// </summary>
		private const int menuItemHeight = 50;
		private const float animationDuration = 0.3f;
		
		/// <summary>
		/// Seconds after the provider's last camera action during which ShortFactsLayout treats the
		/// camera as recently used.
		/// </summary>
		private const float infoTouchTimeLimit = 2f;
		
		private const float sliderPanelOpenBorderLandscape = 58f;
		private const float sliderPanelOpenBorderPortrait = 88f;

		/// <summary>
		/// Looks up every named child and instantiates the shadows, gallery and atlas prefabs. It
		/// also hooks up each click path, so every later method assumes these fields are filled.
		/// </summary>
		public override void Awake()
		{
			topBar = GameObject.Find("Interface").GetComponentInChildren<TopBar>();
			base.Awake();
			interiorView.OwnerButtonClick = x => OnButtonClick(x);
			interiorView.SetProvider(infoProvider);
			menuLandscape = menuPanel.GetChild<Control>("BackViewLandscape");
			// Each shadow is pushed to local z 100 inside its owner.
			GameObject shadow = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/PanelShadow"));
			shadow.transform.parent = menuLandscape.gameObject.transform;
			shadow.transform.localPosition = new Vector3(0, 0, 100);
			menuPortrait = menuPanel.GetChild<Control>("BackViewPortrait");
			GameObject shadowVertical = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/PanelShadowVertical"));
			shadowVertical.transform.parent = menuPortrait.gameObject.transform;
			shadowVertical.transform.localPosition = new Vector3(0, 0, 100);
			
			GameObject shadowVertical2 = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/PanelShadowVertical"));
			shadowVertical2.transform.parent = factView.gameObject.transform;
			shadowVertical2.transform.localPosition = new Vector3(0, 0, 100);
			// The facts shadow is flipped and re-anchored to the maximum side. Its vertical offset
			// is moved from BorderMin.y to BorderMax.y to match that anchor.
			shadowVertical2.transform.localEulerAngles = new Vector3(0, 0, 180);
			factShadow = shadowVertical2.GetComponent<Evrerel.Interface.Sprite>();
			factShadow.Anchor = new Control.anchor[] {Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE};
			factShadow.BorderMax.y = factShadow.BorderMin.y;
			factShadow.BorderMin.y = 0;

			// Tapping the facts strip shows another fact, or, for a locked object, takes the
			// unlock path instead.
			factView.gameObject.GetComponent<Button>().OnButtonClick += (a) => 
			{
				if (infoProvider.ObjectLocked())
					OnUnlockClick(factView);
				else
					factText.Text = infoProvider.GetFact();
			};
			((RateView)rateView).OnSubmit += () =>
			{
				// After a rating is submitted, the lists and the rate-or-facts choice are
				// refreshed without selecting a section to open.
				UpdateOnEnabled(false);
			};
			
			sliderPanel = this.GetChild<Control>("PanelSlider");
			sliderLandscape = sliderPanel.GetChild<Control>("BackViewLandscape");
			sliderPortrait = sliderPanel.GetChild<Control>("BackViewPortrait");
			slideButtonView = sliderPanel.GetChild<Control>("SlideButtonView");
			// Zero until OnLayout sets its width (landscape) or height (portrait) to 42.
			slideButtonView.DesignSize = Vector2.zero;
			slideButton = slideButtonView.GetChild<Button>("SlideButton");
			
			// The inspector value wins; the child lookup is only a fallback.
			if (sliderClippingPanel == null)
				sliderClippingPanel = mainView.GetChild<ClippingPanel>("InfoSliderClippingPanel");
			
			// The slide tab toggles only between the settled OPEN and CLOSED states. In HIDDEN or
			// any transition state it does nothing.
			slideButton.OnButtonClick = (a) => {
				if (SliderState == SliderState.OPEN)
				{
					CloseSlider(true);
				}
				else
				if (SliderState == SliderState.CLOSED)
				{
					OpenSlider(true);
				}
			};
			
			// hook up all menu item
			Transform menuTransform = menuScrollView.transform;
			// Menu children are named "Menu" plus a provider item name. The name is the identifier
			// passed to OnButtonClick, which strips the four-letter prefix.
			foreach (Transform child in menuTransform)
			{
				GameObject target = child.gameObject;
				if (target.name.StartsWith("Menu"))
				{
					target.GetComponent<Button>().OnButtonClick += (x) => {
						Audio.PlayClick();
						OnButtonClick(x);
					};
				}
			}
			
			genInfoList = mainView.GetChild<TextList>("TextList");
			mythList = mainView.GetChild<TextList>("MythList");
			tableList = mainView.GetChild<TableList>("TableList");
			infographicsList = mainView.GetChild<InfographicsList>("InfographicsList");
			interiorList = mainView.GetChild<TextList>("InteriorList");
			calendarView = mainView.GetChild<InfoCalendarView>("CalendarObjectView");
			
			// Clicking inside a list routes to its own menu name. Because that section is already
			// selected, OnButtonClick then toggles the slider through the slide tab.
			genInfoList.OnItemClickAction += () => OnButtonClick("MenuGenInfo");
			mythList.OnItemClickAction += () => OnButtonClick("MenuMyth");
			tableList.OnItemClickAction += () => OnButtonClick("MenuFigures");
			infographicsList.OnItemClickAction += () => OnButtonClick("MenuInfographics");
			interiorList.OnItemClickAction += () => OnButtonClick("MenuInterior");
			
			webWiki = mainView.GetChild<WebView>("WebWiki");
			// Only the wiki view is registered, so the loops over webViewList touch this one view.
			webViewList.Add(webWiki);

			foreach (WebView wv in webViewList)
			{
				WebViewInit(wv);
			}
			
			galleryVList = mainView.GetChild<GalleryVList>("GalleryList");
			galleryVList.pictureProvider = infoProvider.infoGalleryProvider;
			galleryVList.SetActive(false);

			atlasView = ((GameObject)Instantiate(
				Resources.Load("Prefabs/Interface/Info/Atlas/AtlasView"))).GetComponent<Control>();
			atlasView.transform.parent = mainView.transform;
			atlasView.SetActive(false);
			atlasView.GetComponent<AtlasView>().SetAtlasProvider(AtlasProvider.Instance);
			// Choosing an atlas feature or a mission closes the slider before the provider acts on
			// the choice.
			atlasView.GetComponent<AtlasView>().OnAtlasItemSelected += delegate(FeatureData item) {
				CloseSlider(true);
				infoProvider.AtlasItemSelected(item);
			};
			
			missionView = mainView.GetChild<MissionView>("MissionView");
			missionView.SetActive(false);
			missionView.GetComponent<MissionView>().OnMissionItemSelected += delegate(MissionData item) {
				CloseSlider(true);
				infoProvider.MissionItemSelected(item);
			};

			// The big gallery lives under this panel rather than mainView, so it is not one of the
			// children that UpdateSliderActiveView switches on and off.
			bigGalleryView = ((GameObject)Instantiate(
				Resources.Load("Prefabs/Interface/Info/BigGallery"))).GetComponent<BigGalleryView>();
			bigGalleryView.transform.parent = transform;
			bigGalleryView.ImageScaleMode = Evrerel.Interface.ScaleMode.ASPECT_FILL_TO_FIT;
			if (bigGalleryView != null)
			{
				bigGalleryView.SetActive(false);
				bigGalleryView.PictureProvider = infoProvider.infoGalleryProvider;
				bigGalleryView.CloseDelegate = HideBigGallery;
			}
			
			// Positions the facts strip once before the first OnLayout pass.
			ShortFactsLayout();
			
			menuPanel.SetActive(true);
			sliderPanel.SetActive(true);
			// The provider supplies the OnInfoItemOpen delegate through the out parameter.
			infoProvider.Init(out OnInfoItemOpen);
			infoProvider.PopulateGallery += PopulateGallery;
		}
		
		/// <summary>
		/// Web views start initialised but hidden and inactive. Update later decides their
		/// visibility each frame.
		/// </summary>
		private void WebViewInit(WebView wv)
		{
			wv.Init();
			wv.SetVisibility(false);
			wv.SetActive(false);
		}
		
		/// <summary>
		/// Arrow rotations in degrees for the selected menu item. OnLayout resets them per
		/// orientation: 0/180 in landscape, 270/90 in portrait.
		/// </summary>
		private float arrowAngleOpened = 180;
		private float arrowAngleClosed = 0;
		
		#region MonoBehaviour
		/// <summary>
		/// Overlap subtracted from the slider and menu sizes where they meet the top bar.
		/// </summary>
		public float BorderOverlay = 0f;
		

		/// <summary>
		/// Per frame: fades the info button, keeps web views in step with the slider and big
		/// gallery, and recolours the menu items.
		/// </summary>
		public override void Update()
		{
			base.Update();
			
			// The info button shows only when the provider asks for it, the missions view is the
			// active content and the slider is closed or hidden. It is scaled by the object fade,
			// so it vanishes with the content.
			infoButton.SetAlpha(infoProvider.ShowInfoButton &&
				activeSliderGameObject == missionView.gameObject &&
				(SliderState == SliderState.CLOSED || SliderState == SliderState.HIDDEN) ?
				1f * switchObjectAnimation.Current : 0f);
			// Accepts input only once it is more than half visible.
			infoButton.MouseControl = infoButton.alpha > 0.5f;
			
			// Stays active while either the target or the current alpha is non-zero, so a fade-out
			// can finish before the button is disabled.
			infoButton.SetActive(infoButton.TargetAlpha != 0f || infoButton.alpha != 0f); 
			
			infoButton.WidthLimit = get_size(true).x - 100;
			
			if (infoProvider.ShowInfoButton)
				infoButton.CaptionText = infoProvider.InfoButtonCaption;
			
			// A closed or hidden slider never keeps a web view running.
			if (SliderState == SliderState.HIDDEN || SliderState == SliderState.CLOSED)
				foreach (WebView wv in webViewList)
				{
					wv.SetActive(false);
				}

			foreach (WebView wv in webViewList)
			{
				// A web view is shown only while it is active in the hierarchy and the big gallery
				// exists but is not open.
				wv.SetVisibility(wv.gameObject.activeInHierarchy && (bigGalleryView != null && !bigGalleryView.gameObject.activeInHierarchy));
			}

			Transform menuTransform = menuScrollView.transform;
			foreach (Transform child in menuTransform)
			{
				GameObject target = child.gameObject;
				if (target.name.StartsWith("Menu"))
				{
					foreach (Transform ch in target.transform)
					{
						SpriteBase s = ch.GetComponent<SpriteBase>();
						// The "locked" badge keeps its own colour.
						if (s == null || s.name == "locked")
							continue;
						s.colorTag = (target.name == selectedItem) ? "infoSelectedSectionTextColor" : "infoUnselectedSectionTextColor";
						if (s.name == "arrow")
						{
							// Only the selected item's arrow turns, pointing to the opened angle
							// while the slider is open or opening. The other arrows are hidden
							// with alpha 0.
							if (target.name == selectedItem)
								s.transform.rotation = Quaternion.AngleAxis(
									SliderState == SliderState.OPEN || SliderState == SliderState.HIDE2OPEN || SliderState == SliderState.CLOSE2OPEN ? arrowAngleOpened : arrowAngleClosed,
									Vector3.forward);
							s.alpha = target.name == selectedItem ? 1 : 0;
						}
						if (s != null && s.colorTag != null && s.colorTag.Length > 0)
							s.color = Styles.Instance.ColorByKey(s.colorTag);
					}
				}
			}
		}
		#endregion
		
		#region Data

		/// <summary>
		/// 1 means the facts strip is fully out and 0 fully hidden, through the formula at the end
		/// of ShortFactsLayout.
		/// </summary>
		private float factProgress = 1;
		/// <summary>
		/// Reset to 0 in Prepare and read in MenuButtonClicked.
		/// </summary>
		private float rateProgress = 0;

		/// <summary>
		/// Slider movement: its Current is the 0..1 blend between sliderPosBegin and sliderPosEnd
		/// used by SliderLayout.
		/// </summary>
		AnimatedFloat switchAnimation = new AnimatedFloat();
		AnimatedFloat factAnimation = new AnimatedFloat();
		AnimatedFloat rateAnimation = new AnimatedFloat();
		/// <summary>
		/// Object-switch fade, multiplied into AppearanceProgress and into the info button's alpha.
		/// </summary>
		AnimatedFloat switchObjectAnimation = new AnimatedFloat();
		
		// correspondence index -> menu object
		SortedDictionary<int, GameObject> menuDict = new SortedDictionary<int, GameObject>();
		
		/// <summary>
		/// Panel size at the last full layout. OnLayout redoes the orientation setup only when the
		/// size differs from this.
		/// </summary>
		Vector2 infoSize = Vector2.zero;
		
		private InfoProvider infoProvider = InfoProvider.Instance;

		GalleryVList galleryVList;
		BigGalleryView bigGalleryView;
		TextList genInfoList;
		TextList interiorList;
		TextList mythList;
		TableList tableList;
		InfographicsList infographicsList;

		Control atlasView;
		
		[SerializeField]
		Control safeZoneControl;
		
		Control sliderPanel;
		Control sliderLandscape;
		Control sliderPortrait;
		
		[SerializeField]
		Control menuPanel;
		[SerializeField]
		Control menuPanelSafeZoneControl;
		
		[SerializeField]
		Control menuPanelFadeIcons;
		Control menuLandscape;
		Control menuPortrait;

		Control slideButtonView;
		Button slideButton;
		Button backButton;
		TopBar topBar;

		Control missionView;

		InfoCalendarView calendarView;

		[SerializeField]
		ClippingPanel sliderClippingPanel;
		WebView webWiki;
		[SerializeField]
		Control mainView;
		[SerializeField]
		Control factView;
		Evrerel.Interface.Sprite factShadow;
		[SerializeField]
		Control rateView;
		[SerializeField]
		InteriorView interiorView;
		DynamicButton infoButton;
		
		[SerializeField]
		ScrollView menuScrollView;
		[SerializeField]
		SpriteText factText;
		
		GameObject activeSliderGameObject;
		
		private string rateStr = string.Empty;
		/// <summary>
		/// Starts at float.MinValue so that the first RateLayout call always writes the banner
		/// offset.
		/// </summary>
		private float prevBannerProgress = float.MinValue;
		List<WebView> webViewList = new List<WebView>();
		
		/// <summary>
		/// Panel progress supplied from outside, used by Progress once the appearance reaches 1.
		/// </summary>
		public float ExternalProgress { get; set; }
		float _appearanceProgress = 0;
		public float AppearanceProgress
		{
			get
			{
				return _appearanceProgress;
			}
		}
		
		/// <summary>
		/// Ranges from -1 (hidden) to 0 (fully shown). While appearing it follows
		/// AppearanceProgress, so 0.25 gives -0.75, and a 60-wide landscape menu then sits at
		/// BorderMin.x -45.
		/// </summary>
		public float Progress
		{
			get
			{
				if (_appearanceProgress < 1)
				{
					return _appearanceProgress - 1;
				}
				else
				{
					return ExternalProgress - 1;
				}
			}
		}
		
		/// <summary>
		/// Slider border offsets at the start and end of the current switchAnimation. They are
		/// equal when the slider is parked.
		/// </summary>
		float sliderPosBegin = 0;
		float sliderPosEnd = 0;
		float sliderProgress = 0;
		
		/// <summary>
		/// Blends begin and end by switchAnimation.Current: begin -500, end 0 and Current 0.4 give
		/// -300. Min with Progress times the panel size keeps the slider off-screen while the whole
		/// panel is still appearing.
		/// </summary>
		public void SliderLayout()
		{
			float offset = switchAnimation.Current;
			float sizeToLimit = (1 - offset) * sliderPosBegin + offset * sliderPosEnd; 
			// In landscape the slider is anchored to the maximum x side and moved through
			// BorderMax.x; in portrait it is moved through BorderMin.y.
			if (UnityEngine.Screen.width > UnityEngine.Screen.height)
			{
				sliderPanel.BorderMax.x = Mathf.Min(sizeToLimit, Progress * sliderPanel.DesignSize.x);
			}
			else
			{
				sliderPanel.BorderMin.y = Mathf.Min(sizeToLimit, Progress * sliderPanel.DesignSize.y);
			}
			
			// sliderProgress rises from 0 to 1 as the slider becomes visible. In the hiding states
			// it is flipped, so it falls as the slider leaves.
			if (SliderState == SliderState.OPEN2HIDE ||
				SliderState == SliderState.CLOSE2HIDE ||
				SliderState == SliderState.HIDDEN)
			{
				sliderProgress = (1 - offset);
			}
			else
			{
				sliderProgress = offset;
			}
			
		}
		/// <summary>
		/// Animates the facts strip only while the slider is HIDDEN, because this is the only place
		/// factAnimation is advanced. HideFactsAndOpenSlider relies on the state staying HIDDEN
		/// until its OnFinish runs.
		/// </summary>
		public void ShortFactsLayout()
		{
			if (SliderState == SliderState.HIDDEN)
			{
				if (factAnimation.Processing)
				{
					factAnimation.Update(Time.deltaTime);
				}
				else
				{
					// Hidden facts come back with a new fact once the camera has been idle for
					// infoTouchTimeLimit seconds. Fully shown facts start animating out while the
					// camera was touched more recently.
					bool recentCameraAction = Time.realtimeSinceStartup - infoProvider.infoCameraLastActionTime < infoTouchTimeLimit;
					if (!recentCameraAction && factProgress == 0)
					{
						factAnimation.StartAnimation(1f, 0f, Curve.Linear, animationDuration);
						factText.Text = infoProvider.GetFact();
					}
					else
					if (recentCameraAction && factProgress == 1)
					{
						factAnimation.StartAnimation(0f, 1f, Curve.Linear, animationDuration);
					}
				}
				if (factAnimation.Processing)
					factProgress = factAnimation.Current;
			}
			else
			{
				factAnimation.StopAnimation();
			}
			// With sliderProgress 0, factProgress 0.5, appearance 1, strip 80 and shadow 10: (0.5
			// - 1) × 90 = -45, so half the strip and its shadow are off-screen.
			factView.BorderMin.y = (Mathf.Min (1 - sliderProgress, factProgress) * _appearanceProgress - 1) * (factView.DesignSize.y + factShadow.DesignSize.y);
		}
		
		/// <summary>
		/// progress here is 1 for a hidden banner: bannerProgress = (1 - progress) ×
		/// AppearanceProgress, and BorderMin.y = (bannerProgress - 1) × height.
		/// </summary>
		void RateLayout()
		{
			float progress = sliderProgress;
			// A settled, closed slider on a fully shown panel gives progress 0, so bannerProgress
			// is 1 and the banner sits at offset 0.
			if (SliderState == SliderState.CLOSED && AppearanceProgress == 1f)
			{
				progress = 0;
			}
			else
			if (SliderState == SliderState.OPEN2CLOSE || SliderState == SliderState.OPEN2HIDE)
			{
				progress = 1 - sliderProgress;
			}
			// While hidden, opening from hidden, or blocked by CloseAndOpenSlider, the banner is
			// held fully off-screen.
			if (SliderState == SliderState.HIDDEN || SliderState == SliderState.HIDE2OPEN || _blockRate)
			{
				progress = 1f;
			}
			// Recompute the banner offset only when its progress has changed, in either
			// orientation and whether the slider, its state or the appearance moved it.
			float bannerProgress = (1 - progress) * AppearanceProgress;
			if (prevBannerProgress != bannerProgress)
			{
				rateView.BorderMin.y = (bannerProgress - 1) * rateView.DesignSize.y;
				prevBannerProgress = bannerProgress;
			}
		}
		
		#endregion

		#region Inherited Layout
		/// <summary>
		/// Full orientation setup runs only on a size change. The menu slide, the animation steps
		/// and the four layout passes run on every call.
		/// </summary>
		public override void OnLayout()
		{
			bool landscape = !Device.IsPortrait;
			if (get_size(true) != infoSize)
			{
				float t; 
				if (landscape)
				{
					menuPanel.Anchor = new Control.anchor[2];
					menuPanel.BorderMax.x = 0;
					// The landscape menu is 60 wide plus the left safe-area inset divided by the
					// menu's PixelScale.
					menuPanel.DesignSize.x = 60 + ((menuPanelSafeZoneControl != null) ? SafeZones.GetInterfaceSafeZoneInsets().left / menuPanelSafeZoneControl.PixelScale : 0);
					menuPanel.DesignSize.y = (get_size(true).y - topBar.DesignSize.y);
					sliderPanel.Anchor = new Control.anchor[] {Control.anchor.MAX_SIDE, Control.anchor.BOTH_SIDE};
					sliderPanel.BorderMax.y = topBar.DesignSize.y - BorderOverlay;
					sliderPanel.BorderMin.y = 0;
					slideButtonView.Anchor = new Control.anchor[] {Control.anchor.MIN_SIDE, Control.anchor.BOTH_SIDE};
					slideButtonView.DesignSize.x = 42;
					mainView.BorderMin.x = 0;
					mainView.BorderMax.y = 0;
					factView.BorderMin.x = 60;
					rateView.BorderMin.x = 60;
					slideButtonView.transform.localEulerAngles = new Vector3(0, 0, 0);
					sliderPanel.DesignSize.x = (get_size(true).x - menuPanel.DesignSize.x - BorderOverlay);
					// Begin and end are set equal, so SliderLayout's result no longer depends on
					// switchAnimation.Current and the slider snaps to the new size. Both the
					// hidden and the closed families park it at minus the full width.
					if (SliderState == SliderState.HIDDEN ||
						SliderState == SliderState.CLOSE2HIDE ||
						SliderState == SliderState.OPEN2HIDE)
						sliderPosEnd = sliderPosBegin = t = -sliderPanel.DesignSize.x;
					else
					if (SliderState == SliderState.CLOSED ||
						SliderState == SliderState.HIDE2CLOSE ||
						SliderState == SliderState.OPEN2CLOSE)
						sliderPosEnd = sliderPosBegin = t = -sliderPanel.DesignSize.x;
					else
					if (SliderState == SliderState.OPEN ||
						SliderState == SliderState.HIDE2OPEN ||
						SliderState == SliderState.CLOSE2OPEN)
						sliderPosEnd = sliderPosBegin = t = 0;
					Transform menuTransform = menuScrollView.transform;
					arrowAngleClosed = 0;
					arrowAngleOpened = 180;
					foreach (Transform child in menuTransform)
					{
						GameObject target = child.gameObject;
						if (target.name.StartsWith("Menu"))
						{
							foreach (Transform ch in target.transform)
							{
								SpriteBase s = ch.GetComponent<SpriteBase>();
								if (s == null)
									continue;
								if (s.name == "arrow")
								{
									s.Anchor = new Control.anchor[] {Control.anchor.MAX_SIDE, Control.anchor.CENTER};
								}
							}
						}
					}
					// The vertical landscape menu scrolls past the bottom safe-area inset. The
					// portrait menu gets no inset.
					menuScrollView.maxInset = SafeZones.GetInterfaceSafeZoneInsets().bottom / menuScrollView.PixelScale;
				}
				else
				{
					menuPanel.Anchor = new Control.anchor[] {Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE};
					menuPanel.BorderMin.x = 0;
					menuPanel.BorderMax.x = 0;
					menuPanel.DesignSize.y = 60;
					sliderPanel.Anchor = new Control.anchor[] {Control.anchor.BOTH_SIDE, Control.anchor.MIN_SIDE};
					sliderPanel.BorderMax.y = 0;
					sliderPanel.BorderMin.x = sliderPanel.BorderMax.x = 0;
					slideButtonView.Anchor = new Control.anchor[] {Control.anchor.BOTH_SIDE, Control.anchor.MAX_SIDE};
					slideButtonView.DesignSize.y = 42;
					mainView.BorderMax.y = 0;
					mainView.BorderMin.x = 0;
					factView.BorderMin.x = 0;
					rateView.BorderMin.x = 0;
					slideButtonView.transform.localEulerAngles = new Vector3(0, 0, -90);
					sliderPanel.DesignSize.y = (get_size(true).y - menuPanel.DesignSize.y - topBar.DesignSize.y - BorderOverlay);
					if (SliderState == SliderState.HIDDEN ||
						SliderState == SliderState.CLOSE2HIDE ||
						SliderState == SliderState.OPEN2HIDE)
						sliderPosEnd = sliderPosBegin = t = -sliderPanel.DesignSize.y;
					else
					if (SliderState == SliderState.CLOSED ||
						SliderState == SliderState.HIDE2CLOSE ||
						SliderState == SliderState.OPEN2CLOSE)
						sliderPosEnd = sliderPosBegin = t = -sliderPanel.DesignSize.y;
					else
					if (SliderState == SliderState.OPEN ||
						SliderState == SliderState.HIDE2OPEN ||
						SliderState == SliderState.CLOSE2OPEN)
						sliderPosEnd = sliderPosBegin = t = 0;
					Transform menuTransform = menuScrollView.transform;
					arrowAngleClosed = 270;
					arrowAngleOpened = 90;
					foreach (Transform child in menuTransform)
					{
						GameObject target = child.gameObject;
						if (target.name.StartsWith("Menu"))
						{
							foreach (Transform ch in target.transform)
							{
								SpriteBase s = ch.GetComponent<SpriteBase>();
								if (s == null)
									continue;
								if (s.name == "arrow")
								{
									s.Anchor = new Control.anchor[] {Control.anchor.CENTER, Control.anchor.MIN_SIDE};
								}
							}
						}
					}
					menuScrollView.maxInset = 0;
				}
				infoSize = get_size(true);

					
				// The fade-icon overlay copies the menu's anchors, size and borders, except that
				// its x offset is fixed at 0.
				menuPanelFadeIcons.Anchor = menuPanel.Anchor;
				menuPanelFadeIcons.DesignSize = menuPanel.DesignSize;
				menuPanelFadeIcons.BorderMax = menuPanel.BorderMax;
				menuPanelFadeIcons.BorderMin = menuPanel.BorderMin;
				menuPanelFadeIcons.BorderMin.x = 0f;

				float bottomInset = SafeZones.GetInterfaceSafeZoneInsets().bottom;

				// Each scrolling list may scroll past the bottom safe-area inset, divided by that
				// list's PixelScale.
				galleryVList.maxInset = bottomInset / galleryVList.PixelScale;
				genInfoList.maxInset = bottomInset / genInfoList.PixelScale;
				interiorList.maxInset = bottomInset / interiorList.PixelScale;
				mythList.maxInset = bottomInset / mythList.PixelScale;
				tableList.maxInset = bottomInset / tableList.PixelScale;
				infographicsList.maxInset = bottomInset / infographicsList.PixelScale;
			}
			
			menuLandscape.SetActive(landscape);
			menuPortrait.SetActive(!landscape);
			
			sliderLandscape.SetActive(landscape);
			sliderPortrait.SetActive(!landscape);
			
			if (landscape)
			{
				// The landscape menu slides in from the left with Progress and is switched off
				// entirely at -1.
				menuPanel.BorderMin.x = Progress * menuPanel.DesignSize.x;
				menuPanel.SetActive(Progress != -1);
			}
			else
			{
				menuPanel.BorderMax.y = topBar.BorderMax.y + topBar.DesignSize.y - BorderOverlay;
			}
			
			// The animations are advanced before the layouts, so all four layouts use this frame's
			// values.
			if (switchAnimation.Processing)
				switchAnimation.Update(Time.deltaTime);
			if (this.switchObjectAnimation.Processing)
				this.switchObjectAnimation.Update(Time.deltaTime);
			SliderLayout();
			ShortFactsLayout();
			RateLayout();
			MenuLayout();
		}
		#endregion
		
		/// <summary>
		/// Keeps only activeSliderGameObject active among mainView's content children. "border" and
		/// any clipping panels are left alone. A null active object hides all content.
		/// </summary>
		private void UpdateSliderActiveView()
		{
			Transform activeChild = null;
			foreach (Transform child in mainView.transform)
			{
				if (child.name == "border" || child.gameObject.GetComponent<ClippingPanel>() != null)
					continue;
				
				bool obj = (child.gameObject == activeSliderGameObject);
				if (obj)
				{
					activeChild = child;
				}
				else
				{
					child.gameObject.SetActive(false);
				}
			}
			if (activeChild != null)
				activeChild.gameObject.SetActive(true);
		}

		/// <summary>
		/// reset rebuilds everything for the current object and parks the slider hidden. Without
		/// reset it only re-selects the content view named by the provider's InfoMode. Either way,
		/// a change of unit system since the last call refreshes the unit-dependent content.
		/// </summary>
		public void Prepare(bool reset, bool open)
		{
			if (reset)
			{
				if (!gameObject.activeSelf)
				{
					// An inactive panel gets its object fade pinned at full, so its next
					// appearance is not scaled down.
					switchObjectAnimation.StartAnimation(1f, 1f, Curve.Linear, 0);
				}
				// Forces the wiki page to be reloaded the next time its section is selected.
				wikiLoaded = false;
				InfoProvider.Instance.UpdateData(true);
				Analytics.LogEvent("InfoView", "Prepare", infoProvider.Tag);
				factProgress = 1f;
				rateProgress = 0f;
				SliderState = SliderState.HIDDEN;
				float t;
				// The slider starts parked at minus its full size. HideSlider(false) then runs
				// with zero duration and ends in HIDDEN.
				if (UnityEngine.Screen.width > UnityEngine.Screen.height)
				{
					sliderPosEnd = sliderPosBegin = t = -sliderPanel.get_size(true).x;
				}
				else
				{
					sliderPosEnd = sliderPosBegin = t = -sliderPanel.get_size(true).y;
				}
				HideSlider(false);
				UpdateOnEnabled(open);
			 } else {
				UpdateActiveSliderGameObject(infoProvider.InfoMode);
				UpdateSliderActiveView();
			 }

			bool isImperial = States.isImperial;
			bool isFahrenheit = States.isFahrenheit;
			
			// Both stored values are null before the first call, so the first Prepare never
			// triggers ResetContent.
			if ((_prevIsImperial.HasValue && isImperial != _prevIsImperial.Value)
			|| (_prevIsFahrenheit.HasValue && isFahrenheit != _prevIsFahrenheit.Value))
			{
				ResetContent();
			}
			
			_prevIsImperial = isImperial;
			_prevIsFahrenheit = isFahrenheit;
		}

		public override void WillOpen()
		{
			base.WillOpen ();
			if (bigGalleryView != null)
			{
				bigGalleryView.SetActive(false);
			}
		}

		public override void WillClose ()
		{
			base.WillClose ();
			if (null != rateView && rateView.isActiveAndEnabled)
				((RateView)rateView).Close();
		}

		/// <summary>
		/// Refills every list from the provider, chooses the rating banner or the facts strip, and
		/// rebuilds the menu. It then selects a section: the provider's InfoMode or the first
		/// available item, opening the slider only when open is true.
		/// </summary>
		private void UpdateOnEnabled(bool open)
		{
			Transform trans = menuScrollView.transform.Find("MenuObject");
			if (trans != null)
			{
				var icon = trans.transform.Find("icon").GetComponent<SpriteBase>();
				var icon3d = trans.transform.Find("iconNo3D").GetComponent<SpriteBase>();
				// The per-object Allowed3D flag chooses which of the two icons the object menu
				// item shows.
				icon.SetActive(infoProvider.Allowed3D);
				icon3d.SetActive(!infoProvider.Allowed3D);
			}

			genInfoList.Text = UIUtils.ColorizeHrefs( infoProvider.generalInfoBody, Styles.Instance.ColorByKey);
			genInfoList.Copyright = string.Empty;
			interiorList.Text = infoProvider.interiorBody;
			interiorList.Copyright = string.Empty;
			
			mythList.Text = infoProvider.mythBody;
			mythList.Copyright = infoProvider.mythLink;
			
			tableList.UpdateTable(infoProvider.figuresKeys, infoProvider.figuresValues);
			
			infographicsList.UpdateTable(infoProvider.infographicsItemsInfo, infoProvider.Tag);

			if (atlasView)
			{
				if (infoProvider.availableItems.Contains("Atlas"))
				{
					// The atlas and missions views are active only while Prepare runs. Afterwards
					// they are left inactive until UpdateSliderActiveView chooses one.
					atlasView.SetActive(true);
					atlasView.GetComponent<AtlasView>().Prepare (infoProvider.Tag, infoProvider.Radius);
					atlasView.SetActive(false);
				}
				else
				{
					atlasView.SetActive(false);
				}
			}
			if (missionView)
			{
				if (infoProvider.availableItems.Contains("Missions"))
				{
					missionView.SetActive(true);
					missionView.GetComponent<MissionView>().Prepare (infoProvider.objectMissions);
					missionView.SetActive(false);
				}
				else
				{
					missionView.SetActive(false);
				}
			}

			if (calendarView)
			{
				calendarView.Events = infoProvider.calendarEvents;
				calendarView.Provider = CalendarProvider.Instance;
				calendarView.ShowObjectEvents();
			}
			
			UpdateMenuItems();
			menuScrollView.ScrollToItem(0, 0, false);
			// The rating banner takes priority. Facts appear only when no rating is available, and
			// only one of the two is ever active.
			if (infoProvider.RateAvailable)
			{
				factView.SetActive(false);
				rateView.SetActive(true);
			}
			else
			{
				rateView.SetActive(false);
				if (infoProvider.FactsAvailable)
				{
					factText.Text = infoProvider.GetFact();
					factView.SetActive(true);
				}
				else
				{
					factView.SetActive(false);
				}
			}
			
			// Clearing the selection stops the following OnButtonClick from being treated as a
			// repeat click, which would only toggle the slider.
			selectedItem = string.Empty;
			if (open) {
				// InfoMode carries the "Menu" prefix, which is stripped to check it against
				// availableItems.
				if (!string.IsNullOrEmpty(infoProvider.InfoMode) && infoProvider.availableItems.Contains(infoProvider.InfoMode.Substring(4))) {
					OnButtonClick (infoProvider.InfoMode);
					foreach (int index in menuDict.Keys) {
						Control c = menuDict [index].GetComponent<Control> ();
						if (c.name == infoProvider.InfoMode) {
							// Scrolls to the offset that MenuLayout has just given this item
							// (BorderMax.y in landscape, BorderMin.x in portrait), with the
							// current displacement removed.
							menuScrollView.ScrollToPos (((UnityEngine.Screen.width > UnityEngine.Screen.height) ? c.BorderMax.y : c.BorderMin.x) - menuScrollView.Displacement, false, false);
						}
					}
				}
				else if (infoProvider.availableItems.Count > 0) {
					string s = "Menu" + infoProvider.availableItems [0];
					OnButtonClick (s, true);
				}
			} else {
				if (infoProvider.availableItems.Count > 0) {
					string s = "Menu" + infoProvider.availableItems [0];
					OnButtonClick (s, false);
				}
			}
			UpdateSliderActiveView();
			PopulateGallery();
		}

		/// <summary>
		/// Refreshes only the content that depends on the unit settings: the figures table, the
		/// infographics and the calendar.
		/// </summary>
		public void ResetContent()
		{
			InfoProvider.Instance.UpdateData(false);
			if (tableList)
			{
				tableList.UpdateTable(infoProvider.figuresKeys, infoProvider.figuresValues);
			}

			if (infographicsList)
			{
				infographicsList.UpdateTable(infoProvider.infographicsItemsInfo, infoProvider.Tag);
			}

			if (calendarView != null) {
				calendarView.ResetContent ();
			}
		}

		/// <summary>
		/// Release all references to textures and free memory
		/// </summary>
		private void UnloadContent() {
			if (infographicsList != null)
				infographicsList.UnloadContent();
		}
		
		/// <summary>
		/// Hides the web views and deactivates every content child of mainView.
		/// </summary>
		public override void OnDisableImplEvrerel()
		{
			foreach (WebView wv in webViewList)
			{
				wv.SetVisibility(false);
			}
			activeSliderGameObject = null;
			UpdateSliderActiveView();
		}

		/// <summary>
		/// Shows each "Menu" child whose name is in availableItems and keys it by that index,
		/// hiding the rest. Each shown item's "locked" badge follows the provider's lock state.
		/// </summary>
		void UpdateMenuItems()
		{
			menuDict.Clear();
			Transform menuTransform = menuScrollView.transform;
			foreach (Transform child in menuTransform)
			{
				GameObject target = child.gameObject;
				if (target.name.StartsWith("Menu"))
				{
					string menuItemName = target.name.Substring(4);
					
					int itemIndex = infoProvider.availableItems.FindIndex(delegate(string s) { return s == menuItemName; });
					if (itemIndex >= 0 && itemIndex <= infoProvider.availableItems.Count)
					{
						target.SetActive(true);
						menuDict.Add(itemIndex, target);
						Transform locked = target.transform.Find("locked");
						if (locked)
						{
							locked.gameObject.SetActive(InfoProvider.Instance.ItemLocked(menuItemName));
						}
					}
					else
					{
						target.SetActive(false);
					}
				}
			}
			menuScrollView.ResetContent();
			MenuLayout ();
		}
		
		private void AddGalleryItem()
		{
			menuDict.Clear();
			UpdateMenuItems();
		}
		
		/// <summary>
		/// Only the wiki section loads a page. wikiLoaded stops reloads until the next
		/// Prepare(true, …).
		/// </summary>
		void PrepareWebView(WebView wv, string menuName)
		{
			if (menuName == "MenuWiki")
			{
				wv.LoadURL(infoProvider.wikiUrlString);
				wikiLoaded = true;
			}
		}

		/// <summary>
		/// Stacks the visible menu items 52 units apart in provider order. The content length drops
		/// the last 2 units of border, so 5 items give 258.
		/// </summary>
		public void MenuLayout()
		{
			float height = menuDict.Keys.Count * 52 - 2; // decrease by border width
			menuScrollView.ContentSize = height;
			// Dimension 1 scrolls vertically in landscape; 0 is used in portrait.
			menuScrollView.Dimension = (UnityEngine.Screen.width < UnityEngine.Screen.height) ? 0 : 1;
			
			float displacement = menuScrollView.Displacement;

			if (UnityEngine.Screen.width < UnityEngine.Screen.height) {
				// In portrait, a short row is centred: a screen 1000 pixels wide at PixelScale 2
				// is 500 units, and with 258 of content the row shifts by 121.
				displacement += Mathf.Max ((UnityEngine.Screen.width / PixelScale - height) / 2f, 0); 
			}
			displacement = WholePixel(displacement);
			foreach (int index in menuDict.Keys)
			{
				Control c = menuDict[index].GetComponent<Control>();
				if (UnityEngine.Screen.width > UnityEngine.Screen.height)
				{
					c.Anchor = new Control.anchor[] {Control.anchor.CENTER, Control.anchor.MAX_SIDE};
					c.BorderMax.y = displacement;
					c.BorderMin.x =  0;
				}
				else
				{
					c.Anchor = new Control.anchor[] {Control.anchor.MIN_SIDE, Control.anchor.CENTER};
					c.BorderMin.x = displacement;
					c.BorderMax.y =  0;
				}
				if (c.gameObject.layer != menuScrollView.ItemLayer)
					c.gameObject.SetLayerRecursively (menuScrollView.ItemLayer);
					
				displacement += 52;
			}
		}

		/// <summary>
		/// Fades the content back in after a camera move. It unsubscribes itself, so each
		/// subscription runs once.
		/// </summary>
		private void ShowPanel()
		{
			switchObjectAnimation.OnFinish = delegate {
				switchObjectAnimation.OnFinish = null;
			};
			switchObjectAnimation.StartAnimation(1f, 0f, Curve.NonLinear, animationDuration);
			InfoProvider.Instance.ShowPanelOnCameraAnimationDone -= ShowPanel;
		}

		public bool Opened {
			get {
				return gameObject.activeSelf;
			}
			// Only closing has an effect, through the interface's CloseInfo. Setting true does
			// nothing.
			set {
				if (Opened == value)
					return;
				if (!value)
				{
					InterfaceScript.Instance.CloseInfo();
				}
			}
		}

		public override void OnBackButtonPressed ()
		{
			BackHandler ();
		}

		/// <summary>
		/// Back goes first to the calendar while it can still step back, then closes the big
		/// gallery, and only then closes the panel.
		/// </summary>
		void BackHandler() {
			if (infoProvider.InfoMode == "MenuCalendar" && !calendarView.CantGoBack) {
				calendarView.OnBackButtonPressed ();
			} else if (bigGalleryView != null && bigGalleryView.gameObject.activeSelf) {
				HideBigGallery ();
			} else {
				Opened = false;
			}
		}

		public override void DidOpen ()
		{
			base.DidOpen ();
		}

		public override void DidClose()
		{
			base.DidClose();
			// The selection is forgotten and textures are unloaded only when the interface has
			// left info mode. Web views are deactivated on every close.
			if (!InterfaceScript.Instance.IsInfo)
			{
				selectedItem = string.Empty;
				prevItem = string.Empty;
				if (OnInfoItemOpen != null)
					OnInfoItemOpen(null);
				UnloadContent();
			}
			foreach (WebView wv in webViewList)
			{
				wv.SetActive(false);
			}
		}

		/// <summary>
		/// Loads the gallery media for the provider's GalleryTag. When there is any, the menu is
		/// rebuilt.
		/// </summary>
		public void PopulateGallery()
		{
			if (galleryVList)
			{
				galleryVList.galleryMediaIds = infoProvider.infoGalleryProvider.MediaListByObjectTag(infoProvider.GalleryTag);
				galleryVList.ResetContent ();
				if (galleryVList.galleryMediaIds.Count > 0)
					AddGalleryItem();
			}
		}
		
		private void OnButtonClick(Button sender)
		{
			OnButtonClick(sender.name);
		}
		
		/// <summary>
		/// senderName is a menu item name with the "Menu" prefix, or "InfoButton". open overrides
		/// whether the slider opens for the chosen section; null uses MenuButtonClicked's default.
		/// </summary>
		public void OnButtonClick(string senderName, bool? open = null)
		{
			if (senderName == "InfoButton")
			{
				// The info button fades the content out first. At the end of the fade it adds the
				// object, queues ShowPanel for the end of the camera move and rebuilds with a
				// section opened.
				switchObjectAnimation.OnFinish = delegate {
					switchObjectAnimation.OnFinish = null;
					InfoProvider.Instance.ShowPanelOnCameraAnimationDone += ShowPanel;
					infoProvider.AddInfoObject();
					Prepare(true, true);
				};
				switchObjectAnimation.StartAnimation(0f, 1f, Curve.NonLinear, animationDuration);
				return;
			}
			// Selecting the current section again only toggles the slider through the slide tab's
			// handler.
			if (selectedItem == senderName)
			{
				Analytics.LogEvent("InfoMenuButton", "SwitchSlider", senderName);
				slideButton.OnButtonClick(slideButton);
				return;
			}
			string shortName = senderName.Substring(4);
			// A locked section is not opened and takes the back button's path instead.
			if (InfoProvider.Instance.ItemLocked(shortName))
			{
				backButton.OnButtonClick(backButton);
				return;
			}
			if (OnInfoItemOpen != null)
				OnInfoItemOpen(senderName);
			prevItem = selectedItem;
			selectedItem = senderName;

			Analytics.LogEvent("InfoMenuButton", "ChangeMode", senderName);
			MenuButtonClicked(senderName, open);
		}

		WebView GetWebForButtonName(string btnName)
		{
			if (btnName == "MenuWiki")
				return webWiki;
			return null;
		}

		/// <summary>
		/// Maps a menu name to its content view. The object section has no slider content, and any
		/// other unknown name falls through to the web lookup, which knows only the wiki.
		/// </summary>
		Control GetViewForButtonName(string buttonName) {
			if (buttonName == "MenuObject") {
				return null;
			}
			if (buttonName == "MenuGallery") {
				return galleryVList;
			}
			if (buttonName == "MenuGenInfo") {
				return genInfoList;
			}
			if (buttonName == "MenuInterior") {
				return interiorList;
			}
			if (buttonName == "MenuAtlas") {
				return atlasView;
			}
			if (buttonName == "MenuMissions") {
				return missionView;
			}
			if (buttonName == "MenuMyth") {
				return mythList;
			}
			if (buttonName == "MenuFigures") {
				return tableList;
			}
			if (buttonName == "MenuInfographics") {
				return infographicsList;
			}
			if (buttonName == "MenuCalendar") {
				return calendarView;
			}

			return GetWebForButtonName (buttonName);
		}

		void UpdateActiveSliderGameObject(string buttonName) {
			Control foundGO = GetViewForButtonName (buttonName);
			activeSliderGameObject = (foundGO != null) ? foundGO.gameObject : null;
		}

		private string selectedItem;
		private string prevItem;
		
		/// <summary>
		/// Makes the section's view active, resets its scroll, and then chooses how the slider
		/// reaches its new state. The top-bar title becomes the object title, followed by " - " and
		/// the localized section name for any section except the object.
		/// </summary>
		public void MenuButtonClicked(string btnName, bool? open)
		{
			bool animate = false;
			bool openSlider;
			
			UpdateActiveSliderGameObject (btnName);
			
			// The object section has no slider content. It only shows a fresh fact and hides the
			// slider.
			if (btnName == "MenuObject")
			{
				factText.Text = infoProvider.GetFact();
				animate = false;
			}
			else
			if (btnName == "MenuGallery")
			{
				galleryVList.ScrollToItem(0, 0, false);
				animate = true;
			}
			else if (btnName == "MenuGenInfo")
			{
				genInfoList.ScrollToItem(0, 0, false);
				animate = true;
			}
			else if (btnName == "MenuInterior")
			{
				interiorList.ScrollToItem(0, 0, false);
				animate = true;
			}
			else if (btnName == "MenuAtlas")
			{
				animate = true;
			}
			else if (btnName == "MenuMissions")
			{
				animate = true;
			}
			else if (btnName == "MenuMyth")
			{
				mythList.ScrollToItem(0, 0, false);
				animate = true;
			}
			else if (btnName == "MenuFigures")
			{
				tableList.ScrollToItem(0, 0, false);
				animate = true;
			}
			else if (btnName == "MenuInfographics")
			{
				infographicsList.ScrollToItem(0, 0, false);
				animate = true;
			}
			else if (btnName == "MenuCalendar")
			{
				animate = true;
			}
			else
			{
				if (btnName == "MenuWiki" && !wikiLoaded)
				{
					PrepareWebView(webWiki, "MenuWiki");
				}
				animate = true;
			}
			

			if (animate)
			{
				// Atlas and Interior default to a closed slider with only the tab showing. Every
				// other section opens unless open says otherwise.
				bool openDefault = (btnName != "MenuAtlas") && (btnName != "MenuInterior");
				openSlider = (open == null) ? openDefault : (bool)open;
				// From HIDDEN, any visible facts or rating banner is animated away first, and the
				// slider moves when that finishes. A slider that is open or still moving is closed
				// and then reopened with the new content.
				if (SliderState == SliderState.HIDDEN && factProgress != 0)
				{
					HideFactsAndOpenSlider(openSlider);
				}
				else
				if (SliderState == SliderState.HIDDEN && rateProgress != 0 && rateView.isActiveAndEnabled)
				{
					HideRateAndOpenSlider(openSlider);
				}
				else
				if (SliderState == SliderState.CLOSED || SliderState == SliderState.HIDDEN)
				{
					if (openSlider)
						OpenSlider(true);
					else {
						UpdateSliderActiveView();
						CloseSlider(false);
					}
				}
				else
				{
					CloseAndOpenSlider(openSlider);
				}
			}
			else
			{
				// The hide is instant when there was no previous selection.
				if (SliderState != SliderState.HIDDEN)
					HideSlider(prevItem != string.Empty);
			}
			
			topBar.Title.Text = infoProvider.Title + ( selectedItem != "MenuObject" ? " - " + infoProvider.LocalizeItem(selectedItem) : string.Empty);
			MenuLayout();
		}

		public void ShowBigGallery(int imageIndex) {
			if (bigGalleryView != null)
			{
				// The big gallery takes the same media list as the thumbnail list, then grows the
				// chosen picture from its thumbnail's position and size.
				bigGalleryView.pictures = infoProvider.infoGalleryProvider.MediaListByObjectTag(infoProvider.GalleryTag).ToArray ();
				bigGalleryView.SetActive (true);
				bigGalleryView.ShowImage(imageIndex, galleryVList.GetPicturePos(imageIndex, bigGalleryView), galleryVList.PictureSize);
			}
		}

		public void HideBigGallery() {
			if (bigGalleryView != null)
			{
				// Scrolls to the thumbnail's row (index 7 with 3 per row is row 2) and lays the
				// list out, so the closing image shrinks onto the thumbnail's current position.
				galleryVList.ScrollToItem (0, bigGalleryView.index / galleryVList.PicsInRow, false);
				galleryVList.Layout (mainView);
				bigGalleryView.CloseImage(galleryVList.GetPicturePos(bigGalleryView.index, bigGalleryView), galleryVList.PictureSize);
			}
		}

		private bool wikiLoaded = false;
		
		#region Slider animation
		
		/// <summary>
		/// The panel's own open/close state is multiplied by the object fade, so a panel state of 1
		/// and a fade of 0.5 give 0.5.
		/// </summary>
		public override void UpdateAppearanceProgress(float animationState)
		{
			_appearanceProgress = animationState * switchObjectAnimation.Current;
		}
		
		/// <summary>
		/// Set by CloseAndOpenSlider for its whole close-then-reopen run, so that RateLayout keeps
		/// the banner hidden during the swap.
		/// </summary>
		private bool _blockRate = false;
		
		public override PanelAnchorType PanelAnchorX
		{
			get { return PanelAnchorType.Custom; }
		}
		
		void OnUnlockClick(Control c)
		{
			backButton.OnButtonClick(backButton);
		}

		/// <summary>
		/// The new content is activated before the move, so it is visible while the slider slides
		/// in from its current border offset to 0.
		/// </summary>
		void OpenSlider(bool animated)
		{

			UpdateSliderActiveView();

			switchAnimation.OnFinish = delegate {
				SliderState = SliderState.OPENED;
			};
			SliderState = (SliderState == SliderState.CLOSED) ? SliderState.CLOSE2OPEN : SliderState.HIDE2OPEN;
			if (UnityEngine.Screen.width > UnityEngine.Screen.height) {
				sliderPosBegin = sliderPanel.BorderMax.x;
			} else {
				sliderPosBegin = sliderPanel.BorderMin.y;
			}
			sliderPosEnd = 0;
			switchAnimation.StartAnimation(1f, 0f, Curve.Linear, animated ? animationDuration : 0);
		}

		/// <summary>
		/// Parks the slider so that only the slide tab stays on screen: a 600-wide panel with a
		/// 42-wide tab ends at -558.
		/// </summary>
		public void CloseSlider(bool animated)
		{
			switchAnimation.OnFinish = delegate {
				SliderState = SliderState.CLOSED;
			};
			SliderState = (SliderState == SliderState.OPEN) ? SliderState.OPEN2CLOSE : SliderState.HIDE2CLOSE;
			if (UnityEngine.Screen.width > UnityEngine.Screen.height)
			{
				sliderPosBegin = sliderPanel.BorderMax.x;
				sliderPosEnd = -sliderPanel.get_size(true).x + slideButtonView.get_size(true).x;
			} else {
				sliderPosBegin = sliderPanel.BorderMin.y;
				sliderPosEnd = -sliderPanel.get_size(true).y + slideButtonView.get_size(true).y;
			}
			switchAnimation.StartAnimation(1f, 0f, Curve.Linear, animated ? animationDuration : 0);
		}
		
		/// <summary>
		/// Moves the slider fully off-screen, to minus its full size.
		/// </summary>
		private void HideSlider(bool animated)
		{
			switchAnimation.OnFinish = delegate {
				SliderState = SliderState.HIDDEN;
			};

			SliderState = (SliderState == SliderState.OPEN) ? SliderState.OPEN2HIDE : SliderState.CLOSE2HIDE;
			if (UnityEngine.Screen.width > UnityEngine.Screen.height)
			{
				sliderPosBegin = sliderPanel.BorderMax.x;
				sliderPosEnd = -sliderPanel.get_size(true).x;
			} else {
				sliderPosBegin = sliderPanel.BorderMin.y;
				sliderPosEnd = -sliderPanel.get_size(true).y;
			}
			switchAnimation.StartAnimation(1f, 0f, Curve.Linear, animated ? animationDuration : 0);
		}
		
		/// <summary>
		/// Runs in two phases: close to the tab, swap the content, then open again or settle
		/// closed. The second OnFinish replaces the first, so the OPENED state and the release of
		/// _blockRate happen only at the very end.
		/// </summary>
		private void CloseAndOpenSlider(bool doOpenSlider)
		{
			Debug.Log("CLOSE AND OPEN slider");
			_blockRate = true;
			switchAnimation.OnFinish = delegate {
				UpdateSliderActiveView();
				if (doOpenSlider)
				{
					switchAnimation.OnFinish = delegate {
						_blockRate = false;
						SliderState = SliderState.OPENED;
					};
					SliderState = SliderState.CLOSE2OPEN;
					if (UnityEngine.Screen.width > UnityEngine.Screen.height)
					{
						sliderPosBegin = sliderPanel.BorderMax.x;
					} else {
						sliderPosBegin = sliderPanel.BorderMin.y;
					}
					sliderPosEnd = 0;
					switchAnimation.StartAnimation(1f, 0f, Curve.Linear, animationDuration);
				}
				else
				{
					_blockRate = false;
					CloseSlider(false);
				}
			};
			SliderState = SliderState.OPEN2CLOSE;
			if (UnityEngine.Screen.width > UnityEngine.Screen.height)
			{
				sliderPosBegin = sliderPanel.BorderMax.x;
				sliderPosEnd = -sliderPanel.get_size(true).x + slideButtonView.get_size(true).x;
			} else {
				sliderPosBegin = sliderPanel.BorderMin.y;
				sliderPosEnd = -sliderPanel.get_size(true).y + slideButtonView.get_size(true).y;
			}
			switchAnimation.StartAnimation(1f, 0f, Curve.Linear, animationDuration);
		}
		
		/// <summary>
		/// Stops any running facts animation and animates the strip away. The content swap and
		/// slider move wait for that animation's OnFinish.
		/// </summary>
		private void HideFactsAndOpenSlider(bool doOpenSlider)
		{
			factAnimation.StopAnimation();
			factAnimation.OnFinish = delegate {
				UpdateSliderActiveView();
				factAnimation.OnFinish = null;
				if (doOpenSlider)
				{
					if (UnityEngine.Screen.width > UnityEngine.Screen.height)
					{
						sliderPosBegin = sliderPanel.BorderMax.x;
					} else {
						sliderPosBegin = sliderPanel.BorderMin.y;
					}
					sliderPosEnd = 0;
					SliderState = SliderState.HIDE2OPEN;
					switchAnimation.OnFinish = delegate {
						SliderState = SliderState.OPENED;
					};
					switchAnimation.StartAnimation(1f, 0f, Curve.Linear, animationDuration);
				}
				else
				{
					CloseSlider(false);
				}
			};
			factAnimation.StartAnimation(0, 1f, Curve.Linear, animationDuration);
		}
		
		/// <summary>
		/// Same sequence as the facts variant, using the rating banner's animation.
		/// </summary>
		private void HideRateAndOpenSlider(bool doOpenSlider)
		{
			rateAnimation.StopAnimation();
			rateAnimation.OnFinish = delegate {
				UpdateSliderActiveView();
				rateAnimation.OnFinish = null;
				if (doOpenSlider)
				{
					if (UnityEngine.Screen.width > UnityEngine.Screen.height)
					{
						sliderPosBegin = sliderPanel.BorderMax.x;
					} else {
						sliderPosBegin = sliderPanel.BorderMin.y;
					}
					sliderPosEnd = 0;
					SliderState = SliderState.HIDE2OPEN;
					switchAnimation.OnFinish = delegate {
						SliderState = SliderState.OPENED;
					};
					switchAnimation.StartAnimation(1f, 0f, Curve.Linear, animationDuration);
				}
				else
				{
					CloseSlider(false);
				}
			};
			rateAnimation.StartAnimation(0, 1f, Curve.Linear, animationDuration);
			Debug.LogError("RateAnimation.StartAnimation 1 -> 0");
		}
		
		#endregion
		
		/// <summary>
		/// The panel's bottom offset moves, and interiorView gets the opposite value: 30 here gives
		/// -30 there.
		/// </summary>
		public void UpdateBorderMin(float newBorder)
		{
			this.BorderMin.y = newBorder;
			if (interiorView != null)
			{
				interiorView.BorderMin.y = -newBorder;
			}
		}

		/// <summary>
		/// Unit settings seen by the previous Prepare call. They stay null until the first call.
		/// </summary>
		private System.Nullable<bool> _prevIsImperial;
		private System.Nullable<bool> _prevIsFahrenheit;
	}
}
