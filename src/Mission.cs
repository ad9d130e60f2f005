/*
 * Drives the mission HUD: a bubble that opens and closes, with three mission slots (positions 0–2)
 * and a challenge tab, a count badge and check icon on the HUD button, and short popups for a
 * resolved mission or challenge (position 3 stands for the challenge). Button handlers and callers
 * mark the view dirty through Refresh, and LateUpdate rebuilds everything at most once per frame
 * from MissionManager and ChallengeManager; on other frames it only updates countdown timers. Slot
 * widgets are written only while the bubble is open or when a rebuild is forced, and the HUD badge
 * and jump feedback show only while the bubble is closed. The isActive flag and the popup objects'
 * visibility are shared guards that keep the bubble and popups from showing together.
 * GameStateEvent notifications set inPark, which gates the per-frame MissionManager updates.
 */
using System;
using System.Collections;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using UnityEngine;
using UnityEngine.UI;

public class Mission : MonoBehaviour, IEventObserver
{
	[SerializeField]
	private Button hudButton;

	[SerializeField]
	private GameObject bubble;

	[SerializeField]
	private Image check;

	[SerializeField]
	private GameObject badge;

	[SerializeField]
	private Text badgeText;

	/// <summary>
	/// Per-slot arrays, indexed by mission position 0–2. RefreshDirectly indexes each of them up to
	/// 2 in fixed loops, so each must hold at least three entries.
	/// </summary>
	[SerializeField]
	private Button[] missionButton;

	[SerializeField]
	private Image[] missionImage;

	[SerializeField]
	private Text[] missionText;

	[SerializeField]
	private GameObject[] missionBadge;

	[SerializeField]
	private GameObject[] missionCompleteBack;

	[SerializeField]
	private GameObject[] missionPrizeCompleteBack;

	[SerializeField]
	private GameObject[] missionRecycle;

	[SerializeField]
	private GameObject[] missionRecycleRed;

	[SerializeField]
	private GameObject[] missionTutoIcon;

	[SerializeField]
	private Text[] missionTimer;

	[SerializeField]
	private Scrollbar[] bar;

	[SerializeField]
	private Text[] barText;

	[SerializeField]
	private Image[] rewardCoin;

	[SerializeField]
	private Image[] rewardTicket;

	[SerializeField]
	private Image[] rewardPack;

	[SerializeField]
	private Text[] rewardText;

	[SerializeField]
	private Image[] xpIcon;

	[SerializeField]
	private Text[] xpText;

	/// <summary>
	/// Single-slot copies of the slot widgets, shown in the transient popup. DelayedOpenClosePopup
	/// fills them from the slot at the given position.
	/// </summary>
	[SerializeField]
	private Button popup;

	[SerializeField]
	private Button challengePopup;

	[SerializeField]
	private Button challengePopupProgress;

	[SerializeField]
	private Image popupImage;

	[SerializeField]
	private Text popupText;

	[SerializeField]
	private Scrollbar popupBar;

	[SerializeField]
	private Text popupBarText;

	[SerializeField]
	private Image popupRewardCoin;

	[SerializeField]
	private Image popupRewardTicket;

	[SerializeField]
	private Image popupRewardPack;

	[SerializeField]
	private Text popupRewardText;

	[SerializeField]
	private Image popupXpIcon;

	[SerializeField]
	private Text popupXpText;

	/// <summary>
	/// One canvas per slot. A ceremony activates only the canvas whose index matches the slot
	/// position and deactivates the rest.
	/// </summary>
	[SerializeField]
	private GameObject[] coinsVFXCanvases;

	[SerializeField]
	private GameObject[] ticketsVFXCanvases;

	[SerializeField]
	private GameObject[] xpVFXCanvases;

	/// <summary>
	/// Indexed by the integer value of MissionActionEnum. spriteByAugmentGoal is indexed by
	/// MissionGoalEnum and is used only for Reach and Tap missions.
	/// </summary>
	[SerializeField]
	private Sprite[] spriteByAction;

	[SerializeField]
	private Sprite[] spriteByAugmentGoal;

	/// <summary>
	/// Pack reward icons. Indices 0–2 are the fallbacks for the small, medium and large reward pack
	/// ids. A sprite whose name equals the pack's packIcon overrides the fallback.
	/// </summary>
	[SerializeField]
	private Sprite[] spritePackIcon;

	/// <summary>
	/// Unresolved slots use dark mission and timer text with light reward and XP text. Resolved
	/// slots swap the two colours.
	/// </summary>
	[SerializeField]
	private Color textColorDark;

	[SerializeField]
	private Color textColorLight;

	/// <summary>
	/// Tab buttons paired by index with panel. Index 0 is the mission tab and index 1 the challenge
	/// tab, which is hidden when the challenge parameters are inactive.
	/// </summary>
	public CategoryButton[] categoryButton;

	public GameObject[] panel;

	public Text title;

	/// <summary>
	/// Localization keys for the tab title, indexed by tab index.
	/// </summary>
	public string[] titleLoc;

	/// <summary>
	/// True while the bubble is open. It gates slot rendering, timer labels and popups, and it
	/// hides the HUD badge.
	/// </summary>
	private bool isActive;

