using System;
using System.Collections;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Interface set for time setting
	/// </summary>
	public class TimePickView : Control
	{
	    [SerializeField]
	    private Panel _ownerPanel;
		[SerializeField]
		private SpriteText _warningText;

		/// <summary>
		/// Time picker
		/// </summary>
		public DrumTimePicker timePicker;

		/// <summary>
		/// Confirmation button
		/// </summary>
		public Button confirmButton;

		private string _formatText;

		private bool _useAmPm;

		/// <summary>
		/// time setting success event
		/// </summary>
		public Func<bool> SettingTime;

		/// <summary>
		/// Date select event
		/// </summary>
		public event Action<double, Action> JdSelected;

		/// <summary>
		/// Warning text format
		/// </summary>
		public string FormatText
		{
			get
			{
				// The localized format is looked up once, on first read, and cached; later reads
				// reuse it even if the language changes.
				return (_formatText = _formatText ?? Localization.Localize("TIME_LIMITED_FOR_OBJECT"));
			}
		}

		/// <summary>
		/// Initializes the GameObject and its components before the first frame update.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			this._useAmPm = Device.Is12HourFormat;
			UpdateText();
			this.confirmButton.OnButtonClick = new Button.OnClickDelegate(this.ConfirmButton_OnButtonClick);
		}

		/// <summary>
		/// Confirmation button event processing
		/// </summary>
		/// <param name="button">A button.</param>
		private void ConfirmButton_OnButtonClick(Button button)
		{
			Action onselect_close = () =>
			{
				var close_success = true;
				if (SettingTime != null)
				{
					// SettingTime can veto the close by returning false; with no handler the view
					// always closes.
					close_success = SettingTime();
				}
				if (close_success)
				{
				    if (_ownerPanel != null)
				    {
				        _ownerPanel.Close();
				    }
				    else
				    {
				        // Without an owner panel, the view just hides its own GameObject.
				        gameObject.SetActive(false);
				    }
				}
			};
			if (JdSelected != null)
			{
				// The handler gets the selected Julian date and the close action; the view closes
				// only if the handler invokes that action.
				JdSelected(timePicker.Time.JD, onselect_close);
			}
			else
			{
				onselect_close();
			}
		}

		/// <summary>
		/// Update warning text
		/// </summary>
		public void UpdateText()
		{
			if (this._warningText == null)
			{
				return;
			}
			// Every read reaches SkyCore.selection.SelectedObject, so a selection must exist
			// whenever the text is refreshed.
			this._warningText.Text = FormatText.Replace("%OBJECTNAME%", SkyCore.selection.SelectedObject.ShortTitle).Replace("%timeMin%", new TimeStruct(TimeManager.Instance.MinJD).Format(_useAmPm)).Replace("%timeMax%", new TimeStruct(TimeManager.Instance.MaxJD).Format(_useAmPm));
			StartCoroutine(FixWarningHeight());
		}

		/// <summary>
		/// Fix warning text height
		/// </summary>
		private IEnumerator FixWarningHeight()
		{
			// Waits for the end of the frame so the new text and the view size are settled before
			// measuring.
			yield return new WaitForEndOfFrame();
			Vector2 simpleSize = this._warningText.GetTextSizeSimple(this._warningText.Text);
			float textAreaWidth = this.size.x - this._warningText.BorderMin.x - this._warningText.BorderMax.x;
			// Estimated line count: a 500-wide single line in a 200-wide area gives ceil(2.5) = 3
			// lines.
			float mult = (float)Math.Ceiling(simpleSize.x / textAreaWidth);

			// Allows 1.5 times the single-line height per line, e.g. 3 lines of height 20 give 90.
			float h = 1.5f * simpleSize.y * ((int)mult);
			this._warningText.DesignSize = new Vector2(this._warningText.DesignSize.x, (int)h);
		}
	}
}
