using System;
using UnityEngine;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;

/// <summary>
/// The cash an attraction earns while it runs: its hourly cash flow from the simulation fills a
/// store, capped by the entity's storage, until the player collects it. When the store becomes
/// full the time is kept, and a breakable entity breaks once its durability has passed since then.
/// </summary>
public class CollectableBrick : Brick
{
	/// <summary>
	/// The store can be collected once it holds this share of its storage (and at least a coin).
	/// </summary>
	private const float COLLECT_THRESHOLD_RATIO = 0.1f;

	public ParkEntity entity;
	public BaseCardData data;

	private float cash;
	private DateTime? lastCashAddDateTime;
	private bool isAvailable = true;

	public CollectableBrick(ParkEntityConstruction construction, ParkEntity entity, BaseCardData data)
		: base(construction)
	{
		this.entity = entity;
		this.data = data;
		CurrentPrice = SimulationParameters.GetDefaultStartingPriceValue();
	}

	/// <summary>
	/// When the store became full, or null while it is not full.
	/// </summary>
	public DateTime? LastStorageFullDateTime { get; private set; }

	public int CurrentPrice { get; set; }

	public float Cash
	{
		get { return cash; }
	}

	public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
	{
		cash = peSaveData.storedCash;
		LastStorageFullDateTime = null;
		if (!string.IsNullOrEmpty(peSaveData.lastStorageFullDateTimeString))
		{
			LastStorageFullDateTime = JsonUtilityX.String2DateTime(peSaveData.lastStorageFullDateTimeString);
		}
	}

	public void FillSaveData(ParkEntitySaveData peSaveData)
	{
		peSaveData.storedCash = cash;
		peSaveData.lastStorageFullDateTimeString = LastStorageFullDateTime.HasValue ? JsonUtilityX.DateTime2String(LastStorageFullDateTime) : string.Empty;
	}

	public int GetStorageAmount()
	{
		int storage;
		entity.Storage(entity.Level, out storage);
		return storage;
	}

	/// <summary>
	/// The whole coins that a tap collects: 0 until the store holds its collect share.
	/// </summary>
	public int IsFilledToCollect()
	{
		int storage = GetStorageAmount();
		int coins = Mathf.FloorToInt(cash);
		if (coins < 1 || cash < storage * COLLECT_THRESHOLD_RATIO)
		{
			return 0;
		}
		return coins;
	}

	public bool IsFull()
	{
		int storage = GetStorageAmount();
		return storage > 0 && cash >= storage;
	}

	/// <summary>
	/// Credits the cash earned since the last credit, from the entity's simulated cash flow per
	/// hour (with the campaign boost for its boosted part), capped by storage. A closed, broken or
	/// unconnected entity earns nothing.
	/// </summary>
	public void AddCash()
	{
		int storage = GetStorageAmount();
		if (!isAvailable || storage <= 0)
		{
			return;
		}
		if (lastCashAddDateTime == null || TimeManager.Instance.IsDateTimeInTheFuture(lastCashAddDateTime))
		{
			lastCashAddDateTime = TimeManager.Instance.GetDateTime();
			return;
		}

		if (cash < storage)
		{
			BasicBrick basicBrick = GetBrick<BasicBrick>();
			float actualCashFlow = basicBrick != null ? basicBrick.CashFlowPresimulation : 0f;
			float regularTimePercentage;
			float boostedCashFlow;
			float boostedTimePercentage;
			TimeSpan? timePassed;
			MarketingCampaignsManager.Instance.GetBoostedCashFlow(lastCashAddDateTime, actualCashFlow, out regularTimePercentage, out boostedCashFlow, out boostedTimePercentage, out timePassed);

			if (timePassed != null)
			{
				float value = (float)((regularTimePercentage * actualCashFlow + boostedTimePercentage * boostedCashFlow) / 60.0f * timePassed.Value.TotalMinutes);
				if (value > 0f)
				{
					cash = Mathf.Min(cash + value, storage);
					lastCashAddDateTime = TimeManager.Instance.GetDateTime();
				}
			}
		}

		if (cash >= storage)
		{
			if (LastStorageFullDateTime == null)
			{
				LastStorageFullDateTime = TimeManager.Instance.GetDateTime();
			}
			BreakableBrick breakableBrick = GetBrick<BreakableBrick>();
			if (breakableBrick != null)
			{
				breakableBrick.CheckIfBroken(true);
			}
		}

		entity.RefreshMarker();
	}

	/// <summary>
	/// Fills the store to its storage at once.
	/// </summary>
	public void FillCash()
	{
		cash = GetStorageAmount();
		if (LastStorageFullDateTime == null)
		{
			LastStorageFullDateTime = TimeManager.Instance.GetDateTime();
		}
		entity.RefreshMarker();
	}

	/// <summary>
	/// Pays the whole coins of the store into the wallet and empties it; the full-store time is
	/// cleared, so the entity's durability counts again from the next time it fills.
	/// </summary>
	public void CollectCash()
	{
		int amount = Mathf.FloorToInt(cash);
		if (amount < 1)
		{
			return;
		}

		ParkEntityComponent component = entity.gameObject != null ? entity.gameObject.GetComponent<ParkEntityComponent>() : null;
		if (component != null)
		{
			component.PlayCollectVFX();
			UIFeedbackView.AddCoinsCollectedUIElement(entity.gameObject.transform.position, amount);
		}

		Wallet.Instance.AddSoftCurrency(amount);
		cash = 0f;
		LastStorageFullDateTime = null;
		lastCashAddDateTime = TimeManager.Instance.GetDateTime();

		data.DispatchMissionEvent(MissionActionEnum.CollectBuilding, 1);
		entity.RefreshMarker();
		ParkManager.currentPark.SavePark();
	}

	/// <summary>
	/// Earnings start counting from now, as when the entity's cash flow starts.
	/// </summary>
	public void ResetControlTimeMembers()
	{
		lastCashAddDateTime = TimeManager.Instance.GetDateTime();
	}

	public void ResetPriceToDefault()
	{
		CurrentPrice = SimulationParameters.GetDefaultStartingPriceValue();
	}

	/// <summary>
	/// An entity that stops running (closed, broken, cut off from the paths) earns nothing until
	/// it runs again; it then earns from that moment on.
	/// </summary>
	public void EntityAvailabilityStatusChanged(bool available, bool creditEarningsFirst)
	{
		if (available == isAvailable)
		{
			return;
		}
		if (!available && creditEarningsFirst)
		{
			AddCash();
		}
		isAvailable = available;
		if (available)
		{
			ResetControlTimeMembers();
		}
	}
}
