using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Keeps the open panels in the order they opened; the back key (Escape) goes to the last one.
	/// </summary>
	public class PanelManager : MonoBehaviour
	{
		// Escape (Unity's key code 27), the back key of the desktop and of Android.
		static readonly KeyCode BackKey = KeyCode.Escape;
		static readonly List<Panel> opened = new List<Panel>();

		internal static void Opened(Panel panel)
		{
			opened.Remove(panel);
			opened.Add(panel);
		}

		internal static void Closed(Panel panel)
		{
			opened.Remove(panel);
		}

		void Update()
		{
			opened.RemoveAll(p => p == null);
			if (opened.Count > 0 && Input.GetKeyUp(BackKey))
			{
				opened[opened.Count - 1].OnBackButtonPressed();
			}
		}
	}
}
