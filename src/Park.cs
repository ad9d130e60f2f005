using System;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using Copper.Module.ViewManagerSystem;
using PlayFab.ClientModels;

/// <summary>
/// The park of the "Park" scene: the entities standing in it, its entrance, its visitors (the
/// PeepSpawner), day and night, and its save. It makes itself the current park when it wakes.
/// </summary>
public class Park : MonoBehaviour
{
	private const string PARK_ENTRANCE_OBJECT_NAME = "ParkEntrance";
	private const string PARK_SURROUNDINGS_OBJECT_NAME = "ParkSurroundings";

	/// <summary>
	/// With day and night on, night runs from 20:00 to 6:00 by the game's clock.
	/// </summary>
	private const int NIGHT_START_HOUR = 20;
	private const int NIGHT_END_HOUR = 6;
	private const float NIGHT_CHECK_INTERVAL = 10f;

	/// <summary>
	/// The entrance stands in front of row 0, this far from the grid's edge.
	/// </summary>
	private const float ENTRANCE_DISTANCE_FROM_GRID = 25f;

	public bool mechanicBoothCoverageDirty = false;

	private readonly List<ParkEntity> parkEntities = new List<ParkEntity>();
	private ParkEntrance parkEntrance;
	private GameObject parkSurroundings;
	private PeepSpawner peepSpawner;

	private bool dayNightCyclesEnabled = false;
	private bool wasNightTime = false;
	private float nightCheckCountdown = 0f;

	public PeepSpawner PeepSpawner
	{
		get { return peepSpawner; }
	}

	void Awake()
	{
		peepSpawner = new PeepSpawner(this);
		ParkManager.SetPark(this);
		// The park's scene is up and its save is about to be read: saving waits until it is entered.
		EventSystem.Dispatch(GameStateEvent.ParkLoading);
	}

	void OnDestroy()
	{
		if (ParkManager.currentPark == this)
		{
			ParkManager.SetPark(null);
		}
	}

	void Update()
	{
		peepSpawner.Update(Time.deltaTime);

		if (mechanicBoothCoverageDirty)
		{
			mechanicBoothCoverageDirty = false;
			UpdateMechanicBoothCoverage();
		}

		nightCheckCountdown -= Time.deltaTime;
		if (nightCheckCountdown <= 0f)
		{
			nightCheckCountdown = NIGHT_CHECK_INTERVAL;
			bool isNight = IsNightTime();
			if (isNight != wasNightTime)
			{
				wasNightTime = isNight;
				EventSystem.Dispatch(NatureEvents.CityTimeUpdated);
			}
		}
	}

	#region Save

	public void SavePark()
	{
		ParkSaveData.CreateSaveDataObject(this).Save();
	}

	/// <summary>
	/// The saved park, or null for a new park; a new park's entrance starts at the default price.
	/// </summary>
	public ParkSaveData LoadPark()
	{
		ParkSaveData parkSaveData = ParkSaveData.LoadSaveData();
		if (parkSaveData == null)
		{
			GetParkEntrance().InitializeParkEntrance();
		}
		return parkSaveData;
	}

	#endregion

	#region Entities

	public void AddEntity(ParkEntity parkEntity)
	{
		if (parkEntity != null && !parkEntities.Contains(parkEntity))
		{
			parkEntities.Add(parkEntity);
		}
	}

	public void AddEntityFromSavedData(ParkEntity parkEntity)
	{
		AddEntity(parkEntity);
	}

	public void RemoveEntity(ParkEntity parkEntity)
	{
		parkEntities.Remove(parkEntity);
		peepSpawner.OnParkEntityRemoved(parkEntity);
	}

	/// <summary>
	/// A copy of the list of entities, safe to keep while the park changes.
	/// </summary>
	public List<ParkEntity> GetParkEntitiesAsList()
	{
		return new List<ParkEntity>(parkEntities);
	}

	public List<ParkEntity> GetParkEntitiesByType(CardTypeEnum cardType)
	{
		return parkEntities.FindAll(delegate (ParkEntity pe) { return pe.parkEntityData.cardType == cardType; });
	}

	public List<ParkEntity> GetAllDecorations()
	{
		return parkEntities.FindAll(ParkEntityIdentityHelper.IsParkEntityProp);
	}

	public List<ParkEntity> GetAllMechanicalBooths()
	{
		return parkEntities.FindAll(ParkEntityIdentityHelper.IsParkEntityMaintenanceBooth);
	}

	public int GetTotalParkEntitiesAmount()
	{
		return parkEntities.Count;
	}

