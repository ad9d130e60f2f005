/*
 * Holds the player's persistent profile as a lazily created singleton: level and XP, reward
 * timestamps, connection and notification flags, unlocked fence ids and the last announcement
 * seen. Most setters store the value and then call SaveAccount, which closes the game unless
 * LoadAccount has already run, so LoadAccount must come before any of them. Dispose drops the
 * singleton and resets static state held by other classes, so the next Instance starts from
 * defaults. AddXP turns surplus XP into levels and reports each level-up.
 */
using Copper.Utils;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrivik.RCTM.Player
{
  public class Account
  {
    /// <summary>
    /// Defaults to level 1 until LoadAccount overwrites it from the save.
    /// </summary>
    protected int playerLevel = 1;
    protected int playerXP;
    private DateTime? lastDailyRewardDateTime;
    private DateTime? lastVideoRewardDateTime;
    private bool dailyRewardVideoShown;
    private bool hasConnectedToFacebook;
    private bool hasConnectedToGamingNetwork;
    private bool hasAskedForPushNotifications;
    private bool hasDismissedNotifications;
    private bool hasRescheduledNotifPopup;
    /// <summary>
    /// Fence ids are concatenated with no separator; IsFenceUnlocked looks them up with a substring
    /// search on this string.
    /// </summary>
    private string unlockedFences = string.Empty;
    private string lastAnnouncementTypeSeen;
    private int lastAnnouncementVersionSeen;
    private static Account instance;
    /// <summary>
    /// Set by LoadAccount even when no save exists; SaveAccount refuses to run until it is true.
    /// </summary>
    public bool isLoaded;

    /// <summary>
    /// Private, so the only instance comes from Instance.
    /// </summary>
    private Account()
    {
    }

    /// <summary>
    /// The setter saves immediately, so the reward timers that DailyReward updates survive a
    /// restart without a separate save call.
    /// </summary>
    public DateTime? LastDailyRewardDateTime
    {
      get
      {
        return this.lastDailyRewardDateTime;
      }
      set
      {
        this.lastDailyRewardDateTime = value;
        this.SaveAccount();
      }
    }

    public DateTime? LastVideoRewardDateTime
    {
      get
      {
        return this.lastVideoRewardDateTime;
      }
      set
      {
        this.lastVideoRewardDateTime = value;
        this.SaveAccount();
      }
    }

    public bool DailyRewardVideoShown
    {
      get
      {
        return this.dailyRewardVideoShown;
      }
      set
      {
        this.dailyRewardVideoShown = value;
        this.SaveAccount();
      }
    }

    public bool HasConnectedToFacebook
    {
      get
      {
        return this.hasConnectedToFacebook;
      }
      set
      {
        this.hasConnectedToFacebook = value;
        this.SaveAccount();
      }
    }

    public bool HasConnectedToGamingNetwork
    {
      get
      {
        return this.hasConnectedToGamingNetwork;
      }
      set
      {
        this.hasConnectedToGamingNetwork = value;
        this.SaveAccount();
      }
    }

    public bool HasAskedForPushNotifications
    {
      get
      {
        return this.hasAskedForPushNotifications;
      }
      set
      {
        this.hasAskedForPushNotifications = value;
        this.SaveAccount();
      }
    }

    public bool HasDismissedNotifications
    {
      get
      {
        return this.hasDismissedNotifications;
      }
      set
      {
        this.hasDismissedNotifications = value;
        this.SaveAccount();
      }
    }

    public bool HasRescheduledNotifPopup
    {
      get
      {
        return this.hasRescheduledNotifPopup;
      }
      set
      {
        this.hasRescheduledNotifPopup = value;
        this.SaveAccount();
      }
    }

    public string UnlockedFences
    {
      get
      {
        return this.unlockedFences;
      }
      set
      {
        this.unlockedFences = value;
        this.SaveAccount();
      }
    }

    /// <summary>
    /// A null string is replaced through the setter, which also saves, before Contains is called.
    /// </summary>
    public bool IsFenceUnlocked(string fenceID)
    {
      if (this.UnlockedFences == null)
        this.UnlockedFences = string.Empty;
      return this.UnlockedFences.Contains(fenceID);
    }

    /// <summary>
    /// Returns false without saving if the id is already found; otherwise it appends the id and
    /// saves through the setter.
    /// </summary>
    public bool AddUnlockedFence(string fenceID)
    {
      if (this.IsFenceUnlocked(fenceID))
        return false;
      this.UnlockedFences += fenceID;
      return true;
    }

    public string GetLastAnnouncementTypeSeen()
    {
      return this.lastAnnouncementTypeSeen;
    }

    public int GetLastAnnouncementVersionSeen()
    {
      return this.lastAnnouncementVersionSeen;
    }

    /// <summary>
    /// Created on first access but not loaded; callers must call LoadAccount before using any
    /// setter.
    /// </summary>
    public static Account Instance
    {
      get
      {
        if (Account.instance == null)
          Account.instance = new Account();
        return Account.instance;
      }
    }

    /// <summary>
    /// Besides dropping the singleton, it resets static fields on PlayerLevel, MainHUDView,
    /// MissionManager, Mission and TutorialManager so a new session starts clean.
    /// </summary>
    public void Dispose()
    {
      Account.instance = null;
      Evrivik.RCTM.Player.PlayerLevel.isRefreshLerp = false;
      Evrivik.RCTM.Player.PlayerLevel.lastPlayerLevel = 0;
      Evrivik.RCTM.Player.PlayerLevel.lastPlayerXP = 0;
      Evrivik.RCTM.Player.PlayerLevel.lastXpNeeded = 0;
      Evrivik.RCTM.Player.PlayerLevel.lastXpGiven = 0;
      MainHUDView.triggerOpenPackCeremony = null;
      MainHUDView.triggerOpenPackCeremonyLock = false;
      MainHUDView.triggerUpgrade = null;
      MainHUDView.updateRedBadge = true;
      MissionManager.LastResolvedPos = -1;
      Mission.LastPopup = null;
      TutorialManager.currentSequence = 0;
    }

    public int PlayerLevel
    {
      get
      {
        return this.playerLevel;
      }
    }

    public int PlayerXP
    {
      get
      {
        return this.playerXP;
      }
    }

    public void AddXP(int xp)
    {
      // The values from before the gain are stored on PlayerLevel statics before anything changes.
      Evrivik.RCTM.Player.PlayerLevel.lastPlayerXP = this.playerXP;
      Evrivik.RCTM.Player.PlayerLevel.lastPlayerLevel = this.playerLevel;
      Evrivik.RCTM.Player.PlayerLevel.lastXpNeeded = Evrivik.RCTM.Player.PlayerLevel.GetXpNeeded(0);
      Evrivik.RCTM.Player.PlayerLevel.lastXpGiven = xp;
      this.playerXP += xp;
      EventSystem.Dispatch<UIEvent>(UIEvent.AddXpEvent, null);
      if (this.playerXP >= Evrivik.RCTM.Player.PlayerLevel.GetXpNeeded(0) && this.playerLevel < Evrivik.RCTM.Player.PlayerLevel.GetMaxPlayerLevel())
      {
        // Each pass subtracts the XP needed for the next level and raises the level by one,
        // stopping at the maximum level with any surplus kept. Example: if 100 XP were needed at
        // each step, adding 250 to 0 XP raises the level twice and leaves 50.
        for (; this.playerXP >= Evrivik.RCTM.Player.PlayerLevel.GetXpNeeded(0) && this.playerLevel < Evrivik.RCTM.Player.PlayerLevel.GetMaxPlayerLevel(); ++this.playerLevel)
          this.playerXP -= Evrivik.RCTM.Player.PlayerLevel.GetXpNeeded(0);
        EventSystem.Dispatch<UIEvent>(UIEvent.AddLevelEvent, null);
        // Passes the level recorded before this gain.
        Evrivik.RCTM.Social.LeaderboardsManager.Instance.UpdateAllUserStatistics(Evrivik.RCTM.Player.PlayerLevel.lastPlayerLevel);
        AnalyticsWrapper.SendEvent(AnalyticsConstants.PlayerLevelUpEventName, new Dictionary<string, object>()
        {
          {
            "playerLevelUpLevel",
            Account.Instance.PlayerLevel
          },
          {
            "lvlUpPeepcount",
            ParkManager.currentPark != null ? ParkManager.currentPark.PeepSpawner.GetAmountOfPeeps() : 0
          },
          {
            "lvlUpPeepHappiness",
            Mathf.RoundToInt(SimulationManager.Instance.GetPeepsSatisfaction(true))
          },
          {
            "lvlUpParkValue",
            Mathf.RoundToInt(SimulationManager.Instance.ParkValue)
          }
        });
        AnalyticsWrapper.SendTapjoyEvent("PlayerLevelUp", Account.Instance.PlayerLevel);
        // Day/night cycles are switched on once the player reaches level 4 with a park loaded.
        if (this.playerLevel >= 4 && ParkManager.currentPark != null)
          ParkManager.currentPark.SetDayNightCyclesEnabled(true);
      }
      // Saves whether or not a level was gained.
      this.SaveAccount();
    }

    /// <summary>
    /// Saving before load would overwrite the stored profile with defaults, so the game is closed
    /// with an error instead.
    /// </summary>
    public void SaveAccount()
    {
      if (!this.isLoaded)
      {
        ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "Account:SaveAccount");
      }
      else
      {
        SaveData<Account, AccountSaveData>.CreateSaveDataObject(this).Save();
      }
    }

    /// <summary>
    /// isLoaded is set first so saving is allowed even when no save data exists; in that case the
    /// defaults stay in place.
    /// </summary>
    public void LoadAccount()
    {
      this.isLoaded = true;
      AccountSaveData accountSaveData = SaveData<Account, AccountSaveData>.LoadSaveData();
      if (accountSaveData == null)
        return;
      this.playerLevel = accountSaveData.playerLevel;
      this.playerXP = accountSaveData.playerExperience;
      // Stored timestamps are kept as strings and converted back to nullable DateTime here.
      this.lastDailyRewardDateTime = JsonUtilityX.String2DateTime(accountSaveData.lastDailyRewardDateTime);
      this.lastVideoRewardDateTime = JsonUtilityX.String2DateTime(accountSaveData.lastVideoRewardDateTime);
      this.dailyRewardVideoShown = accountSaveData.dailyRewardVideoShown;
      this.hasConnectedToFacebook = accountSaveData.hasConnectedToFacebook;
      this.hasConnectedToGamingNetwork = accountSaveData.hasConnectedToGamingNetwork;
      this.hasAskedForPushNotifications = accountSaveData.hasAskedForPushNotifications;
      this.hasDismissedNotifications = accountSaveData.hasDismissedNotifications;
      this.hasRescheduledNotifPopup = accountSaveData.hasRescheduledNotifPopup;
      this.lastAnnouncementTypeSeen = accountSaveData.lastAnnouncementTypeShown;
      this.lastAnnouncementVersionSeen = accountSaveData.lastAnnouncementVersionShown;
      this.unlockedFences = accountSaveData.allUnlockedFencesID;
    }

    /// <summary>
    /// Loads the account first if needed so the save below does not close the game.
    /// </summary>
    public void DebugChangePlayerLevel(int newLevel)
    {
      if (!this.isLoaded)
        this.LoadAccount();
      this.playerLevel = newLevel;
      this.SaveAccount();
    }

    /// <summary>
    /// Stores the type and version of the shown announcement and saves them at once.
    /// </summary>
    public void StoreLastSeenAnnouncement(Announcement announcementShown)
    {
      this.lastAnnouncementTypeSeen = announcementShown.GetAnnouncementType();
      this.lastAnnouncementVersionSeen = announcementShown.GetAnnouncementVersionNumber();
      this.SaveAccount();
    }
  }
}
