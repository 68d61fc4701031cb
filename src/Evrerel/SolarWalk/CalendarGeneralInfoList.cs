/*
 * Three-row info list for one event: row 0 holds the image and its fullscreen button, row 1 the
 * date and the view button, row 2 the description text. Each row is an existing control, and
 * GetItemSpace recomputes its height from the inner control plus its vertical borders. Any change
 * to the image (a new id, a loaded size, a new top offset) resets the content, scrolls to the top
 * and lays out again. ShowFullscreenImage and HideBigGallery move the gallery out from the
 * picture's place and back to it.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
public class CalendarGeneralInfoList : CalendarInfoList
{
	[SerializeField]
	GalleryPicture _imageControl;

	[SerializeField]
	Control _imageControlItem;

	[SerializeField]
	Button _fullscreenButton;

	[SerializeField]
	Control _dateControlItem;

	[SerializeField]
	SpriteText _dateControl;

	float _originalDateAndButtonItemHeight;

	public Button FullscreenButton {
		get { return _fullscreenButton; }
	}

	public override void Awake ()
	{
		base.Awake ();

		// Recorded before GetItemSpace can raise the row, so it stays the row's minimum while the
		// view button shows.
		_originalDateAndButtonItemHeight = _dateControlItem.DesignSize.y;
	}

	void Start ()
	{
		// Subscribed here and then run once right away, so an image set before Start still sizes
		// its row.
		_imageControl.imageUpdated += ImageUpdated;
		ImageUpdated ();
	}

	public override float GetItemSpace (int section, int index)
	{
		int space;
		switch (index) {
		case 0:
			space = (int)UpdateHeight (_imageControlItem, _imageControl, true);
			break;
		case 1:
			// An empty date gives the row zero space. While the view button shows, the row keeps
			// at least its original height: an inner height of 30 against an original of 44 gives
			// 44.
			float shownHeight = UpdateHeight (_dateControlItem, _dateControl, !string.IsNullOrEmpty(_dateControl.Text));
			if (!IsViewButtonHidden) {
				float difference = _originalDateAndButtonItemHeight;
				shownHeight = Mathf.Max (shownHeight, difference);
				_dateControlItem.DesignSize.y = shownHeight;
			}
			space = (int)shownHeight;
			break;
		case 2:
			space = (int)UpdateHeight (_textControlItem, _textControl, true);
			break;
		default:
			// Only indexes 0 to 2 exist, matching ItemCount.
			throw new System.InvalidOperationException ();
		}

		return space;
	}

	float UpdateHeight (Control item, Control control, bool show)
	{
		// Item height is the inner height plus the top and bottom borders, and the returned value
		// is truncated to whole units.
		item.DesignSize = new Vector2 (item.DesignSize.x, control.DesignSize.y + control.BorderMin.y + control.BorderMax.y);

		return show ? (int)item.DesignSize.y : 0;
	}

	public override Control CreateItem (int section, int index)
	{
		Control item = null;

		switch (index) {
		case 0: 
			item = _imageControlItem;
			break;
		case 1: 
			item = _dateControlItem;
			break;
		case 2: 
			item = _textControlItem;
			break;
		}
		// Index must be 0 to 2; any other index leaves item null.
		item.SetActive (true);

		return item;
	}

	public void SetImage (CalendarImageProvider provider, string imageId)
	{
		// Set before Initialize so the thumbnail is requested at the control's width.
		provider.targetThumbWidth = (int)_imageControl.size.x;
		_imageControl.Initialize (provider, imageId);
		_imageControl.ImageMode = Evrerel.Interface.ScaleMode.ASPECT_FIT;
		_imageControl.IsThumb = true;

		if (_imageControl.ImageId != null) {
			Vector2 itemSize = _imageControl.size;
			Vector2 imageSize = _imageControl.ImageSize;
			if (imageSize != Vector2.zero) {
				// Keeps the aspect ratio across the width: a width of 320 with a 1024 by 768 image
				// gives 240. With no size known yet it uses 16:9, so 320 gives 180.
				_imageControl.DesignSize = new Vector2 (itemSize.x, itemSize.x * imageSize.y / imageSize.x);
			} else {
				_imageControl.DesignSize = new Vector2 (itemSize.x, (int)(itemSize.x * 9.0f / 16.0f));
			}
			_fullscreenButton.SetActive (true);
		} else {
			_imageControl.DesignSize = Vector2.zero;
			_fullscreenButton.SetActive (false);
		}

		ResetContent ();
		ScrollToPos (0f, false, false);
        
		OnLayout ();
	}

	public void SetDate(CalendarEvent e)
	{
		if (e != null) {
			_dateControl.Text = CalendarProvider.Instance.Formatter.FormatDate (e);
		} else {
			_dateControl.Text = string.Empty;
		}
	}

	void ImageUpdated ()
	{
		if (_imageControl.ImageId != null) {
			Vector2 itemSize = _imageControl.size;
			Vector2 imageSize = _imageControl.ImageSize;
			// Same sizing as SetImage, except that only the width guards the division.
			if (imageSize.x != 0f) {
				_imageControl.DesignSize = new Vector2 (itemSize.x, itemSize.x * imageSize.y / imageSize.x);
			} else {
				_imageControl.DesignSize = new Vector2 (itemSize.x, (int)(itemSize.x * 9.0f / 16.0f));
			}
			_fullscreenButton.SetActive (true);
		} else {
			_imageControl.DesignSize = Vector2.zero;
			_fullscreenButton.SetActive (false);
		}

		ResetContent ();
		ScrollToPos (0f, false, false);

		OnLayout ();
	}

	public void ShowFullscreenImage (BigGalleryView bigGalleryView)
	{
		// Does nothing while the picture has no media.
		if (!_imageControl.HasMedia) {
			return;
		}
		if (bigGalleryView != null) {
			bigGalleryView.pictures = new string[] { _imageControl.ImageId };
			bigGalleryView.SetActive (true);
			bigGalleryView.ShowImage (0, GetPicturePos (bigGalleryView), _imageControl.DesignSize);
		}
	}

	public void HideBigGallery (BigGalleryView bigGalleryView)
	{
		if (bigGalleryView != null) {
			bigGalleryView.CloseImage (GetPicturePos (bigGalleryView), _imageControl.DesignSize);
		}
	}

	Vector2 GetPicturePos (BigGalleryView bigGalleryView)
	{
		Vector2 pictureSize = _imageControl.size;
		Vector2 picturePos = _imageControl.position;
		Vector2 bigGalleryPos = bigGalleryView.position;
		Vector2 bigGallerySize = bigGalleryView.size;
		// Combines the picture's and the gallery's positions and half sizes, then converts the
		// result to gallery design units by dividing by the gallery's PixelScale.
		return (picturePos - bigGalleryPos + bigGallerySize * 0.5f - pictureSize * 0.5f) / bigGalleryView.PixelScale;
	}

	public int ImageTopOffset {
		// The image's top border in whole units; the setter lays out again only when the value
		// changes.
		get { return (int)_imageControl.BorderMax.y; }
		set {
			if (_imageControl.BorderMax.y ==  value) {
				return;
			}
			_imageControl.BorderMax = new Vector2 (_imageControl.BorderMax.x, value);
			ResetContent ();
			ScrollToPos (0f, false, false);
			OnLayout ();
		}
	}

	public override int ItemCount (int section)
	{
		return 3;
	}

	public override bool IsViewButtonHidden {
		set {
			// Toggles the button, then stores the flag in the base, where GetItemSpace reads it
			// for row 1.
			_viewButton.SetActive (!value);
			base.IsViewButtonHidden = value;
		}
	}
}
}
