using System;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.L10N;

/// <summary>
/// One thing standing in the park, made from a card: an attraction, a shop, a booth, a decoration
/// or a coaster. It holds the card's data, its bricks (visitors, cash, breakdowns, influence...),
/// where it stands in the grid and how it is turned, whether it is open and reached from the
/// entrance, and the scene object ParkEntityComponent drives.
/// </summary>
public class ParkEntity
{
	private const string OPENING_EVENT_NAME = "entity_opening";

	public GameObject gameObject;
	public GameObject parkEntityModels;
	public GameObject visualComponentsParent;

	public BaseCardData parkEntityData;
	public ParkEntityConstruction construction;

	public int instanceNumber = ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED;
	public string entityName = string.Empty;

	private Point positionInGrid;
	private ParkConstants.RotationAngleMultiplier rotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
	private bool connectedToEntrance = false;
	private bool isOpen = true;
	private bool visualizingMode = false;
	private bool isDisposed = false;

	private readonly List<WorldBlock> underbuildingWorldBlocks = new List<WorldBlock>();

	private Action<ParkEntity> onParkEntityReady;

	private ParkEntity(BaseCardData parkEntityData)
	{
		this.parkEntityData = parkEntityData;
		construction = new ParkEntityConstruction();
		AddBricks();
	}

	/// <summary>
	/// Every entity counts visitors; the others come with its kind of card.
	/// </summary>
	private void AddBricks()
	{
		construction.AddBrick(new BasicBrick(construction, this, parkEntityData));

		BaseCoasterData coasterData = parkEntityData as BaseCoasterData;
		if (coasterData != null)
		{
			CoasterBrick coasterBrick = new CoasterBrick(construction, this, coasterData);
			coasterBrick.SetTotalStats();
			construction.AddBrick(coasterBrick);
		}
		if (parkEntityData is CollectiblePEData || coasterData != null)
		{
			construction.AddBrick(new CollectableBrick(construction, this, parkEntityData));
		}
		if (parkEntityData is RideData || coasterData != null)
		{
			construction.AddBrick(new BreakableBrick(construction, this, parkEntityData));
		}
		if (parkEntityData is BathroomData)
		{
			construction.AddBrick(new BathroomBrick(construction, this, (BathroomData)parkEntityData));
		}
		if (parkEntityData is InfluenceablePEData)
		{
			construction.AddBrick(new InfluenceBrick(construction, this, (InfluenceablePEData)parkEntityData));
		}
		if (DecoratedBrick.CanBeAffectedByProps(this))
		{
			construction.AddBrick(new DecoratedBrick(construction, this));
		}
	}

	#region Creation and loading

	/// <summary>
	/// Makes a new entity from a card; the callback gets it once its scene object is ready, or
	/// null when its model cannot be loaded.
	/// </summary>
	public static void CreateParkEntity(BaseCardData parkEntityData, Action<ParkEntity> onCreated)
	{
		if (parkEntityData == null)
		{
			onCreated(null);
			return;
		}
		ParkEntity parkEntity = new ParkEntity(parkEntityData);
		parkEntity.onParkEntityReady = onCreated;
		ParkEntityComponent.LoadAndGetParkEntityGameObjectFromPrefab(parkEntityData, parkEntity);
	}

