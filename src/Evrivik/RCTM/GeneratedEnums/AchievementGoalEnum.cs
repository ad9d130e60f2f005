namespace Evrivik.RCTM.GeneratedEnums
{
    /// <summary>
    /// What an achievement counts.
    /// </summary>
    public enum AchievementGoalEnum
    {
        SpendCoins,
        GatherCoins,
        AverageDecoration,
        CoasterExcitement,
        CoasterIntensity,
        CoasterNausea,
    }
}
