using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Local push notifications. No notification service is built in: scheduled notifications are
/// kept by id and logged, and cancelling one removes it.
/// </summary>
public class NotificationsManager
{
    private static NotificationsManager instance;

    public static NotificationsManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new NotificationsManager();
            }
            return instance;
        }
    }

    private readonly Dictionary<int, KeyValuePair<DateTime, string>> scheduled = new Dictionary<int, KeyValuePair<DateTime, string>>();

    public void Initialize()
    {
        Debug.Log("NotificationsManager: initialized");
    }

    /// <summary>
    /// Asks the player's permission to show notifications; it is granted.
    /// </summary>
    public void SetNotificationPermissions()
    {
        Debug.Log("NotificationsManager: notification permission granted");
    }

    /// <summary>
    /// Schedules a notification; a later one with the same id replaces it.
    /// </summary>
    public void ScheduleNotification(DateTime time, string message, int id)
    {
        scheduled[id] = new KeyValuePair<DateTime, string>(time, message);
        Debug.Log("NotificationsManager: notification " + id + " at " + time.ToString("u") + ": " + message);
    }

    public void CancelNotification(int id)
    {
        if (scheduled.Remove(id))
        {
            Debug.Log("NotificationsManager: notification " + id + " cancelled");
        }
    }
}
