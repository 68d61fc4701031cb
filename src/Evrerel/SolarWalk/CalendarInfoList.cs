/*
 * A scrolling list holding a text block and a view button; its layout pass applies any pending
 * text and reacts to size changes. SetText only stores the string and raises a flag. The next
 * OnLayout copies the text into the control, restyles it, rebuilds the content and scrolls to the
 * top. Toggling IsViewButtonHidden also rebuilds the content and scrolls to the top.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{

	public class CalendarInfoList : ListControl
	{
		[SerializeField]
		protected SpriteText _textControl;
		[SerializeField]
		protected Control _textControlItem;
		[SerializeField]
		protected Button _viewButton;

		public Button ViewButton { get { return _viewButton; } }

		[SerializeField]
		protected Control _viewButtonItem;
		
		protected Control ViewButtonItem { get { return _viewButtonItem; } }
		
		Vector2 prevSize = Vector2.zero;
		string textString;
		
		bool _shouldUpdateTexts = false;
		
		
		/// <summary>
		/// Sets the item sizes before base.OnLayout so the list layout uses them.
		/// </summary>
		override public void OnLayout()
		{
			_textControl.SetExpectedWidth(get_size(true).x - _textControl.BorderMin.x - _textControl.BorderMax.x);
			
			// The text item's height is the text height plus its two vertical borders; for
			// example, 100 plus 8 and 8 gives 116.
			_textControlItem.DesignSize = new Vector2(_textControlItem.DesignSize.x, _textControl.DesignSize.y + _textControl.BorderMin.y + _textControl.BorderMax.y);		
			
			var btnText = _viewButton.GetComponentsInChildren<SpriteText>(true)[0];
			var width = btnText.GetTextWidth(btnText.Text);
			width = EvenSize(WholePixel(width));
			btnText.DesignSize.x = width;
			// The button is at least 120 units wide and grows beyond that to fit its content.
			_viewButton.DesignSize.x = Mathf.Max(120f, _viewButton.get_sufficient_size(includeBorders: false).x);
			
			if (_shouldUpdateTexts)
			{
				_shouldUpdateTexts = false;
				_textControl.Text = textString;
				
				UIUtils.ChangeStyleRecursively(_textControl.gameObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
				
				// An empty or null text collapses the text control to zero height.
				if (string.IsNullOrEmpty(textString)) _textControl.DesignSize = new Vector2(_textControl.DesignSize.x, 0);
				
				ResetContent();
				ScrollToPos(0);
			}
			
			// On a size change, the bottom inset is recomputed from the safe-zone insets in design
			// units and the list jumps back to its first item.
			if (prevSize != get_size(true))
			{
				prevSize = get_size(true);

				maxInset = SafeZones.GetInterfaceSafeZoneInsets().bottom / PixelScale;
				
				ResetContent();
				ScrollToItem(0, 0);
			}
			
			base.OnLayout();
		}
		
		override public bool WillItemDestroy(Control ctrl, int section, int index)
		{
			return false;
		}
		
		public void SetText(string text)
		{
			textString = text;

			_shouldUpdateTexts = true;
		}
		
		
		
		protected bool _isViewButtonHidden;
		public virtual bool IsViewButtonHidden
		{
			get
			{
				return _isViewButtonHidden;
			}
			
			set
			{
				// Setting the same value does nothing; otherwise the content is rebuilt and
				// scrolled to the top.
				if (value == _isViewButtonHidden)
				{
					return;
				}
				
				_isViewButtonHidden = value;

				
				ResetContent();
				ScrollToPos(0);
			}
		}
	}
}
