/*
 * Builds a scrolling list of infographic rows for one object, where each text item gets its own
 * row and consecutive image items are paired two per row. UpdateTable creates the row objects and
 * replaces the old ones. The next OnLayout fills their texts through SetContent, which requests
 * the images once, and it resets the list when the table or its size changed. When images arrive,
 * a callback walks the rows with the same pairing and switches each image half to content or
 * error. Rows are owned here and freed in DestroyRows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Evrerel.Interface;
using Sprite = Evrerel.Interface.Sprite;

namespace Evrerel.SolarWalk
{
    public class InfographicsList : ListControl
    {
        private const int MAX_CELL_WIDTH = 299;

        /// <summary>
        /// 40 is passed to CalcHeight as the base height of a text row; image rows always take 202.
        /// </summary>
        private readonly Dictionary<InfographicsItemType, int> _typeToHeight = new Dictionary<InfographicsItemType, int>
        {
            {InfographicsItemType.Text, 40},
            {InfographicsItemType.Image, 200 + 2}
        };

        private readonly Dictionary<InfographicsItemType, string> _typeToPrefabName = new Dictionary<InfographicsItemType, string>
        {
            {InfographicsItemType.Text, "Prefabs/Interface/Info/Infographics/InfographicsTextRow"},
            {InfographicsItemType.Image, "Prefabs/Interface/Info/Infographics/InfographicsImageRow"}
        };

        protected IList<InfographicsItemInfo> _itemsInfo;
        /// <summary>
        /// Holds one entry per displayed row, so once an image pair appears, index i here no longer
        /// matches index i in _itemsInfo.
        /// </summary>
        protected InfographicsRow[] _rows;

        /// <summary>
        /// False after UpdateTable until SetContent has filled the rows and started the image
        /// request on the next layout.
        /// </summary>
        protected bool _IsContentSet;

        protected string _objectName;

        protected bool needsReload;

        Vector2 prevSize = Vector2.zero;

        public Action OnItemClickAction;

        private void OnDestroy()
        {
            DestroyRows();
        }

        public override int ItemCount(int section)
        {
            return _rows == null ? 0 : _rows.Length;
        }

        /// <summary>
        /// Text rows get the list width before measuring, so their height follows wrapping at that
        /// width. Rows of neither type take no space.
        /// </summary>
        public override float GetItemSpace(int section, int index)
        {
            var row = _rows[index];
            if (row is InfographicsTextRow)
            {
                var textRow = row as InfographicsTextRow;
                textRow.SetExpectedWidth(size.x);
                return textRow.CalcHeight(_typeToHeight[InfographicsItemType.Text]);
            }

            if (row is InfographicsImageRow)
            {
                return _typeToHeight[InfographicsItemType.Image];
            }

            return 0;
        }

        /// <summary>
        /// Passes each row the margin left beside two 299-wide cells: a list 700 wide gives 102,
        /// and one narrower than 598 gives a negative value. Re-fitting images is queued on
        /// Dispatcher; for text rows the cast yields null and ReApplyImages returns at once.
        /// </summary>
        public override Control CreateItem(int section, int index)
        {
            var row = _rows[index];

            var screenWidth = size.x;
            var borders = screenWidth - 2 * MAX_CELL_WIDTH;
            var borderForRow = (int) borders;

            row.SetBordersForExtraSpace(borderForRow);
            Dispatcher.Add(() => ReApplyImages(row as InfographicsImageRow));
            
            return row;
        }

        /// <summary>
        /// Skips the base layout while no table is set or the rows were unloaded. A new table or a
        /// changed size resets the content, and a size change also scrolls back to the first item.
        /// </summary>
        public override void OnLayout()
        {
            if (_itemsInfo == null || _rows == null)
            {
                return;
            }

            SetContent();

            if (needsReload)
            {
                ResetContent();
                needsReload = false;
            }

            if (prevSize != size)
            {
                prevSize = size;
                ResetContent();
                ScrollToItem(0, 0, false);
            }

            base.OnLayout();
        }

        /// <summary>
        /// Creates one inactive row per text item and one per run of up to two images. Example:
        /// Text, Image A, Image B, Image C, Text gives four rows: text, (A, B), (C alone), text.
        /// The old rows are destroyed only after the new ones are built.
        /// </summary>
        public virtual void UpdateTable(IList<InfographicsItemInfo> itemsInfo, string objectName)
        {
            _itemsInfo = itemsInfo;
            _objectName = objectName;

            needsReload = true;

            var rows = new List<InfographicsRow>();
            for (var i = 0; i < _itemsInfo.Count; i++)
            {
                var infoInfo = _itemsInfo[i];
                var prefabName = _typeToPrefabName[infoInfo.Type];
                var prefab = Resources.Load(prefabName) as GameObject;
                var row = ((GameObject) Instantiate(prefab)).GetComponent<InfographicsRow>();
                UIUtils.ChangeStyleRecursively(row.transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
                row.gameObject.transform.parent = transform;
                row.SetActive(false);
                rows.Add(row);
                if (infoInfo.Type == InfographicsItemType.Image)
                {
                    // Skips the next item when it is this row's second image. When the next item
                    // is text, steps back so the loop gives it its own row. An image at the end of
                    // the list stays alone.
                    i++;

                    if (i < _itemsInfo.Count &&
                        _itemsInfo[i].Type != InfographicsItemType.Image)
                    {
                        i--;
                    }
                }
            }

            // A text row hides its separator when an image row follows it; the last row keeps its
            // setting.
            for (var i = 0; i < rows.Count - 1; i++)
            {
                if (rows[i] is InfographicsTextRow)
                {
                    (rows[i] as InfographicsTextRow).IsSeparatorVisible = !(rows[i + 1] is InfographicsImageRow);
                }
            }

            DestroyRows();

            _rows = rows.ToArray();

            _IsContentSet = false;
        }

        /// <summary>
        /// Answers false for every item; the row objects live in _rows and are destroyed only
        /// through DestroyRows.
        /// </summary>
        public override bool WillItemDestroy(Control ctrl, int section, int index)
        {
            return false;
        }

        public override void OnEnableImplEvrerel()
        {
            clippingPanel.SetActive(true);
            base.OnEnableImplEvrerel();
            Dispatcher.Add(() =>
            {
                if (_rows != null)
                {
                    foreach (var row in _rows)
                    {
                        ReApplyImages(row as InfographicsImageRow);
                    }
                }
            });
        }

        public override void OnDisableImplEvrerel()
        {
            clippingPanel.SetActive(false);
            base.OnDisableImplEvrerel();
        }

        public override void OnItemClick(int section, int index)
        {
            if (OnItemClickAction != null)
            {
                OnItemClickAction();
            }
        }

        public void UnloadContent()
        {
            DestroyRows();
        }

        /// <summary>
        /// Runs once per table: i walks the rows and j walks the items. An image row consumes a
        /// second item only when that item is also an image; otherwise j steps back so the item
        /// gets its own row, as in UpdateTable. A lone image logs an error, and its right half
        /// receives null info.
        /// </summary>
        protected virtual void SetContent()
        {
            if (!_IsContentSet)
            {
                _IsContentSet = true;
                for (int i = 0, j = 0; i < _rows.Length; i++, j++)
                {
                    var row = _rows[i];
                    var itemInfo = _itemsInfo[j];

                    if (itemInfo.Type == InfographicsItemType.Text)
                    {
                        var textRow = row as InfographicsTextRow;
                        InfographicsRow.SetKeyAndValue(textRow.Key, textRow.Value, itemInfo);
                    }
                    else if (itemInfo.Type == InfographicsItemType.Image)
                    {
                        InfographicsItemInfo secondItemInfo = null;
                        j++;
                        if (j < _itemsInfo.Count)
                        {
                            secondItemInfo = _itemsInfo[j];
                            if (secondItemInfo.Type != InfographicsItemType.Image)
                            {
                                Debug.LogError("InfographicsList.SetContent: Wrong item info type for the second image in row(" + i + "). ");
                                secondItemInfo = null;
                                j--;
                            }
                        }
                        else
                        {
                            Debug.LogError("InfographicsList.SetContent: No info for the second image in row(" + i + "). ");
                        }

                        var imageRow = row as InfographicsImageRow;
                        InfographicsRow.SetKeyAndValue(imageRow.LeftKey, imageRow.LeftValue, itemInfo);
                        InfographicsRow.SetKeyAndValue(imageRow.RightKey, imageRow.RightValue, secondItemInfo);
                    }
                }
                GetImagesAsync();
            }
        }

        /// <summary>
        /// Requests textures for every image item by name at the current PixelScale. The captured
        /// object name makes a reply for a since-replaced object, or one arriving after the rows
        /// were unloaded, return unused. A null map counts as empty, so every image half then shows
        /// its error. Visibility switches at once, while texture fitting and relayout are queued on
        /// Dispatcher.
        /// </summary>
        protected virtual void GetImagesAsync()
        {
            var objName = _objectName;
            InfographicsProvider.GetImagesAsync(
                _objectName,
                _itemsInfo.Where(x => x.Type == InfographicsItemType.Image).Select(x => x.Name),
                PixelScale,
                texMap =>
                {
                    if (objName != _objectName || _rows == null)
                    {
                        return;
                    }

                    if (texMap == null)
                    {
                        texMap = new Dictionary<string, Texture2D>();
                    }

                    for (int i = 0, j = 0; i < _rows.Length; i++, j++)
                    {
                        var row = _rows[i];
                        var itemInfo = _itemsInfo[j];
                        if (itemInfo.Type == InfographicsItemType.Image)
                        {
                            InfographicsItemInfo secondItemInfo = null;
                            j++;
                            if (j < _itemsInfo.Count)
                            {
                                secondItemInfo = _itemsInfo[j];
                                if (secondItemInfo.Type != InfographicsItemType.Image)
                                {
                                    secondItemInfo = null;
                                    j--;
                                }
                            }

                            // A name missing from the map leaves its texture null, which shows the
                            // error for that half; a lone image always shows the error on its
                            // right.
                            Texture2D leftTexture = null;
                            Texture2D rightTexture = null;
                            texMap.TryGetValue(itemInfo.Name, out leftTexture);
                            if (secondItemInfo != null)
                            {
                                texMap.TryGetValue(secondItemInfo.Name, out rightTexture);
                            }
                            var imageRow = row as InfographicsImageRow;
                        

                            if (leftTexture != null || rightTexture != null)
                            {
                                Dispatcher.Add(() => imageRow.Layout(imageRow.parent));
                            }
                                                       
                            if (leftTexture != null)
                            {
                                imageRow.SetLeftContentVisible();
                                Dispatcher.Add(() => InfographicsImageRow.SetSpriteImage(imageRow.LeftImage, leftTexture));
                            }
                            else
                            {
                                imageRow.SetLeftErrorVisible();
                            }

                            if (rightTexture != null)
                            {
                                imageRow.SetRightContentVisible();
                                Dispatcher.Add(() => InfographicsImageRow.SetSpriteImage(imageRow.RightImage, rightTexture));
                            }
                            else
                            {
                                imageRow.SetRightErrorVisible();
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Re-fits both sprites to the texture already on their material. A half without a texture,
        /// renderer or material is left unchanged, because SetSpriteImage returns early on null.
        /// </summary>
        private static void ReApplyImages(InfographicsImageRow imageRow)
        {
            if (imageRow == null)
            {
                return;
            }

            ReApplyImage(imageRow.LeftImage);
            ReApplyImage(imageRow.RightImage);
        }

        private static void ReApplyImage(Sprite sprite)
        {
            if (sprite == null)
            {
                return;
            }

            var meshRenderer = sprite.GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                return;
            }

            var mat = meshRenderer.sharedMaterial;
            if (mat == null)
            {
                return;
            }

            var tex = mat.mainTexture as Texture2D;

            InfographicsImageRow.SetSpriteImage(sprite, tex);
        }

        /// <summary>
        /// Unloads each row's textures before destroying the row, then frees unreferenced assets.
        /// Setting _rows to null makes ItemCount return 0, stops OnLayout and makes pending image
        /// callbacks return.
        /// </summary>
        protected void DestroyRows()
        {
            if (_rows != null)
            {
                foreach (var row in _rows)
                {
                    row.UnloadAssets();
                    Destroy(row.gameObject);
                }
                Resources.UnloadUnusedAssets();

                _rows = null;
            }
        }
    }
}
