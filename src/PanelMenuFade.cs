/*
 * Sets edge fades and arrow buttons for a scroll view each frame, based on how far it has
 * scrolled. The start side turns on once content is scrolled more than begLimit past the start.
 * The end side stays on while more than endLimit of content lies beyond the view. Both values ease
 * toward their targets. Fades apply to top and bottom when Dimension is 1 and to left and right
 * when it is 0. Arrow clicks scroll to either end.
 */
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Sky;
using Evrerel;
using Evrerel.MathLib;

public class PanelMenuFade : MonoBehaviour
{
	public FadeClippingPanel clippingPanel;
	public ScrollView scrollView;
	public float MAX_BORDER_VALUE = 50f;
	public float animationSpeed = 10f;

	//─── ARROWS
	public float begTarget, endTarget;
	public float begValue, endValue;
	public float begLimit = 26f;
	public float endLimit = 26f;
	public float displacement;
	public SpriteBase arrowLeft;
	public SpriteBase arrowRight;
	public SpriteBase arrowTop;
	public SpriteBase arrowBottom;
	public Button btnLeft, btnRight, btnTop, btnBottom;

	void Start()
	{
		btnLeft.OnButtonClick += OnArrowClick;
		btnRight.OnButtonClick += OnArrowClick;
		btnTop.OnButtonClick += OnArrowClick;
		btnBottom.OnButtonClick += OnArrowClick;
	}

	void Update()
	{
		displacement = scrollView.Displacement;
		// With begLimit 26, a displacement of -30 gives -4, so the target is 1; -20 gives 6, so
		// the target is 0.
		if (displacement + begLimit < 0)
		{
			begTarget = 1;
		}
		else
		{
			begTarget = 0;
		}

		// With content 500, size 300 and displacement -150, 50 exceeds 26, so the target is 1; at
		// -190 it is 10, so the target is 0.
		if (scrollView.ContentSize + displacement - scrollView.Size > endLimit)
		{
			endTarget = 1;
		}
		else
		{
			endTarget = 0;
		}

		// Moves each value toward its target with MathEx.go_to, using a step scaled by frame time
		// and animationSpeed.
		MathEx.go_to(ref begValue, begTarget, Time.deltaTime * animationSpeed);
		MathEx.go_to(ref endValue, endTarget, Time.deltaTime * animationSpeed);

		clippingPanel.topFade = scrollView.Dimension == 1 ? MAX_BORDER_VALUE * begValue : 0;
		clippingPanel.bottomFade = scrollView.Dimension == 1 ? MAX_BORDER_VALUE * endValue : 0;
		clippingPanel.leftFade = scrollView.Dimension == 0 ? MAX_BORDER_VALUE * begValue : 0;
		clippingPanel.rightFade = scrollView.Dimension == 0 ? MAX_BORDER_VALUE * endValue : 0;

		if (arrowLeft != null)
			arrowLeft.color.a = begValue;
		if (arrowRight != null)
			arrowRight.color.a = endValue;
		if (arrowTop != null)
			arrowTop.color.a = begValue;
		if (arrowBottom != null)
			arrowBottom.color.a = endValue;

		// Buttons follow the targets, not the eased values, so they switch at once while the
		// arrows fade.
		btnLeft.SetActive(begTarget == 1);
		btnRight.SetActive(endTarget == 1);
		btnTop.SetActive(begTarget == 1);
		btnBottom.SetActive(endTarget == 1);
	}

	void OnArrowClick(Button who)
	{
		UnityEngine.Debug.Log("Arrow " + who.name + " pressed");
		// Left and top scroll to position 0; right and bottom scroll to ContentSize.
		scrollView.ScrollToPos(who == btnLeft || who == btnTop ? 0 : scrollView.ContentSize, true);
	}
}
