using System;
using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// A one-line edit field; every change of its text raises OnTextChanged. Hidden, it keeps its
    /// text but takes no input.
    /// </summary>
    public class EditText : Control
    {
        [SerializeField]
        string text = string.Empty;

        bool visible = true;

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
            if (OnTextChanged != null)
            {
                OnTextChanged(this, text);
            }
        }

        public void SetVisibility(bool value)
        {
            visible = value;
        }
    }
}
