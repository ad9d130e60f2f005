/*
 * Copies an Account's level, experience, reward times, connection and notification flags, last
 * announcement seen and unlocked fences into public fields, which SaveData writes as JSON.
 * CreateSaveDataObject calls FillSaveDataObject on a new object, while LoadSaveData overwrites a
 * new object from the stored JSON instead. A field absent from that JSON therefore keeps its
 * initializer, which is an empty string for the text fields.
 */
using System;
using Evrivik.RCTM.SaveManager;

namespace Evrivik.RCTM.Player
{
    /// <summary>
    /// The saved Account. Dates are kept as JsonUtilityX strings (empty for none).
    /// </summary>
    [Serializable]
    public class AccountSaveData : SaveData<Account, AccountSaveData>
    {
        public int playerLevel;
        public int playerExperience;
        public string lastDailyRewardDateTime = string.Empty;
        public string lastVideoRewardDateTime = string.Empty;
        public bool dailyRewardVideoShown;
        public bool hasConnectedToFacebook;
        public bool hasConnectedToGamingNetwork;
        public bool hasAskedForPushNotifications;
        public bool hasDismissedNotifications;
        public bool hasRescheduledNotifPopup;
        public string lastAnnouncementTypeShown = string.Empty;
        public int lastAnnouncementVersionShown;
        public string allUnlockedFencesID = string.Empty;

        protected override void FillSaveDataObject(Account owner)
        {
            playerLevel = owner.PlayerLevel;
            playerExperience = owner.PlayerXP;
            lastDailyRewardDateTime = JsonUtilityX.DateTime2String(owner.LastDailyRewardDateTime);
            lastVideoRewardDateTime = JsonUtilityX.DateTime2String(owner.LastVideoRewardDateTime);
            dailyRewardVideoShown = owner.DailyRewardVideoShown;
            hasConnectedToFacebook = owner.HasConnectedToFacebook;
            hasConnectedToGamingNetwork = owner.HasConnectedToGamingNetwork;
            hasAskedForPushNotifications = owner.HasAskedForPushNotifications;
            hasDismissedNotifications = owner.HasDismissedNotifications;
            hasRescheduledNotifPopup = owner.HasRescheduledNotifPopup;
            // A null from the owner is stored as an empty string, the same value a new save starts
            // with, so both cases load alike.
            lastAnnouncementTypeShown = owner.GetLastAnnouncementTypeSeen() ?? string.Empty;
            lastAnnouncementVersionShown = owner.GetLastAnnouncementVersionSeen();
            allUnlockedFencesID = owner.UnlockedFences ?? string.Empty;
        }
    }
}