	/// <summary>
	/// Rebuilds a saved entity where it stood, under parent, and puts it back on the world's
	/// blocks. The callback is called once, with the entity or with null.
	/// </summary>
	public static void LoadDatafromSaveData(ParkEntitySaveData peSaveData, BaseCardData parkEntityData, World world, GameObject parent, Action<ParkEntity> onLoaded)
	{
		ParkEntity parkEntity = new ParkEntity(parkEntityData);
		parkEntity.instanceNumber = peSaveData.instanceNumber;
		parkEntity.entityName = peSaveData.entityName;
		parkEntity.isOpen = peSaveData.isOpen;
		parkEntity.rotation = (ParkConstants.RotationAngleMultiplier)(((peSaveData.rotation % 4) + 4) % 4);
		parkEntity.positionInGrid = new Point(peSaveData.positionX, peSaveData.positionY);
		parkEntity.construction.LoadDatafromSaveData(peSaveData);

		parkEntity.onParkEntityReady = delegate (ParkEntity loaded)
		{
			if (loaded == null)
			{
				onLoaded(null);
				return;
			}

			Point size = parkEntity.GetCurrentSizing();
			parkEntity.gameObject.transform.position = ParkManager.currentParkManager.CalculatePlacementPosition(parkEntity.positionInGrid, size);
			if (parent != null)
			{
				parkEntity.gameObject.transform.SetParent(parent.transform);
			}
			parkEntity.visualComponentsParent.transform.rotation = Quaternion.Euler(0f, ParkConstants.ConvertRotationAngleMultiplierToAngle(parkEntity.rotation), 0f);
			world.AddParkEntity(parkEntity.positionInGrid, parkEntity);

			// Until the park has loaded, the entity is shown without running.
			parkEntity.visualizingMode = true;
			parkEntity.CheckConnectionToPath(world, false, false);

			BreakableBrick breakableBrick = parkEntity.construction.GetBrick<BreakableBrick>();
			if (peSaveData.isBroken && breakableBrick != null)
			{
				breakableBrick.BreakRide(false);
			}
			parkEntity.ApplyVisualState();

			onLoaded(parkEntity);
		};
		ParkEntityComponent.LoadAndGetParkEntityGameObjectFromPrefab(parkEntityData, parkEntity);
	}

	/// <summary>
	/// The scene object is ready (or null when the model could not be loaded).
	/// </summary>
	public void OnParkEntityComponentInitialized(ParkEntityComponent parkEntityComponent)
	{
		Action<ParkEntity> callback = onParkEntityReady;
		onParkEntityReady = null;

		if (parkEntityComponent == null)
		{
			isDisposed = true;
			if (callback != null)
			{
				callback(null);
			}
			return;
		}

		parkEntityComponent.InitializeParkEntity(this);
		if (parkEntityData is BYOCoasterData)
		{
			CoasterModelPrefab.Build(parkEntityModels);
			WoodenSupportPrefab.Build();
		}
		if (callback != null)
		{
			callback(this);
		}
	}

	/// <summary>
	/// The save of the entity as it stands now.
	/// </summary>
	public ParkEntitySaveData CreateSaveData()
	{
		ParkEntitySaveData peSaveData = new ParkEntitySaveData();
		peSaveData.identificationName = parkEntityData.identificationName;
		peSaveData.positionX = positionInGrid.x;
		peSaveData.positionY = positionInGrid.y;
		peSaveData.rotation = (int)rotation;
		peSaveData.instanceNumber = instanceNumber;
		peSaveData.entityName = entityName;
		peSaveData.isOpen = isOpen;

		BreakableBrick breakableBrick = construction.GetBrick<BreakableBrick>();
		peSaveData.isBroken = breakableBrick != null && breakableBrick.IsBroken;

		CollectableBrick collectableBrick = construction.GetBrick<CollectableBrick>();
		if (collectableBrick != null)
		{
			collectableBrick.FillSaveData(peSaveData);
		}

		BasicBrick basicBrick = construction.GetBrick<BasicBrick>();
		peSaveData.peepsPerHourPresimulation = basicBrick.PeepsPerHourPresimulation;
		peSaveData.numRequestsPresimulation = basicBrick.NumRequestsPresimulation;
		peSaveData.cashFlowPresimulation = basicBrick.CashFlowPresimulation;
		peSaveData.loadPresimulation = basicBrick.LoadPresimulation;
		peSaveData.avgSatisfaction = basicBrick.AvgSatisfaction;
		return peSaveData;
	}

	#endregion

	#region Data

	public BaseCardData GetParkEntityData()
	{
		return parkEntityData;
	}

	/// <summary>
	/// The level of the entity's card.
	/// </summary>
	public int Level
	{
		get { return parkEntityData.GetLevel(); }
	}

	public Point PositionInGrid
	{
		get { return positionInGrid; }
		set { positionInGrid = value; }
	}

