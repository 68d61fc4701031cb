using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// A control that raises OnButtonClick when tapped; while touched it shows its pressed state.
    /// </summary>
    public class Button : Control
    {
        public delegate void OnClickDelegate(Button sender);

        public OnClickDelegate OnButtonClick;

        // The children shown while released and while pressed.
        public Transform normal;
        public Transform pressed;

        public Button()
        {
            MouseControl = true;
        }

        /// <summary>
        /// Size in pixels.
        /// </summary>
        public Vector2 Size
        {
            get { return size * PixelScale; }
        }

        public void SetButtonStates(Transform normal, Transform pressed)
        {
            this.normal = normal;
            this.pressed = pressed;
            ShowPressed(false);
        }

        protected void ShowPressed(bool isPressed)
        {
            if (normal != null && pressed != normal)
            {
                normal.gameObject.SetActive(!isPressed);
            }
            if (pressed != null)
            {
                pressed.gameObject.SetActive(isPressed);
            }
        }

        public override void OnBegin(Vector2 pos)
        {
            ShowPressed(true);
        }

        public override void OnEnd()
        {
            ShowPressed(false);
        }

        public override void OnClick(Vector2 pos)
        {
            if (OnButtonClick != null)
            {
                OnButtonClick(this);
            }
        }
    }
}
