/*
 * Builds the detail screen for one news item from a picture, the scrolling info list, and a
 * navigation bar with share and translate buttons. SetNews loads the image, resets to the original
 * wording and fills the info list. The translate button toggles the wording and reloads the list.
 * Each OnLayout passes the list's FakeOffset to the picture as modeProgress, resizes the picture
 * when the view size changes, and advances the fade of the bar and info list.
 */
using System;
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.Service.Gallery;
using Evrerel.Service.NewsFeed;

namespace Evrerel.Interface.NewsFeed
{
    public class NewsFeedDetailView : Control
    {
        [SerializeField]
        private NewsFeedDetailPicture pictureControl;

        [SerializeField]
        private NewsFeedDetailInfo infoControl;

        [SerializeField]
        private NavigationBar bar;

        [SerializeField]
        private Button fullScreenButton;

        /// <summary>
        /// Height over width of the picture; the default 0.5625 is 9:16.
        /// </summary>
        [SerializeField]
        private float imageAspect = 0.5625f;

        private NewsFeedItem item;

        private Button translateButton;

        private Button shareButton;

        private Control detailBarRightContainer;

        private AnimatedFloat fullScreenAnimation;

        private Vector2 prevSize = default(Vector2);

        private bool isTranslated;

        public override void Awake()
        {
            base.Awake();
            this.pictureControl.imageUpdated += new Action(this.OnImageUpdated);
            base.transform.ChangeStyleRecursively(new Func<string, Color>(Styles.Instance.ColorByKey), new Func<string, int>(Styles.Instance.FontSizeByKey));
            this.bar.ForceInit();
            this.InitBarButtons();
            this.fullScreenAnimation = new AnimatedFloat();
            // Thumbnail width requested from the image provider: 102 scaled by the pixel scale.
            Singleton<NewsFeedProvider>.Instance.ImageProvider.targetThumbWidth = (int)(102f * Utils.PixelScale(1));
        }

        private void InitBarButtons()
        {
            this.detailBarRightContainer = this.bar.GetChild<Control>("DetailNavigationRight", false);
            this.shareButton = this.detailBarRightContainer.GetChild<Button>("ShareButton", false);
            this.shareButton.OnButtonClick = delegate(Button _)
            {
                this.OnShareButtonClick();
            };
            this.translateButton = this.detailBarRightContainer.GetChild<Button>("TranslateButton", false);
            this.translateButton.OnButtonClick = delegate(Button _)
            {
                this.OnTranslateButtonClick();
            };
            // During Awake there is no item yet, so UpdateTranslation only sets the button label
            // here.
            this.isTranslated = false;
            this.UpdateTranslation();
        }

        private void UpdateTranslateButton()
        {
            if (this.item == null)
            {
                return;
            }
            // The translate button appears only for items that have a translation.
            bool translated = NewsFeedFormatter.IsTranslated(this.item);
            this.translateButton.SetActive(translated);
            // The container fits the share button plus, when shown, the translate button and its
            // gap, e.g. 44 + 44 + 8 = 96.
            this.detailBarRightContainer.DesignSize.x = this.shareButton.DesignSize.x + ((!translated) ? 0f : (this.translateButton.DesignSize.x + this.translateButton.BorderMax.x));
        }

        public void SetNews(NewsFeedProvider provider, NewsFeedItem item)
        {
            // An empty media id is passed on as null, which SetImage treats as having no picture.
            string imageId = (!string.IsNullOrEmpty(item.MediaID)) ? item.MediaID : null;
            this.SetImage(provider.ImageProvider, imageId);
            // Every new item starts in its original wording. item must be assigned before
            // UpdateTranslateButton, which does nothing while it is null.
            this.item = item;
            this.isTranslated = false;
            this.UpdateTranslateButton();
            string key = (!this.isTranslated) ? "LocalizationTranslate" : "LocalizationOriginal";
            this.TranslateButtonText = Localization.Localize(key, "newsfeed");
            this.infoControl.SetNews(item, this.isTranslated);
            this.shareButton.SetActive(item.CanBeShared);
        }

        public void FreeResources()
        {
            this.pictureControl.DestroyTexture();
        }

        /// <summary>
        /// An inactive view falls back to the original wording. The label names the action:
        /// Translate while showing the original, Original while translated. The list is reloaded
        /// only when the view is active and holds an item.
        /// </summary>
        private void UpdateTranslation()
        {
            if (!base.isActiveAndEnabled)
            {
                this.isTranslated = false;
            }
            string key = (!this.isTranslated) ? "LocalizationTranslate" : "LocalizationOriginal";
            this.TranslateButtonText = Localization.Localize(key, "newsfeed");
            if (base.isActiveAndEnabled && this.item != null)
            {
                this.infoControl.SetNews(this.item, this.isTranslated);
            }
        }

        private void OnTranslateButtonClick()
        {
            Audio.PlayClick();
            this.isTranslated = !this.isTranslated;
            this.UpdateTranslation();
        }

        private string TranslateButtonText
        {
            set
            {
                // The normal and pressed labels get the same text inside a 64 × 64 box, and both
                // are registered again as the button's two states.
                SpriteText textNormal = this.translateButton.GetChild<SpriteText>("TextNormal", false);
                SpriteText textPressed = this.translateButton.GetChild<SpriteText>("TextPressed", false);
                this.translateButton.SetButtonStates(textNormal.transform, textPressed.transform);
                textNormal.SetExpectedWidthAndHeight(64f, 64f);
                textNormal.Text = value;
                textPressed.SetExpectedWidthAndHeight(64f, 64f);
                textPressed.Text = value;
            }
        }

