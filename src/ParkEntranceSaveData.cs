using System;

/// <summary>
/// The save of the park entrance, part of the park's save.
/// </summary>
[Serializable]
public class ParkEntranceSaveData
{
    /// <summary>
    /// The ticket price.
    /// </summary>
    public int currentPrice;

    /// <summary>
    /// When the entrance's cash was last collected (JsonUtilityX string).
    /// </summary>
    public string lastCashCollectDateTimeString = string.Empty;
}
