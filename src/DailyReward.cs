/*
 * Drives a HUD button that hands out a free card pack on a timer and, while that timer runs, one
 * rewarded-video pack. Update refreshes the button about once per second from
 * GetNextDailyRewardTime and GetNextVideoRewardTime, which read the reward timestamps kept on the
 * Account singleton. A tap either opens the pack at once (GiveReward with the current time) or
 * starts the video flow, whose completion calls GiveReward with no time. The tap path depends on
 * videoIcon.enabled, so it follows whatever Update last displayed.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyReward : MonoBehaviour
{
  /// <summary>
  /// Set to true on the first video tap, so the confirmation dialog appears only once and later
  /// taps play the video straight away.
  /// </summary>
  public const string SHOW_VIDEO_ADD_CONFIRMATION_MESSAGE_PREF_KEY = "AlreadySeenVideoReward";
  [SerializeField]
  private Button button;
  [SerializeField]
  private Text counter;
  [SerializeField]
  private Text nextInLabel;
  [SerializeField]
  private Image icon;
  [SerializeField]
  private Image videoIcon;
  /// <summary>
  /// Serves both as the localization key of the notification text and, through GetHashCode, as its
  /// id, so the cancel and the schedule in GiveReward refer to the same notification.
  /// </summary>
  private const string PACK_NOTIFICATION = "pushnotes__pack";
  /// <summary>
  /// Time.time of the next refresh; firstUpdate forces the first call to refresh regardless of this
  /// value.
  /// </summary>
  private float nextTime;
  private bool firstUpdate = true;

  public void Update()
  {
    // Throttles the refresh to one pass per second, because each pass reads the clock, may save
    // the account and rebuilds the labels.
    if (!this.firstUpdate && Time.time < this.nextTime)
      return;
    if (this.button && this.counter)
    {
      TimeSpan? dailyRewardTime = this.GetNextDailyRewardTime();
      // Three cases: the daily timer is still running, it has run out (zero or negative, or no
      // reward ever recorded), or the clock is unavailable (null).
      if (dailyRewardTime.HasValue && dailyRewardTime.Value.TotalMinutes > 0.0)
      {
        // While the daily pack is waiting, a video pack is offered only when videos can play and
        // none has been watched since the last daily pack; otherwise the plain countdown is shown.
        if (RewardVideosManager.Instance.CanPlayVideos() && !Account.Instance.DailyRewardVideoShown)
        {
          TimeSpan? rewardTime = this.GetNextVideoRewardTime();
          // The video cooldown is still running, so a grey video icon and a minutes:seconds
          // counter are shown. Example: 90 seconds left gives TotalMinutes 1.5, cast to 1, and
          // Seconds 30.
          if (rewardTime.HasValue && rewardTime.Value.TotalSeconds > 0.0)
          {
            this.button.interactable = false;
            this.nextInLabel.enabled = true;
            this.counter.enabled = true;
            this.icon.enabled = false;
            this.icon.GetComponent<JumpingFeedback>().enabled = false;
            this.videoIcon.enabled = true;
            this.videoIcon.GetComponent<JumpingFeedback>().enabled = false;
            this.videoIcon.color = Color.gray;
            this.counter.text = string.Format(Localization.Instance.GetLocalizedString("view__main_hud__video_pack__counter_message"), (int) rewardTime.Value.TotalMinutes, rewardTime.Value.Seconds);
          }
          else if (rewardTime.HasValue)
          {
            // The video cooldown is over, so the button is enabled with a bouncing video icon and
            // a watch label. If rewardTime is null, neither branch runs and the button keeps its
            // previous look for this tick.
            this.button.interactable = true;
            this.nextInLabel.enabled = false;
            this.icon.enabled = false;
            this.icon.GetComponent<JumpingFeedback>().enabled = false;
            this.videoIcon.enabled = true;
            this.videoIcon.GetComponent<JumpingFeedback>().enabled = true;
            this.videoIcon.color = Color.white;
            this.counter.text = Localization.Instance.GetLocalizedString("view__card_pack__button__watch");
            this.counter.enabled = true;
          }
        }
        else
        {
          this.button.interactable = false;
          this.nextInLabel.enabled = true;
          this.counter.enabled = true;
          this.icon.enabled = true;
          this.icon.color = Color.gray;
          // Example: 5 hours 7 minutes left gives TotalHours 5.11, cast to 5, and Minutes 7.
          this.counter.text = string.Format(Localization.Instance.GetLocalizedString("view__main_hud__free_pack__counter_message"), (int) dailyRewardTime.Value.TotalHours, dailyRewardTime.Value.Minutes);
          this.icon.GetComponent<JumpingFeedback>().enabled = false;
          this.videoIcon.enabled = false;
          this.videoIcon.GetComponent<JumpingFeedback>().enabled = false;
        }
      }
      else if (dailyRewardTime.HasValue)
      {
        // The free pack is ready. A span of exactly zero lands here because the test above needs
        // TotalMinutes > 0.
        this.button.interactable = true;
        this.nextInLabel.enabled = false;
        this.counter.enabled = true;
        this.icon.enabled = true;
        this.icon.color = Color.white;
        this.counter.text = Localization.Instance.GetLocalizedString("view__main_hud__free_pack__open_message");
        this.icon.GetComponent<JumpingFeedback>().enabled = true;
        this.videoIcon.enabled = false;
        this.videoIcon.GetComponent<JumpingFeedback>().enabled = false;
      }
      else
      {
        // Without a clock, no time can be computed, so everything is hidden and the button is
        // disabled.
        this.button.interactable = false;
        this.nextInLabel.enabled = false;
        this.counter.enabled = false;
        this.icon.enabled = false;
        this.videoIcon.enabled = false;
      }
    }
    // Runs even when button or counter is missing, so the throttle still applies.
    this.nextTime = Time.time + 1f;
    this.firstUpdate = false;
  }

  /// <summary>
  /// Registered as RewardVideosManager's completion callback in
  /// CheckInternetConnectionAndPlayVideo. It logs which ad network played, then grants a pack with
  /// no time, so only DailyRewardVideoShown is set and the daily timer is left as it is.
  /// </summary>
  public void OnVideoCompletedEvent(bool wasUnityAd)
  {
    string videoAdNetwork = !wasUnityAd ? "VideoAdTapjoy" : "VideoAdUnity";
    AnalyticsWrapper.SendEvent(AnalyticsConstants.VideoAdSeenEventName, new Dictionary<string, object>()
    {
      {
        "videoAdNetwork",
        videoAdNetwork
      },
      {
        "videoAdFeature",
        "FreePack"
      }
    });
    this.GiveReward(new DateTime?());
  }

  public void UI_DailyRewardButton()
  {
    if (this.videoIcon.enabled)
    {
      // The flag is stored before the dialog opens, so closing the dialog with "no" still skips it
      // on later taps.
      if (!PlayerPrefsX.GetBool(SHOW_VIDEO_ADD_CONFIRMATION_MESSAGE_PREF_KEY))
      {
        PlayerPrefsX.SetBool(SHOW_VIDEO_ADD_CONFIRMATION_MESSAGE_PREF_KEY, true);
        Localization instance = Localization.Instance;
        GameDialog gameDialog = new GameDialog(instance.GetLocalizedString("video_ad__confirmation__message"));
        gameDialog.title = instance.GetLocalizedString("video_ad__confirmation__title");
        gameDialog.acceptButtonString = instance.GetLocalizedString("generic__yes");
        gameDialog.acceptButtonCallback = new GameDialogCallback(this.PlayVideo);
        gameDialog.closeButtonCallback = new GameDialogCallback(this.DismissedVideoAdPopup);
        ViewManager.Instance.AddView(GameDialogView.VIEW_ID, gameDialog);
      }
      else
        this.PlayVideo(null);
    }
    else
    {
      // On the free-pack path, the current time becomes the new reward time; without a clock the
      // tap does nothing.
      DateTime? dateTime = TimeManager.Instance.GetDateTime();
      if (!dateTime.HasValue)
        return;
      this.GiveReward(dateTime);
    }
  }

  /// <summary>
  /// Has the GameDialogCallback signature so it can serve as the dialog's accept callback; the
  /// direct tap path calls it with null.
  /// </summary>
  private void PlayVideo(object data = null)
  {
    CoroutineRunner.RunCoroutine(this.CheckInternetConnectionAndPlayVideo());
    AnalyticsWrapper.SendEvent(AnalyticsConstants.UserAcceptVideoAdEventName, new Dictionary<string, object>()
    {
      {
        "acceptVideoAdAnswer",
        "Yes"
      }
    });
  }

  private void DismissedVideoAdPopup(object data = null)
  {
    AnalyticsWrapper.SendEvent(AnalyticsConstants.UserAcceptVideoAdEventName, new Dictionary<string, object>()
    {
      {
        "acceptVideoAdAnswer",
        "No"
      }
    });
  }

  /// <summary>
  /// Polls the connection check once per second until it finishes. With no internet it closes the
  /// game with an error; otherwise it shows the video only if videos can still play, and does
  /// nothing if they cannot.
  /// </summary>
  private IEnumerator CheckInternetConnectionAndPlayVideo()
  {
    ConnectionManager.StartCheckForInternetConnection(string.Empty);
    WaitForSeconds waitForSecondsInstance = new WaitForSeconds(1f);
    while (!ConnectionManager.checkingDone)
      yield return waitForSecondsInstance;
    if (!ConnectionManager.hasInternetConnection)
      ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_no_internet_connection"), "DailyReward:DismissedVideoAdPopup");
    else if (RewardVideosManager.Instance.CanPlayVideos())
    {
      MemoryCleaner.CleanMemory();
      // Set before ShowRewardVideo so the completion reaches this instance; the assignment
      // replaces any earlier handler.
      RewardVideosManager.Instance.OnDailyVideoCompletedEvent = new Action<bool>(this.OnVideoCompletedEvent);
      RewardVideosManager.Instance.ShowRewardVideo();
    }
  }

  /// <summary>
  /// The tutorial pack is chosen when no daily reward was ever recorded, otherwise a random Daily
  /// pack. A null pack returns before any account state changes.
  /// </summary>
  public void GiveReward(DateTime? time = null)
  {
    CardPack cardPackOfPackId;
    if (!Account.Instance.LastDailyRewardDateTime.HasValue)
      cardPackOfPackId = CardPack.GetCardPackOfPackId("Pack_Tutorial_01");
    else
      cardPackOfPackId = CardPack.GetRandomCardPackOfPackType(PackTypeEnum.Daily);
    if (cardPackOfPackId == null)
      return;
    // A time means the free daily pack: both timers restart from it, the video flag clears and the
    // notification is moved to one interval later. Example: with a 24-hour interval and a time of
    // 10:00, the notification fires at 10:00 the next day.
    if (time.HasValue)
    {
      Account.Instance.LastDailyRewardDateTime = time;
      Account.Instance.LastVideoRewardDateTime = time;
      Account.Instance.DailyRewardVideoShown = false;
      NotificationsManager.Instance.CancelNotification(PACK_NOTIFICATION.GetHashCode());
      NotificationsManager.Instance.ScheduleNotification(time.Value.AddHours(SimulationParameters.GetDailyRewardTimeIntervalInHours()), Localization.Instance.GetLocalizedString(PACK_NOTIFICATION), PACK_NOTIFICATION.GetHashCode());
    }
    else
      Account.Instance.DailyRewardVideoShown = true;
    // A fresh pack is generated from the chosen template and handed to the UI through the event
    // system.
    CardPack cardPack = new CardPack();
    cardPack.Generate(cardPackOfPackId);
    EventSystem.Dispatch<UIEvent>(UIEvent.OpenPackPressed, cardPack, false);
  }

  /// <summary>
  /// Returns last reward + interval − now. The result is null without a clock, zero when no reward
  /// was ever given (pack ready), and negative once overdue.
  /// </summary>
  private TimeSpan? GetNextDailyRewardTime()
  {
    TimeSpan? timeLeft = new TimeSpan?();
    DateTime? now = TimeManager.Instance.GetDateTime();
    if (now.HasValue)
    {
      if (Account.Instance.LastDailyRewardDateTime.HasValue)
      {
        timeLeft = new TimeSpan?(Account.Instance.LastDailyRewardDateTime.Value.AddHours(SimulationParameters.GetDailyRewardTimeIntervalInHours()).Subtract(now.Value));
        // More than a full interval left means the stored time lies in the future, for example
        // after the clock moved back. The stored time is reset to now so the wait is exactly one
        // interval. Example: 24-hour interval, stored time now+6h, 30h left, reset, 24h left. The
        // setter saves the account.
        if (timeLeft.Value.TotalHours > SimulationParameters.GetDailyRewardTimeIntervalInHours())
        {
          Account.Instance.LastDailyRewardDateTime = now;
          timeLeft = new TimeSpan?(Account.Instance.LastDailyRewardDateTime.Value.AddHours(SimulationParameters.GetDailyRewardTimeIntervalInHours()).Subtract(now.Value));
        }
      }
      else
        timeLeft = new TimeSpan?(new TimeSpan());
    }
    return timeLeft;
  }

  /// <summary>
  /// Same calculation as GetNextDailyRewardTime, but for the video cooldown, measured in minutes
  /// from LastVideoRewardDateTime.
  /// </summary>
  private TimeSpan? GetNextVideoRewardTime()
  {
    TimeSpan? rewardTime = new TimeSpan?();
    DateTime? now = TimeManager.Instance.GetDateTime();
    if (now.HasValue)
    {
      if (Account.Instance.LastVideoRewardDateTime.HasValue)
      {
        rewardTime = new TimeSpan?(Account.Instance.LastVideoRewardDateTime.Value.AddMinutes(SimulationParameters.GetVideoRewardTimeIntervalInMinutes()).Subtract(now.Value));
        if (rewardTime.Value.TotalMinutes > SimulationParameters.GetVideoRewardTimeIntervalInMinutes())
        {
          Account.Instance.LastVideoRewardDateTime = now;
          rewardTime = new TimeSpan?(Account.Instance.LastVideoRewardDateTime.Value.AddMinutes(SimulationParameters.GetVideoRewardTimeIntervalInMinutes()).Subtract(now.Value));
        }
      }
      else
        rewardTime = new TimeSpan?(new TimeSpan());
    }
    return rewardTime;
  }
}
