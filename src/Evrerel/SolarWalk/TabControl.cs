using System;
using System.Collections.Generic;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Check boxes of which one is on: tapping one selects it and raises OnElementSelected. The bar
	/// takes the taps that fall between them.
	/// </summary>
	public class TabControl : Control
	{
		public Dictionary<string, CheckBox> elements = new Dictionary<string, CheckBox>();

		public TabControl()
		{
			MouseControl = true;
		}

		CheckBox selected;

		public event Action<TabControl, CheckBox> OnElementSelected;

		/// <summary>
		/// Name of the selected element.
		/// </summary>
		public string Selected
		{
			get { return selected != null ? selected.name : null; }
		}

		public void AddElement(CheckBox element, bool select = false)
		{
			elements[element.name] = element;
			element.OnButtonClick += ElementClicked;
			element.SetOn(element == selected);
			if (select)
			{
				SelectElement(element);
			}
		}

		public void SelectElement(CheckBox element)
		{
			selected = element;
			foreach (CheckBox e in elements.Values)
			{
				e.SetOn(e == element);
			}
		}

		public CheckBox GetSelected()
		{
			return selected;
		}

		void ElementClicked(Button who)
		{
			CheckBox element = (CheckBox)who;
			SelectElement(element);
			if (OnElementSelected != null)
			{
				OnElementSelected(this, element);
			}
		}
	}
}
