// Stand-in for the Simple Android Notifications plug-in (Assets.SimpleAndroidNotifications): scheduling and cancelling local notifications are written to the log.
using System;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public enum NotificationIcon { Bell }

	public static class NotificationManager
	{
		static int lastId;

		// Gives the id of the scheduled notification.
		public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon = NotificationIcon.Bell)
		{
			Debug.Log("[Notifications] scheduled in " + (long)delay.TotalSeconds + "s: " + title + " - " + message);
			return ++lastId;
		}

		public static void CancelAll() { Debug.Log("[Notifications] cancelled all"); }
	}
}
