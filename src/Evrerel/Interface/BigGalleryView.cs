/*
 * A full-screen gallery overlay that grows a picture out of a source rectangle, lets the user page
 * through pictures in a BigGalleryList, and fades a navigation bar and an info text. Three
 * AnimatedFloat values drive it: transitionAnimation runs from 0 at the source rectangle to 1 at
 * full size, navBarAnimation sets the bar's alpha, and infoTextAnimation sets the text's alpha.
 * OnLayout advances all three each frame and applies them. ShowImage needs pictures set first; it
 * plays the grow transition and then fades the bar in. CloseImage fades the bar out, shrinks the
 * list and then deactivates the view. When the centred picture changes or its image loads, the
 * title, info text and buttons are refreshed from the provider's media data.
 */
using UnityEngine;
using System;
using System.IO;
using Evrerel.MathLib;
using Evrerel.Service.Gallery;
using Evrerel.SolarWalk;

namespace Evrerel.Interface
{
    public class BigGalleryView : Control
    {
        private PictureProvider pictureProvider;

        public PictureProvider PictureProvider
        {
            get { return pictureProvider; }
            set
            {
                if (value != pictureProvider)
                {
                    pictureProvider = value;
                    if (listView != null)
                    {
                        listView.pictureProvider = pictureProvider;
                    }
                }
            }
        }

        public delegate void Close();
        public Close CloseDelegate;

        [SerializeField]
        Control navigationBar;

        [SerializeField]
        Control navBackgrounds;

        SpriteText navigationTitle;
        Button navigationBackButton;
        Button pictureInfoButton;
        Button pictureShareButton;

        BigGalleryList listView;

        [SerializeField]
        TextList infoText;

        [SerializeField]
        Control infoTextHolder;

        ScaleMode imageScaleMode;

        public ScaleMode ImageScaleMode
        {
            get { return imageScaleMode; }
            set
            {
                if (value != imageScaleMode)
                {
                    imageScaleMode = value;
                    if (listView != null)
                    {
                        listView.imageScaleMode = imageScaleMode;
                    }
                }
            }
        }

        /// <summary>
        /// Seconds for a full fade or transition. Partial fades in OpenInfo and OnPictureClick
        /// scale this by the distance left to go.
        /// </summary>
        const float animationDuration = 0.3f;

        public string[] pictures;

        /// <summary>
        /// Position and size, in this view's units, that the list shrinks to when
        /// transitionAnimation is 0.
        /// </summary>
        Vector2 transitionOrigin;
        Vector2 transitionSize;

        AnimatedFloat transitionAnimation = new AnimatedFloat();

        /// <summary>
        /// Target state of the bar fade. It flips as each fade starts, not when the fade ends.
        /// </summary>
        bool navBarVisible = true;
        AnimatedFloat navBarAnimation = new AnimatedFloat();

        /// <summary>
        /// Set false by ShowImage. While it is true, UpdateControls hides the info and share
        /// buttons.
        /// </summary>
        bool infoTextVisible = true;
        AnimatedFloat infoTextAnimation = new AnimatedFloat();

        /// <summary>
        /// Centred index seen at the last OnLayout. The value -1 makes the first layout refresh the
        /// controls.
        /// </summary>
        public int previousIndex = -1;

