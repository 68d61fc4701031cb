using System;
using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// Turns the direction pad (the "Horizontal" and "Vertical" axes) into DPadPressed, once each
    /// time a direction is pushed; Update runs once per frame.
    /// </summary>
    public class HardwareInputManager
    {
        public enum DPad
        {
            Up,
            Down,
            Left,
            Right
        }

        // An axis counts as pushed beyond this value.
        const float Threshold = 0.5f;

        static int lastX;
        static int lastY;

        public static event Action<DPad> DPadPressed;

        public static void Update()
        {
            int x = Direction(Input.GetAxisRaw("Horizontal"));
            int y = Direction(Input.GetAxisRaw("Vertical"));
            if (x != lastX && x != 0)
            {
                Raise(x > 0 ? DPad.Right : DPad.Left);
            }
            if (y != lastY && y != 0)
            {
                Raise(y > 0 ? DPad.Up : DPad.Down);
            }
            lastX = x;
            lastY = y;
        }

        static int Direction(float axis)
        {
            return axis > Threshold ? 1 : axis < -Threshold ? -1 : 0;
        }

        static void Raise(DPad direction)
        {
            if (DPadPressed != null)
            {
                DPadPressed(direction);
            }
        }
    }
}
