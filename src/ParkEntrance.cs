/*
 * Accrues the entrance's ticket income over time, caps it at a storage limit and pays it out when
 * collected. The hourly rate is peep generation times the current price. MarketingCampaignsManager
 * splits the elapsed time into regular and boosted shares, and AddCashWithCalculatedParameters
 * turns those shares into cash. Update runs that accrual every few seconds from the last add time.
 * After a load, AddCashOnLoad catches up from the last collect time. CollectCash pays out the
 * floored amount, resets the state and saves the park. The icon marker shows how full the storage
 * is, and the VFX helpers play effects on tagged children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Copper.Utils;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Analytic;

public class ParkEntrance : MonoBehaviour
{
    /// <summary>
    /// Length of time after which the upgrade effects started by PlayLevelUpVFX are stopped or
    /// hidden.
    /// </summary>
    private const float VFX_UPGRADE_LENGHT_IN_SECONDS = 20.0f;
    private const string TAG_COLLECT_VFX = "SoftCollectVFX";
    private const string TAG_UPGRADE_VFX = "CardUpgradeVFX";
    private const string PARK_ENTRANCE_NAME = "Park Entrance";
    private const int PARK_ENTRANCE_LEVEL = 1;
    /// <summary>
    /// Number of seconds between the accrual ticks run by Update.
    /// </summary>
    private const float CashUpdateFrequency = 3f;

    /// <summary>
    /// Overlay object used for tinting. When it is null, the tint methods do nothing.
    /// </summary>
    [SerializeField]
    private GameObject parkEntranceBuildingForTinting;

    public int CurrentPrice { get; set; }
    public float Cash 
    {
        get
        {
            return cash;
        }
    }
    public DateTime? LastCashCollectDateTime { get; private set; }

    private float cash;
    /// <summary>
    /// Time of the last positive accrual, which AddCash measures the elapsed time from. It only
    /// advances when some cash was actually added, so time that produced nothing carries over to
    /// the next tick.
    /// </summary>
    private DateTime? lastCashAddDateTime;

    private float updateCountdown;

    /// <summary>
    /// Used for a new park: the default price applies and both timestamps start at the current
    /// time.
    /// </summary>
    public void InitializeParkEntrance()
    {
        CurrentPrice = SimulationParameters.GetDefaultStartingPriceValue();
        ParkEntitiesIconMarkerManager.Instance.AddParkEntranceIconMarker();
        lastCashAddDateTime = LastCashCollectDateTime = TimeManager.Instance.GetDateTime();
    }

    /// <summary>
    /// Null save data returns at once, so the price stays at its default of 0 and no catch-up runs.
    /// </summary>
    public void InitializeParkEntrance(ParkEntranceSaveData parkEntranceSaveData)
    {
        if(parkEntranceSaveData == null)
        {
            return;
        }

        CurrentPrice = parkEntranceSaveData.currentPrice;

        // A null or empty string skips parsing and leaves the collect time unchanged. The check
        // below then replaces a null value with the current time.
        if(parkEntranceSaveData.lastCashCollectDateTimeString != null
            && parkEntranceSaveData.lastCashCollectDateTimeString.Length > 0)
        {
            LastCashCollectDateTime = JsonUtilityX.String2DateTime(parkEntranceSaveData.lastCashCollectDateTimeString);
        }

        // If we have null or date in future
        if (LastCashCollectDateTime == null ||
            TimeManager.Instance.IsDateTimeInTheFuture(LastCashCollectDateTime))
        {
            // Clamping to now keeps the elapsed time from going negative.
            LastCashCollectDateTime = TimeManager.Instance.GetDateTime();
        }

        // If we have null or date in future
        if (lastCashAddDateTime == null ||
            TimeManager.Instance.IsDateTimeInTheFuture(lastCashAddDateTime))
        {
            // Nothing here loads this field from save data. When it is unset, accrual restarts
            // from the last collection time.
            lastCashAddDateTime = LastCashCollectDateTime;
        }

        // Runs as a coroutine because the catch-up may have to wait for a storage value.
        CoroutineRunner.RunCoroutine(AddCashOnLoad());
    }

    void Update()
    {
        updateCountdown += Time.deltaTime;
        // The counter resets to 0 instead of subtracting 3, so the fraction above 3 seconds is
        // dropped on each tick.
        if(updateCountdown > CashUpdateFrequency)
        {
            AddCash();
            updateCountdown = 0f;
        }
    }

    public int GetStorageAmount()
    {
        return SimulationManager.Instance.ParkEntranceStorage;
    }

    public float GetStorageAmountToCollect()
    {
        return SimulationManager.Instance.ParkEntranceStorageToCollect;
    }

    IEnumerator AddCashOnLoad()
    {
        // This is an hourly rate, because the accrual later divides it by 60 and multiplies it by
        // the elapsed minutes.
        float actualCashFlow = SimulationManager.Instance.PeepGeneration * CurrentPrice;
        float regularTimePercentage;
        float boostedCashFlow;
        float boostedTimePercentage;
        TimeSpan? timePassed;

        MarketingCampaignsManager.Instance.GetBoostedCashFlow(LastCashCollectDateTime, actualCashFlow, out regularTimePercentage, out boostedCashFlow, out boostedTimePercentage, out timePassed);
        // The combined flow only decides whether to skip the catch-up. With a price of 0 or no
        // peep generation, nothing is added and the marker is not refreshed.
        float cashFlow = regularTimePercentage*actualCashFlow + boostedTimePercentage*boostedCashFlow;

        if(cashFlow == 0)
        {
            yield break;
        }

        WaitForSeconds waitForSecondsInstance = new WaitForSeconds(1);

        // Polls once a second until the storage is positive. A storage of 0 would clamp the
        // accrued cash back to 0.
        while(GetStorageAmount() <= 0)
        {
            yield return waitForSecondsInstance;
        }

        // Storage is read again after the wait, and the elapsed time here counts from the last
        // collection.
        AddCashWithCalculatedParameters(GetStorageAmount(), actualCashFlow, regularTimePercentage, boostedCashFlow, boostedTimePercentage, timePassed);
    }

    private void AddCash()
    {
        // Skips the tick when there is no storage or the storage is already full. In those cases
        // the add timestamp does not move either.
        if(GetStorageAmount() <= 0 || GetMarkerToShow() == ParkEntityIconMarker.Marker.CollectFull)
        {
            return;
        }

        float actualCashFlow = SimulationManager.Instance.PeepGeneration * CurrentPrice;
        float regularTimePercentage;
        float boostedCashFlow;
        float boostedTimePercentage;
        TimeSpan? timePassed;

        MarketingCampaignsManager.Instance.GetBoostedCashFlow(lastCashAddDateTime, actualCashFlow, out regularTimePercentage, out boostedCashFlow, out boostedTimePercentage, out timePassed);

        AddCashWithCalculatedParameters(GetStorageAmount(), actualCashFlow, regularTimePercentage, boostedCashFlow, boostedTimePercentage, timePassed);
    }

    public bool IsFilledToCollect()
    {
        return GetMarkerToShow() != ParkEntityIconMarker.Marker.None;
    }

    public ParkEntityIconMarker.Marker GetMarkerToShow()
    {
        // The full check comes first. For example, with storage 500 and a collect threshold of
        // 100, cash of 120 gives Collect, cash of 500 gives CollectFull and cash of 80 gives None.
        if (Cash >= GetStorageAmount())
        {
            return ParkEntityIconMarker.Marker.CollectFull;
        }
        else if (Cash >= GetStorageAmountToCollect())
        {
            return ParkEntityIconMarker.Marker.Collect;
        }
        return ParkEntityIconMarker.Marker.None;
    }

    public void CollectCash()
    {
        // The amount is floored, and the overload then sets cash to 0. With cash at 37.8, the
        // player gets 37 and the 0.8 is lost.
        CollectCash(Mathf.FloorToInt(cash));
    }

    public void CollectCash(int amount)
    {
        // Amounts below 1 do nothing, and the cash is kept.
        if (amount < 1)
        {
            return;
        }

        PlayCollectVFX();
        Wallet.Instance.AddSoftCurrency(amount);

        EventSystem.Dispatch(MissionEnum.Mission,
            new MissionActionGoal(MissionActionEnum.CollectBuilding, MissionGoalEnum.Specific, 1, GetName(),
                CardTypeEnum.None, string.Empty, string.Empty, CardRarityEnum.None, FoodTypeEnum.None,
                UtilityTypeEnum.None, CoasterTypeEnum.None));

        // Resets both the collect time and the stored cash before saving, so the saved park
        // reflects the emptied entrance.
        LastCashCollectDateTime = TimeManager.Instance.GetDateTime();
        cash = 0;
        ParkManager.currentPark.SavePark();
        ParkEntitiesIconMarkerManager.Instance.UpdateAndShowEntranceIconMarker(ParkEntityIconMarker.Marker.None); // Reset storage bubble
		UIFeedbackView.AddCoinsCollectedUIElement(gameObject.transform.position, amount);
    }

    public void PlayCollectVFX()
    {
        SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoinsCollect);

        PlayCollectVFXRecursive(transform);
    }

    /// <summary>
    /// Walks the hierarchy depth first. A tagged child is played, or activated if it has no
    /// ParticleSystem, and its own children are not searched. Untagged children are searched
    /// recursively.
    /// </summary>
    private void PlayCollectVFXRecursive(Transform currentTransform)
    {
        for(int childIndex = 0; childIndex < currentTransform.childCount; ++childIndex)
        {
            Transform transform = currentTransform.GetChild(childIndex);
            if(transform.CompareTag(TAG_COLLECT_VFX))
            {
                ParticleSystem particleSystem = transform.GetComponent<ParticleSystem>();
                if(particleSystem != null)
                {
                    particleSystem.Play();
                }
                else
                {
                    transform.gameObject.SetActive(true);
                }
            }
            else
            {
                PlayCollectVFXRecursive(transform);
            }
        }
    }

    public void PlayLevelUpVFX()
    {
        PlayLevelUpVFXRecursive(transform);
    }

    /// <summary>
    /// Works the same way as the collect walk, but it also schedules each effect to stop or hide
    /// after the upgrade duration.
    /// </summary>
    private void PlayLevelUpVFXRecursive(Transform currentTransform)
    {
        for (int childIndex = 0; childIndex < currentTransform.childCount; ++childIndex)
        {
            Transform childTransform = currentTransform.GetChild(childIndex);
            if (childTransform.CompareTag(TAG_UPGRADE_VFX))
            {
                ParticleSystem particleSystem = childTransform.GetComponent<ParticleSystem>();
                if (particleSystem != null)
                {
                    particleSystem.Play();
                    CoroutineRunner.RunCoroutine(StopUpgradeVFX(particleSystem));
                }
                else
                {
                    childTransform.gameObject.SetActive(true);
                    CoroutineRunner.RunCoroutine(DisableUpgradeVFX(childTransform.gameObject));
                }
            }
            else
            {
                PlayLevelUpVFXRecursive(childTransform);
            }
        }
    }

    IEnumerator StopUpgradeVFX(ParticleSystem upgradeParticleSystem)
    {
        yield return new WaitForSeconds(VFX_UPGRADE_LENGHT_IN_SECONDS);
        // Unity's object test is false for a destroyed object, so an effect destroyed during the
        // wait is skipped.
        if (upgradeParticleSystem)
        {
            upgradeParticleSystem.Stop();
        }
    }

    IEnumerator DisableUpgradeVFX(GameObject upgradeGameObject)
    {
        yield return new WaitForSeconds(VFX_UPGRADE_LENGHT_IN_SECONDS);
        if (upgradeGameObject)
        {
            upgradeGameObject.SetActive(false);
        }
    }

    public string GetName()
    {
        return PARK_ENTRANCE_NAME;
    }

	public int GetCurrentLoad()
	{
		return ParkManager.currentPark.PeepSpawner.GetAmountOfPeeps();
	}

	public int GetMaxCapacity()
	{
		return SimulationManager.Instance.RealParkCapacity;
	}

    /// <summary>
    /// The boost scales peep generation. For example, with generation 10, a boost of 0.5 and price
    /// 4, the result is floor((10 + 5) × 4) = 60.
    /// </summary>
    public int GetHourlyRevenue()
    {
        float currentBoost = (SimulationManager.Instance.PeepGeneration * MarketingCampaignsManager.Instance.GetCurrentPeepsBoost());
        return Mathf.FloorToInt((SimulationManager.Instance.PeepGeneration + currentBoost) * CurrentPrice);
    }

    public EntrancePriceBonusTypeEnum GetPriceBonusRatioStatus()
    {
        return SimulationManager.Instance.GetEntrancePriceBonusStatus();
    }

    public EntrancePriceBonusTypeEnum GetPriceBonusRatioStatus(int price)
    {
        return SimulationManager.Instance.GetEntrancePriceBonusStatus(price);
    }

	public void Dispose()
	{
        // Only calls the marker manager while IsActive reports true.
        if(ParkEntitiesIconMarkerManager.IsActive())
        {
            ParkEntitiesIconMarkerManager.Instance.RemoveParkEntranceIconMarker();
        }
	}

	public void TintParkEntranceBuilding(Color colorToTint)
	{
		SetTintColorAndLevel(colorToTint, 0f);
	}

	/// <summary>
	/// Hides the overlay rather than restoring its materials.
	/// </summary>
	public void RemoveParkEntranceBuildingTint()
	{
		if(parkEntranceBuildingForTinting != null)
		{
			parkEntranceBuildingForTinting.SetActive(false);
		}
	}

	private void SetTintColorAndLevel(Color colorToTint, float level)
	{
		if(parkEntranceBuildingForTinting != null)
		{
			Renderer[] renderers =  parkEntranceBuildingForTinting.GetComponentsInChildren<Renderer>();
			if(renderers != null)
			{
				for(int i = 0; i < renderers.Length; ++i)
				{
					Renderer tintRenderer = renderers[i];
					// Unity's Renderer.material gives each renderer its own material instance.
					// Setting these properties therefore changes only this overlay.
					tintRenderer.material.SetFloat("_Toggle", level);
					tintRenderer.material.SetColor("_Color", colorToTint);
				}
			}

			parkEntranceBuildingForTinting.SetActive(true);
		}
	}

    private void AddCashWithCalculatedParameters(int storage, float actualCashFlow, float regularTimePercentage, float boostedCashFlow, float boostedTimePercentage, TimeSpan? timePassed)
    {
        if (timePassed != null)
        {
            // Worked example: with regular 0.75 at 120 and boosted 0.25 at 240 over 40 minutes,
            // the sum is (90 + 60) / 60 × 40 = 100. The result is capped at storage.
            float val = (regularTimePercentage*actualCashFlow + boostedTimePercentage*boostedCashFlow) / 60.0f * (float)timePassed.Value.TotalMinutes;
            if (val > 0.0f)
            {
                cash += val;
                if (cash >= storage)
                {
                    cash = storage;
                }

                lastCashAddDateTime = TimeManager.Instance.GetDateTime();
            }
        }

        // Unity's null test skips the marker update once the object has been destroyed. If
        // timePassed was null, the marker is still refreshed.
        if (gameObject != null)
        {
            ParkEntitiesIconMarkerManager.Instance.UpdateAndShowEntranceIconMarker(GetMarkerToShow());
        }
    }
}