        public override void Awake()
        {
            base.Awake();

            // The bar is initialised now so its children can be looked up below.
            navigationBar.GetComponent<NavigationBar>().ForceInit();
            Utils.SetLayerRecursively(navigationBar.gameObject, navigationBar.gameObject.layer);

            navigationTitle = navigationBar.transform.Find("InfoTitle").GetComponent<SpriteText>();
            navigationBackButton = navigationBar.GetChild<Button>("BackButton", false);
            navigationBackButton.OnButtonClick = HandleBackButton;

            pictureInfoButton = navigationBar.GetChild<Button>("GalleryButtons/PictureInfoButton", false);
            pictureInfoButton.OnButtonClick = OpenInfo;

            pictureShareButton = navigationBar.GetChild<Button>("GalleryButtons/ShareButton", false);
            pictureShareButton.OnButtonClick = Share;

            Transform listTransform = transform.Find("BigGalleryList");
            if (listTransform != null)
            {
                listView = listTransform.GetComponent<BigGalleryList>();
                listView.pictureProvider = pictureProvider;
                listView.pictures = pictures;
                listView.OnPictureClick = OnPictureClick;

                listView.imageUpdated += OnImageUpdated;
            }

            infoText.ContentText.transform.localPosition = Vector3.zero;
            infoText.CopyrightText.transform.localPosition = Vector3.zero;
            infoText.ShowReadMore = false;

            Utils.SetLayerRecursively(infoText.ContentText.gameObject, infoText.gameObject.layer);
            Utils.SetLayerRecursively(infoText.CopyrightText.gameObject, infoText.gameObject.layer);

            UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

            // The immediate call sets the inset for the current orientation. The handler is
            // removed in OnDestroy.
            Orientation.Instance.OrientationChanged += OrientationChanged;
            OrientationChanged();
        }

        void OnDestroy()
        {
            if (Orientation.HasInstance)
            {
                Orientation.Instance.OrientationChanged -= OrientationChanged;
            }
        }

        void Update()
        {
        }

        /// <summary>
        /// Sharing is off only when the lock manager reports both that it is locked and that the
        /// version flag is set.
        /// </summary>
        bool CanShare()
        {
            return !(LockObjectManager.IsLocked && LockObjectManager.IsTalvatoVersion);
        }

        public override void OnLayout()
        {
            if (navBarAnimation.Processing)
            {
                navBarAnimation.Update(Time.deltaTime);
            }

            if (transitionAnimation.Processing)
            {
                transitionAnimation.Update(Time.deltaTime);
            }

            if (infoTextAnimation.Processing)
            {
                infoTextAnimation.Update(Time.deltaTime);
            }

            // When sharing is off, the share button is transparent and the info button moves into
            // its 48-unit slot. Otherwise the info button sits at 0 and the share button at 48.
            if (CanShare())
            {
                this.pictureShareButton.alpha = 1;
                this.pictureInfoButton.BorderMin.x = 0;
                this.pictureShareButton.BorderMin.x = 48;
            }
            else
            {
                this.pictureShareButton.alpha = 0;
                this.pictureInfoButton.BorderMin.x = 48;
                this.pictureShareButton.BorderMin.x = 0;
            }

            navigationBar.alpha = navBarAnimation.Current;
            if (navBackgrounds != null) navBackgrounds.alpha = navBarAnimation.Current;

            (infoTextHolder ?? infoText).alpha = infoTextAnimation.Current;

            if (listView != null)
            {
                // Interpolates the list between the source rectangle and full size. With
                // transitionSize 100x100, size 400x800 and Current 0.5, the list is 250x450, and
                // its origin lies halfway from transitionOrigin to 0.
                listView.DesignSize = transitionSize + (size - transitionSize) * transitionAnimation.Current;
                listView.BorderMin = transitionOrigin * (1 - transitionAnimation.Current);
                listView.AppearProgress = transitionAnimation.Current;
            }

            if (index != previousIndex)
            {
                UpdateControls();
                previousIndex = index;
            }
        }

        void OnImageUpdated()
        {
            UpdateControls();
        }

        /// <summary>
        /// Requests media data for the centred picture, and the callback fills in the title and
        /// text. The request is skipped when index is -1.
        /// </summary>
        void UpdateControls()
        {
            if (index >= 0 && index < pictures.Length)
            {
                GalleryPicture item = listView.GetItem(0, index) as GalleryPicture;
                pictureProvider.mediaData(item.ImageId, UpdateControlsByPictureData);
            }

            if (infoTextVisible)
            {
                pictureInfoButton.SetActive(false);
                pictureShareButton.SetActive(false);
            }
        }

