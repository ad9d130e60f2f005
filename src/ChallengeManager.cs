using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.UI;
using UnityEngine;

/// <summary>
/// The timed coaster challenge. Every period of the ChallengeParameters a new challenge starts,
/// taking the Challenges rows in turn. The player builds a coaster of the challenge's type; each
/// test run of a coaster measures the park's coasters against the challenge's bounds, and the
/// challenge is resolved once one meets them all. Its reward is then claimed. The widgets listen
/// to OnTrigger to redraw.
/// </summary>
public class ChallengeManager
{
	public enum ChallengeState
	{
		New,
		InProgress,
		Resolved,
		Claimed
	}

	public enum ChallengeViewCommand
	{
		UpdateChallengeCommand
	}

	public class CustomEventArgs : EventArgs
	{
		public ChallengeViewCommand command;

		public CustomEventArgs(ChallengeViewCommand command)
		{
			this.command = command;
		}
	}

	private const string CHALLENGES_TABLE = "Challenges";
	private const string PARAMETERS_TABLE = "ChallengeParameters";
	private const float CHECK_INTERVAL_SECONDS = 60f;

	public static ChallengeParameters challengeParameters = new ChallengeParameters();

	private static ChallengeManager instance;

	public event EventHandler<CustomEventArgs> OnTrigger;

	/// <summary>
	/// True once the coasters have been measured against the current challenge; the widgets show
	/// the measures and pass/fail marks only then.
	/// </summary>
	public bool isVerified;

	#region Measures of the challenge coaster

	public int currentInversionCount;
	public int currentDropCount;
	public int currentInsertCount;
	public int currentE;
	public int currentI;
	public int currentN;
	public float currentAirTimeCount;
	public float currentMinSpeed;
	public float currentMaxSpeed;
	public float currentAverageSpeed;
	public float currentMinHeight;
	public float currentMaxHeight;
	public float currentAverageHeight;
	public float currentMinBank;
	public float currentMaxBank;
	public float currentAverageBank;
	public float currentLength;
	public float currentDuration;
	public bool currentStationModifier;
	public bool currentTrainModifier;
	public int[] currentRequiredSpecialAmount = new int[ChallengeTable.REQUIRED_SPECIAL_COUNT];

	#endregion

	#region Checks (an unset bound passes)

	public bool IsCoasterTypeValid = true;
	public bool IsMinInversionCountValid = true;
	public bool IsMaxInversionCountValid = true;
	public bool IsMinDropCountValid = true;
	public bool IsMaxDropCountValid = true;
	public bool IsMinAirTimeCountValid = true;
	public bool IsMaxAirTimeCountValid = true;
	public bool IsMinSpeedValid = true;
	public bool IsMaxSpeedValid = true;
	public bool IsMinAverageSpeedValid = true;
	public bool IsMaxAverageSpeedValid = true;
	public bool IsMinHeightValid = true;
	public bool IsMaxHeightValid = true;
	public bool IsMinAverageHeightValid = true;
	public bool IsMaxAverageHeightValid = true;
	public bool IsMinBankValid = true;
	public bool IsMaxBankValid = true;
	public bool IsMinAverageBankValid = true;
	public bool IsMaxAverageBankValid = true;
	public bool IsMinLengthValid = true;
	public bool IsMaxLengthValid = true;
	public bool IsMinDurationValid = true;
	public bool IsMaxDurationValid = true;
	public bool IsMinEValid = true;
	public bool IsMaxEValid = true;
	public bool IsMinIValid = true;
	public bool IsMaxIValid = true;
	public bool IsMinNValid = true;
	public bool IsMaxNValid = true;
	public bool IsMinInsertCountValid = true;
	public bool IsMaxInsertCountValid = true;
	public bool IsStationModifierValid = true;
	public bool IsTrainModifierValid = true;
	public bool[] IsRequiredSpecialIdValid = new bool[] { true, true, true };
	public bool[] IsRequiredSpecialAmountValid = new bool[] { true, true, true };

	#endregion

	private List<ChallengeTable> challenges = new List<ChallengeTable>();
	private ChallengeTable currentChallenge;
	private string currentChallengeId = string.Empty;
	private DateTime? currentChallengeEnd;
	private ChallengeState currentChallengeState = ChallengeState.Claimed;
	private bool announced;
	private bool isLoaded;
	private CoasterBrick challengeCoaster;
	private IEnumerator checkRoutine;

	public static ChallengeManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ChallengeManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// The running challenge's id (its row and period), or empty when none runs.
	/// </summary>
	public string CurrentChallengeId
	{
		get { return currentChallengeId; }
	}

