using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Evrerel.Interface;
using Evrerel.MathLib;

/// <summary>
/// Scrolling dock that lays items out along one axis, making them larger near the selection and
/// fading them near the borders.
/// </summary>
public class Dock : Control
{
	// set this flag to lay the dock not in a single column but one line of many
	// this affects the Anchor applied to items
	public bool centering = false;
	
	// delegate type lets creating a dock of various items
	public delegate DockItem CreateItemDelegate (int index);
	/// <summary>
	/// Called once for each missing index during layout; a null result leaves that slot empty.
	/// </summary>
	public CreateItemDelegate CreateItem;
	
	public delegate void SelectionWillChangeDelegate (int index);
	public SelectionWillChangeDelegate SelectionWillChange;
	
	// direction is X = 0 / Y = 1
	// (Z direction is not supported yet)
	public int direction = 0;
	const int Wide = 1;	
	
	public int itemCount = 10;
	public float appearance = 1.0f; // linearly affects the slope of the dock plane {0=flatwise .. 1=perpendicular to eye}, 2=twice as much as perpendicular..
	public float itemSize = 50.0f;	
	public float minInset = 50.0f; 	// min distance from m_min to first item
	public float maxInset = 50.0f;	// min distance from m_max to last item - could be useful to make enough insets for scrolling
	public float minFade = 50.0f;  	// fading affects items approaching m_min border
	public float maxFade = 100.0f; 	// fading affects items approaching m_max border
	public float increase = 2.0f; 	// increases the size of selected item and its neighbours
	public float selection = 0.0f;	// index < 0 means not selected, otherwise this is the focused item which will have most light
	public float minSelection = 0.0f;	// lower bound for the selection
	
	public float zStep = 0;
	public float minLight = 0.3f, maxLight = 1.0f;
	
	public Control.anchor xItemAnchor;
	
	Dictionary <int, DockItem> items = new Dictionary <int, DockItem> ();
	
	// suggests to use Increase(i) - Increase(j) if indexes are +-1
	public float Increase (int index)
	{
		// With Wide at 1 and increase at 2, the selected item is twice the base size, a neighbour
		// one step away is normal size, and nothing is ever smaller than 1.
		float increaseStep = (increase - 1) / Wide;
		return Mathf.Max (1.0f, increase - Mathf.Abs (index - selection) * increaseStep);
	}	
	