        void UpdateControlsByPictureData(MediaItem mediaData)
        {
            GalleryPicture galleryPicture = listView.GetItem(0, index) as GalleryPicture;

            // Data whose ID differs from the currently centred picture is ignored, so a reply for
            // a picture that is no longer centred changes nothing.
            if (galleryPicture.ImageId == mediaData.ID)
            {
                navigationTitle.Text = mediaData.Name;

                if (String.IsNullOrEmpty(mediaData.Description) && String.IsNullOrEmpty(mediaData.Copyright))
                {
                    pictureInfoButton.SetActive(false);
                }
                else
                {
                    pictureInfoButton.SetActive(true);
                }

                // The share button shows only when the image file exists at the provider's path.
                string imPath = pictureProvider.imagePath(mediaData.ID, false);
                if (!File.Exists(imPath))
                {
                    pictureShareButton.SetActive(false);
                }
                else
                {
                    pictureShareButton.SetActive(true);
                }

                Uri outUri;
                bool isUrl = Uri.TryCreate(mediaData.Copyright, UriKind.Absolute, out outUri) && (outUri.Scheme == Uri.UriSchemeHttp || outUri.Scheme == Uri.UriSchemeHttps);
                if (isUrl)
                {
                    infoText.Text = mediaData.Description;
                    infoText.Copyright = mediaData.Copyright;
                }
                else
                {
                    if (string.IsNullOrEmpty(mediaData.Description))
                    {
                        infoText.Text = mediaData.Copyright;
                    }
                    else
                    {
                        infoText.Text = mediaData.Description + "\n\n" + mediaData.Copyright;
                    }
                    infoText.Copyright = String.Empty;
                }
            }
        }

        public int index
        {
            get { return listView.CenterIndex; }
        }

        /// <summary>
        /// imageIndex indexes pictures, which the caller sets before this call. origin and size
        /// give the rectangle the list grows from, and the list's anchors are set to NONE while
        /// OnLayout sizes and places it. The info text is snapped to alpha 0 by a zero-length
        /// animation.
        /// </summary>
        public void ShowImage(int imageIndex, Vector2 origin, Vector2 size)
        {
            if (listView != null)
            {
                listView.pictures = pictures;
                listView.SimpleResetContent();

                listView.ScrollToItem(0, imageIndex, false);

                GalleryPicture selectedPicture = listView.GetItem(0, imageIndex) as GalleryPicture;
                if (selectedPicture != null)
                {
                    selectedPicture.ImageId = pictures[imageIndex];
                }

                transitionSize = size;
                listView.Anchor = new Control.anchor[] { Control.anchor.NONE, Control.anchor.NONE };

                transitionOrigin = origin;

                // The camera registered here is removed again at the end of CloseImage.
                CamerasEffectsManager.Instance.AddPreBlurCamera(listView.clippingPanel.gameObject.GetComponent<Camera>());
            }

            // The bar fades in only after the grow transition ends. The handler clears itself so
            // later transitions do not repeat it.
            transitionAnimation.OnFinish = () => {
                transitionAnimation.OnFinish = null;
                navBarAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animationDuration);
            };
            transitionAnimation.StartAnimation(1.0f, 0.0f, Curve.Linear, animationDuration);

            infoTextAnimation.StartAnimation(0, 0, Curve.Linear, 0);
            infoTextVisible = false;
        }

        public void CloseImage(Vector2 origin, Vector2 pictureSize)
        {
            // The call is ignored while a transition or bar fade is running, so a second close
            // cannot stack handlers.
            if (transitionAnimation.Processing || navBarAnimation.Processing)
            {
                return;
            }

            navBarAnimation.OnFinish = () => {
                navBarAnimation.OnFinish = null;

                if (listView != null)
                {
                    transitionSize = pictureSize;
                    transitionOrigin = origin;

                    // Snaps to the first visible item before the shrink starts.
                    listView.ScrollToItem(0, listView.FirstVisibleItem.Value, false);

                    transitionAnimation.OnFinish = () => {
                        SetActive(false);
                        transitionAnimation.OnFinish = null;
                        
                        CamerasEffectsManager.Instance.RemovePreBlurCamera(listView.clippingPanel.gameObject.GetComponent<Camera>());
                    };
                }

                transitionAnimation.StartAnimation(0.0f, 1.0f, Curve.Linear, animationDuration);
            };
            navBarAnimation.StartAnimation(0.0f, 1.0f, Curve.Linear, animationDuration);
        }

