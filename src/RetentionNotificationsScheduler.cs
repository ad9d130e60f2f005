using UnityEngine;

/// <summary>
/// Schedules the notifications that remind a player who has stopped playing to come back.
/// No notification service is built in; the request is logged.
/// </summary>
public static class RetentionNotificationsScheduler
{
    public static void Schedule()
    {
        Debug.Log("RetentionNotificationsScheduler: retention notifications scheduled");
    }
}
