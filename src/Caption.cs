/*
 * A screen-space text label positioned from the screen's minimum corner; its layout does nothing
 * while it stays fully transparent, and its hit test responds only while it is fully opaque.
 */
using UnityEngine;
using System;
using Evrerel.Interface;
using Evrerel.MathLib;
using Evrerel.Sky;

public class Caption : SpriteText
{
	/// <summary>
	/// Lets Layout copy captionMaterial into TextMaterial only once.
	/// </summary>
	private bool captionMaterialSet = false;
	public Material captionMaterial;
	public Vector3 center;
	public SkyObject captionedObject = null;
	
	public float screenPosAlphaMultiplier = 0f;
	
	public Vector2 halfArea;
	
	public Vector2 HalfCaptionArea 
	{
		get
		{
			// 60% of the design size in each axis, so a 100x20 design gives 60x12.
			return DesignSize * 0.6f;
		}
	}
		
	public float dstAlpha;
	public float Alpha
	{
		get
		{
			return dstAlpha;
		}
		set
		{
			// Sets both the inherited alpha and dstAlpha, so the getter keeps reporting the last
			// assigned value even if alpha is changed elsewhere.
			alpha = value;
			dstAlpha = value;
		}
	}
	
	public override void Awake()
	{
		base.Awake();
		Anchor[0] = Evrerel.Interface.Control.anchor.MIN_SIDE;
		Anchor[1] = Evrerel.Interface.Control.anchor.MIN_SIDE;
	}
	
	public override void Layout(Evrerel.Interface.Control parent)
	{
		if (!captionMaterialSet && captionMaterial != null)
		{
			TextMaterial = captionMaterial;
			captionMaterialSet = true;
		}
		
		float alpha  = this.alpha;
	    // Skips layout while the caption was and still is invisible; a nonzero alpha resumes it.
	    if ((this.finalAlpha == 0) && (alpha == 0))
	    {
	      return;
	    }
		this.finalAlpha = alpha;

		int parentScaleType = 1;
		Vector2 parentSize = new Vector2(Screen.width, Screen.height);
		Vector2 parentPosition = Vector2.zero;

		// Clamped to 0 or 1.
		this.finalScaleType = Math.Min(1, Math.Max(0, (int)this.relativeScale + parentScaleType));
		this.size = DesignSize * PixelScale;
		// Coordinates are relative to the screen centre: the caption's centre sits half its size
		// plus the scaled border away from the minimum corner.
		Vector2 offsets = -parentSize/2 + size/2 + BorderMin * PixelScale;
		this.position = parentPosition + offsets;
		Vector3 newLocalPosition = new Vector3(position.x, position.y, transform.localPosition.z);
		// The transform is written only when the position changes, and its z is kept.
		if (local_position != newLocalPosition)
		{
			local_position = newLocalPosition;
			transform.localPosition = newLocalPosition;
		}
		
		OnLayout();		
	}	
	
	public bool Contains(Vector2 pos)
	{
		if (Alpha != 1)
			return false;
		
		float border = PixelScale * 5;
	
		float dx = size.x;
		float dy = size.y - 0.0f;
		
		// The hit rectangle is centred on position and padded by 5 scaled pixels on each side.
		Rect rect = new Rect(position.x - dx/2 - border, position.y - dy/2 - border, dx + border * 2, dy + border * 2);
		
		if (rect.Contains(pos))
		{
			Debug.Log("Caption " + Text + " hit");
			return true;
		}
		else
			return false;
	}	
}
