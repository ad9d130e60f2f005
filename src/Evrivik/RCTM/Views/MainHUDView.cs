/*
 * Drives the main in-game HUD. It shows the player level, the park value, visitor count and
 * satisfaction, and the currency bars, and it holds the icon buttons that open the game's other
 * views. Game-state, coaster, wallet, UI and campaign events come in through HandleEvent and
 * mostly map to a layout command for SetMainHUDViewType. That method resets the buttons, applies
 * the chosen layout, then hides buttons for tutorial and level gating. Nothing in the layout or
 * the per-second Update refresh happens until a ParkEntered event clears notInPark. Static trigger
 * fields let other code queue pack ceremonies, upgrade effects and red-badge recounts, which
 * Update picks up.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.IAP;
using Debug = UnityEngine.Debug;
using Resources = Evrivik.RCTM.Resources;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.L10N;

namespace Evrivik.RCTM.Views
{
    public class MainHUDView : BaseView, IEventObserver
    {
        /// <summary>
        /// Exposes the registry constant for the main HUD under this class's own name.
        /// </summary>
        public const int MAIN_HUD_VIEW_ID = Copper.Module.ViewManagerSystem.ViewRegistry.MAIN_HUD;
        /// <summary>
        /// Commands accepted by UpdateView and SetMainHUDViewType. None and UpdateUI are not
        /// layouts: UpdateUI reapplies the last layout, and None matches no case and leaves the
        /// layout unchanged.
        /// </summary>
        public enum UpdateViewCommand
        {
            None,
            UpdateUI,
            ChangeToFullView,
            ChangeToOnlyInfoUIView,
            ChangeToOnlyInfoUIWithoutShopButtonsView,
            ChangeToOnlyLevelAndMoneyView,
            ChangeToOnlyLevelInfoView,
            ChangeToEmptyView,
            ViewTypeCount
        }

        /// <summary>
        /// Player level at or above which the financial button is shown, checked at the end of
        /// SetMainHUDViewType.
        /// </summary>
        private const int levelToReachForHeatmaps = 8;

        /// <summary>
        /// Level widget whose own Button, and the Button on its parent, are switched on only in the
        /// full layout.
        /// </summary>
        [SerializeField] private PlayerLevel playerLevel;

        // Icon buttons
        [SerializeField] private RectTransform iconButtons;
        [SerializeField] private RectTransform dailyRewardButton;
        [SerializeField] private Button settingsButton;
        [SerializeField] private Button financialButton;
        [SerializeField] private Button buildMenuButton;
        [SerializeField] private Button terraformButton;
        [SerializeField] private GameObject missionGroup;
        [SerializeField] private Button shopButton;
        [SerializeField] private Button achievementButton;
        [SerializeField] private Button socialButton;
        [SerializeField] private Button marketingButton;

        // Hud infoPanels
        [SerializeField] private RectTransform parkValueInfoBar;
        [SerializeField] private RectTransform peepsInfoBar;
        [SerializeField] private RectTransform happinessInfoBar;
        [SerializeField] private RectTransform softResourcesInfoBar;
        [SerializeField] private RectTransform hardResourcesInfoBar;
        [SerializeField] private RectTransform heartResourcesInfoBar;
        [SerializeField] private Image heartCurrencyIcon;
        /// <summary>
        /// Holds the running heart-pulse coroutine while it is active, so a new heart update waits
        /// until it is null again.
        /// </summary>
        private IEnumerator UpdateHeartCurrencyAndAnimateCoroutine = null;

        //Add resources
        [SerializeField] private GameObject softResourcesAddButton;
        [SerializeField] private GameObject hardResourcesAddButton;

        // Texts
        [SerializeField] private Text parkValueText;
        [SerializeField] private Text peepsAmountText;
        [SerializeField] private Image peepSatisfactionIcon;
        [SerializeField] private Text peepSatisfactionText;

        [SerializeField] private Text softCashText;
        [SerializeField] private Text hardCashText;
        [SerializeField] private Text heartCashText;
        [SerializeField] private Text mainRedBadge;

        [SerializeField] private GameObject coinPrefab;
        [SerializeField] private GameObject ticketPrefab;
        [SerializeField] private Sprite[] emoticonSprite;

        [SerializeField] private Animator openingAnimator;

        [SerializeField] private GameObject[] developmentControls;

        [SerializeField] private GameObject achievementsCheckMark;

        [SerializeField] private ShopPromo shopPromo;

        /// <summary>
        /// Last layout that SetMainHUDViewType actually applied. It is reapplied on park entry, on
        /// the first heart, and on an UpdateUI command. Commands sent while notInPark is true
        /// return early and are never stored here.
        /// </summary>
        [NonSerialized] public UpdateViewCommand lastCommand = UpdateViewCommand.ChangeToFullView;

        [SerializeField] private RectTransform peepUpGreenArrow;

        [SerializeField] private GameObject parkEditModeToggle;
        [SerializeField] private GameObject parkNormalModeToggle;
        /// <summary>
        /// Tracks which of the two edit-mode toggle objects is visible; UI_ToggleEditMode flips it.
        /// </summary>
        private bool isInParkEditMode = false;

        /// <summary>
        /// Pack queued by other code for an opening ceremony. Update starts the ceremony on its
        /// once-per-second tick, but only when no overlay is open, no level-up ceremony is running
        /// and no tutorial sequence is active.
        /// </summary>
        public static CardPack triggerOpenPackCeremony;
        public static bool triggerOpenPackCeremonyLock = false;
        public static bool ceremonyLock = false;

        /// <summary>
        /// Card queued by other code for an upgrade effect. Update plays the effect on matching
        /// park entities and then sets this back to null, so each assignment fires once.
        /// </summary>
        public static Card triggerUpgrade;

        /// <summary>
        /// While true, Update leaves the matching currency text alone so that RefreshLerpCurrency
        /// can animate it.
        /// </summary>
        private bool isLerpingSoftCurrency = false;
        private bool isLerpingHardCurrency = false;

        /// <summary>
        /// Starts true, so Update and SetMainHUDViewType do nothing until a ParkEntered event sets
        /// it false. ParkExited sets it true again.
        /// </summary>
        private bool notInPark = true;

        /// <summary>
        /// Time.time at which Update next runs its refresh. This holds the refresh to at most once
        /// per second.
        /// </summary>
        private float nextTime = 0;
        /// <summary>
        /// Copied from the campaign manager on park entry and on the first-heart event. It decides
        /// whether the heart bar is shown and clickable.
        /// </summary>
        private bool hasReceivedFirstHeart = false;

        /// <summary>
        /// Non-null while a badge count is running. Update will not start another count until
        /// ComputeRedBadge sets it back to null.
        /// </summary>
        private IEnumerator ComputeRedBadgeCoroutine;

        /// <summary>
        /// Static request flag for a build-menu badge recount, set by RefreshRedBadge. It starts
        /// true, so the first in-park tick counts once.
        /// </summary>
        public static bool updateRedBadge = true;

        /// <summary>
        /// The same array is passed to Register in Awake and to Unregister in OnDestroy.
        /// HandleEvent has a branch for each type listed here.
        /// </summary>
        private readonly Type[] eventsToListen =
        {
            typeof (GameStateEvent),
            typeof (AchievementEvents),
            typeof (CoasterBuildingEvent),
            typeof (WalletEvents),
            typeof (UIEvent),
            typeof(CampaignBoostEvents)
        };

        #region BUTTON FUNCTIONS
        public void UI_OpenSettings()
        {
            // The generic button-pressed event goes out before the settings view is added, as in
            // the other HUD buttons.
            EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
            ViewManager.Instance.AddView(ViewIDs.VIEW_ID_MAIN_HUD_VIEW_SETTINGS, null);
        }

        public void UI_TerraformButton()
        {
            // The terraform state event comes back through HandleEvent, which switches the HUD to
            // the info-only layout.
            EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
            EventSystem.Dispatch(GameStateEvent.TerraformEditorState);
        }

        public void UI_BuildButton()
        {
            EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
            EventSystem.Dispatch(UIEvent.BuildButtonPressed);
            // Hides the icon buttons and the daily reward button while the build menu is open. The
            // info bars stay visible but can't be clicked.
            SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIView);
            Sound.SoundManager.Instance.PlaySoundFX(Sound.SoundManager.Instance.SoundBank.MenuOpen, 1.0f);
        }

        public void UI_FinanceButton()
        {
            EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
            // Seasonal content is turned off before the finance event is sent.
            EventSystem.Dispatch(SeasonalEvent.DisableSeasonal);
            EventSystem.Dispatch(UIEvent.FinanceButtonPressed);
        }

        public void UI_DebugButton()
        {
            EventSystem.Dispatch(UIEvent.DebugButtonPressed);
        }

        public void UI_DebugPushNoteButton()
        {
            // Uses the game's time manager clock, not the device clock, and schedules the note one
            // minute after that time.
            DateTime t = (DateTime) DeLorean.TimeManager.Instance.GetDateTime();
            DateTime nt = t.AddMinutes(1);
            
            NotificationsManager.Instance.ScheduleNotification(nt, "Here is a push note, enjoy!", 0);

            // The dialog shows the scheduled time converted to local time as a long time string.
            GameDialog gd = new GameDialog(String.Format("Push note scheduled for {0}\nPush the home button and wait!", nt.ToLocalTime().ToLongTimeString()));
            gd.title = "Push Note Test";
            gd.closeButtonEnabled = false;
            gd.acceptButtonString = "Ok";
            ViewManager.Instance.AddView(ViewIDs.VIEW_ID_GENERIC_MODAL, gd);
        }

        public void UI_ShowFacebookFriends()
        {
            EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
            ViewManager.Instance.AddView(ViewIDs.VIEW_ID_FACEBOOK_FRIENDS_PANEL);
        }

        public void UI_ToggleEditMode()
        {
            // Flips the mode and shows exactly one of the two toggle objects, matching the new
            // state.
            isInParkEditMode = !isInParkEditMode;
            parkEditModeToggle.SetActive(isInParkEditMode);
            parkNormalModeToggle.SetActive(!isInParkEditMode);
        }

        /// <summary>
        /// OpenShopUI - Easier to track open shop source
        /// </summary>
        public void OpenShopUI(ShopCategoryEnum category = ShopCategoryEnum.None)
        {
            EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);

            // Connects to the store before the shop UI opens. The category picks the starting
            // section, and None opens it without one.
            InAppPurchaseManager.Instance.ConnectToStore();
            
            Shop.Instance.OpenShopUi(category);
            // Like the build button, this hides the icon buttons while the shop is open.
            SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIView);
            EventSystem.Dispatch(UIEvent.ShopButtonPressed);
        }

        public void UI_OpenShop()
        {
            OpenShopUI();
        }

        public void UI_OpenShopCoin()
        {
            OpenShopUI(ShopCategoryEnum.Coins);
        }

        public void UI_OpenShopTicket()
        {
            OpenShopUI(ShopCategoryEnum.Tickets);
        }

        public void UI_OpenShopCardsPack()
        {
            OpenShopUI(ShopCategoryEnum.CardsPack);
        }

        public void UI_OpenCloseTimeManagement()
        {
            DeLorean.TimeManager.Instance.OpenCloseTimeManagementUi();
        }

        public void UI_OpenCloseQualitySettings()
        {
            FPSGuard.Instance.ToggleDebugMenuVisibility();
        }

        public void UI_OpenAchievements()
        {
            EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
            ViewManager.Instance.AddView(ViewIDs.VIEW_ID_ACHIEVEMENT_PANEL);
        }
        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Sets the visitor-bonus arrow from the campaign manager's current state before
        /// registering. After this, only campaign events change the arrow.
        /// </summary>
        public void Awake()
        {
            UpdatePeepGreenArrowState();
            EventSystem.Register(this, eventsToListen);
        }

        /// <summary>
        /// Routes each registered event type to a layout change or a partial refresh. Types and
        /// values with no case are ignored.
        /// </summary>
        public void HandleEvent(IComparable gameEvent, object data)
        {
            if (gameEvent is GameStateEvent)
            {
                switch ((GameStateEvent) gameEvent)
                {
                    case GameStateEvent.ParkExited:
                        this.notInPark = true;
                        break;
                    case GameStateEvent.ParkEntered:
                        // The HUD object is reactivated if it was inactive, so the coroutines
                        // started below and in later updates can run.
                        if (!this.isActiveAndEnabled)
                            this.gameObject.SetActive(true);
                        // notInPark must be cleared before SetMainHUDViewType is called, because
                        // that method returns at once while it is true. The heart flag is read
                        // first so that ShowAllInfoBars sees the current value.
                        this.notInPark = false;
                        hasReceivedFirstHeart = MarketingCampaignsManager.Instance.HasReceivedFirstHeart;
                        SetMainHUDViewType(lastCommand);

                        if (peepSatisfactionText != null)
                        {
                            // Uses the park-entry satisfaction value. The Update tick later
                            // replaces it with the live value.
                            float satisfaction = SimulationManager.Instance.GetPeepsSatisfactionOnEnterPark();
                            peepSatisfactionText.text = Localization.Instance.StringFormatPercentage(satisfaction);
                            // Satisfaction is a percentage, so 75 is passed as 0.75. The returned
                            // index changes the emoticon only if it falls inside the sprite array,
                            // for example 0 to 4 with five sprites; otherwise the icon keeps its
                            // old sprite.
                            int satisfactionIndex = SimulationParameters.GetPeepOverallSatisfactionIndex(satisfaction / 100.0f);
                            if (satisfactionIndex >= 0 && satisfactionIndex < this.emoticonSprite.Length)
                                peepSatisfactionIcon.sprite = emoticonSprite[satisfactionIndex];
                        }
                        // The opening animation plays once per park entry. The coroutine turns the
                        // animator off again when it reaches its Finished state.
                        this.openingAnimator.enabled = true;
                        CoroutineRunner.RunCoroutine(StopMainHUDAnimatorWhenDone());
                        break;
                    case GameStateEvent.NormalGameState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToFullView);
                        break;
                    case GameStateEvent.ParkEditorState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIWithoutShopButtonsView);
                        break;
                    case GameStateEvent.TerraformEditorState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIView);
                        break;
                    case GameStateEvent.CoasterBuildingState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIWithoutShopButtonsView);
                        break;
                    case GameStateEvent.QuitCoasterBuildingState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToFullView);
                        break;
                    case GameStateEvent.HeatmapsState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIView);
                        break;
                    case GameStateEvent.QuitHeatmapsState:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToFullView);
                        break;
                    case GameStateEvent.OpenParkEditorHUDView:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIView);
                        break;
                    // Accepted but deliberately leaves the HUD unchanged.
                    case GameStateEvent.CheckParkEntitiesConnections:
                        break;
                }
            }
            else if (gameEvent is AchievementEvents)
            {
                switch ((AchievementEvents)gameEvent)
                {
                    case AchievementEvents.AchievementCheckMark:
                        // The check mark changes only when the payload is a bool; any other
                        // payload is ignored.
                        if (data is bool)
                            SetAchievementCheckMark((bool)data);
                        break;
                }
            }
            else if (gameEvent is CoasterBuildingEvent)
            {
                switch ((CoasterBuildingEvent)gameEvent)
                {
                    case CoasterBuildingEvent.SwitchCoasterBuilderModeEditToRunTestMode:
                        // The HUD is emptied while a coaster test run plays and goes back to the
                        // info-only layout without shop buttons when editing resumes.
                        SetMainHUDViewType(UpdateViewCommand.ChangeToEmptyView);
                        break;
                    case CoasterBuildingEvent.SwitchCoasterBuilderModeRunTestToEditMode:
                        SetMainHUDViewType(UpdateViewCommand.ChangeToOnlyInfoUIWithoutShopButtonsView);
                        break;
                }
            }
            else if (gameEvent is WalletEvents)
            {
                switch ((WalletEvents) gameEvent)
                {
                    case WalletEvents.HeartCurrencyUpdated:
                        // Each heart update starts a new coroutine.
                        // UpdateHeartCurrencyTextAndAnimate runs these pulses one after another
                        // rather than letting them overlap.
                        CoroutineRunner.RunCoroutine(UpdateHeartCurrencyTextAndAnimate());
                        break;
                }
            }
            else if (gameEvent is UIEvent)
            {
                switch ((UIEvent) gameEvent)
                {
                    case UIEvent.FirstHeartReceived:
                        // Re-reading the flag and reapplying the current layout makes the heart
                        // bar appear without changing the layout.
                        hasReceivedFirstHeart = MarketingCampaignsManager.Instance.HasReceivedFirstHeart;
                        SetMainHUDViewType(lastCommand);
                        break;
                    default:
                        break;
                }
            }
            else if (gameEvent is CampaignBoostEvents)
            {
                switch ((CampaignBoostEvents)gameEvent)
                {
                    case CampaignBoostEvents.OnMarketingCampaignStateChanged:
                    case CampaignBoostEvents.OnCloseMarketingCampaignFeedBack:
                    case CampaignBoostEvents.OnTrainStationCampaignStopped:
                    case CampaignBoostEvents.OnTrainStationCampaignStarted:
                    case CampaignBoostEvents.OnBonusLerpingFinished:
                        // Any campaign or train-station change can change whether the visitor
                        // bonus is rising, so the arrow is recomputed from the manager.
                        UpdatePeepGreenArrowState();
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Applies layout commands, or refreshes the numbers for any other payload, including null.
        /// </summary>
        public override void UpdateView(object data)
        {
            base.UpdateView(data);
            if (data is UpdateViewCommand)
            {
                UpdateViewCommand command = (UpdateViewCommand)data;
                switch (command)
                {
                    case UpdateViewCommand.UpdateUI:
                        // Reapplies the stored layout, which also refreshes every text through
                        // RefreshView.
                        SetMainHUDViewType(lastCommand);
                        break;
                    case UpdateViewCommand.ChangeToEmptyView:
                    case UpdateViewCommand.ChangeToFullView:
                    case UpdateViewCommand.ChangeToOnlyInfoUIView:
                    case UpdateViewCommand.ChangeToOnlyInfoUIWithoutShopButtonsView:
                    case UpdateViewCommand.ChangeToOnlyLevelInfoView:
                        // These layouts are passed straight to SetMainHUDViewType. A command with
                        // no case here, such as None, does nothing.
                        SetMainHUDViewType(command);
                        break;
                    default:
                        break;

                }
            }
            else
            {
                // Any non-command payload just rewrites the level, park value, visitor and
                // currency texts.
                RefreshView();
            }


        }

        /// <summary>
        /// Runs every frame but does its work at most once per second and only while in a park.
        /// </summary>
        public void Update()
        {
            // Outside a park nothing here runs, so nextTime isn't advanced either.
            if (this.notInPark)
                return;
            if (ParkManager.currentPark != null && Time.time >= nextTime)
            {
                // The lerping flags stop this tick from overwriting a currency text that
                // RefreshLerpCurrency is animating.
                if (softCashText != null && !isLerpingSoftCurrency)
                {
                    softCashText.text = Localization.Instance.StringFormatGameCurrency(Wallet.Instance.SoftCurrency);
                }
                if (hardCashText != null && !isLerpingHardCurrency)
                {
                    hardCashText.text = Localization.Instance.StringFormatGameCurrency(Wallet.Instance.HardCurrency);
                }
                // Visitor-related texts are updated only when the park has a spawner.
                if (ParkManager.currentPark != null && ParkManager.currentPark.PeepSpawner != null)
                {
                    if (peepSatisfactionText != null)
                    {
                        float satisfaction = SimulationManager.Instance.GetPeepsSatisfaction(false);
                        peepSatisfactionText.text = Localization.Instance.StringFormatPercentage(satisfaction);
                        // Same percentage-to-fraction step and bounds check as on park entry, but
                        // using the live satisfaction value.
                        int satisfactionIndex = SimulationParameters.GetPeepOverallSatisfactionIndex(satisfaction / 100.0f);
                        if (satisfactionIndex >= 0 && satisfactionIndex < this.emoticonSprite.Length)
                            peepSatisfactionIcon.sprite = emoticonSprite[satisfactionIndex];
                    }
                    if (peepsAmountText != null)
                    {
                        UpdatePeepAmountText();
                    }
                    if (parkValueText != null)
                    {
                        UpdateParkValueText();
                    }    
                }
                // The badge recount, the wait while the level is lerping, and the ceremony and
                // upgrade checks are one else-if chain. On a tick that starts a recount, the
                // ceremony and upgrade checks wait for a later tick.
                if(mainRedBadge != null && updateRedBadge)
                {
                    if(ComputeRedBadgeCoroutine == null)
                    {
                        // The request flag is cleared before the coroutine starts, so a
                        // RefreshRedBadge call made during the count sets it again and triggers
                        // one more count on a later tick.
                        updateRedBadge = false;
                        ComputeRedBadgeCoroutine = ComputeRedBadge();
                        StartCoroutine(ComputeRedBadgeCoroutine);
                    }
                }
                else if (PlayerLevel.isRefreshLerp)
                {
                    //Do nothing just wait until lerp is finished
                }
                else if (!ViewManager.Instance.IsOverlayOpen())
                {
                    // Pack ceremonies come before upgrade effects, and both wait until no overlay
                    // is open. An upgrade is handled only on a tick with no ceremony pending.
                    if (triggerOpenPackCeremony != null && !CelebrationManager.levelUpCeremonyOngoing)
                    {
                        // During a tutorial sequence the ceremony is held back; the pack stays
                        // queued and is checked again on the next tick.
                        if (!TutorialManager.Instance.IsInSequence)
                        {
                            CardInventory.Instance.StartOpenPackCeremony(triggerOpenPackCeremony);
                        }
                    }
                    else if (triggerUpgrade != null && ParkManager.currentPark)
                    {
                        // Scans every park entity and plays the effect on each one whose
                        // construction has a BasicBrick with the same identification name as the
                        // queued card's entity data. More than one entity can match.
                        List<ParkEntity> tempList = ParkManager.currentPark.GetParkEntitiesAsList();
                        for (int i = 0, l = tempList.Count; i < l; i++)
                        {
                            ParkEntity parkEntity = tempList[i];
                            if (parkEntity != null && parkEntity.construction != null)
                            {
                                //1st Check: Normal check
                                BasicBrick brick = parkEntity.construction.GetBrick<BasicBrick>();
                                if (brick != null)
                                {
                                    if (brick.data != null)
                                    {
                                        if (brick.data.identificationName == triggerUpgrade.entityData.identificationName)
                                        {
                                            parkEntity.PlayUpgradeVFX();
                                        }
                                    }
                                }
                            }
                        }
                        // Cleared after the scan even when nothing matched, so the effect is
                        // attempted only once per queued card.
                        triggerUpgrade = null;
                    }
                }
                // Schedules the next refresh one second ahead. A tick at time 10.3 allows the next
                // one at 11.3 or later.
                nextTime = Time.time + 1f;
            }
        }

        /// <summary>
        /// Shows the given image for one second: red when online is true, white otherwise. When
        /// online is false and the image is already active, it is left as it is.
        /// </summary>
        private IEnumerator ShowIsSaving(GameObject savingImage, bool online)
        {

            if (online || !savingImage.activeSelf)
            {
                if (online)
                {
                    savingImage.GetComponent<Image>().color = Color.red;
                }
                else
                {
                    savingImage.GetComponent<Image>().color = Color.white;
                }
                savingImage.SetActive(true);
                yield return new WaitForSeconds(1f);
                savingImage.SetActive(false);
            }

            yield return null;
        }

        /// <summary>
        /// Static call that closes the open dialogs and panels, makes sure the shop, main HUD and
        /// park observer views are present, and then sends the normal-state event. That event sets
        /// this HUD to the full layout.
        /// </summary>
        public static void ClearScreen()
        {
            if (ViewManager.Instance.IsActiveView(ViewIDs.VIEW_ID_SHOP_DETAILS_DIALOG))
            {
                ShopDetailsView.ShopDetailsViewCommandStruct shopDetailsDialogCommand = new ShopDetailsView.ShopDetailsViewCommandStruct();
                shopDetailsDialogCommand.command = ShopDetailsView.SHOP_DETAILS_DIALOG_COMMAND.CLOSE_DIALOG;
                // The shop details dialog is closed through its own command rather than removed
                // directly. The additional cost dialog is checked only in this branch.
                ViewManager.Instance.UpdateView(ViewIDs.VIEW_ID_SHOP_DETAILS_DIALOG, shopDetailsDialogCommand);

                if (ViewManager.Instance.IsActiveView(ViewIDs.VIEW_ID_ADDITIONAL_COST_DIALOG))
                    ViewManager.Instance.RemoveView(ViewIDs.VIEW_ID_ADDITIONAL_COST_DIALOG);
            }

            if (ViewManager.Instance.IsActiveView(ViewIDs.VIEW_ID_INFO_PANEL_VIEW))
            {
                InfoPanelView.InfoPanelViewCommandStruct infoPanelViewCommand = new InfoPanelView.InfoPanelViewCommandStruct();
                infoPanelViewCommand.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.CLOSE_VIEW;
                ViewManager.Instance.UpdateView(ViewIDs.VIEW_ID_INFO_PANEL_VIEW, infoPanelViewCommand);
            }

            if (ViewManager.Instance.IsActiveView(ViewIDs.VIEW_ID_GENERIC_MODAL))
                ViewManager.Instance.RemoveView(ViewIDs.VIEW_ID_GENERIC_MODAL);


            if (ViewManager.Instance.IsActiveView(ViewIDs.VIEW_ID_ACHIEVEMENT_PANEL))
                ViewManager.Instance.RemoveView(ViewIDs.VIEW_ID_ACHIEVEMENT_PANEL);

            if (ViewManager.Instance.IsActiveView(ViewIDs.VIEW_ID_DEV_CELEBRATION_VIEW))
                ViewManager.Instance.RemoveView(ViewIDs.VIEW_ID_DEV_CELEBRATION_VIEW);

            // Calls the time manager's open/close call for its UI.
            DeLorean.TimeManager.Instance.OpenCloseTimeManagementUi();

            // Looks up the mission panel in the scene and closes its bubble if one exists.
            Mission missionPanel = FindObjectOfType<Mission>();
            if (missionPanel)
            {
                missionPanel.CloseBubble();
            }

            if (!ViewManager.Instance.IsActiveView(ViewIDs.VIEW_ID_SHOP_VIEW))
                ViewManager.Instance.AddView(ViewIDs.VIEW_ID_SHOP_VIEW);

            if (!ViewManager.Instance.IsActiveView(ViewIDs.VIEW_ID_MAIN_HUD_VIEW))
                ViewManager.Instance.AddView(ViewIDs.VIEW_ID_MAIN_HUD_VIEW);

            if (!ViewManager.Instance.IsActiveView(ViewIDs.VIEW_ID_PARK_OBSERVER_VIEW))
                ViewManager.Instance.AddView(ViewIDs.VIEW_ID_PARK_OBSERVER_VIEW);

            // Sent last, after the base views are in place, so the full layout is applied with
            // them present.
            EventSystem.Dispatch(GameStateEvent.NormalGameState);
        }

        /// <summary>
        /// Requests a recount. Update performs it on its next tick once no count is running.
        /// </summary>
        public static void RefreshRedBadge()
        {
            updateRedBadge = true;
        }

        /// <summary>
        /// Counts new cards, other than Color cards, whose entity filter maps to a build-menu
        /// filter that is active. The whole loop runs before the first yield, so the count finishes
        /// within one frame.
        /// </summary>
        private IEnumerator ComputeRedBadge()
        {
            int totalRedBadge = 0;
            int i = 0;
            int n = CardDatabase.AllCardDatabase.Count;
            while (i < n)
            {
                if (CardDatabase.AllCardDatabase[i].cardType != CardTypeEnum.Color)
                {
                    Card card = CardDatabase.AllCardDatabase[i].GetCard();
                    if (card != null && card.IsNewCard() && CardDatabase.buildMenuFilterBySubFilter.ContainsKey(card.entityData.filter))
                    {
                        BuildMenuFilter filter = CardDatabase.buildMenuFilterBySubFilter[card.entityData.filter];
                        if (filter.isActive)
                            totalRedBadge++;
                    }
                }
                i++;
            }

            // The badge's parent is hidden first and shown again only for a positive count. With 3
            // matching cards it reads "3"; with none it stays hidden.
            mainRedBadge.transform.parent.gameObject.SetActive(false);
            if (totalRedBadge > 0)
            {
                mainRedBadge.text = totalRedBadge.ToString();
                mainRedBadge.transform.parent.gameObject.SetActive(true);
            }
            // Cleared so that Update can start the next recount.
            ComputeRedBadgeCoroutine = null;
            yield return null;
        }

        /// <summary>
        /// Animates the soft currency text from the old value to the new one. The flag keeps Update
        /// from writing the text until the animation ends. Nothing happens if the text is missing.
        /// </summary>
        public void StartRefreshLerpSoftCurrency(Vector3 starPos, int lastCurrency, int newCurrency)
        {
            if (softCashText)
            {
                this.isLerpingSoftCurrency = true;
                StartCoroutine(RefreshLerpCurrency(softCashText, lastCurrency, newCurrency));
            }
        }

        /// <summary>
        /// Hard currency version of the method above, with its own flag.
        /// </summary>
        public void StartRefreshLerpHardCurrency(Vector3 starPos, int lastCurrency, int newCurrency)
        {
            if (hardCashText)
            {
                this.isLerpingHardCurrency = true;
                StartCoroutine(RefreshLerpCurrency(hardCashText, lastCurrency, newCurrency));
            }
        }

        /// <summary>
        /// Waits 1.2 seconds, then counts the text from lastCurrency to newCurrency over 0.5
        /// seconds. For 100 to 300, the text shows 200 once 0.25 seconds have passed. Mathf.Lerp
        /// clamps its fraction to 1, so the last frame shows 300 even if it overshoots 0.5 seconds.
        /// </summary>
        public IEnumerator RefreshLerpCurrency(Text currencyText, int lastCurrency, int newCurrency)
        {
            // Wait a small amount	
            yield return new WaitForSeconds(1.2f);

            // Do the Lerp stuff
            float startValue = lastCurrency;
            float endValue = newCurrency;
            float totalTime = 0.5f;
            float timeElapsed = 0;

            while (timeElapsed < totalTime)
            {
                timeElapsed += Time.deltaTime;
                float value = Mathf.Lerp(startValue, endValue, timeElapsed / totalTime);
                currencyText.text = Localization.Instance.StringFormatGameCurrency(value);
                yield return null;
            }

            // Any text other than the soft one clears the hard flag, so this coroutine is meant to
            // be given one of those two texts.
            if (currencyText == softCashText)
            {
                this.isLerpingSoftCurrency = false;
            }
            else
            {
                this.isLerpingHardCurrency = false;
            }
        }

        /// <summary>
        /// Applies a layout in three steps: reset the icon buttons to visible and refresh the
        /// texts, apply the command's layout, then hide what the tutorial and level gates require.
        /// Calls made outside a park are ignored and not stored in lastCommand.
        /// </summary>
        public void SetMainHUDViewType(UpdateViewCommand command)
        {
            if (notInPark)
                return;
            this.buildMenuButton.gameObject.SetActive(true);
            this.terraformButton.gameObject.SetActive(true);
            this.missionGroup.gameObject.SetActive(true);
            this.shopButton.gameObject.SetActive(true);
            this.achievementButton.gameObject.SetActive(true);
            this.socialButton.gameObject.SetActive(true);
            this.dailyRewardButton.gameObject.SetActive(true);
            RefreshView();
            // The back button action is removed on every call and registered again only by the
            // full layout, so the other layouts have no quit prompt.
            UnregisterBackButtonAction();

            switch (command)
            {
                case UpdateViewCommand.ChangeToFullView:
                    lastCommand = command;
                    // Only this layout makes the level widget and the info bars clickable and
                    // shows the add-currency buttons.
                    playerLevel.gameObject.SetActive(true);
                    playerLevel.gameObject.GetComponent<Button>().enabled = true;
                    playerLevel.transform.parent.gameObject.GetComponent<Button>().enabled = true;
                    ShowAllInfoBars(true, true);
                    this.iconButtons.gameObject.SetActive(true);
                    this.dailyRewardButton.gameObject.SetActive(true);
                    // During a tutorial sequence the back button is not registered, even in the
                    // full layout.
                    if (!TutorialManager.Instance.IsInSequence)
                        RegisterBackButtonAction();
                    break;
                case UpdateViewCommand.ChangeToOnlyInfoUIView:
                    lastCommand = command;
                    playerLevel.gameObject.SetActive(true);
                    playerLevel.gameObject.GetComponent<Button>().enabled = false;
                    playerLevel.transform.parent.gameObject.GetComponent<Button>().enabled = false;
                    ShowAllInfoBars(false, false);
                    this.iconButtons.gameObject.SetActive(false);
                    this.dailyRewardButton.gameObject.SetActive(false);
                    break;
                case UpdateViewCommand.ChangeToOnlyInfoUIWithoutShopButtonsView:
                    lastCommand = command;
                    // This layout hides the level widget, which the plain info-only layout keeps
                    // visible. Both disable the same buttons.
                    playerLevel.gameObject.SetActive(false);
                    playerLevel.gameObject.GetComponent<Button>().enabled = false;
                    playerLevel.transform.parent.GetComponent<Button>().enabled = false;
                    ShowAllInfoBars(false, false);
                    this.iconButtons.gameObject.SetActive(false);
                    this.dailyRewardButton.gameObject.SetActive(false);
                    break;
                case UpdateViewCommand.ChangeToOnlyLevelAndMoneyView:
                    lastCommand = command;
                    playerLevel.gameObject.SetActive(true);
                    playerLevel.gameObject.GetComponent<Button>().enabled = false;
                    playerLevel.transform.parent.gameObject.GetComponent<Button>().enabled = false;
                    // Shows only the soft and hard currency bars and hides the add buttons.
                    ShowOnlyResourcesInfoBars();
                    this.iconButtons.gameObject.SetActive(false);
                    this.dailyRewardButton.gameObject.SetActive(false);
                    break;
                case UpdateViewCommand.ChangeToOnlyLevelInfoView:
                    lastCommand = command;
                    playerLevel.gameObject.SetActive(true);
                    playerLevel.gameObject.GetComponent<Button>().enabled = false;
                    playerLevel.transform.parent.gameObject.GetComponent<Button>().enabled = false;
                    HideAllInfoBars();
                    this.iconButtons.gameObject.SetActive(false);
                    this.dailyRewardButton.gameObject.SetActive(false);
                    break;
                // Empty layout: no level widget, no info bars and no icon buttons. The Button
                // components are left as they were.
                case UpdateViewCommand.ChangeToEmptyView:
                    lastCommand = command;
                    playerLevel.gameObject.SetActive(false);
                    HideAllInfoBars();
                    this.iconButtons.gameObject.SetActive(false);
                    this.dailyRewardButton.gameObject.SetActive(false);
                    break;
            }

            // While tutorial sequence 1 is loaded, running and not complete, each listed button
            // stays hidden until its step of sequence 1 is finished, and shop, achievements and
            // social are hidden for the rest of the sequence. This runs after the layout, so it
            // overrides what the layout showed.
            if (TutorialManager.Instance.isLoaded && TutorialManager.Instance.IsInSequence && !TutorialManager.Instance.IsSequenceCompleted(1))
            {
                if (!TutorialManager.Instance.IsStepFinised(1, 4))
                {
                    this.dailyRewardButton.gameObject.SetActive(false);
                }

                if (!TutorialManager.Instance.IsStepFinised(1, 5))
                {
                    this.buildMenuButton.gameObject.SetActive(false);
                }

                if (!TutorialManager.Instance.IsStepFinised(1, 10))
                {
                    this.missionGroup.gameObject.SetActive(false);
                }

                if (!TutorialManager.Instance.IsStepFinised(1, 12))
                {
                    this.terraformButton.gameObject.SetActive(false);
                }
                this.shopButton.gameObject.SetActive(false);
                this.achievementButton.gameObject.SetActive(false);
                this.socialButton.gameObject.SetActive(false);
            }

            // Level gates are checked last, on every call: finance needs levelToReachForHeatmaps,
            // and marketing needs the campaign manager's unlock level.
            financialButton.gameObject.SetActive(Account.Instance.PlayerLevel >= levelToReachForHeatmaps);
            marketingButton.gameObject.SetActive(Account.Instance.PlayerLevel >= MarketingCampaignsManager.Instance.GetLevelToUnlockMarketing);
        }

        #endregion

        #region UTILITY METHODS

        /// <summary>
        /// Shows every info bar. clickEnabled sets whether they react to taps and buttonEnabled
        /// whether the add-currency buttons show. The heart bar is shown only after the first
        /// heart.
        /// </summary>
        private void ShowAllInfoBars(bool clickEnabled, bool buttonEnabled)
        {
            this.parkValueInfoBar.gameObject.SetActive(true);
            this.parkValueInfoBar.gameObject.GetComponent<Button>().enabled = clickEnabled;
            this.peepsInfoBar.gameObject.SetActive(true);
            this.peepsInfoBar.gameObject.GetComponent<Button>().enabled = clickEnabled;
            this.happinessInfoBar.gameObject.SetActive(true);
            this.happinessInfoBar.gameObject.GetComponent<Button>().enabled = clickEnabled;
            this.softResourcesInfoBar.gameObject.SetActive(true);
            this.softResourcesInfoBar.gameObject.GetComponent<Button>().enabled = clickEnabled;
            this.hardResourcesInfoBar.gameObject.SetActive(true);
            this.hardResourcesInfoBar.gameObject.GetComponent<Button>().enabled = clickEnabled;
            this.heartResourcesInfoBar.gameObject.SetActive(hasReceivedFirstHeart);
            // The heart bar's button is searched for in its children, unlike the other bars. It is
            // clickable only when the first heart has been received and clickEnabled is true.
            this.heartResourcesInfoBar.gameObject.GetComponentInChildren<Button>().enabled = !hasReceivedFirstHeart ? false : clickEnabled;
            this.softResourcesAddButton.gameObject.SetActive(buttonEnabled);
            this.hardResourcesAddButton.gameObject.SetActive(buttonEnabled);
        }

        private void HideAllInfoBars()
        {
            this.softResourcesAddButton.gameObject.SetActive(false);
            this.hardResourcesAddButton.gameObject.SetActive(false);
            this.parkValueInfoBar.gameObject.SetActive(false);
            this.peepsInfoBar.gameObject.SetActive(false);
            this.happinessInfoBar.gameObject.SetActive(false);
            this.softResourcesInfoBar.gameObject.SetActive(false);
            this.hardResourcesInfoBar.gameObject.SetActive(false);
            this.heartResourcesInfoBar.gameObject.SetActive(false);
        }

        private void ShowOnlyResourcesInfoBars()
        {
            this.softResourcesAddButton.gameObject.SetActive(false);
            this.hardResourcesAddButton.gameObject.SetActive(false);
            this.parkValueInfoBar.gameObject.SetActive(false);
            this.peepsInfoBar.gameObject.SetActive(false);
            this.happinessInfoBar.gameObject.SetActive(false);
            this.softResourcesInfoBar.gameObject.SetActive(true);
            this.hardResourcesInfoBar.gameObject.SetActive(true);
            this.heartResourcesInfoBar.gameObject.SetActive(false);
        }

        /// <summary>
        /// Rewrites the level, park value, visitors, satisfaction and all three currency texts,
        /// then refreshes the shop promotion panel with no category. It does not check for a null
        /// text and does not respect the lerping flags.
        /// </summary>
        private void RefreshView()
        {
            playerLevel.Refresh();
            UpdateParkValueText();
            UpdatePeepAmountText();
            // Passes true to the satisfaction query, unlike Update, which passes false.
            peepSatisfactionText.text = Localization.Instance.StringFormatPercentage(SimulationManager.Instance.GetPeepsSatisfaction(true));
            softCashText.text = Localization.Instance.StringFormatGameCurrency(Wallet.Instance.SoftCurrency);
            hardCashText.text = Localization.Instance.StringFormatGameCurrency(Wallet.Instance.HardCurrency);
            heartCashText.text = Localization.Instance.StringFormatGameCurrency(Wallet.Instance.HeartCurrency);

            shopPromo.RefreshPromotionPanel(ShopCategoryEnum.None);
        }

        /// <summary>
        /// Sets the back-button action to the quit prompt and hides every development control
        /// before the base transition runs.
        /// </summary>
        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            OnBackButtonPressed = ConfirmQuitGame;
            if (this.developmentControls != null)
            {
                for (int i = 0, l = this.developmentControls.Length; i < l; i++)
                {
                    this.developmentControls[i].SetActive(false);
                }
            }

            base.TransitionIn(onInComplete);
        }

        private void UpdateParkValueText()
        {
            float parkValue = SimulationManager.Instance.ParkValue;
            // A park value of exactly 1 is shown as 0; any other value, for example 2.5, is shown
            // as it is.
            parkValueText.text = Localization.Instance.StringFormatParkValue(parkValue != 1f ? parkValue : 0f, false);
        }

        /// <summary>
        /// Serializes heart pulses. Each one waits frame by frame until the field is null, then
        /// stores and starts its own pulse.
        /// </summary>
        private IEnumerator UpdateHeartCurrencyTextAndAnimate()
        {
            while (UpdateHeartCurrencyAndAnimateCoroutine != null)
            {
                yield return null;
            }
            UpdateHeartCurrencyAndAnimateCoroutine = DoUpdateHeartCurrencyTextAndAnimate();
            CoroutineRunner.RunCoroutine(UpdateHeartCurrencyAndAnimateCoroutine);
        }

        private IEnumerator DoUpdateHeartCurrencyTextAndAnimate()
        {
            Vector3 originalScale = heartCurrencyIcon.transform.localScale;
            // Grows the icon by 0.25 on every axis, so a scale of 1 becomes 1.25, over 0.2
            // seconds. The text changes at the peak and the icon then shrinks back over another
            // 0.2 seconds.
            Vector3 boostedScale = new Vector3(originalScale.x + 0.25f, originalScale.y + 0.25f, originalScale.z + 0.25f);
            heartCurrencyIcon.transform.DOScale(boostedScale, 0.2f);
            yield return new WaitForSeconds(0.2f);
            heartCashText.text = Localization.Instance.StringFormatGameCurrency(Wallet.Instance.HeartCurrency);
            heartCurrencyIcon.transform.DOScale(originalScale, 0.2f);
            // Released as soon as the shrink tween starts, so the next queued pulse can begin
            // while the shrink is still running.
            UpdateHeartCurrencyAndAnimateCoroutine = null;
        }

        public void OnDestroy()
        {
            // Uses the same event array as Awake, so the observer is removed from exactly the
            // types it registered for.
            EventSystem.Unregister(this, eventsToListen);
        }

        private IEnumerator StopMainHUDAnimatorWhenDone()
        {
            // Waits until the animator is disabled or inactive, or its base layer reaches the
            // Finished state.
            while (openingAnimator.isActiveAndEnabled && !openingAnimator.GetCurrentAnimatorStateInfo(0).IsName("Finished"))
            {
                yield return null;
            }
            openingAnimator.enabled = false;

            // When the park manager asks for the tutorial, the start event is sent once here and
            // the flag is cleared so a later park entry doesn't repeat it.
            if (ParkManager.currentParkManager.startTutorial)
            {
                EventSystem.Dispatch(TutorialEvent.Tutorial, "GameStart");
                ParkManager.currentParkManager.startTutorial = false;
            }
        }

        public Button GetSettingsButton()
        {
            return settingsButton;
        }

        private void SetAchievementCheckMark(bool isOn)
        {
            this.achievementsCheckMark.SetActive(isOn);
        }

        /// <summary>
        /// Out of a park the back button does nothing. In a park it opens a localized yes/close
        /// dialog whose accept action closes the game.
        /// </summary>
        private void ConfirmQuitGame()
        {
            if (notInPark)
                return;
            Localization localization = Localization.Instance;
            GameDialog gameDialog = new GameDialog(localization.GetLocalizedString("quit_game__confirm_message"));
            gameDialog.title = localization.GetLocalizedString("quit_game__title");
            gameDialog.acceptButtonString = localization.GetLocalizedString("generic__yes");
            gameDialog.acceptButtonCallback = QuitGame;
            gameDialog.closeButtonEnabled = true;
            ViewManager.Instance.AddView(ViewIDs.VIEW_ID_GENERIC_MODAL, gameDialog);
        }

        private void QuitGame(object data = null)
        {
            // The dialog payload is ignored, and the game is closed with two empty strings.
            ParkManager.currentParkManager.CloseGame(string.Empty, string.Empty);
        }

        public override void ViewGainedFocus()
        {
            // During a tutorial sequence the base focus handling is skipped.
            if (!TutorialManager.Instance.IsInSequence)
                base.ViewGainedFocus();
        }

        private void UpdatePeepAmountText()
        {
            // Shows 0 when there is no current park. Otherwise the spawner's count is written with
            // the "0" format, which gives a whole number with no group separators.
            if (ParkManager.currentPark == null)
            {
                peepsAmountText.text = "0";
                return;
            }
            int peepsAmount = ParkManager.currentPark.PeepSpawner.GetAmountOfPeeps();

            peepsAmountText.text = peepsAmount.ToString("0");
        }

        private void UpdatePeepGreenArrowState()
        {
            // The arrow is visible exactly while the campaign manager reports the visitor bonus as
            // rising.
            peepUpGreenArrow.gameObject.SetActive(MarketingCampaignsManager.Instance.PeepBonusIsGoingUp());
        }

        #endregion
    }
}
