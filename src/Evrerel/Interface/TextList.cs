using UnityEngine;

namespace Evrerel.Interface
{
    public class TextList : ListControl
    {
        /// <summary>
        /// Horizontal inset on each side of both text items. The width of 10 used in OnLayout
        /// equals two of these.
        /// </summary>
        private const float border = 5;

        private Vector2 prevSize = Vector2.zero;

        private SpriteText contentText, copyrightText;
        private string contentString, copyrightLink;
        private bool _shouldUpdateTexts;

        public System.Action OnItemClickAction;
        private bool showReadMore = true;

        public TextList()
        {
        }

        public override bool WillItemDestroy(Control ctrl, int section, int index)
        {
            return false;
        }

        public override int ItemCount(int section)
        {
            // The second item exists only when a link has been set. The first item always counts,
            // even when there is no content.
            return string.IsNullOrEmpty(copyrightLink) ? 1 : 2;
        }

        public override float GetItemSpace(int section, int index)
        {
            // An empty body still takes up item 0 but reports zero height.
            if (index == 0 && !string.IsNullOrEmpty(contentString))
            {
                return ContentText.DesignSize.y;
            }
            if (index == 1 && !string.IsNullOrEmpty(copyrightLink))
            {
                return CopyrightText.DesignSize.y;
            }
            return 0;
        }

        public override Control CreateItem(int section, int index)
        {
            // This clears the base list's discreteMagnet setting each time an item is created.
            discreteMagnet = false;
            if (index == 0)
            {
                return ContentText;
            }
            if (index == 1)
            {
                CopyrightText.SetActive(true);
                return CopyrightText;
            }
            return null;
        }

        public SpriteText ContentText
        {
            get
            {
                if (contentText == null)
                {
                    string prefabPath = "Prefabs/Interface/Info/TextItem";
                    GameObject prefab = (GameObject)Resources.Load(prefabPath);
                    GameObject go = UnityEngine.Object.Instantiate<GameObject>(prefab);
                    go.name = "ContentTextItem";
                    go.transform.parent = transform;
                    contentText = go.GetComponent<SpriteText>();
                    contentText.BorderMax.x = contentText.BorderMin.x = border;
                    UIUtils.ChangeStyleRecursively(contentText.gameObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
                }
                return contentText;
            }
        }


        public SpriteText CopyrightText
        {
            get
            {
                if (copyrightText == null)
                {
                    string prefabPath = "Prefabs/Interface/Info/TextItemClickable";
                    GameObject prefab = (GameObject)Resources.Load(prefabPath);
                    GameObject go = UnityEngine.Object.Instantiate<GameObject>(prefab);
                    go.name = "CopyrightTextItem";
                    go.transform.parent = transform;
                    copyrightText = go.GetComponent<SpriteText>();
                    copyrightText.BorderMax.x = copyrightText.BorderMin.x = border;
                    Button buttonControl = copyrightText.GetChild<Button>("Button");
                    buttonControl.OnButtonClick += (who) => Application.OpenURL(copyrightLink);
                    UIUtils.ChangeStyleRecursively(copyrightText.gameObject.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
                }
                return copyrightText;
            }
        }


        public override void OnLayout()
        {
            // Both items are created and sized on every layout, even if the link item is not
            // currently listed.
            ContentText.SetExpectedWidth(size.x - 10);
            CopyrightText.SetExpectedWidth(size.x - 10);

            if (_shouldUpdateTexts)
            {
                _shouldUpdateTexts = false;
                ContentText.Text = this.contentString;
                // A newline separates the link item from the body only when there is body text
                // above it.
                string newLineCharacter = string.Empty;
                if (!string.IsNullOrEmpty(this.contentString))
                {
                    newLineCharacter = "\n";
                }
                // Either the localized READ_MORE label or the link itself is shown. A click opens
                // the link in both cases.
                if (showReadMore)
                {
                    CopyrightText.Text = newLineCharacter + Localization.Localize("READ_MORE");
                }
                else
                {
                    CopyrightText.Text = newLineCharacter + copyrightLink;
                }
                this.ResetContent();
            }

            // A size change rewraps the text, so the items are remeasured and the view returns to
            // the top.
            if (prevSize != size)
            {
                prevSize = size;
                ResetContent();

                ScrollToItem(0, 0, false);
            }

            base.OnLayout();
        }

        public string Text
        {
            set
            {
                this.contentString = value;
                _shouldUpdateTexts = true;
            }
        }

        public string Copyright
        {
            set
            {
                this.copyrightLink = value;
                // The link item stays hidden until CreateItem hands it out again after the next
                // reset.
                this.CopyrightText.SetActive(false);
                _shouldUpdateTexts = true;
            }
        }

        public bool ShowReadMore
        {
            set
            {
                this.showReadMore = value;
                this.CopyrightText.SetActive(false);
                _shouldUpdateTexts = true;
            }
        }

        public override void OnEnableImplEvrerel()
        {
            this.clippingPanel.SetActive(true);

            base.OnEnableImplEvrerel();
        }

        public override void OnDisableImplEvrerel()
        {
            this.clippingPanel.SetActive(false);

            base.OnDisableImplEvrerel();
        }

        public override void OnItemClick(int section, int index)
        {
            if(null != OnItemClickAction)
            {
                OnItemClickAction();
            }
        }
    }
}
