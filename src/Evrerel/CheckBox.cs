using UnityEngine;
using Evrerel.Interface;

namespace Evrerel
{
    /// <summary>
    /// A button with an on/off state: a tap toggles it before OnButtonClick is raised, and the
    /// pressed look stays while it is on.
    /// </summary>
    public class CheckBox : Button
    {
        [SerializeField]
        bool isOn;

        public bool GetOn()
        {
            return isOn;
        }

        public void SetOn(bool on)
        {
            isOn = on;
            ShowPressed(on);
        }

        public override void OnClick(Vector2 pos)
        {
            SetOn(!isOn);
            base.OnClick(pos);
        }

        public override void OnEnd()
        {
            ShowPressed(isOn);
        }
    }
}
