/*
 * Builds every land expansion plot listed in ParkDatabase when it is constructed. For each plot it
 * restores the locked state from save data, locks the world blocks of locked plots, places a
 * prefab instance and opens fences for unlocked plots. It then registers an icon marker for each
 * plot and subscribes to buy and nature events. A buy request goes through the static event to the
 * handler and then to BuyParkExpansion, which unlocks the plot, saves, toggles fences, removes the
 * marker and sends sound, analytics and mission events. Dispose must be called to remove the
 * subscriptions.
 */
using UnityEngine;
using Copper.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Save;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Social;
using GeneratedEnums = Evrivik.RCTM.GeneratedEnums;

public class ParkExpansionManager : IEventObserver
{
	private const string PARK_EXPANSION_PREFAB_PATH = "Environment/ParkExpansion";
	private const string PARK_EXPANSION_PARENT_OBJECT_NAME = "ParkExpansions";

	private FenceManager fenceManager;
	private ParkExpansion[] parkExpansions;

    private GameObject parkExpansionsParent;

	public ParkExpansionManager(World worldObject)
	{
        parkExpansionsParent = new GameObject(PARK_EXPANSION_PARENT_OBJECT_NAME);
		fenceManager = new FenceManager();
		fenceManager.InitFences();
		// The array is sized to the database count. Slot i holds ID i + 1, and slots whose data is
		// missing stay null.
		parkExpansions = new ParkExpansion[ParkDatabase.parkExpansions.Count];
		UnityEngine.Object parkExpansionPrefab = Resources.Load(PARK_EXPANSION_PREFAB_PATH);
		ParkExpansionManagerSaveData parkExpensionManagerSaveData = null;
		// When there is no save, every plot starts locked and a fresh save is written at the end.
		bool saveFileExists = true;

		parkExpensionManagerSaveData = SaveData<ParkExpansionManager, ParkExpansionManagerSaveData>.LoadSaveData();
		if(parkExpensionManagerSaveData == null)
		{
			saveFileExists = false;
		}

		int databaseCount = ParkDatabase.parkExpansions.Count;
		for (int i = 0; i < databaseCount; i++)
		{

			int parkExpansionID = i + 1;
			ParkExpansionData data = ParkDatabase.GetParkExpansionDataByID(parkExpansionID);
			if(data == null)
			{
				continue;
			}

			bool isLocked = true;
			if (saveFileExists)
			{
				ParkExpansionSaveData parkExpensionSaveData = parkExpensionManagerSaveData.GetParkExpansionSaveDataByID(parkExpansionID);
				// A plot missing from the save counts as locked.
				isLocked = parkExpensionSaveData == null || parkExpensionSaveData.isLocked;
			}

			int firstXIndex = data.bottomLeftXIndex;
			int firstYIndex = data.bottomLeftYIndex;
			int lastXIndex = data.topRightXIndex;
			int lastYIndex = data.topRightYIndex;

			List<WorldBlock> expansionBlocks = new List<WorldBlock>();
			// Both corners are inclusive. For example, corners (4,4) and (7,7) give 4 × 4 = 16
			// blocks.
			for (int xIndex = firstXIndex; xIndex <= lastXIndex; xIndex++) 
			{
				for (int yIndex = firstYIndex; yIndex <= lastYIndex; yIndex++) 
				{
					if(isLocked)
					{
						worldObject [xIndex, yIndex].Lock ();
					}
					expansionBlocks.Add (worldObject [xIndex, yIndex]);
				}
			}

			ParkExpansion parkExpansion = ((GameObject)UnityEngine.Object.Instantiate(parkExpansionPrefab)).GetComponent<ParkExpansion>();
            parkExpansion.InitializeParkExpansion(data, expansionBlocks.ToArray(), worldObject [firstXIndex, firstYIndex], worldObject [lastXIndex, lastYIndex], isLocked, new BuyExpansionEventHandler(OnBuyExpansionButtonPressedHandler));
			int middleOfGrid = worldObject.WorldSize / 2;
			// Integer halving: a span from 4 to 7 gives (7 − 4) / 2 = 1. With a WorldSize of 32
			// the grid middle is 16, so x = (7 − 1 − 16) × Tile.width = −10 × Tile.width.
			int midddleOfExpansionX = (lastXIndex - firstXIndex) / 2;
			int midddleOfExpansionY = (lastYIndex - firstYIndex) / 2;
			int xPosition = ((lastXIndex - midddleOfExpansionX) - middleOfGrid) * Tile.width;
			int yPosition = ((lastYIndex - midddleOfExpansionY) - middleOfGrid) * Tile.width;
			parkExpansion.gameObject.transform.position = new Vector3(xPosition, 0, yPosition);
			parkExpansions[i] = parkExpansion;

			Point positionInGrid = GetExpansionGridPositionByID(parkExpansionID);

			if(!isLocked)
			{
				// The fences for unlocked plots are opened once here. Locked plots keep their
				// initial fence state.
				fenceManager.ToggleFences(positionInGrid);
			}

            parkExpansion.gameObject.transform.SetParent(parkExpansionsParent.transform);
		}

		// Every array slot is passed on, including any slot left null.
		for (int i = 0; i < parkExpansions.Length; i++)
		{
			ParkExpansionIconMarkerManager.Instance.AddParkExpansionIconMarker (parkExpansions [i]);
		}

		if(!saveFileExists)
		{
			parkExpensionManagerSaveData = new ParkExpansionManagerSaveData();
			// Writes a save straight away so that the next load finds one.
			parkExpensionManagerSaveData.ForceSave();
		}

		RegisterToEvents();
	}

