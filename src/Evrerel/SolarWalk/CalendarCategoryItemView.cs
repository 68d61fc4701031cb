/*
 * A list item button that shows a text label and an icon cut from a material subregion, and
 * exposes a separate detail button.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Represents one item in CalendarCategoryView's list.
	/// </summary>
	public class CalendarCategoryItemView : Button
	{
		const int BORDER_BEFORE_TEXT = 8;
		
		[SerializeField]
		SpriteText _textControl;
		
		[SerializeField]
		Sprite _iconControl;
		
		[SerializeField]
		Button _detailButton;

		public Button DetailButton { get { return _detailButton; } }
	
		
		public int Index { get; set; }
		
		public string Text { get { return _textControl.Text; } set { _textControl.Text = value; } }
		
		
		
		/// <summary>
		/// Does nothing when the icon or its material is missing, so the previous icon stays
		/// visible. Otherwise it copies the subregion rectangle into the UV fields, sets the
		/// material and then zeroes uv_size.
		/// </summary>
		public void SetIcon(MaterialSubregion icon)
		{
			if (icon == null || icon.Material == null)
			{
				return;
			}
			
			_iconControl.uv_left = icon.Rect.x;
			_iconControl.uv_top = icon.Rect.y;
			_iconControl.uv_width = icon.Rect.width;
			_iconControl.uv_height = icon.Rect.height;
			
			_iconControl.SetMaterial(icon.Material);
			_iconControl.uv_size = Vector2.zero;
		}
	}
}
