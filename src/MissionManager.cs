using System;
using System.Collections.Generic;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using UnityEngine;

/// <summary>
/// The player's three mission slots. Missions come from the Missions table: the tutorial ones
/// first, in table order, then random ones of the player's level. Progress comes from the
/// MissionEnum.Mission events (a MissionActionGoal each); Reach goals follow the park's
/// satisfaction or value. A done mission waits for its reward to be claimed; a timed one that runs
/// out is replaced. Slot 3 stands for the challenge in LastResolvedPos.
/// </summary>
public class MissionManager : IEventObserver
{
	private const int SLOT_COUNT = 3;
	private const string MISSIONS_TABLE = "Missions";

	/// <summary>
	/// The slot resolved last, whose popup the HUD shows; -1 for none, 3 for the challenge.
	/// </summary>
	public static int LastResolvedPos = -1;

	private static MissionManager instance;
	private static List<MissionTable> missionTables;

	private MissionItem[] missions = new MissionItem[SLOT_COUNT];
	private List<string> completedTutorialMissions = new List<string>();
	private bool isLoaded;
	private float nextReachCheckTime;

	public static MissionManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new MissionManager();
			}
			return instance;
		}
	}

	private MissionManager()
	{
		EventSystem.Register(this, typeof(MissionEnum));
	}

	public MissionItem[] Missions
	{
		get { return missions; }
	}

	public List<string> CompletedTutorialMissions
	{
		get { return completedTutorialMissions; }
	}

	#region Table

	/// <summary>
	/// The row of that name, or null.
	/// </summary>
	public static MissionTable GetMissionTable(string assetName)
	{
		List<MissionTable> tables = GetMissionTables();
		for (int i = 0; i < tables.Count; i++)
		{
			if (tables[i].assetName == assetName)
			{
				return tables[i];
			}
		}
		return null;
	}

	private static List<MissionTable> GetMissionTables()
	{
		if (missionTables == null)
		{
			missionTables = GameDataManager.GetListFromDatabase<MissionTable>(MISSIONS_TABLE) ?? new List<MissionTable>();
		}
		return missionTables;
	}

	#endregion

	#region Load and save

	public void Load()
	{
		MissionSaveData data = MissionSaveData.LoadSaveData();
		missions = new MissionItem[SLOT_COUNT];
		completedTutorialMissions = new List<string>();
		if (data != null)
		{
			if (data.completedTutorialMissions != null)
			{
				completedTutorialMissions.AddRange(data.completedTutorialMissions);
			}
			if (data.missions != null)
			{
				for (int i = 0; i < SLOT_COUNT && i < data.missions.Count; i++)
				{
					MissionItem item = data.missions[i];
					// A slot saved empty, or holding a mission that left the table, is refilled.
					if (item != null && !string.IsNullOrEmpty(item.assetName) && item.MissionTable != null)
					{
						missions[i] = item;
					}
				}
			}
		}
		isLoaded = true;
		FillEmptySlots();
		SaveMission();
	}

	public void SaveMission()
	{
		if (!isLoaded)
		{
			return;
		}
		MissionSaveData.CreateSaveDataObject(this).Save();
	}

	public void Dispose()
	{
		EventSystem.Unregister(this, typeof(MissionEnum));
		instance = null;
	}

	#endregion

	#region Slots

	public MissionItem GetMissionAtPos(int pos)
	{
		if (pos < 0 || pos >= SLOT_COUNT)
		{
			return null;
		}
		return missions[pos];
	}

	public MissionState? GetMissionStateAtPos(int pos)
	{
		MissionItem item = GetMissionAtPos(pos);
		if (item == null)
		{
			return null;
		}
		return item.state;
	}

	/// <summary>
	/// The mission's text: {0} is the amount needed, {1} the name of its card.
	/// </summary>
	public string GetMissionDisplayNameAtPos(int pos)
	{
		MissionItem item = GetMissionAtPos(pos);
		if (item == null || item.MissionTable == null)
		{
			return string.Empty;
		}
		Localization localization = Localization.Instance;
		string cardName = string.Empty;
		if (!string.IsNullOrEmpty(item.setSpecific))
		{
			BaseCardData card = CardDatabase.GetCardByIdentificationName(item.setSpecific);
			cardName = card != null ? localization.GetLocalizedString(card.locNameId) : item.setSpecific;
		}
		else if (!string.IsNullOrEmpty(item.MissionTable.filter))
		{
			cardName = item.MissionTable.filter;
		}
		string text = localization.GetLocalizedString(item.MissionTable.locId);
		try
		{
			return string.Format(text, FormatAmount(item, item.needed), cardName);
		}
		catch (FormatException)
		{
			return text;
		}
	}

	/// <summary>
	/// Time left on a timed mission, or null for one without a time limit.
	/// </summary>
	public TimeSpan? GetDelta(int pos)
	{
		MissionItem item = GetMissionAtPos(pos);
		if (item == null)
		{
			return null;
		}
		DateTime? end = item.EndDateTime;
		DateTime? now = TimeManager.Instance.GetDateTime();
		if (!end.HasValue || !now.HasValue)
		{
			return null;
		}
		return end.Value - now.Value;
	}

	/// <summary>
	/// Per frame while in the park: follows the Reach goals, replaces timed missions that ran out
	/// and refills rewarded slots.
	/// </summary>
	public void Update()
	{
		if (!isLoaded)
		{
			return;
		}
		bool changed = false;
		if (Time.time >= nextReachCheckTime)
		{
			nextReachCheckTime = Time.time + 1f;
			for (int i = 0; i < SLOT_COUNT; i++)
			{
				changed |= UpdateReachGoal(i);
			}
		}
		for (int i = 0; i < SLOT_COUNT; i++)
		{
			MissionItem item = missions[i];
			if (item == null)
			{
				continue;
			}
			if (item.state == MissionState.Closed)
			{
				missions[i] = null;
				changed = true;
			}
			else if (item.state != MissionState.Resolved)
			{
				// A timed mission given while the time was unknown starts its clock once it is known.
				if (string.IsNullOrEmpty(item.startDateTime) && item.MissionTable != null && item.MissionTable.duration > 0f)
				{
					DateTime? now = TimeManager.Instance.GetDateTime();
					if (now.HasValue)
					{
						item.startDateTime = JsonUtilityX.DateTime2String(now);
						changed = true;
					}
				}
				TimeSpan? delta = GetDelta(i);
				if (delta.HasValue && delta.Value.TotalSeconds <= 0.0)
				{
					missions[i] = null;
					changed = true;
				}
			}
		}
		if (changed)
		{
			FillEmptySlots();
			SaveMission();
			RefreshMissionUi();
		}
	}

	private void FillEmptySlots()
	{
		for (int i = 0; i < SLOT_COUNT; i++)
		{
			if (missions[i] == null)
			{
				MissionTable row = PickNextMission();
				if (row != null)
				{
					missions[i] = new MissionItem(row, TimeManager.Instance.GetDateTime());
				}
			}
		}
	}

	/// <summary>
	/// The first tutorial mission not yet done, else a random mission of the player's level that
	/// no slot holds; null when there is none.
	/// </summary>
	private MissionTable PickNextMission()
	{
		List<MissionTable> tables = GetMissionTables();
		int level = Account.Instance.PlayerLevel;
		for (int i = 0; i < tables.Count; i++)
		{
			MissionTable row = tables[i];
			if (row.type == MissionTypeEnum.Tutorial && row.levelMin <= level && !completedTutorialMissions.Contains(row.assetName) && !IsInSlot(row.assetName))
			{
				return row;
			}
		}
		List<MissionTable> candidates = new List<MissionTable>();
		for (int i = 0; i < tables.Count; i++)
		{
			MissionTable row = tables[i];
			if (row.type != MissionTypeEnum.Tutorial && row.levelMin <= level && !IsInSlot(row.assetName))
			{
				candidates.Add(row);
			}
		}
		if (candidates.Count == 0)
		{
			return null;
		}
		return candidates[UnityEngine.Random.Range(0, candidates.Count)];
	}

	private bool IsInSlot(string assetName)
	{
		for (int i = 0; i < SLOT_COUNT; i++)
		{
			if (missions[i] != null && missions[i].assetName == assetName)
			{
				return true;
			}
		}
		return false;
	}

	#endregion

	#region Progress

	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (!(gameEvent is MissionEnum) || !isLoaded)
		{
			return;
		}
		MissionActionGoal goal = data as MissionActionGoal;
		if (goal == null)
		{
			return;
		}
		bool changed = false;
		for (int i = 0; i < SLOT_COUNT; i++)
		{
			MissionItem item = missions[i];
			if (item == null || item.state == MissionState.Resolved || item.state == MissionState.Closed || item.MissionTable == null)
			{
				continue;
			}
			if (Matches(item, goal))
			{
				AddProgress(i, goal.amount);
				changed = true;
			}
		}
		if (changed)
		{
			SaveMission();
			RefreshMissionUi();
		}
	}

	/// <summary>
	/// An action counts for a mission of the same action whose goal it meets: coins for coins,
	/// tickets for tickets, and for a card goal the card, filter or any card as the row asks.
	/// </summary>
	private static bool Matches(MissionItem item, MissionActionGoal goal)
	{
		MissionTable row = item.MissionTable;
		if (row.missionAction != goal.missionAction)
		{
			return false;
		}
		switch (row.missionGoal)
		{
		case MissionGoalEnum.Any:
			return true;
		case MissionGoalEnum.Coins:
		case MissionGoalEnum.Ticket:
			return goal.missionGoal == row.missionGoal;
		case MissionGoalEnum.Specific:
			if (goal.missionGoal != MissionGoalEnum.Specific)
			{
				return false;
			}
			if (!string.IsNullOrEmpty(item.setSpecific) && item.setSpecific != goal.id)
			{
				return false;
			}
			if (!string.IsNullOrEmpty(row.filter) && row.filter != goal.filter && row.filter != goal.mainFilter)
			{
				return false;
			}
			return true;
		default:
			// Reach goals follow the park, not actions.
			return false;
		}
	}

	private void AddProgress(int pos, int amount)
	{
		MissionItem item = missions[pos];
		item.counter = Mathf.Max(0, item.counter + amount);
		UpdateState(pos);
	}

	private bool UpdateReachGoal(int pos)
	{
		MissionItem item = missions[pos];
		if (item == null || item.MissionTable == null || item.MissionTable.missionAction != MissionActionEnum.Reach || item.state == MissionState.Resolved || item.state == MissionState.Closed)
		{
			return false;
		}
		int value;
		switch (item.MissionTable.missionGoal)
		{
		case MissionGoalEnum.PeepSatisfaction:
			value = Mathf.RoundToInt(SimulationManager.Instance.GetPeepsSatisfaction(true));
			break;
		case MissionGoalEnum.ParkValue:
			value = Mathf.RoundToInt(SimulationManager.Instance.ParkValue);
			break;
		default:
			return false;
		}
		if (value == item.counter)
		{
			return false;
		}
		item.counter = value;
		UpdateState(pos);
		return true;
	}

	private void UpdateState(int pos)
	{
		MissionItem item = missions[pos];
		if (item.counter >= item.needed)
		{
			Resolve(pos);
		}
		else if (item.counter > 0 && item.state == MissionState.Created)
		{
			item.state = MissionState.InProgress;
		}
	}

	private void Resolve(int pos)
	{
		MissionItem item = missions[pos];
		item.counter = Mathf.Max(item.counter, item.needed);
		item.state = MissionState.Resolved;
		LastResolvedPos = pos;
		Mission missionUi = UnityEngine.Object.FindObjectOfType<Mission>();
		if (missionUi)
		{
			missionUi.Refresh();
			missionUi.OpenPopup(pos);
		}
	}

	/// <summary>
	/// Skips a running timed mission for its price in tickets (the shop is offered when the
	/// player has too few); the mission is then done and its reward can be claimed.
	/// </summary>
	public void CompleteMission(int pos)
	{
		MissionItem item = GetMissionAtPos(pos);
		if (item == null || item.MissionTable == null || item.MissionTable.type == MissionTypeEnum.Tutorial)
		{
			return;
		}
		if (item.state != MissionState.Created && item.state != MissionState.InProgress)
		{
			return;
		}
		if (!Wallet.Instance.ConsumeHardCurrency(item.MissionTable.skipValue))
		{
			return;
		}
		Resolve(pos);
		SaveMission();
	}

	/// <summary>
	/// Gives a done mission's reward and closes it; its slot gets a new mission on the next update.
	/// A pack reward opens through the pack ceremony, which releases the ceremony locks the HUD
	/// took when the reward was claimed.
	/// </summary>
	public void GiveReward(int pos)
	{
		MissionItem item = GetMissionAtPos(pos);
		if (item == null || item.state != MissionState.Resolved || item.MissionTable == null)
		{
			ReleaseCeremonyLocks(item);
			return;
		}
		MissionTable row = item.MissionTable;
		item.state = MissionState.Closed;
		item.hasNewBadge = false;
		if (row.type == MissionTypeEnum.Tutorial && !completedTutorialMissions.Contains(row.assetName))
		{
			completedTutorialMissions.Add(row.assetName);
		}
		if (LastResolvedPos == pos)
		{
			LastResolvedPos = -1;
		}

		Mission missionUi = UnityEngine.Object.FindObjectOfType<Mission>();
		bool playEffects = missionUi && CelebrationManager.celebrationFXManager != null;
		if (!string.IsNullOrEmpty(row.cardPack))
		{
			GivePacks(row.cardPack, Mathf.Max(1, item.reward));
		}
		else if (row.tickets)
		{
			int last = Wallet.Instance.HardCurrency;
			Wallet.Instance.AddHardCurrency(item.reward);
			if (playEffects)
			{
				missionUi.StartTicketCeremony(pos, last, Wallet.Instance.HardCurrency);
			}
		}
		else if (row.coins)
		{
			int last = Wallet.Instance.SoftCurrency;
			Wallet.Instance.AddSoftCurrency(item.reward);
			if (playEffects)
			{
				missionUi.StartCoinCeremony(pos, last, Wallet.Instance.SoftCurrency);
			}
		}
		if (row.rewardXp > 0)
		{
			Account.Instance.AddXP(row.rewardXp);
			if (playEffects)
			{
				missionUi.StartXpCeremony(pos);
			}
		}
		SaveMission();
	}

	/// <summary>
	/// The first pack opens with the ceremony at once (it takes over the ceremony locks the HUD
	/// took for the claim; deferred, it would wait for a level-up that waits for those locks);
	/// further ones go straight into the inventory.
	/// </summary>
	private static void GivePacks(string packId, int count)
	{
		CardPack template = CardPack.GetCardPackOfPackId(packId);
		if (template == null)
		{
			MainHUDView.triggerOpenPackCeremonyLock = false;
			MainHUDView.ceremonyLock = false;
			return;
		}
		for (int i = 1; i < count; i++)
		{
			CardPack extra = new CardPack();
			extra.Generate(template);
			extra.OpenPack();
		}
		CardPack pack = new CardPack();
		pack.Generate(template);
		EventSystem.Dispatch(UIEvent.OpenPackPressed, pack, false);
	}

	/// <summary>
	/// The HUD takes both ceremony locks before claiming a pack reward; when no pack follows they
	/// are given back here.
	/// </summary>
	private static void ReleaseCeremonyLocks(MissionItem item)
	{
		if (item != null && item.MissionTable != null && !string.IsNullOrEmpty(item.MissionTable.cardPack))
		{
			MainHUDView.triggerOpenPackCeremonyLock = false;
			MainHUDView.ceremonyLock = false;
		}
	}

	/// <summary>
	/// Opens or closes the missions bubble of the HUD.
	/// </summary>
	public void OpenCloseBubble()
	{
		Mission missionUi = UnityEngine.Object.FindObjectOfType<Mission>();
		if (missionUi)
		{
			missionUi.OpenCloseBubble();
		}
	}

	private static void RefreshMissionUi()
	{
		Mission missionUi = UnityEngine.Object.FindObjectOfType<Mission>();
		if (missionUi)
		{
			missionUi.Refresh();
		}
	}

	private static string FormatAmount(MissionItem item, int amount)
	{
		Localization localization = Localization.Instance;
		switch (item.MissionTable.missionGoal)
		{
		case MissionGoalEnum.PeepSatisfaction:
			return localization.StringFormatIntPercentage(amount);
		case MissionGoalEnum.ParkValue:
			return localization.StringFormatParkValue(amount);
		default:
			return localization.StringFormatGameCurrency(amount);
		}
	}

	#endregion
}
