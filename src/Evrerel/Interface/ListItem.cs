using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// A list row: a title, an optional comment under it, an optional icon on the left and an
    /// optional details part on the right; the texts keep clear of both.
    /// </summary>
    public class ListItem : Button
    {
        const float Gap = 8;

        [SerializeField]
        SpriteText _text;
        [SerializeField]
        SpriteText _comment;

        Control left;
        ListItemDetails right;

        /// <summary>
        /// The icon; a new one is put under the row.
        /// </summary>
        public Control Left
        {
            get { return left; }
            set
            {
                left = value;
                if (left != null)
                {
                    left.transform.parent = transform;
                }
                UpdateBorders();
            }
        }

        public ListItemDetails Right
        {
            get { return right; }
            set
            {
                right = value;
                if (right != null)
                {
                    right.transform.parent = transform;
                }
                UpdateBorders();
            }
        }

        public string Text
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }

        /// <summary>
        /// The comment line; an empty comment is hidden.
        /// </summary>
        public string Comment
        {
            get { return _comment.Text; }
            set
            {
                _comment.Text = value;
                _comment.SetActive(!string.IsNullOrEmpty(value));
            }
        }

        public string TextColorTag
        {
            get { return _text.colorTag; }
            set { _text.colorTag = value; }
        }

        public string CommentColorTag
        {
            get { return _comment.colorTag; }
            set { _comment.colorTag = value; }
        }

        /// <summary>
        /// Sets the texts' side borders to clear the icon and the shown details part.
        /// </summary>
        public void UpdateBorders()
        {
            float min = Gap;
            if (left != null && left.gameObject.activeSelf)
            {
                min += left.BorderMin.x + left.DesignSize.x;
            }
            float max = Gap;
            if (right != null && right.gameObject.activeSelf && right.CurrentType != ListItemDetails.ItemDetailsType.None)
            {
                max += right.BorderMax.x + right.DesignSize.x;
            }
            foreach (SpriteText t in new SpriteText[] { _text, _comment })
            {
                if (t != null)
                {
                    t.BorderMin.x = min;
                    t.BorderMax.x = max;
                }
            }
        }
    }
}