	// padding is padding in design coordinates
	// may throw exception if DockItem is missed
	// this is called during renderer.CalculateMatrix = when it's ok to recalculate borders
	public override void OnLayout ()
	{
		Vector2 containerSize = size;

		// these are coordinates in one direction only, but with itemWidth
		float[] locations = new float[itemCount];
		float[] pixelLocations = new float[itemCount];
		float[] lightFade = new float[itemCount];
		
		// compute increased sizes, locations and factors
		// the factors are positive values, >= 1.0
		// the sum of locations is length of the dock plane
		// pixelLocations include pixelSize in itemSize's, locations depend only on appearance.

		float angle = appearance * 1.5707963268f;
		float cos = Mathf.Cos (angle);
		float sin = Mathf.Sin (angle);
		
		// const lat is lattitude. or angle. in radians. whichever to call. Makes the whole dock semi-perpendicular to eye.
		const float lat = 0.3f;
		float invCos = 1.0f / lat;
		float cos2 = itemSize * (sin - 1.0f);
		
		float x = 0;
		
		for (int i=0; i!=itemCount; i++)
		{
			// With appearance at 1, cos is about 0, so factor is about 1/0.3 and every item keeps
			// its plain increased width.
			float factor = invCos + (i + 1) * cos;
			lightFade [i] = 1.0f / (lat * factor);
			
			// in CSS we'd say that scale = factor and width = itemSize * factor
			// so we measure item width in linear proportion, not according to its scale!
			// that's why appearance determines item widths instead of apsect ratio
			
			float increasedWidth = Increase (i) * itemSize;
			locations [i] = increasedWidth / (lat * factor); 
			
			// those are pixel locations, whereas d[] dont depend on pixelSize so no need to take it into account.
			// the second summand decreases proportional to the rotation angle so that 0 lies on lat = 0..90 degrees plane.
			pixelLocations [i] = (x * sin * invCos) / factor + cos2;
			
			x += increasedWidth;
		}
		
		// minInset = distance from m_min to first item
		float minI = minInset;
		
		// maxInset = offset of the set of //all// items
		float maxI = this.maxInset;
		
		if (!centering) {
			
			// Outside centering mode, the end inset is adjusted so the free space divides evenly
			// into whole items; the remainder is pulled into the range from minus half an item to
			// plus half an item.
			float diff = (float)Evrerel.MathLib.MathEx.Remainder (containerSize [direction] - minInset - maxInset - x, itemSize);
			if (diff > itemSize / 2) diff -= itemSize;
			maxI += diff;
		}

		float spareSpace = containerSize [direction] - minInset - maxI - x;
		if (spareSpace >= 0) {
			
			// also, when centering is on, align set of items in the center of the area
			if (centering) {
				minI += spareSpace / 2;
			}
		} else { // if the dock doesnt fit in the area
			// shift it so that return the last item fits whole
			if (itemCount > 0) {
				
				// When the dock overflows, it is shifted so the edge of the selected item,
				// interpolated for a fractional selection, ends at the far inset.
				int index = (int)Mathf.Floor (Mathf.Clamp (selection, 0, itemCount - 1));
				
				float rightEdge = pixelLocations [index] + locations [index];
				
				if (selection > 0 && selection < itemCount - 1) {
					
					float d = selection - index;
					rightEdge = (1.0f - d) * rightEdge + d * (pixelLocations [index + 1] + locations [index + 1]);
				}
				
				if (minI + rightEdge > containerSize [direction] - maxI) {
					minI -= minI + rightEdge - containerSize [direction] + maxI;
				}
			}
		}
		
		// prepare the set of items for dock
		for (int i = 0; i != itemCount; i++) {
			
			if (!items.ContainsKey (i)) {
				
				items [i] = CreateItem (i);
				if(items [i] != null)
				{
					items[i].transform.parent = gameObject.transform;
					items[i].transform.localPosition = Vector3.zero;
				}
			}
			if (items [i] != null)
			{
				items [i].Anchor = new anchor[]{ xItemAnchor, anchor.MIN_SIDE };
				items [i].DesignSize = locations [i] * Vector2.one;
	
				float p = minI + pixelLocations [i]; 
				
				items [i].BorderMin [direction] = p;
				items [i].BorderMin [1 - direction] = 0;
				
				// The coefficient is positive only when the item crosses past an inset; alpha
				// falls from 1 to 0 as it moves one full fade distance beyond it.
				float shadowCoef = Mathf.Max ((minInset - p) / minFade, (p + locations [i] - containerSize [direction] + maxI) / maxFade);		
				items [i].alpha = shadowCoef > 0 ? Mathf.Clamp01 ((1.0f - shadowCoef) / (shadowCoef + 1)) : 1;
				
				float lightFactor = Mathf.Min (maxLight, 1 + (minLight - 1) * Mathf.Clamp01 (Mathf.Abs (i - selection))) * lightFade [i];
				items [i].lightColorComponent = lightFactor;
				items [i].selected = (lightFactor - minLight) / (1.0f - minLight);
				
				// Fully faded items are deactivated rather than drawn.
				items [i].gameObject.SetActive (items [i].alpha > 0);
			}
		}
		
		if (zStep > 0) {
			for (int i = 1; i < itemCount; i++) {
				if (items [i - 1] == null || items [i] == null) continue;
				// Items are stacked in depth one after another, so each item's z depends on the
				// one before it.
				float newZ = items [i - 1].transform.localPosition.z + zStep * cos;
				items [i].transform.localPosition = new Vector3 (items [i].transform.localPosition.x, items [i].transform.localPosition.y, newZ);
			}
		}		
	}

	public override bool IsScrollable ()
	{
		return true;
	}

