/// <summary>
/// Formats used by the information panels.
/// </summary>
public static class InfoPanel
{
    /// <summary>
    /// A duration in minutes as days and hours ("2d 5h"), or hours and minutes under a day
    /// ("3h 20m"), or minutes under an hour ("45m").
    /// </summary>
    public static string MinutesToDaysAndHours(int minutes)
    {
        int days = minutes / (24 * 60);
        int hours = (minutes / 60) % 24;
        int rest = minutes % 60;
        if (days != 0)
        {
            return days + "d " + hours + "h";
        }
        if (hours != 0)
        {
            return hours + "h " + rest + "m";
        }
        return rest + "m";
    }
}
