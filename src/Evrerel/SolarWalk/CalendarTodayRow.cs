/*
 * Row control that holds two buttons for other code to wire.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	public class CalendarTodayRow : Control
	{
		public Button currentTimeButton;
		public Button timePickerButton;
		
	}

}