        /// <summary>
        /// Back first hides the info text if it is shown. Only a press with the text already hidden
        /// calls CloseDelegate.
        /// </summary>
        void HandleBackButton(Control who)
        {
            if (infoTextVisible)
            {
                OpenInfo(who);
            }
            else 
            {
                if (CloseDelegate != null)
                {
                    CloseDelegate();
                }
            }
        }

        void OpenInfo(Control who)
        {
            if (infoTextVisible)
            {
                // Fades from the current alpha, with the duration scaled by the distance left, so
                // hiding from alpha 0.5 takes 0.15 s.
                infoTextAnimation.StartAnimation(0, (infoTextHolder ?? infoText).alpha, Curve.Linear, animationDuration / (infoTextHolder ?? infoText).alpha);
            }
            else
            {
                Analytics.LogEvent("InfoGallery", "PictureInfo", false);
                // Showing from alpha 0.25 takes 0.3 / 0.75 = 0.4 s, the same speed as a full fade.
                infoTextAnimation.StartAnimation(1, (infoTextHolder ?? infoText).alpha, Curve.Linear, animationDuration / (1 - (infoTextHolder ?? infoText).alpha));
            }

            infoTextVisible = !infoTextVisible;

            UpdateControls();
        }

        void Share(Control who)
        {
            Analytics.LogEvent("InfoGallery", "PictureShare", false);

            string s = "";

            GalleryPicture galleryPicture = listView.GetItem(0, index) as GalleryPicture;
            MediaItem mediaData = pictureProvider.mediaData(galleryPicture.ImageId);
            string imageId = mediaData.ID;

            if (!String.IsNullOrEmpty(mediaData.Name))
            {
                s += mediaData.Name + " ";
            }

            if (!String.IsNullOrEmpty(mediaData.Copyright))
            {
                s += mediaData.Copyright + " ";
            }

            s += Localization.Localize("SHARE_PICTIURE_SOLARWALK2", "share") + " ";
            string sub = Localization.Localize("EmailSubject", "share");
            sub = sub.Replace("%APP_NAME%", Application.productName);
            
            string link = ShareProvider.GetSharingMessageLink();
            
            string defTagSharingMessage = ShareProvider.GetSharingMessageTag();
            if (String.IsNullOrEmpty(mediaData.ShareURL))
            {
                Sharing.Instance.ShareActivity(s, sub, link, defTagSharingMessage, pictureProvider.imagePath(imageId, false), pictureProvider.imageContentType(imageId, false));
            }
            else
            {
                Sharing.Instance.ShareActivity(s, sub, mediaData.ShareURL, defTagSharingMessage, null, "text/plain");
            }
        }

        void OnPictureClick(int index)
        {
            // Taps do nothing while both the info text and the bar are visible. Otherwise each tap
            // fades the bar toward the other state, starting from its current alpha.
            if (infoTextVisible && navBarVisible)
                return;

            if (navBarVisible)
            {
                navBarAnimation.StartAnimation(0, navigationBar.alpha, Curve.Linear, animationDuration / navigationBar.alpha);
            }
            else
            {
                navBarAnimation.StartAnimation(1, navigationBar.alpha, Curve.Linear, animationDuration / (1 - navigationBar.alpha));
            }

            navBarVisible = !navBarVisible;
        }

        void OrientationChanged()
        {
            // Converts the bottom safe-area inset into the text's units by dividing by its pixel
            // scale.
            infoText.maxInset = SafeZones.GetInterfaceSafeZoneInsets().bottom / infoText.PixelScale;
        }
    }
}
