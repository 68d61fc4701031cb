using System;
using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// A one-line edit field that shows its text in its label; every change of its text raises
    /// OnTextChanged. A tap gives it the focus: then it takes the typed text each frame, as Unity's
    /// Input.inputString gives it on the desktop (backspace deletes, return ends the edit). Hidden,
    /// it keeps its text but takes no input.
    /// </summary>
    public class EditText : Control
    {
        [SerializeField]
        string text = string.Empty;

        [SerializeField]
        SpriteText label;

        bool visible = true;

        // The field that takes the typed text.
        static EditText focused;

        public event Action<EditText, string> OnTextChanged;

        public EditText()
        {
            MouseControl = true;
        }

        public bool IsVisible
        {
            get { return visible && isActiveAndEnabled; }
        }

        public string GetText()
        {
            return text;
        }

        public void SetText(string value)
        {
            value = value ?? string.Empty;
            if (value == text)
            {
                return;
            }
            text = value;
            label.Text = text;
            if (OnTextChanged != null)
            {
                OnTextChanged(this, text);
            }
        }

        public void SetVisibility(bool value)
        {
            visible = value;
        }

        public override void OnClick(Vector2 pos)
        {
            focused = this;
        }

        void Update()
        {
            if (focused != this || !IsVisible)
            {
                return;
            }
            string typed = text;
            foreach (char c in Input.inputString)
            {
                if (c == '\b')
                {
                    typed = typed.Length > 0 ? typed.Substring(0, typed.Length - 1) : typed;
                }
                else if (c == '\n' || c == '\r')
                {
                    focused = null;
                    break;
                }
                else
                {
                    typed += c;
                }
            }
            SetText(typed);
        }
    }
}
