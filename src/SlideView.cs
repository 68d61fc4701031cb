/*
 * A one-item pager that shows a single Control and moves it along one axis, x when Dimension is 0
 * and y when it is 1. Touch callbacks move scrollPosition: OnMove in DRAG state, OnSlide in SWIPE
 * state. OnEnd picks a neighbouring slide or a snap back and enters SLIDE state. Each OnLayout
 * advances that animation and shifts the item's borders by -scrollPosition; when the animation
 * ends, currentSlide switches, UpdateItem rebinds the item and OnSlideOpen fires. Subclasses
 * supply ItemCount and UpdateItem, which must create or refill item.
 */
using System;
using Evrerel.Interface;
using Evrerel.MathLib;
using UnityEngine;
using Str = Localization;

public class SlideView: Control
{
	protected Control item;
	protected Control nextItem;
	public int Dimension;
	protected int currentSlide;
	public Action<int> OnSlideOpen;

	/// <summary>
	/// Slide the running animation will settle on; it becomes currentSlide when the animation ends.
	/// </summary>
	protected int targetSlide;
	protected state currentState = state.NORMAL;
	protected float slideAnimation = 0.0f;
	/// <summary>
	/// slideAnimation runs from 0 to this value, and the ratio of the two is the share of
	/// distanceToSlide covered so far.
	/// </summary>
	protected float slideAnimationTarget = 0.3f;
	protected float distanceToSlide;

	public int CurrentSlide {
		get { return currentSlide; }
		// Jumps straight to a slide with no animation and does not raise OnSlideOpen.
		set {
            if (currentSlide != value)
            {
                currentSlide = value;
                targetSlide = currentSlide;
                UpdateItem(currentSlide);
                StopSlideAnimation();
            }
		}
	}

    public ClippingPanel clippingPanel;

	protected float scrollPosition = 0;
	protected float slideStartPosition;

	public override void OnClick(Vector2 pos)
	{

	}

	public override void OnEnd()
	{
		StartSlideAnimation();
	}

	public override void OnMove(Vector2 pos, Vector2 deltaPos)
	{
		StopSlideAnimation();
		currentState = state.DRAG;
		float delta = deltaPos[Dimension] / PixelScale;
		// Past the first or last slide the finger moves the content at half speed, which gives a
		// rubber-band feel at the edges.
		if (((scrollPosition < 0 && currentSlide == 0) || (scrollPosition > 0 && currentSlide == ItemCount - 1)))
		{
			delta *= 0.5f;
		}

		if (Dimension == 0)
		{
			delta *= -1;
		}
		scrollPosition += delta;
		// scrollPosition is kept within one item size either way. ItemSize is 0 while no item
		// exists, so the position then stays at 0.
		scrollPosition = Mathf.Clamp(scrollPosition, -ItemSize, ItemSize);
		slideStartPosition = scrollPosition;
	}

	public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
	{
		float delta = deltaPos[Dimension] / PixelScale;
		// Zero-length swipe events return early so they neither stop the animation nor switch to
		// SWIPE.
		if (delta == 0)
		{
			return;
		}

		StopSlideAnimation();
		currentState = state.SWIPE;

		if (((scrollPosition < 0 && currentSlide == 0) || (scrollPosition > 0 && currentSlide == ItemCount - 1)))
		{
			delta *= 0.5f;
		}

		if (Dimension == 0)
		{
			delta *= -1;
		}
		scrollPosition += delta;
		scrollPosition = Mathf.Clamp(scrollPosition, -ItemSize, ItemSize);
		slideStartPosition = scrollPosition;
	}

	public override void OnLayout()
	{
        // The clipping panel is created on first layout when none is assigned, and it stretches
        // over this control on both axes.
        if (clippingPanel == null)
        {
            var container = new GameObject("ClippingPanel");
            container.transform.parent = gameObject.transform;
            clippingPanel = container.AddComponent<ClippingPanel>();
            clippingPanel.Anchor = new []{ anchor.BOTH_SIDE, anchor.BOTH_SIDE };
        }
        
        gameObject.layer = LayerMask.NameToLayer(clippingPanel.layerName);
        
		// The slide animation advances here, once per layout pass, and not in Update.
		if (currentState == state.SLIDE)
		{
			PlaySlideAnimation();
		}
		if (this.item == null && ItemCount > 0)
		{
            UpdateItem(0);
		}

		if (this.item != null)
		{
			this.item.transform.parent = this.gameObject.transform;
            
		    Utils.SetLayerRecursively(this.item.gameObject, LayerMask.NameToLayer(clippingPanel.layerName));

            this.item.gameObject.SetActive(true);

            // The item shifts by -scrollPosition through its borders, rounded by WholePixel. With
            // Dimension 0 and scrollPosition 20, BorderMin.x is -20 and BorderMax.x is 20, which
            // moves the item 20 units toward negative x.
            if (Dimension == 1)
            {
                this.item.BorderMax[Dimension] = WholePixel(-scrollPosition);
                this.item.BorderMin[Dimension] = -WholePixel(-scrollPosition);
            }
            else
            {
                this.item.BorderMin[Dimension] = WholePixel(-scrollPosition);
                this.item.BorderMax[Dimension] = -WholePixel(-scrollPosition);
            }
        }
    }

