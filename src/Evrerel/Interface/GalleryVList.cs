using System.Collections.Generic;
using Evrerel.SolarWalk;
using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// The info panel's gallery section: the pictures galleryMediaIds names as square thumbnails,
    /// PicsInRow to a row filling the width, at least MinPictureSide wide. A tap on a picture opens
    /// the full-screen gallery of the info panel the list is in at that picture.
    /// </summary>
    public class GalleryVList : ListControl
    {
        // Design units.
        const float MinPictureSide = 100;
        const float Spacing = 2;

        public PictureProvider pictureProvider;
        public List<string> galleryMediaIds = new List<string>();

        Vector2 prevSize;

        public int PicsInRow
        {
            get { return Mathf.Max(1, (int)((size.x + Spacing) / (MinPictureSide + Spacing))); }
        }

        public Vector2 PictureSize
        {
            get
            {
                float side = (size.x - Spacing * (PicsInRow - 1)) / PicsInRow;
                return new Vector2(side, side);
            }
        }

        public override int ItemCount(int section)
        {
            return (galleryMediaIds.Count + PicsInRow - 1) / PicsInRow;
        }

        public override float GetItemSpace(int section, int index)
        {
            return PictureSize.y + Spacing;
        }

        /// <summary>
        /// A row: its pictures side by side from the left, at the row's top.
        /// </summary>
        public override Control CreateItem(int section, int index)
        {
            Control row = new GameObject("row_" + index).AddComponent<Control>();
            row.transform.parent = transform;
            for (int i = index * PicsInRow; i < Mathf.Min((index + 1) * PicsInRow, galleryMediaIds.Count); i++)
            {
                GalleryPicture picture = ((GameObject)Instantiate(Resources.Load("Prefabs/Interface/Info/GalleryPicture"))).GetComponent<GalleryPicture>();
                picture.transform.parent = row.transform;
                picture.Initialize(pictureProvider, galleryMediaIds[i]);
                picture.IsThumb = true;
                picture.Anchor = new Control.anchor[] { Control.anchor.MIN_SIDE, Control.anchor.MAX_SIDE };
                picture.BorderMin.x = (i % PicsInRow) * (PictureSize.x + Spacing);
                picture.DesignSize = PictureSize;
            }
            return row;
        }

        public override bool WillItemDestroy(Control ctrl, int section, int index)
        {
            foreach (GalleryPicture picture in ctrl.GetComponentsInChildren<GalleryPicture>(true))
            {
                picture.DestroyTexture();
            }
            return true;
        }

        /// <summary>
        /// The picture's lower left corner in the design units of view, where it is or would be
        /// at the present scroll. A view not laid out yet is taken to fill the screen, as the
        /// full-screen gallery does.
        /// </summary>
        public Vector2 GetPicturePos(int index, BigGalleryView view)
        {
            float top = minInset + (index / PicsInRow) * GetItemSpace(0, 0) - scrollPosition;
            float left = (index % PicsInRow) * (PictureSize.x + Spacing);
            Vector2 corner = position + new Vector2(left - size.x / 2, size.y / 2 - top - PictureSize.y) * PixelScale;
            Vector2 viewCorner = view.size == Vector2.zero ? -new Vector2(Screen.width, Screen.height) / 2 : view.position - view.size * view.PixelScale / 2;
            return (corner - viewCorner) / view.PixelScale;
        }

        public override void OnClick(Vector2 pos)
        {
            for (int i = 0; i < galleryMediaIds.Count; i++)
            {
                Control row = GetItem(0, i / PicsInRow);
                if (row != null && row.GetComponentsInChildren<GalleryPicture>()[i % PicsInRow].HitTest(pos))
                {
                    for (Transform t = transform; t != null; t = t.parent)
                    {
                        InfoView view = t.GetComponent<InfoView>();
                        if (view != null)
                        {
                            view.ShowBigGallery(i);
                            return;
                        }
                    }
                }
            }
        }

        public override void OnLayout()
        {
            // The thumbnails' size follows the width, so the rows are made again for a new size.
            if (prevSize != size)
            {
                prevSize = size;
                SimpleResetContent();
            }
            base.OnLayout();
        }
    }
}
