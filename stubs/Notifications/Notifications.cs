using UnityEngine;

// Stand-in for the local-notification plug-in the game wraps: there is no device notification centre
// here, so schedules and clears are logged.
public static class Notifications
{
	static int lastID;

	public static int NotificationUID()
	{
		return ++lastID;
	}

	public static void ScheduleLocalNotificationAndroid(int id, int delaySeconds, string title, string body, Color32 color)
	{
		Debug.Log("Notification " + id + " in " + delaySeconds + " s: " + title + " - " + body);
	}

	public static void ClearLocalNotifications()
	{
		Debug.Log("Notifications cleared");
	}

	public static void Register()
	{
		Debug.Log("Notifications registered");
	}
}
