/*
 * Drives a park session from start to teardown through the static currentParkManager, alongside
 * the static currentPark, which SetPark must fill before the Park scene finishes loading. OpenPark
 * builds the instance and starts a chain: language load, internet check, storage permission,
 * social init, then, once the player save is loaded, system and database setup, an async load of
 * the Park scene, and Initialize, which rebuilds the park while reporting loading-bar increments.
 * HandleEvent turns editor, terraform and game-state events into saves or a reload, and
 * CleanAndGoToScene tears everything down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using UnityEngine;
using Evrivik.RCTM;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.ApplicationState;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Influence;

public class ParkManager : IEventObserver
{
	public static Park currentPark;		// the park we are playing
	/// <summary>
	/// PrepareToExitPark and CleanAndGoToScene call Dispose on it directly, so they need an open
	/// park.
	/// </summary>
	public static ParkManager currentParkManager;

	private World worldObject;
	private DemoPeepController peepController;
	private ParkEditor parkEditor;

	private GameDialog dialog;
	private WorldGround worldGround;

	public bool startTutorial = false;
	/// <summary>
	/// True between the OpenPackPressed and OpenPackEnded UI events; while it is set, a ParkCleared
	/// reload waits in DelayReloadPark.
	/// </summary>
	private bool delayReload = false;
	/// <summary>
	/// Set only when the save held park-entity data and that data finished loading; it drives
	/// SimulationManager.Initialize and the naming and achievement setup.
	/// </summary>
	private bool loadedParkEntities = false;

	/// <summary>
	/// Cached so the once-per-second fence poll in Initialize reuses one wait object.
	/// </summary>
	private WaitForSeconds loadingWaitFor1Second = new WaitForSeconds(1);

	/// <summary>
	/// Event families passed to EventSystem.Register and Unregister; HandleEvent only receives
	/// these.
	/// </summary>
	System.Type[] eventTypes = new System.Type[]
	{
		typeof(ApplicationStateEvent),
		typeof(ParkEditorEvent),
		typeof(GameStateEvent),
		typeof(UIEvent),
		typeof(TerraformEditorEvent)
	};

	/// <summary>
	/// Amounts passed to UpdateView for the LoadingPark view. RunLoadWorld scales scene progress by
	/// the SMALL value, and the simulation wait adds XSMALL per frame until its total nears XLARGE.
	/// </summary>
	private const float LOADING_BAR_UPDATE_SIZE_XSMALL = 0.01f;
	private const float LOADING_BAR_UPDATE_SIZE_SMALL = 0.05f;
	private const float LOADING_BAR_UPDATE_SIZE_MEDIUM = 0.1f;
	private const float LOADING_BAR_UPDATE_SIZE_LARGE = 0.3f;
	private const float LOADING_BAR_UPDATE_SIZE_XLARGE = 0.6f;
	private const float LOADING_BAR_UPDATE_SIZE_COMPLETE = 1f;

	/// <summary>
	/// Private, so instances come only from OpenPark. The World is built over the same WorldGround
	/// whose combined mesh Initialize rebuilds later, and event registration starts here, before
	/// any loading.
	/// </summary>
	private ParkManager()
	{
		worldGround = new WorldGround();
		worldObject = new World(worldGround);
		delayReload = false;
		EventSystem.Register(this, eventTypes);
	}

	public bool LoadedParkEntities
	{
		get { return loadedParkEntities; }
	}

	/// <summary>
	/// Started by LoadWorld once the player save is in. Brings up localization, databases and
	/// player singletons in order, yielding a frame between groups, then hands off to RunLoadWorld.
	/// </summary>
	private IEnumerator LoadSystemsAndWorld()
	{
		yield return null;

		var loc = Localization.Instance;
		loc.Initialize();
		// Nothing below runs until the language has finished loading.
		while(loc.isLoadingLanguage)
		{
			yield return null;
		}

		SocialInventoryManager.Instance.Initialize();
		PeepsThoughtsDisplayManager.Initialize();

		CardDatabase.InitializeDatabase();
		// Cards are initialized first because the thought display reads level requirements from
		// them.
		PeepsThoughtsDisplayManager.Instance.LoadLevelRequirementsFromCards();
		
		ParkDatabase.InitParkDatabase();
		CoasterDatabase.InitializeDatabase();

		CardPack.LoadCardPackDatabase();
		PlayerLevel.LoadPlayerLevelDatabase();
		PlayerLevel.LoadPlayerLevelRelatedDatabases();

		DefaultProfilesDistribution.Initialize();
		SimulationParameters.Initialize();

		AnalyticsWrapper.InitializeSDKs();

		yield return null;

		// Player data loads only after every database above is initialized.
		CardInventory.Instance.Load();
		Wallet.Instance.Load();
		Account.Instance.LoadAccount();
		AchievementManager.Instance.Load();
		MarketingCampaignsManager.Instance.Load();

		BaseCoasterData.ComputeAllCoasterStats();

		yield return null;

		MissionManager.Instance.Load();
		ChallengeManager.Instance.Initialize();
		TutorialManager.Instance.Load();
		Shop.Instance.Initialize();

		yield return null;

		ResourceLoader.RegisterResources();
		PlayerNotificationPopupManager.Instance.Initialize();

		yield return null;

		AnnouncementManager.Instance.Initialize();
		RewardVideosManager.Instance.Initialize();
		FenceResourceManager.InitializeInstance();

		// Scene loading runs as a separate coroutine and is not awaited here.
		CoroutineRunner.RunCoroutine(RunLoadWorld());
	}

	~ParkManager()
	{
	}

	// should be called when the game starts
	public static void OpenPark()
	{
		// we have a new park initially
		if(currentParkManager != null)
		{
			// if we already have one, clear it and then create a new one
			currentParkManager.Dispose();
			currentParkManager = null;
		}

		// After CleanAndGoToScene has run, as in DoReloadPark, currentParkManager is already null
		// and the dispose branch above is skipped.
		currentParkManager = new ParkManager();

		// Initialize the park. This will create sub-managers, etc
		currentParkManager.InitializePark();

		// enable all dispatching for gameplay
		InputSystem.EnableAllDispatch();
	}

	/// <summary>
	/// Exits the park.
	/// </summary>
	public static void ExitPark()
	{
		// The main menu view is added after PrepareToExitPark, because that call removes all
		// views.
		PrepareToExitPark();
		
		// show the main menu
		ViewManager.Instance.AddView(Evrivik.RCTM.Views.ViewID.MainMenu, null);
	}

	/// <summary>
	/// Saves the park and the world, then notifies social and event listeners while the park still
	/// exists, then disposes everything through CleanAndGoToScene. Views are cleared inside that
	/// call and again afterwards.
	/// </summary>
	private static void PrepareToExitPark()
	{
		currentParkManager.SaveEntirePark(true);
		SocialPlatformsManager.Instance.ParkExited();

		// dispatch that the park is exited
		EventSystem.Dispatch(GameStateEvent.ParkExited, null);

		// goto the menu scene
		CleanAndGoToScene("menu");

		ViewManager.Instance.RemoveAllViews(true);
	}

	/// <summary>
	/// Called on ParkCleared; while a pack is being opened, the reload is deferred until
	/// OpenPackEnded clears delayReload.
	/// </summary>
	private void ReloadPark()
	{
		if(delayReload)
		{
			CoroutineRunner.RunCoroutine(DelayReloadPark());
		}
		else
		{
			DoReloadPark();
		}
	}

	/// <summary>
	/// Polls every frame, and the reload runs in the first frame that sees delayReload as false.
	/// </summary>
	IEnumerator DelayReloadPark()
	{
		while(delayReload)
		{
			yield return null;
		}
		
		DoReloadPark();
	}
	
	/// <summary>
	/// PrepareToExitPark disposes this instance and nulls currentParkManager, then OpenPark builds
	/// a fresh manager, and this instance is not used after that.
	/// </summary>
	private void DoReloadPark()
	{
		PrepareToExitPark();
		
		ViewManager.Instance.AddView(Evrivik.RCTM.Views.ViewID.LoadingPark, null);

		// open a new park and reload
		OpenPark();
	}

	/// <summary>
	/// Order: the park manager first (its Dispose clears the World, editor and currentPark), then
	/// the gameplay singletons, then the views, then the scene switch. The marker managers are
	/// disposed after LoadScene is called. Needs a non-null currentParkManager.
	/// </summary>
	public static void CleanAndGoToScene(string newSceneName)
	{
		currentParkManager.Dispose();
		currentParkManager = null;

		SimulationManager.Instance.Dispose();
		CardInventory.Instance.Dispose();
		MissionManager.Instance.Dispose();
		ChallengeManager.Instance.Dispose();
		Wallet.Instance.Dispose();
		Account.Instance.Dispose();
		Shop.Instance.Dispose();
		TutorialManager.Instance.Dispose();
		SeasonalManager.Instance.Dispose();
		FenceResourceManager.Dispose();
		MarketingCampaignsManager.Instance.Dispose();
		AnnouncementManager.Instance.Dispose();

		ViewManager.Instance.RemoveAllViews(true);

		// LoadScene in single mode replaces the current scene, and Unity completes the switch on a
		// later frame, not during this call.
		UnityEngine.SceneManagement.SceneManager.LoadScene(newSceneName);
		
		ParkEntitiesIconMarkerManager.Instance.Dispose();
		ParkExpansionIconMarkerManager.Instance.Dispose();
		TrainStationIconMarkerManager.Instance.Dispose();
	}

	/// <summary>
	/// Must run before the Park scene finishes loading, since Initialize reads currentPark and
	/// Dispose sets it to null.
	/// </summary>
	public static void SetPark(Park park)
	{
		currentPark = park;
	}

	/// <summary>
	/// Dispatches on the event's enum type; casting through int turns the boxed IComparable back
	/// into that enum. ApplicationQuit is matched but does nothing.
	/// </summary>
	public void HandleEvent(IComparable gameEvent, object data)
	{
		if(gameEvent is ApplicationStateEvent)
		{
			ApplicationStateEvent appEvent = (ApplicationStateEvent) (int) gameEvent;

			if(appEvent == ApplicationStateEvent.ApplicationQuit)
			{
			}
		}
		else if(gameEvent is ParkEditorEvent)
		{
			switch((ParkEditorEvent) (int) gameEvent)
			{
				case ParkEditorEvent.ParkChanged:
					{
						// Saving is deferred to a coroutine that waits one frame. The data is
						// either the changed ParkEntity or a bool saying whether the world must be
						// saved.
						CoroutineRunner.RunCoroutine(OnParkChanged(data));
					}
					break;

				case ParkEditorEvent.CoasterDeleted:
					{
						if(data is ParkEntity)
						{
							// A save record is built from the deleted coaster and reset before
							// being passed to the server delete call.
							var coasterSaveData = new CoasterSaveData((ParkEntity)data);
							coasterSaveData.ResetSaveData();
							SocialPlatformsManager.Instance.DeleteCoasterDataFromServer(coasterSaveData);
						}
					}
					break;
			}
		}
		else if(gameEvent is TerraformEditorEvent)
		{
			switch((TerraformEditorEvent) (int) gameEvent)
			{
				case TerraformEditorEvent.WorldChanged:
					{
						// Terraforming saves only the world, not the park or the cards.
						worldObject.SaveWorld();
					}
					break;
			}
		}
		else if(gameEvent is UIEvent)
		{
			switch((UIEvent) (int) gameEvent)
			{
				case UIEvent.OpenPackPressed:
					{
						delayReload = true;
					}
					break;

				case UIEvent.OpenPackEnded:
					{
						delayReload = false;
					}
					break;
			}
		}
		else if(gameEvent is GameStateEvent)
		{
			switch((GameStateEvent) (int) gameEvent)
			{
				case GameStateEvent.ParkCleared:
					{
                        // Goes through ReloadPark so the reload is deferred while a pack is being
                        // opened.
                        ReloadPark();
					}
					break;
			}
		}
	}

	/// <summary>
	/// For a ParkEntity, fills and saves its coaster record, triggers a server save, then saves the
	/// park without the world. For a bool, saves the world only if it is true. Any other data saves
	/// the park alone.
	/// </summary>
	IEnumerator OnParkChanged(object data)
	{
		// wait a frame because this may be called a few times during a frame, but we only want to save once
		yield return null;

		bool shouldSaveWorld = false;
		if(data is ParkEntity)
		{
			var coasterEntity = (ParkEntity)data;
			var coasterSaveData = new CoasterSaveData(coasterEntity);
			coasterSaveData.FillSaveDataObject(coasterEntity);
			coasterSaveData.Save();	// this will only save the data if any value changed
			SocialPlatformsManager.Instance.DoServerSave();
		}
		else if(data is bool)
		{
			shouldSaveWorld = (bool) data;
		}

		SaveEntirePark(shouldSaveWorld);
	}

	/// <summary>
	/// With a non-empty message or info, shows a non-closable error dialog whose OK button quits.
	/// Its text is the localized generic error, then each non-empty part after a blank line:
	/// message "a" and info "b" give the error text + "\n\na\n\nb". With both parts empty or null,
	/// the app quits at once.
	/// </summary>
	public void CloseGame(string message = "", string info = "")
	{
		if((message != null && message.Length > 0)
			|| (info != null && info.Length > 0))
		{
			var loc = Localization.Instance;
			string dialogString = loc.GetLocalizedString("generic__error_message");
			if(message != null && message != String.Empty)
			{
				dialogString += "\n\n" + message;
			}
			if(info != null && info != String.Empty)
			{
				dialogString += "\n\n" + info;
			}

			GameDialog parkStuckDialog = new GameDialog(dialogString)
			{
				title = loc.GetLocalizedString("generic__error"),
				acceptButtonString = loc.GetLocalizedString("generic__ok"),
				acceptButtonCallback = AppQuit,
				acceptButtonCallbackData = new object[] { message, info },
				closeButtonEnabled = false,
			};

			ViewManager.Instance.AddView(Evrivik.RCTM.Views.ViewID.GameDialog, parkStuckDialog);
		}
		else
		{
			AppQuit();
		}
	}

	/// <summary>
	/// Matches the dialog callback signature; the data argument is ignored.
	/// </summary>
	private static void AppQuit(object data = null)
	{
		Application.Quit();
	}

	private void InitializePark()
	{
		CoroutineRunner.RunCoroutine(InternetConnectionCheck());
	}


	/// <summary>
	/// First step of the load chain: waits for the language, shows the low-memory notice, then
	/// polls the connection check every 2 seconds. No connection closes the game with an error, a
	/// missing storage permission enters the permission loop, and otherwise loading continues.
	/// </summary>
	IEnumerator InternetConnectionCheck()
	{
		var loc = Localization.Instance;
		loc.Initialize();
		while(loc.isLoadingLanguage)
		{
			yield return null;
		}

		DisplaySufficientHardwarePopup();

		ConnectionManager.StartCheckForInternetConnection();

		WaitForSeconds waitForSecondsInstance = new WaitForSeconds(2f);
		while(!ConnectionManager.checkingDone)
		{
			yield return waitForSecondsInstance;
		}

		if(!ConnectionManager.hasInternetConnection)
		{
			CloseGame(Localization.Instance.GetLocalizedString("error_no_internet_connection"), "ParkManager:InternetConnectionCheck");
		}
		else if(!PermissionsManager.IsPermissionGranted(AN_ManifestPermission.WRITE_EXTERNAL_STORAGE))
		{
			// Subscribed before the dialog is shown, and it stays subscribed through repeated
			// denials.
			PermissionsManager.ActionPermissionsRequestCompleted += HandleActionPermissionsRequestCompleted;
			RequestPermissionsAndContinueLoading();
		}
		else
		{
			ContinueLoading();
		}
	}

	private void ContinueLoading()
	{
		TimeManager.Instance.Initialize();

		// Subscribes before initializing the social platform, so the handler is in place if the
		// load result arrives during Initialize.
		SocialEventManager.OnPlayerSaveGameLoaded += OnPlayerSaveGameLoaded;
		SocialPlatformsManager.Instance.Initialize();
	}

	/// <summary>
	/// Explains the storage permission: OK triggers the system request, and closing the dialog
	/// quits the app.
	/// </summary>
	private void RequestPermissionsAndContinueLoading()
	{
		Localization loc = Localization.Instance;
		GameDialog dialog = new GameDialog(loc.GetLocalizedString("android_permissions_check__message"))
		{
			title = loc.GetLocalizedString("android_permissions_check__title"),
			acceptButtonString = loc.GetLocalizedString("generic__ok"),
			acceptButtonCallback = OnRequestPermissionDialogDismissed,
			closeButtonEnabled = true,
			closeButtonCallback = AppQuit
		};
		
		ViewManager.Instance.AddView(Evrivik.RCTM.Views.ViewID.GameDialog, dialog);
	}

	private void OnRequestPermissionDialogDismissed(object data = null)
	{
		PermissionsManager.Instance.RequestPermissions(AN_ManifestPermission.WRITE_EXTERNAL_STORAGE);
	}

	/// <summary>
	/// A result with no entry for the storage permission counts as denied. Failure or denial shows
	/// the explanation dialog again, looping until the permission is granted or the player quits. A
	/// grant unsubscribes and continues loading.
	/// </summary>
	private void HandleActionPermissionsRequestCompleted(AN_GrantPermissionsResult res)
	{
		AN_PermissionState state;
		if(!res.RequestedPermissionsState.TryGetValue(AN_ManifestPermission.WRITE_EXTERNAL_STORAGE, out state))
		{
			state = AN_PermissionState.PERMISSION_DENIED;
		}

		if(res.IsFailed || state == AN_PermissionState.PERMISSION_DENIED)
		{
			RequestPermissionsAndContinueLoading();
		}
		else
		{
			PermissionsManager.ActionPermissionsRequestCompleted -= HandleActionPermissionsRequestCompleted;
			ContinueLoading();
		}
	}

	/// <summary>
	/// Shows an informational dialog when Unity reports under 512 MB of system memory. Loading
	/// carries on regardless, and the dialog is kept in the dialog field for UI_ClosePopup.
	/// </summary>
	private void DisplaySufficientHardwarePopup()
	{
		bool showPopup = false;

		if (SystemInfo.systemMemorySize < 512)
		{
			showPopup = true;
		}

		if(showPopup)
		{
			var loc = Localization.Instance;
			dialog = new GameDialog(loc.GetLocalizedString("popup__low_end_device__message"))
			{
				title = loc.GetLocalizedString("popup__low_end_device__title"),
				acceptButtonString = loc.GetLocalizedString("generic__ok"),
				acceptButtonCallback = UI_ClosePopup,
				acceptButtonCallbackData = null,
				closeButtonEnabled = false,
			};

			ViewManager.Instance.AddView(Evrivik.RCTM.Views.ViewID.GameDialog, dialog);

		}
	}

	/// <summary>
	/// Removes the GameDialog view only while the low-memory dialog is recorded, then forgets it.
	/// </summary>
	public void UI_ClosePopup(object data)
	{
		if(dialog != null)
		{
			ViewManager.Instance.RemoveView(Evrivik.RCTM.Views.ViewID.GameDialog, null, false);
			dialog = null;
		}
	}

	private void OnPlayerSaveGameLoaded(bool success)
	{
		// One-shot handler, so it unsubscribes first.
		SocialEventManager.OnPlayerSaveGameLoaded -= OnPlayerSaveGameLoaded;

		if(success)
		{
			// A player who has not completed tutorial sequence 1 has all saves reset, with
			// LoadWorld as the callback; others go straight to LoadWorld.
			bool firstTime = !TutorialManager.IsSequence1Completed();

			if(firstTime)
			{
				SocialPlatformsManager.Instance.ResetAllSaves(LoadWorld);
			}
			else
			{
				LoadWorld();
			}
		}
		else
		{
			// something went wrong, we are stuck
			CloseGame(Localization.Instance.GetLocalizedString("error_load_problem"), "ParkManager:OnPlayerSaveGameLoaded");
		}
	}

	private void LoadWorld()
    {
		CoroutineRunner.RunCoroutine(LoadSystemsAndWorld());
	}

	// this is split off because it has to be a coroutine, and InitializePark, which is called from
	// OpenPark, is not a MonoBehaviour
	IEnumerator RunLoadWorld()
	{
		// Removed again at the end of Initialize.
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoadComplete;

		AsyncOperation asyncOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Park");

		float previousProgressReported = 0f;

		while (! asyncOperation.isDone)
		{
			// Scene progress is scaled into a 0.05 slice, and only the increase since the last
			// report is sent: progress 0.5 then 0.9 sends 0.025 then 0.02.
			var currentProgressReported = asyncOperation.progress * LOADING_BAR_UPDATE_SIZE_SMALL;
			ViewManager.Instance.UpdateView(Evrivik.RCTM.Views.ViewID.LoadingPark, currentProgressReported - previousProgressReported);
			previousProgressReported = currentProgressReported;
			yield return asyncOperation;
		}
	}

	private void OnSceneLoadComplete(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
	{
		// sceneLoaded fires for every scene, but only the Park scene starts Initialize.
		if(scene.name == "Park")
		{
			CoroutineRunner.RunCoroutine(Initialize());
		}
	}

	/// <summary>
	/// Builds the park inside the loaded scene: camera bounds, the selection view, a wait for
	/// fences, world tiles and props, the editor, then the saved park or a new one, the simulation
	/// and peeps, and finally entry into the park. Loading-bar increments are reported between
	/// steps, with frame yields in between.
	/// </summary>
	IEnumerator Initialize()
	{
		UnityEngine.Object.FindObjectOfType<ParkCamera>().SetBB2D(worldObject.GetWorldBounds());
		ViewManager.Instance.UpdateView(Evrivik.RCTM.Views.ViewID.LoadingPark, LOADING_BAR_UPDATE_SIZE_SMALL);

		yield return null;

		ViewManager.Instance.GetStayAliveView<Evrivik.RCTM.Views.ParkEntitySelectionView>(Evrivik.RCTM.Views.ViewID.ParkEntitySelectionView).Initialize();

		// Polled once per second; tiles and the editor are not created until every fence resource
		// is loaded.
		while(! FenceResourceManager.Instance.AreAllFencesLoaded())
		{
			yield return loadingWaitFor1Second;
		}

		// load the world
		worldObject.InitializeParkTilesAndProps();

		// create the editor. This will create all the other editor tools
		parkEditor = new ParkEditor(worldObject);

		// load the park
		startTutorial = false;
		loadedParkEntities = false;

		// A null result means there is no saved park, which is treated as a first run.
		var parkSaveData = currentPark.LoadPark();
		if (parkSaveData != null)
		{
			parkSaveData.CompileLoadedData();

			var parkEntitiesSaveData = parkSaveData.parkEntitiesSaveData;

			ViewManager.Instance.UpdateView(Evrivik.RCTM.Views.ViewID.LoadingPark, LOADING_BAR_UPDATE_SIZE_MEDIUM);

			yield return null;

			// load all parkEntities
			if (parkEntitiesSaveData != null)
			{
				// Entity loading runs as its own coroutine, and this one polls
				// isLoadingParkEntities each frame until it finishes.
				CoroutineRunner.RunCoroutine(parkEditor.LoadParkEntities(parkEntitiesSaveData));

				while (parkEditor.isLoadingParkEntities)
				{
					yield return null;
				}

				currentPark.PeepSpawner.CalculateInitialPeepsInPark();

				loadedParkEntities = true;
			}

			// initialize park entrance
			currentPark.GetParkEntrance().InitializeParkEntrance(parkSaveData.parkEntranceSaveData);

			ViewManager.Instance.UpdateView(Evrivik.RCTM.Views.ViewID.LoadingPark, LOADING_BAR_UPDATE_SIZE_MEDIUM);

			yield return null;
		}
		else // we don't have a park saved, we save it now
		{
			// First run: flags the tutorial and first-run analytics, disables seasonal content for
			// this session and saves the new park right away.
			startTutorial = true;
			AnalyticsWrapper.IsFirstRun = true;

            if (Application.platform == RuntimePlatform.IPhonePlayer ||
	            Application.platform == RuntimePlatform.Android)
            {
	            HelpshiftHelper.Instance.InstallHelpshiftSDK();
			}

			SeasonalManager.Instance.DisableSeasonalForThisSession();
			currentPark.SavePark();
			ViewManager.Instance.UpdateView(Evrivik.RCTM.Views.ViewID.LoadingPark, 0.2f);

			yield return null;
		}

		EventSystem.Dispatch(LoadingEvents.ShouldShowTips, null);

		// Receives true when no entities were loaded, either on a first run or when the save had
		// no entity data.
		SimulationManager.Instance.Initialize(!loadedParkEntities);

		parkEditor.shouldLoadCoasterTracks = true;

		if(loadedParkEntities)
		{
			ParkEntityNamingManager.Instance.InitializeFromCurrentParkEntities();
			AchievementManager.Instance.InitializeAchievementLists();
		}
		
		this.worldGround.UpdateCombinedGroundMesh();

		// Initialize Influence Subsystems (needs all parkEntities and walkways and stuff)
		InfluenceSystem.Instance.InitializeInfluenceSubsystems();

		ViewManager.Instance.UpdateView(Evrivik.RCTM.Views.ViewID.LoadingPark, LOADING_BAR_UPDATE_SIZE_XSMALL);

		yield return null;

        // The flag is cleared before spawning starts, so initial peeps keep spawning until the
        // simulation wait below ends.
        currentPark.PeepSpawner.ShouldStopSpawningInitialPeepsInPark = false;
		CoroutineRunner.RunCoroutine(currentPark.PeepSpawner.SpawnInitialPeepsOnPark());

		// we create the sound manager last here b/c the sound manager may need to play music and it should start it at the first song
		SoundManager.Instance.SetSettingsFromPrefs();

		ParkSettingsManager.Instance.EnableShadows();

		ViewManager.Instance.UpdateView(Evrivik.RCTM.Views.ViewID.LoadingPark, LOADING_BAR_UPDATE_SIZE_MEDIUM);

		yield return null;

		SoundManager.Instance.PlayBGMusic(SoundManager.Instance.SoundBank.ParkBGM);

		RetentionNotificationsScheduler.Schedule();



		// now wait for the simulation manager to be complete before allowing peeps in
		float maxWaitTime = 0;
		// Each frame adds 0.01 to a running total and reports it until that total nears 0.6, which
		// caps this step's share of the bar. The wait ends when the simulation is done or times
		// out.
		while (!SimulationManager.Instance.IsSimulationProcessDoneOrTimedOut())
		{
			maxWaitTime += LOADING_BAR_UPDATE_SIZE_XSMALL;
			
			if (maxWaitTime < LOADING_BAR_UPDATE_SIZE_XLARGE)
			{
				ViewManager.Instance.UpdateView(Evrivik.RCTM.Views.ViewID.LoadingPark, LOADING_BAR_UPDATE_SIZE_XSMALL);
			}
			yield return null;
		}

		// Asks the spawner to stop, then waits until it confirms that it has stopped.
		currentPark.PeepSpawner.ShouldStopSpawningInitialPeepsInPark = true;

		while (!currentPark.PeepSpawner.HasStoppedSpawningInitialPeepsInPark)
		{
			yield return null;
		}

		List<ParkEntity> entityList = currentPark.GetParkEntitiesAsList();

		var entityCount = entityList.Count;

        for (int i = 0; i < entityCount; i++)
        {
            entityList[i].SetVisualizingMode(false);

			// Yields after every 20th index (20, 40, ...) to spread the switch over frames, so the
			// first batch covers indices 0 to 20.
			if (i > 0 && i % 20 == 0)
            {
                yield return null;
            }
        }
		
		Evrivik.RCTM.SaveManager.SaveManager.BackupGameSave();
		
		ViewManager.Instance.UpdateView(Evrivik.RCTM.Views.ViewID.LoadingPark, LOADING_BAR_UPDATE_SIZE_COMPLETE);
		
		yield return null;

        MemoryCleaner.CleanMemory();   
		ViewManager.Instance.RemoveView(Evrivik.RCTM.Views.ViewID.LoadingPark, null, false);

		// Unsubscribed here, so a later Park scene load does not run Initialize again for this
		// manager.
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoadComplete;

		// cover 40 is calculated at the end, but in the case of load, that's too soon. Flag it here explicitly
		// to make cover get all mechanic booths post load baked updated
		currentPark.mechanicBoothCoverageDirty = true;
		
		currentPark.UnloadAssetBundlesPostLoad();

		// Entered last, after the loading view is removed and the post-load asset bundles are
		// unloaded.
		currentPark.EnterPark();
	}

	public int GetParkExpansionsValue()
	{
		// Only valid once Initialize has created parkEditor.
		return parkEditor.GetParkExpansionsValue();
	}

	private void Dispose()
	{
		// Unregisters events first, then disposes each owned object that exists, including the
		// shared static currentPark.
		EventSystem.Unregister(this, eventTypes);

		if(worldObject != null)
		{
			worldObject.Dispose();
			worldObject = null;
		}
		if(worldGround != null)
		{
			worldGround.Dispose();
			worldObject = null;
		}
		if(peepController != null)
		{
			peepController.Dispose();
			peepController = null;
		}
		if(parkEditor != null)
		{
			parkEditor.Dispose();
			parkEditor = null;
		}
		if(currentPark != null)
		{
			currentPark.Dispose();
			currentPark = null;
		}
	}

	public World GetWorld()
	{
		return worldObject;
	}

	private void SaveEntirePark(bool shouldSaveWorld)
	{
		// save the park

		currentPark.SavePark();
		
		// The park and the card inventory are always saved; the world only when asked, as on exit
		// or when an editor change passes true.
		if(shouldSaveWorld)
		{
			worldObject.SaveWorld();
		}
		CardInventory.Instance.SaveCardInventory();
	}

	public Vector3 CalculatePlacementPosition(Point gridPosition, Point peSize)
	{
		// Before Initialize creates the editor or after Dispose clears it, the result is
		// Vector3.zero.
		if(parkEditor != null)
		{
			return parkEditor.CalculatePlacementPosition(gridPosition, peSize);
		}
		
		return Vector3.zero;
	}
}
