/*
 * Animates a caption change on a button: the old text fades out, the new text is swapped in while
 * invisible, the width eases toward the size the new text needs, and then the caption fades back
 * in. Update does all the work each frame, using state set through CaptionText, WidthLimit and
 * SetAlpha. Button and caption alpha move toward their targets at interfaceAnimationSpeed per
 * second. Once the caption is fully shown, a one-shot pulse on BlinkBackground fires after
 * blinkTimePause seconds, and a scrolling offset written to the caption material moves the text.
 * UpdateCaptionText and RecalculateWidth size the caption, capped by the width limit, and compute
 * the button's target width.
 */
using UnityEngine;
using Evrerel.MathLib;
using Evrerel.SolarWalk;
using Evrerel.Sky;

namespace Evrerel.Interface
{
    public class DynamicButton : Button
    {
        public SpriteText Caption;
        public Sprite9 BlinkBackground;
        /// <summary>
        /// Scroll position of the marquee. It wraps within marqueeStep and resets to 0 while the
        /// caption is hidden or empty.
        /// </summary>
        float currentCenter;
        bool captionMaterialSet;
        float targetAlphaCaption = 1.0f;
        float targetAlpha;
        float targetWidth;
        /// <summary>
        /// Caption width multiplied by PixelScale. It is fed to the material as _Length, and a
        /// value of 0 stops the scrolling.
        /// </summary>
        float captionLength;
        /// <summary>
        /// Pulse phase. Blink sets it to maxBlinkTime, and it decays at 2 per second, which drives
        /// BlinkBackground.alpha.
        /// </summary>
        float blinkTime;
        /// <summary>
        /// Countdown before the automatic blink. Blink fires in the frame this timer crosses zero.
        /// </summary>
        float blinkTimer;
        string captionString;
        public float interfaceAnimationSpeed = 1;
        float _widthLimit;

        /// <summary>
        /// Set when WidthLimit changes, to force the caption to be re-measured without waiting for
        /// a fade.
        /// </summary>
        bool _widthLimitUpdated;
        /// <summary>
        /// True while the blink countdown is armed for the current fully visible state.
        /// </summary>
        bool captionReady;

        const float maxBlinkTime = 1.0f;
        const float growBlinkTime = 0.5f;
        float blinkTimePause = 1.0f;

        public bool blinkEnabled = true;

        void Start()
        {
        }

        void Update()
        {
            // While the button is invisible, or after the width limit changes, the text and width
            // are applied at once with no width animation.
            if(alpha == 0 || _widthLimitUpdated)
            {
                if (!string.IsNullOrEmpty(captionString))
                {
                    UpdateCaptionText();
                    DesignSize.x = targetWidth;
                    _widthLimitUpdated = false;
                }
            }

            // A pending text change waits for the caption to fade to 0 (CaptionText sets its
            // target to 0) before the text is swapped.
            if (Caption.Text != captionString)
            {
                if(Caption.alpha == 0)
                {
                    UpdateCaptionText();
                }
            }
            else if(MathEx.go_to(ref DesignSize.x, targetWidth, 10 * Mathf.Max(Mathf.Abs(targetWidth - DesignSize.x), 5) * Time.deltaTime))
            {
                // The width moves toward targetWidth at ten times the remaining gap per second,
                // and at least 50 per second. For example, a gap of 100 moves at 1000 per second.
                // The caption fades back in only once go_to reports that the width has arrived.
                targetAlphaCaption = 1;
            }

            // The result is kept because the blink below needs the caption fade to be finished.
            var goToDone = MathEx.go_to(ref Caption.alpha, targetAlphaCaption, Time.deltaTime * interfaceAnimationSpeed);
            MathEx.go_to(ref alpha, targetAlpha, Time.deltaTime * interfaceAnimationSpeed);

            if (!captionMaterialSet)
            {
                // The caption material is loaded in the first Update, with _Width set to 20 times
                // PixelScale.
                Caption.TextMaterial = Resources.Load("Materials/TextExperiment") as Material;
                Caption.TextMaterial.SetFloat("_Width", 20 * Caption.PixelScale);
                captionMaterialSet = true;
            }

            // The blink logic runs only when the caption fade is finished, the caption target is
            // 1, the button alpha is exactly 1, and a background exists.
            if(goToDone && targetAlphaCaption == 1 && alpha == 1 && BlinkBackground != null)
            {
                if(!captionReady)
                {
                    // Arms the delay once for each time the caption becomes fully visible.
                    blinkTimer = blinkTimePause;
                    captionReady = true;
                }

                // Fires only in the frame the timer crosses zero. The timer then keeps going
                // negative, so the blink does not repeat until captionReady is reset.
                if(blinkTimer > 0 && blinkTimer <= Time.deltaTime)
                {
                    Blink();
                }
                blinkTimer -= Time.deltaTime;

                // While blinkTime is still decaying, the alpha ramps up and then down.
                if(!MathEx.go_to(ref blinkTime, 0, Time.deltaTime * 2))
                {
                    // From 1 down to 0.5 the alpha rises as (1 - t) / 0.5, so t = 0.75 gives 0.5.
                    // From 0.5 down to 0 it falls as t / 0.5.
                    if(blinkTime > growBlinkTime)
                    {
                        BlinkBackground.alpha = (1 - blinkTime)/growBlinkTime;
                    }
                    else
                    {
                        BlinkBackground.alpha = blinkTime/growBlinkTime;
                    }
                } 

            }
            else
            {
                // Any drop from full visibility re-arms the delay for the next time the caption is
                // fully shown.
                captionReady = false;
            }

            // The text scrolls a quarter of the larger screen dimension per second and wraps every
            // full dimension. For example, at 2048 pixels it moves 512 per second and wraps every
            // 4 seconds.
            float marqueeSpeed = Mathf.Max(Screen.width, Screen.height) / 4;
            float marqueeStep = Mathf.Max(Screen.width, Screen.height);
            if (captionLength != 0 && Caption.alpha != 0)
            {
                currentCenter += Time.deltaTime * marqueeSpeed;
                currentCenter = MathEx.CircleRemainder(currentCenter, marqueeStep);
                // The offset is recentred by half the difference between the wrap length and the
                // caption length.
                Caption.TextMaterial.SetFloat("_Center", currentCenter - (marqueeStep - captionLength) / 2);
            }
            else
            {
                currentCenter = 0;
            }
        }

