using System;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.UI;

/// <summary>
/// The marketing campaigns that boost the park's visitors and income, paid for with hearts. No
/// campaign runs: the boosts are 0 and all income is earned at the regular rate. It also notes the
/// first heart the player receives, which brings the heart counter onto the HUD.
/// </summary>
public class MarketingCampaignsManager : IEventObserver
{
	private const string PARAMETERS_TABLE = "MarketingParameters";

	private static MarketingCampaignsManager instance;

	private MarketingParameters parameters = new MarketingParameters();
	private bool hasReceivedFirstHeart;
	private bool isLoaded;

	public static MarketingCampaignsManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new MarketingCampaignsManager();
			}
			return instance;
		}
	}

	private MarketingCampaignsManager()
	{
		EventSystem.Register(this, typeof(WalletEvents));
	}

	public bool HasReceivedFirstHeart
	{
		get { return hasReceivedFirstHeart; }
	}

	public int GetLevelToUnlockMarketing
	{
		get { return parameters.levelToUnlockMarketing; }
	}

	public void Load()
	{
		parameters = GameDataManager.GetInstanceFromDatabase<MarketingParameters>(PARAMETERS_TABLE) ?? new MarketingParameters();
		MarketingCampaignsSaveData data = MarketingCampaignsSaveData.LoadSaveData();
		hasReceivedFirstHeart = data != null && data.hasReceivedFirstHeart;
		isLoaded = true;
		CheckFirstHeart();
	}

	public void Dispose()
	{
		EventSystem.Unregister(this, typeof(WalletEvents));
		instance = null;
	}

	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (gameEvent is WalletEvents && (WalletEvents)gameEvent == WalletEvents.HeartCurrencyChanged)
		{
			CheckFirstHeart();
		}
	}

	private void CheckFirstHeart()
	{
		if (!isLoaded || hasReceivedFirstHeart || Wallet.Instance.HeartCurrency <= 0)
		{
			return;
		}
		hasReceivedFirstHeart = true;
		MarketingCampaignsSaveData.CreateSaveDataObject(this).Save();
		EventSystem.Dispatch(UIEvent.FirstHeartReceived);
	}

	/// <summary>
	/// The boost to visitors, as a fraction of the regular flow.
	/// </summary>
	public float GetCurrentPeepsBoost()
	{
		return 0f;
	}

	/// <summary>
	/// The boost to income, as a fraction of the regular income.
	/// </summary>
	public float GetCurrentCoinsBoost(bool includeTrainStation)
	{
		return 0f;
	}

	public bool PeepBonusIsGoingUp()
	{
		return GetCurrentPeepsBoost() > 0f;
	}

	/// <summary>
	/// How the time since lastDateTime splits between the regular rate and a campaign's boosted
	/// rate: with no campaign, all of it is regular. timePassed is null when the time is unknown.
	/// </summary>
	public void GetBoostedCashFlow(DateTime? lastDateTime, float actualCashFlow, out float regularTimePercentage, out float boostedCashFlow, out float boostedTimePercentage, out TimeSpan? timePassed)
	{
		DateTime? now = TimeManager.Instance.GetDateTime();
		timePassed = null;
		if (lastDateTime.HasValue && now.HasValue && now.Value > lastDateTime.Value)
		{
			timePassed = now.Value - lastDateTime.Value;
		}
		regularTimePercentage = 1f;
		boostedTimePercentage = 0f;
		boostedCashFlow = actualCashFlow * (1f + GetCurrentCoinsBoost(false));
	}
}
