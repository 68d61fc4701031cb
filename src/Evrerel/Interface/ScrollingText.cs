using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// A one-line text that scrolls as a marquee when it is wider than its control.
    /// </summary>
    public class ScrollingText : SpriteText
    {
        public float scrollSpeed = 30;

        float offset;

        void Update()
        {
            float overflow = RealTextWidth - size.x;
            if (overflow <= 0)
            {
                offset = 0;
                return;
            }
            // The text runs by once and starts again after one control width of space.
            offset = Mathf.Repeat(offset + scrollSpeed * Time.deltaTime, RealTextWidth + size.x);
            if (TextMaterial != null)
            {
                TextMaterial.SetFloat("_Center", offset * PixelScale);
                TextMaterial.SetFloat("_Length", RealTextWidth * PixelScale);
            }
        }
    }
}
