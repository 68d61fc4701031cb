// Stands in for the local-notification plug-in: scheduled notifications are kept in a list and never shown.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NotificationScript : MonoBehaviour
{
	public class LocalNotification
	{
		public LocalNotification(DateTime fireDate, string body, string title, Dictionary<string, string> userInfo)
		{
			FireDate = fireDate;
			Body = body;
			Title = title;
			UserInfo = userInfo;
		}

		public DateTime FireDate { get; private set; }
		public string Body { get; private set; }
		public string Title { get; private set; }
		public Dictionary<string, string> UserInfo { get; private set; }
	}

	readonly List<LocalNotification> scheduled = new List<LocalNotification>();

	/// <summary>
	/// A copy, so the caller may cancel while walking it.
	/// </summary>
	public List<LocalNotification> ScheduledLocalNotifications
	{
		get { return new List<LocalNotification>(scheduled); }
	}

	public void ScheduleLocalNotifications(List<LocalNotification> notifications)
	{
		scheduled.AddRange(notifications);
	}

	public void CancelLocalNotifications(List<LocalNotification> notifications)
	{
		scheduled.RemoveAll(notifications.Contains);
	}
}
