using System;
using UnityEngine;

/// <summary>
/// The device's local notifications: one per running timer job (upgrades), scheduled when the
/// game goes to the background and cancelled when it comes back.
/// </summary>
public static class LocalNotification
{
	private const string NativeClass = "com.zenvavik.nativeplugins.LocalNotification";

	public static void RunAllNotifications()
	{
		StopAllNotifications();
		if (!GameUpdater.IsCreated)
		{
			return;
		}
		var now = ServerTime.Instance.Now();
		var id = 0;
		using (var helper = new AndroidJavaClass(NativeClass))
		{
			foreach (var job in GameUpdater.Instance.GetActiveTimers())
			{
				var delay = (long)Math.Ceiling(job.finishTime.Subtract(now).TotalSeconds);
				if (delay > 0)
				{
					helper.CallStatic("SetNotification", ++id, delay, Application.productName, I2.Loc.ScriptLocalization.Get("notificationUpgradeFinished"));
				}
			}
		}
	}

	public static void StopAllNotifications()
	{
		using (var helper = new AndroidJavaClass(NativeClass))
		{
			helper.CallStatic("CancelAllNotifications");
		}
	}
}
