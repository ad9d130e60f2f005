using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
	public class SocialView : BaseView
	{
		private SocialViewFilters currentFilter;
		private GameObject friendInfoPrefab;
        private List<SocialFriendData> displayedFriends = new List<SocialFriendData>();
        private Dictionary<FriendInfo, SocialFriendData> mappingFriendInfoToGameObjectDisplayed = new Dictionary<FriendInfo, SocialFriendData>();
		private bool isGlobalLeaderboardLoaded = false;
		private bool isLocalLeaderboardLoaded = false;
		private Queue<SocialViewFilters> pendingLeaderboardFilters = new Queue<SocialViewFilters>();
		private int currentPlayerLevel;

		private List<KeyValuePair<FriendInfo, SocialFriendData>> giftIcons = new List<KeyValuePair<FriendInfo, SocialFriendData>>();
		private float nextTime = 0f;

		[SerializeField] private Button FacebookButton;
		[SerializeField] private Sprite PlayerDisconnectedSprite;
		[SerializeField] private GameObject Banner;

		#region Background States

        [Header("Background States")]
        [SerializeField] private Image background;
		[SerializeField] private Image backgroundTrophy;
		[SerializeField] private Image backgroundMedal;

		#endregion

		#region Message States

		[Header("Message States")]
		[SerializeField] private Transform DisconnectedMessage;
		[SerializeField] private Transform ConnectedMessage;
		[SerializeField] private Transform DisabledMessage;

		[SerializeField] private SocialFriendData currentUserLeaderboardData;

		#endregion

		#region Profile Image Content

		[Header("Profile Image Content")]
		[SerializeField] private GameObject PlayerProfileImageContainer;
		[SerializeField] private Image PlayerProfileImage;
		[SerializeField] private Image PlayerProfileImageRankTransparency;
		[SerializeField] private Image FacebookProfileImage;

		#endregion

		[Space]
		[SerializeField] private Transform containerViewport;
		[SerializeField] private CategoryButton[] categoryButtons;

		private static readonly string[] filtersName = new string[3] { "view__social__category__friends", "view__leaderboard_global", "view__leaderboard_local" };
		private static readonly string prefabFilePath = "UIElements/SocialFriendData";

        /// <summary>
        /// Awake this instance.
        /// </summary>
        private void Awake()
        {
            if(friendInfoPrefab == null)
            {
                friendInfoPrefab = Resources.Load<GameObject>(prefabFilePath);
            }
        }

		/// <summary>
		/// Opens the view: moves the HUD, closes the shop and main menu, and subscribes to the social events.
		/// </summary>
		public override void TransitionIn(ViewTransitionComplete onInComplete)
		{
			OnBackButtonPressed = UI_CloseView;

			base.TransitionIn(onInComplete);

			MainHUDView.ClearScreen();

			// Gets the viewManager reference
			var viewManager = Copper.Module.ViewManagerSystem.ViewManager.Instance;

            // Move the HUD to bottom
			viewManager.UpdateView((byte)ViewType.MainHUD, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);

			// If IAPShop View is open close it
			if (viewManager.IsActiveView((byte)ViewType.IAPShop))
			{
				viewManager.RemoveView((byte)ViewType.IAPShop);
			}

			// Close the MainMenuView
			viewManager.RemoveView((byte)ViewType.MainMenu);

			// Properly disable any UI selected
			EventSystem.Dispatch<GameStateEvent>(GameStateEvent.CleanUIGameState);
			
			// The level is cached for the tab lock checks while the view is open. The local
			// leaderboard key reads the live level instead.
			currentPlayerLevel = Account.Instance.PlayerLevel;

            // Sets the initial UI and friends list from the current link state before any event
            // arrives.
            OnFacebookAuthenticated(SocialPlatformsManager.Instance.IsFacebookConnected());

			SocialEventManager.OnFacebookAuthenticated += OnFacebookAuthenticated;
			SocialEventManager.OnGamingCenterAuthenticated += OnGamingCenterAuthenticated;
			SocialEventManager.OnFriendsRetrieved += OnFriendsRetrieved;
			SocialEventManager.OnUserDataRetrieved += OnUserDataRetrieved;
			SocialEventManager.OnPlayerProfilePictureLoaded += OnPlayerProfilePictureLoaded;
			SocialEventManager.OnFacebookStatusChangeInitiated += OnFacebookUnlinkedSuccess;
			SocialEventManager.OnLeaderboardRetrieved += OnLeaderboardRetrieved;
			SocialEventManager.OnLeaderboardCurrentPlayerDataRetrieved += OnLeaderboardCurrentPlayerDataRetrieved;

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuOpen);

			currentFilter = SocialViewFilters.Friends;
            CoroutineRunner.RunCoroutine(CheckInternetConnection());
		}

		/// <summary>
		/// Closes the view: unsubscribes from the social events.
		/// </summary>
		public override void TransitionOut(ViewTransitionComplete onOutComplete)
		{
			SocialEventManager.OnFacebookAuthenticated -= OnFacebookAuthenticated;
			SocialEventManager.OnGamingCenterAuthenticated -= OnGamingCenterAuthenticated;
			SocialEventManager.OnFriendsRetrieved -= OnFriendsRetrieved;
			SocialEventManager.OnUserDataRetrieved -= OnUserDataRetrieved;
			SocialEventManager.OnPlayerProfilePictureLoaded -= OnPlayerProfilePictureLoaded;
			SocialEventManager.OnFacebookStatusChangeInitiated -= OnFacebookUnlinkedSuccess;
			SocialEventManager.OnLeaderboardRetrieved -= OnLeaderboardRetrieved;
			SocialEventManager.OnLeaderboardCurrentPlayerDataRetrieved -= OnLeaderboardCurrentPlayerDataRetrieved;

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MenuClose);

			base.TransitionOut(onOutComplete);
		}

		/// <summary>
		/// Sets the friend information.
		/// </summary>
		/// <param name="friendDisplayData">Friend display data.</param>
		/// <param name="friendInfo">Friend info.</param>
		private void SetFriendInformation(SocialFriendData friendDisplayData, FriendInfo friendInfo)
		{
			// Each FriendInfo maps to the first entry created for it. SetFriendInformation is also
			// called again from OnUserDataRetrieved with the mapped entry, so this check keeps Add
			// from throwing on a duplicate key.
			if(!mappingFriendInfoToGameObjectDisplayed.ContainsKey(friendInfo))
			{
				mappingFriendInfoToGameObjectDisplayed.Add(friendInfo, friendDisplayData);
			}

			friendDisplayData.SetFriendBasicInfo(
				friendInfo.Name,
				friendInfo.Level.ToString(),
				Localization.Instance.StringFormatParkValue(friendInfo.ParkValue == 1f ? 0 : friendInfo.ParkValue)
			);
			SetProfilePicture(friendDisplayData, friendInfo);

			friendDisplayData.transform.SetParent(containerViewport, false);
		}
        /// <summary>
        /// handle the refresh of the gift icon
        /// </summary>
        public void Update()
        {
            // Gift availability can change as time passes without any event, so it is polled about
            // once per second instead of every frame.
            if (Time.time >= nextTime)
            {
                RefreshAllGiftIcon();
                nextTime = Time.time + 1f;
            }
        }

		private void RefreshAllGiftIcon()
		{
			for (int i = 0, length = giftIcons.Count; i < length; i++)
			{
				// Each friend is checked on its own. An empty list does nothing.
				bool isDisplayed = SocialInventoryManager.Instance.PlayerGiftingInfo.CanGiftPlayer(giftIcons[i].Key);
				giftIcons[i].Value.DisplayGiftIcon(isDisplayed);
			}
		}

		/// <summary>
		/// Sets the profile picture.
		/// </summary>
		/// <param name="friendDisplayData">Friend display data.</param>
		/// <param name="friendInfo">Friend info.</param>
		private void SetProfilePicture(SocialFriendData friendDisplayData, FriendInfo friendInfo)
		{
			var profilePicture = friendInfo.GetProfilePicture();
			// Create a new profile picture
			if (profilePicture != null)
			{
				Rect rect = new Rect(0f, 0f, profilePicture.width, profilePicture.height);
				friendDisplayData.SetProfilePictureSprite(Sprite.Create(profilePicture, rect, new Vector2(0.5f, 0.5f)));
			}
		}

		#region Event Handlers

		/// <summary>
		/// Ons the authenticated.
		/// </summary>
		/// <param name="success">If set to <c>true</c> success.</param>
        private void OnFacebookAuthenticated(bool success)
        {
            // Until the Facebook state can be managed, only the disabled message shows.
            // ManageFacebookButton switches to the connected or disconnected message once it is
            // allowed.
            DisabledMessage.gameObject.SetActive(true);
            ConnectedMessage.gameObject.SetActive(false);
            DisconnectedMessage.gameObject.SetActive(false);
            PlayerProfileImageContainer.gameObject.SetActive(false);
            FacebookProfileImage.gameObject.SetActive(false);

            if (!success)
            {
                // In case it's not connected to Facebook, but we already have logged in to Gamespark load friends from that platform
                // every time we enter the Social View
                OnFriendsRetrieved();
            }

            Banner.SetActive(!success);
            // Update FacebookConnectionButton visuals based on the new Facebook connection state
            CoroutineRunner.RunCoroutine(ManageFacebookButton(success));
        }

        private IEnumerator ManageFacebookButton(bool success)
        {
            // Polls each frame until the platform manager allows changing the connection. The
            // button stays non-interactable until then, if OnFacebookUnlinkedSuccess disabled it.
            while (!SocialPlatformsManager.Instance.CanManageFacebookConnection)
            {
                yield return null;
            }

            DisabledMessage.gameObject.SetActive(false);
            ConnectedMessage.gameObject.SetActive(success);
            DisconnectedMessage.gameObject.SetActive(!success);

            // Set Player Facebook Profile Picture
            Sprite playerProfile = SocialPlatformsManager.Instance.GetPlayerProfilePicture();
            PlayerProfileImageContainer.gameObject.SetActive(success && playerProfile != null);
            // The disconnected sprite is used both when not linked and when linked with no picture
            // yet. The Facebook placeholder image is shown in the same cases.
            PlayerProfileImage.sprite = !success || playerProfile == null ? PlayerDisconnectedSprite : playerProfile;

            FacebookProfileImage.gameObject.SetActive(!success || playerProfile == null);

            // Reenable the FacebookConnectionButton
            FacebookButton.interactable = true;
        }

		/// <summary>
		/// Call when Facebook unlinked was succeed to display or not the facebook button
		/// </summary>
		/// <param name="success">If set to <c>true</c> started.</param>
		private void OnFacebookUnlinkedSuccess(bool started)
		{
			// The button is locked while a link or unlink is in progress, and ManageFacebookButton
			// turns it back on.
			FacebookButton.interactable = !started;
		}

		/// <summary>
		/// Ons the gaming center authenticated.
		/// </summary>
		/// <param name="success">If set to <c>true</c> success.</param>
		private void OnGamingCenterAuthenticated(bool success)
		{
			if (!success)
			{
				// In case it's not connected to Game Center, but we already have logged in to Gamespark load friends from that platform
				// every time we enter the Social View
				OnFriendsRetrieved();
			}
		}

        /// <summary>
        /// Ons the friends retrieved.
        /// </summary>
        private void OnFriendsRetrieved()
        {
            // Clean if there were friends previously loaded
            CleanFriendsList();

            // Get the friends list from the Social Platform connected
            var friendsList = SocialPlatformsManager.Instance.GetFriendsList();

            // Highest park value first, so the child order under the viewport matches the ranking
            // as each entry is parented in turn.
            friendsList.Sort((x, y) => y.ParkValue.CompareTo(x.ParkValue));

            // Clear the useless references that was used to access the Gift Icon
            giftIcons.Clear();

            // Goes through the list instantiating the required entries for social view
            for (int i = 0, ii = friendsList.Count; i < ii; ++i)
            {
                var friend = friendsList[i];

                // Instantiate Friend information data
                SocialFriendData friendData = Object.Instantiate(friendInfoPrefab).GetComponent<SocialFriendData>();

                //Add the listener to the button in order to open the FriendsProfileView when Friend is pressed
                AddFriendButtonListener(friendData, friend);

                // Set the basic information of the friend (Friend Name, PV, Level, picture)
                SetFriendInformation(friendData, friend);
                // The tag must match filter.ToString() for SetItemsVisibility to show the entry
                // under the Friends tab.
                friendData.SetFilter(currentFilter.ToString());
                friendData.SetIsLeaderboardData(false, 0);

				// stack gift icon
				giftIcons.Add(new KeyValuePair<FriendInfo, SocialFriendData>(friend, friendData));
                displayedFriends.Add(friendData);
            }
        }

		/// <summary>
		/// Ons the user data retrieved.
		/// </summary>
		/// <param name="friendInfo">Friend info.</param>
		private void OnUserDataRetrieved(FriendInfo friendInfo)
		{
			if (mappingFriendInfoToGameObjectDisplayed.ContainsKey(friendInfo))
			{
				SetFriendInformation(mappingFriendInfoToGameObjectDisplayed[friendInfo], friendInfo);

				var friendsList = SocialPlatformsManager.Instance.GetFriendsList();

				// Updated user data can change a friend's park value, so the list is sorted again
				// and every displayed entry is moved to its new rank.
				friendsList.Sort((x, y) => y.ParkValue.CompareTo(x.ParkValue));

				for (int i = 0, ii = friendsList.Count; i < ii; ++i)
				{
					if (mappingFriendInfoToGameObjectDisplayed.ContainsKey(friendsList[i]))
					{
						// The position in the sorted list becomes the sibling index. The index
						// comes from the full friends list, so it counts every friend, including
						// ones with no displayed entry.
						int index = friendsList.IndexOf(friendsList[i]);
						mappingFriendInfoToGameObjectDisplayed[friendsList[i]].transform.SetSiblingIndex(index);
					}
				}
			}
		}

		/// <summary>
		/// Ons the player profile picture loaded.
		/// </summary>
		/// <param name="profilePicture">Profile picture.</param>
		private void OnPlayerProfilePictureLoaded(Texture2D profilePicture)
		{
			Rect rect = new Rect(0f, 0f, profilePicture.width, profilePicture.height);
			PlayerProfileImage.sprite = Sprite.Create(profilePicture, rect, new Vector2(0.5f, 0.5f));

			// The picture is stored at once, but it is only shown once the connection can be
			// managed. Otherwise ManageFacebookButton decides visibility later.
			if (SocialPlatformsManager.Instance.CanManageFacebookConnection)
			{
				PlayerProfileImageContainer.gameObject.SetActive(true);
				FacebookProfileImage.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Ons the leaderboard retrieved.
		/// </summary>
		private void OnLeaderboardRetrieved()
		{
			var leaderInfoList = LeaderboardsManager.Instance.GetLeaderboardPlayersInfo();
			var leaderboardFilter = pendingLeaderboardFilters.Count > 0 ? pendingLeaderboardFilters.Dequeue() : currentFilter;

			for (int i = 0, ii = leaderInfoList.Count; i < ii; i++)
			{
				var playerInfo = leaderInfoList[i];
				SocialFriendData leaderData = Object.Instantiate(friendInfoPrefab).GetComponent<SocialFriendData>();

				AddLeaderboardPlayerButtonListener(leaderData, playerInfo);

				leaderData.SetFriendBasicInfo(
					playerInfo.Name,
					playerInfo.Level.ToString(),
					Localization.Instance.StringFormatParkValue(playerInfo.ParkValue <= 1 ? 0 : playerInfo.ParkValue)
				);
				leaderData.SetIsLeaderboardData(true, playerInfo.Rank);

				leaderData.transform.SetParent(containerViewport, false);
				leaderData.SetFilter(leaderboardFilter.ToString());

                displayedFriends.Add(leaderData);
			}

            // Leaderboard entries are appended to displayedFriends and tagged with the filter they
            // were requested for. SetItemsVisibility then shows only the entries that match the active tab.
            SetItemsVisibility(currentFilter);
            Copper.Module.ViewManagerSystem.ViewManager.Instance.RemoveView((byte)ViewType.Loader);
        }

		/// <summary>
		/// Ons the leaderboard current player data retrieved.
		/// </summary>
		/// <param name="statisticName">Statistic name.</param>
		private void OnLeaderboardCurrentPlayerDataRetrieved(string statisticName)
		{
			// Any statistic name other than the global one is treated as the local leaderboard,
			// including the unformatted level template passed on a cached reselect.
			var playerInfo = statisticName == LeaderboardsManager.ParkValueStatistic
				? LeaderboardsManager.Instance.CurrentPlayerGlobalStatistics
				: LeaderboardsManager.Instance.CurrentPlayerLocalStatistics;

			if (playerInfo != null)
			{
				currentUserLeaderboardData.SetFriendBasicInfo(
					playerInfo.Name,
					playerInfo.Level.ToString(),
					Localization.Instance.StringFormatParkValue(playerInfo.ParkValue == 1 ? 0 : playerInfo.ParkValue)
				);
				currentUserLeaderboardData.SetIsLeaderboardData(true, playerInfo.Rank);

                background.gameObject.SetActive(false);
                // Ranks 1 to 3 get the trophy background and every other rank gets the medal. The
                // medal reads the trophy's active state, so the trophy has to be set first.
                backgroundTrophy.gameObject.SetActive(playerInfo.Rank <= 3);
                backgroundMedal.gameObject.SetActive(!backgroundTrophy.isActiveAndEnabled);
			}
		}

		#endregion

		/// <summary>
		/// Cleans the friends list.
		/// </summary>
		private void CleanFriendsList()
		{
            // Listeners are removed before the entries are destroyed, so the lambdas stop holding
            // FriendInfo references. Leaderboard entries are destroyed too, so both loaded flags
            // reset and the next tab selection fetches again.
            for (int i = 0, ii = displayedFriends.Count; i < ii; i++)
            {
                displayedFriends[i].SocialFriendButton.onClick.RemoveAllListeners();
                // Destroy is deferred until the end of the frame, so old entries stay in the
                // hierarchy until then.
                Destroy(displayedFriends[i].gameObject);
            }
            displayedFriends.Clear();
            mappingFriendInfoToGameObjectDisplayed.Clear();

            isGlobalLeaderboardLoaded = false;
            isLocalLeaderboardLoaded = false;
		}

		#region Friends Buttons Event Management

		/// <summary>
		/// Adds the friend button event.
		/// </summary>
		/// <param name="friendData">Friend data.</param>
		/// <param name="friendInfo">Friend info.</param>
		private void AddFriendButtonListener(SocialFriendData friendData, FriendInfo friendInfo)
		{
			friendData.SocialFriendButton.onClick.AddListener(() => OnFriendButtonClicked(friendInfo));
		}

		/// <summary>
		/// Adds the leaderboard player button listener.
		/// </summary>
		/// <param name="playerData">Player data.</param>
		/// <param name="playerInfo">Player info.</param>
		private void AddLeaderboardPlayerButtonListener(SocialFriendData playerData, LeaderboardPlayerInfo playerInfo)
		{
			playerData.SocialFriendButton.onClick.AddListener(() => OnLeaderboardPlayerButtonClicked(playerInfo));
		}

		#endregion

		#region Friends Button Handlers

		/// <summary>
		/// Call when a friend display is clicked. Data will be sent to next view.
		/// </summary>
		/// <param name="friendInfo">Friend info.</param>
		private void OnFriendButtonClicked(FriendInfo friendInfo)
		{
            Copper.Module.ViewManagerSystem.ViewManager.Instance.AddView((byte)ViewType.FriendProfile, friendInfo);
		}

		private void OnLeaderboardPlayerButtonClicked(LeaderboardPlayerInfo playerInfo)
		{
		}


		#endregion

		#region UI Button Event Handling

         /// <summary>
        /// Call when Facebook connection state changed.
        /// </summary>
        public void UI_ToggleFacebookStatus()
        {
            if (currentFilter != SocialViewFilters.Friends)
			{
				return;
			}

            // Toggle Facebook connection
            SocialPlatformsManager.Instance.ToggleFacebookConnectionStatus();
        }

        /// <summary>
        /// Call when this view is closed.
        /// </summary>
        public void UI_CloseView()
        {
            SocialEventManager.OnFacebookAuthenticated -= OnFacebookAuthenticated;

            // Gets the viewManager reference
            var viewManager = Copper.Module.ViewManagerSystem.ViewManager.Instance;

			// Close the SocialView
			viewManager.RemoveView((byte)ViewType.SocialView);

			// Move the HUD back to top
			viewManager.UpdateView((byte)ViewType.MainHUD, MainHUDView.UpdateViewCommand.ChangeToFullView);

            // Show again the navigation bar
            viewManager.AddView((byte)ViewType.MainMenu);
			// The park view is added only when it is missing, so it is not stacked a second time.
			if (!viewManager.IsActiveView((byte)ViewType.ParkView))
			{
				viewManager.AddView((byte)ViewType.ParkView);
			}

			EventSystem.Dispatch<GameStateEvent>(GameStateEvent.NormalGameState);
        }


		/// <summary>
		/// Call this if Facebook Like button is pressed
		/// </summary>
		public void UI_Facebook_LikeUs_Button()
		{
			SocialPlatformsManager.Instance.OnFacebookLikeButtonPressed();
		}

		/// <summary>
		/// Call when a option is selected in SocialView to display new data and shows the current option available
		/// </summary>
		/// <param name="filter">Filter.</param>
		public void UI_OnFilterSelected(int filter)
		{
			if (!SoundManager.Instance.IsSoundFXPlaying())
			{
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.TabSelect);
			}

			// If we already have the filter don't need to change the UI
			// If filter is different than Friends and player didn't reach the level, ignore
			if (currentFilter == (SocialViewFilters)filter || (filter != (int)SocialViewFilters.Friends && currentPlayerLevel < LeaderboardsManager.UnlockLeaderboardLevel))
			{
				return;
			}
			currentFilter = (SocialViewFilters)filter;

            // There are two different statistics keys for leaderboards:
            // Global PV Leaderboard which affects all users
            // Local Leaderboard which affects specific PV level users in a specific PV level
            switch ((SocialViewFilters)filter)
			{
				case SocialViewFilters.GlobalLeaderboard:
					// When not connected to Facebook, nothing is requested and the tab still
					// switches, which shows no entries.
					if (SocialPlatformsManager.Instance.IsFacebookConnected())
					{
						if (!isGlobalLeaderboardLoaded)
						{
							// The flag is set before the request, so pressing the tab again before
							// the data arrives does not send a duplicate request.
							isGlobalLeaderboardLoaded = true;
							LeaderboardsManager.Instance.GetUserRank(LeaderboardsManager.ParkValueStatistic);
							pendingLeaderboardFilters.Enqueue(SocialViewFilters.GlobalLeaderboard);
							LeaderboardsManager.Instance.GetLeaderboard(LeaderboardsManager.ParkValueStatistic);
						}
						else
						{
							// The data is already loaded, so the cached current player stats are
							// shown again without a new request.
							OnLeaderboardCurrentPlayerDataRetrieved(LeaderboardsManager.ParkValueStatistic);
						}
					}
					break;

				case SocialViewFilters.LocalLeaderboard:
					if (SocialPlatformsManager.Instance.IsFacebookConnected())
					{
						if (!isLocalLeaderboardLoaded)
						{
							isLocalLeaderboardLoaded = true;
							// The local leaderboard key depends on the player level, so a level
							// change only takes effect after CleanFriendsList resets the flag.
							var parkValueStatistic = string.Format(LeaderboardsManager.LevelParkValueStatistic, Account.Instance.PlayerLevel);
							LeaderboardsManager.Instance.GetUserRank(parkValueStatistic);
							pendingLeaderboardFilters.Enqueue(SocialViewFilters.LocalLeaderboard);
							LeaderboardsManager.Instance.GetLeaderboard(parkValueStatistic);
						}
						else
						{
							OnLeaderboardCurrentPlayerDataRetrieved(LeaderboardsManager.LevelParkValueStatistic);
						}
					}
					break;
			}

			SetSelectedFilterUI(currentFilter);
			SetItemsVisibility(currentFilter);
		}

		#endregion

		/// <summary>
		/// Inits the filters.
		/// </summary>
		private void InitFilters()
		{
			// The button index is cast to SocialViewFilters and also used to index filtersName, so
			// the buttons must follow the enum order and there can be no more than three.
			for (int i = 0, length = categoryButtons.Length; i < length; i++)
			{
				categoryButtons[i].buildMenuCategory = new BuildMenuFilter();
				categoryButtons[i].buildMenuCategory.filter = ((SocialViewFilters)i).ToString();
				categoryButtons[i].buildMenuCategory.displayName = filtersName[i];
			}
		}

		/// <summary>
		/// Sets the selected filter user interface.
		/// </summary>
		/// <param name="filters">Filters.</param>
		private void SetSelectedFilterUI(SocialViewFilters filter)
		{
			for (int i = 0, length = categoryButtons.Length; i < length; i++)
			{
				var filterName = categoryButtons[i].buildMenuCategory.filter;
				// The lock rule is the same as the level 5 gate in UI_OnFilterSelected.
				bool isLocked = filterName != SocialViewFilters.Friends.ToString() && currentPlayerLevel < LeaderboardsManager.UnlockLeaderboardLevel;
				categoryButtons[i].Refresh(filterName == filter.ToString(), isLocked);
			}

            bool isFacebookConnected = SocialPlatformsManager.Instance.IsFacebookConnected();
            bool isFacebookStatusButtonsEnabled = SocialPlatformsManager.Instance.CanManageFacebookConnection;

            background.gameObject.SetActive(true);

			DisabledMessage.gameObject.SetActive(!isFacebookStatusButtonsEnabled);
            ConnectedMessage.gameObject.SetActive(isFacebookStatusButtonsEnabled && filter == SocialViewFilters.Friends && isFacebookConnected);
            DisconnectedMessage.gameObject.SetActive(isFacebookStatusButtonsEnabled && filter == SocialViewFilters.Friends && !isFacebookConnected);
            currentUserLeaderboardData.gameObject.SetActive(isFacebookStatusButtonsEnabled && (filter == SocialViewFilters.GlobalLeaderboard || filter == SocialViewFilters.LocalLeaderboard));

            // isActiveAndEnabled reads the state just set on the line above, so the order of these
            // two lines matters.
            PlayerProfileImageRankTransparency.gameObject.SetActive(currentUserLeaderboardData.isActiveAndEnabled);

            FacebookButton.gameObject.SetActive(filter == SocialViewFilters.Friends || isFacebookConnected);
		}

        /// <summary>
        /// Sets the items visibility.
        /// </summary>
        /// <param name="filter">Filter.</param>
        private void SetItemsVisibility(SocialViewFilters filter)
        {
            for (int i = 0, length = displayedFriends.Count; i < length; i++)
            {
                displayedFriends[i].gameObject.SetActive(displayedFriends[i].Filter == filter.ToString());
            }
        }

        private IEnumerator CheckInternetConnection()
        {
            // This will start the check
            ConnectionManager.StartCheckForInternetConnection(string.Empty);

            WaitForSeconds waitForSecondsInstance = new WaitForSeconds(1);

            // Waits in one-second steps until the check finishes. There is no timeout, so friends
            // load only after the check completes.
            while(!ConnectionManager.checkingDone)
            {
                yield return waitForSecondsInstance;
            }

            if (!ConnectionManager.hasInternetConnection)
            {
                // close the game if there is no internet connection
                ParkManager.currentParkManager.CloseGame(Evrivik.RCTM.L10N.Localization.Instance.GetLocalizedString("error_no_internet_connection"), "SocialView:CheckInternetConnection");
            }
            else
            {
                // Friends are built only once a connection is confirmed. Without one, the game
                // closes instead.
                OnFriendsRetrieved();
                MemoryCleaner.CleanMemory();
            }
        }

    }
}
