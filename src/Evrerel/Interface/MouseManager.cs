using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// Turns the engine's Input into the controls' input calls; Update runs once per frame.
    /// A press goes to the topmost visible control with MouseControl under it (OnBegin). Released
    /// within its MoveSensitivity (pixels) it is a tap: OnClick, then OnEnd. Moved further, it is a
    /// drag: a control that does not scroll hands it to its nearest scrollable parent, which gets
    /// OnMove each frame (OnMove2 with two touches), OnSlide for a fast last step, then OnEnd. A
    /// right-button drag gives OnMoveRight; the wheel gives OnWheel to the control under the mouse.
    /// </summary>
    public static class MouseManager
    {
        // Pixels per second above which the last step of a drag is a slide.
        const float SlideSpeed = 300;

        static bool down;
        static Control pressed;
        static Control scrolled;
        static bool moved;
        static Vector2 startPos;
        static Vector2 lastPos;
        static int lastTouchCount;
        static Vector2 lastSecondPos;

        static bool rightDown;
        static Control rightPressed;
        static Vector2 lastRightPos;

        /// <summary>
        /// The control being dragged, while a drag goes on.
        /// </summary>
        public static Control ScrolledControl
        {
            get { return moved ? scrolled : null; }
        }

        public static void Update()
        {
            int touches = Input.touchCount;
            Vector2 pos = touches > 0 ? Touch(0) : (Vector2)Input.mousePosition;
            bool isDown = touches > 0 || Input.GetMouseButton(0);

            if (isDown && !down)
            {
                Begin(pos);
            }
            else if (isDown)
            {
                Move(pos, touches);
            }
            else if (down)
            {
                End(pos);
            }
            down = isDown;
            lastTouchCount = touches;

            UpdateRight();

            float wheel = Input.GetAxisRaw("Mouse ScrollWheel");
            if (wheel != 0)
            {
                Control target = Find((Vector2)Input.mousePosition);
                if (target != null)
                {
                    target.OnWheel(wheel);
                }
            }
        }

        static Vector2 Touch(int index)
        {
            return Input.GetTouch(index).position;
        }

        static void Begin(Vector2 pos)
        {
            pressed = Find(pos);
            scrolled = pressed;
            moved = false;
            startPos = pos;
            lastPos = pos;
            if (pressed != null)
            {
                pressed.OnBegin(pos);
            }
        }

        static void Move(Vector2 pos, int touches)
        {
            if (scrolled == null)
            {
                return;
            }
            if (touches >= 2)
            {
                Vector2 second = Touch(1);
                if (lastTouchCount < 2 || !moved)
                {
                    // A second finger, or two landing in one frame, start a two-finger gesture from
                    // where both fingers are.
                    StartDrag(pos);
                    lastPos = pos;
                    lastSecondPos = second;
                    return;
                }
                scrolled.OnMove2(new Vector2[] { pos, second }, new Vector2[] { pos - lastPos, second - lastSecondPos });
                lastPos = pos;
                lastSecondPos = second;
                return;
            }
            if (lastTouchCount >= 2)
            {
                // Back to one finger: carry on from where it is.
                lastPos = pos;
                return;
            }
            if (!moved)
            {
                if ((pos - startPos).magnitude <= pressed.MoveSensitivity)
                {
                    return;
                }
                StartDrag(pos);
                lastPos = startPos;
            }
            Vector2 delta = pos - lastPos;
            if (delta != Vector2.zero)
            {
                scrolled.OnMove(pos, delta);
            }
            lastPos = pos;
        }

        static void StartDrag(Vector2 pos)
        {
            if (moved)
            {
                return;
            }
            moved = true;
            if (!scrolled.IsScrollable())
            {
                Control scrollable = ScrollableParent(scrolled);
                if (scrollable != null)
                {
                    scrolled.OnEnd();
                    scrolled = scrollable;
                    scrolled.OnBegin(startPos);
                }
            }
        }

        static void End(Vector2 pos)
        {
            // A press is delivered once: it is cleared before its handlers run, as one may throw.
            Control tapped = pressed, target = scrolled;
            bool wasMoved = moved;
            pressed = null;
            scrolled = null;
            moved = false;
            if (target == null)
            {
                return;
            }
            if (wasMoved)
            {
                // The step of the release frame counts only as a slide, since the press is over.
                Vector2 delta = lastTouchCount >= 2 ? Vector2.zero : pos - lastPos;
                if (delta.magnitude / Time.deltaTime > SlideSpeed)
                {
                    target.OnSlide(pos, delta, Time.deltaTime);
                }
                target.OnEnd();
            }
            else
            {
                tapped.OnClick(pos);
                tapped.OnEnd();
            }
        }

        static void UpdateRight()
        {
            bool isDown = Input.GetMouseButton(1);
            Vector2 pos = Input.mousePosition;
            if (isDown && !rightDown)
            {
                rightPressed = Find(pos);
                if (rightPressed != null)
                {
                    rightPressed.OnBegin(pos);
                }
            }
            else if (isDown && rightPressed != null && pos != lastRightPos)
            {
                rightPressed.OnMoveRight(pos, pos - lastRightPos);
            }
            else if (!isDown && rightDown && rightPressed != null)
            {
                rightPressed.OnEnd();
                rightPressed = null;
            }
            rightDown = isDown;
            lastRightPos = pos;
        }

        static Control ScrollableParent(Control c)
        {
            for (Control p = c.get_parent(); p != null; p = p.get_parent())
            {
                if (p.IsScrollable())
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// The topmost shown control taking mouse input at pos; lists clip their items.
        /// </summary>
        static Control Find(Vector2 pos)
        {
            Control.Enabled.RemoveAll(c => c == null);
            Control best = null;
            foreach (Control c in Control.Enabled)
            {
                if (c == null || !c.MouseControl || !c.isActiveAndEnabled || c.finalAlpha <= 0 || !c.HitTest(pos) || Clipped(c, pos))
                {
                    continue;
                }
                if (best == null || IsAbove(c, best))
                {
                    best = c;
                }
            }
            return best;
        }

        static bool Clipped(Control c, Vector2 pos)
        {
            for (Control p = c.get_parent(); p != null; p = p.get_parent())
            {
                if (p is ListControl && !p.HitTest(pos))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether a is drawn over b: a child over its parent, a later sibling over an earlier one.
        /// </summary>
        static bool IsAbove(Control a, Control b)
        {
            List<Transform> pathA = PathFromRoot(a.transform);
            List<Transform> pathB = PathFromRoot(b.transform);
            int i = 0;
            while (i < pathA.Count && i < pathB.Count && pathA[i] == pathB[i])
            {
                i++;
            }
            if (i == pathA.Count || i == pathB.Count || i == 0)
            {
                return pathA.Count > pathB.Count;
            }
            return SiblingIndex(pathA[i]) > SiblingIndex(pathB[i]);
        }

        static List<Transform> PathFromRoot(Transform t)
        {
            List<Transform> path = new List<Transform>();
            for (; t != null; t = t.parent)
            {
                path.Insert(0, t);
            }
            return path;
        }

        static int SiblingIndex(Transform t)
        {
            int index = 0;
            foreach (Transform sibling in t.parent)
            {
                if (sibling == t)
                {
                    return index;
                }
                index++;
            }
            return index;
        }
    }
}
