using UnityEngine;

/// <summary>
/// Checks the internet connection. Callers start a check, wait for checkingDone, then read
/// hasInternetConnection. This machine counts as connected, so a check finishes at once and
/// succeeds.
/// </summary>
public static class ConnectionManager
{
    public static bool checkingDone = true;
    public static bool hasInternetConnection = true;

    /// <summary>
    /// Starts a check. The key names the message a failed check would show with its retry
    /// button; it is not needed while connected.
    /// </summary>
    public static void StartCheckForInternetConnection(string retryMessageKey = null)
    {
        checkingDone = false;
        Debug.Log("ConnectionManager: checking the internet connection");
        hasInternetConnection = true;
        checkingDone = true;
    }
}
