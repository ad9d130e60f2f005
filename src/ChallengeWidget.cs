/*
 * Shows the current coaster challenge from ChallengeManager's state: the challenge's targets, the
 * verified flag, the measured coaster values and the rewards. The widget also works inside the
 * coaster editor when a coaster building view is wired. Refresh reads all of it and sets the
 * visibility, text and color of every wired element, and Update redraws only the countdown every
 * five seconds. OnEnable subscribes to the manager's OnTrigger event and OnDisable unsubscribes,
 * so only enabled widgets rebuild on UpdateChallengeCommand. Button handlers toggle the goal list,
 * delegate to the manager or the shop, or run coroutines that spread the build-menu or camera
 * steps over several frames.
 */
using System;
using System.Text;
using UnityEngine;
using Resources = UnityEngine.Resources;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Copper;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;

using Evrivik;
using Evrivik.RCTM;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;

/// <summary>
/// HUD widget for the current timed coaster challenge. Refresh rebuilds the whole view from
/// ChallengeManager state. Update only re-renders the countdown, and OnTrigger reruns Refresh when
/// the manager asks for it. Most serialized references are checked before use, so one prefab can
/// leave out any part it doesn't need (popup, building-view overlay and so on).
/// </summary>
public class ChallengeWidget : MonoBehaviour
{
	/// <summary>
	/// Optional; when set, the widget runs in editor mode. Start clears the manager's verified
	/// flag, Refresh reads the coaster brick from this view's entity, isActive depends on coaster
	/// type and state, and OpenCloseDetail can toggle the goal list. When unset, any current
	/// challenge is shown with details expanded.
	/// </summary>
	[SerializeField]
	private Evrivik.RCTM.Views.CoasterBuildingView coasterBuildingView;

	/// <summary>
	/// Optional results panel that takes turns with the goal list: OpenCloseDetail closes its
	/// more-info part and shows results only while details are collapsed, and only when the panel
	/// is active and the coaster is verified.
	/// </summary>
	[SerializeField]
	private CoasterEditEINResultsView coasterEditEINResultsView;

	/// <summary>
	/// Root of the challenge card; Refresh shows it exactly when isActive is true.
	/// </summary>
	[SerializeField]
	private GameObject panel;

	/// <summary>
	/// Shown in place of the card when the widget is inactive and ChallengeManager.IsLocked() is
	/// true, so it never appears beside an active card.
	/// </summary>
	[SerializeField]
	private GameObject lockedPanel;

	/// <summary>
	/// Localized challenge name; hidden when the table's locId is null or empty, and recolored with
	/// the completion state.
	/// </summary>
	[SerializeField]
	private Text title;

	/// <summary>
	/// Only recolored with the completion state; its text is never set in this class.
	/// </summary>
	[SerializeField]
	private Text description;

	/// <summary>
	/// Sprite loaded from Resources by the table's imageId, falling back to defaultSprite.
	/// </summary>
	[SerializeField]
	private Image icon;

	/// <summary>
	/// Only recolored with the completion state; its text is not set here.
	/// </summary>
	[SerializeField]
	private Text endsIn;

	/// <summary>
	/// Countdown text written by both Refresh and Update; it may carry a ColorSwapper component
	/// that is switched on as a warning when few hours remain.
	/// </summary>
	[SerializeField]
	private Text remaining;

	/// <summary>
	/// Visible only while the challenge state is New.
	/// </summary>
	[SerializeField]
	private GameObject newBadge;

	/// <summary>
	/// Container of all goal rows; its visibility follows detailed. When it is wired, every row
	/// reference below is used without a null check, so a prefab with goals must wire all of them.
	/// </summary>
	[SerializeField]
	private GameObject goals;

	/// <summary>
	/// Each goal row is five references: the row object, a label, a value text and an invalid/valid
	/// icon pair. The row is hidden when the challenge sets no target for it. The icons'
	/// GameObjects pick which icon applies, while Image.enabled keeps both invisible until the
	/// manager marks the coaster verified. This row covers the challenge's coasterType, checked by
	/// IsCoasterTypeValid.
	/// </summary>
	[SerializeField]
	private GameObject typeGoal;

	[SerializeField]
	private Text typeLabel;

	[SerializeField]
	private Text typeValue;

	[SerializeField]
	private Image typeInvalid;

	[SerializeField]
	private Image typeValid;

	/// <summary>
	/// Row for minInversionCount/maxInversionCount, checked by IsMinInversionCountValid and
	/// IsMaxInversionCountValid and prefixed with currentInversionCount once verified.
	/// </summary>
	[SerializeField]
	private GameObject inversionCountGoal;

	[SerializeField]
	private Text inversionCountLabel;

	[SerializeField]
	private Text inversionCountValue;

	[SerializeField]
	private Image inversionCountInvalid;

	[SerializeField]
	private Image inversionCountValid;

	/// <summary>
	/// Row for minDropCount/maxDropCount, prefixed with currentDropCount once verified.
	/// </summary>
	[SerializeField]
	private GameObject dropCountGoal;

	[SerializeField]
	private Text dropCountLabel;

	[SerializeField]
	private Text dropCountValue;

	[SerializeField]
	private Image dropCountInvalid;

	[SerializeField]
	private Image dropCountValid;

	/// <summary>
	/// Row for the float air-time bounds; the measured currentAirTimeCount is rounded to an int
	/// before display.
	/// </summary>
	[SerializeField]
	private GameObject airTimeCountGoal;

	[SerializeField]
	private Text airTimeCountLabel;

	[SerializeField]
	private Text airTimeCountValue;

	[SerializeField]
	private Image airTimeCountInvalid;

	[SerializeField]
	private Image airTimeCountValid;

	/// <summary>
	/// Row for peak-speed targets; with a range it shows both the measured minimum and maximum
	/// speed, not a single value.
	/// </summary>
	[SerializeField]
	private GameObject speedGoal;

	[SerializeField]
	private Text speedLabel;

	[SerializeField]
	private Text speedValue;

	[SerializeField]
	private Image speedInvalid;

	[SerializeField]
	private Image speedValid;

	/// <summary>
	/// Row for average-speed targets, prefixed with the single measured currentAverageSpeed.
	/// </summary>
	[SerializeField]
	private GameObject averageSpeedGoal;

	[SerializeField]
	private Text averageSpeedLabel;

	[SerializeField]
	private Text averageSpeedValue;

	[SerializeField]
	private Image averageSpeedInvalid;

	[SerializeField]
	private Image averageSpeedValid;

	/// <summary>
	/// Row for height targets; like speed, a range shows both measured extremes.
	/// </summary>
	[SerializeField]
	private GameObject heightGoal;

	[SerializeField]
	private Text heightLabel;

	[SerializeField]
	private Text heightValue;

	[SerializeField]
	private Image heightInvalid;

	[SerializeField]
	private Image heightValid;

	/// <summary>
	/// Row for average-height targets with one measured average.
	/// </summary>
	[SerializeField]
	private GameObject averageHeightGoal;

	[SerializeField]
	private Text averageHeightLabel;

	[SerializeField]
	private Text averageHeightValue;

	[SerializeField]
	private Image averageHeightInvalid;

	[SerializeField]
	private Image averageHeightValid;

	/// <summary>
	/// Row for banking targets in degrees; a range shows measured min and max banking.
	/// </summary>
	[SerializeField]
	private GameObject bankGoal;

	[SerializeField]
	private Text bankLabel;

	[SerializeField]
	private Text bankValue;

	[SerializeField]
	private Image bankInvalid;

	[SerializeField]
	private Image bankValid;

	/// <summary>
	/// Row for average-banking targets with one measured average.
	/// </summary>
	[SerializeField]
	private GameObject averageBankGoal;

	[SerializeField]
	private Text averageBankLabel;

	[SerializeField]
	private Text averageBankValue;

	[SerializeField]
	private Image averageBankInvalid;

	[SerializeField]
	private Image averageBankValid;

	/// <summary>
	/// Row for length targets, shown with the units label.
	/// </summary>
	[SerializeField]
	private GameObject lengthGoal;

	[SerializeField]
	private Text lengthLabel;

	[SerializeField]
	private Text lengthValue;

	[SerializeField]
	private Image lengthInvalid;

	[SerializeField]
	private Image lengthValid;

	/// <summary>
	/// Row for duration targets, shown with the localized seconds label.
	/// </summary>
	[SerializeField]
	private GameObject durationGoal;

	[SerializeField]
	private Text durationLabel;

	[SerializeField]
	private Text durationValue;

	[SerializeField]
	private Image durationInvalid;

	[SerializeField]
	private Image durationValid;

	/// <summary>
	/// Row for minE/maxE, labelled with the Excitement keys and compared with currentE.
	/// </summary>
	[SerializeField]
	private GameObject eGoal;

	[SerializeField]
	private Text eLabel;

	[SerializeField]
	private Text eValue;

	[SerializeField]
	private Image eInvalid;

	[SerializeField]
	private Image eValid;

	/// <summary>
	/// Row for minI/maxI, labelled with the Intensity keys and compared with currentI.
	/// </summary>
	[SerializeField]
	private GameObject iGoal;

	[SerializeField]
	private Text iLabel;

	[SerializeField]
	private Text iValue;

	[SerializeField]
	private Image iInvalid;

	[SerializeField]
	private Image iValid;

	/// <summary>
	/// Row for minN/maxN, labelled with the Nausea keys and compared with currentN.
	/// </summary>
	[SerializeField]
	private GameObject nGoal;

	[SerializeField]
	private Text nLabel;

	[SerializeField]
	private Text nValue;

	[SerializeField]
	private Image nInvalid;

	[SerializeField]
	private Image nValid;

	/// <summary>
	/// Row for minInsertCount/maxInsertCount, compared with currentInsertCount.
	/// </summary>
	[SerializeField]
	private GameObject insertCountGoal;

	[SerializeField]
	private Text insertCountLabel;

	[SerializeField]
	private Text insertCountValue;

	[SerializeField]
	private Image insertCountInvalid;

	[SerializeField]
	private Image insertCountValid;

