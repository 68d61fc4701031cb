using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The event's text in the info panel, in three rows: an empty row over the event's picture
	/// (its full-screen button), the title and date with the back and view buttons, and the
	/// description. Scrolling the first row away collapses the picture (fakeOffset).
	/// </summary>
	public class InfoCalendarInfoList : CalendarInfoList
	{
		[SerializeField]
		Control _pictureItem;

		[SerializeField]
		Button _fullscreenButton;

		[SerializeField]
		Control _titleItem;

		[SerializeField]
		SpriteText _titleControl;

		[SerializeField]
		SpriteText _dateControl;

		[SerializeField]
		Button _backButton;

		public Button BackButton { get { return _backButton; } }

		public Button FullscreenButton { get { return _fullscreenButton; } }

		/// <summary>
		/// How far the picture row is scrolled away: 0 at the top, 1 once it is out of view.
		/// </summary>
		public float fakeOffset
		{
			get { return _pictureItem.DesignSize.y > 0 ? Mathf.Clamp01(scrollPosition / _pictureItem.DesignSize.y) : 1f; }
		}

		public void SetTitleAndDate(string title, string date)
		{
			_titleControl.Text = title;
			_dateControl.Text = date;
			ResetContent();
			ScrollToPos(0);
		}

		public override int ItemCount(int section)
		{
			return 3;
		}

		public override float GetItemSpace(int section, int index)
		{
			switch (index)
			{
			case 0:
				return _pictureItem.DesignSize.y;
			case 1:
				return _titleItem.DesignSize.y;
			default:
				return _textControlItem.DesignSize.y;
			}
		}

		public override Control CreateItem(int section, int index)
		{
			Control item = index == 0 ? _pictureItem : (index == 1 ? _titleItem : _textControlItem);
			item.SetActive(true);
			return item;
		}

		public override bool IsViewButtonHidden
		{
			set
			{
				_viewButton.SetActive(!value);
				base.IsViewButtonHidden = value;
			}
		}
	}
}
