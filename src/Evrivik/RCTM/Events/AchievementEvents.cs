namespace Evrivik.RCTM.Events
{
    /// <summary>
    /// Progress towards achievements, and the HUD's achievement check mark.
    /// </summary>
    public enum AchievementEvents
    {
        AchievementGoal,
        AchievementCheckMark,
    }
}
