/*
 * A calendar subview for choosing a custom time. Each time it is presented, it runs Init, lets the
 * provider fill the TimePickView, and refreshes the picker's text. Each time it is dismissed, it
 * stops the time picker. Init looks up the title text, back button and wait wheel in the title
 * bar, hides the wheel, and sets the picker's SettingTime callback. Both the back button and
 * setting a time dismiss the calendar with animation. OnLayout sizes the set button to fit its
 * label, at a width of at least 120 px.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;

namespace Evrerel.SolarWalk
{
	public class CalendarTimePickView : CalendarSubview
	{
		// input control
		[SerializeField]
		TimePickView _timeViewPick;
		/////////////////////////////////////////////////
		SpriteText _titleControl;
		
		[SerializeField]
		NavigationBar _titleBar;

		Button _backButton;
		[SerializeField]
		Button _setButton;

		public CalendarTimePickView()
		{
		
		}
		
		public TimePickView TimePickView
		{
			get
			{
				return _timeViewPick;
			}
		}

		public override void OnLayout()
		{
			base.OnLayout();
			
			// Takes the first SpriteText under the set button, inactive ones included. Indexing
			// throws if there is none.
			var textControl = _setButton.GetComponentsInChildren<SpriteText>(true)[0];
			
			var drawableTextWidth = textControl.GetTextWidth(textControl.Text);
			var whole = WholePixel(drawableTextWidth);
			var even = EvenSize(whole);
			textControl.DesignSize.x = (float)even;
			
			// The button is at least 120 px wide, or wider if its content needs more.
			_setButton.DesignSize.x = Mathf.Max(120/*px*/, _setButton.get_sufficient_size(false, true).x);
		}

		protected override bool Init()
		{
			// UpdateView calls Init on every presentation. The wiring below runs only when
			// base.Init returns true.
			if(!base.Init())
			{
				return false;
			}
			
			_titleControl = _titleBar.transform.Find("CalendarTitle").GetComponent<SpriteText>();
			_titleControl.Text = Localization.Localize("CALENDAR_CUSTOM_TIME");

			_backButton = _titleBar.transform.Find("BackButton").GetComponent<Button>();
			_backButton.OnButtonClick += BackButtonClicked;
			
			var navigationWaitWheel = _titleBar.transform.Find("NavigationWaitWheel").GetComponent<SimpleWaitWheel>();
			navigationWaitWheel.SetActive(false);
			
			UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

			_timeViewPick.SettingTime = TimePickView_SettingTime;

			return true;
		}

		void UpdateView()
		{
			// Init's result is ignored, so the provider update still runs when Init returns false.
			Init();

			var provider = this.Provider;
			// Without a provider, the picker keeps its current values.
			if(provider!=null)
			{
				provider.UpdateTimePicker(_timeViewPick);
				_timeViewPick.UpdateText();
			}
		}

		public override void WillBePresented(CalendarSubview previousView)
		{
			base.WillBePresented(previousView);

			UpdateView();
		}

		public override void WillBeDismissed(CalendarSubview nextView)
		{
			base.WillBeDismissed(nextView);

			// Stops the time picker as the view leaves.
			_timeViewPick.timePicker.Stop();
		}

		void BackButtonClicked(Button sender)
		{
			Audio.PlayClick();
			CalendarView.DismissAnimated();
		}
		
		bool TimePickView_SettingTime()
		{
			CalendarView.DismissAnimated();
			return false;
		}

	}
}
