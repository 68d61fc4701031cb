using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// Marks an object whose colour comes from the style key colorTag (see UIUtils.ColorizeRecursively).
    /// </summary>
    public class Colored : MonoBehaviour
    {
        public string colorTag;
    }
}
