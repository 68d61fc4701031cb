using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// Applies the styles (colour keys and font size keys) to a whole subtree.
    /// </summary>
    public static class UIUtils
    {
        static readonly Regex LinkLabel = new Regex("(<a\\b[^>]*>)(.*?)(</a>)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Colours the subtree and sets the character size of every text with a size key.
        /// </summary>
        public static void ChangeStyleRecursively(this Transform root, Func<string, Color> colorByKey, Func<string, int> fontSizeByKey)
        {
            ColorizeRecursively(root, colorByKey);
            foreach (SpriteText text in root.GetComponentsInChildren<SpriteText>(true))
            {
                if (!string.IsNullOrEmpty(text.characterSizeTag))
                {
                    text.SetCharacterSize(fontSizeByKey(text.characterSizeTag));
                }
            }
        }

        /// <summary>
        /// Gives every sprite with a colour key, and every Colored object, the colour of its key;
        /// a Colored object without a sprite colours its renderer's material.
        /// </summary>
        public static void ColorizeRecursively(Transform root, Func<string, Color> colorByKey)
        {
            foreach (SpriteBase sprite in root.GetComponentsInChildren<SpriteBase>(true))
            {
                if (!string.IsNullOrEmpty(sprite.colorTag))
                {
                    sprite.color = colorByKey(sprite.colorTag);
                }
            }
            foreach (Colored colored in root.GetComponentsInChildren<Colored>(true))
            {
                if (string.IsNullOrEmpty(colored.colorTag))
                {
                    continue;
                }
                Color color = colorByKey(colored.colorTag);
                SpriteBase sprite = colored.GetComponent<SpriteBase>();
                Renderer renderer = colored.GetComponent<Renderer>();
                if (sprite != null)
                {
                    sprite.color = color;
                }
                else if (renderer != null && renderer.material != null)
                {
                    renderer.material.color = color;
                }
            }
        }

        /// <summary>
        /// Wraps the label of each &lt;a&gt; link in a colour tag of the "linkColor" style.
        /// </summary>
        public static string ColorizeHrefs(string text, Func<string, Color> colorByKey)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            Color color = colorByKey("linkColor");
            string open = string.Format("<color=#{0:X2}{1:X2}{2:X2}>", (byte)(255 * color.r), (byte)(255 * color.g), (byte)(255 * color.b));
            return LinkLabel.Replace(text, m => m.Groups[1].Value + open + m.Groups[2].Value + "</color>" + m.Groups[3].Value);
        }
    }
}
