/*
 * A single table row made of a left and a right text cell, each with its own background. The
 * owning list first calls SetExpectedWidth to split the available width by leftRatio, then
 * SetTexts, and then reads Height, which is the taller wrapped text plus rowDistance. Colorize
 * reapplies the styles and then tints both backgrounds.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.Interface
{
    public class TableRow : Control
    {
        SpriteText left, right;
        Sprite9 leftBack, rightBack;
        Control leftPart, rightPart;

        public float leftRatio;
        public float rowDistance;

        public TableRow()
        {
        }

        public override void Awake()
        {
            base.Awake();
            
            // These name lookups require a prefab hierarchy of LeftPart/Left and RightPart/Right,
            // with a "background" child in each part.
            leftPart = this.GetChild<Control>("LeftPart");
            left = leftPart.GetChild<SpriteText>("Left");

            rightPart = this.GetChild<Control>("RightPart");
            right = rightPart.GetChild<SpriteText>("Right");

            leftBack = leftPart.GetChild<Sprite9>("background");
            rightBack = rightPart.GetChild<Sprite9>("background");
        }

        public void SetExpectedWidth(float w)
        {
            // For example, with leftRatio 0.4 and w 300, lw is 120 and rw is 180 when those
            // products are already whole pixels. leftPart.BorderMax.x then becomes 181,
            // rightPart.BorderMin.x becomes 121, and each text is narrowed by the 1-pixel space
            // and its own borders.
            int lw = (int)WholePixel(leftRatio * w);
            int rw = (int)WholePixel(w - lw);
            int spaceX = 1;

            leftPart.BorderMax.x = rw + spaceX;
            rightPart.BorderMin.x = lw + spaceX;

            left.SetExpectedWidth(lw - spaceX - left.BorderMax.x - left.BorderMin.x);
            right.SetExpectedWidth(rw - spaceX - right.BorderMax.x - right.BorderMin.x);
        }

        public void SetTexts(string s1, string s2)
        {
            left.Text = s1;
            right.Text = s2;
        }

        public float Height
        {
            get
            {
                // The row is as tall as its taller cell plus the rowDistance spacing.
                return WholePixel(Mathf.Max(left.DesignSize.y, right.DesignSize.y) + rowDistance);
            }
        }

        public void Colorize(Color c)
        {
            // Styles are reapplied to the whole row first, so they can't overwrite the backgrounds'
            // colour.
            UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);

            leftBack.color = c;
            rightBack.color = c;
        }
    }

}
