using System;
using UnityEngine;
using Evrerel.Service.Gallery;
using Evrerel.Service.NewsFeed;

namespace Evrerel.Interface.NewsFeed
{
    public class NewsFeedDetailInfo : ListControl
    {
        /// <summary>
        /// Row 0, the spacer. Its height follows EndPoint on every layout.
        /// </summary>
        [SerializeField]
        private Button fakeControlItem;

        /// <summary>
        /// Row 1, the bar holding title, date and the buttons container. Its height feeds EndPoint
        /// in landscape and FakeOffset in both orientations.
        /// </summary>
        [SerializeField]
        private Control viewControlItem;

        [SerializeField]
        private Control textContainer;

        [SerializeField]
        private SpriteText titleControl;

        [SerializeField]
        private SpriteText dateControl;

        [SerializeField]
        private Control arrowControl;

        [SerializeField]
        private Control buttonsContainer;

        [SerializeField]
        private Button[] buttons;

        [SerializeField]
        private GameObject[] iconPrefabs;

        [SerializeField]
        private Control textControlItem;

        [SerializeField]
        private SpriteText textControl;

        [SerializeField]
        private Control copyrightControlItem;

        [SerializeField]
        private SpriteText copyrightControl;

        [SerializeField]
        private Button copyrightButton;

        [SerializeField]
        private Material specialMaterial;

        [SerializeField]
        private DetailBackrounds backgrounds;

        [SerializeField]
        private GameObject starWalkIconPrefab;

        [SerializeField]
        private GameObject solarWalkIconPrefab;

        public static NewsFeedCustomizer customizer = null;

        private string text;

        private string newsID;

        /// <summary>
        /// Raised by SetTexts and OnColorModeChanged, and cleared by OnLayout once the description
        /// has been rebuilt.
        /// </summary>
        private bool shouldUpdateText;

        /// <summary>
        /// Size seen by the last OnLayout. LayoutLinks compares against it too, so OnLayout updates
        /// it only after LayoutLinks has run.
        /// </summary>
        private Vector2 prevSize = default(Vector2);

        private string copyright;

        private bool shouldUpdateCopyright;

        /// <summary>
        /// Raised by SetLinks so the next LayoutLinks recomputes button widths even when the size
        /// is unchanged.
        /// </summary>
        private bool shouldUpdateLinks;

        /// <summary>
        /// The description gets its own text material once per instance, and later rebuilds keep
        /// it.
        /// </summary>
        private bool materialSet;

        /// <summary>
        /// The spacer row is a Button, so the see-through area above the content can take taps.
        /// </summary>
        public Button FullScreenButton
        {
            get
            {
                return this.fakeControlItem;
            }
        }

        /// <summary>
        /// Height of the spacer row. In portrait it is the 16:9 picture height, e.g. a 360-wide
        /// view gives 360 × 0.5625 = 202.5. In landscape it is the full height less the bar, e.g.
        /// 360 high with a 64 bar gives 296.
        /// </summary>
        private float EndPoint
        {
            get
            {
                Vector2 v = this.get_size(true);
                float shownHeight = (!(v.x > v.y)) ? (v.y - v.x * 0.5625f) : this.viewControlItem.DesignSize.y;
                return v.y - shownHeight;
            }
        }

        /// <summary>
        /// Clamps the bar's BorderMax.y between lowest and EndPoint and maps it to 1 at lowest and
        /// 0 at EndPoint. Example in portrait, 360 wide with tall content: picture height 202.5,
        /// lowest 101.25, EndPoint 202.5, so a bar at 151.875 gives 0.5.
        /// </summary>
        public float FakeOffset
        {
            get
            {
                Vector2 v = this.get_size(true);
                float pictureHeight = (!(v.x > v.y)) ? (v.x * 0.5625f) : v.y;
                float endPoint = this.EndPoint;
                float halfPicture = pictureHeight * 0.5f;
                float contentLeft = pictureHeight - this.viewControlItem.DesignSize.y - this.textControlItem.DesignSize.y - this.copyrightControlItem.DesignSize.y;
                float lowest = Mathf.Max(halfPicture, contentLeft);
                float barPosition = Mathf.Clamp(this.viewControlItem.BorderMax.y, lowest, endPoint);
                float progress = (barPosition - lowest) / (endPoint - lowest);
                return 1f - progress;
            }
        }

