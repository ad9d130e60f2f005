using System;
using Evrivik.RCTM.SaveManager;

namespace Evrivik.RCTM.Social
{
    /// <summary>
    /// The saved PlayerBasicInfo. It is the one public save: friends and leaderboards read it from
    /// the cloud save.
    /// </summary>
    [Serializable]
    public class PlayerBasicInfoSaveData : SaveData<PlayerBasicInfo, PlayerBasicInfoSaveData>
    {
        public int playerLevel;
        public float parkValue;
        public int coins;
        public int tickets;
        public string playerName = string.Empty;

        protected override void FillSaveDataObject(PlayerBasicInfo owner)
        {
            playerLevel = owner.Level;
            parkValue = owner.ParkValue;
            coins = owner.Coins;
            tickets = owner.Tickets;
            playerName = owner.PlayerName ?? string.Empty;
        }
    }
}