	public delegate void BuyExpansionEventHandler(int parkExpansionID);
	/// <summary>
	/// The event is static and shared by all managers. Each instance subscribes its own handler, so
	/// Dispose must unsubscribe it.
	/// </summary>
	private static event BuyExpansionEventHandler OnBuyExpansionButtonPressed;

    public static event BuyExpansionEventHandler onBuyExpansionButtenPress
    {
        add
        {
			OnBuyExpansionButtonPressed += value;
        }
        remove
        {
			OnBuyExpansionButtonPressed -= value;
        }
    }

    /// <summary>
    /// The plot must exist, because an unknown ID gives null. Only adjacency is checked here, not
    /// the player level. Returns false without changes when no unlocked neighbour exists.
    /// </summary>
    public bool BuyParkExpansion(int parkExpansionID)
	{
        ParkExpansion parkExpansion = GetParkExpansionByID(parkExpansionID);
		if(parkExpansion.HasAdjacentUnlockedArea())
		{
            parkExpansion.BuyParkExpansion();
            // The plot is unlocked before saving, so the save records it as unlocked.
            SaveParkExpansionStates();
			fenceManager.ToggleFences(GetExpansionGridPositionByID(parkExpansionID));
			ParkExpansionIconMarkerManager.Instance.RemoveParkExpansionIconMarker(parkExpansion);

			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NewLand);

			AnalyticsWrapper.SendEvent(AnalyticsConstants.ParkExpansionEventName, new Dictionary<string, object> { { "parkExpansionId", parkExpansionID }, { "parkExpPlayerlevel", Account.Instance.PlayerLevel} });

            EventSystem.Dispatch(MissionEnum.Mission, new MissionActionGoal(GeneratedEnums.MissionActionEnum.Expand, GeneratedEnums.MissionGoalEnum.Any, 1, string.Empty, GeneratedEnums.CardTypeEnum.None, string.Empty, string.Empty, GeneratedEnums.CardRarityEnum.None,
                GeneratedEnums.FoodTypeEnum.None, GeneratedEnums.UtilityTypeEnum.None, GeneratedEnums.CoasterTypeEnum.None));

            return true;
        }
        return false;
    }

    public ParkExpansion[] GetParkExpansions()
    {
        return parkExpansions;
    }

    public void SaveParkExpansionStates()
	{
		SaveData<ParkExpansionManager, ParkExpansionManagerSaveData>.CreateSaveDataObject(this).Save();
		SocialPlatformsManager.Instance.DoServerSave();
	}

    private ParkExpansion GetParkExpansionByID(int idNumber)
    {
        if (parkExpansions == null)
        {
            return null;
        }

        for (int i = 0; i < parkExpansions.Length; i++)
        {
            if (parkExpansions[i] != null && parkExpansions[i].ParkExpansionID == idNumber)
            {
                return parkExpansions[i];
            }
        }
        return null;
    }

	/// <summary>
	/// A fixed table from ID to a fence grid cell. IDs outside 1 to 12 give (−1, −1).
	/// </summary>
	private Point GetExpansionGridPositionByID(int parkExpansionID)
	{
		switch (parkExpansionID)
		{
		case 1:
			return new Point(0, 0);

		case 2:
			return new Point(3, 0);

		case 3:
			return new Point(0, 1);

		case 4:
			return new Point(3, 1);

		case 5:
			return new Point(0, 2);

		case 6:
			return new Point(1, 2);

		case 7:
			return new Point(2, 2);

		case 8:
			return new Point(3, 2);

		case 9:
			return new Point(0, 3);

		case 10:
			return new Point(1, 3);

		case 11:
			return new Point(2, 3);

		case 12:
			return new Point(3, 3);

		default:
			return new Point(-1, -1);
		}
	}

	private void RegisterToEvents()
	{
		OnBuyExpansionButtonPressed += OnBuyExpansionButtonPressedHandler;
		EventSystem.Register(this, typeof(NatureEvents));
	}

	private void UnregisterToEvents()
	{
		OnBuyExpansionButtonPressed -= OnBuyExpansionButtonPressedHandler;
		EventSystem.Unregister(this, typeof(NatureEvents));
	}

	private void OnBuyExpansionButtonPressedHandler(int parkExpansionID)
	{
		// The result is ignored, so these events and the marker refresh run even when the purchase
		// was refused.
		BuyParkExpansion(parkExpansionID);
		EventSystem.Dispatch(ParkEditorEvent.ParkChanged, false);
		EventSystem.Dispatch(ParkEditorEvent.ExpansionSlotPurchased, null);
        ParkExpansionIconMarkerManager.Instance.UpdateAllParkExpansionIconMarkerBubbles();
	}

    /// <summary>
    /// Disposes of the plots and fences, destroys the shared parent and then unsubscribes. Without
    /// this step the static event would keep calling this manager.
    /// </summary>
    public void Dispose()
    {
        for (int i = 0; i < parkExpansions.Length; i++)
        {
            if(parkExpansions[i] != null)
            {
                parkExpansions[i].Dispose();
                parkExpansions[i] = null;
            }
        }

		if(fenceManager != null)
		{
			fenceManager.Dispose();
		}
		fenceManager = null;

        if(parkExpansionsParent != null)
        {
            UnityEngine.Object.Destroy(parkExpansionsParent);
        }

		UnregisterToEvents();
    }

	public void TintParkExpansions(Color tintColor)
	{
		SetParkExpansionsTintColorAndLevel(tintColor, 0f);
		TintParkFences(tintColor);
	}
		
	public void RemoveParkExpansionsTint()
	{
		// White with level 1 undoes the tint state that TintParkExpansions sets with level 0.
		SetParkExpansionsTintColorAndLevel(Color.white, 1f);
		RemoveParkFencesTint();
	}

	/// <summary>
	/// Adds up the costs of the unlocked plots only. For example, if plots costing 500 and 800 are
	/// unlocked, the result is 1300.
	/// </summary>
	public int GetParkExpansionsValue()
	{
		int cost = 0;

		for(int i = 0; i < parkExpansions.Length; ++i)
		{
			if(parkExpansions[i] != null && !parkExpansions[i].IsLocked())
			{
				cost += parkExpansions[i].CostToPurchase;
			}
		}

		return cost;
	}

	private void SetParkExpansionsTintColorAndLevel(Color colorToTint, float level)
	{
		if(parkExpansionsParent != null)
		{
			Renderer[] renderers = parkExpansionsParent.GetComponentsInChildren<Renderer>();
			if(renderers != null)
			{
				for(int i = 0; i < renderers.Length; ++i)
				{
					renderers[i].material.SetFloat("_Toggle", level);
					renderers[i].material.SetColor("_Color", colorToTint);
				}
			}
		}
	}

	public void TintParkFences(Color colorToTint)
	{
		if(fenceManager != null)
		{
			fenceManager.TintFences(colorToTint);
		}
	}

	public void RemoveParkFencesTint()
	{
		if(fenceManager != null)
		{
			fenceManager.RemoveFencesTint();
		}
	}

    public void HandleEvent(IComparable gameEvent, object data)
    {
		if (gameEvent is NatureEvents)
		{
			switch ((NatureEvents)gameEvent)
			{
			// Only city time updates are handled. Any other event is ignored.
			case NatureEvents.CityTimeUpdated:
					CoroutineRunner.RunCoroutine(SetExpansionNightLightsState());
					break;
			}
		}
    }

	/// <summary>
	/// Sets the night-lights property on locked, visible plots only. The value is 1 at night and 0
	/// otherwise, or 0 when there is no current park. It yields after every renderer and every plot
	/// so the work is spread across frames.
	/// </summary>
	private IEnumerator SetExpansionNightLightsState()
	{
		float value = (ParkManager.currentPark != null && ParkManager.currentPark.IsNightTime()) ? 1f : 0f;
		for (var i = 0; i < parkExpansions.Length; i++)
		{
			if (parkExpansions[i] == null || !parkExpansions[i].IsLocked())
			{
				continue;
			}

			Renderer[] renderers = parkExpansions[i].gameObject.GetComponentsInChildren<Renderer>();

			if(renderers != null)
			{
				for(int j = 0; j < renderers.Length; ++j)
				{
						renderers[j].material.SetFloat("_NightLights", value);
					yield return null;
				}
			}
			yield return null;
		}
	}
}
