using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Interface
{
    /// <summary>
    /// A check box whose pressed look fades in and out over switchTime instead of switching at once.
    /// </summary>
    public class AnimatedCheckBox : CheckBox
    {
        public float switchTime = 0.2f;

        float progress;

        void Update()
        {
            MathEx.go_to(ref progress, GetOn() ? 1 : 0, Time.deltaTime / switchTime);
            Control look = pressed != null ? pressed.GetComponent<Control>() : null;
            if (look != null)
            {
                look.gameObject.SetActive(progress > 0);
                look.alpha = progress;
            }
        }
    }
}
