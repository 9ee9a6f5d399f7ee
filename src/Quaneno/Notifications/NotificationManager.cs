using System;
using System.Collections.Generic;
using Pellabex.DLS;
using UnityEngine;

namespace Pellabex.Quaneno.Notifications
{
	/// <summary>
	/// Local notifications by identifier (a new one with the same identifier replaces the old) and
	/// the push-notification sign-up. Plain: the device has no notification centre here, so the
	/// schedule is kept and logged.
	/// </summary>
	public static class NotificationManager
	{
		private static readonly Dictionary<string, DateTime> scheduled = new Dictionary<string, DateTime>();

		public static bool PushNotificationsInitialised { get; private set; }

		public static void RegisterDLSAliases()
		{
			DLSManager.RegisterAction<string, int, string, string, string>("NotificationManager.ScheduleLocalNotification", ScheduleLocalNotification);
			DLSManager.RegisterAction<string>("NotificationManager.CancelLocalNotification", CancelLocalNotification);
			DLSManager.RegisterAction("NotificationManager.InitPushNotifications", InitPushNotifications);
		}

		public static void InitPushNotifications()
		{
			if (PushNotificationsInitialised)
			{
				return;
			}
			PushNotificationsInitialised = true;
			Debug.Log("NotificationManager.InitPushNotifications");
		}

		public static void ScheduleLocalNotification(string identifier, int seconds, string message, string title, string sound)
		{
			scheduled[identifier] = DateTime.UtcNow.AddSeconds(seconds);
			Debug.Log(string.Format("NotificationManager.ScheduleLocalNotification {0} in {1} s: {2} / {3}", identifier, seconds, title, message));
		}

		public static void CancelLocalNotification(string identifier)
		{
			scheduled.Remove(identifier);
		}
	}
}