	/// <summary>
	/// Dirty flag consumed in LateUpdate, so several Refresh calls in one frame produce a single
	/// rebuild.
	/// </summary>
	private bool needRefresh;

	/// <summary>
	/// -1 means no tab has been selected yet, so the first SelectTab call always applies its index.
	/// </summary>
	private int selectedTab = -1;

	private bool inPark;

	/// <summary>
	/// Static, so it is shared by every instance. It holds the mission asset name or challenge id
	/// of the last popup shown, which OpenPopup compares against to avoid repeating the same popup.
	/// </summary>
	public static string LastPopup;

	/// <summary>
	/// Latest mission or challenge popup coroutine, stopped in OnDisable. The progress coroutine
	/// started in Start is not stored here.
	/// </summary>
	private IEnumerator popupCoroutine;

	/// <summary>
	/// Yield instructions cached once and reused by every popup coroutine instead of allocating a
	/// new one per wait.
	/// </summary>
	private WaitForSeconds waitFor4SecondsInstance = new WaitForSeconds(4f);

	private WaitForSeconds waitFor60SecondsInstance = new WaitForSeconds(60f);

	private void Start()
	{
		// Forces one full render even though the bubble starts closed. It then tries to show a
		// resolved popup and schedules the challenge progress popup.
		RefreshDirectly(true);
		ShowMissionPopup();
		StartCoroutine(DelayedOpenCloseChallengePopupProgress());
		Initialize();
	}

	private void Initialize()
	{
	}

	private void Awake()
	{
		// Pairs with Unregister in OnDestroy, and lets HandleEvent track ParkEntered and
		// ParkExited.
		EventSystem.Register(this, typeof(GameStateEvent));
	}

	private void OnEnable()
	{
		// Re-checks for a pending resolved mission each time the object is enabled. OpenPopup's
		// guards prevent a second popup while one is already showing.
		ShowMissionPopup();
	}