	public bool ConnectedToEntrance
	{
		get { return connectedToEntrance; }
	}

	/// <summary>
	/// A closed entity (a coaster whose track is not finished) takes no visitors.
	/// </summary>
	public bool IsOpen
	{
		get { return isOpen; }
		set
		{
			if (isOpen == value)
			{
				return;
			}
			isOpen = value;
			UpdateAvailability();
			ApplyVisualState();
		}
	}

	public bool IsDisposed
	{
		get { return isDisposed; }
	}

	/// <summary>
	/// Open, reached from the entrance and not broken: the entity takes visitors and earns.
	/// </summary>
	public bool IsOperating()
	{
		BreakableBrick breakableBrick = construction.GetBrick<BreakableBrick>();
		return isOpen && connectedToEntrance && (breakableBrick == null || !breakableBrick.IsBroken);
	}

	public bool MaxCapacity(int level, out int maxCapacity)
	{
		CoasterBrick coasterBrick = construction.GetBrick<CoasterBrick>();
		if (coasterBrick != null)
		{
			maxCapacity = coasterBrick.MaxCapacity;
			return maxCapacity > 0;
		}
		if (parkEntityData is CollectiblePEData)
		{
			return ((CollectiblePEData)parkEntityData).MaxCapacity(level, out maxCapacity);
		}
		if (parkEntityData is BathroomData)
		{
			return ((BathroomData)parkEntityData).MaxCapacity(level, out maxCapacity);
		}
		maxCapacity = 0;
		return false;
	}

	public bool Storage(int level, out int storage)
	{
		CoasterBrick coasterBrick = construction.GetBrick<CoasterBrick>();
		if (coasterBrick != null)
		{
			storage = coasterBrick.Storage;
			return storage > 0;
		}
		if (parkEntityData is CollectiblePEData)
		{
			return ((CollectiblePEData)parkEntityData).Storage(level, out storage);
		}
		storage = 0;
		return false;
	}

	/// <summary>
	/// Minutes the entity runs with a full store before it breaks. False, with int.MaxValue, for
	/// an entity that never breaks.
	/// </summary>
	public bool Durability(int level, out int durability)
	{
		CoasterBrick coasterBrick = construction.GetBrick<CoasterBrick>();
		if (coasterBrick != null && coasterBrick.Durability > 0)
		{
			durability = coasterBrick.Durability;
			return true;
		}
		RideData rideData = parkEntityData as RideData;
		if (rideData != null && rideData.Durability(level, out durability))
		{
			return true;
		}
		durability = int.MaxValue;
		return false;
	}

	public int GetPlacingCost()
	{
		if (parkEntityData is BaseParkEntityData)
		{
			return ((BaseParkEntityData)parkEntityData).placingCost;
		}
		if (parkEntityData is BaseCoasterData)
		{
			return ((BaseCoasterData)parkEntityData).placingCost;
		}
		return 0;
	}

	/// <summary>
	/// Selling gives back what placing cost; it reads only the card, so it holds after Dispose.
	/// </summary>
	public int GetRefundAmount()
	{
		return GetPlacingCost();
	}

	/// <summary>
	/// The numbered display name, given when the entity is first placed.
	/// </summary>
	public void SetParkEntityName()
	{
		string name = Localization.Instance.GetLocalizedString(parkEntityData.locNameId);
		entityName = instanceNumber != ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED
			? name + " " + instanceNumber
			: name;
	}

	/// <summary>
	/// Reports to analytics that the entity opened to visitors (a coaster whose track is done).
	/// </summary>
	public void LogOpeningMetric()
	{
		AnalyticsWrapper.SendEvent(OPENING_EVENT_NAME, new Dictionary<string, object>
		{
			{ "openedEntityId", parkEntityData.identificationName },
			{ "openedEntityNumber", instanceNumber }
		});
	}

	#endregion

	#region Size and rotation

	private Point GetBaseSize()
	{
		BaseParkEntityData entityData = parkEntityData as BaseParkEntityData;
		if (entityData == null && parkEntityData is BaseCoasterData)
		{
			entityData = ((BaseCoasterData)parkEntityData).GetCoasterStationData();
		}
		if (entityData == null)
		{
			return new Point(1, 1);
		}
		return new Point(Mathf.Max(1, entityData.width), Mathf.Max(1, entityData.length));
	}

