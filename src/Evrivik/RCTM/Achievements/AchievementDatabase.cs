using System.Collections.Generic;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.Achievements
{
    /// <summary>
    /// The achievements, read from the Achievements table on first use.
    /// </summary>
    public static class AchievementDatabase
    {
        private static List<AchievementData> achievementsDatabase;
        private static Dictionary<string, AchievementData> achievements;

        /// <summary>
        /// Every achievement, in table order.
        /// </summary>
        public static List<AchievementData> AchievementsDatabase
        {
            get
            {
                Load();
                return achievementsDatabase;
            }
        }

        /// <summary>
        /// Every achievement by asset name.
        /// </summary>
        public static Dictionary<string, AchievementData> Achievements
        {
            get
            {
                Load();
                return achievements;
            }
        }

        /// <summary>
        /// The achievement with this asset name, or null.
        /// </summary>
        public static AchievementData GetAchievementData(string assetName)
        {
            AchievementData data;
            if (assetName != null && Achievements.TryGetValue(assetName, out data))
            {
                return data;
            }
            return null;
        }

        /// <summary>
        /// True when no higher tier of this achievement exists (also for an unknown name).
        /// </summary>
        public static bool IsLastTier(string assetName)
        {
            AchievementData data = GetAchievementData(assetName);
            if (data == null || data.assetName.Length == 0)
            {
                return true;
            }

            string nextTier = data.assetName.Remove(data.assetName.Length - 1, 1) + (data.tierNumber + 1);
            return GetAchievementData(nextTier) == null;
        }

        private static void Load()
        {
            if (achievementsDatabase != null)
            {
                return;
            }

            achievementsDatabase = GameDataManager.GetListFromDatabase<AchievementData>("Achievements") ?? new List<AchievementData>();
            achievements = new Dictionary<string, AchievementData>();
            for (int i = 0; i < achievementsDatabase.Count; i++)
            {
                achievements[achievementsDatabase[i].assetName] = achievementsDatabase[i];
            }
        }
    }
}
