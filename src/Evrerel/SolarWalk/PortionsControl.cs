using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Splits its width among its child controls, side by side in child order, by the weights in
	/// portions (equal parts when there are none). Each child is laid out in its part by its own
	/// anchors and borders.
	/// </summary>
	public class PortionsControl : Control
	{
		public float[] portions = new float[0];

		protected override void LayoutChildren()
		{
			List<Control> children = ChildControls(transform);
			float total = 0;
			for (int i = 0; i < children.Count; i++)
			{
				total += Weight(i);
			}
			Vector2 pixels = size * PixelScale;
			float left = position.x - pixels.x / 2;
			for (int i = 0; i < children.Count; i++)
			{
				float width = total > 0 ? pixels.x * Weight(i) / total : 0;
				children[i].LayoutIn(new Vector2(width, pixels.y), new Vector2(left + width / 2, position.y), finalAlpha, finalScaleType);
				left += width;
			}
		}

		float Weight(int i)
		{
			return portions != null && i < portions.Length ? portions[i] : 1;
		}
	}
}