	/// <summary>
	/// Where the running challenge stands; Claimed when none runs, so nothing asks for attention.
	/// </summary>
	public ChallengeState CurrentChallengeState
	{
		get { return currentChallenge != null ? currentChallengeState : ChallengeState.Claimed; }
	}

	public bool Announced
	{
		get { return announced; }
	}

	#region Life cycle

	public void Initialize()
	{
		challengeParameters = GameDataManager.GetInstanceFromDatabase<ChallengeParameters>(PARAMETERS_TABLE) ?? new ChallengeParameters();
		challenges = GameDataManager.GetListFromDatabase<ChallengeTable>(CHALLENGES_TABLE) ?? new List<ChallengeTable>();

		ChallengeSaveData data = ChallengeSaveData.LoadSaveData();
		if (data != null)
		{
			currentChallengeId = data.challengeId ?? string.Empty;
			currentChallengeState = data.state;
			announced = data.announced;
		}
		isLoaded = true;
		UpdateCurrentChallenge();
		Save();

		checkRoutine = CheckForNewChallenge();
		CoroutineRunner.RunCoroutine(checkRoutine);
	}

	public void Dispose()
	{
		if (checkRoutine != null)
		{
			CoroutineRunner.StopCoroutine(checkRoutine);
			checkRoutine = null;
		}
		OnTrigger = null;
		instance = null;
	}

	private void Save()
	{
		if (isLoaded)
		{
			ChallengeSaveData.CreateSaveDataObject(this).Save();
		}
	}

	/// <summary>
	/// Once the park exists, and then every minute: a challenge that started since the last look
	/// is announced.
	/// </summary>
	private IEnumerator CheckForNewChallenge()
	{
		WaitForSeconds wait = new WaitForSeconds(CHECK_INTERVAL_SECONDS);
		// The park's managers are all up once the park exists.
		while (!ParkManager.currentPark)
		{
			yield return null;
		}
		while (true)
		{
			RefreshChallenge();
			yield return wait;
		}
	}

	#endregion

	#region Current challenge

	public ChallengeTable GetCurrentChallenge()
	{
		return currentChallenge;
	}

	public bool IsLocked()
	{
		return challengeParameters.isActive && Account.Instance.PlayerLevel < GetLevelMin();
	}

	/// <summary>
	/// The level the challenges open at.
	/// </summary>
	public int GetLevelMin()
	{
		return challengeParameters.levelMin;
	}

	/// <summary>
	/// Time left on the running challenge, or null when none runs or the time is unknown.
	/// </summary>
	public TimeSpan? GetDelta()
	{
		DateTime? now = TimeManager.Instance.GetDateTime();
		if (currentChallenge == null || !currentChallengeEnd.HasValue || !now.HasValue)
		{
			return null;
		}
		TimeSpan delta = currentChallengeEnd.Value - AsUtc(now.Value);
		return delta.TotalSeconds > 0.0 ? delta : TimeSpan.Zero;
	}

	/// <summary>
	/// Moves on to the challenge of the current period if it changed (a new one starts New and
	/// unverified, and is announced), then has the widgets redraw.
	/// </summary>
	public void RefreshChallenge()
	{
		if (!isLoaded)
		{
			return;
		}
		UpdateCurrentChallenge();
		if (currentChallenge != null && !announced)
		{
			announced = true;
			Save();
			EventSystem.Dispatch(UIEvent.StartNewChallenge);
		}
		Trigger();
	}

	/// <summary>
	/// A new challenge the player has looked at is no longer new.
	/// </summary>
	public void SetInProgress()
	{
		if (currentChallenge != null && currentChallengeState == ChallengeState.New)
		{
			currentChallengeState = ChallengeState.InProgress;
			Save();
			Trigger();
		}
	}

	/// <summary>
	/// The challenge of the current period, from the server clock; none while challenges are off,
	/// locked, or the time is unknown.
	/// </summary>
	private void UpdateCurrentChallenge()
	{
		long? period = GetPeriod();
		ChallengeTable row = GetChallengeOfPeriod(period);
		if (row == null || IsLocked())
		{
			currentChallenge = null;
			currentChallengeEnd = null;
			return;
		}
		DateTime startUtc = AsUtc(JsonUtilityX.String2DateTime(challengeParameters.startDateTime).Value);
		string id = row.identificationName + "_" + period.Value;

		currentChallenge = row;
		currentChallengeEnd = startUtc.AddHours((period.Value + 1) * (double)challengeParameters.durationHours);
		if (id != currentChallengeId)
		{
			currentChallengeId = id;
			currentChallengeState = ChallengeState.New;
			announced = false;
			isVerified = false;
			challengeCoaster = null;
			if (MissionManager.LastResolvedPos == 3)
			{
				MissionManager.LastResolvedPos = -1;
			}
			Save();
		}
	}

