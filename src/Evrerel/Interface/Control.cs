using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
    /// <summary>
    /// Base of every interface element. Sizes and borders are in design units; PixelScale turns
    /// them into screen pixels. Layout places the control inside its parent by its anchors, calls
    /// OnLayout and then lays out the child controls. position is the centre in pixels relative to
    /// the screen centre, y up.
    /// </summary>
    public class Control : MonoBehaviour
    {
        public enum anchor
        {
            NONE,
            MIN_SIDE,
            MAX_SIDE,
            BOTH_SIDE,
            CENTER
        }

        // Every enabled control, for hit testing.
        internal static readonly List<Control> Enabled = new List<Control>();

        public anchor[] Anchor = { anchor.BOTH_SIDE, anchor.BOTH_SIDE };
        public Vector2 DesignSize;
        public Vector2 BorderMin;
        public Vector2 BorderMax;
        public float alpha = 1;
        public int relativeScale;
        public float forcedScale;
        public bool MouseControl;
        public int MoveSensitivity = 10;

        // Results of the last layout pass.
        public Vector2 size;
        public Vector2 position;
        public Vector3 local_position;
        public float finalAlpha = 1;
        public int finalScaleType = 1;

        /// <summary>
        /// Pixels per design unit: forcedScale if set, 1 for unscaled controls, else the interface scale.
        /// </summary>
        public float PixelScale
        {
            get
            {
                if (forcedScale != 0)
                {
                    return forcedScale;
                }
                return finalScaleType == 0 ? 1 : Utils.PixelScale(1);
            }
        }

        /// <summary>
        /// The control this one is laid out in: set on Awake (also for the controls below that have
        /// none yet) and by each layout pass.
        /// </summary>
        public Control parent;

        /// <summary>
        /// The nearest control above this one in the hierarchy.
        /// </summary>
        public Control get_parent()
        {
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                Control c = t.GetComponent<Control>();
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        public virtual void Awake()
        {
            if (Anchor == null || Anchor.Length < 2)
            {
                Anchor = new anchor[] { Anchor != null && Anchor.Length > 0 ? Anchor[0] : anchor.BOTH_SIDE, anchor.BOTH_SIDE };
            }
            parent = get_parent();
            foreach (Control c in GetComponentsInChildren<Control>(true))
            {
                if (c.parent == null && c != this)
                {
                    c.parent = c.get_parent();
                }
            }
        }

        void OnEnable()
        {
            Enabled.Add(this);
            OnEnableImplEvrerel();
        }

        void OnDisable()
        {
            Enabled.Remove(this);
            OnDisableImplEvrerel();
        }

        public virtual void OnEnableImplEvrerel()
        {
        }

        public virtual void OnDisableImplEvrerel()
        {
        }

        public void SetActive(bool value)
        {
            gameObject.SetActive(value);
        }

        /// <summary>
        /// The component T on the child at path; if not there and recursive, on the first
        /// descendant with that name.
        /// </summary>
        public T GetChild<T>(string path, bool recursive = true)
        {
            Transform t = transform.Find(path);
            if (t == null && recursive)
            {
                t = FindDescendant(transform, path);
            }
            return t == null ? default(T) : t.GetComponent<T>();
        }

        static Transform FindDescendant(Transform root, string name)
        {
            foreach (Transform child in root)
            {
                if (child.name == name)
                {
                    return child;
                }
                Transform found = FindDescendant(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Lays out this control inside parent (the screen when null), then its child controls.
        /// </summary>
        public virtual void Layout(Control parent)
        {
            this.parent = parent;
            if (parent == null)
            {
                LayoutIn(new Vector2(Screen.width, Screen.height), Vector2.zero, 1, 1);
            }
            else
            {
                LayoutIn(parent.size * parent.PixelScale, parent.position, parent.finalAlpha, parent.finalScaleType);
            }
        }

        /// <summary>
        /// Lays out this control inside an area of the given pixel size and centre, then its child
        /// controls.
        /// </summary>
        internal void LayoutIn(Vector2 parentPixels, Vector2 parentPosition, float parentAlpha, int parentScaleType)
        {
            finalScaleType = Math.Min(1, Math.Max(0, relativeScale + parentScaleType));
            finalAlpha = alpha * parentAlpha;

            float scale = PixelScale;
            Vector2 area = parentPixels / scale;
            Vector2 min = Vector2.zero;
            Vector2 newSize = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                switch (Anchor[axis])
                {
                    case anchor.MAX_SIDE:
                        newSize[axis] = DesignSize[axis];
                        min[axis] = area[axis] - BorderMax[axis] - newSize[axis];
                        break;
                    case anchor.BOTH_SIDE:
                        newSize[axis] = area[axis] - BorderMin[axis] - BorderMax[axis];
                        min[axis] = BorderMin[axis];
                        break;
                    case anchor.CENTER:
                        newSize[axis] = DesignSize[axis];
                        min[axis] = (area[axis] - newSize[axis]) / 2 + BorderMin[axis] - BorderMax[axis];
                        break;
                    default:
                        newSize[axis] = DesignSize[axis];
                        min[axis] = BorderMin[axis];
                        break;
                }
            }
            size = newSize;
            position = parentPosition - parentPixels / 2 + (min + size / 2) * scale;

            Vector3 newLocalPosition = new Vector3(position.x - parentPosition.x, position.y - parentPosition.y, transform.localPosition.z);
            if (local_position != newLocalPosition)
            {
                local_position = newLocalPosition;
                transform.localPosition = newLocalPosition;
            }

            OnLayout();
            LayoutChildren();
        }

        /// <summary>
        /// Lays out the active child controls, looking through children that are not controls.
        /// </summary>
        protected virtual void LayoutChildren()
        {
            foreach (Control c in ChildControls(transform))
            {
                c.Layout(this);
            }
        }

        /// <summary>
        /// The enabled controls on the active children, looking through children that are not controls.
        /// </summary>
        protected static List<Control> ChildControls(Transform t)
        {
            List<Control> result = new List<Control>();
            foreach (Transform child in t)
            {
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }
                Control c = child.GetComponent<Control>();
                if (c == null)
                {
                    result.AddRange(ChildControls(child));
                }
                else if (c.enabled)
                {
                    result.Add(c);
                }
            }
            return result;
        }

        /// <summary>
        /// Lays out this control in its parent control, or in the screen when it has none.
        /// </summary>
        public void ProceedLayout()
        {
            Layout(get_parent());
        }

        public virtual void OnLayout()
        {
        }

        /// <summary>
        /// Size in design units (true) or pixels (false).
        /// </summary>
        public Vector2 get_size(bool design)
        {
            return design ? size : size * PixelScale;
        }

        public Vector2 GetSize(bool design)
        {
            return get_size(design);
        }

        public Vector2 get_position()
        {
            return position;
        }

        public Vector2 GetPosition()
        {
            return position;
        }

        /// <summary>
        /// The smallest size that holds every active child control with its borders, in design
        /// units or pixels.
        /// </summary>
        public Vector2 get_sufficient_size(bool includeBorders, bool design = true)
        {
            Vector2 result = Vector2.zero;
            foreach (Transform child in transform)
            {
                Control c = child.GetComponent<Control>();
                if (c == null || !child.gameObject.activeSelf)
                {
                    continue;
                }
                Vector2 inner = c.get_sufficient_size(false);
                for (int axis = 0; axis < 2; axis++)
                {
                    float need = c.BorderMin[axis] + c.BorderMax[axis] + (c.Anchor[axis] == anchor.BOTH_SIDE ? inner[axis] : c.DesignSize[axis]);
                    result[axis] = Mathf.Max(result[axis], need);
                }
            }
            if (includeBorders)
            {
                result += BorderMin + BorderMax;
            }
            return design ? result : result * PixelScale;
        }

        /// <summary>
        /// Rounds a design length to whole pixels.
        /// </summary>
        public float WholePixel(float value)
        {
            float scale = PixelScale;
            return Mathf.Round(value * scale) / scale;
        }

        /// <summary>
        /// Rounds a design length up to an even number of pixels.
        /// </summary>
        public float EvenSize(float value)
        {
            float scale = PixelScale;
            return Mathf.Ceil(value * scale / 2) * 2 / scale;
        }

        /// <summary>
        /// Whether a screen point (pixels, origin at the lower left) lies inside the last laid out
        /// rectangle.
        /// </summary>
        internal bool HitTest(Vector2 screenPos)
        {
            Vector2 half = size * PixelScale / 2;
            Vector2 local = screenPos - new Vector2(Screen.width, Screen.height) / 2 - position;
            return Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.y) <= half.y;
        }

        // Input, sent by MouseManager; positions are screen pixels from the lower left.

        public virtual bool IsScrollable()
        {
            return false;
        }

        public virtual void OnBegin(Vector2 pos)
        {
        }

        public virtual void OnMove(Vector2 pos, Vector2 deltaPos)
        {
        }

        public virtual void OnMove2(Vector2[] pos, Vector2[] deltaPos)
        {
        }

        public virtual void OnMoveRight(Vector2 pos, Vector2 deltaPos)
        {
        }

        public virtual void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
        {
        }

        public virtual void OnEnd()
        {
        }

        public virtual void OnClick(Vector2 pos)
        {
        }

        public virtual void OnWheel(float wheel)
        {
        }
    }
}
