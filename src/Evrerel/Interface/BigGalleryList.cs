/*
 * A one-section gallery list whose items are GalleryPicture prefabs laid out along x, each as wide
 * as the list, so one picture fills the view at a time. The owner sets pictures, pictureProvider
 * and imageScaleMode before any items are created. AppearProgress pushes a transition value into
 * every created picture, and each picture's imageUpdated event is relayed through this list's
 * imageUpdated while the item exists. OnLayout brings back the remembered or centred picture after
 * a size change, and TargetPos limits scroll stops to the item offsets around the current
 * position.
 */
using Evrerel.Service.Gallery;
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Evrerel.Interface
{
    public class BigGalleryList : ListControl
    {
        public PictureProvider pictureProvider;
        public string[] pictures;
        public Action<int> OnPictureClick;
        public ScaleMode imageScaleMode;
        /// <summary>
        /// Index last passed to ScrollToItem, or of the first visible picture once it rests at x 0.
        /// OnLayout scrolls back to it after a resize.
        /// </summary>
        Nullable<int> targetIndex = null;
        /// <summary>
        /// List size at the previous OnLayout. It is null before the first layout, so the first
        /// pass never counts as a resize.
        /// </summary>
        Nullable<Vector2> prevSize = null;

        private float appearProgress = -1;
        public float AppearProgress
        {
            get
            {
                return appearProgress;
            }
            set
            {
                if (appearProgress != value)
                {
                    appearProgress = value;

                    // Only items that already exist are updated, because GetItem gives null for
                    // the rest. CreateItem gives new items the current progress.
                    for (int i=0; i<pictures.Length; i++)
                    {
                        GalleryPicture picture = GetItem(0, i) as GalleryPicture;
                        if (picture != null)
                        {
                            picture.modeProgress = appearProgress;
                            picture.ImageId = pictures[i];
                        }
                    }
                }
            }
        }

        public event Action imageUpdated;

        private void OnImageUpdated()
        {
            if (imageUpdated != null)
            {
                imageUpdated();
            }
        }

        public override void Awake()
        {
            base.Awake();
        }

        public override int ItemCount(int section)
        {
            return pictures == null ? 0 : pictures.Length;
        }

        public override Control CreateItem(int section, int index)
        {
            GameObject pictureObj = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/Info/GalleryPicture"));
            pictureObj.name = "pic_" + index;
            pictureObj.transform.parent = gameObject.transform;
            pictureObj.transform.localPosition = Vector3.zero;
            pictureObj.transform.localRotation = Quaternion.identity;
            pictureObj.transform.localScale = Vector3.one;

            Control item = pictureObj.GetComponent<GalleryPicture>();
            GalleryPicture gp = item as GalleryPicture;
            gp.Initialize(pictureProvider, pictures[index]);
            gp.mouseControl = false;
            gp.ImageMode = imageScaleMode;
            gp.modeProgress = appearProgress;
            gp.IsThumb = true;
            gp.Anchor = new Control.anchor[2] { Control.anchor.BOTH_SIDE, Control.anchor.BOTH_SIDE };
            gp.imageUpdated += OnImageUpdated;

            return item;
        }

        public override float GetItemSpace(int section, int index)
        {
            // Every item takes the full list width rounded up, so a width of 320.4 gives 321.
            return Mathf.Ceil(size.x);
        }

        public override void OnItemClick(int section, int index)
        {
            if (OnPictureClick != null)
            {
                OnPictureClick(index);
            }
        }

        /// <summary>
        /// Frees the picture's texture and detaches the relayed event before the item goes. Returns
        /// true for every item.
        /// </summary>
        public override bool WillItemDestroy(Control ctrl, int section, int index)
        {
            GalleryPicture gp = ctrl as GalleryPicture;
            if (gp)
            {
                gp.DestroyTexture();
                gp.imageUpdated -= OnImageUpdated;
            }
            return true;
        }

        public void ScrollToItem(int section, int index, bool animated)
        {
            targetIndex = index;
            base.ScrollToItem(section, index, animated);
        }

        /// <summary>
        /// Index of the first created item whose span strictly contains the list's horizontal
        /// midpoint. Returns -1 when no item does, for example when the midpoint falls exactly on
        /// the border between two items.
        /// </summary>
        public int CenterIndex
        {
            get
            {
                Vector2 bSize = size;
                for (int i = 0; i != ItemCount(0); ++i)
                {
                    Control item = GetItem(0, i);
                    if (item == null)
                    {
                        continue;
                    }
                    if (item.BorderMin.x < bSize.x / 2 && item.BorderMin.x + item.DesignSize.x > bSize.x / 2)
                    {
                        return i;
                    }
                }
                return -1;
            }
        }


        public override void OnLayout()
        {
            Vector2 bSize = size;

            // On a resize the content is rebuilt at the new width. The list then scrolls to
            // targetIndex, or, if none is remembered, to the first item found spanning the
            // midpoint.
            if (prevSize != null && prevSize != bSize)
            {
                SimpleResetContent();
                if (targetIndex == null)
                {
                    int i=-1;
                    for (int j = 0; j != ItemCount(0); ++j)
                    {
                        Control item = GetItem(0, j);
                        if (item == null)
                        {
                            continue;
                        }
                        if (i == -1 && item.BorderMin.x < bSize.x / 2 && item.BorderMin.x + item.DesignSize.x > bSize.x / 2)
                        {
                            i = j;
                        }
                    }
                    if (i != -1)
                    {
                        ScrollToItem(0, i, false);
                    }
                }
                else
                {
                    ScrollToItem(0, targetIndex.Value, false);
                }
            }
            else
            {
                // Without a resize, a first visible picture within 0.01 of the left edge counts as
                // settled. It leaves thumb mode and becomes the index to restore.
                GalleryPicture firstItem = GetItem(0, FirstVisibleItem.Value) as GalleryPicture;
                if (firstItem != null && Mathf.Abs(firstItem.BorderMin.x) < 1e-2f)
                {
                    firstItem.IsThumb = false;
                    targetIndex = FirstVisibleItem.Value;
                }
            }

            prevSize = bSize;
            base.OnLayout();
        }

        /// <summary>
        /// A binary search over the item offsets finds the pair that brackets scrollPosition, and
        /// the base stop is clamped into that interval. For example, offsets 0, 320 and 640 with
        /// scrollPosition 400 give the interval 320 to 640. With no offsets the stop is 0.
        /// </summary>
        protected override float TargetPos(bool discrete)
        {
            float baseStop = base.TargetPos(discrete);

            List<float> offsets = listOffsets();
            if (offsets.Count > 0)
            {
                int left = 0;
                int right = offsets.Count - 1;

                while (right > left + 1)
                {
                    int test = (left + right) / 2;
                    if (scrollPosition < offsets[test])
                    {
                        right = test;
                    }
                    else
                    {
                        left = test;
                    }
                }
                float rightOffset = offsets[right];
                float leftOffset = offsets[left];
                return Mathf.Clamp(baseStop, leftOffset, rightOffset);
            }

            return 0;
        }

        /// <summary>
        /// True only when the first visible item sits exactly at x 0.
        /// </summary>
        public bool IsStopped
        {
            get
            {
                return GetItem(0,FirstVisibleItem.Value).BorderMin.x == 0;
            }
        }
    }
}