	/// <summary>
	/// Chooses which popup to show. A LastResolvedPos other than -1 names one position (3 for the
	/// challenge), and only that position is tried. With -1, a resolved challenge wins over
	/// missions, then the first resolved mission in slot order is shown. Example: slots 0 and 2
	/// resolved and the challenge in progress gives OpenPopup(0).
	/// </summary>
	private void ShowMissionPopup()
	{
		if (MissionManager.LastResolvedPos != -1)
		{
			if (MissionManager.LastResolvedPos == 3)
			{
				if (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved)
				{
					OpenPopup(3);
				}
				// A challenge position returns here and never falls through to the mission lookup,
				// even when the challenge isn't resolved.
				return;
			}
			MissionItem missionAtPos = MissionManager.Instance.GetMissionAtPos(MissionManager.LastResolvedPos);
			if (missionAtPos != null && missionAtPos.state == MissionState.Resolved)
			{
				OpenPopup(MissionManager.LastResolvedPos);
			}
		}
		else
		{
			if (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved)
			{
				OpenPopup(3);
				return;
			}
			for (int i = 0; i < 3; i++)
			{
				MissionItem missionAtPos2 = MissionManager.Instance.GetMissionAtPos(i);
				if (missionAtPos2 != null && missionAtPos2.state == MissionState.Resolved)
				{
					OpenPopup(i);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Shows only slot pos's coin VFX canvas, plays the effect, and asks the main HUD to animate
	/// soft currency from the slot's coin icon, going from the old amount to the new one. Null
	/// canvases or a pos past the array end skip everything.
	/// </summary>
	public void StartCoinCeremony(int pos, int lastSoftCurrency, int newSoftCurrency)
	{
		if (coinsVFXCanvases == null || coinsVFXCanvases.Length <= pos)
		{
			return;
		}
		int i = 0;
		for (int count = coinsVFXCanvases.Length; i < count; i++)
		{
			coinsVFXCanvases[i].SetActive(pos == i);
		}
		CelebrationManager.celebrationFXManager.PlayMissionCoinsVFX();
		// Searched in the scene on each call. Without a MainHUDView the currency animation is
		// skipped, but the VFX has already played.
		MainHUDView mainHUDView = UnityEngine.Object.FindObjectOfType<MainHUDView>();
		if (mainHUDView)
		{
			mainHUDView.StartRefreshLerpSoftCurrency(rewardCoin[pos].transform.position, lastSoftCurrency, newSoftCurrency);
		}
	}

	/// <summary>
	/// Same sequence as the coin ceremony, but for tickets, animating hard currency from the slot's
	/// ticket icon.
	/// </summary>
	public void StartTicketCeremony(int pos, int lastHardCurrency, int newHardCurrency)
	{
		if (ticketsVFXCanvases == null || ticketsVFXCanvases.Length <= pos)
		{
			return;
		}
		int i = 0;
		for (int count = ticketsVFXCanvases.Length; i < count; i++)
		{
			ticketsVFXCanvases[i].SetActive(pos == i);
		}
		CelebrationManager.celebrationFXManager.PlayMissionTicketsVFX();
		MainHUDView mainHUDView = UnityEngine.Object.FindObjectOfType<MainHUDView>();
		if (mainHUDView)
		{
			mainHUDView.StartRefreshLerpHardCurrency(rewardTicket[pos].transform.position, lastHardCurrency, newHardCurrency);
		}
	}

	/// <summary>
	/// XP variant. No amounts are passed in; the level lerp starts only if a PlayerLevel exists in
	/// the scene.
	/// </summary>
	public void StartXpCeremony(int pos)
	{
		if (xpVFXCanvases == null || xpVFXCanvases.Length <= pos)
		{
			return;
		}
		int i = 0;
		for (int count = xpVFXCanvases.Length; i < count; i++)
		{
			xpVFXCanvases[i].SetActive(pos == i);
		}
		CelebrationManager.celebrationFXManager.PlayMissionXpVFX();
		PlayerLevel playerLevel = UnityEngine.Object.FindObjectOfType<PlayerLevel>();
		if (playerLevel)
		{
			playerLevel.StartRefreshLerp();
		}
	}

	/// <summary>
	/// Defers the rebuild to the next LateUpdate instead of rebuilding immediately.
	/// </summary>
	public void Refresh()
	{
		needRefresh = true;
	}

	/// <summary>
	/// Rebuilds the view from manager state. With force false and the bubble closed, it only
	/// recomputes the HUD badge, the jump feedback, the tab badges and the check icon. The HUD
	/// badge counts slots with a new badge plus one for a New challenge; for example, two new
	/// missions and a New challenge show 3.
	/// </summary>
	private void RefreshDirectly(bool force = false)
	{
		int badgeCount = 0;
		// Hidden first, then shown again below only when the bubble is closed and the count is
		// positive.
		badge.SetActive(false);
		bool hasResolvedMission = false;
		for (int i = 0; i < 3; i++)
		{
			MissionItem missionAtPos = MissionManager.Instance.GetMissionAtPos(i);
			// Created and InProgress slots cannot be claimed, so their button is off. Resolved
			// slots become clickable and show completion backgrounds. Any other state, including
			// an empty slot, clears the text.
			if (MissionManager.Instance.GetMissionStateAtPos(i) == MissionState.Created || MissionManager.Instance.GetMissionStateAtPos(i) == MissionState.InProgress)
			{
				if (isActive || force)
				{
					missionText[i].text = MissionManager.Instance.GetMissionDisplayNameAtPos(i);
					missionButton[i].interactable = false;
					missionCompleteBack[i].SetActive(false);
					missionPrizeCompleteBack[i].SetActive(false);
					missionText[i].color = textColorDark;
					missionTimer[i].color = textColorDark;
					rewardText[i].color = textColorLight;
					xpText[i].color = textColorLight;
					missionBadge[i].SetActive(missionAtPos != null && missionAtPos.hasNewBadge);
				}
			}
			else if (MissionManager.Instance.GetMissionStateAtPos(i) == MissionState.Resolved)
			{
				hasResolvedMission = true;
				if (isActive || force)
				{
					missionText[i].text = MissionManager.Instance.GetMissionDisplayNameAtPos(i);
					missionButton[i].interactable = true;
					missionCompleteBack[i].SetActive(true);
					missionPrizeCompleteBack[i].SetActive(true);
					missionText[i].color = textColorLight;
					missionTimer[i].color = textColorLight;
					rewardText[i].color = textColorDark;
					xpText[i].color = textColorDark;
					missionBadge[i].SetActive(false);
				}
			}
			else if (isActive || force)
			{
				missionText[i].text = string.Empty;
				missionButton[i].interactable = false;
				missionCompleteBack[i].SetActive(false);
				missionPrizeCompleteBack[i].SetActive(false);
				missionText[i].color = textColorDark;
				missionTimer[i].color = textColorDark;
				rewardText[i].color = textColorLight;
				xpText[i].color = textColorLight;
				missionBadge[i].SetActive(false);
			}
			// Tutorial missions hide the timer label and disable its ColorSwapper.
			// RefreshTimerLabel also skips tutorials, so the timer stays hidden.
			if ((isActive || force) && missionAtPos != null && missionAtPos.MissionTable.type == MissionTypeEnum.Tutorial)
			{
				missionTimer[i].enabled = false;
				ColorSwapper colorSwapper = missionTimer[i].GetComponent<ColorSwapper>();
				if (colorSwapper != null)
				{
					colorSwapper.enabled = false;
				}
			}
			if (missionAtPos != null && missionAtPos.hasNewBadge)
			{
				badgeCount++;
			}
		}
		if (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New)
		{
			badgeCount++;
		}
		if (badgeCount > 0 && !isActive)
		{
			badgeText.text = badgeCount.ToString();
			badge.SetActive(true);
		}
		// The HUD button's JumpingFeedback is enabled only while the bubble is closed and at least
		// one mission is resolved.
		if (hasResolvedMission && !isActive)
		{
			hudButton.GetComponent<JumpingFeedback>().enabled = true;
		}
		else
		{
			hudButton.GetComponent<JumpingFeedback>().enabled = false;
		}
		RefreshRedBadge();
		if (isActive || force)
		{
			// Each slot starts with its recycle, red recycle and tutorial icon hidden. An open
			// non-tutorial mission shows the red recycle with its skipValue formatted into the
			// localized label. A tutorial shows the tutorial icon instead. Empty slots keep
			// everything hidden.
			for (int j = 0; j < 3; j++)
			{
				missionRecycle[j].SetActive(false);
				missionRecycleRed[j].SetActive(false);
				missionTutoIcon[j].transform.parent.gameObject.SetActive(false);
				MissionItem missionAtPos2 = MissionManager.Instance.GetMissionAtPos(j);
				if (missionAtPos2 == null)
				{
					continue;
				}
				if (MissionManager.Instance.GetMissionStateAtPos(j) == MissionState.Created || MissionManager.Instance.GetMissionStateAtPos(j) == MissionState.InProgress)
				{
					if (missionAtPos2.MissionTable.type != MissionTypeEnum.Tutorial)
					{
						missionRecycleRed[j].SetActive(true);
						missionRecycleRed[j].GetComponentInChildren<Text>().text = string.Format(Localization.Instance.GetLocalizedString("mission__complete_mission_cost_button"), missionAtPos2.MissionTable.skipValue);
					}
					else
					{
						missionTutoIcon[j].transform.parent.gameObject.SetActive(true);
					}
				}
				else
				{
					if (MissionManager.Instance.GetMissionStateAtPos(j) == MissionState.Resolved)
					{
						hasResolvedMission = true;
					}
				}
			}
			// Reach and Tap missions use the goal-indexed sprite; other actions use the
			// action-indexed sprite. For the six item-related actions, a non-empty setSpecific
			// card id replaces the icon with that card's item image when the card and image exist.
			// Closed or empty slots hide the icon.
			for (int k = 0; k < 3; k++)
			{
				missionImage[k].enabled = false;
				MissionItem missionAtPos3 = MissionManager.Instance.GetMissionAtPos(k);
				if (missionAtPos3 != null && missionAtPos3.state != MissionState.Closed)
				{
					missionImage[k].enabled = true;
					if (missionAtPos3.MissionTable.missionAction == MissionActionEnum.Reach || missionAtPos3.MissionTable.missionAction == MissionActionEnum.Tap)
					{
						missionImage[k].sprite = spriteByAugmentGoal[(int)missionAtPos3.MissionTable.missionGoal];
					}
					else
					{
						missionImage[k].sprite = spriteByAction[(int)missionAtPos3.MissionTable.missionAction];
					}
					if (missionAtPos3.MissionTable.missionAction == MissionActionEnum.Place || missionAtPos3.MissionTable.missionAction == MissionActionEnum.ConnectPath || missionAtPos3.MissionTable.missionAction == MissionActionEnum.CollectBuilding || missionAtPos3.MissionTable.missionAction == MissionActionEnum.Upgrade || missionAtPos3.MissionTable.missionAction == MissionActionEnum.AcquireCard || missionAtPos3.MissionTable.missionAction == MissionActionEnum.FixRide)
					{
						if (missionAtPos3.setSpecific != string.Empty)
						{
							BaseCardData cardByIdentificationName = CardDatabase.GetCardByIdentificationName(missionAtPos3.setSpecific);
							if (cardByIdentificationName != null)
							{
								Sprite image = cardByIdentificationName.GetImage("Items/ItemImages/");
								if (image)
								{
									missionImage[k].sprite = image;
								}
							}
						}
					}
				}
			}
			for (int l = 0; l < 3; l++)
			{
				MissionItem missionAtPos4 = MissionManager.Instance.GetMissionAtPos(l);
				if (missionAtPos4 != null && missionAtPos4.state != MissionState.Closed)
				{
					bar[l].gameObject.SetActive(true);
					// Fill is counter divided by needed as floats; for example, 3 of 4 gives 0.75.
					// The label clamps counter to needed, so 5 of 4 reads as 4 / 4.
					bar[l].size = (float)missionAtPos4.counter / (float)missionAtPos4.needed;
					// The label format follows the goal: percentages for PeepSatisfaction, park
					// value format for ParkValue, and currency format for every other goal.
					if (missionAtPos4.MissionTable.missionGoal == MissionGoalEnum.PeepSatisfaction)
					{
						barText[l].text = $"{Localization.Instance.StringFormatIntPercentage(Mathf.Min(missionAtPos4.counter, missionAtPos4.needed))} / {Localization.Instance.StringFormatIntPercentage(missionAtPos4.needed)}";
					}
					else if (missionAtPos4.MissionTable.missionGoal == MissionGoalEnum.ParkValue)
					{
						barText[l].text = $"{Localization.Instance.StringFormatParkValue(Mathf.Min(missionAtPos4.counter, missionAtPos4.needed))} / {Localization.Instance.StringFormatParkValue(missionAtPos4.needed)}";
					}
					else
					{
						barText[l].text = $"{Localization.Instance.StringFormatGameCurrency(Mathf.Min(missionAtPos4.counter, missionAtPos4.needed))} / {Localization.Instance.StringFormatGameCurrency(missionAtPos4.needed)}";
					}
				}
				else
				{
					bar[l].gameObject.SetActive(false);
				}
			}
			// Rewards are shown in priority order: card pack, then tickets, then coins. A slot
			// with none of these hides the reward icons and text. XP is shown separately whenever
			// rewardXp is positive.
			for (int m = 0; m < 3; m++)
			{
				MissionItem missionAtPos5 = MissionManager.Instance.GetMissionAtPos(m);
				if (missionAtPos5 != null && missionAtPos5.state != MissionState.Closed)
				{
					if (missionAtPos5.MissionTable.cardPack != string.Empty)
					{
						// Known reward pack ids map to icons 0–2, and unknown ids default to 0. A
						// sprite named like the pack's packIcon then overrides that choice, and if
						// several sprites match, the last one wins.
						int packIconIndex = 0;
						switch (missionAtPos5.MissionTable.cardPack)
						{
						case "Pack_Reward_Small":
							packIconIndex = 0;
							break;
						case "Pack_Reward_Medium":
							packIconIndex = 1;
							break;
						case "Pack_Reward_Large":
							packIconIndex = 2;
							break;
						}
						CardPack cardPackOfPackId = CardPack.GetCardPackOfPackId(missionAtPos5.MissionTable.cardPack);
						if (cardPackOfPackId != null)
						{
							string packIcon = cardPackOfPackId.packIcon;
							if (packIcon != null && packIcon != string.Empty)
							{
								for (int n = 0; n < spritePackIcon.Length; n++)
								{
									Sprite sprite = spritePackIcon[n];
									if (sprite.name == packIcon)
									{
										packIconIndex = n;
									}
								}
							}
						}
						rewardPack[m].sprite = spritePackIcon[packIconIndex];
						rewardPack[m].gameObject.SetActive(true);
						rewardTicket[m].gameObject.SetActive(false);
						rewardCoin[m].gameObject.SetActive(false);
						rewardText[m].enabled = true;
						// A pack shows its count prefixed with x, tickets show the raw number, and
						// coins use the currency formatter.
						rewardText[m].text = "x" + missionAtPos5.reward.ToString();
					}
					else if (missionAtPos5.MissionTable.tickets)
					{
						rewardPack[m].gameObject.SetActive(false);
						rewardTicket[m].gameObject.SetActive(true);
						rewardCoin[m].gameObject.SetActive(false);
						rewardText[m].enabled = true;
						rewardText[m].text = missionAtPos5.reward.ToString();
					}
					else if (missionAtPos5.MissionTable.coins)
					{
						rewardPack[m].gameObject.SetActive(false);
						rewardTicket[m].gameObject.SetActive(false);
						rewardCoin[m].gameObject.SetActive(true);
						rewardText[m].enabled = true;
						rewardText[m].text = Localization.Instance.StringFormatGameCurrency(missionAtPos5.reward);
					}
					else
					{
						rewardPack[m].gameObject.SetActive(false);
						rewardTicket[m].gameObject.SetActive(false);
						rewardCoin[m].gameObject.SetActive(false);
						rewardText[m].enabled = false;
					}
					if (missionAtPos5.MissionTable.rewardXp > 0)
					{
						xpIcon[m].gameObject.SetActive(true);
						xpText[m].enabled = true;
						xpText[m].text = "+" + missionAtPos5.MissionTable.rewardXp.ToString();
					}
					else
					{
						xpIcon[m].gameObject.SetActive(false);
						xpText[m].enabled = false;
					}
				}
				else
				{
					rewardPack[m].gameObject.SetActive(false);
					rewardTicket[m].gameObject.SetActive(false);
					rewardCoin[m].gameObject.SetActive(false);
					rewardText[m].enabled = false;
					xpIcon[m].gameObject.SetActive(false);
					xpText[m].enabled = false;
				}
			}
			// The parent of the prize background is shown only for an existing mission that is not
			// Closed.
			for (int p = 0; p < 3; p++)
			{
				missionPrizeCompleteBack[p].transform.parent.gameObject.SetActive(false);
				MissionItem missionAtPos6 = MissionManager.Instance.GetMissionAtPos(p);
				if (missionAtPos6 != null && missionAtPos6.state != MissionState.Closed)
				{
					missionPrizeCompleteBack[p].transform.parent.gameObject.SetActive(true);
				}
			}
		}
		// Runs after every rebuild, but returns at once while the bubble is closed.
		RefreshTimerLabel();
	}

	/// <summary>
	/// Writes countdowns for open, unresolved, non-tutorial missions with time left. Each failed
	/// check falls through to hiding the timer. Over an hour shows whole hours and minutes, e.g. 90
	/// minutes reads "1h 30m " plus the localized suffix. Under an hour shows minutes only. Under a
	/// minute leaves the text empty.
	/// </summary>
	public void RefreshTimerLabel()
	{
		if (!isActive)
		{
			return;
		}
		for (int i = 0; i < 3; i++)
		{
			MissionItem missionAtPos = MissionManager.Instance.GetMissionAtPos(i);
			if (missionAtPos != null && missionAtPos.state != MissionState.Closed && missionAtPos.state != MissionState.Resolved && missionAtPos.MissionTable.type != MissionTypeEnum.Tutorial)
			{
				TimeSpan? delta = MissionManager.Instance.GetDelta(i);
				if (delta.HasValue && delta.Value.TotalSeconds > 0.0)
				{
					missionTimer[i].enabled = true;
					missionTimer[i].text = string.Empty;
					if ((int)delta.Value.TotalHours > 0)
					{
						missionTimer[i].text += (int)delta.Value.TotalHours;
						missionTimer[i].text += "h ";
						missionTimer[i].text += delta.Value.Minutes;
						missionTimer[i].text += "m ";
					}
					else if (delta.Value.Minutes > 0)
					{
						missionTimer[i].text += delta.Value.Minutes;
						missionTimer[i].text += "m ";
					}
					if (delta.Value.Hours > 0 || delta.Value.Minutes > 0)
					{
						missionTimer[i].text += Localization.Instance.GetLocalizedString("view__mission_hud__mission_time_label_left");
					}
					// Skips the hide below for a slot whose timer was just written.
					continue;
				}
			}
			missionTimer[i].enabled = false;
		}
	}

	/// <summary>
	/// Button callbacks that map the three slots to positions 0–2.
	/// </summary>
	public void Mission1Pressed()
	{
		MissionPressed(0);
	}

	public void Mission2Pressed()
	{
		MissionPressed(1);
	}

	public void Mission3Pressed()
	{
		MissionPressed(2);
	}

	/// <summary>
	/// Claims the reward at pos. A pack reward needs the shared MainHUDView ceremony locks: if
	/// either lock is held, the claim is dropped; otherwise both are taken here before GiveReward,
	/// so a second pack claim cannot start meanwhile. Other rewards, and an empty slot, ignore the
	/// locks.
	/// </summary>
	public void MissionPressed(int pos)
	{
		bool canClaim = true;
		MissionItem missionAtPos = MissionManager.Instance.GetMissionAtPos(pos);
		if (missionAtPos != null && missionAtPos.MissionTable.cardPack != string.Empty)
		{
			if (MainHUDView.triggerOpenPackCeremonyLock || MainHUDView.ceremonyLock)
			{
				canClaim = false;
			}
			else
			{
				MainHUDView.triggerOpenPackCeremonyLock = true;
				MainHUDView.ceremonyLock = true;
			}
		}
		if (canClaim)
		{
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.ClaimReward);
			MissionManager.Instance.GiveReward(pos);
			Refresh();
		}
	}

	public void Recycle1Pressed()
	{
		RecyclePressed(0);
	}

	public void Recycle2Pressed()
	{
		RecyclePressed(1);
	}

	public void Recycle3Pressed()
	{
		RecyclePressed(2);
	}

	/// <summary>
	/// Completes the mission in that slot through MissionManager, using the same slot whose red
	/// recycle label shows the skip cost, and schedules a rebuild.
	/// </summary>
	public void RecyclePressed(int mission)
	{
		MissionManager.Instance.CompleteMission(mission);
		Refresh();
	}

	/// <summary>
	/// Dispatches MainHUDUIButtonPressed, then toggles the bubble. Does nothing when no bubble
	/// object is assigned.
	/// </summary>
	public void OpenCloseBubble()
	{
		if (bubble)
		{
			EventSystem.Dispatch(UIEvent.MainHUDUIButtonPressed);
			if (isActive)
			{
				CloseBubble();
			}
			else if (!isActive)
			{
				OpenBubble();
			}
		}
	}

	/// <summary>
	/// Closes the info panel and the thought bubbles view, saves missions, and sets isActive before
	/// Refresh so the next LateUpdate renders the slots. It then hides all three popups so none
	/// overlaps the open bubble.
	/// </summary>
	public void OpenBubble()
	{
		if (bubble && !isActive)
		{
			if (ViewManager.Instance.IsActiveView(ViewRegistry.INFO_PANEL))
			{
				ViewManager.Instance.RemoveView(ViewRegistry.INFO_PANEL);
			}
			if (ViewManager.Instance.IsActiveView(ViewRegistry.THOUGHT_BUBBLES_DISPLAY))
			{
				PeepsThoughtsDisplayManager.Instance.OnThoughtBubblesViewTapped();
			}
			MissionManager.Instance.SaveMission();
			isActive = true;
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupOpen);
			bubble.gameObject.SetActive(true);
			// The bubble always reopens on the mission tab.
			SelectTab(0);
			Refresh();
			popup.gameObject.SetActive(false);
			challengePopup.gameObject.SetActive(false);
			challengePopupProgress.gameObject.SetActive(false);
			EventSystem.Dispatch(UIEvent.MissionsButtonPressed);
		}
	}

	/// <summary>
	/// Switches tabs only when the index changes. The loop runs over panel, so categoryButton must
	/// be at least as long as panel, and titleLoc must cover tabIndex. The challenge tab's
	/// visibility is refreshed on each change, and the tab badges on every call.
	/// </summary>
	public void SelectTab(int tabIndex)
	{
		if (panel != null && categoryButton != null)
		{
			if (tabIndex != selectedTab)
			{
				selectedTab = tabIndex;
				int i = 0;
				for (int count = panel.Length; i < count; i++)
				{
					categoryButton[i].Refresh(i == tabIndex);
					panel[i].SetActive(i == tabIndex);
				}
				if (title)
				{
					title.text = Localization.Instance.GetLocalizedString(titleLoc[tabIndex]);
				}
				categoryButton[1].gameObject.SetActive(ChallengeManager.challengeParameters.isActive);
			}
			RefreshRedBadge();
		}
	}

	/// <summary>
	/// The mission tab badge counts slots that are Resolved or carry a new badge, each slot once;
	/// for example, one resolved slot and one new slot show 2. The challenge tab shows 1 for a New
	/// or Resolved challenge. The check icon appears when any mission or the challenge is resolved.
	/// </summary>
	public void RefreshRedBadge()
	{
		if (panel == null || categoryButton == null)
		{
			return;
		}
		int badgeCount = 0;
		int resolvedCount = 0;
		for (int i = 0; i < 3; i++)
		{
			MissionItem missionAtPos = MissionManager.Instance.GetMissionAtPos(i);
			MissionState? missionStateAtPos = MissionManager.Instance.GetMissionStateAtPos(i);
			// The state is nullable; a slot with a null state can add to the badge only through
			// hasNewBadge.
			if ((missionStateAtPos.GetValueOrDefault() == MissionState.Resolved && missionStateAtPos.HasValue) || (missionAtPos != null && missionAtPos.hasNewBadge))
			{
				badgeCount++;
			}
			missionStateAtPos = MissionManager.Instance.GetMissionStateAtPos(i);
			if (missionStateAtPos == MissionState.Resolved)
			{
				resolvedCount++;
			}
		}
		if (badgeCount > 0)
		{
			categoryButton[0].redBadgeText.text = badgeCount.ToString();
			categoryButton[0].redBadge.SetActive(true);
		}
		else
		{
			categoryButton[0].redBadgeText.text = string.Empty;
			categoryButton[0].redBadge.SetActive(false);
		}
		if (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved || ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New)
		{
			categoryButton[1].redBadgeText.text = "1";
			categoryButton[1].redBadge.SetActive(true);
		}
		else
		{
			categoryButton[1].redBadgeText.text = string.Empty;
			categoryButton[1].redBadge.SetActive(false);
		}
		if (resolvedCount > 0 || ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved)
		{
			check.gameObject.SetActive(true);
			check.enabled = true;
		}
		else
		{
			check.gameObject.SetActive(false);
			check.enabled = false;
		}
	}

	/// <summary>
	/// Clears every slot's new badge flag and saves before isActive goes false. The next rebuild's
	/// HUD badge therefore counts only badges raised afterwards, plus a New challenge. It then
	/// resets to the mission tab and dispatches NormalGameState.
	/// </summary>
	public void CloseBubble()
	{
		if (bubble && isActive)
		{
			for (int i = 0; i < 3; i++)
			{
				MissionItem missionAtPos = MissionManager.Instance.GetMissionAtPos(i);
				if (missionAtPos != null)
				{
					missionAtPos.hasNewBadge = false;
				}
			}
			MissionManager.Instance.SaveMission();
			isActive = false;
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.PopupClose);
			bubble.gameObject.SetActive(false);
			SelectTab(0);
			Refresh();
			EventSystem.Dispatch(GameStateEvent.NormalGameState);
		}
	}

	public void Update()
	{
		// MissionManager is ticked from here, but only while inPark, which HandleEvent sets.
		if (inPark)
		{
			MissionManager.Instance.Update();
		}
	}

	/// <summary>
	/// A pending rebuild replaces the timer refresh for that frame, since RefreshDirectly already
	/// ends with RefreshTimerLabel.
	/// </summary>
	public void LateUpdate()
	{
		if (needRefresh)
		{
			needRefresh = false;
			RefreshDirectly();
		}
		else
		{
			RefreshTimerLabel();
		}
	}

	/// <summary>
	/// Shows nothing while the bubble is open or a mission or challenge popup is visible. Position
	/// 3 is the challenge; other positions are mission slots. A popup starts only when LastPopup is
	/// null or differs from that mission's asset name or the current challenge id. Missions and the
	/// challenge share LastPopup, so showing one lets the other pop up again.
	/// </summary>
	public void OpenPopup(int pos)
	{
		if (isActive || popup.gameObject.activeSelf || challengePopup.gameObject.activeSelf)
		{
			return;
		}
		if (pos == 3)
		{
			if (LastPopup == null || (LastPopup != null && ChallengeManager.Instance.CurrentChallengeId != LastPopup))
			{
				popupCoroutine = DelayedOpenCloseChallengePopup();
				StartCoroutine(popupCoroutine);
			}
		}
		else
		{
			MissionItem missionAtPos = MissionManager.Instance.GetMissionAtPos(pos);
			if (missionAtPos != null && (LastPopup == null || (LastPopup != null && missionAtPos.assetName != LastPopup)))
			{
				popupCoroutine = DelayedOpenClosePopup(pos);
				StartCoroutine(popupCoroutine);
			}
		}
	}

	/// <summary>
	/// Hides the progress popup and forces a full rebuild, so the slot widgets hold current data
	/// even with the bubble closed. It then copies that slot's icon, text, bar, rewards and XP into
	/// the popup, records the mission in LastPopup, and hides the popup after four seconds.
	/// </summary>
	private IEnumerator DelayedOpenClosePopup(int pos)
	{
		challengePopupProgress.gameObject.SetActive(false);
		if (!isActive && !popup.gameObject.activeSelf && !challengePopup.gameObject.activeSelf)
		{
			RefreshDirectly(force: true);
			popupImage.sprite = missionImage[pos].sprite;
			popupImage.enabled = missionImage[pos].enabled;
			popupText.text = missionText[pos].text;
			popupText.enabled = missionText[pos].enabled;
			popupBar.gameObject.SetActive(bar[pos].gameObject.activeSelf);
			popupBar.size = bar[pos].size;
			popupBar.enabled = bar[pos].enabled;
			popupBarText.text = barText[pos].text;
			popupBarText.enabled = barText[pos].enabled;
			popupRewardPack.sprite = rewardPack[pos].sprite;
			popupRewardCoin.gameObject.SetActive(rewardCoin[pos].gameObject.activeSelf);
			popupRewardTicket.gameObject.SetActive(rewardTicket[pos].gameObject.activeSelf);
			popupRewardPack.gameObject.SetActive(rewardPack[pos].gameObject.activeSelf);
			popupRewardCoin.enabled = rewardCoin[pos].enabled;
			popupRewardTicket.enabled = rewardTicket[pos].enabled;
			popupRewardPack.enabled = rewardPack[pos].enabled;
			popupRewardText.text = rewardText[pos].text;
			popupRewardText.enabled = rewardText[pos].enabled;
			popupXpIcon.sprite = xpIcon[pos].sprite;
			popupXpIcon.enabled = xpIcon[pos].enabled;
			popupXpText.text = xpText[pos].text;
			popupXpText.enabled = xpText[pos].enabled;
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MissionNotif);
			popup.gameObject.SetActive(true);
			MissionItem mission = MissionManager.Instance.GetMissionAtPos(pos);
			if (mission != null)
			{
				LastPopup = mission.assetName;
			}
			else
			{
				LastPopup = null;
			}
			yield return waitFor4SecondsInstance;
			popup.gameObject.SetActive(false);
		}
		yield return null;
	}