	/// <summary>
	/// Row for the boolean stationModifier requirement; its target is always shown as 1.
	/// </summary>
	[SerializeField]
	private GameObject stationModifierGoal;

	[SerializeField]
	private Text stationModifierLabel;

	[SerializeField]
	private Text stationModifierValue;

	[SerializeField]
	private Image stationModifierInvalid;

	[SerializeField]
	private Image stationModifierValid;

	/// <summary>
	/// Row for the boolean trainModifier requirement, laid out like the station row.
	/// </summary>
	[SerializeField]
	private GameObject trainModifierGoal;

	[SerializeField]
	private Text trainModifierLabel;

	[SerializeField]
	private Text trainModifierValue;

	[SerializeField]
	private Image trainModifierInvalid;

	[SerializeField]
	private Image trainModifierValid;

	/// <summary>
	/// Parallel arrays with one slot per required special card. Refresh indexes all five with the
	/// same i up to ChallengeTable.REQUIRED_SPECIAL_COUNT, so each must be at least that long.
	/// </summary>
	[SerializeField]
	private GameObject[] requiredGoal;

	[SerializeField]
	private Text[] requiredLabel;

	[SerializeField]
	private Text[] requiredValue;

	[SerializeField]
	private Image[] requiredInvalid;

	[SerializeField]
	private Image[] requiredValid;

	/// <summary>
	/// Background for the Resolved state. When wired, title, description, endsIn and remaining turn
	/// LIGHT on it and DARK otherwise.
	/// </summary>
	[SerializeField]
	private GameObject completePanelBack;

	/// <summary>
	/// Reward-area background for the Resolved state. When wired, the reward texts turn DARK on it
	/// and LIGHT otherwise, the reverse of the header texts.
	/// </summary>
	[SerializeField]
	private GameObject completeBack;

	/// <summary>
	/// Each reward icon is toggled together with its text, but only the text is null-checked, so
	/// wiring a reward text requires wiring its icon.
	/// </summary>
	[SerializeField]
	private Image xpIcon;

	[SerializeField]
	private Text xpText;

	[SerializeField]
	private Image packIcon;

	/// <summary>
	/// Shows 1 whenever the table names any card pack; the pack id itself is not displayed.
	/// </summary>
	[SerializeField]
	private Text packText;

	[SerializeField]
	private Image coinIcon;

	[SerializeField]
	private Text coinText;

	[SerializeField]
	private Image ticketIcon;

	[SerializeField]
	private Text ticketText;

	/// <summary>
	/// Backdrop behind the expanded area. It is hidden at the start of each Refresh and shown again
	/// at the end only if goals or footerOutside is active, so an inactive widget leaves it hidden.
	/// </summary>
	[SerializeField]
	private Image detailBG;

	/// <summary>
	/// Footer for the collapsed layout, shown when the coaster is verified and details are
	/// collapsed.
	/// </summary>
	[SerializeField]
	private GameObject footerOutside;

	/// <summary>
	/// Claim button for the collapsed layout; it is visible under the same rule as footerOutside
	/// and clickable only in the Resolved state.
	/// </summary>
	[SerializeField]
	private Button claimOutside;

	/// <summary>
	/// Claim button inside the expanded goal list, visible when verified and detailed.
	/// </summary>
	[SerializeField]
	private Button claimInside;

	/// <summary>
	/// Filled with the level from GetLevelMin on every Refresh, whether or not the locked panel is
	/// showing.
	/// </summary>
	[SerializeField]
	private Text lvlRequired;

	/// <summary>
	/// Fallback icon when no sprite is found for the table's imageId; if this is also unset, the
	/// icon is hidden.
	/// </summary>
	public Sprite defaultSprite;

	/// <summary>
	/// Card for the coaster card-pack offer. It is shown only when the shop has a pack with id
	/// CardPack_Coasters and is refreshed after that pack is assigned.
	/// </summary>
	[SerializeField]
	private ShopButton shopCard;

	/// <summary>
	/// Hidden on every Refresh, whether or not the pack exists.
	/// </summary>
	[SerializeField]
	private GameObject shopCardSticker;

	[SerializeField]
	private Text shopCardStickerLabel;

	/// <summary>
	/// Shown together with the incomplete label when the challenge's coaster data reports
	/// IsCoasterIncompleted.
	/// </summary>
	[SerializeField]
	private Button seeCollection;

	[SerializeField]
	private Text incomplete;

	/// <summary>
	/// Offered only when the widget is active, the coaster data is not incomplete and no coaster
	/// brick was found.
	/// </summary>
	[SerializeField]
	private Button buildOne;

	/// <summary>
	/// Shown when a coaster exists and the state is New, InProgress, or Resolved but not yet
	/// verified, so it never shows together with claimIt.
	/// </summary>
	[SerializeField]
	private Button seeCoaster;

	/// <summary>
	/// Shown when a coaster exists, the state is Resolved and the coaster is verified.
	/// </summary>
	[SerializeField]
	private Button claimIt;

	/// <summary>
	/// Shown with rewardClaimedBack for a Claimed challenge that has a coaster. With a building
	/// view wired, the Claimed state makes isActive false, so these appear only in a widget without
	/// one.
	/// </summary>
	[SerializeField]
	private GameObject rewardClaimed;

	[SerializeField]
	private Image rewardClaimedBack;

	/// <summary>
	/// When false, disabling the widget calls ChallengeManager.SetInProgress.
	/// </summary>
	public bool isPopup;

	/// <summary>
	/// Result of the last Refresh; Update skips the countdown while it is false.
	/// </summary>
	private bool isActive;

	/// <summary>
	/// Whether the goal list is expanded. Refresh forces it true when no building view is wired;
	/// otherwise only OpenCloseDetail flips it, starting from false.
	/// </summary>
	private bool detailed;

	/// <summary>
	/// Set after Start's first Refresh. Unity calls OnEnable before Start, so this flag limits
	/// OnEnable's refresh to later re-enables.
	/// </summary>
	private bool started;

	/// <summary>
	/// Countdown color captured while its ColorSwapper is off, and restored when the swapper is
	/// switched off again.
	/// </summary>
	private Color remainingColor;

	/// <summary>
	/// Time.time at which Update next redraws the countdown; 0 makes the next frame redraw.
	/// </summary>
	private float nextTime;

	/// <summary>
	/// Generic title key used when the challenge's own locId has no translation.
	/// </summary>
	private static readonly string TITLE = "view__coaster_challenge__name";

	/// <summary>
	/// Countdown format keys, each taking two arguments: whole days and hours for DH, whole hours
	/// and minutes for HM.
	/// </summary>
	private static readonly string DH = "challenge_dh";

	private static readonly string HM = "challenge_hm";

	/// <summary>
	/// Text colors swapped between the header and reward areas depending on whether the challenge
	/// is Resolved.
	/// </summary>
	private static readonly Color LIGHT = new Color(0.93f, 0.95f, 0.95f, 1f);

	private static readonly Color DARK = new Color(0.05f, 0.3f, 0.39f, 1f);

	/// <summary>
	/// Fragments for value texts: PLUS prefixes XP, ONE is the target shown for modifiers and
	/// packs, RANGE joins min and max, SPACE precedes a unit, and SLASH separates the measured
	/// value from the target.
	/// </summary>
	private static readonly string PLUS = "+";

	private static readonly string ONE = "1";

	private static readonly string RANGE = " - ";

	private static readonly string SPACE = " ";

	private static readonly string SLASH = "/";

	/// <summary>
	/// Unit keys appended after speed, after height and length, and after banking targets.
	/// </summary>
	private static readonly string coaster_editor_view__km_speed_label = "coaster_editor_view__km_speed_label";

	private static readonly string coaster_editor_view__units_label = "coaster_editor_view__units_label";

	private static readonly string coaster_editor_view__degrees_label = "coaster_editor_view__degrees_label";

	private static readonly string generic__second = "generic__second";

	/// <summary>
	/// Format key that takes the minimum level for lvlRequired.
	/// </summary>
	private static readonly string requires_level_x = "view__coaster_challenge__come_back";

	/// <summary>
	/// Shop pack id looked up for shopCard.
	/// </summary>
	private static readonly string CardPack_Coasters = "CardPack_Coasters";

	/// <summary>
	/// Filter name applied to the park entity selection view in OpenBuildMenu.
	/// </summary>
	private static readonly string Coaster = "Coaster";

	/// <summary>
	/// Label keys for the goal rows. Each bounded measure has three keys: the plain one is used
	/// when both bounds are set, the Min one when only the minimum is, and the Max one when only
	/// the maximum is.
	/// </summary>
	private static readonly string CoasterType = "view__stats__name__coaster_result__coaster_type";

	private static readonly string InversionCount = "view__stats__name__coaster_result__inversion_count";

	private static readonly string MinInversionCount = "view__stats__name__coaster_result__min_inversion_count";

	private static readonly string MaxInversionCount = "view__stats__name__coaster_result__max_inversion_count";

	private static readonly string DropCount = "view__stats__name__coaster_result__drop_count";

	private static readonly string MinDropCount = "view__stats__name__coaster_result__min_drop_count";

	private static readonly string MaxDropCount = "view__stats__name__coaster_result__max_drop_count";

	private static readonly string AirTimeCount = "view__stats__name__coaster_result__air_time_count";

	private static readonly string MinAirTimeCount = "view__stats__name__coaster_result__min_air_time_count";

	private static readonly string MaxAirTimeCount = "view__stats__name__coaster_result__max_air_time_count";

	private static readonly string Speed = "view__stats__name__coaster_result__speed";

	private static readonly string MinSpeed = "view__stats__name__coaster_result__min_speed";

	private static readonly string MaxSpeed = "view__stats__name__coaster_result__max_speed";

	private static readonly string AverageSpeed = "view__stats__name__coaster_result__average_speed";

	private static readonly string MinAverageSpeed = "view__stats__name__coaster_result__min_average_speed";

	private static readonly string MaxAverageSpeed = "view__stats__name__coaster_result__max_average_speed";

	private static readonly string Height = "view__stats__name__coaster_result__height";

