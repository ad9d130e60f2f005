using System.Collections.Generic;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.Database
{
    /// <summary>
    /// Coaster parameters, loaded once by InitializeDatabase: the limits per coaster type and the
    /// rating points of the layout measures.
    /// </summary>
    public static class CoasterDatabase
    {
        public static Dictionary<CoasterTypeEnum, CoasterLimitations> CoasterLimitationsDatabase = new Dictionary<CoasterTypeEnum, CoasterLimitations>();

        /// <summary>
        /// Index 0 excitement, 1 intensity, 2 nausea.
        /// </summary>
        public static CoasterEINData[] CoasterEINValues = new CoasterEINData[0];

        public static void InitializeDatabase()
        {
            CoasterLimitationsDatabase = new Dictionary<CoasterTypeEnum, CoasterLimitations>();
            List<CoasterLimitations> limitations = GameDataManager.GetListFromDatabase<CoasterLimitations>("CoasterLimitations");
            if (limitations != null)
            {
                for (int i = 0; i < limitations.Count; i++)
                {
                    CoasterLimitationsDatabase[limitations[i].coasterType] = limitations[i];
                }
            }

            List<CoasterEINData> einValues = GameDataManager.GetListFromDatabase<CoasterEINData>("CoasterEINValues");
            CoasterEINValues = einValues != null ? einValues.ToArray() : new CoasterEINData[0];
        }
    }
}
