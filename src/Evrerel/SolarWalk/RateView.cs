/*
 * A rating prompt with a row of star checkboxes and a submit button. All stars start checked.
 * Clicking a star checks every star up to and including it, submit reports the number of checked
 * stars to the AlertManager and then raises OnSubmit, and Close reports 0. OnLayout puts the stars
 * and the button side by side when there is room and stacks them otherwise.
 */
using System;
using Evrerel.Interface;
using UnityEngine;

namespace Evrerel.SolarWalk
{
    public class RateView : Control
    {
        private AlertManager alertManager;
        /// <summary>
        /// These capture the submit borders from the prefab before OnLayout overwrites them, so
        /// each layout starts from the original spacing.
        /// </summary>
        private Vector2 initialSubmitBorderMax;
        private Vector2 initialSubmitBorderMin;

        public CheckBox[] stars = new CheckBox[0];
        public Button submit;
        public SpriteText submitTitle;
        public Control starsBox;

        public Action OnSubmit;

        public RateView()
        {
        }

        public override void Awake()
        {
            base.Awake();
            initialSubmitBorderMax = submit.BorderMax;
            initialSubmitBorderMin = submit.BorderMin;
            // The %APP_NAME% placeholder in the localized text is replaced with the application's
            // product name.
            submitTitle.Text = Localization.Localize("RATE_INFO_PATTERN").Replace("%APP_NAME%", UnityEngine.Application.productName);
            // The AlertManager must be on a root object named PanelManager.
            alertManager = GameObject.Find("/PanelManager").GetComponent<AlertManager>();

            this.submit.OnButtonClick = (who) =>
            {
                int starCount = 0;
                foreach (CheckBox star in stars)
                {
                    if (null != star && star.GetOn()) starCount++;
                }
                alertManager.RateResultWithValue(starCount);

                if (null != OnSubmit)
                {
                    OnSubmit();
                }
            };
        }

        // Use this for initialization
        void Start()
        {
            foreach (CheckBox star in stars)
            {
                // Every star starts checked, so the default rating is the full count.
                star.SetOn(true);
                star.OnButtonClick = this.ChangeStarsState;
            }
        }

        private void ChangeStarsState(Button who)
        {
            bool thisFound = false;
            foreach (CheckBox star in stars)
            {
                // The check happens before the comparison, so the clicked star stays on and only
                // the stars after it turn off. For example, clicking the third of five leaves
                // three checked.
                star.SetOn(thisFound ? false : true);
                thisFound |= star == who;
            }
        }

        public void Close()
        {
            if(null != alertManager)
            {
                alertManager.RateResultWithValue(0);
            }
        }


        public override void OnLayout()
        {
            // The button is made as wide as its title text, rounded by WholePixel and EvenSize,
            // plus the title's own borders.
            float submitTitleWidth = this.EvenSize(this.WholePixel(this.submitTitle.GetTextWidth(this.submitTitle.Text)));
            this.submit.DesignSize.x = submitTitleWidth + this.submitTitle.BorderMax.x + this.submitTitle.BorderMin.x;
            float minHorizontalWidth = starsBox.DesignSize.x + this.submit.DesignSize.x + initialSubmitBorderMin.x;
            // For example, with width 500, stars 200, button 150 and an initial gap of 10, the
            // minimum is 360. The 140 pixels of slack give an offset of 70, so the stars start at
            // 70 and the button starts at 280.
            if (this.size.x > minHorizontalWidth)
            {
                float offset = WholePixel((this.size.x - minHorizontalWidth) / 2.0f);
                starsBox.BorderMin.x = offset;
                starsBox.BorderMax.y = 0;
                this.submit.BorderMin.x = starsBox.DesignSize.x + starsBox.BorderMin.x + initialSubmitBorderMin.x;
                this.submit.BorderMax.y = this.initialSubmitBorderMax.y;
            } 
            else
            {
                // In the stacked case both controls are centred horizontally. The stars move up by
                // half the combined height, and the button sits its own height from the bottom
                // edge.
                float height = starsBox.DesignSize.y + submit.DesignSize.y;
                starsBox.BorderMin.x = WholePixel((this.size.x - starsBox.DesignSize.x) / 2.0f);
                starsBox.BorderMax.y = -WholePixel(height / 2.0f);

                submit.BorderMin.x = WholePixel((this.size.x - submit.DesignSize.x) / 2.0f);
                submit.BorderMax.y = submit.DesignSize.y;
            }
        }
    }

}