        private void OnShareButtonClick()
        {
            Audio.PlayClick();
            string text = Localization.Localize("NewsFeedEmailSubject");
            // The subject comes from localization, with the app name and the news title put in for
            // the placeholders.
            text = text.Replace("%APP_NAME%", Application.productName).Replace("%NEWS_TITLE%", this.item.Name);
            Sharing.Instance.ShareActivity(this.item.Name, text, this.item.ShareURL, ShareProvider.GetSharingMessageTag(), null, "text/plain");
        }

        /// <summary>
        /// Ignored when there is no item or while a fade is running. An item with a video plays it
        /// full screen instead. Otherwise the fade runs between 1 − current and current over 0.25
        /// s, where current is 1 while the bar is visible.
        /// </summary>
        private void OnFullScreenButtonClick()
        {
            if (this.item == null)
            {
                return;
            }
            if (this.fullScreenAnimation.Processing)
            {
                return;
            }
            if (string.IsNullOrEmpty(this.item.VideoURL))
            {
                int current = (!this.IsFullScreen) ? 0 : 1;
                this.fullScreenAnimation.StartAnimation(1 - current, current, Curve.Linear, 0.25f);
            }
            else
            {
                Handheld.PlayFullScreenMovie(this.item.VideoURL, Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit);
            }
        }

        private void SetImage(GalleryImageProvider provider, string imageId)
        {
            this.pictureControl.Initialize(provider, imageId);
            this.pictureControl.ImageMode = ScaleMode.ASPECT_FIT;
            Vector2 imageSize = this.pictureControl.ImageSize;
            // The previous aspect is kept when the image width is zero.
            if (imageSize.x > 0f)
            {
                // e.g. a 1600 × 900 image gives 900 / 1600 = 0.5625.
                this.imageAspect = imageSize.y / imageSize.x;
            }
            if (this.pictureControl.ImageId != null)
            {
                Vector2 v = this.pictureControl.get_size(true);
                // Landscape keeps the picture's height and derives the width; portrait keeps the
                // width and derives the height. Both truncate to whole units, e.g. 360 × 0.5625 =
                // 202.5 gives 202.
                if (v.x > v.y)
                {
                    this.pictureControl.DesignSize = new Vector2((float)((int)(v.y / this.imageAspect)), v.y);
                }
                else
                {
                    this.pictureControl.DesignSize = new Vector2(v.x, (float)((int)(v.x * this.imageAspect)));
                }
            }
            else
            {
                // With no image id the picture collapses to zero size.
                this.pictureControl.DesignSize = Vector2.zero;
            }
        }

        public override void OnLayout()
        {
            base.OnLayout();
            if (this.fullScreenAnimation.Processing)
            {
                // While a fade runs, its current value sets the alpha of the bar and the info
                // list.
                this.FullScreenAlpha = this.fullScreenAnimation.Update(Time.deltaTime);
            }
            // The picture's crossfade follows the info list's scroll position on every layout.
            this.pictureControl.modeProgress = this.infoControl.FakeOffset;
            Vector2 v = this.get_size(true);
            if (this.prevSize != v)
            {
                // On a size change, the landscape picture fills the whole view, and the portrait
                // picture spans the width at imageAspect with a 32 offset.
                if (v.x > v.y)
                {
                    this.pictureControl.DesignSize = v;
                    this.pictureControl.BorderMax.y = 0f;
                }
                else
                {
                    this.pictureControl.DesignSize = new Vector2(v.x, (float)((int)(v.x * this.imageAspect)));
                    this.pictureControl.BorderMax.y = 32f;
                }
                this.prevSize = v;
            }
            else if (Mathf.Abs(this.BorderMin.x) < 0.01f)
            {
                // On layouts without a size change, once the view's left border is within 0.01 of
                // zero, the picture switches from its thumbnail to the full image.
                this.pictureControl.IsThumb = false;
            }
        }

        /// <summary>
        /// The bar and the info list fade together; reading returns the bar's alpha.
        /// </summary>
        private float FullScreenAlpha
        {
            get
            {
                return this.bar.alpha;
            }
            set
            {
                this.bar.alpha = value;
                this.infoControl.alpha = value;
            }
        }

        /// <summary>
        /// True whenever the bar has any opacity.
        /// </summary>
        private bool IsFullScreen
        {
            get
            {
                return this.FullScreenAlpha != 0f;
            }
        }

        /// <summary>
        /// Recomputes the aspect from the loaded image and resizes the picture the same way
        /// SetImage does.
        /// </summary>
        private void OnImageUpdated()
        {
            if (this.pictureControl.ImageId != null)
            {
                Vector2 v = this.pictureControl.get_size(true);
                Vector2 imageSize = this.pictureControl.ImageSize;
                this.imageAspect = imageSize.y / imageSize.x;
                if (v.x > v.y)
                {
                    this.pictureControl.DesignSize = new Vector2((float)((int)(v.y / this.imageAspect)), v.y);
                }
                else
                {
                    this.pictureControl.DesignSize = new Vector2(v.x, (float)((int)(v.x * this.imageAspect)));
                }
            }
            else
            {
                this.pictureControl.DesignSize = Vector2.zero;
            }
        }

        public override void OnDisableImplEvrerel()
        {
            base.OnDisableImplEvrerel();
            // Restarts the animation with zero duration, then sets the alpha to 1 so the bar and
            // info list are fully visible when the view returns.
            this.fullScreenAnimation.StartAnimation(1f, this.fullScreenAnimation.Current, Curve.Linear, 0f);
            this.FullScreenAlpha = 1f;
        }
    }
}