	private static readonly string MinHeight = "view__stats__name__coaster_result__min_height";

	private static readonly string MaxHeight = "view__stats__name__coaster_result__max_height";

	private static readonly string AverageHeight = "view__stats__name__coaster_result__average_height";

	private static readonly string MinAverageHeight = "view__stats__name__coaster_result__min_average_height";

	private static readonly string MaxAverageHeight = "view__stats__name__coaster_result__max_average_height";

	private static readonly string Banking = "view__stats__name__coaster_result__banking";

	private static readonly string MinBanking = "view__stats__name__coaster_result__min_banking";

	private static readonly string MaxBanking = "view__stats__name__coaster_result__max_banking";

	private static readonly string AverageBanking = "view__stats__name__coaster_result__average_banking";

	private static readonly string MinAverageBanking = "view__stats__name__coaster_result__min_average_banking";

	private static readonly string MaxAverageBanking = "view__stats__name__coaster_result__max_average_banking";

	private static readonly string Length = "view__stats__name__coaster_result__length";

	private static readonly string MinLength = "view__stats__name__coaster_result__min_length";

	private static readonly string MaxLength = "view__stats__name__coaster_result__max_length";

	private static readonly string Duration = "view__stats__name__coaster_result__duration";

	private static readonly string MinDuration = "view__stats__name__coaster_result__min_duration";

	private static readonly string MaxDuration = "view__stats__name__coaster_result__max_duration";

	private static readonly string Excitement = "view__stats__name__coaster_result__excitement";

	private static readonly string MinExcitement = "view__stats__name__coaster_result__min_excitement";

	private static readonly string MaxExcitement = "view__stats__name__coaster_result__max_excitement";

	private static readonly string Intensity = "view__stats__name__coaster_result__intensity";

	private static readonly string MinIntensity = "view__stats__name__coaster_result__min_intensity";

	private static readonly string MaxIntensity = "view__stats__name__coaster_result__max_intensity";

	private static readonly string Nausea = "view__stats__name__coaster_result__nausea";

	private static readonly string MinNausea = "view__stats__name__coaster_result__min_nausea";

	private static readonly string MaxNausea = "view__stats__name__coaster_result__max_nausea";

	private static readonly string InsertCount = "view__stats__name__coaster_result__insert_count";

	private static readonly string MinInsertCount = "view__stats__name__coaster_result__min_insert_count";

	private static readonly string MaxInsertCount = "view__stats__name__coaster_result__max_insert_count";

	/// <summary>
	/// Single label keys for the two boolean modifier rows, which have no min or max variants.
	/// </summary>
	private static readonly string StationModifier = "view__stats__name__coaster_result__station_modifier";

	private static readonly string TrainModifier = "view__stats__name__coaster_result__train_modifier";

	private void Start()
	{
		if (coasterBuildingView)
		{
			// In the editor a newly started widget begins unverified, so the manager's flag is
			// cleared before the first Refresh reads it.
			ChallengeManager.Instance.isVerified = false;
		}
		Refresh();
		started = true;
	}

	/// <summary>
	/// Handler for ChallengeManager.OnTrigger, attached in OnEnable and removed in OnDisable.
	/// </summary>
	public void OnTrigger(object sender, ChallengeManager.CustomEventArgs args)
	{
		// Only UpdateChallengeCommand is acted on; any other command is ignored.
		switch (args.command)
		{
		case ChallengeManager.ChallengeViewCommand.UpdateChallengeCommand:
			Refresh();
			break;
		}
	}