	/// <summary>
	/// The entrance of the scene; made in front of the grid when the scene has none.
	/// </summary>
	public ParkEntrance GetParkEntrance()
	{
		if (parkEntrance == null)
		{
			parkEntrance = FindObjectOfType<ParkEntrance>();
		}
		if (parkEntrance == null)
		{
			GameObject entranceObject = new GameObject(PARK_ENTRANCE_OBJECT_NAME);
			entranceObject.transform.SetParent(transform);
			World world = ParkManager.currentParkManager != null ? ParkManager.currentParkManager.GetWorld() : null;
			float gridEdge = world != null ? world.GetWorldBounds().minZ : 0f;
			entranceObject.transform.position = new Vector3(0f, 0f, gridEdge - ENTRANCE_DISTANCE_FROM_GRID);
			parkEntrance = entranceObject.AddComponent<ParkEntrance>();
		}
		return parkEntrance;
	}

	/// <summary>
	/// Every ride finds again the maintenance booths that cover it.
	/// </summary>
	private void UpdateMechanicBoothCoverage()
	{
		for (int i = 0; i < parkEntities.Count; i++)
		{
			BreakableBrick breakableBrick = parkEntities[i].construction.GetBrick<BreakableBrick>();
			if (breakableBrick != null)
			{
				breakableBrick.UpdateListOfDurabilityBonusSources();
			}
		}
	}

	#endregion

	#region Day and night

	public void SetDayNightCyclesEnabled(bool enabled)
	{
		dayNightCyclesEnabled = enabled;
		nightCheckCountdown = 0f;
	}

	public bool IsNightTime()
	{
		if (!dayNightCyclesEnabled || TimeManager.Instance == null)
		{
			return false;
		}
		DateTime? now = TimeManager.Instance.GetDateTime();
		if (!now.HasValue)
		{
			return false;
		}
		int hour = now.Value.ToLocalTime().Hour;
		return hour >= NIGHT_START_HOUR || hour < NIGHT_END_HOUR;
	}

	#endregion

	#region Tint

	public void TintParkSurroundings(Color colorToTint)
	{
		GetParkEntrance().TintParkEntranceBuilding(colorToTint);
		SetSurroundingsTint(colorToTint, 0f);
	}

	public void RemoveParkSurroundingsTint()
	{
		GetParkEntrance().RemoveParkEntranceBuildingTint();
		SetSurroundingsTint(Color.white, 1f);
	}

	private void SetSurroundingsTint(Color colorToTint, float level)
	{
		if (parkSurroundings == null)
		{
			Transform child = transform.Find(PARK_SURROUNDINGS_OBJECT_NAME);
			parkSurroundings = child != null ? child.gameObject : null;
		}
		if (parkSurroundings == null)
		{
			return;
		}
		Renderer[] renderers = parkSurroundings.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].material.SetFloat("_Toggle", level);
			renderers[i].material.SetColor("_Color", colorToTint);
		}
	}

	#endregion

	#region Life cycle

	/// <summary>
	/// The assets of the entities' models are let go once they all stand in the park.
	/// </summary>
	public void UnloadAssetBundlesPostLoad()
	{
		HashSet<string> unloaded = new HashSet<string>();
		for (int i = 0; i < parkEntities.Count; i++)
		{
			string identificationName = parkEntities[i].parkEntityData.identificationName;
			if (unloaded.Add(identificationName))
			{
				ResourceLoader.UnloadAssetBundle(identificationName, false);
			}
		}
	}

	/// <summary>
	/// The park is loaded: day and night follow the player's level, the leaderboards start from
	/// the park's value and the game enters the park. Gifts that friends sent meanwhile wait in
	/// the player's server inventory: then the gifts view opens with that inventory
	/// (announcements wait for it to close).
	/// </summary>
	public void EnterPark()
	{
		if (Evrivik.RCTM.Player.Account.Instance.PlayerLevel >= 4)
		{
			SetDayNightCyclesEnabled(true);
		}
		LeaderboardsManager.Instance.Initialize();
		EventSystem.Dispatch(GameStateEvent.ParkBeingEntered);
		EventSystem.Dispatch(GameStateEvent.ParkEntered);
		SocialInventoryManager.Instance.GetUserInventory(ShowWaitingGifts);
	}

	private void ShowWaitingGifts(List<ItemInstance> inventory)
	{
		if (!inventory.Exists(item => item.ItemId.Contains("Gift")))
		{
			return;
		}
		SocialGiftView.SocialGiftUpdateViewData data = new SocialGiftView.SocialGiftUpdateViewData();
		data.command = SocialGiftView.SocialGiftUpdateViewCommand.InitializeSocialGiftView;
		data.data = inventory;
		ViewManager.Instance.AddView(ViewIDs.SocialGiftsView, data);
	}

	/// <summary>
	/// Lets go of the entities and the entrance's marker; the scene change then destroys the
	/// objects.
	/// </summary>
	public void Dispose()
	{
		// The park is closing: as while one loads, nothing is saved until a park is entered again.
		EventSystem.Dispatch(GameStateEvent.ParkLoading);
		peepSpawner.Dispose();
		if (parkEntrance != null)
		{
			parkEntrance.Dispose();
		}
		parkEntities.Clear();
	}

	#endregion
}
