using System;
using System.Globalization;

/// <summary>
/// Dates as saved in the game's JSON data: a round-trip text, or an empty text for no date.
/// </summary>
public static class JsonUtilityX
{
    public static string DateTime2String(DateTime? dateTime)
    {
        return dateTime.HasValue ? dateTime.Value.ToString("o", CultureInfo.InvariantCulture) : string.Empty;
    }

    public static DateTime? String2DateTime(string text)
    {
        DateTime dateTime;
        if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out dateTime))
        {
            return dateTime;
        }
        return null;
    }
}
