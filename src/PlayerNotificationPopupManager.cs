/*
 * Decides which popup follows a level-up (Facebook connect, rate the app or push notifications),
 * shows the weekly challenge announcement and triggers the next level-up tutorial, delaying each
 * until celebrations, card openings and other views are out of the way. A lazily created singleton
 * registers for game-state and UI events, and HandleEvent starts coroutines through
 * CoroutineRunner. Static need-show flags link the coroutines: the tutorial and challenge waits
 * hold while any popup is pending. Initialize loads the persisted rate-dismissal flag and build
 * version from PlayerPrefs.
 */
using System;
using System.Collections;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using UnityEngine;

public class PlayerNotificationPopupManager : IEventObserver
{
	private enum PopupType
	{
		PushNotes = 0,
		ConnectFb = 1,
		RateApp = 2,
		None = 3
	}

	private const int levelToReachForRatePopup = 10;

	private const int levelToReachForConnectToFbPopup = 7;

	private const string RatePopupPref = "HasDismissedRatePopup";

	private const string PreviousBuildVersionPref = "PreviousBuildVersion";

	private const string DefaultBuildVersion = "0.0";

	private const string WeeklyChallengeAnnouncement = "WeeklyChallengeAnnouncement";

	private static PlayerNotificationPopupManager instance;

	/// <summary>
	/// Makes the push-notification and above-level-10 rate popups alternate across level-ups.
	/// </summary>
	private PopupType lastPopupShown = PopupType.None;

	private bool cardOpeningOngoing;

	private bool hasDismissedRatePopup;

	private string previousBuildVersion;

	/// <summary>
	/// Set while a tutorial check is pending, so a second start returns at once; clearing it
	/// cancels the pending dispatch.
	/// </summary>
	public static bool needCheckForNextTutorial = false;

	public static bool needShowChallengePopup = false;

	/// <summary>
	/// Raised while a popup coroutine waits to add its view, and lowered once the view is added.
	/// </summary>
	private static bool needShowPushNotificationsPopup = false;

	private static bool needShowRateTheAppPopup = false;

	private static bool needShowConnectToFacebookPopup = false;

