using System;
using System.Collections.Generic;
using Evrivik.RCTM.SaveManager;

namespace Evrivik.RCTM.Social
{
    /// <summary>
    /// The saved PlayerGiftingInfo: for each friend sent a gift (playerID), the time it was sent
    /// (dateTimes, a JsonUtilityX string), in parallel lists.
    /// </summary>
    [Serializable]
    public class PlayerGiftingInfoSaveData : SaveData<PlayerGiftingInfo, PlayerGiftingInfoSaveData>
    {
        public List<string> playerID = new List<string>();
        public List<string> dateTimes = new List<string>();

        protected override void FillSaveDataObject(PlayerGiftingInfo owner)
        {
            playerID = new List<string>();
            dateTimes = new List<string>();
            foreach (KeyValuePair<string, string> entry in owner.mappingPlayerIDToDateTime)
            {
                playerID.Add(entry.Key);
                dateTimes.Add(entry.Value ?? string.Empty);
            }
        }
    }
}
