/*
 * Shows one calendar event with its picture, and opens that picture in a BigGalleryView overlay
 * that grows out of the picture's place on screen. Init wires the back, fullscreen and gallery
 * buttons and creates the overlay once, inactive. UpdateData sets the title, date and picture from
 * the current event. The picture gets a 16:9 height from its width until the image arrives, and
 * then the image's own aspect. OpenBigGallery and HideBigGallery pass the overlay the picture's
 * rectangle so the grow and shrink line up with it.
 */
using UnityEngine;
using Evrerel.Service.Gallery;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
    public class InfoCalendarEventView : CalendarEventView
    {
        [SerializeField]
        InfoCalendarPicture _imageControl;

        [SerializeField]
        Button _bigGalleryButton;

        protected override bool Init()
        {
            if (!base.Init())
            {
                return false;
            }

            if (InfoList is InfoCalendarInfoList)
            {
                (InfoList as InfoCalendarInfoList).BackButton.OnButtonClick += BackButtonClicked;
            }

            _imageControl.imageUpdated += ImageUpdated;
            _bigGalleryView = ((GameObject) Instantiate(Resources.Load("Prefabs/Interface/Info/BigGallery"))).GetComponent<BigGalleryView>();
            _bigGalleryView.transform.parent = transform;
            _bigGalleryView.ImageScaleMode = Evrerel.Interface.ScaleMode.ASPECT_FILL_TO_FIT_CALINFO;
            _bigGalleryView.Anchor = new Control.anchor[] { Control.anchor.NONE, Control.anchor.NONE };

            if (_bigGalleryView != null)
            {
                _bigGalleryView.SetActive(false);
                _bigGalleryView.PictureProvider = Provider.imageProvider;
                _bigGalleryView.CloseDelegate = HideBigGallery;
            }

			(_infoList as InfoCalendarInfoList).FullscreenButton.OnButtonClick = OpenBigGallery;
            if (_bigGalleryButton != null)
            {
                _bigGalleryButton.OnButtonClick = OpenBigGallery;
            }

            return true;
        }

        void BackButtonClicked(Button sender)
        {
            Audio.PlayClick();
            CalendarView.DismissAnimated();
        }

        public override void UpdateData()
        {
            base.UpdateData();

            var provider = Provider;
            var eventData = Event;

            (_infoList as InfoCalendarInfoList).SetTitleAndDate(provider.Formatter.FormatName(eventData), provider.Formatter.FormatDate(eventData));
            if (!string.IsNullOrEmpty(eventData.MediaID))
            {
                // Events with a media ID request the picture under the medium_2_ prefix, and
                // events without one clear the picture.
                SetImage(provider.imageProvider, "medium_2_" + eventData.MediaID);
            }
            else
            {
                SetImage(provider.imageProvider, null);
            }
            (_infoList as InfoCalendarInfoList).IsViewButtonHidden = provider.IsViewEventButtonHidden(eventData);
        }

        public void SetImage(CalendarImageProvider provider, string imageId)
        {
            // The provider's target thumbnail width is taken from the control's current width
            // before it initialises.
            provider.targetThumbWidth = (int)_imageControl.GetSize(false).x;
            _imageControl.Initialize(provider, imageId);
            _imageControl.ImageMode = Evrerel.Interface.ScaleMode.ASPECT_FIT;

            if (_imageControl.ImageId != null)
            {
                var size = _imageControl.GetSize(true);
                // Placeholder height is 16:9 of the width, truncated, so a width of 300 gives 168.
                _imageControl.DesignSize = new Vector2(size.x, (int)(size.x * 9 / 16.0f));
            }
            else
            {
                _imageControl.DesignSize = Vector2.zero;
            }
        }

        void ImageUpdated()
        {
            if (_imageControl.ImageId != null)
            {
                var size = _imageControl.GetSize(true);
                var imSize = _imageControl.ImageSize;
                // Height follows the loaded image's aspect, so width 300 with a 1024x768 image
                // gives 225.
                _imageControl.DesignSize = new Vector2(size.x, (int)(size.x * imSize.y / imSize.x));
            }
            else
            {
                _imageControl.DesignSize = Vector2.zero;
            }
        }

        Vector2 GetPicturePos(BigGalleryView bigGalleryView)
        {
            var pictureSize = _imageControl.GetSize(false);
            var pictureOrigin = _imageControl.GetPosition();
            var bigGalleryOrigin = bigGalleryView.GetPosition();
            var bigGallerySize = bigGalleryView.GetSize(false);
            // Picture position relative to the overlay, shifted by half the difference between the
            // overlay and picture sizes, then divided by the overlay's pixel scale into its design
            // units.
            return (pictureOrigin - bigGalleryOrigin + bigGallerySize * 0.5f - pictureSize * 0.5f) / bigGalleryView.PixelScale;
        }

        void OpenBigGallery(Button sender)
        {
            // Opening is refused while the picture is more than 0.05 into its mode progress, or
            // when it has no media.
            if (_imageControl.modeProgress > 0.05f || !_imageControl.HasMedia)
            {
                return;
            }

            if (_bigGalleryView != null)
            {
                _bigGalleryView.pictures = new[] { _imageControl.ImageId };
                // The overlay covers the whole screen in design units and is centred on this view.
                _bigGalleryView.DesignSize = new Vector2(Screen.width, Screen.height) / PixelScale;
                _bigGalleryView.BorderMin = (-GetPosition()) / PixelScale + GetSize(false) * 0.5f / PixelScale - _bigGalleryView.DesignSize * 0.5f;
                _bigGalleryView.SetActive(true);
                _bigGalleryView.ShowImage(0, GetPicturePos(_bigGalleryView), _imageControl.GetSize(true));
            }
        }

        public override void HideBigGallery()
        {
            if (_bigGalleryView != null)
            {
                _bigGalleryView.CloseImage(GetPicturePos(_bigGalleryView), _imageControl.GetSize(true));
            }
        }

        public override void OnLayout()
        {
            if (_imageControl != null && _infoList != null)
            {
                // Ties the picture's mode progress to the info list's fakeOffset on every layout.
                _imageControl.modeProgress = (_infoList as InfoCalendarInfoList).fakeOffset;
            }
        }
    }
}