	const float scrollFriction = 10;

	public override void OnMove (Vector2 pos, Vector2 deltaPos)
	{
		OnSlide (pos, deltaPos, Time.deltaTime);
	}

	public override void OnSlide (Vector2 pos, Vector2 deltaPos, float deltaTime)
	{					
		// Converts the drag into item units, for example 100 pixels with an itemSize of 50 at
		// scale 1 moves by 2 items.
		float distance = deltaPos [direction] / (itemSize * PixelScale);

		selection = Mathf.Clamp (selection + distance, minSelection, itemCount - 1);

		if (distance != 0 && deltaTime != 0) {
			SetTargetSelection (Mathf.Clamp (TargetSelection (distance / deltaTime), minSelection, itemCount - 1));
		} else if (targetSelection < minSelection) {
			SetTargetSelection (Mathf.Clamp (TargetSelection (0), minSelection, itemCount - 1));
		}
		releaseSpeed = (targetSelection - selection) * scrollFriction;
		SaveReleaseState ();
	}
	
	float TargetSelection(float speed)
	{
		float dst = selection + speed / scrollFriction;
		// Rounds to the nearest index unless the projected stop is more than 0.1 away from it; in
		// that case it snaps further in the direction of motion.
		float target = Mathf.Floor (dst + 0.5f);
		
		if (Mathf.Abs (dst - target) > 0.1f && speed != 0) {
			target = speed < 0 ? Mathf.Floor (dst) : Mathf.Ceil (dst);
		}
		return target;
	}
	
	// special care during sliding~
	void SetTargetSelection(float value)
	{
		// The callback fires only when the target actually changes, receiving the rounded index.
		if (targetSelection == value) return;
		targetSelection = value;
		
		if (SelectionWillChange != null) {
			SelectionWillChange ((int)Mathf.Floor (value + 0.5f));
		}
	}

	private float targetSelection = -1;
	private float releaseSpeed, releaseSelection, releaseTime;
		
	void SaveReleaseState()
	{
		releaseSelection = selection;
		releaseTime = Time.time;
	}
	
	public void ScrollToIndex(int index)
	{
		SetTargetSelection (Mathf.Clamp ((float)index, minSelection, itemCount - 1));
		releaseSpeed = (targetSelection - selection) * scrollFriction;
		SaveReleaseState ();
	}
	
	/// <summary>
	/// After release, selection eases toward the target exponentially; once the speed drops under
	/// half a pixel it snaps there and stops.
	/// </summary>
	void Update ()
	{
		// if we're not scrolling...
		if (MouseManager.ScrolledControl != this && releaseTime > 0) {
			
			float deltaT = Time.time - releaseTime;
			float factor = Mathf.Exp (-scrollFriction * deltaT);
			float speed = releaseSpeed * factor;
			
			if (Mathf.Abs (speed) * itemSize < 0.5f) {
				selection = targetSelection;
				releaseTime = 0;
			} else {
				selection = releaseSelection + releaseSpeed / scrollFriction * (1 - factor);
			}
		}
	}
		
	public int SelectedIndex {
		get { return (int)Mathf.Floor (selection + 0.5f); }
	}
	
	public Control SelectedItem {
		get { return GetItem (SelectedIndex); }
	}
	
	public Control GetItem(int index)
	{
		if(index < 0 || index >= items.Count)return null;
		return items [index];
	}
	
	/// <summary>
	/// This assumes the keys are consecutive starting at the first key; they are removed from last
	/// to first.
	/// </summary>
	public void ClearItems(bool destroy)
	{
		if (items == null || items.Count == 0) return;

		int firstKey = items.Keys.First ();
		int lastKey = firstKey + items.Count() - 1;
		for(int i = lastKey; i >= firstKey; i--)
		{
			if(items[i] != null)
			{
				items[i].gameObject.SetActive (false);
				if(destroy) 
				{
					Object.Destroy( items[i].gameObject );
					Object.Destroy(items[i]);
				}
			}
			items.Remove (i);
		}			
	}
}
