/*
 * Static hooks: a settable two-string-to-Color lookup and a style-change callback, invoked only
 * when one is assigned.
 */
using System;
using UnityEngine;

namespace Evrerel.Sky
{
    public class VisualState
    {
        public static Func<String, String, Color> GetColorByKey;
        public static Action OnStyleChanged;

        public static void StyleChanged()
        {
            if (OnStyleChanged != null) OnStyleChanged();
        }
    }
}
