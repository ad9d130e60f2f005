/*
 * Park-wide numbers and land plot rows live in static fields that other code reads directly, as
 * UserSettingsData.GetLevelWidth does with levelWidth. Until InitParkDatabase runs, the four ints
 * are 0 and the plot list is empty. GetParkExpansionDataByID scans that list in order.
 */
using System.Collections.Generic;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.Database
{
    /// <summary>
    /// The park's parameters and land plots, loaded once by InitParkDatabase from the
    /// ParkParameters and ParkExpansion tables.
    /// </summary>
    public static class ParkDatabase
    {
        public static int maxNumberOfEntities;
        public static int startingSoftCurrency;
        public static int startingHardCurrency;
        public static int levelWidth;

        public static List<ParkExpansionData> parkExpansions = new List<ParkExpansionData>();

        public static void InitParkDatabase()
        {
            ParkParameterData parameters = GameDataManager.GetInstanceFromDatabase<ParkParameterData>("ParkParameters");
            // Without a ParkParameters row, the four values keep what they held before: 0 on the
            // first load, or the earlier values on a reload.
            if (parameters != null)
            {
                maxNumberOfEntities = parameters.maxNumberOfEntities;
                startingSoftCurrency = parameters.startingSoftCurrency;
                startingHardCurrency = parameters.startingHardCurrency;
                levelWidth = parameters.levelWidth;
            }

            List<ParkExpansionData> expansions = GameDataManager.GetListFromDatabase<ParkExpansionData>("ParkExpansion");
            // A missing ParkExpansion table becomes an empty list, so the lookup below never meets
            // a null list and returns null.
            parkExpansions = expansions ?? new List<ParkExpansionData>();
        }

        /// <summary>
        /// The plot with this id, or null.
        /// </summary>
        public static ParkExpansionData GetParkExpansionDataByID(int parkExpansionID)
        {
            for (int i = 0; i < parkExpansions.Count; i++)
            {
                // With duplicate ids, the first row in table order wins.
                if (parkExpansions[i].parkExpansionID == parkExpansionID)
                {
                    return parkExpansions[i];
                }
            }
            return null;
        }
    }
}