	/// <summary>
	/// The number of the challenge period now, counted from the parameters' start; null while
	/// challenges are off or the time is unknown.
	/// </summary>
	private long? GetPeriod()
	{
		DateTime? now = TimeManager.Instance.GetDateTime();
		DateTime? start = JsonUtilityX.String2DateTime(challengeParameters.startDateTime);
		if (!challengeParameters.isActive || challenges.Count == 0 || !now.HasValue || !start.HasValue || challengeParameters.durationHours <= 0f)
		{
			return null;
		}
		double hours = (AsUtc(now.Value) - AsUtc(start.Value)).TotalHours;
		return hours > 0.0 ? (long)Math.Floor(hours / challengeParameters.durationHours) : 0L;
	}

	/// <summary>
	/// The server's clock is UTC; a time without a kind is taken as UTC.
	/// </summary>
	private static DateTime AsUtc(DateTime time)
	{
		return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
	}

	/// <summary>
	/// The Challenges rows are taken in turn, one per period.
	/// </summary>
	private ChallengeTable GetChallengeOfPeriod(long? period)
	{
		if (!period.HasValue || challenges.Count == 0)
		{
			return null;
		}
		return challenges[(int)(period.Value % challenges.Count)];
	}

	private void Trigger()
	{
		EventHandler<CustomEventArgs> handler = OnTrigger;
		if (handler != null)
		{
			handler(this, new CustomEventArgs(ChallengeViewCommand.UpdateChallengeCommand));
		}
	}

	#endregion

	#region Coaster

	/// <summary>
	/// The coaster the challenge looks at: the one last measured, else the first of the
	/// challenge's type in the park; null when the park has none.
	/// </summary>
	public CoasterBrick GetCoaster()
	{
		if (challengeCoaster != null && challengeCoaster.entity != null && challengeCoaster.entity.construction != null)
		{
			return challengeCoaster;
		}
		challengeCoaster = null;
		List<CoasterBrick> coasters = GetParkCoasters();
		return coasters.Count > 0 ? coasters[0] : null;
	}