	protected void StartSlideAnimation()
	{
		float target = 0f;

		// A drag must pass half an item to change slide, while a swipe in either direction is
		// enough. With ItemSize 300, a drag ending at -160 goes back one slide with target -300,
		// while a drag ending at -100 snaps back to 0.
		if ((scrollPosition < (-ItemSize / 2) && currentState == state.DRAG) ||
			 (scrollPosition < 0 && currentState == state.SWIPE))
		{
			if (currentSlide == 0)
			{
				target = 0;
				targetSlide = currentSlide;
			}
			else
			{
				target = -ItemSize;
				targetSlide = currentSlide - 1;
			}
		}
		else if ((scrollPosition > ItemSize / 2 && currentState == state.DRAG) ||
			 (scrollPosition > 0 && currentState == state.SWIPE))
		{
			// On the last slide the target stays 0 and targetSlide is not reassigned, so the
			// content slides back into place.
			if (currentSlide == ItemCount - 1)
			{
			}
			else
			{
				target = ItemSize;
				targetSlide = currentSlide + 1;
			}
		}
		else
		{
			target = 0;
			targetSlide = currentSlide;
		}

        distanceToSlide = target - scrollPosition;
		slideStartPosition = scrollPosition;
		slideAnimation = 0;
		currentState = state.SLIDE;

	}

    protected void PlaySlideAnimation()
    {
        // The third argument is inversely proportional to the remaining distance as a share of one
        // item, so a half-item snap gets twice the rate of a full-item slide.
        MathEx.go_to(ref slideAnimation, slideAnimationTarget, 0.5f * Time.deltaTime / Mathf.Abs(distanceToSlide / ItemSize));

        scrollPosition = slideStartPosition + distanceToSlide * slideAnimation / slideAnimationTarget;
        // Once the animation reaches its target, the slide change is committed and the scroll
        // resets to 0. UpdateItem has already rebound the item to the new slide, so it is drawn in
        // place with no jump.
        if (slideAnimation == slideAnimationTarget)
        {
            if (currentSlide < targetSlide)
            {
                currentSlide = targetSlide;
                UpdateItem(currentSlide);
                if (OnSlideOpen != null)
                {
                    OnSlideOpen(currentSlide);
                }
            }
            if (currentSlide > targetSlide)
            {
                currentSlide = targetSlide;
                UpdateItem(currentSlide);
                if (OnSlideOpen != null)
                {
                    OnSlideOpen(currentSlide);
                }
            }
            scrollPosition = 0;
            distanceToSlide = 0;
            currentState = state.NORMAL;
        }
    }

	protected void StopSlideAnimation()
	{
		distanceToSlide = 0;
		// Setting slideAnimation to its target marks the animation as finished; any remaining
		// scroll offset is kept as it is.
		slideAnimation = slideAnimationTarget;
		currentState = state.NORMAL;
	}

	/// <summary>
	/// Fires OnSlideOpen for slide 0 even when there are no items.
	/// </summary>
	public void Init()
	{
		currentSlide = 0;
		if (ItemCount > 0)
		{
            UpdateItem(0);
        }
        if (OnSlideOpen != null)
        {
            OnSlideOpen(currentSlide);
        }
	}

	public void Clean()
	{
		if (item != null)
		{
			UnityEngine.Object.Destroy(item.gameObject);
			item = null;
		}
	}

	public virtual void Update()
	{
	}

	protected enum state
	{
		NORMAL,
		DRAG,
		SWIPE,
		SLIDE
	}

	/// <summary>
	/// Size of the item along the paging axis. It is 0 while there is no item.
	/// </summary>
	protected float ItemSize
	{
		get { return this.item == null ? 0f : (this.Dimension == 1 ? this.item.size.y : this.item.size.x); }
	}

	protected virtual int ItemCount
	{
		get
		{
			return 0;
		}
	}

	protected virtual void UpdateItem(int index)
	{
	}
}
