using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Achievements
{
    /// <summary>
    /// A row of the Achievements table. Tiers of one achievement share a name that ends with the
    /// tier number ("coins_gathered_1", "coins_gathered_2").
    /// </summary>
    [System.Serializable]
    public class AchievementData
    {
        public string assetName = string.Empty;
        public int tierNumber = 1;

        /// <summary>
        /// A hidden achievement is listed only once the player has made progress on it.
        /// </summary>
        public bool visible = true;

        /// <summary>
        /// The tab of the achievements view the achievement is listed under.
        /// </summary>
        public string filter = string.Empty;

        /// <summary>
        /// Localization key of the achievement's text.
        /// </summary>
        public string locId = string.Empty;

        /// <summary>
        /// What the achievement counts, and the count that completes it.
        /// </summary>
        public AchievementGoalEnum achievementGoal;
        public int goalValue;
    }
}
