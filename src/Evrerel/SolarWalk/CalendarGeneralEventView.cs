/*
 * Event detail screen that adds an image, a date and a fullscreen gallery to the base event view.
 * Init wires the info list's fullscreen button and creates a BigGallery under this view, hidden
 * until that button is pressed. UpdateData then passes the current event's media and date to the
 * info list and lays it out again. Back closes an open gallery first and otherwise dismisses the
 * calendar.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
public class CalendarGeneralEventView : CalendarEventView
{
	protected override bool Init ()
	{
		if (!base.Init ()) {
			return false;
		}

		((CalendarGeneralInfoList)_infoList).FullscreenButton.OnButtonClick = FullscreenButtonClicked;

		// Instantiated once per view from Resources. It uses the same image provider that
		// UpdateData passes to the info list.
		_bigGalleryView = (((GameObject)Instantiate (Resources.Load ("Prefabs/Interface/Info/BigGallery")))
			.GetComponent<BigGalleryView> ());
		_bigGalleryView.transform.parent = transform;
		_bigGalleryView.ImageScaleMode = Evrerel.Interface.ScaleMode.ASPECT_FIT;
		_bigGalleryView.Anchor = new Control.anchor[2];
		if (_bigGalleryView != null) {
			_bigGalleryView.SetActive (false);
			_bigGalleryView.PictureProvider = Provider.imageProvider;
			_bigGalleryView.CloseDelegate = HideBigGallery;
		}

		// Restyles the whole subtree, including the gallery just parented here, from the shared
		// colour and font tables.
		UIUtils.ChangeStyleRecursively (transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

		return true;
	}

	public override void UpdateData ()
	{
		base.UpdateData ();

		var provider = Provider;
		var evt = Event;

		var infoList = (CalendarGeneralInfoList)_infoList;

		if (!string.IsNullOrEmpty (evt.MediaID)) {
			// The image id is "medium_2_" plus the media id. An event without media passes null,
			// which clears the image and hides the fullscreen button.
			infoList.SetImage (provider.imageProvider, "medium_2_" + evt.MediaID);
		} else {
			infoList.SetImage (provider.imageProvider, null);
		}
		infoList.SetDate(evt);

		// Lays out again because the image and the date can change row heights.
		infoList.Layout (infoList.parent);
	}

	void FullscreenButtonClicked (Button sender)
	{
		Audio.PlayClick ();
		// Sizes the gallery to the whole screen in design units by dividing pixels by PixelScale.
		// The offset combines this view's position and half size with half the gallery size, in
		// the same units.
		_bigGalleryView.DesignSize = new Vector2 ((float)Screen.width, (float)Screen.height) / PixelScale;
		_bigGalleryView.BorderMin = -position / PixelScale + size * 0.5f / PixelScale - _bigGalleryView.DesignSize * 0.5f;

		((CalendarGeneralInfoList)_infoList).ShowFullscreenImage (_bigGalleryView);
	}

	public override void HideBigGallery()
	{
		((CalendarGeneralInfoList)_infoList).HideBigGallery (_bigGalleryView);
	}

	public override void WillBePresented (CalendarSubview previousView)
	{
		base.WillBePresented (previousView);
	}

	public override void WillBeDismissed (CalendarSubview previousView)
	{
		base.WillBeDismissed (previousView);
	}

	public void OnBackButtonPressed ()
	{
		BackHandler ();
	}

	void BackHandler ()
	{
		// While the gallery is open, back only closes it; a later press dismisses the calendar.
		if (_bigGalleryView != null && _bigGalleryView.gameObject.activeSelf) {
			HideBigGallery ();
		} else {
			Audio.PlayClick ();
			CalendarView.DismissAnimated ();
		}
	}
}
}