        public override void Awake()
        {
            base.Awake();
            this.textControl.OpenHref += new EventHandler<OpenHrefEventsArg>(this.OnOpenHref);
            this.copyrightControl.OpenHref += new EventHandler<OpenHrefEventsArg>(this.OnOpenHref);
            this.copyrightButton.OnButtonClick = delegate(Button obj)
            {
                if (!string.IsNullOrEmpty(this.copyright))
                {
                    Application.OpenURL(this.copyright);
                }
            };
            Singleton<Orientation>.Instance.OrientationChanged += new Action(this.OrientationChanged);
            this.OrientationChanged();
        }

        /// <summary>
        /// Only flags the description; the rebuild happens in the next OnLayout.
        /// </summary>
        private void OnColorModeChanged()
        {
            this.shouldUpdateText = true;
        }

        /// <summary>
        /// Fills the controls in translated or original wording and returns the list to the top.
        /// Final sizes and rich text settle in the next OnLayout because of the flags SetTexts
        /// raises.
        /// </summary>
        public void SetNews(NewsFeedItem news, bool translated)
        {
            this.SetTexts(news, translated);
            this.ResetContent();
            this.ScrollToPos(0f, false, false);
        }

        /// <summary>
        /// Detaches the description's href handler and the orientation handler. The HasInstance
        /// check keeps teardown from going through Instance when no Orientation singleton exists.
        /// </summary>
        private void OnDestroy()
        {
            if (this.textControl != null)
            {
                this.textControl.OpenHref -= new EventHandler<OpenHrefEventsArg>(this.OnOpenHref);
            }
            if (Singleton<Orientation>.HasInstance)
            {
                Singleton<Orientation>.Instance.OrientationChanged -= new Action(this.OrientationChanged);
            }
        }

        private void SetTexts(NewsFeedItem news, bool translated)
        {
            string title = (!translated) ? NewsFeedFormatter.FormatOriginalName(news) : NewsFeedFormatter.FormatName(news);
            this.titleControl.Text = title;
            // An empty title or date is collapsed to zero height so the bar reserves no space for
            // it.
            if (string.IsNullOrEmpty(title))
            {
                this.titleControl.DesignSize = new Vector2(this.titleControl.DesignSize.x, 0f);
            }
            string date = NewsFeedFormatter.FormatDate(news);
            this.dateControl.Text = date;
            if (string.IsNullOrEmpty(date))
            {
                this.dateControl.DesignSize = new Vector2(this.dateControl.DesignSize.x, 0f);
            }
            // Places the date below the title: the title's own offset, plus its height, plus a
            // 2-unit gap.
            this.dateControl.BorderMax.y = this.titleControl.DesignSize.y + 2f + this.titleControl.BorderMax.y;
            // The bar is the two lines plus 18, never below 64; e.g. 24 + 16 + 18 = 58 gives 64,
            // while 40 + 20 + 18 = 78 stays. LayoutLinks replaces this value on the next layout.
            this.viewControlItem.DesignSize.y = Mathf.Max(this.titleControl.DesignSize.y + this.dateControl.DesignSize.y + 18f, 64f);
            this.text = ((!translated) ? NewsFeedFormatter.FormatOriginalDescription(news) : NewsFeedFormatter.FormatDescription(news));
            this.shouldUpdateText = true;
            this.newsID = news.ShortID;
            if (NewsFeedDetailInfo.customizer != null)
            {
                this.copyright = NewsFeedDetailInfo.customizer.FormatCopyright(news);
            }
            else
            {
                this.copyright = news.Copyright;
            }
            this.shouldUpdateCopyright = true;
            this.SetLinks(news);
        }

