/*
 * Connects the player's identities and keeps their saves in sync with PlayFab. At startup it
 * connects the mobile gaming network (or an editor emulation of it), then Facebook if it was
 * authenticated before, then logs in to PlayFab with a custom ID taken from whichever identity is
 * active. It then reads the stored checksum, timestamp and version and chooses between keeping the
 * local save and downloading the server copy. Writes to user data pass through the isUploadingData
 * gate, and callers poll that gate, so only one UpdateUserData request is in flight at a time.
 * Game state events toggle IsInLoadingScreen, which together with AllowSaving decides whether save
 * entries reach the SocialManager component. Changing identity sets SwitchPlayfabIDs, pushes local
 * saves to the current account, and logs in again, which may lead to a profile merge choice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Evrivik.RCTM.IAP;

using Evrivik.RCTM.Social;

using Evrivik.RCTM.Analytic;
using Copper.Module.ViewManagerSystem;

using UnityEngine.UI;
using Evrivik.RCTM.L10N;
using PlayFab.ClientModels;
using PlayFab;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Data;
using Copper.Utils;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Views;


namespace Evrivik.RCTM.Social
{
    /// <summary>
    /// Lazily created singleton that observes GameStateEvent through the event system. It is not a
    /// MonoBehaviour, so its coroutines run through CoroutineRunner, and Unity-side save work goes
    /// through the SocialManager instance created in Initialize.
    /// </summary>
    public class SocialPlatformsManager : Events.IEventObserver
    {
        /// <summary>
        /// Resources path of the prefab that Initialize instantiates once to get the SocialManager
        /// component.
        /// </summary>
        private const string PrefabPath = "Social/SocialManager";
        private static SocialPlatformsManager instance;
        /// <summary>
        /// These names are used both as PlayerPrefs keys and as PlayFab user data keys, which lets
        /// LoadUserData compare local metadata with the server copy under the same name.
        /// </summary>
        private static readonly string PLAYER_SAVE_GAME_VERSION_KEY = "000GameVersionSaved";

        /// <summary>
        /// The value is a comma-separated list of earlier PlayFab ids, kept up to date by
        /// TrackPlayfabIdChanges.
        /// </summary>
        private static readonly string PLAYFAB_ASSOCIATED_IDS_KEY = "000KnownPlayfabIds"; // Key with lower value to have its update prioritized

        /// <summary>
        /// PlayerPrefs key that holds the device-derived custom id used for anonymous PlayFab
        /// login.
        /// </summary>
        private static readonly string PLAYER_LOCAL_ID_KEY = "PlayerLocalID";
        /// <summary>
        /// Written by CalculatePlayerSaveGameInfo and read by LoadUserData to tell whether the
        /// local save belongs to the current PlayFab account.
        /// </summary>
        private static readonly string PLAYER_SAVE_GAME_PLAYER_ID_KEY = "SaveGamePlayerId";
        private static readonly string PLAYER_SAVE_GAME_TIMESTAMP_KEY = "SaveGameTimestamp";
        private static readonly string PLAYER_SAVE_GAME_CHECKSUM_KEY = "SaveGameChecksum";

        private static readonly string FacebookAppPackageName = "com.facebook.katana";

        private static bool emulationOn = false;

        /// <summary>
        /// Filled by RetrievePlayerSaveGameInfo, which first sets both entries to empty strings so
        /// LoadUserData's indexer lookups always find the keys.
        /// </summary>
        private Dictionary<PlayerSaveGameKeyType, string> playerSaveGameInfo = new Dictionary<PlayerSaveGameKeyType, string>();

        /// <summary>
        /// Evaluated once at type initialization, so changing emulationOn later at runtime does not
        /// change this flag.
        /// </summary>
        private static bool emulateGamingNetworkInEditor = Application.isEditor && emulationOn;
        /// <summary>
        /// Chooses the outcome that EmulateLinkToGamingNetwork simulates: connected when true,
        /// failed when false.
        /// </summary>
        private static bool willConnectToGamingNetwork = true;
        private static bool gamingNetworkConnected = false;

        private SocialManager socialManager;

        /// <summary>
        /// Counters for the unlink/relink attempts in StartPlayfabFriendsRetrieval. Because the
        /// check is &lt;= maxNumberOfRetries (1), two attempts are made (counter 0 to 1, then 1 to
        /// 2); on the third error the counter resets to 0 and the cycle can start again.
        /// </summary>
        private int numberOfFacebookTries = 0;
        private int numberOfGaminNetworkTries = 0;
        private int maxNumberOfRetries = 1;

        public static bool displayErrorMessages = false;
        public static bool displayImportantErrorMessages = false;

        /// <summary>
        /// Static throttle shared by every GetUserData call site: each one waits until at least
        /// waitBetweenGetUserDataCalled seconds of unscaled time have passed since the previous
        /// call.
        /// </summary>
        private static float lastTimeGetUserDataCalled = 0;
        private static float waitBetweenGetUserDataCalled = 2f;

        /// <summary>
        /// Set while an identity change is pending. LoginToPlayfabAndLoadPlayerData then fetches
        /// the new account's basic info for a merge choice instead of loading saves.
        /// </summary>
        private bool SwitchPlayfabIDs = false;
        public bool AllowSaving = true;

        /// <summary>
        /// Set on ParkEntered; GetPlayfabBasicUserInformaton clears the HUD only after this is
        /// true.
        /// </summary>
        private bool hasEnteredPark = false;

        /// <summary>
        /// Starts true, so SaveGame and CanSaveGame refuse work until the first ParkBeingEntered
        /// event.
        /// </summary>
        public bool IsInLoadingScreen = true;

        public PlayerBasicInfo PlayerBasicInfo = new PlayerBasicInfo();

        /// <summary>
        /// Holds the other account's basic info while a merge choice is pending; SetPlayerBasicInfo
        /// and TakeLocalSaveGameOnFacebookConnected copy it into PlayerBasicInfo and then replace
        /// it with a fresh instance.
        /// </summary>
        public PlayerBasicInfo OnlinePlayerBasicInfo = new PlayerBasicInfo();

        /// <summary>
        /// Set on the first ParkBeingEntered. Initialize then skips platform authentication, and
        /// StartAnalytics skips its one-time subscriptions.
        /// </summary>
        private bool HasLoadedAtLeastOnce = false;

        /// <summary>
        /// Snapshot of the local saves that ForceLocalGameUpload pushes. Every caller refreshes it
        /// from SaveManager right before uploading.
        /// </summary>
        private Dictionary<StringBuilder, StringBuilder> localUserSavegame = new Dictionary<StringBuilder, StringBuilder>();

        /// <summary>
        /// Guards batch uploads. UploadInBatches returns at once while this is set, and
        /// AsyncResetAllSaves also sets it so uploads cannot start during a reset.
        /// </summary>
        private bool isInUploadingProcess = false;

        public bool IsFacebookConnectionActive = false;

        /// <summary>
        /// Set after the first Facebook auth callback, so OnInitFacebook does not force a logout
        /// again later in the same run.
        /// </summary>
        private bool facebookAuthenticatedEarlier = false;

        private DateTime? LastPlayDateTime;

        /// <summary>
        /// Keys to delete from the server on reset. AsyncResetAllSaves fills the list lazily when
        /// it is empty and clears it afterwards.
        /// </summary>
        public List<string> userSaveGameKeys = new List<string>();

        public bool isResettingAllSaves = false;
        private Action ResetAllSavesCallbackAction = null;

        /// <summary>
        /// True while an UpdateUserData request is pending. SetPlayfabUserData refuses new requests
        /// until a callback, or an exception thrown by the call, clears it.
        /// </summary>
        private bool isUploadingData = false;

        /// <summary>
        /// Set to false while a Facebook connect or disconnect is uploading or switching accounts,
        /// and set back when that flow finishes.
        /// </summary>
        private bool canManageFacebookConnection = true;

        /// <summary>
        /// Runs once, on the first access to Instance. From then on the instance receives
        /// GameStateEvent and PlayfabId change notifications.
        /// </summary>
        private SocialPlatformsManager()
        {
            Events.EventSystem.Register(this, typeof(Evrivik.RCTM.GameState.GameStateEvent));
            PlayerBasicInfo.OnPlayfabIdChanged += OnPlayfabIdChanged;
        }

        /// <summary>
        /// Creates the singleton on first access and returns the same object afterwards.
        /// </summary>
        public static SocialPlatformsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SocialPlatformsManager();
                }
                return instance;
            }
        }

        public bool CanSaveGame()
        {
            // All three conditions must hold, so saving stays off during loading screens, during
            // identity switches (AllowSaving false) and while PlayFab is logged out.
            return !IsInLoadingScreen && AllowSaving && IsPlayfabConnected();
        }

        public bool CanUploadData(bool overrideLoadingScreen)
        {
            // overrideLoadingScreen lets uploads through during loading, but a SocialManager and a
            // logged-in PlayFab client are still required.
            return socialManager != null && (overrideLoadingScreen || !IsInLoadingScreen) && IsPlayfabConnected();
        }

        public bool CanManageFacebookConnection
        {
            get { return canManageFacebookConnection; }
            set { canManageFacebookConnection = value; }
        }

        public bool IsGamingNetworkConnected()
        {
            // Either the editor emulation reports a connection or the real game service does.
            return (emulateGamingNetworkInEditor && gamingNetworkConnected) || SA_Singleton<UM_GameServiceManager>.Instance.IsConnected;
        }


        private List<FriendInfo> friendsList = new List<FriendInfo>();
        /// <summary>
        /// Returns the live list, not a copy, so callers see the removals and additions made by
        /// CleanFriendsList and StartPlayfabFriendsRetrieval.
        /// </summary>
        public List<FriendInfo> GetFriendsList()
        {
            return friendsList;
        }

        /// <summary>
        /// Order of precedence: Facebook first name, the emulated editor name, the gaming network
        /// player name, and finally the fixed fallback.
        /// </summary>
        public string GetPlayerName()
        {
            if (IsFacebookConnectionActive && SA_Singleton<SPFacebook>.Instance.userInfo != null)
            {
                return SA_Singleton<SPFacebook>.Instance.userInfo.FirstName;
            }
            else if (emulateGamingNetworkInEditor && gamingNetworkConnected)
            {
                return "EmulatedPlayer";
            }
            else if (IsGamingNetworkConnected())
            {
                return SA_Singleton<UM_GameServiceManager>.Instance.Player.Name;
            }
            else
            {
                return "Player";
            }
        }

        /// <summary>
        /// Removes the analytics handlers that StartAnalytics subscribed, along with the
        /// registrations made in the constructor.
        /// </summary>
        ~SocialPlatformsManager()
        {
            SocialEventManager.OnFriendsRetrieved -= SendFriendsAnalytics;
            SocialEventManager.OnFacebookAuthenticated -= SendFacebookConnectionAnalytics;
            SocialEventManager.OnGamingCenterAuthenticated -= SendGameCenterConnectionAnalytics;
            socialManager = null;
            Events.EventSystem.Unregister(this, typeof(Evrivik.RCTM.GameState.GameStateEvent));
            PlayerBasicInfo.OnPlayfabIdChanged -= OnPlayfabIdChanged;
        }

        #region initialization

        /// <summary>
        /// Initializes the whole platform. Should be called at the beginning of the game using an external singleton.
        /// This initialization is different from other inits since it needs player auth.
        /// </summary>
        public void Initialize()
        {
            // Reports the checking stage to loading listeners before any connection work begins.
            Events.EventSystem.Dispatch(LoadingEvents.GameDataChecking);
            // The SocialManager is created once and kept across scene loads; later calls to
            // Initialize reuse it.
            if (socialManager == null)
            {
                socialManager = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(PrefabPath)).GetComponent<SocialManager>();
                UnityEngine.Object.DontDestroyOnLoad(socialManager);
            }
            if (HasLoadedAtLeastOnce)
            {
                // After a park has loaded once, re-initialization skips gaming network and
                // Facebook authentication and goes straight to account linking, then
                // CompleteInitialization.
                SocialAccountLinkingManager.LinkAllSocialAccounts(CompleteInitialization);
            }
            else if (emulateGamingNetworkInEditor || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                if (emulateGamingNetworkInEditor)
                {
                    // In the editor with emulation on, the connection outcome is simulated
                    // synchronously.
                    EmulateLinkToGamingNetwork();
                }
                else
                {
                    // Handlers are registered before Connect so the result callback is not missed.
                    // Both handlers end in GamingNetworkPostConnectionHandling, which unregisters
                    // them.
                    RegisterGamingNetworkEvents();
                    SA_Singleton<UM_GameServiceManager>.Instance.Connect();
                }
            }
            else
            {
                // Other platforms without emulation go straight to Facebook login or anonymous
                // PlayFab login.
                AttemptFacebookInit();
            }
        }

		public void ParkExited ()
		{
			if (socialManager != null) {
				socialManager.ParkExited ();
			}
		}

        private void EmulateLinkToGamingNetwork()
        {
            if (willConnectToGamingNetwork)
            {
                OnGamingNetworkPlayerConnected();
            }
            else
            {
                OnGamingNetworkPlayerFailedConnection();
            }
        }

        /// <summary>
        /// Called after checking if the player already played the game before.
        /// Therefore it can account for the current (possibly new) user.
        /// </summary>
        public void CompleteInitialization()
        {
            // Clears any pending identity switch so the save loading below targets the account now
            // logged in.
            SwitchPlayfabIDs = false;
            InAppPurchaseManager.Instance.ConnectToStore();
            // The minimum version check finishes before save metadata is fetched, because loading
            // only continues from its callback.
            TitleDataManager.Instance.LoadMinVersion(ContinuePlayerSaveGameLoading);
        }

        private void ContinuePlayerSaveGameLoading()
        {
            // LoadUserData is both the success and the error callback, so loading goes on even
            // when the metadata fetch fails; playerSaveGameInfo then keeps its empty strings, and
            // LoadUserData treats that as no server metadata.
            CoroutineRunner.RunCoroutine(RetrievePlayerSaveGameInfo(LoadUserData, LoadUserData));
        }

        private void AttemptFacebookInit()
        {
            // Facebook is only tried when an earlier session authenticated it. Otherwise login
            // uses the gaming network id or the local device id.
            if (Data.Settings.Instance.UserSettingsData.facebookAuthenticated)
            {
                InitFacebook();
            }
            else
            {
                LoginToPlayfabAndLoadPlayerData();
            }
        }
        #endregion

        #region Gaming_Network

        /// <summary>
        /// On success, attempt to log in to Playfab.
        /// This login does not directly load data
        /// </summary>
        void OnGamingNetworkPlayerConnected()
        {
            // Shared continuation for every branch below: unregister the service events, go on to
            // Facebook or PlayFab login, then announce the successful authentication.
            Action gamingNetworkPostConnectionHandling = () =>
            {
                GamingNetworkPostConnectionHandling();
                SocialEventManager.DispatchGamingCenterAuthenticated(true);
            };

            gamingNetworkConnected = true;

            // A player counts as already connected if either Facebook or the gaming network was
            // authenticated in a previous session.
            bool playerWasAlreadyConnected = Data.Settings.Instance.UserSettingsData.facebookAuthenticated || Data.Settings.Instance.UserSettingsData.gamingNetworkAuthenticatedLastSession;

            if (!playerWasAlreadyConnected) //The player has just set his gaming network. He might have set his gaming network as a new account overide his other consider overriding with call to OnFailed()
            {
                // Persisting the flag makes the next launch take the already-connected branch.
                Data.Settings.Instance.UserSettingsData.gamingNetworkAuthenticatedLastSession = true;
                Data.Settings.Instance.SaveSettings(Data.Settings.Instance.UserSettingsData);

                CopyPlayerBasicInfoFromUserSave();

                // Local saves are captured now so they can be uploaded under the current PlayFab
                // account before the new identity's account takes over.
                localUserSavegame = SaveManager.SaveManager.GetAllLocalSaves();

                if (localUserSavegame.Count == 0)
                {
                    gamingNetworkPostConnectionHandling();
                }
                else
                {
                    // With local progress present, the next login treats the gaming network
                    // account as a possible switch and fetches its basic info for a merge choice.
                    SwitchPlayfabIDs = true;
                    if (socialManager != null)
                    {
                        // If PlayFab is not logged in at this point, CanUploadData fails and
                        // ForceLocalGameUpload runs the continuation right away without uploading.
                        ForceLocalGameUpload(gamingNetworkPostConnectionHandling);
                    }
                    // Saving stays off until a later path (LoadUserData, GetPlayfabUserData or
                    // TakeLocalSaveGameOnFacebookConnected) sets AllowSaving back to true.
                    AllowSaving = false;
                }
            }
            else
            {
                gamingNetworkPostConnectionHandling();
            }
        }

        /// <summary>
        /// On gaming network mismatch, just attempt to log in Playfab.
        /// </summary>
        void OnGamingNetworkPlayerFailedConnection()
        {
            // Clears the last-session flag so the next successful connection is handled as a new
            // one, then continues the same startup path as on success.
            gamingNetworkConnected = false;
            Data.Settings.Instance.UserSettingsData.gamingNetworkAuthenticatedLastSession = false;
            Data.Settings.Instance.SaveSettings(Data.Settings.Instance.UserSettingsData);
            GamingNetworkPostConnectionHandling();
            SocialEventManager.DispatchGamingCenterAuthenticated(false);
        }

        void GamingNetworkPostConnectionHandling()
        {
            // Handlers are removed first so a later connect or disconnect from the service does
            // not restart this flow.
            UnregisterGamingNetworkEvents();
            AttemptFacebookInit();
        }

        void RegisterGamingNetworkEvents()
        {
            UM_GameServiceManager.OnPlayerConnected += OnGamingNetworkPlayerConnected;
            UM_GameServiceManager.OnPlayerDisconnected += OnGamingNetworkPlayerFailedConnection;
        }

        void UnregisterGamingNetworkEvents()
        {
            UM_GameServiceManager.OnPlayerConnected -= OnGamingNetworkPlayerConnected;
            UM_GameServiceManager.OnPlayerDisconnected -= OnGamingNetworkPlayerFailedConnection;
        }

        #endregion

        #region Playfab

        /// <summary>
        /// Any exception from the PlayFab client counts as logged out, so callers can treat this as
        /// a plain check.
        /// </summary>
        public bool IsPlayfabConnected()
        {
            bool isPlayFabClientLoggedIn;

            try
            {
                isPlayFabClientLoggedIn = PlayFabClientAPI.IsClientLoggedIn();
            }
            catch (Exception)
            {
                isPlayFabClientLoggedIn = false;
            }

            return isPlayFabClientLoggedIn;
        }

        /// <summary>
        /// Picks the custom id for PlayFab login: the Facebook user id, else the gaming network
        /// player id, else a device id that is generated once and kept in PlayerPrefs.
        /// </summary>
        public string GetPlayfabLoginCredentials()
        {
            string playfabLoginCredentials;

            if (IsFacebookConnectionActive)
            {
                playfabLoginCredentials = SA_Singleton<SPFacebook>.Instance.UserId;
            }
            else if (IsGamingNetworkConnected())
            {
                playfabLoginCredentials = SA_Singleton<UM_GameServiceManager>.Instance.Player.PlayerId;
            }
            else
            {
                playfabLoginCredentials = PlayerPrefs.GetString(PLAYER_LOCAL_ID_KEY);

                // A missing PlayerPrefs key comes back as an empty string, which is caught by the
                // length check. The device identifier is then stored, so later anonymous logins
                // reuse the same PlayFab account.
                if (playfabLoginCredentials == null || playfabLoginCredentials.Length == 0)
                {
                    playfabLoginCredentials = SystemInfo.deviceUniqueIdentifier;
                    PlayerPrefs.SetString(PLAYER_LOCAL_ID_KEY, playfabLoginCredentials);
                }
            }

            return playfabLoginCredentials;
        }

        /// <summary>
        /// Runs after the switch back to the non-Facebook account. It re-enables saving, pushes the
        /// current local saves to that account, and unlocks the Facebook toggle when the upload
        /// finishes.
        /// </summary>
        private void UploadLocalDataOnDisconnectFromFacebook()
        {
            canManageFacebookConnection = false;
            AllowSaving = true;
            localUserSavegame = SaveManager.SaveManager.GetAllLocalSaves();
            ForceLocalGameUpload(OnFinishedDisconnectFromFacebook);
        }

        private void OnFinishedDisconnectFromFacebook()
        {
            canManageFacebookConnection = true;
        }

        /// <summary>
        /// Attempts to login with Playfab servers. No data unlocs happens with this method.
        /// </summary>
        /// <param name="onSuccessAction">A method to be called on succesful login. If no method is given  nothing will get called on success</param>
        public void LoginToPlayfab(Action onSuccessAction = null, bool shouldSwitchPlayerId = false)
        {
            var loginCredentials = GetPlayfabLoginCredentials();

            var request = new LoginWithCustomIDRequest
            {
                TitleId = PlayFabSettings.TitleId,
                CreateAccount = true,
                CustomId = loginCredentials
            };

            try
            {
                PlayFabClientAPI.LoginWithCustomID(request, (result) =>
                {
                    if (shouldSwitchPlayerId)
                    {
                        PlayerBasicInfo.PlayfabId = result.PlayFabId;
                        SwitchPlayfabIDs = false;
                        InAppPurchaseManager.Instance.ConnectToStore();
                    }

                    if (onSuccessAction != null)
                    {
                        onSuccessAction();

                    }

                }, (error) =>
                {

                });
            }
            catch (Exception)
            {

            }

        }


        /// <summary>
        /// Use this for the initial login attempt. This login attempt requires player data.
        /// For features that don't require data right away (such as Iap, Game crashing)
        /// </summary>

        public void LoginToPlayfabAndLoadPlayerData()
        {
            var loginCredentials = GetPlayfabLoginCredentials();

            var request = new LoginWithCustomIDRequest
            {
                TitleId = PlayFabSettings.TitleId,
                CreateAccount = true,
                CustomId = loginCredentials
            };

            try
            {
                PlayFabClientAPI.LoginWithCustomID(request, (result) =>
                {
                    // When a switch is pending and a social identity is active, the new account's
                    // basic info is fetched for a merge decision. Otherwise the id is adopted
                    // directly and accounts are linked before CompleteInitialization loads the
                    // saves.
                    if (SwitchPlayfabIDs && (IsFacebookConnectionActive || gamingNetworkConnected))
                    {
                        CoroutineRunner.RunCoroutine(GetPlayfabBasicUserInformaton(result.PlayFabId));
                    }
                    else
                    {
                        SwitchPlayfabIDs = false;
                        PlayerBasicInfo.PlayfabId = result.PlayFabId;
                        SocialAccountLinkingManager.LinkAllSocialAccounts(CompleteInitialization);
                    }

                    // The authenticated event fires in both branches. The analytics player event
                    // is sent afterwards, and its result and any exception are ignored.
                    SocialEventManager.DispatchPlayfabAuthenticated(true);
                    Dictionary<string, object> requestData = new Dictionary<string, object>();
                    requestData["GameVersion"] = Application.version;
                    var eventRequest = new WriteClientPlayerEventRequest()
                    {
                        EventName = "player_loaded_game",
                        Body = requestData
                    };
                    try
                    {
                        PlayFabClientAPI.WritePlayerEvent(eventRequest, (eventResult) =>
                        {

                        }, (eventError) =>
                        {

                        });
                    }
                    catch (Exception) { }
                }, (error) =>
                {
                    // A failed login ends the session: listeners are told that the Facebook change
                    // and the PlayFab authentication did not complete, then the game closes with a
                    // localized error.
                    SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
                    SocialEventManager.DispatchPlayfabAuthenticated(false);
                    ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "SocialPlatformsManager:LoginToPlayfabAndLoadPlayerData");
                });
            }
            catch (Exception) { ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "SocialPlatformsManager:LoginToPlayfabAndLoadPlayerData"); }

        }

        /// <summary>
        /// Does nothing while PlayFab is logged out. On success, the Facebook and gaming network
        /// friends are replaced by the returned list, with every entry tagged as a Facebook friend
        /// named from its FacebookInfo.
        /// </summary>
        public void StartPlayfabFriendsRetrieval()
        {
            if (IsPlayfabConnected())
            {
                var request = new GetFriendsListRequest()
                {
                    IncludeFacebookFriends = true
                };

                try
                {
                    PlayFabClientAPI.GetFriendsList(request, (result) =>
                    {
                        CleanFriendsList(SocialNetworkType.Facebook);
                        CleanFriendsList(SocialNetworkType.GamingNetwork);

                        for (int i = 0; i < result.Friends.Count; i++)
                        {
                            var f = new FriendInfo();
                            var r = result.Friends[i];
                            f.Name = r.FacebookInfo.FullName;
                            f.PlayfabInfo = r;
                            f.SocialNetworkOrigin = SocialNetworkType.Facebook;
                            f.GetPlayfabUserData();
                            f.LoadProfileImage();
                            friendsList.Add(f);
                        }

                        SocialEventManager.DispatchFriendsRetrieved();
                    }, (error) =>
                    {
                      
                        // A Facebook API error triggers an unlink followed by a relink. The try
                        // counter limits this to two attempts before it resets.
                        if (error.Error == PlayFabErrorCode.FacebookAPIError)
                        {
                            if (numberOfFacebookTries <= maxNumberOfRetries)
                            {
                                numberOfFacebookTries++;

                                SocialAccountLinkingManager.UnLinkFacebookAccountToPlayfab(() =>
                                {
                                    SocialAccountLinkingManager.LinkFacebookAccountToPlayfab();
                                });
                            }
                            else
                            {
                                numberOfFacebookTries = 0;
                            }
                        }
                        
                        // An invalid Google token is handled in the same way, with its own
                        // counter.
                        if (error.Error == PlayFabErrorCode.InvalidGoogleToken)
                        {
                            if (numberOfGaminNetworkTries <= maxNumberOfRetries)
                            {
                                numberOfGaminNetworkTries++;

                                SocialAccountLinkingManager.UnLinkGoogleAccountToPlayfab(() =>
                                {
                                    SocialAccountLinkingManager.StartLinkingGooglePlayToPlayfab();
                                });
                            }
                            else
                            {
                                numberOfGaminNetworkTries = 0;
                            }
                        }

                    });
                }
                catch (Exception) { }
            }
        }

        #region Data save/retrieve

        /// <summary>
        /// Hands a save entry to the social manager so it gets uploaded to Playfab.
        /// </summary>
        /// <param name="overrideLoadingScreen">Only used for forcing save during load time, like Theme select screen.</param>
        public void SaveGame(StringBuilder userKey, StringBuilder userData, bool IsPrivate = false, bool overrideLoadingScreen = false)
        {

            // Entries are dropped without notice when the loading screen is up (unless
            // overridden), when AllowSaving is false, or before the SocialManager exists.
            if (overrideLoadingScreen || !IsInLoadingScreen)
            {
                if (AllowSaving)
                {
                    if (socialManager != null)
                    {
                        socialManager.PrepareToSaveGame(userKey, userData, IsPrivate);
                    }
                }
            }

        }


        /// <summary>
        /// Queues every entry of localUserSavegame, private unless SocialPlatformsUtil reports its
        /// key as public, then asks SocialManager to save and run OnSuccessAction. When an upload
        /// is not possible the callback runs at once, so continuations chained on it always go
        /// ahead.
        /// </summary>
        private void ForceLocalGameUpload(Action OnSuccessAction, bool overrideLoadingScreen = false)
        {


            if (CanUploadData(overrideLoadingScreen))
            {
                var elementCount = localUserSavegame.Count;
                for (int i = 0; i < elementCount; i++)
                {
                    var element = localUserSavegame.ElementAt(i);
                    // Each entry still passes through SaveGame's AllowSaving check, so when saving
                    // is off nothing is queued even though socialManager.SaveGame is still called
                    // below.
                    SaveGame(element.Key, element.Value, !SocialPlatformsUtil.keyIsPublic(element.Key.ToString()), overrideLoadingScreen);
                }
                socialManager.SaveGame(OnSuccessAction);
            }
            else
            {
                if (OnSuccessAction != null)
                {
                    OnSuccessAction();
                }
            }
        }


        /// <summary>
        /// Stores the callback, then starts the reset. A second call during a running reset
        /// replaces the stored callback; its own coroutine does nothing, and the running one calls
        /// the newer callback.
        /// </summary>
        public void ResetAllSaves(Action CallbackAction = null)
        {
            ResetAllSavesCallbackAction = CallbackAction;
            CoroutineRunner.RunCoroutine(AsyncResetAllSaves());

        }

        IEnumerator AsyncResetAllSaves()
        {

            if (!isResettingAllSaves)
            {
                // Blocks UploadInBatches for the whole reset, so no new save data is sent while
                // keys are being removed.
                isInUploadingProcess = true;

                isResettingAllSaves = true;

                // Clears the local metadata so the next LoadUserData has no stored checksum or
                // timestamp to match.
                PlayerPrefs.SetString(PLAYER_SAVE_GAME_CHECKSUM_KEY, string.Empty);
                PlayerPrefs.SetString(PLAYER_SAVE_GAME_TIMESTAMP_KEY, string.Empty);

                if (IsPlayfabConnected())
                {
                    if (userSaveGameKeys == null || userSaveGameKeys.Count == 0)
                    {
                        userSaveGameKeys = new List<string>();


                        // When no key list was gathered, the key names are collected from
                        // SaveManager's save names.
                        SaveManager.SaveManager.GetAllSaveGameNames(userSaveGameKeys, key: "0");
                    }

                    // The metadata keys are added so the server copies of the checksum and
                    // timestamp are removed along with the saves.
                    userSaveGameKeys.Add(PLAYER_SAVE_GAME_CHECKSUM_KEY);
                    userSaveGameKeys.Add(PLAYER_SAVE_GAME_TIMESTAMP_KEY);

                    if (socialManager != null)
                    {
                        // Pending SocialManager uploads are cleared before local saves are reset,
                        // so stale entries are not sent after the wipe.
                        socialManager.ClearSaveData();
                    }

                    SaveManager.SaveManager.ResetAllSaves();

                    // The keys are split by SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED, and each
                    // sublist is sent as one KeysToRemove request.
                    var sublist = SocialPlatformsUtil.splitList(userSaveGameKeys, SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED);

                    for (int i = 0; i < sublist.Count; i++)
                    {
                        // Waits for the in-flight request; otherwise SetPlayfabUserData would
                        // reject this removal.
                        while (isUploadingData)
                        {
                            yield return null;
                        }
                        SetPlayfabUserData(null, sublist[i], null, null, false);
                    }

                    userSaveGameKeys.Clear();
                }
                else
                {
                    SaveManager.SaveManager.ResetAllSaves();
                }

                // The callback waits until the last removal request has finished.
                if(ResetAllSavesCallbackAction != null)
                {
                    while (isUploadingData)
                    {
                        yield return null;
                    }

                    ResetAllSavesCallbackAction();
                }

                ResetAllSavesCallbackAction = null;
                isResettingAllSaves = false;
                isInUploadingProcess = false;
            }
        }

        /// <summary>
        /// Ignored while another batch upload or a reset is running; in that case callbackAction is
        /// not called.
        /// </summary>
        public void UploadInBatches(Dictionary<bool, Dictionary<string, string>> saveDictionaryByPrivacy, Action callbackAction = null)
        {
            if (isInUploadingProcess)
            {
                return;
            }

            CoroutineRunner.RunCoroutine(UploadInBatchesAsynch(saveDictionaryByPrivacy, callbackAction));
        }

        /// <summary>
        /// Uploads each privacy group as packages bounded by byte size and entry count. The
        /// checksum and timestamp are computed before the packages are sent, then uploaded at the
        /// end.
        /// </summary>
        IEnumerator UploadInBatchesAsynch(Dictionary<bool, Dictionary<string, string>> saveDictionaryByPrivacy, Action callbackAction = null)
        {
            isInUploadingProcess = true;

            // Calculating checksum and save timestamp info
            string checksum;
            string timestamp;
            // Also stores the checksum, timestamp and player id in PlayerPrefs, so local metadata
            // already matches the data being uploaded.
            CalculatePlayerSaveGameInfo(out checksum, out timestamp);

            int privacyIndex = 0;
            while (privacyIndex < saveDictionaryByPrivacy.Count)
            {
                var playfabPackage = new Dictionary<string, string>();
                int currentPacketsNumber = 0;
                int currentSize = 0;
                int amountOfRetries = 3;

                var entry = saveDictionaryByPrivacy.ElementAt(privacyIndex);
                var isPrivate = entry.Key;
                var saveDictionary = entry.Value;

                for (int i = 0; i < saveDictionary.Count; i++)
                {
                    var keypair = saveDictionary.ElementAt(i);
                    // Size estimate of two bytes per character.
                    int elementSize = keypair.Value.Length * 2;
                    // The comparison is strict. With a limit of 100 and a package at 90, a
                    // 10-character entry (20 bytes) fails, so the package is sent and the entry
                    // starts a new one with size 20 and count 1. An entry larger than the limit
                    // ends up alone in a package.
                    if (currentSize + elementSize < SaveFileUtils.MAX_PACKAGE_SIZE)
                    {
                        playfabPackage.Add(keypair.Key, keypair.Value);
                        currentSize += elementSize;
                        currentPacketsNumber++;

                        // A package is also sent when it reaches the maximum number of entries,
                        // even if it is under the size limit.
                        if (currentPacketsNumber == SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED)
                        {
                            while (isUploadingData)
                            {
                                yield return null;
                            }
                            // UploadDataWithRetries copies the package before sending, which is
                            // why clearing it right afterwards does not change the data in flight.
                            UploadDataWithRetries(playfabPackage, isPrivate, amountOfRetries);
                            currentSize = 0;
                            playfabPackage.Clear();
                            currentPacketsNumber = 0;
                        }
                    }
                    else
                    {
                        while (isUploadingData)
                        {
                            yield return null;
                        }

                        // If the package is still empty here (the first entry is already too
                        // large), SetPlayfabUserData rejects the empty data and nothing is sent
                        // for this call.
                        UploadDataWithRetries(playfabPackage, isPrivate, amountOfRetries);
                        currentSize = 0;
                        playfabPackage.Clear();

                        playfabPackage.Add(keypair.Key, keypair.Value);
                        currentSize += elementSize;
                        currentPacketsNumber = 1;
                    }
                }

                // Sends the last partial package of this privacy group.
                if (currentSize > 0)
                {
                    while (isUploadingData)
                    {
                        yield return null;
                    }
                    UploadDataWithRetries(playfabPackage, isPrivate, amountOfRetries);
                }
                privacyIndex++;
            }

            // Atempt to Upload Checksum and save timestamp info
            CoroutineRunner.RunCoroutine(CalculateAndSetPlayerSaveGameInfo(checksum, timestamp));

            // Waits for the last request before the callback runs and batch uploads are allowed
            // again.
            while (isUploadingData)
            {
                yield return null;
            }

            if (callbackAction != null)
            {
                callbackAction();
            }
            isInUploadingProcess = false;
        }

        /// <summary>
        /// Sends one package, retrying on failure with one fewer retry each time. Starting at 3, up
        /// to three sends happen; every failure shows the Wi-Fi warning. If the gate is busy,
        /// SetPlayfabUserData returns false and no retry is scheduled.
        /// </summary>
        private void UploadDataWithRetries(Dictionary<string, string> playfabPackage, bool IsPrivate, int retries)
        {
            if (retries > 0)
            {
                // Copy taken so the retry closure keeps the data even after the caller clears its
                // dictionary.
                playfabPackage = new Dictionary<string, string>(playfabPackage);
                Action retry = () =>
                {
                    // The decrement changes the captured variable, so the next attempt gets one
                    // fewer retry.
                    UploadDataWithRetries(playfabPackage, IsPrivate, retries -= 1);
                    CoroutineRunner.RunCoroutine(ShowWifiWarning());

                };
                SetPlayfabUserData(playfabPackage, null, null, retry, IsPrivate);
            }
            else
            {
                CoroutineRunner.RunCoroutine(ShowWifiWarning());
            }


        }

        /// <summary>
        /// Returns false without sending when a request is already pending, when PlayFab is logged
        /// out, or when there is neither data nor keys to remove. Otherwise it takes the gate and
        /// returns true, including when the call throws, in which case the gate is released at
        /// once.
        /// </summary>
        private bool SetPlayfabUserData(Dictionary<string, string> playfabData, List<string> keysToRemove = null, Action OnSuccessAction = null, Action OnFailAction = null, bool IsPrivate = false)
        {
            if (isUploadingData)
            {
                return false;
            }

            if (!IsPlayfabConnected() || ((playfabData == null || playfabData.Count == 0) && (keysToRemove == null || keysToRemove.Count == 0)))
            {
                return false;
            }

            isUploadingData = true;

            UpdateUserDataRequest request = null;

            // A non-null key list turns the request into a removal; data and permission are only
            // set for writes.
            if (keysToRemove != null)
            {
                request = new UpdateUserDataRequest()
                {
                    KeysToRemove = new List<string>(keysToRemove)
                };
            }
            else
            {
                request = new UpdateUserDataRequest()
                {
                    Data = new Dictionary<string, string>(playfabData),
                    Permission = (!IsPrivate) ? UserDataPermission.Public : UserDataPermission.Private
                };

            }

            try
            {
                PlayFabClientAPI.UpdateUserData(request, (result) =>
                {
                    isUploadingData = false;

                    if (OnSuccessAction != null)
                    {
                        OnSuccessAction();
                    }
                }, (error) =>
                {
                    isUploadingData = false;

                    if (OnFailAction != null)
                    {
                        OnFailAction();
                    }
                });
            }
            catch (Exception)
            {
                isUploadingData = false;
            }

            return true;
        }


        /// <summary>
        /// Loads user data from PlayFab
        /// </summary>
        private void LoadUserData()
        {
            Events.EventSystem.Dispatch(LoadingEvents.SaveGameLoading);

            // Starts from the local timestamp; the download branch below replaces it with the
            // server timestamp.
            LastPlayDateTime = JsonUtilityX.String2DateTime(PlayerPrefs.GetString(PLAYER_SAVE_GAME_TIMESTAMP_KEY));

            bool shouldGetSaveGameFromPlayfab = true;
            bool playfabPlayerIdChanged = false;

            //You can use only local saves by a flag
            if (Settings.Instance.UserSettingsData.ShouldUseLocalSaves())
            {
                shouldGetSaveGameFromPlayfab = false;
            }
            else
            {
                string savedPlayfabID = PlayerPrefs.GetString(PLAYER_SAVE_GAME_PLAYER_ID_KEY);
                // A change means the stored id is null, or is non-empty and differs from the
                // current id. An empty stored id (never saved) is not a change. For example,
                // stored A and current B is a change; stored empty is not.
                if (savedPlayfabID == null || (savedPlayfabID != null && savedPlayfabID.Length > 0 && savedPlayfabID != this.PlayerBasicInfo.PlayfabId))
                {
                    playfabPlayerIdChanged = true;
                }

                // Computed once and used by both comparisons below.
                var localChecksum = SaveManager.SaveManager.CalculateSaveGameChecksum();

                // The timestamp comparison runs only for the same account and only when the server
                // returned both a checksum and a timestamp.
                if (!playfabPlayerIdChanged && playerSaveGameInfo[PlayerSaveGameKeyType.Checksum].Length > 0 && playerSaveGameInfo[PlayerSaveGameKeyType.Timestamp].Length > 0)
                {
                    string savedChecksum = PlayerPrefs.GetString(PLAYER_SAVE_GAME_CHECKSUM_KEY);
                    string savedTimestamp = PlayerPrefs.GetString(PLAYER_SAVE_GAME_TIMESTAMP_KEY);

                    // Without a local checksum, the server checksum is used, so the test below is
                    // between the current local save and the server's.
                    if (savedChecksum == null || savedChecksum.Length == 0)
                    {
                        savedChecksum = playerSaveGameInfo[PlayerSaveGameKeyType.Checksum];
                    }

                    if (savedTimestamp != null && savedTimestamp.Length > 0)
                    {
                        // LocalDateTime here is parsed from the server metadata and SavedDateTime
                        // from PlayerPrefs. The download is skipped when the local time is equal
                        // or later and the checksums match, or the save comes from an older
                        // version.
                        DateTime? LocalDateTime = JsonUtilityX.String2DateTime(playerSaveGameInfo[PlayerSaveGameKeyType.Timestamp]);
                        DateTime? SavedDateTime = JsonUtilityX.String2DateTime(savedTimestamp);

                        if (SavedDateTime.HasValue && LocalDateTime.HasValue && DateTime.Compare(SavedDateTime.Value, LocalDateTime.Value) >= 0)
                        {
                            //New local timestamp is ahead the last one. Check checksum to see if it is necessary to download it again
                            if (localChecksum.Length > 0)
                            {
                                if (localChecksum == savedChecksum || GameVersionUtils.IsSavedGameFromOlderVersion())
                                {
                                    // It is the same savegame. No need to download it again
                                    shouldGetSaveGameFromPlayfab = false;
                                }
                            }
                        }

                        // Set whatever the result above, which skips the checksum-only fallback
                        // below. That fallback therefore only runs when no local timestamp was
                        // stored.
                        playfabPlayerIdChanged = true;
                    }
                }

                // Fallback for older versions that don't have timestamp
                if (shouldGetSaveGameFromPlayfab && !playfabPlayerIdChanged)
                {
                    // Compares checksums only, for saves that have no timestamp.
                    string savedChecksum = PlayerPrefs.GetString(PLAYER_SAVE_GAME_CHECKSUM_KEY);
                    if (savedChecksum != null && savedChecksum.Length > 0)
                    {
                        if (localChecksum.Length > 0)
                        {
                            if (localChecksum == savedChecksum || GameVersionUtils.IsSavedGameFromOlderVersion())
                            {
                                // It is the same savegame. No need to download it again
                                shouldGetSaveGameFromPlayfab = false;
                            }
                        }
                    }
                }
            }

            if (shouldGetSaveGameFromPlayfab)
            {
                // The last play time follows the server copy that is about to be loaded.
                DateTime? SavedDateTime = JsonUtilityX.String2DateTime(playerSaveGameInfo[PlayerSaveGameKeyType.Timestamp]);
                LastPlayDateTime = SavedDateTime;

                CoroutineRunner.RunCoroutine(GetPlayfabUserData());
            }
            else // Local game it's better
            {
                // Local save kept: basic info is refreshed from it and saving is re-enabled.
                CopyPlayerBasicInfoFromUserSave();
                AllowSaving = true;
                SocialEventManager.DispatchPlayerSaveGameLoaded(true);
            }

            // Dispatched on both paths, which ends any Facebook status change in progress.
            SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
        }

        /// <summary>
        /// Reads only the basic info key of the given account (or the current one). An empty result
        /// keeps the local save and uploads it to that account; otherwise the decoded values fill
        /// OnlinePlayerBasicInfo and the merge options view opens.
        /// </summary>
        private IEnumerator GetPlayfabBasicUserInformaton(string userPlayfabID = null)
        {
            if (!IsPlayfabConnected())
            {
                yield return null;
            }

            var userSaveKeys = new List<string>();
            userSaveKeys.Add("PlayerBasicInfoSaveData.gd0");

            var request = new GetUserDataRequest
            {
                PlayFabId = (!String.IsNullOrEmpty(userPlayfabID)) ? userPlayfabID : PlayerBasicInfo.PlayfabId,
                Keys = userSaveKeys
            };
            // Throttle example: last call at 10.0 s and now at 11.5 s gives 1.5 <= 2, so the
            // coroutine waits 0.5 s before sending.
            float currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
            if (currentWaitBetweenGetUserDataCalled <= waitBetweenGetUserDataCalled)
            {
                yield return new WaitForSeconds(waitBetweenGetUserDataCalled - currentWaitBetweenGetUserDataCalled);
            }
            lastTimeGetUserDataCalled = Time.unscaledTime;
            try
            {
                PlayFabClientAPI.GetUserData(request, (result) =>
                {
                    if (result.Data == null || result.Data.Count == 0)
                    {
                        // The other account has no basic info, so only its id is recorded before
                        // the local save is kept.
                        OnlinePlayerBasicInfo = new PlayerBasicInfo();
                        OnlinePlayerBasicInfo.PlayfabId = request.PlayFabId;
                        SwitchPlayfabIDs = false;
                        TakeLocalSaveGameOnFacebookConnected();
                    }
                    else
                    {
                        PlayerBasicInfoSaveData PlayerBasicInfoSaveDataObject = new PlayerBasicInfoSaveData();

                        // The stored value is decompressed after its first character is skipped,
                        // then parsed as JSON into the save data object.
                        JsonUtility.FromJsonOverwrite(SaveFileUtils.DecompressSaveFileString(result.Data[userSaveKeys[0]].Value.Substring(1)), PlayerBasicInfoSaveDataObject);

                        OnlinePlayerBasicInfo.PlayfabId = request.PlayFabId;
                        OnlinePlayerBasicInfo.Level = PlayerBasicInfoSaveDataObject.playerLevel;
                        OnlinePlayerBasicInfo.ParkValue = PlayerBasicInfoSaveDataObject.parkValue;
                        OnlinePlayerBasicInfo.Coins = PlayerBasicInfoSaveDataObject.coins;
                        OnlinePlayerBasicInfo.Tickets = PlayerBasicInfoSaveDataObject.tickets;
                        SwitchPlayfabIDs = false;
                        // The Wi-Fi warning is removed so the merge view is not hidden behind it.
                        // The view receives whether Facebook is the active identity.
                        if (ViewManager.Instance.IsActiveView(ViewID.WifiConnectionRequiredView))
                        {
                            ViewManager.Instance.RemoveView(ViewID.WifiConnectionRequiredView);
                        }
                        ViewManager.Instance.AddView(ViewID.ProfileMergeOptionsView, IsFacebookConnectionActive);
                        // The HUD is cleared only once the park has been entered.
                        if (hasEnteredPark)
                        {
                            Views.MainHUDView.ClearScreen();
                        }
                    }
                }, (error) =>
                {
                    // A failed read ends the switch and closes the game with a localized error.
                    SwitchPlayfabIDs = false;
                    SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
                    ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_title_data_problem"), "SocialPlatformsManager:GetPlayfabBasicUserInformaton");
                }
                );
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Downloads every key (Keys is null) for the account and replaces the local saves.
        /// Starting at 3 tries, up to four requests are made before failure is reported, each
        /// spaced by the shared throttle.
        /// </summary>
        private IEnumerator GetPlayfabUserData(string userPlayfabID = null, int numberOfTries = 3)
        {
           
            if (!IsPlayfabConnected())
            {
                yield return null;
            }

            float currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
            if (currentWaitBetweenGetUserDataCalled <= waitBetweenGetUserDataCalled)
            {
                yield return new WaitForSeconds(waitBetweenGetUserDataCalled - currentWaitBetweenGetUserDataCalled);
            }
            lastTimeGetUserDataCalled = Time.unscaledTime;

            GetUserDataRequest request = new GetUserDataRequest
            {
                PlayFabId = (!String.IsNullOrEmpty(userPlayfabID)) ? userPlayfabID : PlayerBasicInfo.PlayfabId,
                Keys = null
            };

            try
            {
                PlayFabClientAPI.GetUserData(request, (result) =>
                {
                    if (result.Data != null && result.Data.Count > 0)
                    {
                        try
                        {
                            // Downloaded packets are merged back into whole saves before replacing
                            // the local ones. The metadata is then recomputed and uploaded so the
                            // server checksum matches the new local save. Exceptions here are
                            // ignored, and loading still reports success.
                            var mergedDictionary = new Dictionary<string, string>(SocialPlatformsUtil.MergeDownloadedPackets(result.Data));
                            SaveManager.SaveManager.ReplaceAllLocalSaves(mergedDictionary);
                            CopyPlayerBasicInfoFromUserSave();
                            CoroutineRunner.RunCoroutine(CalculateAndSetPlayerSaveGameInfo());

                        }
                        catch (Exception) { }

                    }

                    // Also reached when the account has no data, so a new account starts from the
                    // current local state.
                    AllowSaving = true;
                    SocialEventManager.DispatchPlayerSaveGameLoaded(true);
                },
                error =>
                {
                    if (numberOfTries > 0)
                    {

                        numberOfTries = numberOfTries - 1;
                        CoroutineRunner.RunCoroutine(GetPlayfabUserData(userPlayfabID, numberOfTries));
                    }
                    else
                    {
                        AllowSaving = true;
                        SocialEventManager.DispatchPlayerSaveGameLoaded(false);
                    }
                }
                );
            }
            catch (Exception)
            {

                if (numberOfTries > 0)
                {
                    numberOfTries = numberOfTries - 1;
                    CoroutineRunner.RunCoroutine(GetPlayfabUserData(userPlayfabID, numberOfTries));
                }
                else
                {
                    AllowSaving = true;
                    SocialEventManager.DispatchPlayerSaveGameLoaded(false);
                }
            }
        }

        /// <summary>
        /// Updates level, park value, coins and tickets from the local basic info save; nothing
        /// changes when that save is empty.
        /// </summary>
        private void CopyPlayerBasicInfoFromUserSave()
        {
            var playerBasicInfoData = new PlayerBasicInfoSaveData();
            var loadedDataString = SaveManager.SaveManager.LoadBySaveDataName(PlayerBasicInfo.PlayerBasicInfoSaveKey);
            if (loadedDataString.Length > 0)
            {
                JsonUtility.FromJsonOverwrite(loadedDataString, playerBasicInfoData);

                PlayerBasicInfo.Level = playerBasicInfoData.playerLevel;
                PlayerBasicInfo.ParkValue = playerBasicInfoData.parkValue;
                PlayerBasicInfo.Coins = playerBasicInfoData.coins;
                PlayerBasicInfo.Tickets = playerBasicInfoData.tickets;
            }
        }

        #endregion

        /// <summary>
        /// This method check if the Facebook RESD wrapper is ready and the
        /// You are logged in
        /// </summary>
        /// <returns><c>true</c>, if facebook connected was ised, <c>false</c> otherwise.</returns>
        public bool IsFacebookConnected()
        {
            // Requires both an initialized SDK and the game-side connection flag.
            return SA_Singleton<SPFacebook>.Instance.IsInited && IsFacebookConnectionActive;
        }

        /// <summary>
        /// Disconnecting asks for confirmation first; connecting goes straight to the internet
        /// check.
        /// </summary>
        public void ToggleFacebookConnectionStatus()
        {
            if (IsFacebookConnectionActive)
            {
                GameDialog toggleFacebookDialog = new GameDialog(Localization.Instance.GetLocalizedString("popup__facebook_disconnect__message"));
                toggleFacebookDialog.title = Localization.Instance.GetLocalizedString("popup__facebook_disconnect__title");

                toggleFacebookDialog.acceptButtonCallback = AcceptToggleFacebookConnectionStatus;
                toggleFacebookDialog.acceptButtonString = Localization.Instance.GetLocalizedString("generic__yes");
                toggleFacebookDialog.closeButtonCallback = RefuseToggleFacebookConnectionStatus;

                ViewManager.Instance.AddView(ViewID.GameDialog, toggleFacebookDialog);
            }
            else
            {
                CoroutineRunner.RunCoroutine(CheckInternetConnectionAndToggleFacebookConnectionStatus());
            }
        }

        void AcceptToggleFacebookConnectionStatus(System.Object data)
        {
            ViewManager.Instance.RemoveView(ViewID.GameDialog);
            CoroutineRunner.RunCoroutine(CheckInternetConnectionAndToggleFacebookConnectionStatus());
        }

        void RefuseToggleFacebookConnectionStatus(System.Object data)
        {
            ViewManager.Instance.RemoveView(ViewID.GameDialog);
        }

        /// <summary>
        /// Polls the connection check once per second until it reports done. Without internet the
        /// game closes; otherwise the toggle goes ahead.
        /// </summary>
        private IEnumerator CheckInternetConnectionAndToggleFacebookConnectionStatus()
        {
            ConnectionManager.StartCheckForInternetConnection(string.Empty);
            WaitForSeconds waitForSecondsInstance = new WaitForSeconds(1f);
            while (!ConnectionManager.checkingDone)
            {
                yield return waitForSecondsInstance;
            }

            if (!ConnectionManager.hasInternetConnection)
            {
                ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_no_internet_connection"), "SocialPlatformsManager:CheckInternetConnectionAndToggleFacebookConnectionStatus");
            }
            else
            {
                DoToggleFacebookConnectionStatus();
            }
        }

        /// <summary>
        /// Ignored during loading screens. It locks the toggle, marks an identity switch, saves
        /// basic info and uploads local saves under the current account, then either disconnects
        /// Facebook and logs in again with the fallback id, or starts Facebook login.
        /// </summary>
        private void DoToggleFacebookConnectionStatus()
        {
            if (IsInLoadingScreen)
                return;
            
            canManageFacebookConnection = false;

            SocialEventManager.DispatchFacebookStatusChangeInitiated(true);
            SwitchPlayfabIDs = true;

            Action forceLocalSaveAction = () =>
            {
                // Saving is stopped before the switch so no data is written to the wrong account
                // while it changes.
                AllowSaving = false;
                if (IsFacebookConnectionActive)
                {
                    DisconnectFacebook();
                    // With IsFacebookConnectionActive now false, the login credentials fall back
                    // to the gaming network id or the local device id, and the returned PlayFab id
                    // is adopted.
                    LoginToPlayfab(UploadLocalDataOnDisconnectFromFacebook, true);
                }
                else
                {
                    InitFacebook();
                }
            };

            SavePlayerBasicInfo();
            localUserSavegame = SaveManager.SaveManager.GetAllLocalSaves();

            if (socialManager != null)
            {
                ForceLocalGameUpload(forceLocalSaveAction);
            }
            else
            {
                // Without a SocialManager there is nothing to upload, so the switch starts at
                // once.
                forceLocalSaveAction();
            }

        }

        /// <summary>
        /// This method logsout from Facebook. After this call the player will be anonymous player again
        /// </summary>
        public void DisconnectFacebook()
        {
            IsFacebookConnectionActive = false;
            Data.Settings.Instance.UserSettingsData.facebookAuthenticated = false;
            Data.Settings.Instance.SaveSettings(Data.Settings.Instance.UserSettingsData);
            CleanFriendsList(SocialNetworkType.Facebook);
            SocialEventManager.DispatchFacebookAuthenticated(false);
        }

        /// <summary>
        /// Initializes Facebook SDK and saves connection data.
        /// </summary>
        public void InitFacebook()
        {
            if (!SA_Singleton<SPFacebook>.Instance.IsInited)
            {
                SPFacebook.OnInitCompleteAction += OnInitFacebook;
                SA_Singleton<SPFacebook>.Instance.Init();
            }
            else
            {
                if (!SA_Singleton<SPFacebook>.Instance.IsLoggedIn)
                {
                    SPFacebook.OnAuthCompleteAction += OnAuthFacebook;
                    SA_Singleton<SPFacebook>.Instance.Login();
                }
                else
                {
                    OnAuthFacebook(null); //If this label is triggered, it means a previous session where Facebook data exists!
                }
            }
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself first, so a later init does not call it again.
        /// </summary>
        private void OnInitFacebook()
        {
            SPFacebook.OnInitCompleteAction -= OnInitFacebook;
            if (!SA_Singleton<SPFacebook>.Instance.IsLoggedIn)
            {
                SPFacebook.OnAuthCompleteAction += OnAuthFacebook;
                SA_Singleton<SPFacebook>.Instance.Login();
            }
            else
            {
                // If the player is logged in, but not marked on the game as FBauthenticated, means that the user has 
                // been logged out on the JSON directly. We should force a logout
                if (!Data.Settings.Instance.UserSettingsData.facebookAuthenticated && !facebookAuthenticatedEarlier)
                {
                    SA_Singleton<SPFacebook>.Instance.Logout();
                    SPFacebook.OnAuthCompleteAction += OnAuthFacebook;
                    SA_Singleton<SPFacebook>.Instance.Login();
                }
                else
                {
                    OnAuthFacebook(null); //If this label is triggered, it means a previous session where Facebook data exists!
                }
            }
        }

        /// <summary>
        /// A callback method for using once the player is authenticated by FB.
        /// </summary>
        /// <param name="result">Result.</param>
        private void OnAuthFacebook(FB_Result result)
        {
            SPFacebook.OnAuthCompleteAction -= OnAuthFacebook;
            bool IsLoggedIn = SA_Singleton<SPFacebook>.Instance.IsLoggedIn;

            if (IsLoggedIn)
            {
                IsFacebookConnectionActive = true;
                GetFacebookUserData();
            }

            if (SwitchPlayfabIDs && result != null)
            {
                if (((FB_LoginResult)result).IsCanceled || result.IsFailed)
                {
                    SwitchPlayfabIDs = false;
                }
            }

            // Marks that auth happened in this run, so OnInitFacebook will not force a logout on a
            // later init.
            facebookAuthenticatedEarlier = true;
            Data.Settings.Instance.UserSettingsData.facebookAuthenticated = IsLoggedIn;
            Data.Settings.Instance.SaveSettings(Data.Settings.Instance.UserSettingsData);
            SocialEventManager.DispatchFacebookAuthenticated(IsLoggedIn);
            LoginToPlayfabAndLoadPlayerData();
        }

        /// <summary>
        /// Calls a method in SA Singleton wrapper component to grab user data
        /// </summary>
        public void GetFacebookUserData()
        {
            SPFacebook.OnUserDataRequestCompleteAction += OnUserDataLoaded;
            SA_Singleton<SPFacebook>.Instance.LoadUserData();
        }

        private void OnUserDataLoaded(FB_Result result)
        {
            SPFacebook.OnUserDataRequestCompleteAction -= OnUserDataLoaded;
            // On success, the large profile image is requested and the player name is taken from
            // the Facebook first name.
            if (result.IsSucceeded)
            {
                //Getting profile image as well
                SA_Singleton<SPFacebook>.Instance.userInfo.LoadProfileImage(FB_ProfileImageSize.large);
                SA_Singleton<SPFacebook>.Instance.userInfo.OnProfileImageLoaded += OnProfilePictureLoaded;
                this.PlayerBasicInfo.PlayerName = SA_Singleton<SPFacebook>.Instance.userInfo.FirstName;
            }
        }

        /// <summary>
        /// If the user profile image is well received by FB, send an event to save that image in disk
        /// </summary>
        /// <param name="userInfo">User info.</param>
        private void OnProfilePictureLoaded(FB_UserInfo userInfo)
        {
            // One-shot handler. The image is dispatched only when the texture is available.
            SA_Singleton<SPFacebook>.Instance.userInfo.OnProfileImageLoaded -= OnProfilePictureLoaded;
            Texture2D tex = userInfo.GetProfileImage(FB_ProfileImageSize.large);

            if (tex != null)
            {
                SocialEventManager.DispatchPlayerProfileLoaded(tex);
            }
        }

        /// <summary>
        /// Gets the player profile picture, if any.
        /// </summary>
        /// <returns>The player profile picture.</returns>
        public Sprite GetPlayerProfilePicture()
        {
            Sprite profileSprite = null;
            if (SA_Singleton<SPFacebook>.Instance != null && SA_Singleton<SPFacebook>.Instance.userInfo != null)
            {
                //Getting user FB profile image.
                Texture2D texture = SA_Singleton<SPFacebook>.Instance.userInfo.GetProfileImage(FB_ProfileImageSize.large);
                if (texture != null)
                {
                    Rect rect = new Rect(0, 0, texture.width, texture.height);
                    profileSprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f));
                }
            }

            return profileSprite;
        }

        #endregion

        public void OnFacebookLikeButtonPressed()
        {
            // Opens the page in the installed app when its package is found, otherwise in the
            // browser.
            if (CheckIfPackageAppIsPresent(FacebookAppPackageName))
            {
                //App Link and Redirect
                Application.OpenURL("fb://page/000000000000000");
            }
            else
            {
                //Web Link and redirect
                Application.OpenURL("https://www.facebook.com/000000000000000");
            }
        }

        /// <summary>
        /// Checks for a required package app
        /// </summary>
        /// <returns><c>true</c>, if if package app is presen was checked, <c>false</c> otherwise.</returns>
        /// <param name="package">Package.</param>
        private bool CheckIfPackageAppIsPresent(string package)
        {
            AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");

            //Check if Facebook is installed:
            AndroidJavaObject pm = ca.Call<AndroidJavaObject>("getPackageManager");
            AndroidJavaObject installed = pm.Call<AndroidJavaObject>("getInstalledPackages", 0);
            int count = installed.Call<int>("size");

            for (int i = 0; i < count; i++)
            {
                AndroidJavaObject installedObject = installed.Call<AndroidJavaObject>("get", i);
                string packageString = installedObject.Get<string>("packageName");
                if (packageString.CompareTo(package) == 0)
                {
                    return true; //installed
                }
            }
            return false; //not installed
        }

        private void CleanFriendsList(SocialNetworkType socialNetworkLost)
        {
            // Iterates over a copy, because removing from the list being iterated would skip
            // entries.
            var friendListCopy = new List<FriendInfo>(friendsList);

            for (int i = 0; i < friendListCopy.Count; i++)
            {
                if (socialNetworkLost == friendListCopy[i].SocialNetworkOrigin)
                {
                    friendsList.Remove(friendListCopy[i]);
                }
            }
        }

        /// <summary>
        /// ParkLoading blocks saving. ParkBeingEntered re-enables saving, uploads local saves and
        /// starts analytics; HasLoadedAtLeastOnce is set last so StartAnalytics still sees the
        /// first entry. ParkEntered only records that the park was entered.
        /// </summary>
        public void HandleEvent(IComparable gameEvent, object data)
        {
            if (gameEvent is GameStateEvent)
            {
                switch ((GameStateEvent)gameEvent)
                {
                    case GameStateEvent.ParkLoading:
                        SaveManager.SaveManager.isAllowedToSave = false;
                        IsInLoadingScreen = true;
                        break;
                    case GameStateEvent.ParkBeingEntered:
                        SaveManager.SaveManager.isAllowedToSave = true;
                        IsInLoadingScreen = false;
                        // Runs after IsInLoadingScreen is cleared, so CanUploadData's
                        // loading-screen check passes.
                        HandleUploadSavesOnParkEntered();
                        StartAnalytics();
                        HasLoadedAtLeastOnce = true;
                        break;
                    case GameStateEvent.ParkEntered:
                        hasEnteredPark = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Event sending starts on every park entry, but the friend and connection subscriptions
        /// and the first connection reports happen only on the first entry.
        /// </summary>
        private void StartAnalytics()
        {
            AnalyticsWrapper.StartSendingEvents();

            if (HasLoadedAtLeastOnce) return;

            // Friends fetched before the first park entry are reported now, since their retrieval
            // event has already passed.
            if (friendsList.Count > 0)
            {
                SendFriendsAnalytics();
            }

            SocialEventManager.OnFriendsRetrieved += SendFriendsAnalytics;
            OnAccountFinishedLoading();
            SocialEventManager.OnFacebookAuthenticated += SendFacebookConnectionAnalytics;
            SocialEventManager.OnGamingCenterAuthenticated += SendGameCenterConnectionAnalytics;
        }

        public void OnAccountFinishedLoading()
        {
            // The connection analytics are sent only once, before the first load is marked.
            if (HasLoadedAtLeastOnce) return;

            SendGameCenterConnectionAnalytics(true);
            SendFacebookConnectionAnalytics(true);
        }

        /// <summary>
        /// iOS sends the first-time flag as a string and Android as a bool. On every connected
        /// platform the account is then marked as having connected.
        /// </summary>
        public void SendGameCenterConnectionAnalytics(bool success)
        {
            if (IsGamingNetworkConnected())
            {
                bool firstTimeConnected = !Account.Instance.HasConnectedToGamingNetwork;
                string eventName;
                Dictionary<string, object> eventData;
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    eventName = AnalyticsConstants.GamingCenterConnectedEventName;
                    eventData = new Dictionary<string, object> {

                    {"gCConnectFirstTime", firstTimeConnected.ToString()}
                };

                    AnalyticsWrapper.SendEvent(eventName, eventData);

                }
                else if (Application.platform == RuntimePlatform.Android)
                {
                    eventName = AnalyticsConstants.GooglePlayConnectedEventName;
                    eventData = new Dictionary<string, object>
                {
                    {"gPConnectFirstTime", firstTimeConnected}
                };
                    AnalyticsWrapper.SendEvent(eventName, eventData);
                }
                Account.Instance.HasConnectedToGamingNetwork = true;
            }
        }

        public void SendFacebookConnectionAnalytics(bool isFbLoggedIn)
        {
            // Sends the first-time flag and the current friend count, then marks the account as
            // having connected to Facebook.
            if (IsFacebookConnected())
            {
                bool firstTimeConnected = !Account.Instance.HasConnectedToFacebook;
                string eventName = AnalyticsConstants.FacebookConnectedEventName;
                var eventData = new Dictionary<string, object> {
					{ "fBConnectFirstTime", firstTimeConnected},
					{"fBFriendCount", friendsList.Count}
				};

                AnalyticsWrapper.SendEvent(eventName, eventData);

                Account.Instance.HasConnectedToFacebook = true;


            }
        }

        private void SendFriendsAnalytics()
        {
            string eventName = AnalyticsConstants.SocialFriendsEventName;
            var eventData = new Dictionary<string, object> {
                {"friendCount", friendsList.Count}
            };
            AnalyticsWrapper.SendEvent(eventName, eventData);
        }

        /// <summary>
        /// Uploads the local saves once the player enters the park.
        /// </summary>
        private void HandleUploadSavesOnParkEntered()
        {
            SaveManager.SaveManager.CheckLocalSavesBeforeUpload();
            localUserSavegame = SaveManager.SaveManager.GetAllLocalSaves();
            ForceLocalGameUpload(null);
        }

        #region PlayerSaveGameInfoMethods

        /// <summary>
        /// Saves player basic information like number of coins and tickets locally.
        /// </summary>
        public void SavePlayerBasicInfo()
        {
            this.PlayerBasicInfo.Save();
        }

        /// <summary>
        /// Taking the local save game if player it not with Facebook connected
        /// </summary>
        public void TakeLocalSaveGameOnFacebookConnected(bool overrideLoadingScreen = false)
        {
            Action forceLocalSaveAction = () =>
            {
                SocialAccountLinkingManager.LinkAllSocialAccounts(CompleteInitialization);
                canManageFacebookConnection = true;
            };

            canManageFacebookConnection = false;

            AllowSaving = true;
            this.PlayerBasicInfo.Copy(OnlinePlayerBasicInfo);
            OnlinePlayerBasicInfo = new PlayerBasicInfo();

            localUserSavegame = SaveManager.SaveManager.GetAllLocalSaves();
            ForceLocalGameUpload(forceLocalSaveAction, overrideLoadingScreen);
        }

        /// <summary>
        /// Wipes local saves and metadata so the reload takes the server copy. In LoadUserData the
        /// stored player id now differs, or the empty checksum makes the fallback comparison fail;
        /// either way the download path runs.
        /// </summary>
        public void TakeServerSaveGameOnFacebookConnected()
        {
            SaveManager.SaveManager.ResetAllSaves();
            
            PlayerPrefs.SetString(PLAYER_SAVE_GAME_CHECKSUM_KEY, string.Empty);
            PlayerPrefs.SetString(PLAYER_SAVE_GAME_TIMESTAMP_KEY, string.Empty);

            AllowSaving = false;
            canManageFacebookConnection = true;

            SetPlayerBasicInfo();
            Events.EventSystem.Dispatch(Evrivik.RCTM.GameState.GameStateEvent.ReloadParkRequested);
        }

        /// <summary>
        /// Sets the player basic info.
        /// </summary>
        public void SetPlayerBasicInfo()
        {
            AllowSaving = false;
            this.PlayerBasicInfo.Copy(OnlinePlayerBasicInfo);
            OnlinePlayerBasicInfo = new PlayerBasicInfo();
        }

        /// <summary>
        /// Resets the cached metadata to empty strings, then requests the timestamp, checksum and
        /// version keys of the current account. Each value found is copied, and the version goes to
        /// GameVersionUtils. A PlayFab error or a thrown exception calls errorCallback.
        /// </summary>
        private IEnumerator RetrievePlayerSaveGameInfo(Action successCallback = null, Action errorCallback = null)
        {
            Events.EventSystem.Dispatch(LoadingEvents.AccountLoading);

            playerSaveGameInfo[PlayerSaveGameKeyType.Timestamp] = string.Empty;
            playerSaveGameInfo[PlayerSaveGameKeyType.Checksum] = string.Empty;

            GetUserDataRequest request = new GetUserDataRequest
            {
                PlayFabId = PlayerBasicInfo.PlayfabId,
            };

            List<string> keys = new List<string>();
            keys.Add(PLAYER_SAVE_GAME_TIMESTAMP_KEY);
            keys.Add(PLAYER_SAVE_GAME_CHECKSUM_KEY);
            keys.Add(PLAYER_SAVE_GAME_VERSION_KEY);
            request.Keys = keys;

            float currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
            if (currentWaitBetweenGetUserDataCalled <= waitBetweenGetUserDataCalled)
            {
                yield return new WaitForSeconds(waitBetweenGetUserDataCalled - currentWaitBetweenGetUserDataCalled);
            }
            lastTimeGetUserDataCalled = Time.unscaledTime;

            try
            {
                PlayFabClientAPI.GetUserData(request, (result) =>
                {
                    if (result.Data != null && result.Data.Count > 0)
                    {
                        if (result.Data.ContainsKey(PLAYER_SAVE_GAME_CHECKSUM_KEY))
                        {
                            UserDataRecord userDataRecord = result.Data[PLAYER_SAVE_GAME_CHECKSUM_KEY];
                            if (userDataRecord != null && userDataRecord.Value != null)
                            {
                                playerSaveGameInfo[PlayerSaveGameKeyType.Checksum] = userDataRecord.Value;
                            }
                        }
                        if (result.Data.ContainsKey(PLAYER_SAVE_GAME_TIMESTAMP_KEY))
                        {
                            UserDataRecord userDataRecord = result.Data[PLAYER_SAVE_GAME_TIMESTAMP_KEY];
                            if (userDataRecord != null && userDataRecord.Value != null)
                            {
                                playerSaveGameInfo[PlayerSaveGameKeyType.Timestamp] = userDataRecord.Value;
                            }
                        }
                        if (result.Data.ContainsKey(PLAYER_SAVE_GAME_VERSION_KEY))
                        {
                            UserDataRecord userDataRecord = result.Data[PLAYER_SAVE_GAME_VERSION_KEY];
                            if (userDataRecord != null && userDataRecord.Value != null)
                            {
                                GameVersionUtils.SetCurrentSaveGameValues(userDataRecord.Value);
                            }
                        }
                    }

                    if (successCallback != null)
                    {
                        successCallback();
                    }
                },
                error =>
                {
                    if (errorCallback != null)
                    {
                        errorCallback();
                    }
                });
            }
            catch (Exception)
            {
                if (errorCallback != null)
                {
                    errorCallback();
                }
            }
        }

        /// <summary>
        /// The timestamp comes from TimeManager's last known time. The checksum is computed and
        /// stored only when the timestamp is non-empty. The player id is stored unless it is
        /// unknown, and PlayerPrefs is flushed before the version values are updated.
        /// </summary>
        private void CalculatePlayerSaveGameInfo(out string checksum, out string timestamp)
        {
            timestamp = JsonUtilityX.DateTime2String(TimeManager.Instance.GetLastKnownDateTime());

            if (timestamp.Length > 0)
            {
                checksum = SaveManager.SaveManager.CalculateSaveGameChecksum();
                PlayerPrefs.SetString(PLAYER_SAVE_GAME_CHECKSUM_KEY, checksum);
                PlayerPrefs.SetString(PLAYER_SAVE_GAME_TIMESTAMP_KEY, timestamp);
            }
            else
            {
                checksum = string.Empty;
            }
            string PlayfabID = this.PlayerBasicInfo.PlayfabId;
            if (PlayfabID != null && PlayfabID != PlayerBasicInfo.UnknownPlayerId)
            {
                PlayerPrefs.SetString(PLAYER_SAVE_GAME_PLAYER_ID_KEY, PlayfabID);
            }
            PlayerPrefs.Save();

            GameVersionUtils.SetCurrentSaveGameValues();
        }

        /// <summary>
        /// Recomputes both values when either is missing, then uploads checksum, timestamp and
        /// version as private data once the gate is free.
        /// </summary>
        private IEnumerator CalculateAndSetPlayerSaveGameInfo(string checksum = null, string timestamp = null)
        {
            if (checksum == null || checksum.Length == 0 || timestamp == null || timestamp.Length == 0)
            {
                CalculatePlayerSaveGameInfo(out checksum, out timestamp);
            }

            Dictionary<string, string> dataToSave = new Dictionary<string, string>();
            dataToSave[PLAYER_SAVE_GAME_CHECKSUM_KEY] = checksum;
            dataToSave[PLAYER_SAVE_GAME_TIMESTAMP_KEY] = timestamp;
            dataToSave[PLAYER_SAVE_GAME_VERSION_KEY] = GameVersionUtils.GetGameVersionValueToSave();

            while (isUploadingData)
            {
                yield return null;
            }
            SetPlayfabUserData(dataToSave, null, null, null, true);
        }

        /// <summary>
        /// Deletes the coaster data from Playfab server.
        /// </summary>
        /// <param name="coasterSaveData">CoasterSaveData</param>
        public void DeleteCoasterDataFromServer (CoasterSaveData coasterSaveData)
        {
			string savePath = coasterSaveData.SAVE_PATH;

			if(savePath!=null && savePath.Length>0)
			{
				List<string> userSaveKeysToRemove = new List<string>();

				StringBuilder pathString = new StringBuilder(savePath);
				int pathStringBaseLength =  pathString.Length;
				for (int i = 0; i < SaveFileUtils.MAX_NUM_PACKAGES_SUPPORTED; i++)
				{
					userSaveKeysToRemove.Add(pathString.Append(i).ToString());
                    // Truncates the builder back to the base path so the next index replaces this
                    // one instead of being appended to it.
                    pathString.Remove(pathStringBaseLength, pathString.Length - pathStringBaseLength);
                }

				CoroutineRunner.RunCoroutine(RemovePlayfabUserDataKeys(userSaveKeysToRemove));

				SocialPlatformsUtil.RemovePublicKey(savePath);

				// Atempt to Upload Checksum and save timestamp info
				CoroutineRunner.RunCoroutine(CalculateAndSetPlayerSaveGameInfo());
			}
        }

        #endregion

        /// <summary>
        /// Adds the previous Playfab id to the list of ids known for the new Playfab account.
        /// </summary>
        private void OnPlayfabIdChanged(string oldValue, string newValue)
        {
            CoroutineRunner.RunCoroutine(TrackPlayfabIdChanges(oldValue, newValue));
        }

        /// <summary>
        /// Skipped when either id is unknown. It reads the new account's list of known ids and
        /// appends the old id if it is missing: "a,b" with old id c becomes "a,b,c"; with old id b
        /// nothing is written; an empty list becomes "c".
        /// </summary>
        private IEnumerator TrackPlayfabIdChanges(string oldValue, string newValue)
        {
            if (oldValue != PlayerBasicInfo.UnknownPlayerId && newValue != PlayerBasicInfo.UnknownPlayerId)
            {

                float currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
                // The elapsed time is rechecked after each wait, because another throttled call
                // may have run in the meantime.
                while (currentWaitBetweenGetUserDataCalled <= waitBetweenGetUserDataCalled)
                {
                    yield return new WaitForSeconds(waitBetweenGetUserDataCalled - currentWaitBetweenGetUserDataCalled);
                    currentWaitBetweenGetUserDataCalled = Time.unscaledTime - lastTimeGetUserDataCalled;
                }
                lastTimeGetUserDataCalled = Time.unscaledTime;
                List<string> playerIdsKey = new List<string>();
                playerIdsKey.Add(PLAYFAB_ASSOCIATED_IDS_KEY);

                GetUserDataRequest request = new GetUserDataRequest
                {
                    PlayFabId = newValue,
                    Keys = playerIdsKey
                };

                try
                {
                    PlayFabClientAPI.GetUserData(request, (result) =>
                    {
                        string payload = null;
                        if (result.Data != null && result.Data.Count > 0)
                        {
                            payload = result.Data[PLAYFAB_ASSOCIATED_IDS_KEY].Value;
                        }

                        if (payload == null)
                        {
                            payload = oldValue;
                        }
                        else
                        {
                            bool found = false;

                            var data = payload.Split(',');
                            if (data != null && data.Length > 0)
                            {

                                int length = data.Length;
                                for (int i = 0; i < length; i++)
                                {
                                    if (oldValue == data[i])
                                    {
                                        found = true;
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    payload += ',' + oldValue;
                                }
                                else
                                {
                                    payload = null;
                                }
                            }
                            else
                            {
                                payload = oldValue;
                            }
                        }

                        if (payload != null)
                        {
                            CoroutineRunner.RunCoroutine(FinishTrackPlayfabIdChanges(payload));
                        }
                    }, error =>
                    {

                    });
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Waits for the gate, then sends the removal; the result is not checked.
        /// </summary>
        private IEnumerator RemovePlayfabUserDataKeys(List<string> keysToRemove)
        {
            while (isUploadingData)
            {
                yield return null;
            }
            SetPlayfabUserData(null, keysToRemove);
        }

        /// <summary>
        /// Stores the list of ids as private data once no other request is in flight.
        /// </summary>
        private IEnumerator FinishTrackPlayfabIdChanges(string payload)
        {
            Dictionary<string, string> newLinkedPlayerIds = new Dictionary<string, string>();
            newLinkedPlayerIds[PLAYFAB_ASSOCIATED_IDS_KEY] = payload;

            while (isUploadingData)
            {
                yield return null;
            }
            SetPlayfabUserData(newLinkedPlayerIds, null, null, null, true);
        }

        /// <summary>
        /// Requires Initialize to have run, since socialManager is used without a null check.
        /// </summary>
        public void DoServerSave()
        {
            socialManager.SaveGame(null);
        }


        /// <summary>
        /// Shows the warning for two seconds of scaled time. Every failed attempt starts its own
        /// coroutine.
        /// </summary>
        private IEnumerator ShowWifiWarning()
        {
            ViewManager.Instance.AddView(ViewID.WifiConnectionRequiredView);
            yield return new WaitForSeconds(2);
            ViewManager.Instance.RemoveView(ViewID.WifiConnectionRequiredView);
        }

        /// <summary>
        /// Holds the local timestamp, or the server timestamp when LoadUserData chose to download.
        /// </summary>
        public DateTime? GetLastPlayedDateTime()
        {
            return LastPlayDateTime;
        }
    }
}
