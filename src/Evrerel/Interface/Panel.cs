using UnityEngine;
using Evrerel.SolarWalk;

namespace Evrerel.Interface
{
    /// <summary>
    /// A screen that opens and closes with an appearance animation: Open calls WillOpen, then
    /// UpdateAppearanceProgress from 0 to 1 over animationTime, then DidOpen; Close runs the same
    /// backwards with WillClose and DidClose and then hides the panel.
    /// </summary>
    public class Panel : Control
    {
        enum State
        {
            Closed,
            Opening,
            Opened,
            Closing
        }

        public float animationTime = 0.3f;

        State state = State.Closed;
        float progress;
        float drawnProgress = -1;

        public bool IsOpened
        {
            get { return state == State.Opening || state == State.Opened; }
        }

        public virtual PanelAnchorType PanelAnchorX
        {
            get { return PanelAnchorType.Custom; }
        }

        public void Open()
        {
            if (IsOpened)
            {
                return;
            }
            gameObject.SetActive(true);
            state = State.Opening;
            PanelManager.Opened(this);
            WillOpen();
        }

        public void Close()
        {
            if (!IsOpened)
            {
                return;
            }
            state = State.Closing;
            WillClose();
        }

        public virtual void WillOpen()
        {
        }

        public virtual void DidOpen()
        {
        }

        public virtual void WillClose()
        {
        }

        public virtual void DidClose()
        {
        }

        /// <summary>
        /// The back key closes the panel.
        /// </summary>
        public virtual void OnBackButtonPressed()
        {
            Close();
        }

        /// <summary>
        /// Whether UpdateAppearanceProgress is to be called for this state of the animation.
        /// </summary>
        public virtual bool NeedRedraw(float animationState)
        {
            return animationState != drawnProgress;
        }

        /// <summary>
        /// Shows the panel at this point of its appearance (0 hidden, 1 open): it fades in.
        /// </summary>
        public virtual void UpdateAppearanceProgress(float animationState)
        {
            alpha = animationState;
        }

        public override void Layout(Control parent)
        {
            if (PanelAnchorX == PanelAnchorType.Full)
            {
                Anchor[0] = anchor.BOTH_SIDE;
                BorderMin.x = 0;
                BorderMax.x = 0;
            }
            base.Layout(parent);
        }

        public virtual void Update()
        {
            if (state == State.Opening)
            {
                progress = animationTime > 0 ? Mathf.Min(1, progress + Time.deltaTime / animationTime) : 1;
            }
            else if (state == State.Closing)
            {
                progress = animationTime > 0 ? Mathf.Max(0, progress - Time.deltaTime / animationTime) : 0;
            }
            if (state != State.Closed && NeedRedraw(progress))
            {
                drawnProgress = progress;
                UpdateAppearanceProgress(progress);
            }
            if (state == State.Opening && progress == 1)
            {
                state = State.Opened;
                DidOpen();
            }
            else if (state == State.Closing && progress == 0)
            {
                state = State.Closed;
                PanelManager.Closed(this);
                DidClose();
                gameObject.SetActive(false);
            }
        }
    }
}