	/// <summary>
	/// The footprint in blocks for a rotation: width and length swap at a quarter turn.
	/// </summary>
	public Point GetSizing(ParkConstants.RotationAngleMultiplier rotation)
	{
		Point size = GetBaseSize();
		if (rotation == ParkConstants.RotationAngleMultiplier.Rotated_90 || rotation == ParkConstants.RotationAngleMultiplier.Rotated_270)
		{
			return new Point(size.y, size.x);
		}
		return size;
	}

	public Point GetCurrentSizing()
	{
		return GetSizing(rotation);
	}

	public int GetHorizontalSize()
	{
		return GetCurrentSizing().x;
	}

	public int GetVerticalSize()
	{
		return GetCurrentSizing().y;
	}

	public ParkConstants.RotationAngleMultiplier GetRotation()
	{
		return rotation;
	}

	public void SetRotation(ParkConstants.RotationAngleMultiplier rotation)
	{
		this.rotation = rotation;
	}

	/// <summary>
	/// A quarter turn further.
	/// </summary>
	public void Rotate()
	{
		rotation = (ParkConstants.RotationAngleMultiplier)(((int)rotation + 1) % 4);
	}

	#endregion

	#region Editing

	/// <summary>
	/// The arrows around the entity show that it can be moved.
	/// </summary>
	public void StartedEditing()
	{
		ParkEntityComponent component = GetComponent();
		if (component != null)
		{
			component.CreateMovingArrows();
		}
	}

	/// <summary>
	/// The entity moved: its tiles show which blocks under it are free (green) or not (red), and
	/// the blocks it now covers are kept.
	/// </summary>
	public void ParkEntityMoved(bool[][] availableTiles)
	{
		ParkEntityComponent component = GetComponent();
		if (component != null)
		{
			component.CreateOrUpdateMovingTiles(availableTiles);
		}

		underbuildingWorldBlocks.Clear();
		World world = ParkManager.currentParkManager != null ? ParkManager.currentParkManager.GetWorld() : null;
		if (world == null || gameObject == null)
		{
			return;
		}
		Point size = GetCurrentSizing();
		Vector3 corner = gameObject.transform.position - new Vector3((size.x / 2f - 0.5f) * Tile.width, 0f, (size.y / 2f - 0.5f) * Tile.width);
		Point cornerInGrid = world.WorldToGridPosition(corner);
		for (int i = 0; i < size.x; i++)
		{
			for (int j = 0; j < size.y; j++)
			{
				WorldBlock block = world.GetBlock(cornerInGrid.x + i, cornerInGrid.y + j);
				if (block != null)
				{
					underbuildingWorldBlocks.Add(block);
				}
			}
		}
	}

	/// <summary>
	/// Forgets the blocks the moving entity covered, before it moves or turns.
	/// </summary>
	public void RemoveUnderbuildingWorldBlocks(World world)
	{
		underbuildingWorldBlocks.Clear();
	}

	/// <summary>
	/// The placement is confirmed: the editing arrows and tiles go, a new entity gets its number
	/// and name, and its connection to the paths is checked where it now stands.
	/// </summary>
	public void ConfirmedEdition(World world)
	{
		EndEditingVisuals();
		if (instanceNumber == ParkEntityNamingManager.PARK_ENTITY_INSTANCE_NUMBER_NOT_ASSIGNED || string.IsNullOrEmpty(entityName))
		{
			ParkEntityNamingManager.Instance.SetParkEntityInstanceNumber(this);
		}
		CheckConnectionToPath(world, true, false);
	}

	public void CancelledEditing(World world)
	{
		EndEditingVisuals();
		if (!isDisposed)
		{
			CheckConnectionToPath(world, true, false);
		}
	}

	private void EndEditingVisuals()
	{
		underbuildingWorldBlocks.Clear();
		ParkEntityComponent component = GetComponent();
		if (component != null)
		{
			component.DestroyMovingArrows();
			component.DestroyMovingTiles();
		}
	}

