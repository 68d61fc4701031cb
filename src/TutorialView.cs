/*
 * Panel that runs the paged tutorial: WillOpen builds slide data, wires callbacks, sizes the page
 * indicator and starts the slide view. Each opened slide is marked viewed, and once all have been
 * seen the Skip button turns into Close. Closing logs an analytics event, "Close" or "Skip" with
 * the current slide index. Every Control under the panel is given forcedScale tutorialPixelScale,
 * the shorter screen side divided by 320 and floored: 1080×1920 gives 3.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;

public class TutorialView : Panel
{

    [SerializeField]
    private Button skipButton;
    [SerializeField]
    private SpriteText skipButtonTitle;

    [SerializeField]
    private TutorialSlideView slideView;
    [SerializeField]
    private FadeClippingPanel clipPanel;

    [SerializeField]
    private PageIndicator pageIndicator;

	private List<Boolean> viewedSlides;

	private Boolean hasSeenAll = false;

    private float _appearanceProgress;

    float tutorialPixelScale = 2;

    public override void Awake()
    {
        base.Awake();
        tutorialPixelScale = Mathf.Floor(Mathf.Min(Screen.width, Screen.height) / 320f);
    }

	void Start()
	{
        forcedScale = tutorialPixelScale;
        var controls = GetComponentsInChildren<Control>();
        foreach (var control in controls)
        {
            // GetComponentsInChildren without an argument reaches only active controls, so
            // OnSlideOpened applies the scale again, inactive ones included.
            control.forcedScale = tutorialPixelScale;
        }
		Layout(null);
	}

	void FillSlideData()
	{
		List<TutorialSlideInfo> array = new List<TutorialSlideInfo>();
		viewedSlides = new List<Boolean>();

		// The loop makes 8 slides, not 9: when i is 4 it jumps to 5, so the tags and images use
		// numbers 1 to 4 and 6 to 9. viewedSlides gets one false entry for each slide.
		int count = 9;
		for (int i = 0; i < count; ++i)
		{
            if (i == 4)
            {
                i++;
            }

            TutorialSlideInfo info = new TutorialSlideInfo();
            info.mainTextStringTags = new string[] { String.Format("tutorial_slide_{0}_string_1", i+1) };
			info.titleStringTag = String.Format("tutorial_slide_{0}_title", i+1);
            info.imagePath = String.Format("Textures/Interface/Tutorial/tutorial_slide_{0}", i + 1);

			array.Add(info);
			viewedSlides.Add(false);
		}

		slideView.slideData = array.ToArray();        
	}

	Boolean HasSeenAll
	{
		get { return hasSeenAll; }
		set
		{
			// The button is relabelled only when the value changes.
			if (value != hasSeenAll)
			{
				hasSeenAll = value;
				UpdateButton();
			}
		}
	}

	void OnSlideOpened(Int32 index)
	{
		viewedSlides[index] = true;

        pageIndicator.curPage = index;

        // This local shadows the field; the result is stored through the property so that
        // UpdateButton runs.
        Boolean hasSeenAll = true;
		for (int i = 0; i < viewedSlides.Count; ++i)
		{
			if (!viewedSlides[i])
			{
				hasSeenAll = false;
			}
		}
		HasSeenAll = hasSeenAll;

        var controls = GetComponentsInChildren<Control>(true);
        foreach(var control in controls)
        {
            control.forcedScale = tutorialPixelScale;
        }
    }

	void OnSkipButton(Button who)
	{
        Audio.PlayClick();
        CloseTutorial();
    }

    private void CloseTutorial()
    {
        if (HasSeenAll)
        {
            Evrerel.Analytics.LogEvent("Tutorial", "Close", false);
        }
        else
        {
            // The skip event also records which slide the user was on.
            Evrerel.Analytics.LogEvent("Tutorial", "Skip", slideView.CurrentSlide.ToString(), false);
        }
        Close();
    }

	void UpdateButton()
	{
        if (this.skipButtonTitle != null)
        {
            if (HasSeenAll)
            {
                this.skipButtonTitle.Text = Localization.Localize("close");
            }
            else
            {
                this.skipButtonTitle.Text = Localization.Localize("Skip");
            }
            // After a label change the title is re-measured to an even width and the button is
            // resized to fit its content.
            this.skipButtonTitle.DesignSize.x = EvenSize(this.skipButtonTitle.GetTextWidth(this.skipButtonTitle.Text));
        }

        if (this.skipButton != null)
        {
            this.skipButton.DesignSize = this.skipButton.get_sufficient_size(false, true);
        }


    }

    public override void OnLayout()
    {
        if (clipPanel != null)
        {
            // Each side fade is half the space outside the slide, at most one slide wide, and the
            // clip area is at most three slides wide. With width 1000 and slide 400, each fade is
            // 300 and the clip width is 1000.
            float slideBorder = Mathf.Min((size.x - slideView.size.x) / 2, slideView.size.x);
            clipPanel.leftFade = slideBorder;
            clipPanel.rightFade = slideBorder;
			clipPanel.DesignSize.x = Mathf.Min(size.x, 3f * slideView.size.x);            
        }

        if (pageIndicator != null)
        {
            var screenSize = size;
            // In landscape the dots sit on the bottom edge. In portrait they are raised by the
            // skip button's height less half their own height, which puts them level with the
            // button.
            if (screenSize.x > screenSize.y)
            {
                pageIndicator.BorderMin.y = 0;
            }
            else if (skipButton != null)
            {
                pageIndicator.BorderMin.y = skipButton.size.y - pageIndicator.DesignSize.y / 2;
            }
        }
    }

	public override void WillOpen()
	{
		base.WillOpen();
        this.skipButtonTitle.Text = Localization.Localize("Skip");
        this.skipButton.OnButtonClick = OnSkipButton;
		// Callbacks are wired before FillSlideData and Init, so Init's OnSlideOpen call marks
		// slide 0 as viewed. The indicator count must also be set before then, because
		// OnSlideOpened indexes viewedSlides.
		this.slideView.OnSlideOpen = OnSlideOpened;
		FillSlideData();
		this.pageIndicator.pageCount = viewedSlides.Count;
		this.slideView.Init();
		UpdateButton();

        var controls = GetComponentsInChildren<Control>();
        foreach (var control in controls)
        {
            control.forcedScale = tutorialPixelScale;
        }
    }

	public override void DidOpen()
	{
		base.DidOpen();
	}

	public override void DidClose()
	{
        this.skipButton.OnButtonClick = null;
        this.slideView.OnSlideOpen = null;
		// A count of 0 destroys the inactive dots, and Clean destroys the slide object, so the
		// next WillOpen rebuilds both.
		this.pageIndicator.pageCount = 0;
        this.slideView.Clean();
		base.DidClose();
	}

	public override void OnBackButtonPressed()
	{
        CloseTutorial();
    }

    public override bool NeedRedraw(float animationState)
	{
		return true;
	}

    public override void UpdateAppearanceProgress(float animationState)
    {

        // oldState is always 0 here, so the panel lays itself out against its parent's Control on
        // every call where alpha is not zero.
        float oldState = 0;
        this.alpha = animationState;
        _appearanceProgress = animationState;

        if (oldState == 0 && this.alpha != 0)
            Layout(this.transform.parent.GetComponent<Control>());

    }
}
