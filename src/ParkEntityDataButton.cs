/*
 * Shows one park entity's card (name, icon, cost, level progress, collection state, rarity art and
 * stat rows) and lets the player build it, drag it into the park or upgrade it. Data enters
 * through UpdateView, InitializePEButtonData or the two reward initializers.
 * InitializePEButtonData resets and then sets every widget from the entity and the player's owned
 * Card, calls AddStats to rebuild the stat rows, and finishes with the refresh helpers for the
 * progress bar and upgrade arrow. Taps and drags pass through CanBuild, which either opens an
 * error window or the shop, or lets BuildEntity dispatch editor or coaster-building events. A
 * static flag shared by every instance allows only one card to be selected for dragging at a time.
 * An upgrade plays UpgradeCardCeremony, which animates the values and then runs
 * InitializePEButtonData again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.ParkEditor;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;

public class ParkEntityDataButton : BaseView
{
    /// <summary>
    /// Fraction of the main camera's pixel width. A press selects this card only when its x lies
    /// within this distance of the card's x; on a camera 1920 pixels wide, 0.05 allows 96 pixels
    /// either side.
    /// </summary>
    private const float DRAGGABLE_CARD_WIDTH_DISTANCE = 0.05f;
    /// <summary>
    /// A drag builds the entity only once the pointer's y exceeds the card's y by more than this
    /// amount; the two values are compared directly in OnDragHandler.
    /// </summary>
    private const int DRAGGABLE_CARD_HEIGHT_DISTANCE = 90;
    /// <summary>
    /// Distance MoveCard lifts the selected card. Shrinking also uses it: the first resize shifts
    /// each child down by this value times the current y scale.
    /// </summary>
    private const float DRAGGABLE_CARD_MOVE_Y = 30.0f;
    /// <summary>
    /// Delay in seconds before CardPackOpening destroys a reward card that was tapped.
    /// </summary>
    private const float WAIT_TIME_NEW_CARD_SOUND = 0.3f;

    /// <summary>
    /// Message keys for maxCountLabel and for the error windows CanBuild opens. Which key is used
    /// depends on whether the card has levels, whether it is at max level, and how the current
    /// placing limit compares with the limit at max level.
    /// </summary>
    private static readonly string PARK_ENTITY_NEEDS_UPGRADE_MESSAGE_ID = "view__park_entity_selection__build_button__need_upgrade";
    private static readonly string PARK_ENTITY_ERROR_PLACING_MAX_LEVEL_MESSAGE_ID = "card__build__error__card_placing_limitation_one";
    private static readonly string PARK_ENTITY_COASTER_MAX_LEVEL_MESSAGE_ID = "card__build__error__card_placing_limitation_coaster";
    private static readonly string PARK_ENTITY_UNIQUE_MESSAGE_ID = "view__park_entity_selection__build_button__unique";
    private static readonly string PARK_ENTITY_ERROR_PLACING_MESSAGE_ID = "card__build__error__card_placing_limitation";
    /// <summary>
    /// Static and filled in Initialize, so every instance shares the text that was loaded last. It
    /// is used as a format string with the entity's levelUnlock as argument {0}.
    /// </summary>
    private static string levelRequiredString;
    /// <summary>
    /// Stat getter that takes a card level. It returns false when that level has no value, and the
    /// value comes back through the out parameter. AddStatItem calls it twice, once for the current
    /// level and once for the next.
    /// </summary>
    private delegate bool GetParam<T>(int level, out T value);

    /// <summary>
    /// Placed first in the object array that UpdateView receives; it selects what the remaining
    /// elements mean.
    /// </summary>
    public enum ViewCommand
    {
        InitializePEButtonData = 0
    }
    /// <summary>
    /// Receives the entity cast to CoasterColorData. UI_ButtonTapped calls it only after CanBuild()
    /// succeeds.
    /// </summary>
    public delegate void ParkEntityDataButtonCallback(CoasterColorData entity);
    /// <summary>
    /// Parameterless tap handler. When set it takes priority over every other tap behaviour;
    /// InitializeCardOpeningReward assigns it.
    /// </summary>
    public delegate void ParkEntityDataButtonCallbackDirectly();

    /// <summary>
    /// Card data being shown. InitializePEButtonData sets it, and the build, placement, stat and
    /// refresh helpers read it, so most methods expect at least one initialization to have run
    /// first.
    /// </summary>
    public BaseCardData entity;

    [SerializeField]
    private GameObject hud;
    [SerializeField]
    private GameObject levelGroup;
    [SerializeField]
    private Text level;
    [SerializeField]
    private Text levelLabel;
    [SerializeField]
    private Text cardName;
    [SerializeField]
    private Image parkEntityIcon;
    [SerializeField]
    private Text addLabel;
    [SerializeField]
    private Text buildLabel;
    [SerializeField]
    private GameObject costGroup;
    [SerializeField]
    private Text cost;
    [SerializeField]
    private Image costIcon;
    [SerializeField]
    private Text placingLimitationLabel;
    [SerializeField]
    private Image placingLimitationAddBack;
    [SerializeField]
    private Text placingLimitationAddLabel;
    [SerializeField]
    private Text maxCountLabel;
    [SerializeField]
    private Text amount;
    [SerializeField]
    private Text copyText;
    [SerializeField]
    private GameObject gauge;
    [SerializeField]
    private Scrollbar bar;
    [SerializeField]
    private Image barHandle;
    [SerializeField]
    private Sprite barHandleGreen;
    [SerializeField]
    private Sprite barHandleBlue;
    [SerializeField]
    private GameObject markers;
    [SerializeField]
    private Image lockImage;
    [SerializeField]
    private GameObject others;
    [SerializeField]
    private Text findTheCard;
    [SerializeField]
    private Text LvlXReq;
    [SerializeField]
    private Text incomplete;
    [SerializeField]
    private Text collection;
    [SerializeField]
    private Image back;
    [SerializeField]
    private Sprite backCommon;
    [SerializeField]
    private Sprite backRare;
    [SerializeField]
    private Sprite backEpic;
    [SerializeField]
    private Sprite backLegendary;
    [SerializeField]
    private Sprite backOther;
    [SerializeField]
    private Image topBackBig;
    [SerializeField]
    private Sprite topBackCommonBig;
    [SerializeField]
    private Sprite topBackRareBig;
    [SerializeField]
    private Sprite topBackEpicBig;
    [SerializeField]
    private Sprite topBackLegendaryBig;
    [SerializeField]
    private Sprite topBackOtherBig;
    [SerializeField]
    private GameObject badge;
    [SerializeField]
    private Text coasterTypeText;
    [SerializeField]
    private GameObject header;
    [SerializeField]
    private GameObject headerBig;
    [SerializeField]
    private GameObject headerMiddle;
    [SerializeField]
    private Text rarityLabel;
    [SerializeField]
    private Text rarityText;
    [SerializeField]
    private Text cardTypeLabel;
    [SerializeField]
    private Text cardTypeText;
    [SerializeField]
    private GameObject footprint;
    [SerializeField]
    private Text sizeText;
    [SerializeField]
    private Text description;
    [SerializeField]
    private Text upgradeCost;
    [SerializeField]
    private Text maxLevel;
    [SerializeField]
    private Image upgradeCostIcon;
    [SerializeField]
    private Button upgradeButton;
    [SerializeField]
    private Image miniUpgradeIcon;
    [SerializeField]
    private Sprite arrowGreen;
    [SerializeField]
    private Sprite arrowBlack;
    [SerializeField]
    private Text xpAdd;
    [SerializeField]
    private Image xpAddIcon;
    [SerializeField]
    private Image xpAddBack;
    [SerializeField]
    private Button buildButton;
    [SerializeField]
    private Button seeCardsButton;
    [SerializeField]
    private GameObject subCardGroup;
    [SerializeField]
    private Image subCardIcon;
    [SerializeField]
    private Text subCardLabel;
    [SerializeField]
    private Image greenCheckmark;
    [SerializeField]
    private GameObject playerLevelGroup;
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private GameObject cardGroup;
    [SerializeField]
    private GameObject excitementGroup;
    [SerializeField]
    private GameObject intensityGroup;
    [SerializeField]
    private GameObject nauseaGroup;
    [SerializeField]
    private GameObject funGroup;
    [SerializeField]
    private GameObject foodGroup;
    [SerializeField]
    private GameObject hygieneGroup;
    [SerializeField]
    private GameObject storageGroup;
    [SerializeField]
    private GameObject durabilityGroup;
    [SerializeField]
    private GameObject capacityGroup;
    [SerializeField]
    private GameObject decorationGroup;
    [SerializeField]
    private GameObject statListContentLeft;
    [SerializeField]
    private GameObject statListContentRight;
    [SerializeField]
    private Sprite UpgradeSprite;
    [SerializeField]
    private Sprite buildButtonSprite;
    [SerializeField]
    private Sprite buttonDisabledSprite;
    [SerializeField]
    private GameObject statItem;
    [SerializeField]
    private Material desaturateMaterial;
    [SerializeField]
    private RuntimeAnimatorController smallAnimatorController;
    [SerializeField]
    private string[] seasonal;
    [SerializeField]
    private GameObject[] seasonalIcon;
    [SerializeField]
    private GameObject seasonMarkers;
    [SerializeField]
    private GameObject xpVFXCanvase;

    /// <summary>
    /// Tint used on the images and texts of the build and upgrade buttons while they are disabled.
    /// </summary>
    private readonly Color lightGray = new Color(0.7f, 0.7f, 0.7f, 1.0f);
    /// <summary>
    /// Colour the bar handle had in the editor. Initialize records it so later initializations can
    /// restore it after tinting.
    /// </summary>
    private Color barHandleBaseColor;
    /// <summary>
    /// Header text colour that SetLightHeaderFont applies when the rarity falls through to the
    /// default background.
    /// </summary>
    private readonly Color otherFontColor = new Color(0.02f, 0.36f, 0.45f, 1.0f);

    /// <summary>
    /// Set by InitializeCardReward. A tap then destroys this card after WAIT_TIME_NEW_CARD_SOUND
    /// instead of opening details.
    /// </summary>
    [System.NonSerialized]
    public bool onClickDestroy;
    /// <summary>
    /// Gates dragging in SelectCard and OnDragHandler. During initialization it also routes an
    /// incomplete coaster to the branch that shows the incomplete label.
    /// </summary>
    [System.NonSerialized]
    public bool isDraggable;
    /// <summary>
    /// Third element of the UpdateView array. When true, coaster part, station, train and modifier
    /// cards show the Add label instead of a cost, and BuildEntity dispatches coaster-building
    /// events instead of entering the park editor. A value missing from the array leaves the
    /// previous setting in place.
    /// </summary>
    [System.NonSerialized]
    public bool allowBuildCoasterPart;
    /// <summary>
    /// Fourth element of the UpdateView array. In the coaster-building branch it decides whether
    /// the build button is interactable for station, train and modifier cards.
    /// </summary>
    [System.NonSerialized]
    public bool modifierCanBeAdded;

    [System.NonSerialized]
    public ParkEntityDataButtonCallback ClickCallback;
    [System.NonSerialized]
    public ParkEntityDataButtonCallbackDirectly ClickCallbackDirectly;

    [System.NonSerialized]
    public List<CollectionButton> collectionButtons;

    /// <summary>
    /// When true, the first initialization of a base-set coaster part, station or modifier card
    /// shrinks the card and switches it to smallAnimatorController.
    /// </summary>
    public bool canBeResized;
    /// <summary>
    /// Set when UpdateView had to close the entity selection view. UI_CloseButtonClick then reopens
    /// the build menu through MainHUDView.
    /// </summary>
    private bool reopenBuildMenuOnClose;
    /// <summary>
    /// Captured in TransitionIn so that focus can be given back to the special insert selection
    /// view on close.
    /// </summary>
    private SpecialInsertSelectionView specialInsertView;

    /// <summary>
    /// True until the end of the first InitializePEButtonData, so the shrink step runs at most once
    /// even when an upgrade initializes the card again.
    /// </summary>
    private bool firstInit = true;
    /// <summary>
    /// Lets ShowStatsAnim run its staggered entry only once per instance; later rebuilds show their
    /// rows directly.
    /// </summary>
    private bool statsAnimStart = true;

    /// <summary>
    /// Shared by every card, so only one card can be held for dragging at once. SelectCard sets it;
    /// Initialize, OnEnable, OnDisable and DeselectCard clear it.
    /// </summary>
    private static bool hasSelectedACard = false;
    private static CoasterBrick coasterBrick;
    private bool leftColumnUsed;
    private bool rightColumnUsed;
    /// <summary>
    /// True between SelectCard and DeselectCard. MoveCard keeps the card raised while it holds.
    /// </summary>
    private bool isDown;
    /// <summary>
    /// Non-null while MoveCard is running, which stops a second press from starting another lift
    /// animation.
    /// </summary>
    private IEnumerator moveCardCoroutine;

    /// <summary>
    /// Runs before OnEnable, so the handle colour and the level text are ready before input is
    /// registered or any data is shown.
    /// </summary>
    private void Awake()
    {
        Initialize();
    }

    private void Initialize()
    {
        levelRequiredString = Localization.Instance.GetLocalizedString("view__park_entity_selection__level_required");
        hasSelectedACard = false;

        if (barHandle)
        {
            // Recorded once, before any tinting, so that InitializePEButtonData can put the handle
            // back to this colour after ColorSwapper has been active.
            barHandleBaseColor = barHandle.color;
        }
    }

    #region Unity_Engine
    /// <summary>
    /// Every enabled card listens for presses on the UI. OnScreenInputOnUIHandler then filters by
    /// position and target, so only the card under the press reacts.
    /// </summary>
    private void OnEnable()
    {
        RegisterInputEvents();
        hasSelectedACard = false;
    }

    /// <summary>
    /// Removes the handlers and releases the shared selection so the static flag does not stay set
    /// after a card is hidden. Drag handlers are removed only when this card was the one held.
    /// </summary>
    private void OnDisable()
    {
        UnregisterInputEvents();
        DeselectCard();
        hasSelectedACard = false;
    }
    #endregion Unity_Engine

    #region ViewManager
    /// <summary>
    /// When the special insert selection view is open, it is told it lost focus before this view
    /// appears, and the back button is routed to the same close logic as the close button.
    /// </summary>
    public override void TransitionIn(ViewTransitionComplete onInComplete)
    {
        if (ViewManager.Instance.IsActiveView(SpecialInsertSelectionView.VIEW_ID))
        {
            specialInsertView = ViewManager.Instance.GetActiveView<SpecialInsertSelectionView>(SpecialInsertSelectionView.VIEW_ID);
            if (specialInsertView != null)
            {
                specialInsertView.ViewLostFocus();
            }
        }
        OnBackButtonPressed = UI_CloseButtonClick;
        base.TransitionIn(onInComplete);
    }

    /// <summary>
    /// Expects an object array of {ViewCommand, BaseCardData, optional bool allowBuildCoasterPart,
    /// optional bool modifierCanBeAdded}, the same shape UI_ButtonTapped sends. Null or non-array
    /// data is ignored.
    /// </summary>
    public override void UpdateView(object data)
    {
        if (data == null)
        {
            return;
        }

        if (data is object[])
        {
            object[] dataArray = (object[])data;
            ViewCommand command = (ViewCommand)dataArray[0];
            switch (command)
            {
                case ViewCommand.InitializePEButtonData:
                    // The entity selection view is closed while the details are shown and flagged,
                    // so that closing the details brings the build menu back.
                    if (ViewManager.Instance.IsActiveView(ParkEntitySelectionView.PARK_ENTITY_SELECTION_VIEW_ID))
                    {
                        ViewManager.Instance.RemoveView(ParkEntitySelectionView.PARK_ENTITY_SELECTION_VIEW_ID);
                        reopenBuildMenuOnClose = true;
                    }
                    // The trailing flags are optional and are read only when the array is long
                    // enough; otherwise the fields keep the values from the last call.
                    if (dataArray.Length > 2)
                    {
                        allowBuildCoasterPart = (bool)dataArray[2];
                    }
                    if (dataArray.Length > 3)
                    {
                        modifierCanBeAdded = (bool)dataArray[3];
                    }
                    InitializePEButtonData((BaseCardData)dataArray[1]);
                    break;
            }
        }
    }
    #endregion ViewManager

    #region Card_Data
    /// <summary>
    /// Resets every widget to its default visible state, then branches on whether the player owns a
    /// Card for this entity. After that it handles collection and achievement text, rarity art,
    /// footprint, stats, upgrade controls and the placing-limit delta, and finally destroys
    /// decoration objects left hidden. The method runs again after upgrades, so every reset step
    /// must stay ahead of the branches. The destroy steps at the end cannot be undone on this
    /// instance.
    /// </summary>
    public void InitializePEButtonData(BaseCardData entityData)
    {
        // Puts all stat rows and the card animator back into their "Empty" state before new data
        // arrives. A coroutine can be started only on an active, enabled object, hence the guard.
        if (this.enabled && this.gameObject.activeSelf)
        {
            StartCoroutine(ShowStatsAnimReset());
        }

        entity = entityData;

        cardName.text = Localization.Instance.GetLocalizedString(entityData.locNameId);

        // Two values: the placing limit at the card's current level and the limit at the highest
        // level; both are 0 when the entity has no limit table.
        int[] placingLimitation = GetPlacingLimitations();

        Sprite icon = entityData.GetImage("Items/ItemImages/");
        if (icon)
        {
            parkEntityIcon.sprite = icon;
        }

        if (addLabel)
        {
            addLabel.enabled = false;
        }
        if (buildLabel)
        {
            buildLabel.enabled = true;
        }

        if (maxCountLabel)
        {
            maxCountLabel.enabled = false;
        }

        // A non-zero placing cost is shown as currency. A zero cost with no achievement unlock
        // leaves the cost blank and hides the build container, and a zero cost tied to an
        // achievement shows the "free" text. Only layouts that have maxCountLabel toggle the build
        // button's parent.
        if (cost)
        {
            if (maxCountLabel && buildButton)
            {
                buildButton.transform.parent.gameObject.SetActive(true);
            }

            var placingCost = GetPlacingCost();
            if (placingCost != 0)
            {
                cost.text = Localization.Instance.StringFormatGameCurrency(placingCost);
            }
            else
            {
                switch (entity.achievementUnlock)
                {
                    case "":
                    case null:
                        cost.text = string.Empty;
                        if (maxCountLabel && buildButton)
                        {
                            buildButton.transform.parent.gameObject.SetActive(false);
                        }
                        break;
                    default:
                        cost.text = Localization.Instance.GetLocalizedString("generic_free");
                        break;
                }
            }
        }

        if (placingLimitationLabel)
        {
            // Only owned cards with a positive limit show the counter, as placed count over limit
            // on two lines; with 3 placed and a limit of 3 it shows "3\n3" in red because the
            // limit is reached.
            if (placingLimitation[0] > 0 && entityData.GetCard() != null)
            {
                placingLimitationLabel.text = string.Format("{0}\n{1}", GetPlacingNumber(), placingLimitation[0]);
                if (GetPlacingNumber() >= placingLimitation[0])
                {
                    placingLimitationLabel.color = new Color(1.0f, 0.27f, 0.27f);
                }
                else
                {
                    placingLimitationLabel.color = Color.white;
                }
                placingLimitationLabel.enabled = true;
                placingLimitationLabel.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                placingLimitationLabel.enabled = false;
                placingLimitationLabel.transform.parent.gameObject.SetActive(false);
            }
        }


        // The level requirement text is formatted now but stays hidden. The unowned branch shows
        // it only when the player's level is below levelUnlock.
        if (LvlXReq)
        {
            LvlXReq.text = string.Format(levelRequiredString, entityData.levelUnlock);
            LvlXReq.enabled = false;
        }

        if (collection)
        {
            collection.enabled = false;
        }

        if (incomplete)
        {
            incomplete.enabled = false;
        }

        // The arrow is reset to its green, hidden state; the upgrade and refresh steps further
        // down decide its final look.
        if (miniUpgradeIcon)
        {
            miniUpgradeIcon.enabled = false;
            miniUpgradeIcon.color = Color.white;
            miniUpgradeIcon.sprite = arrowGreen;
        }

        if (level)
        {
            level.enabled = true;
            levelLabel.enabled = true;
        }

        parkEntityIcon.material = null;


        if (bar)
        {
            bar.gameObject.SetActive(true);
        }

        // The badge starts hidden, but its child graphics are switched on so that activating it
        // later, for a new card, shows them.
        if (badge)
        {
            badge.SetActive(false);
            var badgeImages = badge.GetComponentsInChildren<Image>();
            for (int i = 0, max = badgeImages.Length; i < max; i++)
            {
                badgeImages[i].enabled = true;
            }
            var badgeTexts = badge.GetComponentsInChildren<Text>();
            for (int i = 0, max = badgeTexts.Length; i < max; i++)
            {
                badgeTexts[i].enabled = true;
            }
        }

        if (parkEntityIcon)
        {
            parkEntityIcon.color = Color.white;
        }

        if (subCardIcon && subCardLabel)
        {
            subCardIcon.enabled = false;
            subCardLabel.enabled = false;
        }

        if (closeButton)
        {
            closeButton.interactable = true;
        }

        // An incomplete coaster gets a grey, non-interactable build button unless coaster parts
        // may be built here; every other case restores an interactable white button.
        if (buildButton)
        {
            buildButton.gameObject.SetActive(true);

            if (entityData is BaseCoasterData && (entityData as BaseCoasterData).IsCoasterIncompleted() && !allowBuildCoasterPart)
            {
                MakeBuildButtonNotInteractable();
                var items = buildButton.GetComponentsInChildren<Image>();
                for (int i = 0, max = items.Length; i < max; i++)
                {
                    items[i].color = lightGray;
                }
                var texts = buildButton.GetComponentsInChildren<Text>();
                for (int i = 0, max = texts.Length; i < max; i++)
                {
                    texts[i].color = lightGray;
                }
            }
            else
            {
                MakeBuildButtonInteractable();
                var items = buildButton.GetComponentsInChildren<Image>();
                for (int i = 0, max = items.Length; i < max; i++)
                {
                    items[i].color = Color.white;
                }
                var texts = buildButton.GetComponentsInChildren<Text>();
                for (int i = 0, max = texts.Length; i < max; i++)
                {
                    texts[i].color = Color.white;
                }
            }
        }

        // A null card means the player does not own this entity, and the else branch further down
        // shows locked or "find the card" states.
        var card = entityData.GetCard();
        if (card != null)
        {
            Button cb = GetComponent<Button>();
            if (cb)
            {
                cb.interactable = true;
            }

            if (level)
            {
                level.text = card.Level.ToString();
            }

            if (barHandle)
            {
                // The handle's ColorSwapper is stopped and its base colour restored;
                // RefreshCardAmount starts it again if the player already holds enough copies to
                // merge.
                barHandle.GetComponent<ColorSwapper>().enabled = false;
                barHandle.color = barHandleBaseColor;
                RefreshCardAmount(card.amount);
            }

            if (badge && card.IsNewCard())
            {
                badge.SetActive(true);
            }

            if (lockImage)
            {
                lockImage.enabled = false;
            }

            if (findTheCard)
            {
                findTheCard.enabled = false;
            }

            if (subCardIcon && subCardLabel)
            {
                // Coaster parts and stations show the card-type sub label. For every other type
                // the sub-card group is destroyed, which is permanent for this instance.
                if (entityData is BaseCoasterPartData || entityData is CoasterStationData)
                {
                    subCardIcon.enabled = true;
                    subCardLabel.enabled = true;
                    subCardLabel.text = EnumToStringConverter.GetStringValueForCardType(entityData.cardType);
                }
                else if (subCardGroup)
                {
                    Destroy(subCardGroup);
                }
            }

            if (cost)
            {
                // Station, train and modifier cards inside coaster building hide their cost and
                // show Add. Whether the button can be pressed comes from modifierCanBeAdded.
                if ((entityData is CoasterStationModifierData || entityData is CoasterTrainModifierData || entityData is CoasterStationData || entityData is CoasterTrainData)
                    && allowBuildCoasterPart)
                {
                    cost.enabled = false;
                    costIcon.enabled = false;

                    if (buildButton)
                    {
                        buildButton.transform.parent.gameObject.SetActive(true);
                        buildButton.gameObject.SetActive(true);
                        addLabel.enabled = true;
                        buildLabel.enabled = false;
                    }

                    if (modifierCanBeAdded)
                    {
                        if (buildButton)
                        {
                            MakeBuildButtonInteractable();
                        }
                    }
                    else
                    {
                        if (buildButton)
                        {
                            MakeBuildButtonNotInteractable();
                        }
                    }
                }
                else if (entityData is BaseCoasterPartData || entityData is CoasterStationData)
                {
                    if (maxCountLabel && allowBuildCoasterPart)
                    {
                        cost.enabled = false;
                        costIcon.enabled = false;

                        if (maxCountLabel && buildButton)
                        {
                            buildButton.transform.parent.gameObject.SetActive(true);
                        }

                        // Once the limit is reached the button is hidden and a message is shown.
                        // If the card has levels and is not maxed, a max-level limit no larger
                        // than the current one gives the unique message and a larger one the
                        // needs-upgrade message; limits [1,3] at level 1 show needs-upgrade, and
                        // [1,1] shows unique. Maxed or levelless cards get the coaster max-level
                        // message.
                        if (maxCountLabel && GetPlacingNumber() >= placingLimitation[0])
                        {
                            if (entityData.HasLevel() && !card.IsMaxLevel())
                            {
                                if (placingLimitation[1] <= placingLimitation[0])
                                {
                                    maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_UNIQUE_MESSAGE_ID);
                                }
                                else
                                {
                                    maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_NEEDS_UPGRADE_MESSAGE_ID);
                                }
                                maxCountLabel.enabled = true;
                            }
                            else
                            {
                                maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_COASTER_MAX_LEVEL_MESSAGE_ID);
                                maxCountLabel.enabled = true;
                            }

                            if (buildButton)
                            {
                                buildButton.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            if (buildButton)
                            {
                                buildButton.gameObject.SetActive(true);
                            }

                            if (buildLabel)
                            {
                                buildLabel.enabled = false;
                            }

                            if (addLabel)
                            {
                                addLabel.enabled = true;
                            }
                        }
                    }
                    else
                    {
                        cost.enabled = false;
                        costIcon.enabled = false;

                        if (buildButton)
                        {
                            buildButton.gameObject.SetActive(false);
                        }

                        if (maxCountLabel && buildButton)
                        {
                            buildButton.transform.parent.gameObject.SetActive(false);
                        }
                    }
                }
                else if (isDraggable && entityData is BaseCoasterData && ((entityData as BaseCoasterData).IsCoasterIncompleted()))
                {
                    if (incomplete)
                    {
                        incomplete.enabled = true;
                    }
                    cost.enabled = false;
                    costIcon.enabled = false;

                    if (maxCountLabel && buildButton)
                    {
                        buildButton.transform.parent.gameObject.SetActive(false);
                    }
                }
                else if (maxCountLabel && placingLimitation[0] > 0 && GetPlacingNumber() >= placingLimitation[0])
                {
                    if (entityData is BYOCoasterData || entityData is BlueprintCoasterData)
                    {
                        if (entityData.HasLevel() && !card.IsMaxLevel())
                        {
                            if (placingLimitation[1] <= placingLimitation[0])
                            {
                                maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_UNIQUE_MESSAGE_ID);
                            }
                            else
                            {
                                maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_NEEDS_UPGRADE_MESSAGE_ID);
                            }
                            maxCountLabel.enabled = true;
                        }
                        else
                        {
                            maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_COASTER_MAX_LEVEL_MESSAGE_ID);
                            maxCountLabel.enabled = true;
                        }
                    }
                    else
                    {
                        if (entityData.HasLevel() && !card.IsMaxLevel())
                        {
                            if (placingLimitation[1] <= placingLimitation[0])
                            {
                                maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_UNIQUE_MESSAGE_ID);
                            }
                            else
                            {
                                maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_NEEDS_UPGRADE_MESSAGE_ID);
                            }
                            maxCountLabel.enabled = true;
                        }
                        else
                        {
                            maxCountLabel.text = Localization.Instance.GetLocalizedString(PARK_ENTITY_ERROR_PLACING_MAX_LEVEL_MESSAGE_ID);
                            maxCountLabel.enabled = true;
                        }
                    }

                    if (buildButton)
                    {
                        buildButton.gameObject.SetActive(false);
                    }
                }
                else
                {
                    cost.enabled = true;
                    costIcon.enabled = true;
                }
            }
            parkEntityIcon.color = Color.white;
        }
        else
        {
            Button cb = GetComponent<Button>();
            if (cb)
            {
                cb.interactable = true;
            }

            if (level)
            {
                level.enabled = false;
                levelLabel.enabled = false;
            }
            // Levelled entities show "0 / N" with an empty bar, where N is the copies needed for
            // the first merge.
            if (bar)
            {
                barHandle.color = barHandleBaseColor;
                if (entityData.HasLevel())
                {
                    amount.enabled = true;
                    SetAmountText(0, entityData.GetAmountToMerge());
                    bar.size = 0;
                    barHandle.enabled = false;
                }
            }

            if (cost)
            {
                if (maxCountLabel && buildButton)
                {
                    buildButton.transform.parent.gameObject.SetActive(false);
                }
                cost.enabled = false;
                costIcon.enabled = false;
            }

            // Unlocked by level but not owned gives "find the card" with a desaturated icon. Still
            // locked by level gives the level requirement, the lock and a black silhouette. The
            // bar is hidden in both cases.
            if (entityData.levelUnlock <= Account.Instance.PlayerLevel)
            {
                if (LvlXReq)
                {
                    LvlXReq.enabled = false;
                }
                if (lockImage)
                {
                    lockImage.enabled = false;
                }
                if (findTheCard)
                {
                    findTheCard.enabled = true;
                }
                if (bar)
                {
                    bar.gameObject.SetActive(false);
                }

                parkEntityIcon.material = desaturateMaterial;
            }
            else
            {
                if (LvlXReq)
                {
                    LvlXReq.enabled = true;
                }
                if (lockImage)
                {
                    lockImage.enabled = true;
                }
                if (findTheCard)
                {
                    findTheCard.enabled = false;
                }
                if (bar)
                {
                    bar.gameObject.SetActive(false);
                }
                parkEntityIcon.color = Color.black;
            }
        }

        if (incomplete)
        {
            incomplete.text = Localization.Instance.GetLocalizedString("card__incomple_collection");
        }
        if (collection)
        {
            collection.text = Localization.Instance.GetLocalizedString("card__collection");
        }

        // Runs only on the first initialization, and only for base-set coaster parts, stations and
        // modifiers. Each child moves down by DRAGGABLE_CARD_MOVE_Y times the current y scale,
        // then the card and its layout minimum width are scaled by 0.85: at scale 1 the children
        // drop 30 units and the card ends at 0.85. Nothing happens without an Animator and the
        // small controller.
        if (firstInit && canBeResized)
        {
            if (entityData is BaseCoasterPartData || entityData is CoasterStationData || entityData is CoasterStationModifierData || entityData is CoasterTrainModifierData)
            {
                if (entityData.cardType == CardTypeEnum.BaseSet)
                {
                    if (smallAnimatorController)
                    {
                        Animator anim = GetComponent<Animator>();
                        if (anim != null)
                        {
                            anim.runtimeAnimatorController = smallAnimatorController;

                            for (int i = 0, max = this.transform.childCount; i < max; i++)
                            {
                                this.transform.GetChild(i).Translate(0, -DRAGGABLE_CARD_MOVE_Y * this.transform.localScale.y, 0);
                            }
                            this.transform.localScale *= 0.85f;

                            LayoutElement le = GetComponent<LayoutElement>();
                            if (le != null)
                            {
                                le.minWidth *= 0.85f;
                            }
                        }
                    }
                }
            }
        }

        // Levelless entities have no progress bar or level. Unless the card type is Color, they
        // show achievement text when an achievement unlocks them and collection text otherwise.
        if (!entityData.HasLevel())
        {
            if (collection && entityData.cardType != CardTypeEnum.Color)
            {
                if (!string.Equals(entityData.achievementUnlock, string.Empty))
                {
                    if (findTheCard)
                    {
                        findTheCard.enabled = false;
                    }
                    collection.enabled = true;

                    if (card != null)
                    {
                        // Owned achievement cards read as unlocked. Locked ones get the lock and a
                        // black, non-desaturated silhouette, which overrides the earlier material.
                        collection.text = Localization.Instance.GetLocalizedString("card__achievement_statue__unlocked");
                    }
                    else
                    {
                        collection.text = Localization.Instance.GetLocalizedString("card__achievement_statue__locked");
                        if (lockImage)
                        {
                            lockImage.enabled = true;
                        }

                        if (parkEntityIcon)
                        {
                            parkEntityIcon.material = null;
                            parkEntityIcon.color = Color.black;
                        }
                    }
                }
                else
                {
                    collection.enabled = true;
                    if (LvlXReq && incomplete)
                    {
                        LvlXReq.transform.position = incomplete.transform.position;
                    }

                    // An incomplete coaster shows how many of its recipe's sub cards the player
                    // owns: the recipe is initialized, the owned count and recipe size fill {0}
                    // and {1} of the collection format. Owning 2 of 5 parts passes 2 and 5, and an
                    // empty recipe passes 0 and 0.
                    if (incomplete)
                    {
                        if (incomplete.enabled || (entityData is BaseCoasterData && (entityData as BaseCoasterData).IsCoasterIncompleted()))
                        {
                            incomplete.enabled = true;
                            collection.text = Localization.Instance.GetLocalizedString("card__incomple_collection");

                            int numberOwned = 0;
                            int numberNeeds = 0;
                            var coasterData = (BaseCoasterData)entityData;
                            coasterData.InitializeCoasterRecipe();
                            if (coasterData.baseRecipe != null && coasterData.baseRecipe.Count > 0)
                            {
                                numberOwned = coasterData.GetOwnedSubCards();
                                numberNeeds = coasterData.baseRecipe.Count;
                            }

                            incomplete.text = string.Format(Localization.Instance.GetLocalizedString("card__collection"), numberOwned, numberNeeds);
                        }
                        else
                        {
                            collection.text = Localization.Instance.GetLocalizedString("card__completed_collection");
                        }
                    }
                    else
                    {
                        collection.text = Localization.Instance.GetLocalizedString("card__completed_collection");
                    }
                }
            }

            if (level)
            {
                level.enabled = false;
                levelLabel.enabled = false;
            }

            // Every image under the bar is switched off, together with the bar component and the
            // amount text, so nothing of the gauge shows on levelless cards.
            if (bar)
            {
                amount.enabled = false;
                bar.enabled = false;
                var barComponents = bar.GetComponentsInChildren<Image>();
                for (int i = 0, max = barComponents.Length; i < max; i++)
                {
                    barComponents[i].enabled = false;
                }

                bar.transform.GetChild(0).GetChild(0).GetComponent<Image>().enabled = false;
            }
        }

        // The coaster type label appears only for coasters whose type is defined.
        if (coasterTypeText)
        {
            if (entityData is BaseCoasterData && (entityData as BaseCoasterData).coasterType != CoasterTypeEnum.Undefined)
            {
                coasterTypeText.text = EnumToStringConverter.GetStringValueForCoasterType((entityData as BaseCoasterData).coasterType);
                coasterTypeText.enabled = true;
            }
            else
            {
                coasterTypeText.enabled = false;
            }
        }

        // The rarity picks the background. Any rarity other than the four named ones uses the
        // "other" art and switches the header to the light font.
        if (back)
        {
            back.enabled = true;
            switch (entityData.cardRarity)
            {
                case CardRarityEnum.Common:
                    back.sprite = backCommon;
                    break;
                case CardRarityEnum.Epic:
                    back.sprite = backEpic;
                    break;
                case CardRarityEnum.Rare:
                    back.sprite = backRare;
                    break;
                case CardRarityEnum.Legendary:
                    back.sprite = backLegendary;
                    break;
                default:
                    back.sprite = backOther;
                    SetLightHeaderFont();
                    break;
            }

        }

        if (topBackBig)
        {
            topBackBig.enabled = true;
            switch (entityData.cardRarity)
            {
                case CardRarityEnum.Common:
                    topBackBig.sprite = topBackCommonBig;
                    break;
                case CardRarityEnum.Epic:
                    topBackBig.sprite = topBackEpicBig;
                    break;
                case CardRarityEnum.Rare:
                    topBackBig.sprite = topBackRareBig;
                    break;
                case CardRarityEnum.Legendary:
                    topBackBig.sprite = topBackLegendaryBig;
                    break;
                default:
                    // The big header art for the "other" rarity is optional; without it the big
                    // header image is hidden and the font is left as it is.
                    if (topBackOtherBig != null)
                    {
                        topBackBig.sprite = topBackOtherBig;
                        SetLightHeaderFont();
                    }
                    else
                    {
                        topBackBig.enabled = false;
                    }
                    break;
            }
        }

        if (rarityText)
        {
            // An undefined rarity hides both the value and its label; any other rarity shows its
            // converted name.
            if (entityData.cardRarity == CardRarityEnum.Undefined)
            {
                rarityText.enabled = false;
                rarityText.gameObject.SetActive(false);
                if (rarityLabel)
                {
                    rarityLabel.enabled = false;
                    rarityLabel.gameObject.SetActive(false);
                }
            }
            else
            {
                rarityText.text = EnumToStringConverter.GetStringValueForCardRarity(entityData.cardRarity);
                rarityText.enabled = true;
                rarityText.gameObject.SetActive(true);
                if (rarityLabel)
                {
                    rarityLabel.enabled = true;
                    rarityLabel.gameObject.SetActive(true);
                }
            }
        }

        // Footprint is width "x" length. Park entities other than stations use their own size, and
        // complete coasters use their station's size, so 3 and 4 give "3x4". Everything else hides
        // the footprint.
        if (sizeText)
        {
            if (entityData is BaseParkEntityData && !(entityData is CoasterStationData))
            {
                sizeText.text = (entityData as BaseParkEntityData).width + "x" + (entityData as BaseParkEntityData).length;
                footprint.SetActive(true);
            }
            else if (entityData is BaseCoasterData && !(entityData as BaseCoasterData).IsCoasterIncompleted())
            {
                sizeText.text = (entityData as BaseCoasterData).GetCoasterStationData().width + "x" + (entityData as BaseCoasterData).GetCoasterStationData().length;
                footprint.SetActive(true);
            }
            else
            {
                footprint.SetActive(false);
            }
        }

        if (cardTypeText)
        {
            cardTypeText.text = ParkEntityIdentityHelper.GetParkEntityTypeNameForDisplay(entityData);
            cardTypeText.enabled = true;
            cardTypeText.gameObject.SetActive(true);
            if (cardTypeLabel)
            {
                cardTypeLabel.enabled = true;
                cardTypeLabel.gameObject.SetActive(true);
            }
        }

        if (description)
        {
            description.text = Localization.Instance.GetLocalizedString(entityData.locDescId);
        }

        // The stat rows are rebuilt for the new entity and level; this must follow the entity
        // assignment above.
        AddStats();

        if (upgradeButton)
        {
            upgradeButton.gameObject.SetActive(true);
            if (maxCountLabel)
            {
                upgradeButton.transform.parent.gameObject.SetActive(true);
            }
        }

        if (upgradeCostIcon != null)
        {
            upgradeCostIcon.enabled = true;
        }

        if (maxLevel)
        {
            maxLevel.enabled = false;
        }

        // An owned card at max level shows the max-level text and loses its upgrade button and
        // cost icon; otherwise the cost of the next merge is shown.
        if (upgradeCost && card != null)
        {
            if (card.IsMaxLevel())
            {
                if (maxLevel && entityData.HasLevel())
                {
                    maxLevel.text = Localization.Instance.GetLocalizedString("card__max_level");
                    maxLevel.enabled = true;
                }

                upgradeCost.text = Localization.Instance.GetLocalizedString("card__max_level");

                if (upgradeCostIcon != null)
                {
                    upgradeCostIcon.enabled = false;
                }
                if (upgradeButton)
                {
                    upgradeButton.gameObject.SetActive(false);
                }

            }
            else
            {
                upgradeCost.text = Localization.Instance.StringFormatGameCurrency(card.entityData.GetCostToMerge());
            }
        }

        if (xpAdd)
        {
            // The format puts a plus sign on positive XP, a minus on negative and "0" on zero: 25
            // gives "+25", -5 gives "-5".
            xpAdd.text = entityData.GetXpGiven().ToString("+#;-#;0");
        }

        if (seeCardsButton)
        {
            seeCardsButton.gameObject.SetActive(false);
        }

        // An upgradable card gets a white button with a green arrow and XP. Otherwise the button
        // turns grey with a black arrow, and XP is shown only when positive. Coasters that cannot
        // be upgraded swap the upgrade button for the see-cards button.
        if (upgradeButton)
        {
            if (card != null && card.IsUpgradable())
            {
                upgradeButton.interactable = true;

                if (UpgradeSprite != null)
                {
                    upgradeButton.GetComponent<Image>().sprite = UpgradeSprite;
                }

                var items = upgradeButton.GetComponentsInChildren<Image>();
                for (int i = 0, max = items.Length; i < max; i++)
                {
                    items[i].color = Color.white;
                }

                if (miniUpgradeIcon)
                {
                    miniUpgradeIcon.enabled = true;
                    miniUpgradeIcon.sprite = arrowGreen;
                }

                var texts = upgradeButton.GetComponentsInChildren<Text>();
                for (int i = 0, max = texts.Length; i < max; i++)
                {
                    texts[i].color = Color.white;
                }

                if (xpAdd)
                {
                    xpAdd.enabled = true;
                }
                if (xpAddIcon)
                {
                    xpAddIcon.enabled = true;
                }
                if (xpAddBack)
                {
                    xpAddBack.enabled = true;
                }
            }
            else
            {
                upgradeButton.interactable = false;

                if (buttonDisabledSprite != null)
                {
                    upgradeButton.GetComponent<Image>().sprite = buttonDisabledSprite;
                }
                var items = upgradeButton.GetComponentsInChildren<Image>();
                for (int i = 0, max = items.Length; i < max; i++)
                {
                    items[i].color = lightGray;
                }

                if (miniUpgradeIcon)
                {
                    miniUpgradeIcon.enabled = true;
                    miniUpgradeIcon.sprite = arrowBlack;
                }

                var texts = upgradeButton.GetComponentsInChildren<Text>();
                for (int i = 0, max = texts.Length; i < max; i++)
                {
                    texts[i].color = lightGray;
                }

                if (entityData.GetXpGiven() > 0)
                {
                    if (xpAdd)
                    {
                        xpAdd.enabled = true;
                    }
                    if (xpAddIcon)
                    {
                        xpAddIcon.enabled = true;
                    }
                    if (xpAddBack)
                    {
                        xpAddBack.enabled = true;
                    }
                }
                else
                {
                    if (xpAdd)
                    {
                        xpAdd.enabled = false;
                    }
                    if (xpAddIcon)
                    {
                        xpAddIcon.enabled = false;
                    }
                    if (xpAddBack)
                    {
                        xpAddBack.enabled = false;
                    }
                }

                if (entityData is BaseCoasterData)
                {
                    if (upgradeButton)
                    {
                        upgradeButton.gameObject.SetActive(false);
                    }
                    if (seeCardsButton)
                    {
                        seeCardsButton.gameObject.SetActive(true);
                    }

                    if (maxCountLabel)
                    {
                        upgradeButton.transform.parent.gameObject.SetActive(false);
                    }
                }
            }
        }

        // Shows how the placing limit changes at the next level. With limits [1,2,4] at level 1
        // the next limit is 2, giving "+1". At the last level the next index clamps to the same
        // entry, so the difference is 0 and the label hides. A negative difference gets no plus
        // sign.
        if (placingLimitationAddLabel && placingLimitationAddBack)
        {
            int currentCardLevel = entityData.GetLevel();
            int currentPlacingLimit = placingLimitation[0];
            int nextPlacingLimit = GetPlacingLimitations(currentCardLevel + 1)[0];
            int diff = nextPlacingLimit - currentPlacingLimit;

            if (diff != 0)
            {
                placingLimitationAddLabel.text = string.Format("{0}{1}", (diff <= 0) ? string.Empty : "+", Localization.Instance.StringFormatGameCurrency(diff));
                placingLimitationAddLabel.enabled = true;
                placingLimitationAddBack.enabled = true;
            }
            else
            {
                placingLimitationAddLabel.enabled = false;
                placingLimitationAddBack.enabled = false;
            }
        }

        // Run after every branch above has set the bar's visibility, because the arrow and handle
        // state depend on it.
        RefreshUpgradeIcon();

        // seasonal and seasonalIcon are parallel arrays, so seasonalIcon must be at least as long
        // as seasonal. The icon whose string equals the entity's seasonal value stays active; the
        // others are destroyed and set to null, so later initializations skip them.
        for (int i = 0, max = seasonal.Length; i < max; i++)
        {
            if (seasonalIcon[i] != null)
            {
                var isActive = (seasonal[i] == entityData.seasonal);
                seasonalIcon[i].SetActive(isActive);
                var seasonImage = seasonalIcon[i].GetComponentInChildren<Image>();
                if (seasonImage)
                {
                    seasonImage.enabled = isActive;
                }
                if (!isActive)
                {
                    Destroy(seasonalIcon[i]);
                    seasonalIcon[i] = null;
                }
            }
        }

        // Cleanup of decorations left hidden. Destroyed objects never return on this instance, so
        // whatever state the first initialization leaves decides them.
        if (seasonMarkers && seasonMarkers.transform.childCount == 0)
        {
            Destroy(seasonMarkers);
        }

        if (lockImage && !lockImage.enabled)
        {
            Destroy(lockImage.gameObject);
        }

        if (greenCheckmark)
        {
            // The checkmark is kept only for train and station modifiers, trains and stations, the
            // types that the checkmark logic in dragging and tapping relies on.
            if (!(entity is CoasterTrainModifierData)
                && !(entity is CoasterStationModifierData)
                && !(entity is CoasterTrainData)
                && !(entity is CoasterStationData))
            {
                Destroy(greenCheckmark.gameObject);
            }
        }

        if (markers && markers.transform.childCount == 0)
        {
            Destroy(markers);
        }

        if (copyText && !copyText.enabled)
        {
            Destroy(copyText.gameObject);
        }

        // The status container is removed only when all four status labels are hidden.
        if (others && findTheCard && incomplete && LvlXReq && collection
            && !findTheCard.enabled && !LvlXReq.enabled && !incomplete.enabled && !collection.enabled)
        {
            Destroy(others);
            Destroy(incomplete.gameObject);
        }

        // Ends the first initialization, so the shrink step will not run again.
        firstInit = false;
    }

    /// <summary>
    /// Works only when an amount text exists. It turns the arrow and its feedback effects off, then
    /// turns the arrow back on when the bar is visible and the entity has levels. The effects copy
    /// the bar handle's ColorSwapper, and the arrow is green when the card can be upgraded and
    /// black otherwise. The handle follows the same rule: hidden unless the bar is visible, green
    /// sprite when upgradable, blue otherwise.
    /// </summary>
    private void RefreshUpgradeIcon()
    {
        if (amount)
        {
            if (miniUpgradeIcon)
            {
                miniUpgradeIcon.enabled = false;

                if (miniUpgradeIcon.GetComponent<ColorSwapper>() != null)
                {
                    miniUpgradeIcon.GetComponent<ColorSwapper>().enabled = false;
                }
                if (miniUpgradeIcon.GetComponent<JumpingFeedback>() != null)
                {
                    miniUpgradeIcon.GetComponent<JumpingFeedback>().enabled = false;
                }
                if (miniUpgradeIcon.GetComponent<ScaleFeedback>() != null)
                {
                    miniUpgradeIcon.GetComponent<ScaleFeedback>().enabled = false;
                }

                if (bar && bar.enabled && bar.gameObject.activeSelf && entity.HasLevel())
                {
                    miniUpgradeIcon.enabled = true;

                    // The handle's ColorSwapper is switched on by RefreshCardAmount when enough
                    // copies are held, so the arrow pulses together with the handle. The handle
                    // must carry a ColorSwapper.
                    if (barHandle.GetComponent<ColorSwapper>().enabled)
                    {
                        if (miniUpgradeIcon.GetComponent<ColorSwapper>() != null)
                        {
                            miniUpgradeIcon.GetComponent<ColorSwapper>().enabled = true;
                        }
                        if (miniUpgradeIcon.GetComponent<JumpingFeedback>() != null)
                        {
                            miniUpgradeIcon.GetComponent<JumpingFeedback>().enabled = true;
                        }
                        if (miniUpgradeIcon.GetComponent<ScaleFeedback>() != null)
                        {
                            miniUpgradeIcon.GetComponent<ScaleFeedback>().enabled = true;
                        }
                    }

                    Card cardToCheckUpgrade = entity.GetCard();
                    if (cardToCheckUpgrade != null && cardToCheckUpgrade.IsUpgradable())
                    {
                        miniUpgradeIcon.sprite = arrowGreen;
                    }
                    else
                    {
                        miniUpgradeIcon.sprite = arrowBlack;
                    }
                }
            }

            if (barHandle && barHandleGreen && barHandleBlue)
            {
                barHandle.enabled = false;
                barHandle.sprite = barHandleBlue;
                barHandle.color = Color.white;

                if (bar && bar.enabled && bar.gameObject.activeSelf && entity.HasLevel())
                {
                    Card cardToCheckUpgrade = entity.GetCard();
                    if (cardToCheckUpgrade != null && cardToCheckUpgrade.IsUpgradable())
                    {
                        barHandle.enabled = true;
                        barHandle.sprite = barHandleGreen;
                        barHandle.color = Color.white;
                    }
                    else
                    {
                        barHandle.enabled = true;
                        barHandle.sprite = barHandleBlue;
                        barHandle.color = Color.white;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Updates the copy count and bar fill. playTick sounds a tick only when the text changes. It
    /// first calls RefreshUpgradeIcon and then sets the defaults of a black arrow and a blue handle
    /// for levelled entities. With 6 copies and 10 needed it shows "6 / 10" with the bar at 0.6. At
    /// 10 or more the handle's ColorSwapper starts and the arrow and handle turn green. At max
    /// level only the count is shown.
    /// </summary>
    public void RefreshCardAmount(float cardAmountValue, bool playTick = false)
    {
        if (amount)
        {
            RefreshUpgradeIcon();

            if (miniUpgradeIcon)
            {
                miniUpgradeIcon.enabled = false;
                if (entity.HasLevel())
                {
                    miniUpgradeIcon.enabled = true;
                    miniUpgradeIcon.sprite = arrowBlack;
                }
            }
            if (barHandle && barHandleGreen && barHandleBlue)
            {
                barHandle.enabled = false;
                if (entity.HasLevel())
                {
                    barHandle.sprite = barHandleBlue;
                    barHandle.color = Color.white;
                    barHandle.enabled = true;
                }
            }

            var card = entity.GetCard();
            if (card != null && entity.HasLevel())
            {
                amount.enabled = true;
                if (card.IsMaxLevel())
                {
                    SetAmountText((int)cardAmountValue, playTick);
                }
                else
                {
                    SetAmountText((int)cardAmountValue, entity.GetAmountToMerge(), playTick);
                }

                // When the merge amount is zero or the count is negative, a maxed card shows a
                // full bar; any other card hides the handle and the arrow.
                if (cardAmountValue >= 0 && entity.GetAmountToMerge() > 0)
                {
                    if (bar)
                    {
                        bar.size = cardAmountValue / entity.GetAmountToMerge();
                        barHandle.enabled = true;
                        if (!card.IsMaxLevel())
                        {
                            if (cardAmountValue >= entity.GetAmountToMerge())
                            {
                                barHandle.GetComponent<ColorSwapper>().enabled = true;
                                if (miniUpgradeIcon)
                                {
                                    miniUpgradeIcon.enabled = true;
                                    miniUpgradeIcon.sprite = arrowGreen;
                                }
                                if (barHandle && barHandleGreen && barHandleBlue)
                                {
                                    barHandle.sprite = barHandleGreen;
                                    barHandle.color = Color.white;
                                    barHandle.enabled = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (card.IsMaxLevel())
                    {
                        if (bar)
                        {
                            bar.size = 1.0f;
                        }
                    }
                    else
                    {
                        if (barHandle)
                        {
                            barHandle.enabled = false;
                        }
                        if (miniUpgradeIcon)
                        {
                            miniUpgradeIcon.enabled = false;
                        }
                    }
                }
            }
        }
    }
    #endregion Card_Data

    #region Card_Stat
    /// <summary>
    /// Rebuilds the stat rows for the current entity. Stats use the owned card's level, or level 1
    /// when the card is not owned. Each stat is an if/else chain over types, so an entity gets at
    /// most one row per stat. Column 0 is the left list and column 1 the right. Coaster totals go
    /// straight to AddStatItemPrefab with the same value as current and next.
    /// </summary>
    private void AddStats()
    {
        if (entity == null)
        {
            return;
        }

        int level = 1;
        var card = entity.GetCard();
        if (card != null)
        {
            level = card.Level;
        }

        if (statListContentLeft)
        {
            // Old rows are removed from the end back to the start, so the child indices of rows
            // not yet visited stay valid.
            for (int i = statListContentLeft.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(statListContentLeft.transform.GetChild(i).gameObject);
            }
        }
        if (statListContentRight)
        {
            for (int i = statListContentRight.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(statListContentRight.transform.GetChild(i).gameObject);
            }
        }

        if (entity is RideData)
        {
            AddStatItem<int>("Intensity", ((RideData)entity).Intensity, level, 0);
        }
        else if (entity is CoasterBaseSetData)
        {
            AddStatItem<int>("Intensity", ((CoasterBaseSetData)entity).Intensity, level, 0);
        }
        else if (entity is CoasterSpecialInsertData)
        {
            AddStatItem<int>("Intensity", ((CoasterSpecialInsertData)entity).Intensity, level, 0);
        }
        else if (entity is BaseCoasterData)
        {
            AddStatItemPrefab("Intensity", ((BaseCoasterData)entity).Intensity, ((BaseCoasterData)entity).Intensity, level, 0, false);
        }

        if (entity is RideData)
        {
            AddStatItem<int>("Excitement", ((RideData)entity).Excitement, level, 0);
        }
        else if (entity is CoasterBaseSetData)
        {
            AddStatItem<int>("Excitement", ((CoasterBaseSetData)entity).Excitement, level, 0);
        }
        else if (entity is CoasterSpecialInsertData)
        {
            AddStatItem<int>("Excitement", ((CoasterSpecialInsertData)entity).Excitement, level, 0);
        }
        else if (entity is BaseCoasterData)
        {
            AddStatItemPrefab("Excitement", ((BaseCoasterData)entity).Excitement, ((BaseCoasterData)entity).Excitement, level, 0, false);
        }

        if (entity is RideData)
        {
            AddStatItem<int>("Nausea", ((RideData)entity).Nausea, level, 0);
        }
        else if (entity is CoasterBaseSetData)
        {
            AddStatItem<int>("Nausea", ((CoasterBaseSetData)entity).Nausea, level, 0);
        }
        else if (entity is CoasterSpecialInsertData)
        {
            AddStatItem<int>("Nausea", ((CoasterSpecialInsertData)entity).Nausea, level, 0);
        }
        else if (entity is BaseCoasterData)
        {
            AddStatItemPrefab("Nausea", ((BaseCoasterData)entity).Nausea, ((BaseCoasterData)entity).Nausea, level, 0, false);
        }

        if (entity is ShopData)
        {
            AddStatItem<int>("Fun", ((ShopData)entity).Fun, level, 0);
        }

        if (entity is RestoData)
        {
            AddStatItem<int>("Food", ((RestoData)entity).Food, level, 0);
        }

        if (entity is RestoData)
        {
            AddStatItem<int>("Hygiene", ((RestoData)entity).Hygiene, level, 0);
        }
        else if (entity is BathroomData)
        {
            AddStatItem<int>("Hygiene", ((BathroomData)entity).Hygiene, level, 0);
        }

        if (entity is PropData)
        {
            AddStatItem<int>("DecorationBonus", ((PropData)entity).Decoration, level, 0);
        }

        if (entity is PropData)
        {
            AddStatItem<int>("Range", ((PropData)entity).Range, level, 0);
        }
        else if (entity is InfoBoothData)
        {
            AddStatItem<int>("Range", ((InfoBoothData)entity).Range, level, 0);
        }
        else if (entity is MaintenanceData)
        {
            AddStatItem<int>("Range", ((MaintenanceData)entity).Range, level, 0);
        }
        else if (entity is JanitorBoothData)
        {
            AddStatItem<int>("Range", ((JanitorBoothData)entity).Range, level, 0);
        }

        if (entity is CoasterBaseSetData)
        {
            AddStatItem<int>("LengthBonus", ((CoasterBaseSetData)entity).LengthBonus, level, 0);
        }
        if (entity is BaseCoasterData)
        {
            AddStatItemPrefab("MaxLength", ((BaseCoasterData)entity).MaxLength, ((BaseCoasterData)entity).MaxLength, level, 0, false);
        }

        if (entity is CollectiblePEData)
        {
            AddStatItem<int>("MaxLoad", ((CollectiblePEData)entity).MaxCapacity, level, 1);
        }
        else if (entity is BathroomData)
        {
            AddStatItem<int>("MaxLoad", ((BathroomData)entity).MaxCapacity, level, 1);
        }
        else if (entity is CoasterTrainData)
        {
            AddStatItem<int>("MaxLoad", ((CoasterTrainData)entity).MaxCapacity, level, 1);
        }
        else if (entity is BaseCoasterData)
        {
            AddStatItemPrefab("MaxLoad", ((BaseCoasterData)entity).MaxCapacity, ((BaseCoasterData)entity).MaxCapacity, level, 1, false);
        }
        else if (entity is CoasterTrainModifierData)
        {
            AddStatItem<int>("MaxLoad", ((CoasterTrainModifierData)entity).GetBonusMaxCapacity, level, 1);
        }

        if (entity is CollectiblePEData)
        {
            AddStatItem<int>("MaxStorage", ((CollectiblePEData)entity).Storage, level, 1);
        }
        else if (entity is BaseCoasterData)
        {
            AddStatItemPrefab("MaxStorage", ((BaseCoasterData)entity).Storage, ((BaseCoasterData)entity).Storage, level, 1, false);
        }
        else if (entity is CoasterStationModifierData)
        {
            AddStatItem<int>("MaxStorage", ((CoasterStationModifierData)entity).GetBonusStorage, level, 1);
        }

        if (entity is RideData)
        {
            AddStatItem<int>("Durability", ((RideData)entity).Durability, level, 1, true);
        }
        else if (entity is CoasterChainAndBreakData)
        {
            AddStatItem<int>("Durability", ((CoasterChainAndBreakData)entity).Durability, level, 1, true);
        }
        else if (entity is BaseCoasterData)
        {
            AddStatItemPrefab("Durability", ((BaseCoasterData)entity).Durability, ((BaseCoasterData)entity).Durability, level, 1, true);
        }

        if (entity is MaintenanceData)
        {
                AddStatItem<int>("DurabilityBonus", ((MaintenanceData)entity).DurabilityBonus, level, 1, true);
        }

        // A column's outer container, two levels up, is shown only when at least one row was added
        // to that column.
        if (statItem && statListContentLeft && statListContentRight)
        {
            statListContentLeft.transform.parent.parent.gameObject.SetActive(leftColumnUsed);
            statListContentRight.transform.parent.parent.gameObject.SetActive(rightColumnUsed);
        }

        ShowStatsAnim();
    }

    /// <summary>
    /// Adds a row only when the getter gives a value for this level. T must be int or float,
    /// because each is unboxed to its exact type. Zero values are skipped, except Nausea for flat
    /// ride, build-your-own, blueprint and station cards and LengthBonus for base sets. When the
    /// getter has no value for the next level, the next value stays 0. Intensity 5 at level 2 and 6
    /// at level 3 gives a row of 5 with next value 6.
    /// </summary>
    private void AddStatItem<T>(string statName, GetParam<T> getParam, int level, int column, bool isDayHour = false)
    {
        if (statItem && statListContentLeft && statListContentRight)
        {
            T value;
            float fvalue = 0;
            if (getParam != null && getParam(level, out value))
            {
                if (typeof(T) == typeof(int))
                {
                    fvalue = (int)(object)value;
                }
                else
                {
                    fvalue = (float)(object)value;
                }

                bool canBeZero = false;
                if (statName == "Nausea")
                {
                    if (entity.cardType == CardTypeEnum.FlatRide || entity.cardType == CardTypeEnum.BYO || entity.cardType == CardTypeEnum.Blueprint || entity.cardType == CardTypeEnum.Station)
                    {
                        canBeZero = true;
                    }
                }
                if (statName == "LengthBonus" && entity is CoasterBaseSetData)
                {
                    canBeZero = true;
                }

                if (fvalue != 0 || canBeZero)
                {
                    T nextValue;
                    float fnextValue = 0;
                    if (getParam(level + 1, out nextValue))
                    {
                        if (typeof(T) == typeof(int))
                        {
                            fnextValue = (int)(object)nextValue;
                        }
                        else
                        {
                            fnextValue = (float)(object)nextValue;
                        }
                    }

                    AddStatItemPrefab(statName, fvalue, fnextValue, level, column, isDayHour);
                }
            }
        }
    }

    /// <summary>
    /// Instantiates the row prefab under the chosen column; the false argument keeps the prefab's
    /// local layout. For coasters and maxed cards fnextValue is forced equal to fvalue, so these
    /// rows stay constant during the upgrade animation, which lerps fvalue toward fnextValue.
    /// </summary>
    private void AddStatItemPrefab(string statName, float fvalue, float fnextValue, int level, int column, bool isDayHour = false)
    {
        if (statItem && statListContentLeft && statListContentRight)
        {
            GameObject newStatItem = Instantiate(statItem);
            if (column == 0)
            {
                newStatItem.transform.SetParent(statListContentLeft.transform, false);
                leftColumnUsed = true;
            }
            else
            {
                newStatItem.transform.SetParent(statListContentRight.transform, false);
                rightColumnUsed = true;
            }

            StatItem statListItem = newStatItem.GetComponent<StatItem>();
            statListItem.statName = statName;
            statListItem.fvalue = fvalue;
            if (entity is BaseCoasterData)
            {
                statListItem.fnextValue = fvalue;
            }
            else
            {
                statListItem.fnextValue = fnextValue;
            }
            var card = entity.GetCard();
            if (card != null && card.IsMaxLevel())
            {
                statListItem.fnextValue = fvalue;
            }
            statListItem.level = level;
            statListItem.isDayHour = isDayHour;
            statListItem.Refresh(true);
        }
    }

    /// <summary>
    /// Runs the staggered entry only the first time and only while the card is active. It hides
    /// every graphic in each row so the coroutine can reveal them one at a time.
    /// </summary>
    private void ShowStatsAnim()
    {
        if (statItem && statListContentLeft && statListContentRight && (statsAnimStart) && this.enabled && this.gameObject.activeSelf)
        {
            statsAnimStart = false;
            for (int i = 0, max = statListContentLeft.transform.childCount; i < max; i++)
            {
                StatItem statListItem = statListContentLeft.transform.GetChild(i).GetComponent<StatItem>();

                var imgs = statListItem.GetComponentsInChildren<Image>();
                for (int j = 0, m = imgs.Length; j < m; j++)
                {
                    imgs[j].enabled = false;
                }
                var txts = statListItem.GetComponentsInChildren<Text>();
                for (int j = 0, m = txts.Length; j < m; j++)
                {
                    txts[j].enabled = false;
                }
            }
            for (int i = 0, max = statListContentRight.transform.childCount; i < max; i++)
            {
                StatItem statListItem = statListContentRight.transform.GetChild(i).GetComponent<StatItem>();

                var imgs = statListItem.GetComponentsInChildren<Image>();
                for (int j = 0, m = imgs.Length; j < m; j++)
                {
                    imgs[j].enabled = false;
                }
                var txts = statListItem.GetComponentsInChildren<Text>();
                for (int j = 0, m = txts.Length; j < m; j++)
                {
                    txts[j].enabled = false;
                }
            }
            StartCoroutine(ShowStatsAnimStart());
        }
    }
    /// <summary>
    /// Plays the card's entry animation, then reveals left rows before right rows. Each row gets
    /// its graphics enabled, its entry animation, a pop sound and a 0.1 s wait, so three left and
    /// two right rows take about 0.5 s. Every row needs a StatItem and an Animator.
    /// </summary>
    private IEnumerator ShowStatsAnimStart()
    {
        if (statItem && statListContentLeft && statListContentRight)
        {
            if (GetComponent<Animator>() != null)
            {
                GetComponent<Animator>().Play("anim_ParkEntityInfoView_Entry");
            }

            WaitForSeconds waitForSecondsInstance = new WaitForSeconds(0.1f);

            for (int i = 0, max = statListContentLeft.transform.childCount; i < max; i++)
            {
                StatItem statListItem = statListContentLeft.transform.GetChild(i).GetComponent<StatItem>();

                var imgs = statListItem.GetComponentsInChildren<Image>();
                for (int j = 0, m = imgs.Length; j < m; j++)
                {
                    imgs[j].enabled = true;
                }
                var txts = statListItem.GetComponentsInChildren<Text>();
                for (int j = 0, m = txts.Length; j < m; j++)
                {
                    txts[j].enabled = true;
                }

                statListItem.GetComponent<Animator>().Play("anim_statItem_Entry");

                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);

                yield return waitForSecondsInstance;
            }

            for (int i = 0, max = statListContentRight.transform.childCount; i < max; i++)
            {
                StatItem statListItem = statListContentRight.transform.GetChild(i).GetComponent<StatItem>();

                var imgs = statListItem.GetComponentsInChildren<Image>();
                for (int j = 0, m = imgs.Length; j < m; j++)
                {
                    imgs[j].enabled = true;
                }
                var txts = statListItem.GetComponentsInChildren<Text>();
                for (int j = 0, m = txts.Length; j < m; j++)
                {
                    txts[j].enabled = true;
                }

                statListItem.GetComponent<Animator>().Play("anim_statItem_Entry");

                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);

                yield return waitForSecondsInstance;
            }
        }
        yield return null;
    }
    /// <summary>
    /// Plays the upgrade animation on every row and on the card in the same frame;
    /// UpgradeCardCeremony starts it while the numbers animate.
    /// </summary>
    private IEnumerator ShowStatsAnimUpgrade()
    {
        if (statItem && statListContentLeft && statListContentRight)
        {
            for (int i = 0, max = statListContentLeft.transform.childCount; i < max; i++)
            {
                StatItem statListItem = statListContentLeft.transform.GetChild(i).GetComponent<StatItem>();
                statListItem.GetComponent<Animator>().Play("anim_statItem_Upgrade");
            }

            for (int i = 0, max = statListContentRight.transform.childCount; i < max; i++)
            {
                StatItem statListItem = statListContentRight.transform.GetChild(i).GetComponent<StatItem>();
                statListItem.GetComponent<Animator>().Play("anim_statItem_Upgrade");
            }

            if (GetComponent<Animator>() != null)
            {
                GetComponent<Animator>().Play("anim_ParkEntityInfoView_Upgrade");
            }
        }
        yield return null;
    }

    /// <summary>
    /// Returns the rows and the card to the "Empty" animator state so a new initialization starts
    /// from a neutral pose.
    /// </summary>
    private IEnumerator ShowStatsAnimReset()
    {
        if (statItem && statListContentLeft && statListContentRight)
        {
            for (int i = 0, max = statListContentLeft.transform.childCount; i < max; i++)
            {
                StatItem statListItem = statListContentLeft.transform.GetChild(i).GetComponent<StatItem>();
                statListItem.GetComponent<Animator>().Play("Empty");
            }

            for (int i = 0, max = statListContentRight.transform.childCount; i < max; i++)
            {
                StatItem statListItem = statListContentRight.transform.GetChild(i).GetComponent<StatItem>();
                statListItem.GetComponent<Animator>().Play("Empty");
            }

            if (GetComponent<Animator>() != null)
            {
                GetComponent<Animator>().Play("Empty");
            }
        }
        yield return null;
    }

    /// <summary>
    /// Recolours all texts and switches off all outlines under the three header variants.
    /// InitializePEButtonData does not reverse this, so the light font stays on this instance for
    /// later initializations.
    /// </summary>
    public void SetLightHeaderFont()
    {
        if (header != null)
        {
            var headerTexts = header.GetComponentsInChildren<Text>();
            for (int i = 0, max = headerTexts.Length; i < max; i++)
            {
                headerTexts[i].color = otherFontColor;
            }
            var headerOutlines = header.GetComponentsInChildren<Outline>();
            for (int i = 0, max = headerOutlines.Length; i < max; i++)
            {
                headerOutlines[i].enabled = false;
            }
        }
        if (headerBig != null)
        {
            var headerTexts = headerBig.GetComponentsInChildren<Text>();
            for (int i = 0, max = headerTexts.Length; i < max; i++)
            {
                headerTexts[i].color = otherFontColor;
            }
            var headerOutlines = headerBig.GetComponentsInChildren<Outline>();
            for (int i = 0, max = headerOutlines.Length; i < max; i++)
            {
                headerOutlines[i].enabled = false;
            }
        }
        if (headerMiddle != null)
        {
            var headerTexts = headerMiddle.GetComponentsInChildren<Text>();
            for (int i = 0, max = headerTexts.Length; i < max; i++)
            {
                headerTexts[i].color = otherFontColor;
            }
            var headerOutlines = headerMiddle.GetComponentsInChildren<Outline>();
            for (int i = 0, max = headerOutlines.Length; i < max; i++)
            {
                headerOutlines[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// copyText is enabled before initialization because the cleanup at the end of
    /// InitializePEButtonData destroys it when it is disabled. The card then shows "x" plus the
    /// copy count, such as "x3". The gauge, cost group and level group are destroyed for good, and
    /// onClickDestroy makes a tap remove the card.
    /// </summary>
    public void InitializeCardReward(Card card)
    {
        if (copyText)
        {
            copyText.enabled = true;
        }

        InitializePEButtonData(card.entityData);
        onClickDestroy = true;

        if (copyText)
        {
            copyText.text = "x" + card.amount;
            copyText.enabled = true;
        }

        if (bar)
        {
            bar.gameObject.SetActive(false);
            if (gauge)
            {
                Destroy(gauge);
            }
        }

        if (costIcon)
        {
            costIcon.transform.parent.gameObject.SetActive(false);
            if (costGroup)
            {
                Destroy(costGroup);
            }
        }

        if (level)
        {
            level.enabled = false;
            levelLabel.enabled = false;
            if (levelGroup)
            {
                Destroy(levelGroup);
            }
        }
    }

    /// <summary>
    /// Same display as a normal card, but the badge follows IsJustReceived rather than IsNewCard,
    /// and the given callback takes over taps.
    /// </summary>
    public void InitializeCardOpeningReward(Card card, ParkEntityDataButtonCallbackDirectly callback)
    {
        InitializePEButtonData(card.entityData);

        if (badge)
        {
            if (card.IsJustReceived())
            {
                badge.SetActive(true);
            }
            else
            {
                badge.SetActive(false);
            }
        }

        RefreshUpgradeIcon();

        ClickCallbackDirectly = callback;
    }

    public bool IsCardType(CardTypeEnum cardTypeToCompare)
    {
        return (entity.cardType == cardTypeToCompare);
    }
    #endregion Card_Stat

    #region Card_Animation
    /// <summary>
    /// Tap order: the direct callback, then the colour callback once the card is owned, then
    /// destroy-on-click, and otherwise a card-details view with the same array shape UpdateView
    /// reads. CanBuild() with fromBuild false returns true exactly when the card is owned;
    /// otherwise it shows a message or opens the shop.
    /// </summary>
    public void UI_ButtonTapped()
    {
        if (ClickCallbackDirectly != null)
        {
            ClickCallbackDirectly();
        }
        else if (ClickCallback != null)
        {
            if (CanBuild())
            {
                // The entity must be CoasterColorData whenever ClickCallback is set, or this cast
                // throws.
                ClickCallback((CoasterColorData)entity);
            }
        }
        else if (onClickDestroy)
        {
            StartCoroutine(CardPackOpening());
        }
        else
        {
            if (CanBuild())
            {
                if (entity is CoasterTrainModifierData || entity is CoasterStationModifierData || entity is CoasterTrainData || entity is CoasterStationData)
                {
                    // For station, train and modifier cards, a fourth element is added as
                    // modifierCanBeAdded. It is true when a checkmark exists and is inactive.
                    ViewManager.Instance.AddView(ViewRegistry.CARD_DETAILS, new object[] { ParkEntityDataButton.ViewCommand.InitializePEButtonData, entity, allowBuildCoasterPart, greenCheckmark && !greenCheckmark.gameObject.activeSelf });
                }
                else
                {
                    ViewManager.Instance.AddView(ViewRegistry.CARD_DETAILS, new object[] { ParkEntityDataButton.ViewCommand.InitializePEButtonData, entity, allowBuildCoasterPart });
                }
            }
        }
    }

    /// <summary>
    /// Waits WAIT_TIME_NEW_CARD_SOUND seconds before removing this card's GameObject.
    /// </summary>
    private IEnumerator CardPackOpening()
    {
        yield return new WaitForSeconds(WAIT_TIME_NEW_CARD_SOUND);
        Destroy(this.gameObject);
    }
    #endregion Card_Animation

    #region Drag Card
    /// <summary>
    /// Press events are heard while enabled; drag and release events are added only while this card
    /// is selected, so unselected cards ignore drags.
    /// </summary>
    private void RegisterInputEvents()
    {
        InputSystem.onScreenInputOnUI += OnScreenInputOnUIHandler;
    }

    private void UnregisterInputEvents()
    {
        InputSystem.onScreenInputOnUI -= OnScreenInputOnUIHandler;
    }

    private void RegisterSelectedInputEvents()
    {
        InputSystem.onUiDrag += OnDragHandler;
        InputSystem.onUiSingleTouchEnded += OnSingleTouchEndedHandler;
    }

    private void UnregisterSelectedInputEvents()
    {
        InputSystem.onUiDrag -= OnDragHandler;
        InputSystem.onUiSingleTouchEnded -= OnSingleTouchEndedHandler;
    }

    /// <summary>
    /// Selects this card only when no card is held. The press x must lie within 5% of the camera's
    /// pixel width of the card's x, and the pressed object must be this card or one of its
    /// descendants. The input position is compared directly with the card's world position.
    /// </summary>
    private void OnScreenInputOnUIHandler(GameObject target, Vector2 inputPosition)
    {
        if (!isDown && !hasSelectedACard)
        {
            if (Mathf.Abs(inputPosition.x - this.transform.position.x) < DRAGGABLE_CARD_WIDTH_DISTANCE * Camera.main.pixelRect.width && target.transform.IsChildOf(this.transform))
            {
                SelectCard();
            }
        }
    }

    /// <summary>
    /// Fires on each drag step while this card is held. Once the pointer rises past the height
    /// threshold and the full build checks pass, it checks the player's funds and then whether an
    /// active checkmark blocks the build. Error windows appear only inside the special insert
    /// selection view; otherwise the card slides and builds from the drag position.
    /// </summary>
    private void OnDragHandler(Vector2 prevDragPos, Vector2 curDragPos)
    {
        if (isDraggable && this.gameObject.activeSelf && isDown)
        {
            if (curDragPos.y > this.transform.position.y + DRAGGABLE_CARD_HEIGHT_DISTANCE)
            {
                if (CanBuild(true))
                {
                    int costToPlace = GetPlacingCost();
                    if (!Wallet.Instance.HasEnoughSoftCurrency(costToPlace, true))
                    {
                        if (ViewManager.Instance.IsActiveView(SpecialInsertSelectionView.VIEW_ID))
                        {
                            if (!ViewManager.Instance.IsActiveView(SimpleMessageWindowView.VIEW_ID))
                            {
                                ViewManager.Instance.AddView(SimpleMessageWindowView.VIEW_ID, Localization.Instance.GetLocalizedString("card__build__error__not_enough_money"));
                            }
                        }
                    }
                    else if (greenCheckmark && greenCheckmark.gameObject.activeSelf)
                    {
                        if (ViewManager.Instance.IsActiveView(SpecialInsertSelectionView.VIEW_ID))
                        {
                            if (!ViewManager.Instance.IsActiveView(SimpleMessageWindowView.VIEW_ID))
                            {
                                ViewManager.Instance.AddView(SimpleMessageWindowView.VIEW_ID, Localization.Instance.GetLocalizedString("card__build__error__card_placing_modifier__isactive"));
                            }
                        }
                    }
                    else
                    {
                        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CardSlide);

                        BuildEntity(true, curDragPos);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Releasing the touch lets go of the card; MoveCard sees isDown false and lowers it.
    /// </summary>
    private void OnSingleTouchEndedHandler()
    {
        DeselectCard();
    }

    /// <summary>
    /// The lift coroutine runs on CoroutineRunner rather than on this card, so it keeps running
    /// when the card goes inactive. MoveCard guards each step against a destroyed transform.
    /// </summary>
    private void SelectCard()
    {
        if (isDraggable && !hasSelectedACard)
        {
            if (moveCardCoroutine == null)
            {
                moveCardCoroutine = MoveCard();

                CoroutineRunner.RunCoroutine(moveCardCoroutine);
            }

            RegisterSelectedInputEvents();
            isDown = true;
            hasSelectedACard = true;
        }
    }

    /// <summary>
    /// Only the held card removes its drag handlers and clears the shared flag.
    /// </summary>
    private void DeselectCard()
    {
        if (isDown)
        {
            UnregisterSelectedInputEvents();
            isDown = false;
            hasSelectedACard = false;
        }
    }

    /// <summary>
    /// Checks silently whether the card can be built, so cards that cannot be built are selected
    /// but never lift. It lifts over 0.1 s (100 × 0.001), holds while the card is held, then lowers
    /// over 0.1 s; a card at local y 0 goes to 30 and back to 0. Vector3.Lerp clamps its factor, so
    /// the last frame lands exactly on the target. Clearing moveCardCoroutine at the end allows the
    /// next lift.
    /// </summary>
    private IEnumerator MoveCard()
    {
        if (CanBuild(true, true))
        {
            RectTransform t = GetComponent<RectTransform>();
            Vector3 startPosition = t.localPosition;
            Vector3 raisedPosition = startPosition + Vector3.up * DRAGGABLE_CARD_MOVE_Y;

            {
                float totalTime = 100 * 0.001f;
                float timeElapsed = 0;
                while (timeElapsed < totalTime)
                {
                    timeElapsed += Time.deltaTime;
                    if (t)
                    {
                        t.localPosition = Vector3.Lerp(startPosition, raisedPosition, timeElapsed / totalTime);
                    }
                    yield return null;
                }
            }

            while (isDown)
            {
                yield return null;
            }

            {
                float totalTime = 100 * 0.001f;
                float timeElapsed = 0;
                while (timeElapsed < totalTime)
                {
                    timeElapsed += Time.deltaTime;
                    if (t)
                    {
                        t.localPosition = Vector3.Lerp(raisedPosition, startPosition, timeElapsed / totalTime);
                    }
                    yield return null;
                }
            }
        }

        moveCardCoroutine = null;
        yield return null;

    }
    #endregion Drag Card

    #region Button_OnClick
    /// <summary>
    /// Ignored while celebration effects play. With the special insert selection view open it gets
    /// focus back and is refreshed; otherwise both HUDs return and the game goes back to its normal
    /// state. An open info panel is refreshed, the details view is removed, and the build menu
    /// reopens when UpdateView had closed it.
    /// </summary>
    public void UI_CloseButtonClick()
    {
        if (!CelebrationManager.celebrationFXManager.IsPlayingVFX())
        {
            if (ViewManager.Instance.IsActiveView(SpecialInsertSelectionView.VIEW_ID))
            {
                if (specialInsertView != null)
                {
                    specialInsertView.ViewGainedFocus();
                }
                SpecialInsertSelectionView.RefreshView();
            }
            else
            {
                ViewManager.Instance.AddView(ParkHUDView.PARK_HUD_VIEW_ID);
                ViewManager.Instance.AddView(MainHUDView.MAIN_HUD_VIEW_ID);
                EventSystem.Dispatch(GameStateEvent.NormalGameState);
            }

            if (ViewManager.Instance.IsActiveView(InfoPanelView.INFO_PANEL_VIEW_ID))
            {
                InfoPanelView.InfoPanelViewCommandStruct query = new InfoPanelView.InfoPanelViewCommandStruct();
                query.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.REFRESH_VIEW;
                ViewManager.Instance.UpdateView(InfoPanelView.INFO_PANEL_VIEW_ID, query);
            }
            ViewManager.Instance.RemoveView(ViewRegistry.CARD_DETAILS);

            if (reopenBuildMenuOnClose)
            {
                var mainHUDView = GameObject.FindObjectOfType<MainHUDView>();
                if (mainHUDView)
                {
                    mainHUDView.UI_BuildButton();
                }
            }
        }
    }

    /// <summary>
    /// Toggles between the entity icon and its description in the same area; only one is visible at
    /// a time.
    /// </summary>
    public void UI_InfoButtonClick()
    {
        if (parkEntityIcon.enabled)
        {
            parkEntityIcon.enabled = false;
            description.enabled = true;
        }
        else
        {
            parkEntityIcon.enabled = true;
            description.enabled = false;
        }
    }

    /// <summary>
    /// Button route to building. After the full build checks it needs enough funds. Unlike the drag
    /// path it does not check the checkmark. The not-enough-money window appears only inside the
    /// special insert selection view.
    /// </summary>
    public void UI_BuildButtonClick()
    {
        if (!CelebrationManager.celebrationFXManager.IsPlayingVFX() && CanBuild(true))
        {
            int costToPlace = GetPlacingCost();
            if (Wallet.Instance.HasEnoughSoftCurrency(costToPlace, true))
            {
                BuildEntity();
            }
            else if (ViewManager.Instance.IsActiveView(SpecialInsertSelectionView.VIEW_ID))
            {
                if (!ViewManager.Instance.IsActiveView(SimpleMessageWindowView.VIEW_ID))
                {
                    ViewManager.Instance.AddView(SimpleMessageWindowView.VIEW_ID, Localization.Instance.GetLocalizedString("card__build__error__not_enough_money"));
                }
            }
        }
    }
    #endregion Button_OnClick


    #region Build
    /// <summary>
    /// Returns true only for an owned card, and with fromBuild it also requires the placing limit
    /// and the park-wide entity cap not to be reached. Unless silent, it first closes any message
    /// window and may open a new one or the shop. The checks run in order: coaster parts outside
    /// coaster building, then incomplete coasters (shop unless coaster parts are allowed), then
    /// ownership. An incomplete coaster with fromBuild returns false even when coaster parts are
    /// allowed.
    /// </summary>
    private bool CanBuild(bool fromBuild = false, bool silent = false)
    {
        if (!silent && ViewManager.Instance.IsActiveView(SimpleMessageWindowView.VIEW_ID))
        {
            ViewManager.Instance.RemoveView(SimpleMessageWindowView.VIEW_ID);
        }

        if (fromBuild
            && (entity is BaseCoasterPartData || entity is CoasterStationData)
            && !allowBuildCoasterPart)
        {
            if (!silent && !ViewManager.Instance.IsActiveView(SimpleMessageWindowView.VIEW_ID))
            {
                ViewManager.Instance.AddView(SimpleMessageWindowView.VIEW_ID, Localization.Instance.GetLocalizedString("card__build__error__cannot_build_coaster_pieces"));
            }
        }
        else if (fromBuild && entity is BaseCoasterData && (entity as BaseCoasterData).IsCoasterIncompleted())
        {
            if (!silent && !allowBuildCoasterPart)
            {
                Wallet.Instance.GotoShop(ShopCategoryEnum.CardsPack, true);
            }
        }
        else
        {
            Card card = entity.GetCard();

            if (card != null)
            {
                int[] placingLimitation = GetPlacingLimitations();
                // At the limit, a levelled card whose max-level limit is larger gets the placing
                // message, and one with no larger limit gets the max-level message; limits [2,5]
                // with 2 placed give the placing message. Levelless coasters and stations get the
                // coaster message, and anything else the max-level message.
                if (fromBuild && placingLimitation[0] > 0 && GetPlacingNumber() >= placingLimitation[0])
                {
                    if (!silent)
                    {
                        if (entity.HasLevel())
                        {
                            if (placingLimitation[1] > placingLimitation[0])
                            {
                                if (!ViewManager.Instance.IsActiveView(SimpleMessageWindowView.VIEW_ID))
                                {
                                    ViewManager.Instance.AddView(SimpleMessageWindowView.VIEW_ID, Localization.Instance.GetLocalizedString(PARK_ENTITY_ERROR_PLACING_MESSAGE_ID));
                                }
                            }
                            else
                            {
                                if (!ViewManager.Instance.IsActiveView(SimpleMessageWindowView.VIEW_ID))
                                {
                                    ViewManager.Instance.AddView(SimpleMessageWindowView.VIEW_ID, Localization.Instance.GetLocalizedString(PARK_ENTITY_ERROR_PLACING_MAX_LEVEL_MESSAGE_ID));
                                }
                            }
                        }
                        else if (entity is BaseCoasterData || entity is CoasterStationData)
                        {
                            if (!ViewManager.Instance.IsActiveView(SimpleMessageWindowView.VIEW_ID))
                            {
                                ViewManager.Instance.AddView(SimpleMessageWindowView.VIEW_ID, Localization.Instance.GetLocalizedString(PARK_ENTITY_COASTER_MAX_LEVEL_MESSAGE_ID));
                            }
                        }
                        else
                        {
                            if (!ViewManager.Instance.IsActiveView(SimpleMessageWindowView.VIEW_ID))
                            {
                                ViewManager.Instance.AddView(SimpleMessageWindowView.VIEW_ID, Localization.Instance.GetLocalizedString(PARK_ENTITY_ERROR_PLACING_MAX_LEVEL_MESSAGE_ID));
                            }
                        }
                    }
                }
                else if (fromBuild && ParkManager.currentPark.GetTotalParkEntitiesAmount() >= ParkDatabase.maxNumberOfEntities)
                {
                    if (!silent && !ViewManager.Instance.IsActiveView(SimpleMessageWindowView.VIEW_ID))
                    {
                        ViewManager.Instance.AddView(SimpleMessageWindowView.VIEW_ID, Localization.Instance.GetLocalizedString("park_editor__error__max_entities_reached"));
                    }
                }
                else
                {
                    return true;
                }
            }
            else if (!silent)
            {
                if (Account.Instance.PlayerLevel < entity.levelUnlock)
                {
                    if (!ViewManager.Instance.IsActiveView(SimpleMessageWindowView.VIEW_ID))
                    {
                        ViewManager.Instance.AddView(SimpleMessageWindowView.VIEW_ID, Localization.Instance.GetLocalizedString("card__build__error__card_locked"));
                    }
                }
                else if (allowBuildCoasterPart)
                {
                    if (!ViewManager.Instance.IsActiveView(SimpleMessageWindowView.VIEW_ID))
                    {
                        ViewManager.Instance.AddView(SimpleMessageWindowView.VIEW_ID, Localization.Instance.GetLocalizedString("card__build__error__card_unlocked_not_owned"));
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(entity.achievementUnlock))
                    {
                        if (!ViewManager.Instance.IsActiveView(SimpleMessageWindowView.VIEW_ID))
                        {
                            ViewManager.Instance.AddView(SimpleMessageWindowView.VIEW_ID, Localization.Instance.GetLocalizedString("card__build__error__card_locked__by_achievement"));
                        }
                    }
                    else
                    {
                        Wallet.Instance.GotoShop(ShopCategoryEnum.CardsPack, false);
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Closes an open info panel, then takes one of three routes. In coaster building it dispatches
    /// the event that matches the entity type, closes the details and selection views and reopens
    /// the coaster building buttons panel. From a drag it closes the entity selection view, enters
    /// the editor state and sends the entity with the pointer position. Otherwise it closes the
    /// details and enters the editor with a build event.
    /// </summary>
    private void BuildEntity(bool fromDrag = false, Vector2? dragPos = null)
    {
        if (ViewManager.Instance.IsActiveView(InfoPanelView.INFO_PANEL_VIEW_ID))
        {
            ViewManager.Instance.RemoveView(InfoPanelView.INFO_PANEL_VIEW_ID);
        }

        if (allowBuildCoasterPart)
        {
            if (entity is CoasterSpecialInsertData)
            {
                EventSystem.Dispatch(CoasterBuildingEvent.AddSpecialInsert, entity);
            }
            else if (entity is CoasterTrainModifierData || entity is CoasterTrainData)
            {
                EventSystem.Dispatch(CoasterBuildingEvent.ChangeTrainModifier, entity);
            }
            else if (entity is CoasterStationModifierData || entity is CoasterStationData)
            {
                EventSystem.Dispatch(CoasterBuildingEvent.ChangeStationModifier, entity);
            }

            // Views are closed in coaster building even when the entity matches none of the three
            // types and no event was sent.
            ViewManager.Instance.RemoveView(ViewRegistry.CARD_DETAILS);
            ViewManager.Instance.RemoveView(SpecialInsertSelectionView.VIEW_ID);
            CoasterBuildingView.OpenButtonsPanel();
        }
        else if (fromDrag)
        {
            ViewManager.Instance.RemoveView(ParkEntitySelectionView.PARK_ENTITY_SELECTION_VIEW_ID);
            EventSystem.Dispatch(GameStateEvent.ParkEditorState);
            DragBuildingNewParkEntityCommandStruct query = new DragBuildingNewParkEntityCommandStruct();
            query.parkEntityData = entity;
            if (dragPos != null)
            {
                query.pos = (Vector2)dragPos;
            }
            EventSystem.Dispatch(ParkEditorEvent.DragBuildingNewParkEntity, query);
        }
        else
        {
            ViewManager.Instance.RemoveView(ViewRegistry.CARD_DETAILS);
            EventSystem.Dispatch(GameStateEvent.ParkEditorState);
            EventSystem.Dispatch(ParkEditorEvent.BuildingNewParkEntity, entity);
        }
    }
    #endregion Build


    #region Upgrade
    /// <summary>
    /// Does nothing while celebration effects play or when the card is not owned or its upgrade
    /// fails. On success it starts the ceremony and refreshes whichever selection view is open and
    /// every player level widget. It then sends an analytics event with the card id, new level and
    /// remaining copies, and hands the card to MainHUDView.
    /// </summary>
    public void UI_UpgradeButtonClick()
    {
        if (!CelebrationManager.celebrationFXManager.IsPlayingVFX())
        {
            Card card = entity.GetCard();
            if (card != null && card.UpgradeCard())
            {
                StartCoroutine(UpgradeCardCeremony(this));

                if (ViewManager.Instance.IsActiveView(ParkEntitySelectionView.PARK_ENTITY_SELECTION_VIEW_ID))
                {
                    ViewManager.Instance.UpdateView(ParkEntitySelectionView.PARK_ENTITY_SELECTION_VIEW_ID, ParkEntitySelectionView.SelectionViewUpdateType.RefreshSelectionList);
                }
                else if (ViewManager.Instance.IsActiveView(SpecialInsertSelectionView.VIEW_ID))
                {
                    SpecialInsertSelectionView.RefreshView();
                }

                var playerLevels = GameObject.FindObjectsOfType<PlayerLevel>();
                for (int i = 0, max = playerLevels.Length; i < max; i++)
                {
                    playerLevels[i].Refresh();
                }

                string eventName = AnalyticsConstants.CardLevelUpEventName;
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("cardLevelUpId", card.entityData.identificationName);
                data.Add("cardLevelUpCardLevel", card.Level);
                data.Add("remainingAmount", card.amount);
                AnalyticsWrapper.SendEvent(eventName, data);

                MainHUDView.triggerUpgrade = card;
            }
        }
    }

    /// <summary>
    /// Only cards that have an XP effects canvas show it, start the mission XP effect and begin the
    /// player level's animated refresh.
    /// </summary>
    public void StartXpCeremony()
    {
        if (xpVFXCanvase != null)
        {
            xpVFXCanvase.SetActive(true);
            CelebrationManager.celebrationFXManager.PlayMissionXpVFX();
            var playerLevel = GameObject.FindObjectOfType<PlayerLevel>();
            if (playerLevel)
            {
                playerLevel.StartRefreshLerp();
            }
        }
    }

    /// <summary>
    /// Runs after UpgradeCard has already changed the level and the copy count, so the starting
    /// values are rebuilt from the previous level. The start cost is that level's merge cost, and
    /// the start count is the current count plus the copies the merge used. With 12 copies at level
    /// 2 needing 10, the card reaches level 3 holding 2, and the text animates from "12 / 10"
    /// toward "2 / N". Buttons stay disabled until InitializePEButtonData runs at the end.
    /// </summary>
    public IEnumerator UpgradeCardCeremony(ParkEntityDataButton originator)
    {
        Card card = entity.GetCard();
        if (card != null)
        {
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CardUpgrade);

            upgradeButton.interactable = false;
            if (buttonDisabledSprite != null)
            {
                upgradeButton.GetComponent<Image>().sprite = buttonDisabledSprite;
            }

            if (buildButton)
            {
                buildButton.interactable = false;
            }
            if (closeButton)
            {
                closeButton.interactable = false;
            }

            StartXpCeremony();

            StartCoroutine(ShowStatsAnimUpgrade());

            float totalTime = 0.9f;
            float timeElapsed = 0;
            float startCostValue = card.entityData.GetRarityParameter(card.Level - 1).costToMerge;
            float endCostValue = card.entityData.GetCostToMerge();
            int previousAmountToMerge = card.entityData.GetAmountToMerge(card.Level - 1);
            float startAmountValue = card.amount + previousAmountToMerge;
            float endAmountValue = card.amount;
            int nextTotalAmountToMerge = card.entityData.GetAmountToMerge(card.Level);
            float startNextTotalAmountValue = previousAmountToMerge;
            float endNextTotalAmountValue = nextTotalAmountToMerge;

            // Each row's current and next values are captured in child order. The loop reads rows
            // again by index, so rows must not be added or removed while the ceremony runs.
            var startStatLeft = new List<float>();
            var endStatLeft = new List<float>();
            if (statListContentLeft)
            {
                var stats = statListContentLeft.GetComponentsInChildren<StatItem>();
                for (int i = 0, max = stats.Length; i < max; i++)
                {
                    var statListItem = stats[i];
                    startStatLeft.Add(statListItem.fvalue);
                    endStatLeft.Add(statListItem.fnextValue);
                }
            }

            var startStatRight = new List<float>();
            var endStatRight = new List<float>();
            if (statListContentRight)
            {
                var stats = statListContentRight.GetComponentsInChildren<StatItem>();
                for (int i = 0, max = stats.Length; i < max; i++)
                {
                    var statListItem = stats[i];
                    startStatRight.Add(statListItem.fvalue);
                    endStatRight.Add(statListItem.fnextValue);
                }
            }

            var waitForSecondsInstance = new WaitForSeconds(0.1f);
            // Each step adds the frame time plus 0.1 and then waits 0.1 s, so a 0.9 s run takes at
            // most nine steps. Mathf.Lerp clamps, so a final step past totalTime lands on the end
            // values. Cost, count, bar fill and every stat row move together, with a tick sound
            // each step.
            while (timeElapsed < totalTime)
            {
                timeElapsed += Time.deltaTime + 0.1f;
                upgradeCost.text = Localization.Instance.StringFormatGameCurrency(Mathf.Lerp(startCostValue, endCostValue, timeElapsed / totalTime));
                int lerpAmount = (int)Mathf.Lerp(startAmountValue, endAmountValue, timeElapsed / totalTime);
                int lerpNextTotalAmount = (int)Mathf.Lerp(startNextTotalAmountValue, endNextTotalAmountValue, timeElapsed / totalTime);
                SetAmountText(lerpAmount, lerpNextTotalAmount);

                if (bar)
                {
                    bar.size = (float)lerpAmount / (float)lerpNextTotalAmount;
                }

                if (statListContentLeft)
                {
                    var stats = statListContentLeft.GetComponentsInChildren<StatItem>();
                    for (int i = 0, max = stats.Length; i < max; i++)
                    {
                        var statListItem = stats[i];
                        statListItem.fvalue = Mathf.Lerp(startStatLeft[i], endStatLeft[i], timeElapsed / totalTime);
                        statListItem.Refresh(false);
                    }
                }
                if (statListContentRight)
                {
                    var stats = statListContentRight.GetComponentsInChildren<StatItem>();
                    for (int i = 0, max = stats.Length; i < max; i++)
                    {
                        var statListItem = stats[i];
                        statListItem.fvalue = Mathf.Lerp(startStatRight[i], endStatRight[i], timeElapsed / totalTime);
                        statListItem.Refresh(false);
                    }
                }

                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NumberIncrement);
                yield return waitForSecondsInstance;
            }
            if (barHandle)
            {
                barHandle.GetComponent<ColorSwapper>().enabled = false;
            }
        }
        yield return null;

        // The final initialization waits until celebration effects end, so the refreshed card
        // appears after the effects rather than under them.
        while (CelebrationManager.celebrationFXManager.IsPlayingVFX())
        {
            yield return null;
        }
        
        InitializePEButtonData(entity);
    }
    #endregion Upgrade

    #region Cost
    /// <summary>
    /// Coaster data is checked before general park entity data. Other entity types cost nothing to
    /// place.
    /// </summary>
    private int GetPlacingCost()
    {
        if (entity is BaseCoasterData)
        {
            return ((BaseCoasterData)entity).placingCost;
        }
        else if (entity is BaseParkEntityData)
        {
            return ((BaseParkEntityData)entity).placingCost;
        }
        return 0;
    }

    /// <summary>
    /// Returns [limit at the given level, limit at the last table index]. A level below 1 means the
    /// entity's current level, and level − 1 is clamped to the table: [1,2,4] at level 2 gives
    /// [2,4], at level 7 gives [4,4]. With no table it returns [0,0].
    /// </summary>
    private int[] GetPlacingLimitations(int level = -1)
    {
        int[] placingLimitation = null;
        if (entity is BaseCoasterData)
        {
            placingLimitation = ((BaseCoasterData)entity).placingLimitation;
        }
        else if (entity is BaseParkEntityData)
        {
            placingLimitation = ((BaseParkEntityData)entity).placingLimitation;
        }
        else if (entity is CoasterSpecialInsertData)
        {
            placingLimitation = ((CoasterSpecialInsertData)entity).placingLimitation;
        }

        if (placingLimitation != null && placingLimitation.Length > 0)
        {
            if (level < 1)
            {
                level = entity.GetLevel();
            }

            int maxIndex = placingLimitation.Length - 1;
            int updatedLevel = System.Math.Max(0, System.Math.Min(level - 1, maxIndex));
            return new int[] { placingLimitation[updatedLevel], placingLimitation[maxIndex] };
        }

        return new int[2];
    }

    /// <summary>
    /// Special inserts are counted inside every build-your-own coaster's brick. Other entities are
    /// counted by matching identificationName across the park's entities. With no current park the
    /// count is 0.
    /// </summary>
    private int GetPlacingNumber()
    {
        int number = 0;
        if (entity is CoasterSpecialInsertData)
        {
            if (ParkManager.currentPark)
            {
                var parkEntities = ParkManager.currentPark.GetParkEntitiesAsList();
                for (int i = 0, max = parkEntities.Count; i < max; i++)
                {
                    if (parkEntities[i].parkEntityData is BYOCoasterData)
                    {
                        var brick = parkEntities[i].construction.GetBrick<CoasterBrick>();
                        if (brick != null)
                        {
                            number += brick.GetSpecialInsertPlacingNumber(entity as CoasterSpecialInsertData);
                        }
                    }
                }
            }
        }
        else
        {
            if (ParkManager.currentPark)
            {
                List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesAsList();
                for (int i = 0, max = parkEntities.Count; i < max; i++)
                {
                    if (parkEntities[i].parkEntityData.identificationName == entity.identificationName)
                    {
                        number++;
                    }
                }
            }
        }
        return number;
    }

    /// <summary>
    /// Shows the count alone, which is the form used for maxed cards. A tick plays only when the
    /// text actually changes, so repeated calls with the same count stay silent.
    /// </summary>
    private void SetAmountText(int currentAmount, bool playTick = false)
    {
        if (amount)
        {
            string prevAmount = amount.text;

            amount.text = string.Format("{0}", Localization.Instance.StringFormatGameCurrency(currentAmount));

            if (playTick && amount.text != prevAmount)
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NumberIncrement);
            }
        }
    }

    /// <summary>
    /// Shows "current / needed", such as "6 / 10", both formatted as currency.
    /// </summary>
    private void SetAmountText(int currentAmount, int amountNeeded, bool playTick = false)
    {
        if (amount)
        {
            string prevAmount = amount.text;

            amount.text = string.Format("{0} / {1}", Localization.Instance.StringFormatGameCurrency(currentAmount), Localization.Instance.StringFormatGameCurrency(amountNeeded));

            if (playTick && amount.text != prevAmount)
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NumberIncrement);
            }
        }
    }
    #endregion Cost

    /// <summary>
    /// Once active, the checkmark makes UI_ButtonTapped pass false as modifierCanBeAdded and stops
    /// drag builds for this card.
    /// </summary>
    public void EnableGreenCheckmark()
    {
        if (greenCheckmark)
        {
            greenCheckmark.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Both helpers swap the button sprite together with its interactable state; buildButton must
    /// be assigned before either is called.
    /// </summary>
    private void MakeBuildButtonInteractable()
    {
        buildButton.interactable = true;
        buildButton.GetComponent<Image>().sprite = buildButtonSprite;
    }

    public void MakeBuildButtonNotInteractable()
    {
        buildButton.interactable = false;
        buildButton.GetComponent<Image>().sprite = buttonDisabledSprite;
    }
}