	/// <summary>
	/// Whether a path reached from the entrance runs beside the entity where it stands. When that
	/// changes, the entity starts or stops earning; with refreshVisuals its looks and marker
	/// follow, and with sendParkChanged the park is saved.
	/// </summary>
	public void CheckConnectionToPath(World world, bool refreshVisuals, bool sendParkChanged)
	{
		if (world == null || isDisposed)
		{
			return;
		}
		bool connected = world.IsFootprintConnectedToEntrance(positionInGrid, GetCurrentSizing());
		if (connected == connectedToEntrance)
		{
			return;
		}
		connectedToEntrance = connected;
		UpdateAvailability();

		if (refreshVisuals)
		{
			ApplyVisualState();
		}
		if (sendParkChanged)
		{
			Evrivik.RCTM.Events.EventSystem.Dispatch(Evrivik.RCTM.ParkEditor.ParkEditorEvent.ParkChanged, false);
		}
	}

	private void UpdateAvailability()
	{
		CollectableBrick collectableBrick = construction.GetBrick<CollectableBrick>();
		if (collectableBrick != null)
		{
			collectableBrick.EntityAvailabilityStatusChanged(IsOperating(), true);
		}
	}

	#endregion

	#region Visual state

	/// <summary>
	/// An entity runs its animations while it operates and is not only being shown.
	/// </summary>
	public bool ShouldBeAnimated()
	{
		return !visualizingMode && IsOperating();
	}

	/// <summary>
	/// In visualizing mode the entity is shown without running (while the park loads, or a coaster
	/// whose track is not valid).
	/// </summary>
	public void SetVisualizingMode(bool visualizing)
	{
		visualizingMode = visualizing;
		ApplyVisualState();
	}

	/// <summary>
	/// Animations, extras and lights follow whether the entity runs; the broken effect follows
	/// its breakdown; and its marker is refreshed.
	/// </summary>
	public void ApplyVisualState()
	{
		ParkEntityComponent component = GetComponent();
		if (component != null)
		{
			bool animated = ShouldBeAnimated();
			component.SetAnimationEnabled(animated);
			component.SetExtrasInRideEnabled(animated);
			component.SetLightingAnimationEnabled(animated);

			BreakableBrick breakableBrick = construction.GetBrick<BreakableBrick>();
			component.SetBrokenVFX(breakableBrick != null && breakableBrick.IsBroken);
		}
		RefreshMarker();
	}

	/// <summary>
	/// The bubble over the entity: cash to collect, broken, or nothing.
	/// </summary>
	public void RefreshMarker()
	{
		if (isDisposed || !ParkEntitiesIconMarkerManager.IsActive())
		{
			return;
		}
		ParkEntitiesIconMarkerManager.Instance.UpdateParkEntityIconMarker(this);
	}

	public void PlayUpgradeVFX()
	{
		ParkEntityComponent component = GetComponent();
		if (component != null)
		{
			component.PlayUpgradeVFX();
		}
	}

	public void PlayPlacedVFX()
	{
		ParkEntityComponent component = GetComponent();
		if (component != null)
		{
			component.PlayPlacedVFX();
		}
	}

	private ParkEntityComponent GetComponent()
	{
		if (isDisposed || gameObject == null)
		{
			return null;
		}
		return gameObject.GetComponent<ParkEntityComponent>();
	}

	#endregion

	/// <summary>
	/// Removes the entity from the scene: its marker and its object go. The card data stays, so
	/// the entity can still be read (its cost, its type) after this. Safe to call twice.
	/// </summary>
	public void Dispose()
	{
		if (isDisposed)
		{
			return;
		}
		isDisposed = true;

		if (ParkEntitiesIconMarkerManager.IsActive())
		{
			ParkEntitiesIconMarkerManager.Instance.RemoveParkEntityIconMarker(this);
		}
		underbuildingWorldBlocks.Clear();

		if (gameObject != null)
		{
			UnityEngine.Object.Destroy(gameObject);
		}
	}
}