	public static PlayerNotificationPopupManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new PlayerNotificationPopupManager();
			}
			return instance;
		}
	}

	public bool IsShowingPushNotPopup { get; set; }

	public bool IsShowingRatePopup { get; set; }

	/// <summary>
	/// The setter writes 1 or 0 to PlayerPrefs; the getter returns only the cached field, loaded by
	/// SetSettingsFromPrefs.
	/// </summary>
	public bool HasDismissedRatePopup
	{
		get
		{
			return hasDismissedRatePopup;
		}
		set
		{
			hasDismissedRatePopup = value;
			PlayerPrefs.SetInt(RatePopupPref, (!hasDismissedRatePopup) ? 0 : 1);
		}
	}

	public string PreviousBuildVersion
	{
		get
		{
			return previousBuildVersion;
		}
		set
		{
			previousBuildVersion = value;
			PlayerPrefs.SetString(PreviousBuildVersionPref, previousBuildVersion);
		}
	}

	private PlayerNotificationPopupManager()
	{
		EventSystem.Register(this, typeof(GameStateEvent));
		EventSystem.Register(this, typeof(UIEvent));
	}

	~PlayerNotificationPopupManager()
	{
		EventSystem.Unregister(this, typeof(GameStateEvent));
		EventSystem.Unregister(this, typeof(UIEvent));
	}

	/// <summary>
	/// Prefs must be loaded before the version check, since it compares against the stored version,
	/// which defaults to 0.0 on a first run.
	/// </summary>
	public void Initialize()
	{
		NotificationsManager.Instance.Initialize();
		SetSettingsFromPrefs();
		CheckApplicationVersion(Application.version, previousBuildVersion);
	}

	public void SetSettingsFromPrefs()
	{
		hasDismissedRatePopup = PlayerPrefs.GetInt(RatePopupPref, 0) != 0;
		previousBuildVersion = PlayerPrefs.GetString(PreviousBuildVersionPref, DefaultBuildVersion);
	}

	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (gameEvent is GameStateEvent)
		{
			// Any game-state event other than the change to play clears the normal-state flag,
			// which blocks the tutorial and challenge coroutines.
			CelebrationManager.IsInNormalGameState = (GameStateEvent)gameEvent == GameStateEvent.GameStateChangedToPlay;
		}
		if (!(gameEvent is UIEvent))
		{
			return;
		}
		switch ((UIEvent)gameEvent)
		{
		case UIEvent.StartNewChallenge:
			CoroutineRunner.RunCoroutine(DoShowChallengePopup());
			break;
		case UIEvent.OpenPackPressed:
			cardOpeningOngoing = true;
			break;
		case UIEvent.OpenPackEnded:
			cardOpeningOngoing = false;
			break;
		case UIEvent.AddLevelEvent:
			CelebrationManager.PlayLevelUpCelebration();
			// At most one popup per level-up, tested in order. Example: at level 12, last popup
			// PushNotes, rescheduling pending and rate not dismissed, the push branch fails and
			// the rate popup shows.
			if (Account.Instance.PlayerLevel == levelToReachForConnectToFbPopup && !SocialPlatformsManager.Instance.IsFacebookConnected())
			{
				CoroutineRunner.RunCoroutine(DoShowConnectToFacebookPopup());
			}
			else if (Account.Instance.PlayerLevel == levelToReachForRatePopup && !IsShowingRatePopup)
			{
				CoroutineRunner.RunCoroutine(DoShowRateTheAppPopup());
			}
			else if ((lastPopupShown != PopupType.PushNotes || hasDismissedRatePopup) && Account.Instance.HasRescheduledNotifPopup && !IsShowingPushNotPopup)
			{
				StartShowingPushNotificationsPopup();
			}
			else if ((lastPopupShown != PopupType.RateApp || !Account.Instance.HasRescheduledNotifPopup) && Account.Instance.PlayerLevel > levelToReachForRatePopup && !IsShowingRatePopup && !hasDismissedRatePopup)
			{
				CoroutineRunner.RunCoroutine(DoShowRateTheAppPopup());
			}
			CoroutineRunner.RunCoroutine(DoCheckForNextTutorial());
			break;
		}
	}

	/// <summary>
	/// Waits for three consecutive frames with no blocking condition, restarting the count whenever
	/// one holds, then dispatches the level-up tutorial event and the coaster and expansion checks.
	/// </summary>
	public IEnumerator DoCheckForNextTutorial()
	{
		if (needCheckForNextTutorial)
		{
			yield break;
		}
		needCheckForNextTutorial = true;
		for (int clearFrames = 0; clearFrames < 3; clearFrames++)
		{
			while (needCheckForNextTutorial && (CelebrationManager.levelUpCeremonyOngoing || cardOpeningOngoing || needShowPushNotificationsPopup || needShowRateTheAppPopup || needShowConnectToFacebookPopup || needShowChallengePopup || ViewManager.Instance.IsActiveView(ViewRegistry.PUSH_NOTIFICATIONS_POPUP) || ViewManager.Instance.IsActiveView(ViewRegistry.PUSH_NOTIFICATIONS_POPUP) || ViewManager.Instance.IsActiveView(ViewRegistry.CONNECT_FACEBOOK_POPUP) || ViewManager.Instance.IsActiveView(ViewRegistry.ANNOUNCEMENT) || TutorialManager.Instance.IsInSequence || !CelebrationManager.IsInNormalGameState || ViewManager.Instance.IsOverlayOpen()))
			{
				clearFrames = 0;
				yield return null;
			}
			yield return null;
		}
		if (needCheckForNextTutorial)
		{
			EventSystem.Dispatch(TutorialEvent.Tutorial, "FinishPlayerLevelUp");
			TutorialView.CheckLevelUpForCoaster();
			TutorialView.CheckLevelUpForParkExpansion();
			needCheckForNextTutorial = false;
		}
	}

	/// <summary>
	/// Same wait with two clear frames, ignoring the announcement view and its own flag; then
	/// clears the HUD and shows the weekly challenge announcement.
	/// </summary>
	public IEnumerator DoShowChallengePopup()
	{
		if (needShowChallengePopup)
		{
			yield break;
		}
		needShowChallengePopup = true;
		for (int clearFrames = 0; clearFrames < 2; clearFrames++)
		{
			while (needShowChallengePopup && (CelebrationManager.levelUpCeremonyOngoing || cardOpeningOngoing || needShowPushNotificationsPopup || needShowRateTheAppPopup || needShowConnectToFacebookPopup || ViewManager.Instance.IsActiveView(ViewRegistry.PUSH_NOTIFICATIONS_POPUP) || ViewManager.Instance.IsActiveView(ViewRegistry.PUSH_NOTIFICATIONS_POPUP) || ViewManager.Instance.IsActiveView(ViewRegistry.CONNECT_FACEBOOK_POPUP) || TutorialManager.Instance.IsInSequence || !CelebrationManager.IsInNormalGameState || ViewManager.Instance.IsOverlayOpen()))
			{
				clearFrames = 0;
				yield return null;
			}
			yield return null;
		}
		if (needShowChallengePopup)
		{
			MainHUDView.ClearScreen();
			AnnouncementManager.Instance.ShowAnnouncement(WeeklyChallengeAnnouncement);
			needShowChallengePopup = false;
		}
	}

	/// <summary>
	/// Editor and iOS show the popup view; Android sets permissions directly and clears the
	/// reschedule flag; other platforms do nothing.
	/// </summary>
	public void StartShowingPushNotificationsPopup()
	{
		if (Application.isEditor || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			CoroutineRunner.RunCoroutine(DoShowPushNotificationsPopup());
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			NotificationsManager.Instance.SetNotificationPermissions();
			Account.Instance.HasRescheduledNotifPopup = false;
		}
	}

	/// <summary>
	/// Waits only for the level-up ceremony and card opening; unlike the rate and Facebook popups,
	/// it clears the HUD before adding its view.
	/// </summary>
	private IEnumerator DoShowPushNotificationsPopup()
	{
		needShowPushNotificationsPopup = true;
		lastPopupShown = PopupType.PushNotes;
		while (CelebrationManager.levelUpCeremonyOngoing || cardOpeningOngoing)
		{
			yield return null;
		}
		MainHUDView.ClearScreen();
		ViewManager.Instance.AddView(ViewRegistry.PUSH_NOTIFICATIONS_POPUP, null);
		needShowPushNotificationsPopup = false;
	}

	private IEnumerator DoShowRateTheAppPopup()
	{
		needShowRateTheAppPopup = true;
		lastPopupShown = PopupType.RateApp;
		while (CelebrationManager.levelUpCeremonyOngoing || cardOpeningOngoing)
		{
			yield return null;
		}
		ViewManager.Instance.AddView(ViewRegistry.RATE_APP_POPUP, null);
		needShowRateTheAppPopup = false;
	}

	private IEnumerator DoShowConnectToFacebookPopup()
	{
		needShowConnectToFacebookPopup = true;
		lastPopupShown = PopupType.ConnectFb;
		while (CelebrationManager.levelUpCeremonyOngoing || cardOpeningOngoing)
		{
			yield return null;
		}
		ViewManager.Instance.AddView(ViewRegistry.CONNECT_FACEBOOK_POPUP, null);
		needShowConnectToFacebookPopup = false;
	}

	/// <summary>
	/// System.Version compares numerically per component, so 1.10 is newer than 1.9, and its
	/// constructor throws on a string without a dot. Only an upgrade resets the rate dismissal and
	/// stores the new version.
	/// </summary>
	private void CheckApplicationVersion(string applicationVersion, string previousVersion)
	{
		Version lhs = new Version(applicationVersion);
		Version rhs = new Version(previousVersion);
		if (lhs.CompareTo(rhs) > 0)
		{
			HasDismissedRatePopup = false;
			PreviousBuildVersion = applicationVersion;
		}
	}
}