	/// <summary>
	/// Challenge version of the mission popup: it refreshes the tab badges, shows the challenge
	/// popup for four seconds and records the challenge id in LastPopup.
	/// </summary>
	private IEnumerator DelayedOpenCloseChallengePopup()
	{
		challengePopupProgress.gameObject.SetActive(false);
		if (!isActive && !popup.gameObject.activeSelf && !challengePopup.gameObject.activeSelf)
		{
			RefreshRedBadge();
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.MissionNotif);
			challengePopup.gameObject.SetActive(true);
			LastPopup = ChallengeManager.Instance.CurrentChallengeId;
			yield return waitFor4SecondsInstance;
			challengePopup.gameObject.SetActive(false);
		}
		yield return null;
	}

	/// <summary>
	/// Started once from Start. For a New, InProgress or Resolved challenge, it waits one frame,
	/// plus four more seconds (the time a popup stays up) when LastPopup is set. It then shows the
	/// progress popup for 60 seconds, but only if nothing else is open and the challenge is still
	/// in one of those states. Opening the bubble or another popup hides it early.
	/// </summary>
	private IEnumerator DelayedOpenCloseChallengePopupProgress()
	{
		if (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New || ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.InProgress || ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved)
		{
			yield return null;
			if (LastPopup != null)
			{
				yield return waitFor4SecondsInstance;
			}
			if (!isActive && !popup.gameObject.activeSelf && !challengePopup.gameObject.activeSelf && !challengePopupProgress.gameObject.activeSelf && (ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.New || ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.InProgress || ChallengeManager.Instance.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved))
			{
				challengePopupProgress.gameObject.SetActive(true);
				yield return waitFor60SecondsInstance;
				challengePopupProgress.gameObject.SetActive(false);
			}
		}
		yield return null;
	}

	private void OnDisable()
	{
		// The stopped coroutine can no longer reach its own hide step, so the mission popup is
		// hidden here directly.
		if (popupCoroutine != null)
		{
			StopCoroutine(popupCoroutine);
		}
		popup.gameObject.SetActive(false);
	}

	public void OnDestroy()
	{
		EventSystem.Unregister(this, typeof(GameStateEvent));
	}

	/// <summary>
	/// Only ParkEntered sets inPark true, by breaking out to the assignment after the switch.
	/// ParkExited clears it, and other GameStateEvents leave it unchanged.
	/// </summary>
	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (gameEvent is GameStateEvent)
		{
			switch ((GameStateEvent)gameEvent)
			{
			case GameStateEvent.ParkEntered:
				break;
			case GameStateEvent.ParkExited:
				inPark = false;
				return;
			default:
				return;
			}
			inPark = true;
		}
	}
}
