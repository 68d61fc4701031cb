/*
 * A two-column text row holding a key, a value and two separators. It splits a given width between
 * the columns and computes its height from its tallest text plus padding.
 */
using System.Linq;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public class InfographicsTextRow : InfographicsRow
	{
		[SerializeField]
		private SpriteText _key;
		[SerializeField]
		private SpriteText _value;
		[SerializeField]
		private Control _leftSeparator;
		[SerializeField]
		private Control _rightSeparator;

		public SpriteText Key { get { return _key; } }
		public SpriteText Value { get { return _value; } }
		
		/// <summary>
		/// The getter reports only the left separator; the setter keeps both in step and touches
		/// only those whose state differs.
		/// </summary>
		public bool IsSeparatorVisible
		{
			get
			{
				return _leftSeparator.gameObject.activeSelf;
			}
			set
			{
				if (_leftSeparator.gameObject.activeSelf != value)
					_leftSeparator.gameObject.SetActive(value);
				if (_rightSeparator.gameObject.activeSelf != value)
					_rightSeparator.gameObject.SetActive(value);
			}
		}

		/// <summary>
		/// Each column loses a one-pixel separator plus its own left and right borders from its
		/// half of the width.
		/// </summary>
		public void SetExpectedWidth(float w)
		{
			var width1 = (int)WholePixel(w / 2);
			var width2 = (int)WholePixel(w - width1);
			var separatorWidth = 1;
			Key.SetExpectedWidth(width1 - separatorWidth - Key.BorderMax.x - Key.BorderMin.x);
			Value.SetExpectedWidth(width2 - separatorWidth - Value.BorderMax.x - Value.BorderMin.x);
		}

		/// <summary>
		/// Uses the tallest SpriteText among all children, including inactive ones, and adds
		/// padding taken from the first text. For example, defaultHeight 40, a "T" height of 24 and
		/// a tallest text of 72 give 72 + 16 = 88. With no texts the result is defaultHeight.
		/// </summary>
		public int CalcHeight(int defaultHeight)
		{
			var texts = this.GetComponentsInChildren<SpriteText>(true);
			int height = 0;
			int? borderTB = null;
			foreach (var text in texts)
			{
				var h = (int)text.DesignSize.y;
				if (height < h)
					height = h;
				if (borderTB == null)
					borderTB = defaultHeight - (int)text.GetTextSizeSimple("T").y;
			}
			if (borderTB != null)
				height += borderTB.Value;
			height = Mathf.Max(defaultHeight, height);
			return height;
		}
	}
}