        /// <summary>
        /// Returns the first index at or after index whose link is marked related. It returns -1
        /// when none is left or when index is past the end.
        /// </summary>
        private int NextAvailableLinkIndex(NewsFeedItem news, int index)
        {
            if (index >= news.Links.Length)
            {
                return -1;
            }
            for (int i = index; i < news.Links.Length; i++)
            {
                if (news.Links[i].IsRelated)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// With a customizer, the buttons and icon prefabs are handed over entirely. Otherwise each
        /// button in turn takes the next related link and is hidden when none is left.
        /// </summary>
        private void SetLinks(NewsFeedItem news)
        {
            if (NewsFeedDetailInfo.customizer != null)
            {
                NewsFeedDetailInfo.customizer.SetLinks(news, this.buttons, this.iconPrefabs);
                this.shouldUpdateLinks = true;
            }
            else
            {
                int linkIndex = -1;
                for (int i = 0; i < this.buttons.Length; i++)
                {
                    // Once a button finds no link, every later button stays at -1 and is hidden.
                    // Example: links A (related), B (not related), C (related) with three buttons.
                    // Button 0 gets A at 0, button 1 searches from 1 and gets C at 2, and button 2
                    // searches from 3 and is hidden.
                    linkIndex = (i > 0 && linkIndex == -1) ? -1 : this.NextAvailableLinkIndex(news, linkIndex + 1);
                    bool hasLink = linkIndex != -1;
                    Button button = this.buttons[i];
                    button.SetActive(hasLink);
                    if (hasLink)
                    {
                        MediaLink link = news.Links[linkIndex];
                        SpriteText textNormal = button.GetComponentsInChildren<SpriteText>(true)[0];
                        textNormal.Text = NewsFeedFormatter.FormatLinkTitle(link);
                        float textWidth = textNormal.GetTextWidth(textNormal.Text);
                        Sprite sprite = button.GetChild<Sprite>("Icon", false);
                        float labelLeft = 10f;
                        string icon = NewsFeedFormatter.FormatIcon(link);
                        // A leftover Icon child with no icon for this link is removed, and the
                        // label starts where that icon began.
                        if (sprite != null && string.IsNullOrEmpty(icon))
                        {
                            labelLeft = sprite.BorderMin.x;
                            UnityEngine.Object.Destroy(sprite.gameObject);
                        }
                        else if (!string.IsNullOrEmpty(icon))
                        {
                            // Any existing icon is replaced. The new one is named Icon so a later
                            // SetLinks on the same button finds and replaces it again.
                            if (sprite != null)
                            {
                                UnityEngine.Object.Destroy(sprite.gameObject);
                            }
                            // Only the exact string StarWalk2 selects that prefab; any other
                            // non-empty icon gets the other prefab.
                            GameObject original = (!(icon == "StarWalk2")) ? this.solarWalkIconPrefab : this.starWalkIconPrefab;
                            sprite = Utils.CreateComponent<Sprite>(original);
                            sprite.name = "Icon";
                            sprite.transform.parent = button.transform;
                            sprite.transform.localPosition = Vector3.back;
                            // The label starts past the icon: its left and right margins plus its
                            // width. With no old icon and no new one, the label stays at 10.
                            labelLeft = sprite.BorderMax.x + sprite.BorderMin.x + sprite.DesignSize.x;
                            sprite.gameObject.transform.ChangeStyleRecursively(new Func<string, Color>(Styles.Instance.ColorByKey), new Func<string, int>(Styles.Instance.FontSizeByKey));
                        }
                        textNormal.BorderMin.x = labelLeft;
                        // The handler is reassigned on every call, replacing the previous item's
                        // link. The logging tag is the link title, or the news ID when the title
                        // is empty.
                        button.OnButtonClick = delegate(Button obj)
                        {
                            Audio.PlayClick();
                            string loggingTag = (!string.IsNullOrEmpty(link.Title)) ? link.Title : this.newsID;
                            NewsFeedProvider.OpenUrl(link.Url, "ButtonOld", loggingTag);
                        };
                    }
                }
                this.shouldUpdateLinks = true;
            }
        }

        /// <summary>
        /// sizeChanged compares against prevSize before prevSize is updated near the end, and
        /// LayoutLinks relies on the same old value, so that update must stay after both.
        /// </summary>
        public override void OnLayout()
        {
            base.OnLayout();
            Vector2 v = this.get_size(true);
            float x = v.x;
            bool sizeChanged = v != this.prevSize;
            this.fakeControlItem.DesignSize.y = this.GetItemSpace(0, 0);
            float fakeOffset = this.FakeOffset;
            this.backgrounds.SetFakeItemSpace(this.fakeControlItem.DesignSize.y + this.fakeControlItem.BorderMax.y);
            this.backgrounds.SetOffset(fakeOffset);
            float bottom = SafeZones.GetInterfaceSafeZoneInsets().bottom;
            // The arrow is hidden on screens that have a bottom safe-zone inset.
            if (bottom > 0f)
            {
                this.arrowControl.alpha = 0f;
            }
            else
            {
                // Alpha is ((f − 0.5) × 2)^4, where f is FakeOffset. It is 1 at f = 0 or 1 and 0
                // at f = 0.5; e.g. f = 0.75 gives 0.0625. It is forced to 0 when the content
                // cannot scroll.
                this.arrowControl.alpha = Mathf.Pow((fakeOffset - 0.5f) * 2f, 4f) * ((!this.CanScrollContent) ? 0 : 1);
            }
            // Flips the arrow vertically while f is below 0.5; Mathf.Sign returns 1 at exactly
            // 0.5.
            this.arrowControl.transform.localScale = new Vector3(1f, Mathf.Sign(fakeOffset - 0.5f), 1f);
            this.textControl.SetExpectedWidth(x - this.textControl.BorderMin.x - this.textControl.BorderMax.x);
            // The row height uses the text's size before any rebuild below. GetItemSpace case 2
            // computes the same value from the rebuilt text.
            float textHeight = this.EvenSize(this.WholePixel(this.textControl.DesignSize.y + this.textControl.BorderMin.y + this.textControl.BorderMax.y));
            this.textControlItem.DesignSize = new Vector2(this.textControlItem.DesignSize.x, textHeight);
            this.LayoutLinks();
            bool contentChanged = sizeChanged;
            // A resize also rebuilds the text, so link colours and styles are applied again at the
            // new width.
            if (this.shouldUpdateText || sizeChanged)
            {
                this.shouldUpdateText = false;
                this.textControl.Text = this.HightlightHrefs(this.text);
                if (!this.materialSet)
                {
                    // Instantiated so this control holds its own copy of the material, whose
                    // _MainTex is then pointed at the font's texture.
                    this.textControl.TextMaterial = (UnityEngine.Object.Instantiate(Resources.Load("Materials/TaggedTextWithAlpha") as Material) as Material);
                    this.textControl.TextMaterial.SetTexture("_MainTex", this.textControl.font.material.mainTexture);
                    this.materialSet = true;
                }
                this.textControl.gameObject.transform.ChangeStyleRecursively(new Func<string, Color>(Styles.Instance.ColorByKey), new Func<string, int>(Styles.Instance.FontSizeByKey));
                // Empty text collapses to zero height so the row takes no space.
                if (string.IsNullOrEmpty(this.text))
                {
                    this.textControl.DesignSize = new Vector2(this.textControl.DesignSize.x, 0f);
                }
                contentChanged = true;
            }
            this.copyrightControl.SetExpectedWidth(x - this.copyrightControl.BorderMin.x - this.copyrightControl.BorderMax.x);
            float copyrightHeight = this.EvenSize(this.WholePixel(this.copyrightControl.DesignSize.y + this.copyrightControl.BorderMin.y + this.copyrightControl.BorderMax.y));
            this.copyrightControlItem.DesignSize = new Vector2(this.copyrightControlItem.DesignSize.x, copyrightHeight);
            if (this.shouldUpdateCopyright || sizeChanged)
            {
                this.shouldUpdateCopyright = false;
                this.copyrightControl.Text = this.HightlightHrefs(this.copyright);
                this.copyrightControl.gameObject.transform.ChangeStyleRecursively(new Func<string, Color>(Styles.Instance.ColorByKey), new Func<string, int>(Styles.Instance.FontSizeByKey));
                if (string.IsNullOrEmpty(this.copyright))
                {
                    this.copyrightControl.DesignSize = new Vector2(this.copyrightControl.DesignSize.x, 0f);
                }
                contentChanged = true;
            }
            if (this.prevSize != v)
            {
                this.prevSize = v;
            }
            // Any content or size change rebuilds the rows and scrolls back to the first row.
            if (contentChanged)
            {
                this.ResetContent();
                this.ScrollToItem(0, 0, false);
            }
        }

        /// <summary>
        /// Wraps the visible text of each href in a colour tag using the style's linkColor, leaving
        /// the anchor tags in place. Null or empty input gives an empty string, and text without
        /// hrefs is returned unchanged.
        /// </summary>
        private string HightlightHrefs(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            TagProcessing.TagProcessingResult tagProcessingResult = TagProcessing.Process(text);
            if (tagProcessingResult.Hrefs.Count == 0)
            {
                return text;
            }
            int shift = 0;
            Color color = Styles.Instance.ColorByKey("linkColor");
            // Each channel is scaled to 0–255 and truncated by the byte cast, e.g. 0.5 gives
            // 127.5, kept as 127, written 7F. The open tag is then always 15 characters, and
            // wrapLength is 23.
            string hexColor = string.Format("#{0:X2}{1:X2}{2:X2}", new object[]
            {
                (byte)(255f * color.r),
                (byte)(255f * color.g),
                (byte)(255f * color.b)
            });
            string openTag = string.Format("<color={0}>", hexColor);
            string closeTag = "</color>";
            // Each wrap lengthens the text by this many characters. StartTag positions refer to
            // the original text, so shift moves them into the growing string.
            int wrapLength = openTag.Length + closeTag.Length;
            foreach (TagProcessing.HrefInfo current in tagProcessingResult.Hrefs)
            {
                // The anchor's visible text runs from the first > at or after the tag start to the
                // next </a>. An href missing either one is skipped, and shift is not increased,
                // which matches the unchanged text.
                int anchorStart = text.IndexOf(">", current.StartTag + shift);
                int anchorEnd = text.IndexOf("</a>", current.StartTag + shift);
                if (anchorStart >= 0 && anchorEnd >= 0)
                {
                    string before = text.Substring(0, anchorStart + 1);
                    string anchorText = text.Substring(anchorStart + 1, anchorEnd - anchorStart - 1);
                    string after = text.Substring(anchorEnd, text.Length - anchorEnd);
                    text = before + openTag + anchorText + closeTag + after;
                    shift += wrapLength;
                }
            }
            return text;
        }

        /// <summary>
        /// Button widths are recomputed only on a resize or after SetLinks. The row position and
        /// the bar height are set on every layout.
        /// </summary>
        private void LayoutLinks()
        {
            Vector2 v = this.get_size(true);
            if (v != this.prevSize || this.shouldUpdateLinks)
            {
                this.shouldUpdateLinks = false;
                // Each button is capped at half the width in portrait and a quarter in landscape.
                float maxWidth = (v.x <= v.y) ? (v.x / 2f) : (v.x / 4f);
                float widest = 0f;
                for (int i = 0; i < this.buttons.Length; i++)
                {
                    Button button = this.buttons[i];
                    if (button.gameObject.activeSelf)
                    {
                        SpriteText textNormal = button.GetComponentsInChildren<SpriteText>(true)[0];
                        float textWidth = textNormal.GetTextWidth(textNormal.Text);
                        float textSize = this.EvenSize(this.WholePixel(textWidth));
                        // Each visible button is at least 140 wide and at most the cap, and then
                        // every visible button takes the widest result. Example: a 360 portrait
                        // view gives a 180 cap, so needs of 120 and 200 become 140 and 180, and
                        // both buttons end at 180.
                        float width = Mathf.Max(140f, button.get_sufficient_size(false, true).x);
                        button.DesignSize.x = this.EvenSize(this.WholePixel(Mathf.Min(width, maxWidth)));
                        widest = Mathf.Max(widest, button.DesignSize.x);
                    }
                }
                for (int j = 0; j < this.buttons.Length; j++)
                {
                    Button button2 = this.buttons[j];
                    if (button2.gameObject.activeSelf)
                    {
                        button2.DesignSize.x = widest;
                    }
                }
            }
            float rowWidth = 0f;
            // Visible buttons are laid side by side, each offset by the widths before it, so
            // rowWidth ends as the row's total.
            for (int k = 0; k < this.buttons.Length; k++)
            {
                Button button3 = this.buttons[k];
                if (button3.gameObject.activeSelf)
                {
                    button3.BorderMax.x = rowWidth;
                    rowWidth += button3.DesignSize.x;
                }
            }
            this.buttonsContainer.DesignSize.x = rowWidth;
            // In landscape the row sits at zero offsets, the bar is 64 high, and the text block
            // gets the width the buttons leave.
            if (v.x > v.y)
            {
                this.buttonsContainer.BorderMax = Vector2.zero;
                this.viewControlItem.DesignSize.y = 64f;
                this.textContainer.DesignSize.x = v.x - this.buttonsContainer.DesignSize.x;
            }
            else
            {
                // In portrait the row is centred by half the spare width, e.g. (360 − 280) / 2 =
                // 40, and offset vertically by the full text block height. The bar grows by the
                // buttons container height only when some button is visible.
                float y = this.WholePixel((v.x - rowWidth) / 2f);
                float textBlockHeight = this.textContainer.DesignSize.y + this.textContainer.BorderMin.y + this.textContainer.BorderMax.y;
                this.buttonsContainer.BorderMax = new Vector2(y, textBlockHeight);
                float barHeight = 64f + this.buttonsContainer.DesignSize.y * ((rowWidth != 0f) ? 1 : 0);
                this.viewControlItem.DesignSize.y = barHeight;
                this.textContainer.DesignSize.x = v.x;
            }
        }

        private void OnOpenHref(object obj, OpenHrefEventsArg arg)
        {
            NewsFeedProvider.OpenUrl(arg.Href, "TextHref", this.newsID);
        }

        public override int ItemCount(int section)
        {
            return 4;
        }

        /// <summary>
        /// Rows 0 and 1 round up to whole units. Rows 2 and 3 recompute and store their item
        /// heights from the text controls, as OnLayout does. Any other index gets 0.
        /// </summary>
        public override float GetItemSpace(int section, int index)
        {
            float result = 0f;
            switch (index)
            {
                case 0:
                    {
                        result = (float)Mathf.CeilToInt(this.EndPoint);
                        break;
                    }
                case 1:
                    {
                        result = (float)Mathf.CeilToInt(this.viewControlItem.DesignSize.y);
                        break;
                    }
                case 2:
                    {
                        float height = this.EvenSize(this.WholePixel(this.textControl.DesignSize.y + this.textControl.BorderMin.y + this.textControl.BorderMax.y));
                        this.textControlItem.DesignSize = new Vector2(this.textControlItem.DesignSize.x, height);
                        result = this.textControlItem.DesignSize.y;
                        break;
                    }
                case 3:
                    {
                        float height2 = this.EvenSize(this.WholePixel(this.copyrightControl.DesignSize.y + this.copyrightControl.BorderMin.y + this.copyrightControl.BorderMax.y));
                        this.copyrightControlItem.DesignSize = new Vector2(this.copyrightControlItem.DesignSize.x, height2);
                        result = this.copyrightControlItem.DesignSize.y;
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Returns the serialized controls themselves rather than new instances; an index outside
        /// 0–3 gives null.
        /// </summary>
        public override Control CreateItem(int section, int index)
        {
            Control result = null;
            switch (index)
            {
                case 0:
                    {
                        result = this.fakeControlItem;
                        break;
                    }
                case 1:
                    {
                        result = this.viewControlItem;
                        break;
                    }
                case 2:
                    {
                        result = this.textControlItem;
                        break;
                    }
                case 3:
                    {
                        result = this.copyrightControlItem;
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Answers false for every item, matching CreateItem, which hands out the same serialized
        /// controls each time.
        /// </summary>
        public override bool WillItemDestroy(Control ctrl, int section, int index)
        {
            return false;
        }

        /// <summary>
        /// Stores the bottom safe-zone inset in the list's maxInset, divided by PixelScale.
        /// </summary>
        private void OrientationChanged()
        {
            this.maxInset = (float)SafeZones.GetInterfaceSafeZoneInsets().bottom / this.PixelScale;
        }
    }
}
