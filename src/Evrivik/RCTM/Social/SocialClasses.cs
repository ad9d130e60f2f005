using Copper.Utils;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;

namespace Evrivik.RCTM.Social
{
	/// <summary>
	/// The BASIC information player.
	/// That's the minimum need to display a player
	/// </summary>
	public class PlayerBasicInfo : IEventObserver
	{
		public const string PlayerBasicInfoSaveKey = "PlayerBasicInfoSaveData.gd";
		/// <summary>
		/// The unknown player identifier, use for player without playfab ID.
		/// </summary>
		public const string UnknownPlayerId = "N/A";

		/// <summary>
		/// Triggered when PlayFab Id changed.
		/// </summary>
		public System.Action<string, string> OnPlayfabIdChanged;

		/// <summary>
		/// The playfab Id.
		/// </summary>
		[NonSerialized]
		private string playfabId = UnknownPlayerId;
		/// <summary>
		/// The playfab Id.
		/// </summary>
		public string PlayfabId {
			get { return playfabId; }
			set {
				var oldValue = playfabId;
				playfabId = (value == null || value.Length == 0) ? UnknownPlayerId : value;

				if(OnPlayfabIdChanged != null)
					OnPlayfabIdChanged(oldValue, playfabId);
			}
		}

		/// <summary>
		/// The player level.
		/// </summary>
		public int Level { get; set; }
		
		/// <summary>
		/// The Park value.
		/// </summary>
		public float ParkValue { get; set; }
		/// <summary>
		/// The amount of softcurrency the player own
		/// </summary>
		public int Coins;
		/// <summary>
		/// The amount of hardcurrency the player own
		/// </summary>
		public int Tickets;
		private string playerName = string.Empty;
		/// <summary>
		/// Set while the game loads (the Facebook name comes at each start), it is saved with the rest
		/// once the park is entered.
		/// </summary>
		public string PlayerName { get { return playerName; } set { playerName = value; if (!SocialPlatformsManager.Instance.IsInLoadingScreen) Save(); } }

		/// <summary>
		/// Initializes a new instance of the <see cref="Evrivik.RCTM.Social.PlayerBasicInfo"/> class.
		/// </summary>
		public PlayerBasicInfo()
		{
			EventSystem.Register(this, typeof(UIEvent));
		}

		~PlayerBasicInfo()
		{
			EventSystem.Unregister(this, typeof(UIEvent));
		}

		public void HandleEvent(System.IComparable gameEvent, object data)
		{
            if (gameEvent is UIEvent)
            {
				if ((UIEvent)gameEvent == UIEvent.CurrencyChanged)
				{
					Save();
				}
			}
		}

		/// <summary>
		/// Save player info to persistent data.
		/// </summary>
		public void Save()
		{
			if ( ! SimulationManager.Instance.isLoaded || ! Account.Instance.isLoaded || ! Wallet.Instance.isLoaded)
            {
                ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "PlayerBasicInfo:Save");
				return;
            }
		
			ParkValue = SimulationManager.Instance.ParkValue;
			Level = Account.Instance.PlayerLevel;
			Coins = Wallet.Instance.SoftCurrency;
			Tickets = Wallet.Instance.HardCurrency;

			SaveData<PlayerBasicInfo, PlayerBasicInfoSaveData>.CreateSaveDataObject(this).Save();
		}

		/// <summary>
		/// Load player info from persistent data.
		/// </summary>
		public void Load()
		{
			var saveData = SaveData<PlayerBasicInfo, PlayerBasicInfoSaveData>.LoadSaveData();
			if (saveData == null)  // In current implementation loading is done per object "PlayeInfo" is save after load 
				return;

			this.Level = saveData.playerLevel;
			this.ParkValue = saveData.parkValue;
		}

