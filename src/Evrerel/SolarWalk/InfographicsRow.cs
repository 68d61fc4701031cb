/*
 * Abstract base for infographic table rows. It provides a shared key/value text helper, mirrored
 * border padding for two bordered containers, and an overridable asset-unload hook.
 */
using System.Linq;
using System.Text;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public abstract class InfographicsRow : PortionsControl
	{
		[SerializeField]
		private Control _leftBorderedContainer;
		[SerializeField]
		private Control _rightBorderedContainer;

		/// <summary>
		/// Pads the key with trailing newlines so its line count matches the value's displayed
		/// text. For example, a value shown on three lines against a one-line key appends two
		/// newlines to LocalizedName.
		/// </summary>
		public static void SetKeyAndValue(SpriteText key, SpriteText value, InfographicsItemInfo itemInfo)
		{
			if (key == null || value == null || itemInfo == null)
				return;
			
			key.Text = itemInfo.LocalizedName;
			value.Text = itemInfo.LocalizedValue;
			
			var keyText1 = key.DisplayString;
			var keyText2 = value.DisplayString;
			var hack = keyText2.Count(c => c == '\n') - keyText1.Count(c => c == '\n');
			if (hack > 0)
			{
				StringBuilder sb = new StringBuilder(itemInfo.LocalizedName, itemInfo.LocalizedName.Length + hack);
				for (; hack > 0; hack--)
					sb.Append('\n');
				key.Text = sb.ToString();
			}
		}

		/// <summary>
		/// Splits extra space mirrored across both containers. For space 10: left is 3 and right is
		/// (10-6)/2 = 2, giving borders 3,2 and 2,3. For space 11, one pixel is left over. A zero
		/// or negative space leaves the previous borders untouched.
		/// </summary>
		public void SetBordersForExtraSpace(int space)
		{
			if (space > 0)
			{
				var left = space / 3;
				var right = (space - 2 * left) / 2;

				if (_leftBorderedContainer != null)
				{
					_leftBorderedContainer.BorderMin = new Vector2(left, 0);
					_leftBorderedContainer.BorderMax = new Vector2(right, 0);
				}
				if (_rightBorderedContainer != null)
				{
					_rightBorderedContainer.BorderMin = new Vector2(right, 0);
					_rightBorderedContainer.BorderMax = new Vector2(left, 0);
				}
			}
		}

		public virtual void UnloadAssets()
		{
		}
	}
	
}