        public void SetAlpha(float alphaValue, bool immediately = false)
        {
            // Without immediately, alpha fades toward the target in Update.
            targetAlpha = alphaValue;
            if(immediately)
            {
                alpha = alphaValue;
            }
        }

        public string CaptionText
        {
            set
            {
                // Setting the same string does nothing. A new string starts the fade-out, and
                // Update swaps the text in at alpha 0.
                if (captionString != value)
                {
                    captionString = value;
                    targetAlphaCaption = 0.0f;
                }
            }
        }

        public float WidthLimit
        {
            set
            {
                // Only a changed value triggers a re-measure.
                if (_widthLimit != value)
                {
                    _widthLimit = value;
                    _widthLimitUpdated = true;
                }
            }
        }
        
        public void Blink()
        {
            // Restarts the pulse from its full length. While blinkEnabled is false, nothing
            // happens.
            if (blinkEnabled)
            {
                blinkTime = maxBlinkTime;
            }
        }

        public void UpdateColorTags(string textColorTag, string normalColorTag, string pressedColorTag)
        {
            normal.GetComponent<Colored>().colorTag = normalColorTag;
            pressed.GetComponent<Colored>().colorTag = pressedColorTag;

            Caption.colorTag = textColorTag;
        }

        void RecalculateWidth()
        {
            // The measured text width is passed through WholePixel and then EvenSize.
            var drawableTextWidth = this.Caption.GetTextWidth(this.Caption.Text);
            var whole = WholePixel(drawableTextWidth);
            var even = EvenSize(whole);
            // Capped by _widthLimit. If WidthLimit was never set, the limit is 0, and so is the
            // caption width.
            this.Caption.DesignSize.x = Mathf.Min(even, _widthLimit);

            // The button's width target is the size it needs around the resized caption.
            targetWidth = this.get_sufficient_size(false, true).x;
        }

        void UpdateCaptionText()
        {
            Caption.Text = captionString;
            
            RecalculateWidth();
            // Kept for the marquee and for the material's _Length.
            captionLength = Caption.DesignSize.x * Caption.PixelScale;
            
            Caption.TextMaterial.SetFloat("_Length", captionLength);
            
            UIUtils.ColorizeRecursively(transform, Styles.Instance.ColorByKey);
        }

        public float TargetAlpha
        {
            get
            {
                return targetAlpha;
            }
        }
    }
}