		/// <summary>
		/// Copy the specified playerInfo from original.
		/// </summary>
        /// <param name="original">Original.</param>
        public void Copy(PlayerBasicInfo original)
		{
			this.PlayfabId = original.PlayfabId;
			this.Level = original.Level;
			this.ParkValue = original.ParkValue;
			this.Coins = original.Coins;
			this.Tickets = original.Tickets;
		}
	}

	public class PlayerGiftingInfo
	{
		public const string PlayerGiftingInfoSaveKey = "PlayerGiftingInfoSaveData.gd";
	
		public Dictionary<string, string> mappingPlayerIDToDateTime = new Dictionary<string, string>();
		public void Load()
		{
			isLoaded = true;
	
			this.mappingPlayerIDToDateTime.Clear();
			PlayerGiftingInfoSaveData saveData = SaveData<PlayerGiftingInfo, PlayerGiftingInfoSaveData>.LoadSaveData();
			if (saveData == null)
			{
				saveData = new PlayerGiftingInfoSaveData();
				saveData.ForceSave();
				return;
			}
	
			for (int i = 0, count = saveData.playerID.Count; i < count; i++)
			{
				this.mappingPlayerIDToDateTime.Add(saveData.playerID[i], saveData.dateTimes[i]);
			}
		}

		private bool isLoaded;

		public void AddPlayerGifted(string playerID, DateTime? dateTime)
		{
		    if ( ! isLoaded) // Prevent corruption of input
		    {
                ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "PlayerGiftingInfo:AddPlayerGifted");
				return;
		    }
	
			if(!mappingPlayerIDToDateTime.ContainsKey(playerID))
			{
				mappingPlayerIDToDateTime.Add(playerID, string.Empty);
			}
	
			mappingPlayerIDToDateTime[playerID] = JsonUtilityX.DateTime2String(dateTime);
	
			SaveData<PlayerGiftingInfo, PlayerGiftingInfoSaveData>.CreateSaveDataObject(this).Save();
		}
	
		public bool CanGiftPlayer(FriendInfo frendInfo)
		{
			if (frendInfo != null && frendInfo.PlayfabInfo != null && !string.IsNullOrEmpty(frendInfo.PlayfabInfo.FriendPlayFabId))
			{
				var id = frendInfo.PlayfabInfo.FriendPlayFabId;
				if ( ! mappingPlayerIDToDateTime.ContainsKey(id) || mappingPlayerIDToDateTime[id] == string.Empty) // Never dispatched
				{
					return true;
				}
				else
				{
					var dispatchedDateTime = JsonUtilityX.String2DateTime(mappingPlayerIDToDateTime[id]);
					var deltaResult = GetDelta(dispatchedDateTime);
					return deltaResult.HasValue && deltaResult.Value.TotalSeconds <= 0; // If delta > 0, Player never dispatched OR Gift Timer elapsed
				}
			}
	
			return false;
		}
	
		private TimeSpan? GetDelta(DateTime? dateTime)
		{
			TimeSpan? delta = null;
	
			var now = TimeManager.Instance.GetDateTime();
			if (now.HasValue && dateTime.HasValue)
				delta = ( (DateTime)dateTime).AddHours(SocialInventoryManager.Instance.giftingData.giftTimer).Subtract( (DateTime)now);
	
			return delta;
		}
	
		public TimeSpan? GetDelta(FriendInfo frendInfo)
		{
			if (frendInfo != null && frendInfo.PlayfabInfo != null && !string.IsNullOrEmpty(frendInfo.PlayfabInfo.FriendPlayFabId))
			{
				var id = frendInfo.PlayfabInfo.FriendPlayFabId;
				
				if (mappingPlayerIDToDateTime.ContainsKey(id))
				{
					var lastGiftTime = JsonUtilityX.String2DateTime(mappingPlayerIDToDateTime[id]);
					return GetDelta(lastGiftTime); // If delta > 0, Player never dispatched OR Gift Timer elapsed
				}
			}
	
			return null;
		}
	}

	public class SocialAccountLinkingManager
	{
		private static bool facebookLinkCompleted = false;
	
		private static bool gamingNetworkLinkCompleted = false;
	
		private static bool googlePlayNetworkLinkCompleted = false;
	
		private static bool previousSavingState;
	
		public static void LinkAllSocialAccounts(Action onCompletedAction)
		{
			CoroutineRunner.RunCoroutine(RunLinkAllSocialAccounts(onCompletedAction));
		}
		
		private static IEnumerator RunLinkAllSocialAccounts(Action onCompletedAction)
		{
			facebookLinkCompleted = !(ConnectionManager.hasInternetConnection && IsPlayfabConnected() && SocialPlatformsManager.Instance.IsFacebookConnectionActive);
			gamingNetworkLinkCompleted = !(Application.platform == RuntimePlatform.IPhonePlayer && IsPlayfabConnected() && IsGamingNetworkConnected());
			googlePlayNetworkLinkCompleted = !(Application.platform == RuntimePlatform.Android && IsPlayfabConnected() && IsGamingNetworkConnected());
		
			var waitForSecondsInstance = new WaitForSeconds(0.1f);
		
			LinkGameCenterAccountToPlayfab();
			while(!gamingNetworkLinkCompleted)
				yield return waitForSecondsInstance;
			
			StartLinkingGooglePlayToPlayfab();
			while(!googlePlayNetworkLinkCompleted)
				yield return waitForSecondsInstance;
			
			LinkFacebookAccountToPlayfab();
			while(!facebookLinkCompleted)
				yield return waitForSecondsInstance;
		
			onCompletedAction();
		}
	
		public static void LinkFacebookAccountToPlayfab()
		{
			CoroutineRunner.RunCoroutine(RunLinkFacebookAccountToPlayfab());
		}
	
		private static IEnumerator RunLinkFacebookAccountToPlayfab()
		{
			ConnectionManager.StartCheckForInternetConnection(string.Empty);
			var waitForSecondsInstance = new WaitForSeconds(1);
			while(!ConnectionManager.checkingDone)
				yield return waitForSecondsInstance;
		
			if(ConnectionManager.hasInternetConnection && IsPlayfabConnected() && SocialPlatformsManager.Instance.IsFacebookConnectionActive)
			{
				var request = new LinkFacebookAccountRequest
				{
					AccessToken = SA_Singleton<SPFacebook>.Instance.AccessToken
				};

				try
				{
					PlayFabClientAPI.LinkFacebookAccount(request, (result) => 
					{
						facebookLinkCompleted = true;
						
						// Re-retrieve friends, for platform based on result.appStatus
						SocialPlatformsManager.Instance.StartPlayfabFriendsRetrieval();
					}, 
					(error) => 
					{
						if (error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
						{	// This happen if player connected with the same Facebook account played the game previously.
							UnlinkFacebookFromPreviousPlayfabAccount(SA_Singleton<SPFacebook>.Instance.AccessToken, () => LinkFacebookAccountToPlayfab(), () => facebookLinkCompleted = true);
						}
						else if (error.Error == PlayFabErrorCode.AccountAlreadyLinked)
						{	// This happen if player wants to connect with a different Facebook account for thir playfab account.
							UnLinkFacebookAccountToPlayfab(() =>
							{
								LinkFacebookAccountToPlayfab();
							});
						}
						else
						{	// Did not facilitate issue, ensure wont re-try, just move on.
							facebookLinkCompleted = true;
						}
					});
				}
				catch (Exception)
				{
					facebookLinkCompleted = true;
				}
			}
			else
			{
				facebookLinkCompleted = true;
			}
		}
	
		public static void LinkGameCenterAccountToPlayfab()
		{
#if !UNITY_EDITOR && !RCTM_GLOBAL
			if(Application.platform == RuntimePlatform.IPhonePlayer && IsPlayfabConnected() && IsGamingNetworkConnected())
			{
				var request = new LinkGameCenterAccountRequest
				{
					GameCenterId = UM_GameServiceManager.Instance.Player.PlayerId
				};

				try
				{
					PlayFabClientAPI.LinkGameCenterAccount(request, 
					(result) => 
					{
						gamingNetworkLinkCompleted = true;
					}, 
					(error) => 
					{ 
						if(error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
						{
							var gamingPlayerID = UM_GameServiceManager.Instance.Player.PlayerId;
							UnlinkGamecenterFromPreviousPlayfabAccount(gamingPlayerID, () => LinkGameCenterAccountToPlayfab(), () => gamingNetworkLinkCompleted = true);
						}
						else if(error.Error == PlayFabErrorCode.AccountAlreadyLinked)
						{	
							UnLinkGameCenterAccountToPlayfab(() => LinkGameCenterAccountToPlayfab());
						}
						else
						{	// Did not facilitate issue, ensure wont re-try, just move on.
							gamingNetworkLinkCompleted = true;
						}
					});
				}
				catch (Exception)
				{
					gamingNetworkLinkCompleted = true;
				}
			}
			else
#endif
			{
				gamingNetworkLinkCompleted = true;
			}
		}
	
		public static void StartLinkingGooglePlayToPlayfab()
		{
			if(Application.platform == RuntimePlatform.Android && IsPlayfabConnected() && IsGamingNetworkConnected())
			{
				if(string.IsNullOrEmpty(SA_Singleton<GooglePlayManager>.Instance.loadedAuthToken))
				{
					GooglePlayManager.ActionOAuthTokenLoaded += OnGoogleOAuthTokenLoaded;
					SA_Singleton<GooglePlayManager>.Instance.LoadToken();
				}
				else
				{
					LinkGoogleAccountToPlayfab(SA_Singleton<GooglePlayManager>.Instance.loadedAuthToken);
				}
			}
			else
			{
				googlePlayNetworkLinkCompleted = true;
			}
		}
	
		public static void LinkGoogleAccountToPlayfab(string accessToken)
		{
			if(Application.platform == RuntimePlatform.Android && IsPlayfabConnected() && IsGamingNetworkConnected())
			{
				var request = new LinkGoogleAccountRequest
				{
					AccessToken = accessToken
				};

				try
				{
					PlayFabClientAPI.LinkGoogleAccount(request, 
					(result) => 
					{
						googlePlayNetworkLinkCompleted = true;
					},
					(error) => 
					{
						if(error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed)
						{   // This happen if player connected with the same Google account played the game previously.
							UnlinkGoogleFromPreviousPlayfabAccount(accessToken, () => LinkGoogleAccountToPlayfab(accessToken), () => googlePlayNetworkLinkCompleted = true);
						}
						else if(error.Error == PlayFabErrorCode.AccountAlreadyLinked)
						{
							UnLinkGoogleAccountToPlayfab(() => LinkGoogleAccountToPlayfab(accessToken));
						}
						else
						{   // Did not facilitate issue, ensure wont re-try, just move on.
							googlePlayNetworkLinkCompleted = true;
						}
					});
				}
				catch (Exception)
				{
					googlePlayNetworkLinkCompleted = true;
				}
			}
			else
			{
				googlePlayNetworkLinkCompleted = true;
			}
		}
	
		private static void OnGoogleOAuthTokenLoaded(string token)
		{
			GooglePlayManager.ActionOAuthTokenLoaded -= OnGoogleOAuthTokenLoaded;
			LinkGoogleAccountToPlayfab(token);
		}
	
		public static void UnlinkFacebookFromPreviousPlayfabAccount(string accessToken, Action unlinkActionSuccess = null, Action unlinkActionFailure = null)
		{
			var request = new LoginWithFacebookRequest();
			request.AccessToken = accessToken;
	
			try
			{
				PlayFabClientAPI.LoginWithFacebook(request, (result) => 
				{
					UnLinkFacebookAccountToPlayfab(() => 
					{
						SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionSuccess);
					});
				}, (error) => 
				{
					UnLinkFacebookAccountToPlayfab(() => 
					{
						SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionFailure);
					});
				});
			}
			catch (Exception)
			{
				UnLinkFacebookAccountToPlayfab(() => 
				{
					SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionFailure);
				});
			}
		}
	
		public static void UnlinkGamecenterFromPreviousPlayfabAccount(string playerID, Action unlinkActionSuccess = null, Action unlinkActionFailure = null)
		{
			var request = new LoginWithGameCenterRequest();
			request.PlayerId = playerID;
	
			try
			{
				PlayFabClientAPI.LoginWithGameCenter(request, (result) => 
				{
					UnLinkGameCenterAccountToPlayfab(() => 
					{
						SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionSuccess);
					});
				}, (error) => 
				{
					UnLinkGameCenterAccountToPlayfab(() => 
					{
						SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionFailure);
					});
				});
			}
			catch (Exception)
			{
				UnLinkGameCenterAccountToPlayfab(() => 
				{
					SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionFailure);
				});
			}
		}
	
		public static void UnlinkGoogleFromPreviousPlayfabAccount(string accessToken, Action unlinkActionSuccess = null, Action unlinkActionFailure = null)
		{
			var request = new LoginWithGoogleAccountRequest();
			request.AccessToken = accessToken;
	
			try
			{
				PlayFabClientAPI.LoginWithGoogleAccount(request, (result) =>
				{
					UnLinkGoogleAccountToPlayfab(() => 
					{
						SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionSuccess);
					});
				}, (error) =>
				{
					UnLinkGoogleAccountToPlayfab(() => 
					{
						SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionFailure);
					});
				});
			}
			catch (Exception)
			{
				UnLinkGoogleAccountToPlayfab(() => 
				{
					SocialPlatformsManager.Instance.LoginToPlayfab(unlinkActionFailure);
				});
			}
		}
	
		public static void UnLinkFacebookAccountToPlayfab(Action unlinkActionSuccess = null)
		{
			if(IsPlayfabConnected() && SA_Singleton<SPFacebook>.Instance != null && SocialPlatformsManager.Instance.IsFacebookConnectionActive)
			{
				try
				{
					var request = new UnlinkFacebookAccountRequest();
					PlayFabClientAPI.UnlinkFacebookAccount(request, (result) => 
					{
						if(unlinkActionSuccess != null)
							unlinkActionSuccess();
	
					}, (error) => 
					{
						SocialEventManager.DispatchFacebookStatusChangeInitiated(false);
						facebookLinkCompleted = true;
					});
				}
				catch (Exception)
				{
	
				}
			}
		}
	
		public static void UnLinkGameCenterAccountToPlayfab(Action unlinkActionSuccess = null)
		{
			if(Application.platform == RuntimePlatform.IPhonePlayer && IsPlayfabConnected() && SA_Singleton<UM_GameServiceManager>.Instance != null && IsGamingNetworkConnected())
			{
				try
				{
					var request = new UnlinkGameCenterAccountRequest();
					PlayFabClientAPI.UnlinkGameCenterAccount(request, (result) =>
					{
						if(unlinkActionSuccess != null)
							unlinkActionSuccess();
	
					}, (error) => { gamingNetworkLinkCompleted = true; });
				}
				catch (Exception)
				{
	
				}
			}
		}
	
		public static void UnLinkGoogleAccountToPlayfab(Action unlinkActionSuccess = null)
		{
			if(Application.platform == RuntimePlatform.Android && IsPlayfabConnected() && SA_Singleton<UM_GameServiceManager>.Instance != null && IsGamingNetworkConnected())
			{
				try
				{
					var request = new UnlinkGoogleAccountRequest();
					PlayFabClientAPI.UnlinkGoogleAccount(request, (result) =>
					{
						if(unlinkActionSuccess != null)
							unlinkActionSuccess();
					}, (error) => { googlePlayNetworkLinkCompleted = true; });
				}
				catch (Exception)
				{
	
				}
			}
		}
	
		private static bool IsPlayfabConnected()
		{
			return SocialPlatformsManager.Instance.IsPlayfabConnected();
		}
	
		private static bool IsGamingNetworkConnected()
		{
			return SocialPlatformsManager.Instance.IsGamingNetworkConnected();
		}
	}

	public class SocialEventManager
	{
		/// <summary>
		/// Player save game loaded : Triggered when aws backup loaded, merge done and signal sent to Parkmanager to populate parks
		/// </summary>
		public static Action<bool> OnPlayerSaveGameLoaded;
		public static Action<bool> OnFacebookAuthenticated;
		public static Action<bool> OnFacebookStatusChangeInitiated;
		public static Action<bool> OnPlayfabAuthenticated;
		public static Action<bool> OnGamingCenterAuthenticated;
		public static Action OnFriendsRetrieved;
		public static Action OnLeaderboardRetrieved;
		public static Action<FriendInfo> OnUserDataRetrieved;
		public static Action<Texture2D> OnPlayerProfilePictureLoaded;
		public static Action<string> OnLeaderboardCurrentPlayerDataRetrieved;

		public static void DispatchPlayerSaveGameLoaded(bool success)
		{
			EventSystem.Dispatch(LoadingEvents.PreparingPark);
			if(OnPlayerSaveGameLoaded != null)
			{
				OnPlayerSaveGameLoaded(success);
			}
		}
	
		public static void DispatchFacebookAuthenticated(bool success)
		{
			if(OnFacebookAuthenticated != null)
			{
				OnFacebookAuthenticated(success);
			}
		}

		public static void DispatchPlayfabAuthenticated(bool success)
		{
			if(OnPlayfabAuthenticated != null)
			{
				OnPlayfabAuthenticated(success);
			}
		}
	
		public static void DispatchGamingCenterAuthenticated(bool success)
		{
			if(OnGamingCenterAuthenticated != null)
			{
				OnGamingCenterAuthenticated(success);
			}
		}
	
		public static void DispatchFriendsRetrieved()
		{
			if(OnFriendsRetrieved != null)
			{
				OnFriendsRetrieved();
			}
		}

		public static void DispatchOnLeaderboardRetrieved()
		{
			if(OnLeaderboardRetrieved != null)
			{
				OnLeaderboardRetrieved();
			}
		}

		public static void DispatchUserDataRetrieved(FriendInfo friendInfo)
		{
			if(OnUserDataRetrieved != null)
			{
				OnUserDataRetrieved(friendInfo);
			}
		}

		public static void DispatchOnLeaderboardCurrentPlayerDataRetrieved(string statisticName)
		{
			if(OnLeaderboardCurrentPlayerDataRetrieved != null)
			{
				OnLeaderboardCurrentPlayerDataRetrieved(statisticName);
			}
		}

		public static void DispatchFacebookStatusChangeInitiated(bool started)
		{
			if(OnFacebookStatusChangeInitiated != null)
			{
				OnFacebookStatusChangeInitiated(started);
			}
		}

		public static void DispatchPlayerProfileLoaded(Texture2D profilePicture)
		{
			if(OnPlayerProfilePictureLoaded != null)
			{
				OnPlayerProfilePictureLoaded(profilePicture);
			}
		}
	}
}