	/// <summary>
	/// Rebuilds the card from ChallengeManager in two phases. The first sets parts that can show
	/// while inactive: panel, locked panel, level text, action buttons and shop card. Then, only
	/// when active, it fills the title, icon, countdown, goal rows, rewards, completion colors and
	/// claim controls. It runs from Start, OnTrigger and OnEnable.
	/// </summary>
	private void Refresh()
	{
		// A null challenge leaves isActive false, so the method returns before touching any
		// challenge field.
		ChallengeTable currentChallenge = ChallengeManager.Instance.GetCurrentChallenge();
		CoasterBrick coasterBrick = null;
		// Prefers the coaster being edited in the building view. It falls back to the manager's
		// challenge coaster when there is no view, entity, construction or brick.
		if (coasterBuildingView && coasterBuildingView.entity != null && coasterBuildingView.entity.construction != null)
		{
			coasterBrick = coasterBuildingView.entity.construction.GetBrick<CoasterBrick>();
		}
		if (coasterBrick == null)
		{
			coasterBrick = ChallengeManager.Instance.GetCoaster();
		}
		// Stays None when there is no challenge.
		CoasterTypeEnum coasterTypeEnum = CoasterTypeEnum.None;
		// Reset on each call. With no current challenge only the locked panel, level text and shop
		// card can show.
		isActive = false;
		if (currentChallenge != null)
		{
			coasterTypeEnum = currentChallenge.coasterType;
			// Without a building view, any current challenge is shown with details expanded.
			if (!coasterBuildingView)
			{
				isActive = true;
				detailed = true;
			}
			else
			{
				// In the editor the card shows only when the coaster's type matches the challenge
				// type and the state is New, InProgress or Resolved. A challenge type of None
				// matches any coaster. For example, a challenge of one type with a brick of
				// another type gives false, and a Claimed state also hides the card.
				isActive = (coasterTypeEnum == CoasterTypeEnum.None || (coasterBrick != null && coasterBrick.baseCoasterData != null && coasterBrick.baseCoasterData.GetCoasterType() == coasterTypeEnum)) && (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New || ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.InProgress || ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved);
			}
		}
		if (panel)
		{
			panel.SetActive(isActive);
		}
		// Hidden here and reconsidered at the very end; the early return for inactive widgets
		// leaves it hidden.
		if (detailBG)
		{
			detailBG.gameObject.SetActive(false);
		}
		// The locked panel replaces the card, so it can only show while the widget is inactive.
		bool lockedActive = !isActive && ChallengeManager.Instance.IsLocked();
		if (lockedPanel)
		{
			lockedPanel.SetActive(lockedActive);
		}
		if (lvlRequired)
		{
			// Written unconditionally; whatever contains this text decides whether it is seen.
			lvlRequired.text = string.Format(Localization.Instance.GetLocalizedString(requires_level_x), ChallengeManager.Instance.GetLevelMin());
		}
		BaseCoasterData coasterData = ChallengeManager.Instance.GetCoasterData();
		// Incomplete coaster data swaps the build and see buttons for the collection button and
		// the incomplete label.
		bool footerVisible = isActive && coasterData != null && coasterData.IsCoasterIncompleted();
		if (seeCollection)
		{
			seeCollection.gameObject.SetActive(footerVisible);
		}
		if (incomplete)
		{
			incomplete.gameObject.SetActive(footerVisible);
		}
		if (buildOne)
		{
			// Build is offered only when no coaster exists and the collection route is not shown,
			// so buildOne and seeCollection never show together.
			buildOne.gameObject.SetActive(isActive && !footerVisible && coasterBrick == null);
		}
		if (seeCoaster)
		{
			// Before verification the player can jump to the coaster. After a verified Resolved
			// result, claimIt takes its place.
			seeCoaster.gameObject.SetActive(isActive && coasterBrick != null && (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New || ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.InProgress || (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved && !ChallengeManager.Instance.isVerified)));
		}
		if (claimIt)
		{
			claimIt.gameObject.SetActive(isActive && coasterBrick != null && ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved && ChallengeManager.Instance.isVerified);
		}
		// Requires isActive, so in editor mode (where Claimed makes the widget inactive) this
		// stays false.
		bool claimIsActive = isActive && coasterBrick != null && ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Claimed;
		if (rewardClaimed)
		{
			rewardClaimed.gameObject.SetActive(claimIsActive);
		}
		if (rewardClaimedBack)
		{
			rewardClaimedBack.gameObject.SetActive(claimIsActive);
		}
		if (shopCard)
		{
			// Looked up on every Refresh; a missing pack hides the card and its sticker.
			ShopPack shopPackOfId = Shop.GetShopPackOfId(CardPack_Coasters);
			if (shopPackOfId != null)
			{
				shopCard.gameObject.SetActive(value: true);
				shopCard.shopPack = shopPackOfId;
				// shopPack is assigned before the card's Refresh so it draws this pack.
				shopCard.Refresh();
				if (shopCardSticker)
				{
					shopCardSticker.gameObject.SetActive(value: false);
				}
			}
			else
			{
				shopCard.gameObject.SetActive(value: false);
				if (shopCardSticker)
				{
					shopCardSticker.gameObject.SetActive(value: false);
				}
			}
		}
		// Everything below reads currentChallenge, which isActive guarantees is non-null.
		if (!isActive)
		{
			return;
		}
		// Resolved counts as completed for colors and claim interactivity. The verified flag is
		// read once here so the whole rebuild uses one value.
		bool isCompleted = ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved;
		bool isVerified = ChallengeManager.Instance.isVerified;
		if (title)
		{
			string locId = currentChallenge.locId;
			if (locId != null && locId != string.Empty)
			{
				title.text = Localization.Instance.GetLocalizedString(locId);
				// If the lookup returns the key unchanged, the generic TITLE text is shown
				// instead. For example, a locId with no entry comes back as itself, which triggers
				// the fallback.
				if (title.text == locId)
				{
					title.text = Localization.Instance.GetLocalizedString(TITLE);
				}
				title.gameObject.SetActive(value: true);
			}
			else
			{
				title.gameObject.SetActive(value: false);
			}
		}
		if (icon)
		{
			// A null result means no sprite was found at the imageId path.
			Sprite sprite = Resources.Load<Sprite>(currentChallenge.imageId);
			if (sprite != null)
			{
				icon.sprite = sprite;
				icon.gameObject.SetActive(value: true);
			}
			else if (defaultSprite)
			{
				icon.sprite = defaultSprite;
				icon.gameObject.SetActive(value: true);
			}
			else
			{
				icon.gameObject.SetActive(value: false);
			}
		}
		if (remaining)
		{
			// GetDelta returns a nullable span; no value hides the countdown.
			TimeSpan? delta = ChallengeManager.Instance.GetDelta();
			if (delta.HasValue)
			{
				TimeSpan value = delta.Value;
				// The casts truncate, so a day or more left uses days and hours: 2 d 5 h 30 min
				// gives TotalDays 2.23, shown with (2, 5). Under a day uses whole hours and
				// minutes: 7 h 45 min gives (7, 45).
				if ((int)value.TotalDays > 0)
				{
					remaining.text = string.Format(Localization.Instance.GetLocalizedString(DH), (int)value.TotalDays, value.Hours);
				}
				else
				{
					remaining.text = string.Format(Localization.Instance.GetLocalizedString(HM), (int)value.TotalHours, value.Minutes);
				}
				ColorSwapper colorSwapper = remaining.GetComponent<ColorSwapper>();
				if (colorSwapper != null)
				{
					// The color is captured only while the swapper is off, so the saved value is
					// the text's own color, not one the swapper applied.
					if (!colorSwapper.enabled)
					{
						remainingColor = remaining.color;
					}
					// The warning turns on when fewer hours remain than
					// challengeParameters.redWarning. With a threshold of 24, for example, 10
					// hours left enables it and 30 hours disables it.
					colorSwapper.enabled = delta.Value.TotalHours < ChallengeManager.challengeParameters.redWarning;
					// Switching the swapper off restores the captured color. The completion
					// recolor later in Refresh then overwrites remaining.color whenever
					// completePanelBack is wired.
					if (!colorSwapper.enabled)
					{
						remaining.color = remainingColor;
					}
				}
				remaining.gameObject.SetActive(value: true);
			}
			else
			{
				remaining.gameObject.SetActive(value: false);
			}
		}
		if (newBadge)
		{
			newBadge.SetActive(ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New);
		}
		if (goals)
		{
			// Rows are filled even while goals is hidden, so expanding later only needs a
			// SetActive.
			goals.SetActive(detailed);
			// The type row is hidden when the challenge's coaster type is None.
			if (coasterTypeEnum != CoasterTypeEnum.None)
			{
				typeLabel.text = Localization.Instance.GetLocalizedString(CoasterType);
				typeValue.text = EnumToStringConverter.GetStringValueForCoasterType(coasterTypeEnum);
				// Unlike the bounded rows, the type row gets no measured prefix after
				// verification; only its icon reflects the check.
				if (ChallengeManager.Instance.IsCoasterTypeValid)
				{
					typeInvalid.gameObject.SetActive(value: false);
					typeValid.gameObject.SetActive(value: true);
				}
				else
				{
					typeInvalid.gameObject.SetActive(value: true);
					typeValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					typeInvalid.enabled = true;
					typeValid.enabled = true;
				}
				else
				{
					typeInvalid.enabled = false;
					typeValid.enabled = false;
				}
				typeGoal.SetActive(value: true);
			}
			else
			{
				typeGoal.SetActive(value: false);
			}
			// Every bounded row follows one pattern, and a bound of zero or less counts as unset.
			// With both bounds set, the range label shows "min - max"; with one set, its Min or
			// Max label shows that value; with none, the row is hidden. For example, min 2 and max
			// 5 give "2 - 5".
			int minInversionCount = currentChallenge.minInversionCount;
			int maxInversionCount = currentChallenge.maxInversionCount;
			if (minInversionCount > 0 || maxInversionCount > 0)
			{
				if (minInversionCount > 0 && maxInversionCount > 0)
				{
					inversionCountLabel.text = Localization.Instance.GetLocalizedString(InversionCount);
					inversionCountValue.text = new StringBuilder().Append(minInversionCount).Append(RANGE).Append(maxInversionCount).ToString();
				}
				else if (minInversionCount > 0)
				{
					inversionCountLabel.text = Localization.Instance.GetLocalizedString(MinInversionCount);
					inversionCountValue.text = minInversionCount.ToString();
				}
				else if (maxInversionCount > 0)
				{
					inversionCountLabel.text = Localization.Instance.GetLocalizedString(MaxInversionCount);
					inversionCountValue.text = maxInversionCount.ToString();
				}
				// After verification the measured value is prefixed: with 3 inversions measured,
				// "2 - 5" becomes "3/2 - 5".
				if (isVerified)
				{
					inversionCountValue.text = new StringBuilder().Append(ChallengeManager.Instance.currentInversionCount).Append(SLASH).Append(inversionCountValue.text).ToString();
				}
				// Both the min and max checks must pass for the valid icon. The manager decides
				// validity, so an icon is chosen even before verification, but it stays invisible
				// until then.
				if (ChallengeManager.Instance.IsMinInversionCountValid && ChallengeManager.Instance.IsMaxInversionCountValid)
				{
					inversionCountInvalid.gameObject.SetActive(value: false);
					inversionCountValid.gameObject.SetActive(value: true);
				}
				else
				{
					inversionCountInvalid.gameObject.SetActive(value: true);
					inversionCountValid.gameObject.SetActive(value: false);
				}
				// Image.enabled hides both icons before verification, while the chosen icon's
				// GameObject stays active.
				if (isVerified)
				{
					inversionCountInvalid.enabled = true;
					inversionCountValid.enabled = true;
				}
				else
				{
					inversionCountInvalid.enabled = false;
					inversionCountValid.enabled = false;
				}
				inversionCountGoal.SetActive(value: true);
			}
			else
			{
				inversionCountGoal.SetActive(value: false);
			}
			int minDropCount = currentChallenge.minDropCount;
			int maxDropCount = currentChallenge.maxDropCount;
			// Same layout as the inversion row, using the drop-count bounds and currentDropCount.
			if (minDropCount > 0 || maxDropCount > 0)
			{
				if (minDropCount > 0 && maxDropCount > 0)
				{
					dropCountLabel.text = Localization.Instance.GetLocalizedString(DropCount);
					dropCountValue.text = new StringBuilder().Append(minDropCount).Append(RANGE).Append(maxDropCount).ToString();
				}
				else if (minDropCount > 0)
				{
					dropCountLabel.text = Localization.Instance.GetLocalizedString(MinDropCount);
					dropCountValue.text = minDropCount.ToString();
				}
				else if (maxDropCount > 0)
				{
					dropCountLabel.text = Localization.Instance.GetLocalizedString(MaxDropCount);
					dropCountValue.text = maxDropCount.ToString();
				}
				if (isVerified)
				{
					dropCountValue.text = new StringBuilder().Append(ChallengeManager.Instance.currentDropCount).Append(SLASH).Append(dropCountValue.text).ToString();
				}
				if (ChallengeManager.Instance.IsMinDropCountValid && ChallengeManager.Instance.IsMaxDropCountValid)
				{
					dropCountInvalid.gameObject.SetActive(value: false);
					dropCountValid.gameObject.SetActive(value: true);
				}
				else
				{
					dropCountInvalid.gameObject.SetActive(value: true);
					dropCountValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					dropCountInvalid.enabled = true;
					dropCountValid.enabled = true;
				}
				else
				{
					dropCountInvalid.enabled = false;
					dropCountValid.enabled = false;
				}
				dropCountGoal.SetActive(value: true);
			}
			else
			{
				dropCountGoal.SetActive(value: false);
			}
			float minAirTimeCount = currentChallenge.minAirTimeCount;
			float maxAirTimeCount = currentChallenge.maxAirTimeCount;
			// Air-time bounds are floats added through StringBuilder.Append(float), which formats
			// with the current culture. The measured count is rounded with Mathf.RoundToInt before
			// the slash.
			if (minAirTimeCount > 0f || maxAirTimeCount > 0f)
			{
				if (minAirTimeCount > 0f && maxAirTimeCount > 0f)
				{
					airTimeCountLabel.text = Localization.Instance.GetLocalizedString(AirTimeCount);
					airTimeCountValue.text = new StringBuilder().Append(minAirTimeCount).Append(RANGE).Append(maxAirTimeCount).ToString();
				}
				else if (minAirTimeCount > 0f)
				{
					airTimeCountLabel.text = Localization.Instance.GetLocalizedString(MinAirTimeCount);
					airTimeCountValue.text = minAirTimeCount.ToString();
				}
				else if (maxAirTimeCount > 0f)
				{
					airTimeCountLabel.text = Localization.Instance.GetLocalizedString(MaxAirTimeCount);
					airTimeCountValue.text = maxAirTimeCount.ToString();
				}
				if (isVerified)
				{
					airTimeCountValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentAirTimeCount)).Append(SLASH).Append(airTimeCountValue.text).ToString();
				}
				if (ChallengeManager.Instance.IsMinAirTimeCountValid && ChallengeManager.Instance.IsMaxAirTimeCountValid)
				{
					airTimeCountInvalid.gameObject.SetActive(value: false);
					airTimeCountValid.gameObject.SetActive(value: true);
				}
				else
				{
					airTimeCountInvalid.gameObject.SetActive(value: true);
					airTimeCountValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					airTimeCountInvalid.enabled = true;
					airTimeCountValid.enabled = true;
				}
				else
				{
					airTimeCountInvalid.enabled = false;
					airTimeCountValid.enabled = false;
				}
				airTimeCountGoal.SetActive(value: true);
			}
			else
			{
				airTimeCountGoal.SetActive(value: false);
			}
			float minSpeed = currentChallenge.minSpeed;
			float maxSpeed = currentChallenge.maxSpeed;
			// Speed texts end with the localized speed unit, and each branch adds its own measured
			// prefix. With targets 40 and 90 and measured 38.6 and 92.2, a verified range reads
			// "39 - 92/40 - 90 " followed by the unit.
			if (minSpeed > 0f || maxSpeed > 0f)
			{
				if (minSpeed > 0f && maxSpeed > 0f)
				{
					speedLabel.text = Localization.Instance.GetLocalizedString(Speed);
					speedValue.text = new StringBuilder().Append(minSpeed).Append(RANGE).Append(maxSpeed).Append(SPACE)
						.Append(Localization.Instance.GetLocalizedString(coaster_editor_view__km_speed_label))
						.ToString();
					if (isVerified)
					{
						speedValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentMinSpeed)).Append(RANGE).Append(Mathf.RoundToInt(ChallengeManager.Instance.currentMaxSpeed))
							.Append(SLASH)
							.Append(speedValue.text)
							.ToString();
					}
				}
				else if (minSpeed > 0f)
				{
					speedLabel.text = Localization.Instance.GetLocalizedString(MinSpeed);
					speedValue.text = new StringBuilder().Append(minSpeed).Append(SPACE).Append(Localization.Instance.GetLocalizedString(coaster_editor_view__km_speed_label))
						.ToString();
					if (isVerified)
					{
						speedValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentMinSpeed)).Append(SLASH).Append(speedValue.text).ToString();
					}
				}
				else if (maxSpeed > 0f)
				{
					speedLabel.text = Localization.Instance.GetLocalizedString(MaxSpeed);
					speedValue.text = new StringBuilder().Append(maxSpeed).Append(SPACE).Append(Localization.Instance.GetLocalizedString(coaster_editor_view__km_speed_label))
						.ToString();
					if (isVerified)
					{
						speedValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentMaxSpeed)).Append(SLASH).Append(speedValue.text).ToString();
					}
				}
				if (ChallengeManager.Instance.IsMinSpeedValid && ChallengeManager.Instance.IsMaxSpeedValid)
				{
					speedInvalid.gameObject.SetActive(value: false);
					speedValid.gameObject.SetActive(value: true);
				}
				else
				{
					speedInvalid.gameObject.SetActive(value: true);
					speedValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					speedInvalid.enabled = true;
					speedValid.enabled = true;
				}
				else
				{
					speedInvalid.enabled = false;
					speedValid.enabled = false;
				}
				speedGoal.SetActive(value: true);
			}
			else
			{
				speedGoal.SetActive(value: false);
			}
			float minAverageSpeed = currentChallenge.minAverageSpeed;
			float maxAverageSpeed = currentChallenge.maxAverageSpeed;
			// Average-speed texts also carry the speed unit. One rounded average is prefixed after
			// the branch, whichever bounds are set.
			if (minAverageSpeed > 0f || maxAverageSpeed > 0f)
			{
				if (minAverageSpeed > 0f && maxAverageSpeed > 0f)
				{
					averageSpeedLabel.text = Localization.Instance.GetLocalizedString(AverageSpeed);
					averageSpeedValue.text = new StringBuilder().Append(minAverageSpeed).Append(RANGE).Append(maxAverageSpeed).Append(SPACE)
						.Append(Localization.Instance.GetLocalizedString(coaster_editor_view__km_speed_label))
						.ToString();
				}
				else if (minAverageSpeed > 0f)
				{
					averageSpeedLabel.text = Localization.Instance.GetLocalizedString(MinAverageSpeed);
					averageSpeedValue.text = new StringBuilder().Append(minAverageSpeed).Append(SPACE).Append(Localization.Instance.GetLocalizedString(coaster_editor_view__km_speed_label))
						.ToString();
				}
				else if (maxAverageSpeed > 0f)
				{
					averageSpeedLabel.text = Localization.Instance.GetLocalizedString(MaxAverageSpeed);
					averageSpeedValue.text = new StringBuilder().Append(maxAverageSpeed).Append(SPACE).Append(Localization.Instance.GetLocalizedString(coaster_editor_view__km_speed_label))
						.ToString();
				}
				if (isVerified)
				{
					averageSpeedValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentAverageSpeed)).Append(SLASH).Append(averageSpeedValue.text).ToString();
				}
				if (ChallengeManager.Instance.IsMinAverageSpeedValid && ChallengeManager.Instance.IsMaxAverageSpeedValid)
				{
					averageSpeedInvalid.gameObject.SetActive(value: false);
					averageSpeedValid.gameObject.SetActive(value: true);
				}
				else
				{
					averageSpeedInvalid.gameObject.SetActive(value: true);
					averageSpeedValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					averageSpeedInvalid.enabled = true;
					averageSpeedValid.enabled = true;
				}
				else
				{
					averageSpeedInvalid.enabled = false;
					averageSpeedValid.enabled = false;
				}
				averageSpeedGoal.SetActive(value: true);
			}
			else
			{
				averageSpeedGoal.SetActive(value: false);
			}
			float minHeight = currentChallenge.minHeight;
			float maxHeight = currentChallenge.maxHeight;
			// Same structure as speed, using the units label and the measured min and max height
			// in each branch.
			if (minHeight > 0f || maxHeight > 0f)
			{
				if (minHeight > 0f && maxHeight > 0f)
				{
					heightLabel.text = Localization.Instance.GetLocalizedString(Height);
					heightValue.text = new StringBuilder().Append(minHeight).Append(RANGE).Append(maxHeight).Append(SPACE)
						.Append(Localization.Instance.GetLocalizedString(coaster_editor_view__units_label))
						.ToString();
					if (isVerified)
					{
						heightValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentMinHeight)).Append(RANGE).Append(Mathf.RoundToInt(ChallengeManager.Instance.currentMaxHeight))
							.Append(SLASH)
							.Append(heightValue.text)
							.ToString();
					}
				}
				else if (minHeight > 0f)
				{
					heightLabel.text = Localization.Instance.GetLocalizedString(MinHeight);
					heightValue.text = new StringBuilder().Append(minHeight).Append(SPACE).Append(Localization.Instance.GetLocalizedString(coaster_editor_view__units_label))
						.ToString();
					if (isVerified)
					{
						heightValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentMinHeight)).Append(SLASH).Append(heightValue.text).ToString();
					}
				}
				else if (maxHeight > 0f)
				{
					heightLabel.text = Localization.Instance.GetLocalizedString(MaxHeight);
					heightValue.text = new StringBuilder().Append(maxHeight).Append(SPACE).Append(Localization.Instance.GetLocalizedString(coaster_editor_view__units_label))
						.ToString();
					if (isVerified)
					{
						heightValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentMaxHeight)).Append(SLASH).Append(heightValue.text).ToString();
					}
				}
				if (ChallengeManager.Instance.IsMinHeightValid && ChallengeManager.Instance.IsMaxHeightValid)
				{
					heightInvalid.gameObject.SetActive(value: false);
					heightValid.gameObject.SetActive(value: true);
				}
				else
				{
					heightInvalid.gameObject.SetActive(value: true);
					heightValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					heightInvalid.enabled = true;
					heightValid.enabled = true;
				}
				else
				{
					heightInvalid.enabled = false;
					heightValid.enabled = false;
				}
				heightGoal.SetActive(value: true);
			}
			else
			{
				heightGoal.SetActive(value: false);
			}
			float minAverageHeight = currentChallenge.minAverageHeight;
			float maxAverageHeight = currentChallenge.maxAverageHeight;
			// Average height uses the units label and one rounded average prefixed after the
			// branch.
			if (minAverageHeight > 0f || maxAverageHeight > 0f)
			{
				if (minAverageHeight > 0f && maxAverageHeight > 0f)
				{
					averageHeightLabel.text = Localization.Instance.GetLocalizedString(AverageHeight);
					averageHeightValue.text = new StringBuilder().Append(minAverageHeight).Append(RANGE).Append(maxAverageHeight).Append(SPACE)
						.Append(Localization.Instance.GetLocalizedString(coaster_editor_view__units_label))
						.ToString();
				}
				else if (minAverageHeight > 0f)
				{
					averageHeightLabel.text = Localization.Instance.GetLocalizedString(MinAverageHeight);
					averageHeightValue.text = new StringBuilder().Append(minAverageHeight).Append(SPACE).Append(Localization.Instance.GetLocalizedString(coaster_editor_view__units_label))
						.ToString();
				}
				else if (maxAverageHeight > 0f)
				{
					averageHeightLabel.text = Localization.Instance.GetLocalizedString(MaxAverageHeight);
					averageHeightValue.text = new StringBuilder().Append(maxAverageHeight).Append(SPACE).Append(Localization.Instance.GetLocalizedString(coaster_editor_view__units_label))
						.ToString();
				}
				if (isVerified)
				{
					averageHeightValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentAverageHeight)).Append(SLASH).Append(averageHeightValue.text).ToString();
				}
				if (ChallengeManager.Instance.IsMinAverageHeightValid && ChallengeManager.Instance.IsMaxAverageHeightValid)
				{
					averageHeightInvalid.gameObject.SetActive(value: false);
					averageHeightValid.gameObject.SetActive(value: true);
				}
				else
				{
					averageHeightInvalid.gameObject.SetActive(value: true);
					averageHeightValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					averageHeightInvalid.enabled = true;
					averageHeightValid.enabled = true;
				}
				else
				{
					averageHeightInvalid.enabled = false;
					averageHeightValid.enabled = false;
				}
				averageHeightGoal.SetActive(value: true);
			}
			else
			{
				averageHeightGoal.SetActive(value: false);
			}
			float minBank = currentChallenge.minBank;
			float maxBank = currentChallenge.maxBank;
			// Banking uses the degrees label; like speed, each branch prefixes its own measured
			// extremes.
			if (minBank > 0f || maxBank > 0f)
			{
				if (minBank > 0f && maxBank > 0f)
				{
					bankLabel.text = Localization.Instance.GetLocalizedString(Banking);
					bankValue.text = new StringBuilder().Append(minBank).Append(RANGE).Append(maxBank).Append(SPACE)
						.Append(Localization.Instance.GetLocalizedString(coaster_editor_view__degrees_label))
						.ToString();
					if (isVerified)
					{
						bankValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentMinBank)).Append(RANGE).Append(Mathf.RoundToInt(ChallengeManager.Instance.currentMaxBank))
							.Append(SLASH)
							.Append(bankValue.text)
							.ToString();
					}
				}
				else if (minBank > 0f)
				{
					bankLabel.text = Localization.Instance.GetLocalizedString(MinBanking);
					bankValue.text = new StringBuilder().Append(minBank).Append(SPACE).Append(Localization.Instance.GetLocalizedString(coaster_editor_view__degrees_label))
						.ToString();
					if (isVerified)
					{
						bankValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentMinBank)).Append(SLASH).Append(bankValue.text).ToString();
					}
				}
				else if (maxBank > 0f)
				{
					bankLabel.text = Localization.Instance.GetLocalizedString(MaxBanking);
					bankValue.text = new StringBuilder().Append(maxBank).Append(SPACE).Append(Localization.Instance.GetLocalizedString(coaster_editor_view__degrees_label))
						.ToString();
					if (isVerified)
					{
						bankValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentMaxBank)).Append(SLASH).Append(bankValue.text).ToString();
					}
				}
				if (ChallengeManager.Instance.IsMinBankValid && ChallengeManager.Instance.IsMaxBankValid)
				{
					bankInvalid.gameObject.SetActive(value: false);
					bankValid.gameObject.SetActive(value: true);
				}
				else
				{
					bankInvalid.gameObject.SetActive(value: true);
					bankValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					bankInvalid.enabled = true;
					bankValid.enabled = true;
				}
				else
				{
					bankInvalid.enabled = false;
					bankValid.enabled = false;
				}
				bankGoal.SetActive(value: true);
			}
			else
			{
				bankGoal.SetActive(value: false);
			}
			float minAverageBank = currentChallenge.minAverageBank;
			float maxAverageBank = currentChallenge.maxAverageBank;
			// Average banking uses the degrees label and one rounded average prefixed after the
			// branch.
			if (minAverageBank > 0f || maxAverageBank > 0f)
			{
				if (minAverageBank > 0f && maxAverageBank > 0f)
				{
					averageBankLabel.text = Localization.Instance.GetLocalizedString(AverageBanking);
					averageBankValue.text = new StringBuilder().Append(minAverageBank).Append(RANGE).Append(maxAverageBank).Append(SPACE)
						.Append(Localization.Instance.GetLocalizedString(coaster_editor_view__degrees_label))
						.ToString();
				}
				else if (minAverageBank > 0f)
				{
					averageBankLabel.text = Localization.Instance.GetLocalizedString(MinAverageBanking);
					averageBankValue.text = new StringBuilder().Append(minAverageBank).Append(SPACE).Append(Localization.Instance.GetLocalizedString(coaster_editor_view__degrees_label))
						.ToString();
				}
				else if (maxAverageBank > 0f)
				{
					averageBankLabel.text = Localization.Instance.GetLocalizedString(MaxAverageBanking);
					averageBankValue.text = new StringBuilder().Append(maxAverageBank).Append(SPACE).Append(Localization.Instance.GetLocalizedString(coaster_editor_view__degrees_label))
						.ToString();
				}
				if (isVerified)
				{
					averageBankValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentAverageBank)).Append(SLASH).Append(averageBankValue.text).ToString();
				}
				if (ChallengeManager.Instance.IsMinAverageBankValid && ChallengeManager.Instance.IsMaxAverageBankValid)
				{
					averageBankInvalid.gameObject.SetActive(value: false);
					averageBankValid.gameObject.SetActive(value: true);
				}
				else
				{
					averageBankInvalid.gameObject.SetActive(value: true);
					averageBankValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					averageBankInvalid.enabled = true;
					averageBankValid.enabled = true;
				}
				else
				{
					averageBankInvalid.enabled = false;
					averageBankValid.enabled = false;
				}
				averageBankGoal.SetActive(value: true);
			}
			else
			{
				averageBankGoal.SetActive(value: false);
			}
			float minLength = currentChallenge.minLength;
			float maxLength = currentChallenge.maxLength;
			// Length uses the units label and one rounded measured length.
			if (minLength > 0f || maxLength > 0f)
			{
				if (minLength > 0f && maxLength > 0f)
				{
					lengthLabel.text = Localization.Instance.GetLocalizedString(Length);
					lengthValue.text = new StringBuilder().Append(minLength).Append(RANGE).Append(maxLength).Append(SPACE)
						.Append(Localization.Instance.GetLocalizedString(coaster_editor_view__units_label))
						.ToString();
				}
				else if (minLength > 0f)
				{
					lengthLabel.text = Localization.Instance.GetLocalizedString(MinLength);
					lengthValue.text = new StringBuilder().Append(minLength).Append(SPACE).Append(Localization.Instance.GetLocalizedString(coaster_editor_view__units_label))
						.ToString();
				}
				else if (maxLength > 0f)
				{
					lengthLabel.text = Localization.Instance.GetLocalizedString(MaxLength);
					lengthValue.text = new StringBuilder().Append(maxLength).Append(SPACE).Append(Localization.Instance.GetLocalizedString(coaster_editor_view__units_label))
						.ToString();
				}
				if (isVerified)
				{
					lengthValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentLength)).Append(SLASH).Append(lengthValue.text).ToString();
				}
				if (ChallengeManager.Instance.IsMinLengthValid && ChallengeManager.Instance.IsMaxLengthValid)
				{
					lengthInvalid.gameObject.SetActive(value: false);
					lengthValid.gameObject.SetActive(value: true);
				}
				else
				{
					lengthInvalid.gameObject.SetActive(value: true);
					lengthValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					lengthInvalid.enabled = true;
					lengthValid.enabled = true;
				}
				else
				{
					lengthInvalid.enabled = false;
					lengthValid.enabled = false;
				}
				lengthGoal.SetActive(value: true);
			}
			else
			{
				lengthGoal.SetActive(value: false);
			}
			float minDuration = currentChallenge.minDuration;
			float maxDuration = currentChallenge.maxDuration;
			// Duration uses the localized seconds label and one rounded measured duration.
			if (minDuration > 0f || maxDuration > 0f)
			{
				if (minDuration > 0f && maxDuration > 0f)
				{
					durationLabel.text = Localization.Instance.GetLocalizedString(Duration);
					durationValue.text = new StringBuilder().Append(minDuration).Append(RANGE).Append(maxDuration).Append(SPACE)
						.Append(Localization.Instance.GetLocalizedString(generic__second))
						.ToString();
				}
				else if (minDuration > 0f)
				{
					durationLabel.text = Localization.Instance.GetLocalizedString(MinDuration);
					durationValue.text = new StringBuilder().Append(minDuration).Append(SPACE).Append(Localization.Instance.GetLocalizedString(generic__second))
						.ToString();
				}
				else if (maxDuration > 0f)
				{
					durationLabel.text = Localization.Instance.GetLocalizedString(MaxDuration);
					durationValue.text = new StringBuilder().Append(maxDuration).Append(SPACE).Append(Localization.Instance.GetLocalizedString(generic__second))
						.ToString();
				}
				if (isVerified)
				{
					durationValue.text = new StringBuilder().Append(Mathf.RoundToInt(ChallengeManager.Instance.currentDuration)).Append(SLASH).Append(durationValue.text).ToString();
				}
				if (ChallengeManager.Instance.IsMinDurationValid && ChallengeManager.Instance.IsMaxDurationValid)
				{
					durationInvalid.gameObject.SetActive(value: false);
					durationValid.gameObject.SetActive(value: true);
				}
				else
				{
					durationInvalid.gameObject.SetActive(value: true);
					durationValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					durationInvalid.enabled = true;
					durationValid.enabled = true;
				}
				else
				{
					durationInvalid.enabled = false;
					durationValid.enabled = false;
				}
				durationGoal.SetActive(value: true);
			}
			else
			{
				durationGoal.SetActive(value: false);
			}
			int minE = currentChallenge.minE;
			int maxE = currentChallenge.maxE;
			// Integer bounds with no unit; the measured currentE is appended as is, without
			// rounding.
			if (minE > 0 || maxE > 0)
			{
				if (minE > 0 && maxE > 0)
				{
					eLabel.text = Localization.Instance.GetLocalizedString(Excitement);
					eValue.text = new StringBuilder().Append(minE).Append(RANGE).Append(maxE).ToString();
				}
				else if (minE > 0)
				{
					eLabel.text = Localization.Instance.GetLocalizedString(MinExcitement);
					eValue.text = minE.ToString();
				}
				else if (maxE > 0)
				{
					eLabel.text = Localization.Instance.GetLocalizedString(MaxExcitement);
					eValue.text = maxE.ToString();
				}
				if (isVerified)
				{
					eValue.text = new StringBuilder().Append(ChallengeManager.Instance.currentE).Append(SLASH).Append(eValue.text).ToString();
				}
				if (ChallengeManager.Instance.IsMinEValid && ChallengeManager.Instance.IsMaxEValid)
				{
					eInvalid.gameObject.SetActive(value: false);
					eValid.gameObject.SetActive(value: true);
				}
				else
				{
					eInvalid.gameObject.SetActive(value: true);
					eValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					eInvalid.enabled = true;
					eValid.enabled = true;
				}
				else
				{
					eInvalid.enabled = false;
					eValid.enabled = false;
				}
				eGoal.SetActive(value: true);
			}
			else
			{
				eGoal.SetActive(value: false);
			}
			int minI = currentChallenge.minI;
			int maxI = currentChallenge.maxI;
			// Same integer pattern as the previous row, compared with currentI.
			if (minI > 0 || maxI > 0)
			{
				if (minI > 0 && maxI > 0)
				{
					iLabel.text = Localization.Instance.GetLocalizedString(Intensity);
					iValue.text = new StringBuilder().Append(minI).Append(RANGE).Append(maxI).ToString();
				}
				else if (minI > 0)
				{
					iLabel.text = Localization.Instance.GetLocalizedString(MinIntensity);
					iValue.text = minI.ToString();
				}
				else if (maxI > 0)
				{
					iLabel.text = Localization.Instance.GetLocalizedString(MaxIntensity);
					iValue.text = maxI.ToString();
				}
				if (isVerified)
				{
					iValue.text = new StringBuilder().Append(ChallengeManager.Instance.currentI).Append(SLASH).Append(iValue.text).ToString();
				}
				if (ChallengeManager.Instance.IsMinIValid && ChallengeManager.Instance.IsMaxIValid)
				{
					iInvalid.gameObject.SetActive(value: false);
					iValid.gameObject.SetActive(value: true);
				}
				else
				{
					iInvalid.gameObject.SetActive(value: true);
					iValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					iInvalid.enabled = true;
					iValid.enabled = true;
				}
				else
				{
					iInvalid.enabled = false;
					iValid.enabled = false;
				}
				iGoal.SetActive(value: true);
			}
			else
			{
				iGoal.SetActive(value: false);
			}
			int minN = currentChallenge.minN;
			int maxN = currentChallenge.maxN;
			// Same integer pattern, compared with currentN.
			if (minN > 0 || maxN > 0)
			{
				if (minN > 0 && maxN > 0)
				{
					nLabel.text = Localization.Instance.GetLocalizedString(Nausea);
					nValue.text = new StringBuilder().Append(minN).Append(RANGE).Append(maxN).ToString();
				}
				else if (minN > 0)
				{
					nLabel.text = Localization.Instance.GetLocalizedString(MinNausea);
					nValue.text = minN.ToString();
				}
				else if (maxN > 0)
				{
					nLabel.text = Localization.Instance.GetLocalizedString(MaxNausea);
					nValue.text = maxN.ToString();
				}
				if (isVerified)
				{
					nValue.text = new StringBuilder().Append(ChallengeManager.Instance.currentN).Append(SLASH).Append(nValue.text).ToString();
				}
				if (ChallengeManager.Instance.IsMinNValid && ChallengeManager.Instance.IsMaxNValid)
				{
					nInvalid.gameObject.SetActive(value: false);
					nValid.gameObject.SetActive(value: true);
				}
				else
				{
					nInvalid.gameObject.SetActive(value: true);
					nValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					nInvalid.enabled = true;
					nValid.enabled = true;
				}
				else
				{
					nInvalid.enabled = false;
					nValid.enabled = false;
				}
				nGoal.SetActive(value: true);
			}
			else
			{
				nGoal.SetActive(value: false);
			}
			int minInsertCount = currentChallenge.minInsertCount;
			int maxInsertCount = currentChallenge.maxInsertCount;
			// Same integer pattern, compared with currentInsertCount.
			if (minInsertCount > 0 || maxInsertCount > 0)
			{
				if (minInsertCount > 0 && maxInsertCount > 0)
				{
					insertCountLabel.text = Localization.Instance.GetLocalizedString(InsertCount);
					insertCountValue.text = new StringBuilder().Append(minInsertCount).Append(RANGE).Append(maxInsertCount).ToString();
				}
				else if (minInsertCount > 0)
				{
					insertCountLabel.text = Localization.Instance.GetLocalizedString(MinInsertCount);
					insertCountValue.text = minInsertCount.ToString();
				}
				else if (maxInsertCount > 0)
				{
					insertCountLabel.text = Localization.Instance.GetLocalizedString(MaxInsertCount);
					insertCountValue.text = maxInsertCount.ToString();
				}
				if (isVerified)
				{
					insertCountValue.text = new StringBuilder().Append(ChallengeManager.Instance.currentInsertCount).Append(SLASH).Append(insertCountValue.text).ToString();
				}
				if (ChallengeManager.Instance.IsMinInsertCountValid && ChallengeManager.Instance.IsMaxInsertCountValid)
				{
					insertCountInvalid.gameObject.SetActive(value: false);
					insertCountValid.gameObject.SetActive(value: true);
				}
				else
				{
					insertCountInvalid.gameObject.SetActive(value: true);
					insertCountValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					insertCountInvalid.enabled = true;
					insertCountValid.enabled = true;
				}
				else
				{
					insertCountInvalid.enabled = false;
					insertCountValid.enabled = false;
				}
				insertCountGoal.SetActive(value: true);
			}
			else
			{
				insertCountGoal.SetActive(value: false);
			}
			// A flag rather than a bound. The target is shown as 1 and, once verified, the
			// measured flag as 1 or 0, giving "1/1" or "0/1".
			if (currentChallenge.stationModifier)
			{
				stationModifierLabel.text = Localization.Instance.GetLocalizedString(StationModifier);
				stationModifierValue.text = ChallengeWidget.ONE;
				if (isVerified)
				{
					stationModifierValue.text = new StringBuilder().Append(ChallengeManager.Instance.currentStationModifier ? 1 : 0).Append(SLASH).Append(stationModifierValue.text).ToString();
				}
				if (ChallengeManager.Instance.IsStationModifierValid)
				{
					stationModifierInvalid.gameObject.SetActive(value: false);
					stationModifierValid.gameObject.SetActive(value: true);
				}
				else
				{
					stationModifierInvalid.gameObject.SetActive(value: true);
					stationModifierValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					stationModifierInvalid.enabled = true;
					stationModifierValid.enabled = true;
				}
				else
				{
					stationModifierInvalid.enabled = false;
					stationModifierValid.enabled = false;
				}
				stationModifierGoal.SetActive(value: true);
			}
			else
			{
				stationModifierGoal.SetActive(value: false);
			}
			// Same flag layout as the station modifier row, using currentTrainModifier and
			// IsTrainModifierValid.
			if (currentChallenge.trainModifier)
			{
				trainModifierLabel.text = Localization.Instance.GetLocalizedString(TrainModifier);
				trainModifierValue.text = ChallengeWidget.ONE;
				if (isVerified)
				{
					trainModifierValue.text = new StringBuilder().Append(ChallengeManager.Instance.currentTrainModifier ? 1 : 0).Append(SLASH).Append(trainModifierValue.text).ToString();
				}
				if (ChallengeManager.Instance.IsTrainModifierValid)
				{
					trainModifierInvalid.gameObject.SetActive(value: false);
					trainModifierValid.gameObject.SetActive(value: true);
				}
				else
				{
					trainModifierInvalid.gameObject.SetActive(value: true);
					trainModifierValid.gameObject.SetActive(value: false);
				}
				if (isVerified)
				{
					trainModifierInvalid.enabled = true;
					trainModifierValid.enabled = true;
				}
				else
				{
					trainModifierInvalid.enabled = false;
					trainModifierValid.enabled = false;
				}
				trainModifierGoal.SetActive(value: true);
			}
			else
			{
				trainModifierGoal.SetActive(value: false);
			}
			// A slot counts only with a non-empty id and a positive amount; otherwise its row is
			// hidden. The label is the card's locNameId, looked up by id in
			// CardDatabase.AllCardDictionary. Validity needs both the id check and the amount
			// check for that slot.
			for (int i = 0; i < ChallengeTable.REQUIRED_SPECIAL_COUNT; i++)
			{
				string specialId = currentChallenge.requiredSpecialId[i];
				int specialAmount = currentChallenge.requiredSpecialAmount[i];
				if (specialId != null && specialId != string.Empty && specialAmount > 0)
				{
					requiredLabel[i].text = Localization.Instance.GetLocalizedString(CardDatabase.AllCardDictionary[specialId].locNameId);
					requiredValue[i].text = specialAmount.ToString();
					if (isVerified)
					{
						// Measured amount for slot i; for example, 1 owned out of 3 required shows
						// "1/3".
						requiredValue[i].text = new StringBuilder().Append(ChallengeManager.Instance.currentRequiredSpecialAmount[i]).Append(SLASH).Append(requiredValue[i].text).ToString();
					}
					if (ChallengeManager.Instance.IsRequiredSpecialIdValid[i] && ChallengeManager.Instance.IsRequiredSpecialAmountValid[i])
					{
						requiredInvalid[i].gameObject.SetActive(value: false);
						requiredValid[i].gameObject.SetActive(value: true);
					}
					else
					{
						requiredInvalid[i].gameObject.SetActive(value: true);
						requiredValid[i].gameObject.SetActive(value: false);
					}
					if (isVerified)
					{
						requiredInvalid[i].enabled = true;
						requiredValid[i].enabled = true;
					}
					else
					{
						requiredInvalid[i].enabled = false;
						requiredValid[i].enabled = false;
					}
					requiredGoal[i].SetActive(value: true);
				}
				else
				{
					requiredGoal[i].SetActive(value: false);
				}
			}
		}
		// Each reward text is checked on its own; a zero or negative amount hides both text and
		// icon. XP is shown as "+N", so 150 gives "+150".
		if (xpText)
		{
			int rewardXp = currentChallenge.rewardXp;
			if (rewardXp > 0)
			{
				xpText.text = new StringBuilder().Append(PLUS).Append(rewardXp).ToString();
				xpText.gameObject.SetActive(value: true);
				xpIcon.gameObject.SetActive(value: true);
			}
			else
			{
				xpText.gameObject.SetActive(value: false);
				xpIcon.gameObject.SetActive(value: false);
			}
		}
		if (packText)
		{
			string cardPack = currentChallenge.cardPack;
			if (cardPack != null && cardPack != string.Empty)
			{
				// A named pack always counts as one.
				packText.text = ChallengeWidget.ONE;
				packText.gameObject.SetActive(value: true);
				packIcon.gameObject.SetActive(value: true);
			}
			else
			{
				packText.gameObject.SetActive(value: false);
				packIcon.gameObject.SetActive(value: false);
			}
		}
		if (coinText)
		{
			int coins = currentChallenge.coins;
			if (coins > 0)
			{
				coinText.text = coins.ToString();
				coinText.gameObject.SetActive(value: true);
				coinIcon.gameObject.SetActive(value: true);
			}
			else
			{
				coinText.gameObject.SetActive(value: false);
				coinIcon.gameObject.SetActive(value: false);
			}
		}
		if (ticketText)
		{
			int tickets = currentChallenge.tickets;
			if (tickets > 0)
			{
				ticketText.text = tickets.ToString();
				ticketText.gameObject.SetActive(value: true);
				ticketIcon.gameObject.SetActive(value: true);
			}
			else
			{
				ticketText.gameObject.SetActive(value: false);
				ticketIcon.gameObject.SetActive(value: false);
			}
		}
		// Colors change only when the matching background is wired, and the header and reward
		// areas take opposite colors.
		if (isCompleted)
		{
			if (completePanelBack)
			{
				completePanelBack.SetActive(value: true);
				if (title)
				{
					title.color = LIGHT;
				}
				if (description)
				{
					description.color = LIGHT;
				}
				if (endsIn)
				{
					endsIn.color = LIGHT;
				}
				if (remaining)
				{
					remaining.color = LIGHT;
				}
			}
			if (completeBack)
			{
				completeBack.SetActive(value: true);
				if (xpText)
				{
					xpText.color = DARK;
				}
				if (packText)
				{
					packText.color = DARK;
				}
				if (coinText)
				{
					coinText.color = DARK;
				}
				if (ticketText)
				{
					ticketText.color = DARK;
				}
			}
		}
		else
		{
			if (completePanelBack)
			{
				completePanelBack.SetActive(value: false);
				if (title)
				{
					title.color = DARK;
				}
				if (description)
				{
					description.color = DARK;
				}
				if (endsIn)
				{
					endsIn.color = DARK;
				}
				if (remaining)
				{
					remaining.color = DARK;
				}
			}
			if (completeBack)
			{
				completeBack.SetActive(value: false);
				if (xpText)
				{
					xpText.color = LIGHT;
				}
				if (packText)
				{
					packText.color = LIGHT;
				}
				if (coinText)
				{
					coinText.color = LIGHT;
				}
				if (ticketText)
				{
					ticketText.color = LIGHT;
				}
			}
		}
		// Claim controls appear only after verification. The collapsed layout uses the outside
		// footer and button, the expanded one the inside button, and both are clickable only when
		// Resolved.
		if (footerOutside)
		{
			footerOutside.SetActive(isVerified && !detailed);
		}
		if (claimOutside)
		{
			claimOutside.gameObject.SetActive(isVerified && !detailed);
			claimOutside.interactable = isCompleted;
		}
		if (claimInside)
		{
			claimInside.gameObject.SetActive(isVerified && detailed);
			claimInside.interactable = isCompleted;
		}
		if (detailBG)
		{
			// goals and footerOutside are read here without a null check, so a prefab with
			// detailBG must wire both.
			detailBG.gameObject.SetActive(goals.activeSelf || footerOutside.activeSelf);
		}
	}

	/// <summary>
	/// Button handler that toggles details, then plays the open or close sound for the resulting
	/// state. Without a building view the toggle does nothing and detailed stays as Refresh set it,
	/// so the same sound plays each time.
	/// </summary>
	public void UI_OpenCloseDetail()
	{
		OpenCloseDetail();
		if (detailed)
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
		}
		else
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
		}
	}

	/// <summary>
	/// Opens the shop on the card-pack category.
	/// </summary>
	public void UI_OpenShop()
	{
		Shop.Instance.OpenShopUi(ShopCategoryEnum.CardsPack);
	}

	/// <summary>
	/// Flips detailed and reapplies only the parts that depend on it, mirroring the end of Refresh.
	/// It reads isVerified live from the manager and leaves the claim buttons' interactivity
	/// unchanged. It acts only in editor mode.
	/// </summary>
	private void OpenCloseDetail()
	{
		if (coasterBuildingView)
		{
			detailed = !detailed;
			if (goals)
			{
				goals.SetActive(detailed);
			}
			if (footerOutside)
			{
				footerOutside.SetActive(ChallengeManager.Instance.isVerified && !detailed);
			}
			if (claimOutside)
			{
				claimOutside.gameObject.SetActive(ChallengeManager.Instance.isVerified && !detailed);
			}
			if (claimInside)
			{
				claimInside.gameObject.SetActive(ChallengeManager.Instance.isVerified && detailed);
			}
			if (detailBG)
			{
				detailBG.gameObject.SetActive(goals.activeSelf || footerOutside.activeSelf);
			}
			// With a verified coaster and the results panel open, the goal list and the results
			// take turns: the more-info part is closed, and the results show only while details
			// are collapsed.
			if (coasterEditEINResultsView && coasterEditEINResultsView.gameObject.activeSelf && ChallengeManager.Instance.isVerified)
			{
				coasterEditEINResultsView.UI_CloseEINResultsMoreInfoButton();
			}
			if (coasterEditEINResultsView && coasterEditEINResultsView.gameObject.activeSelf && ChallengeManager.Instance.isVerified)
			{
				coasterEditEINResultsView.ShowEINResults(!detailed);
			}
		}
	}

	/// <summary>
	/// Delegates to the manager. This widget redraws only when the manager later sends
	/// UpdateChallengeCommand or the widget is enabled again.
	/// </summary>
	public void UI_ClaimRewards()
	{
		ChallengeManager.Instance.ClaimRewards();
	}

	/// <summary>
	/// Both buttons run the same build-menu coroutine.
	/// </summary>
	public void UI_SeeCollection()
	{
		CoroutineRunner.RunCoroutine(OpenBuildMenu());
	}

	public void UI_BuildOne()
	{
		CoroutineRunner.RunCoroutine(OpenBuildMenu());
	}

	/// <summary>
	/// Closes the mission bubble and presses the HUD's build button. After a one-frame wait it
	/// filters the selection view to coasters and to the challenge coaster's sub-filter. Each step
	/// is skipped when its object is not found, and nothing happens without coaster data.
	/// </summary>
	private IEnumerator OpenBuildMenu()
	{
		BaseCoasterData coasterData = ChallengeManager.Instance.GetCoasterData();
		if (coasterData != null)
		{
			Mission mission = UnityEngine.Object.FindObjectOfType<Mission>();
			if (mission)
			{
				mission.CloseBubble();
			}
			MainHUDView mainHUDView = UnityEngine.Object.FindObjectOfType<MainHUDView>();
			if (mainHUDView != null)
			{
				mainHUDView.UI_BuildButton();
			}
			// Yields one frame between pressing build and searching for the selection view, so the
			// press takes effect first.
			yield return null;
			ParkEntitySelectionView parkEntitySelectionView = UnityEngine.Object.FindObjectOfType<ParkEntitySelectionView>();
			if (parkEntitySelectionView)
			{
				parkEntitySelectionView.SetFilter(Coaster);
				parkEntitySelectionView.SetSubFilter(coasterData.filter);
			}
		}
		yield return null;
	}

	public void UI_SeeCoaster()
	{
		CoroutineRunner.RunCoroutine(SeeCoaster());
	}

	/// <summary>
	/// Selects the challenge coaster's entity, resets the view stack to walk mode with only the
	/// level and money HUD, and enters the coaster builder. It then centers the park camera on the
	/// entity's x/z position with a fixed zoom and rotation. Each yield gives the previous step a
	/// frame before the next one runs.
	/// </summary>
	private IEnumerator SeeCoaster()
	{
		CoasterBrick cb = ChallengeManager.Instance.GetCoaster();
		if (cb != null)
		{
			Mission mission = UnityEngine.Object.FindObjectOfType<Mission>();
			if (mission)
			{
				mission.CloseBubble();
			}
			EventSystem.Dispatch(ParkEditorEvent.ParkEntitySelected, cb.entity);
			yield return null;
			ViewManager.Instance.RemoveAllViews();
			ViewManager.Instance.AddView(ManagedView.WalkMode, MainHUDView.UpdateViewCommand.ChangeToOnlyLevelAndMoneyView);
			EventSystem.Dispatch(ParkEditorEvent.CoasterBuilderEnter);
			yield return null;
			ParkEntity entity = cb.entity;
			if (entity != null)
			{
				// Camera.main must carry a ParkCamera; the component is used without a check.
				ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
				parkCamera.SetDestPos(new Vector2(entity.gameObject.transform.position.x, entity.gameObject.transform.position.z));
				parkCamera.SetZoomDist(13f);
				parkCamera.SetRotationPos(0f);
			}
		}
		yield return null;
	}

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable keeps one handler per enabled widget. On a
	/// re-enable after Start, the card is rebuilt, the manager refreshes its challenge, and
	/// nextTime is cleared so the countdown redraws on the next Update.
	/// </summary>
	private void OnEnable()
	{
		ChallengeManager.Instance.OnTrigger += OnTrigger;
		if (started)
		{
			Refresh();
			ChallengeManager.Instance.RefreshChallenge();
			nextTime = 0f;
		}
	}

	private void Update()
	{
		// Throttled to one redraw every 5 seconds while active; the condition means Time.time >=
		// nextTime. The countdown code repeats the block in Refresh, so formatting changes must be
		// made in both places.
		if (isActive && !(Time.time < nextTime))
		{
			if (remaining)
			{
				TimeSpan? delta = ChallengeManager.Instance.GetDelta();
				if (delta.HasValue)
				{
					TimeSpan value = delta.Value;
					if ((int)value.TotalDays > 0)
					{
						remaining.text = string.Format(Localization.Instance.GetLocalizedString(DH), (int)value.TotalDays, value.Hours);
					}
					else
					{
						remaining.text = string.Format(Localization.Instance.GetLocalizedString(HM), (int)value.TotalHours, value.Minutes);
					}
					ColorSwapper colorSwapper = remaining.GetComponent<ColorSwapper>();
					if (colorSwapper != null)
					{
						if (!colorSwapper.enabled)
						{
							remainingColor = remaining.color;
						}
						colorSwapper.enabled = delta.Value.TotalHours < ChallengeManager.challengeParameters.redWarning;
						if (!colorSwapper.enabled)
						{
							remaining.color = remainingColor;
						}
					}
					remaining.gameObject.SetActive(value: true);
				}
				else
				{
					remaining.gameObject.SetActive(value: false);
				}
			}
			// Schedules the next redraw 5 seconds ahead, so the minutes shown can lag by up to
			// that much.
			nextTime = Time.time + 5f;
		}
	}

	/// <summary>
	/// Unsubscribes so a disabled widget ignores triggers. A non-popup widget then calls
	/// SetInProgress on the manager whenever it is disabled, which Unity also does before
	/// destroying it.
	/// </summary>
	private void OnDisable()
	{
		ChallengeManager.Instance.OnTrigger -= OnTrigger;
		if (!isPopup)
		{
			ChallengeManager.Instance.SetInProgress();
		}
	}
}