	/// <summary>
	/// The card of the challenge's coaster type, or null.
	/// </summary>
	public BaseCoasterData GetCoasterData()
	{
		if (currentChallenge == null || currentChallenge.coasterType == CoasterTypeEnum.None)
		{
			return null;
		}
		List<BYOCoasterData> coasters = CardDatabase.BYOCoasterDatabase;
		for (int i = 0; coasters != null && i < coasters.Count; i++)
		{
			if (coasters[i].GetCoasterType() == currentChallenge.coasterType)
			{
				return coasters[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The park's coasters of the challenge's type.
	/// </summary>
	private List<CoasterBrick> GetParkCoasters()
	{
		List<CoasterBrick> coasters = new List<CoasterBrick>();
		if (currentChallenge == null || !ParkManager.currentPark)
		{
			return coasters;
		}
		List<ParkEntity> entities = ParkManager.currentPark.GetParkEntitiesAsList();
		for (int i = 0; entities != null && i < entities.Count; i++)
		{
			ParkEntity entity = entities[i];
			if (entity == null || entity.construction == null)
			{
				continue;
			}
			CoasterBrick brick = entity.construction.GetBrick<CoasterBrick>();
			if (brick != null && IsOfChallengeType(brick))
			{
				coasters.Add(brick);
			}
		}
		return coasters;
	}

	private bool IsOfChallengeType(CoasterBrick brick)
	{
		return currentChallenge.coasterType == CoasterTypeEnum.None || (brick.baseCoasterData != null && brick.baseCoasterData.GetCoasterType() == currentChallenge.coasterType);
	}

	/// <summary>
	/// After a test run: measures the park's coasters of the challenge's type and keeps the one
	/// that meets the most bounds. When one meets them all, a running challenge is resolved.
	/// </summary>
	public void TestCoaster()
	{
		UpdateCurrentChallenge();
		if (currentChallenge == null)
		{
			return;
		}
		CoasterBrick best = null;
		int bestScore = -1;
		List<CoasterBrick> coasters = GetParkCoasters();
		for (int i = 0; i < coasters.Count; i++)
		{
			if (!coasters[i].TrackLayoutParameters.completed)
			{
				continue;
			}
			Measure(coasters[i]);
			int score = CountValidChecks();
			if (score > bestScore)
			{
				best = coasters[i];
				bestScore = score;
			}
		}
		if (best == null)
		{
			return;
		}
		challengeCoaster = best;
		Measure(best);
		isVerified = true;
		if (AllChecksValid() && (currentChallengeState == ChallengeState.New || currentChallengeState == ChallengeState.InProgress))
		{
			currentChallengeState = ChallengeState.Resolved;
			MissionManager.LastResolvedPos = 3;
			Save();
			Mission missionUi = UnityEngine.Object.FindObjectOfType<Mission>();
			if (missionUi)
			{
				missionUi.Refresh();
				missionUi.OpenPopup(3);
			}
		}
		Trigger();
	}

	private void Measure(CoasterBrick brick)
	{
		ChallengeTable c = currentChallenge;
		Train.TrackLayoutParameters layout = brick.TrackLayoutParameters;

		currentInversionCount = brick.GetNumberOfInversions();
		currentDropCount = layout.drops;
		currentInsertCount = brick.GetNumberOfSpecialInserts();
		currentE = brick.Excitement;
		currentI = brick.Intensity;
		currentN = brick.Nausea;
		currentAirTimeCount = layout.airTime;
		currentMinSpeed = layout.minSpeed;
		currentMaxSpeed = layout.maxSpeed;
		currentAverageSpeed = layout.averageSpeed;
		currentMinHeight = layout.minHeight;
		currentMaxHeight = layout.maxHeight;
		currentAverageHeight = layout.averageHeight;
		currentMinBank = layout.minBanking;
		currentMaxBank = layout.maxBanking;
		currentAverageBank = layout.averageBanking;
		currentLength = brick.GetCoasterLength();
		currentDuration = layout.duration;
		currentStationModifier = brick.HasStationModifier();
		currentTrainModifier = brick.HasTrainModifier();

		IsCoasterTypeValid = IsOfChallengeType(brick);
		IsMinInversionCountValid = AtLeast(currentInversionCount, c.minInversionCount);
		IsMaxInversionCountValid = AtMost(currentInversionCount, c.maxInversionCount);
		IsMinDropCountValid = AtLeast(currentDropCount, c.minDropCount);
		IsMaxDropCountValid = AtMost(currentDropCount, c.maxDropCount);
		IsMinAirTimeCountValid = AtLeast(currentAirTimeCount, c.minAirTimeCount);
		IsMaxAirTimeCountValid = AtMost(currentAirTimeCount, c.maxAirTimeCount);
		IsMinSpeedValid = AtLeast(currentMinSpeed, c.minSpeed);
		IsMaxSpeedValid = AtMost(currentMaxSpeed, c.maxSpeed);
		IsMinAverageSpeedValid = AtLeast(currentAverageSpeed, c.minAverageSpeed);
		IsMaxAverageSpeedValid = AtMost(currentAverageSpeed, c.maxAverageSpeed);
		IsMinHeightValid = AtLeast(currentMinHeight, c.minHeight);
		IsMaxHeightValid = AtMost(currentMaxHeight, c.maxHeight);
		IsMinAverageHeightValid = AtLeast(currentAverageHeight, c.minAverageHeight);
		IsMaxAverageHeightValid = AtMost(currentAverageHeight, c.maxAverageHeight);
		IsMinBankValid = AtLeast(currentMinBank, c.minBank);
		IsMaxBankValid = AtMost(currentMaxBank, c.maxBank);
		IsMinAverageBankValid = AtLeast(currentAverageBank, c.minAverageBank);
		IsMaxAverageBankValid = AtMost(currentAverageBank, c.maxAverageBank);
		IsMinLengthValid = AtLeast(currentLength, c.minLength);
		IsMaxLengthValid = AtMost(currentLength, c.maxLength);
		IsMinDurationValid = AtLeast(currentDuration, c.minDuration);
		IsMaxDurationValid = AtMost(currentDuration, c.maxDuration);
		IsMinEValid = AtLeast(currentE, c.minE);
		IsMaxEValid = AtMost(currentE, c.maxE);
		IsMinIValid = AtLeast(currentI, c.minI);
		IsMaxIValid = AtMost(currentI, c.maxI);
		IsMinNValid = AtLeast(currentN, c.minN);
		IsMaxNValid = AtMost(currentN, c.maxN);
		IsMinInsertCountValid = AtLeast(currentInsertCount, c.minInsertCount);
		IsMaxInsertCountValid = AtMost(currentInsertCount, c.maxInsertCount);
		IsStationModifierValid = !c.stationModifier || currentStationModifier;
		IsTrainModifierValid = !c.trainModifier || currentTrainModifier;

		for (int i = 0; i < ChallengeTable.REQUIRED_SPECIAL_COUNT; i++)
		{
			string id = c.requiredSpecialId != null && i < c.requiredSpecialId.Length ? c.requiredSpecialId[i] : null;
			int amount = c.requiredSpecialAmount != null && i < c.requiredSpecialAmount.Length ? c.requiredSpecialAmount[i] : 0;
			BaseCardData card = string.IsNullOrEmpty(id) ? null : CardDatabase.GetCardByIdentificationName(id);
			CoasterSpecialInsertData insert = card as CoasterSpecialInsertData;
			currentRequiredSpecialAmount[i] = insert != null ? brick.GetSpecialInsertPlacingNumber(insert) : 0;
			bool required = !string.IsNullOrEmpty(id) && amount > 0;
			IsRequiredSpecialIdValid[i] = !required || currentRequiredSpecialAmount[i] > 0;
			IsRequiredSpecialAmountValid[i] = !required || currentRequiredSpecialAmount[i] >= amount;
		}
	}

	private bool[] AllChecks()
	{
		return new bool[]
		{
			IsCoasterTypeValid,
			IsMinInversionCountValid, IsMaxInversionCountValid, IsMinDropCountValid, IsMaxDropCountValid,
			IsMinAirTimeCountValid, IsMaxAirTimeCountValid, IsMinSpeedValid, IsMaxSpeedValid,
			IsMinAverageSpeedValid, IsMaxAverageSpeedValid, IsMinHeightValid, IsMaxHeightValid,
			IsMinAverageHeightValid, IsMaxAverageHeightValid, IsMinBankValid, IsMaxBankValid,
			IsMinAverageBankValid, IsMaxAverageBankValid, IsMinLengthValid, IsMaxLengthValid,
			IsMinDurationValid, IsMaxDurationValid, IsMinEValid, IsMaxEValid, IsMinIValid, IsMaxIValid,
			IsMinNValid, IsMaxNValid, IsMinInsertCountValid, IsMaxInsertCountValid,
			IsStationModifierValid, IsTrainModifierValid,
			IsRequiredSpecialIdValid[0], IsRequiredSpecialIdValid[1], IsRequiredSpecialIdValid[2],
			IsRequiredSpecialAmountValid[0], IsRequiredSpecialAmountValid[1], IsRequiredSpecialAmountValid[2]
		};
	}

	private int CountValidChecks()
	{
		int count = 0;
		foreach (bool valid in AllChecks())
		{
			if (valid)
			{
				count++;
			}
		}
		return count;
	}

	private bool AllChecksValid()
	{
		return CountValidChecks() == AllChecks().Length;
	}

	private static bool AtLeast(float value, float bound)
	{
		return bound <= 0f || value >= bound;
	}

	private static bool AtMost(float value, float bound)
	{
		return bound <= 0f || value <= bound;
	}

	#endregion

	#region Reward

	/// <summary>
	/// Gives a resolved challenge's reward (XP, coins, tickets and a pack, opened with the
	/// ceremony once the HUD is free) and marks it claimed.
	/// </summary>
	public void ClaimRewards()
	{
		if (currentChallenge == null || currentChallengeState != ChallengeState.Resolved)
		{
			return;
		}
		ChallengeTable c = currentChallenge;
		currentChallengeState = ChallengeState.Claimed;
		if (MissionManager.LastResolvedPos == 3)
		{
			MissionManager.LastResolvedPos = -1;
		}
		Save();

		if (c.coins > 0)
		{
			Wallet.Instance.AddSoftCurrency(c.coins);
		}
		if (c.tickets > 0)
		{
			Wallet.Instance.AddHardCurrency(c.tickets);
		}
		if (!string.IsNullOrEmpty(c.cardPack))
		{
			CardPack template = CardPack.GetCardPackOfPackId(c.cardPack);
			if (template != null)
			{
				CardPack pack = new CardPack();
				pack.Generate(template);
				EventSystem.Dispatch(UIEvent.OpenPackPressed, pack, true);
			}
		}
		if (c.rewardXp > 0)
		{
			Account.Instance.AddXP(c.rewardXp);
		}
		Mission missionUi = UnityEngine.Object.FindObjectOfType<Mission>();
		if (missionUi)
		{
			missionUi.Refresh();
		}
		Trigger();
	}

	#endregion
}
