/*
 * Shows one calendar list row as a button with a title label, a secondary comment label, an
 * optional icon and a separator. Hiding or showing the icon moves both labels so they start after
 * it, and graying the row out swaps the labels' color tags and then reapplies styles across the
 * row's hierarchy so the new tags take effect.
 */
using System;
using Evrerel.Interface;
using Evrerel.Sky;
using UnityEngine;

namespace Evrerel.SolarWalk
{
    public class CalendarEventItemView : Button
    {
        [SerializeField] private SpriteText _textControl;
        [SerializeField] private SpriteText _commentControl;
        [SerializeField] private Evrerel.Interface.Sprite _iconControl;
        [SerializeField] private Control _separator;

        /// <summary>
        /// Gap in design units between the icon's right edge and the start of both labels; it is
        /// added only while the icon is shown.
        /// </summary>
        private const int BORDER_BEFORE_TEXT = 12;

        public Control Separator { get { return _separator; } }

        public int Index { get; set; }

        public string Text
        {
            get { return _textControl.Text;
            }
            set
            {
                _textControl.Text = value;
            }
        }

        public string Comment
        {
            get 
            { 
                return _commentControl.Text;
            }
            set
            { 
                _commentControl.Text = value;
            }
        }

        /// <summary>
        /// A null subregion or one without a material leaves the current icon unchanged; otherwise
        /// the UV rectangle is copied before the material is assigned.
        /// </summary>
        public void SetIcon(MaterialSubregion icon)
        {
            if (icon == null || icon.Material == null)
                return;
            
            _iconControl.uv_left = icon.Rect.x;
            _iconControl.uv_top = icon.Rect.y;
            _iconControl.uv_width = icon.Rect.width;
            _iconControl.uv_height = icon.Rect.height;
            _iconControl.SetMaterial(icon.Material);
            //we also need to reset _iconControl.uv_size
            _iconControl.uv_size = Vector2.zero;
        }

        private bool _iconHidden;

        public bool IconHidden
        { 
            get
            {
                return _iconHidden;
            }
            set
            {
                _iconHidden = value;
                _iconControl.SetActive(!_iconHidden);

                // Both labels start at the icon's left border, and a visible icon adds its width
                // plus the gap: border 8 and width 40 give 8 + 40 + 12 = 60, while a hidden icon
                // gives 8.
                var iconOffset = (int)_iconControl.BorderMin.x;
                if (!_iconHidden)
                    iconOffset += (int)_iconControl.DesignSize.x + BORDER_BEFORE_TEXT;

                _textControl.BorderMin = new Vector2(iconOffset, _textControl.BorderMin.y);
                _commentControl.BorderMin = new Vector2(iconOffset, _commentControl.BorderMin.y);
            }
        }

        private bool _isGrayedOut;

        public bool IsGrayedOut
        {
            get
            {
                return _isGrayedOut;
            }
            set
            {
                // Only an actual change swaps the color tags and restyles the row, so setting the
                // same value again does no work.
                if (value != _isGrayedOut)
                {
                    _isGrayedOut = value;
                    _textControl.colorTag = _isGrayedOut ? "cellDarkTextColor" : "cellTextColor";
                    _commentControl.colorTag = _isGrayedOut ? "cellDarkBottomTextColor" : "cellBottomTextColor";
                    Evrerel.Interface.UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
                }
            }
        }

    }
}
