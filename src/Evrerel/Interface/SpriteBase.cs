using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// A drawn control: its colour, or the style key (colorTag) the colour is taken from.
    /// </summary>
    public class SpriteBase : Control
    {
        public Color color = Color.white;
        public string colorTag;
    }
}
