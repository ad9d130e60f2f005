/*
 * Turns game events and touch input into park editing: placing, moving, rotating, deleting,
 * swapping and selecting park entities, and painting path, grass and fence tiles in terraform
 * mode. Events from the game state, editor, terraform, coaster building, UI and application set
 * mode flags such as construction, terraform and coaster-builder mode, and the tap, hold, drag and
 * touch-end handlers read those flags to choose what to do. The entity being edited is held in
 * currentParkEntity, and its pre-edit grid position and rotation are kept so Cancel and Delete act
 * where the world still holds it. Saved entities are loaded in frame-spread batches, and coasters
 * are handed to the coaster editor afterwards.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using DG.Tweening;


using Copper;
using Copper.Utils;
using Copper.Module.ViewManagerSystem;

using Evrivik.RCTM;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Influence;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.Views.TerraformingView;

public class ParkEditor : IEventObserver
{
	/// <summary>
	/// Path blocks gained and lost while painting in terraform mode. They build up across strokes
	/// and are handed to pathfinding and influence updates, then cleared, when the terraform Cancel
	/// event arrives. A block painted back and forth can be appended more than once, and can end up
	/// in both lists.
	/// </summary>
	public List<WorldBlock> addedPaths = new List<WorldBlock>();
	public List<WorldBlock> removedPaths = new List<WorldBlock>();
	
	private const float DIST_OFF_GROUND = 0.5f;
	/// <summary>
	/// Height the entity's models are tweened to while being carried; they are tweened back to 0
	/// when the touch ends or the placement is confirmed.
	/// </summary>
	private const float DIST_OFF_GROUND_MOVING = 5f;
	/// <summary>
	/// Duration in seconds shared by the lift, drop, snap and rotate tweens.
	/// </summary>
	private const float TWEEN_TIME = 0.15f;
	private const Ease TWEEN_TYPE = Ease.OutSine;

	/// <summary>
	/// Handle of the running connection check, kept so a new start or Dispose can stop the previous
	/// run first.
	/// </summary>
	IEnumerator checkParkEntitiesConnectionsCoroutine;
	
	private ParkExpansionManager parkExpansionManager = null;
	
	private GameObject parkEntitiesParent = null;
	
	/// <summary>
	/// Result of the latest tile availability check for currentParkEntity; the HUD is only told
	/// when this value flips.
	/// </summary>
	private bool isValidPlacement = false;
	
	/// <summary>
	/// Set from the touch that picks up the current entity until that touch ends; while set, drags
	/// move the entity instead of painting.
	/// </summary>
	private bool movingParkEntity = false;
	
	/// <summary>
	/// Tells an edit of an already placed entity apart from placing a new one; Confirm, Cancel and
	/// Delete branch on it.
	/// </summary>
	private bool editingExistingParkEntity = false;
	
	private World worldObject;
	
	/// <summary>
	/// Selected or edited entity. Handlers that run while inConstructionMode or movingParkEntity is
	/// set use it without a null check.
	/// </summary>
	private ParkEntity currentParkEntity;
	
	/// <summary>
	/// Where the world grid still has the entity registered during an edit: ConfirmPlacement and
	/// Delete remove it from here, and Cancel moves it back here.
	/// </summary>
	private Point beforeEditGridPosition;
	private ParkConstants.RotationAngleMultiplier beforeEditRotation;
	
	/// <summary>
	/// Drag state: the grid position when the drag began, the current clamped grid position, and
	/// the whole-tile offset of the input from its start point.
	/// </summary>
	private Point startingPEGridPosition;
	private Point currentGridPosition;
	private Point currentGridDist;
	
	/// <summary>
	/// Ground point where the drag began. The offset from that point to the entity keeps the
	/// grabbed spot under the finger while dragging.
	/// </summary>
	private Vector3 peMoveInputStartPosition;
	
	private Vector3 currentDistanceBetweenPEAndInput;

	/// <summary>
	/// Last snap or rotate tween, killed in Dispose.
	/// </summary>
	private Tweener peTween;
	
	private bool inBuildMenu = false;

	private bool inConstructionMode = false;
	
	private bool inCoasterBuilderMode = false;
	
	private bool inTerraformMode = false;
	private bool inDrawPathMode = false;
	private bool inDrawFenceMode = false;
	
	private bool currentlyPaintingPath = false;
	private bool currentlyPaintingFence = false;
	
	/// <summary>
	/// Painting only happens while this is false; the camera toggle sets it true so that drags no
	/// longer paint.
	/// </summary>
	private bool paintingLocked = true;
	
	private ParkConstants.TileTextureType textureToPaint = ParkConstants.TileTextureType.Path;
	private int fenceIDToPaint;

	private CoasterEditor coasterEditor = new CoasterEditor();

	private bool isReloadingOrQuitting = false;
	
	/// <summary>
	/// Shared by Register and Unregister so that both calls cover exactly the same event types.
	/// </summary>
	private readonly System.Type[] eventsToListen = new System.Type[]
	{
		typeof(GameStateEvent),
		typeof(ParkEditorEvent),
		typeof(TerraformEditorEvent),
		typeof(CoasterBuildingEvent),
		typeof(UIEvent),
		typeof(Evrivik.RCTM.ApplicationState.ApplicationStateEvent)
	};
	
	/// <summary>
	/// Screen point and kind of the pending build. StartBuildParkEntity stores them for the
	/// creation callback, and the callback resets the kind to None.
	/// </summary>
	private Vector2 buildParkEntityPosition;

	private ParkEntityBuildType buildParkEntityType = ParkEntityBuildType.None;
	
	private enum ParkEntityBuildType
	{
		FromButton,
		Dragging,
		None
	}
	
	/// <summary>
	/// Placed decoration waiting to be replaced; set by StartSwapEntity and consumed by
	/// OnCreateSwappedEntityDone.
	/// </summary>
	private ParkEntity parkEntityToSwap = null;
	
	/// <summary>
	/// isLoadingParkEntities is true while LoadParkEntities runs. shouldLoadCoasterTracks must be
	/// set true by other code before coaster tracks are loaded.
	/// </summary>
	public bool isLoadingParkEntities = false;
	public bool shouldLoadCoasterTracks = false;

	/// <summary>
	/// Decided once per load from database data and the save version; when true, each loaded entity
	/// with a CollectableBrick has its price reset.
	/// </summary>
	private bool shouldResetDefaultPrice = false;
	
	/// <summary>
	/// Number of load callbacks received, null results included, so that the wait in
	/// LoadParkEntities can finish.
	/// </summary>
	private int loadedParkEntitiesCount = 0;
	
	private List<ParkEntity> coastersToLoad = new List<ParkEntity>();

	/// <summary>
	/// Game events are registered here, but input handlers are only attached later, on ParkEntered.
	/// </summary>
	public ParkEditor(World worldObject)
	{
		this.worldObject = worldObject;
		this.parkExpansionManager = new ParkExpansionManager(worldObject);
		
		EventSystem.Register(this, eventsToListen);

		textureToPaint = ParkConstants.TileTextureType.Path;
		fenceIDToPaint = Fence.NO_FENCE;

	}
	
	/// <summary>
	/// Created lazily on the first read as a scene object named ParkEntities, and placed entities
	/// are parented under it. After Dispose sets it to null, a later read creates a new one.
	/// </summary>
	private GameObject ParkEntitiesParent
	{
		get
		{
			if (parkEntitiesParent == null)
			{
				parkEntitiesParent = new GameObject("ParkEntities");
			}
			return parkEntitiesParent;
		}
		set
		{
			parkEntitiesParent = value;
		}
	}
	
	/// <summary>
	/// Event and input subscriptions are dropped before any reference is cleared, so no handler
	/// runs against a half-cleared editor. Dispose also disposes the shared InfluenceSystem
	/// instance.
	/// </summary>
	public void Dispose()
	{
		EventSystem.Unregister(this, eventsToListen);
		
		UnregisterInputEvents();

		StopCheckParkEntitiesConnections();

		InfluenceSystem.Instance.Dispose();
		
		currentParkEntity = null;
		
		worldObject = null;
		
		ParkEntitiesParent = null;
		
		coasterEditor.Dispose();
		coasterEditor = null;
		
		if (peTween != null)
		{
			peTween.Kill();
			peTween = null;
		}
		
		if (parkExpansionManager != null)
		{
			parkExpansionManager.Dispose();
			parkExpansionManager = null;
		}

	}
	
	private void RegisterInputEvents()
	{
		InputSystem.onScreenInput += OnScreenInputHandler;
		InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;

		InputSystem.onTap += OnTapHandler;
		InputSystem.onHold += OnHoldHandler;
		InputSystem.onDrag += OnDragHandler;
	}
	
	private void UnregisterInputEvents()
	{
		InputSystem.onScreenInput -= OnScreenInputHandler;
		InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;

		InputSystem.onTap -= OnTapHandler;
		InputSystem.onHold -= OnHoldHandler;
		InputSystem.onDrag -= OnDragHandler;
	}
	
	#region Stop Check Park Entities
	
	/// <summary>
	/// Stops any earlier run first, so at most one connection check coroutine is active.
	/// </summary>
	private void StartCheckParkEntitiesConnections()
	{
		StopCheckParkEntitiesConnections();
		
		checkParkEntitiesConnectionsCoroutine = CheckParkEntitiesConnections();
		CoroutineRunner.RunCoroutine(checkParkEntitiesConnectionsCoroutine);
	}
	
	private void StopCheckParkEntitiesConnections()
	{
		if (checkParkEntitiesConnectionsCoroutine != null)
		{
			CoroutineRunner.StopCoroutine(checkParkEntitiesConnectionsCoroutine);
			checkParkEntitiesConnectionsCoroutine = null;
		}
	}
	
	/// <summary>
	/// Checks one entity every 0.2 seconds over a list taken when the coroutine starts, spreading
	/// the work across frames; 10 entities take about 2 seconds. Entities added after the start are
	/// not checked by this run.
	/// </summary>
	private IEnumerator CheckParkEntitiesConnections()
	{
		List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesAsList();
		WaitForSeconds waitForSecondsInstance = new WaitForSeconds(0.2f);
		
		int parkEntitiesCount = parkEntities.Count;
		for (int i = 0; i < parkEntitiesCount; i++)
		{
			parkEntities[i].CheckConnectionToPath(worldObject, true, true);
			yield return waitForSecondsInstance;
		}
	}
	
	#endregion
	
	#region Handle Events

	/// <summary>
	/// Dispatches on the event's enum type and then on its value, changing mode flags and opening
	/// views. After a reload request or a quit, isReloadingOrQuitting is set and nothing here
	/// clears it, so this instance ignores every later event.
	/// </summary>
	public void HandleEvent(System.IComparable gameEvent, object data)
	{
		if (isReloadingOrQuitting)
		{
			return;
		}
		
		if (gameEvent is GameStateEvent)
		{
			switch((GameStateEvent)gameEvent)
			{
				// Input handlers are attached only once the park is entered; HeatmapsState
				// detaches them and QuitHeatmapsState attaches them again.
				case GameStateEvent.ParkEntered:
					ViewManager.Instance.AddView(ViewID.ParkEditorHUDView, null);
					ViewManager.Instance.AddView(ViewID.BuildButtonHUDView, null);
					ViewManager.Instance.AddView(ViewID.MainHUDView, null);
					ViewManager.Instance.AddView(ViewID.UIParkEditorView, null);
					ViewManager.Instance.AddView(ViewID.MainMenuView, null);
					RegisterInputEvents();
					break;
				case GameStateEvent.NormalGameState:
					ResetAllFlagsAndReferences();
					break;
				// Terraform mode opens in path painting with painting unlocked, so the first
				// stroke paints path.
				case GameStateEvent.TerraformEditorState:
					UnselectCurrentParkEntity();
					inTerraformMode = true;
					inDrawPathMode = true;
					paintingLocked = false;
					inDrawFenceMode = false;
					textureToPaint = ParkConstants.TileTextureType.Path;
					ViewManager.Instance.AddView(ViewID.TerraformEditorView, null);
					EventSystem.Dispatch(ParkEditorEvent.PaintingPathStart);
					break;
				// Input is detached while heatmaps show, and the selection reference is dropped
				// directly rather than through UnselectCurrentParkEntity.
				case GameStateEvent.HeatmapsState:
					UnregisterInputEvents();
					currentParkEntity = null;
					Color t = HeatmapsView.GetViewTintingColor();
					parkExpansionManager.TintParkExpansions(t);
					ParkManager.currentPark.TintParkSurroundings(t);
					break;
				case GameStateEvent.QuitHeatmapsState:
					RegisterInputEvents();
					parkExpansionManager.RemoveParkExpansionsTint();
					ParkManager.currentPark.RemoveParkSurroundingsTint();
					break;
				case GameStateEvent.CoasterBuildingState:
					Color tc = CoasterBuildingView.GetViewTintingColor();
					parkExpansionManager.TintParkExpansions(tc);
					ParkManager.currentPark.TintParkSurroundings(tc);
					break;
				case GameStateEvent.QuitCoasterBuildingState:
					ResetAllFlagsAndReferences();
					parkExpansionManager.RemoveParkExpansionsTint();
					ParkManager.currentPark.RemoveParkSurroundingsTint();
					break;
				case GameStateEvent.OpenParkEditorHUDView:
					OpenParkEditorHUDView();
					break;
				case GameStateEvent.CheckParkEntitiesConnections:
					StartCheckParkEntitiesConnections();
					break;
				// Leaves the coaster builder or closes the customer editor before the reload flag
				// is set, because after that this instance ignores all events.
				case GameStateEvent.ReloadParkRequested:
					if(inCoasterBuilderMode == true)
					{
						coasterEditor.ExitCoasterBuilderMode();
					}
					else if(ViewManager.Instance.IsActiveView(ViewID.CustomerEditorView))
					{
						ViewManager.Instance.RemoveView(ViewID.CustomerEditorView);
					}
					isReloadingOrQuitting = true;
					EventSystem.Dispatch(GameStateEvent.ShouldReloadPark);
					break;
				case GameStateEvent.ParkLoading:
					break;
				default:
					break;
			}
		}
		else if (gameEvent is Evrivik.RCTM.ApplicationState.ApplicationStateEvent)
		{
			switch ((Evrivik.RCTM.ApplicationState.ApplicationStateEvent)gameEvent)
			{
				case Evrivik.RCTM.ApplicationState.ApplicationStateEvent.QuitApplication:
					if (inCoasterBuilderMode == true)
					{
						coasterEditor.ExitCoasterBuilderMode();
					}
					isReloadingOrQuitting = true;
					break;
				default:
					break;
			}
		}
		else if (gameEvent is ParkEditorEvent)
		{
			switch ((ParkEditorEvent)gameEvent)
			{
				// A button build places the new entity under the screen centre; a null payload
				// only clears the build-menu flag.
				case ParkEditorEvent.BuildingNewParkEntity:
				{
					if (IsAtParkEntityLimit())
					{
						return;
					}
					
					inBuildMenu = false;
					if (data == null)
					{
						break;
					}
					
					StartBuildParkEntity((BaseCardData)data, new Vector2(Screen.width / 2, Screen.height / 2), false);
					break;
				}
				// A drag build starts at the drag's screen point, and the entity is picked up as
				// soon as it has been created.
				case ParkEditorEvent.DragBuildingNewParkEntity:
				{
					if (IsAtParkEntityLimit())
					{
						return;
					}
					
					if (data == null || !(data is DragBuildingNewParkEntityCommandStruct))
					{
						break;
					}
					
					DragBuildingNewParkEntityCommandStruct dragBuildStruct = (DragBuildingNewParkEntityCommandStruct)data;
					
					Vector3 worldSpacePos = CameraUtils.ScreenToGround(dragBuildStruct.pos, 0f);
					
					StartBuildParkEntity(dragBuildStruct.parkEntityData, dragBuildStruct.pos, true);
					break;
				}
				// Commits the placement to the world grid. A new entity is then added to the park
				// and its cost is charged. A new BYO coaster must enter the coaster builder first;
				// if that fails, the entity is removed and disposed and the editor returns to the
				// normal state without charging.
				case ParkEditorEvent.ConfirmButtonPressed:
				{
					if (!ConfirmPlacement())
					{
						break;
					}

					if (editingExistingParkEntity == false)
					{
						SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Opening);
						
						if (currentParkEntity.parkEntityData.cardType == Evrivik.RCTM.GeneratedEnums.CardTypeEnum.BYO)
						{
							if (coasterEditor.EnterCoasterBuilderMode(true, currentParkEntity, ParkEntitiesParent, worldObject) == true)
							{
								inCoasterBuilderMode = true;
							}
							else
							{
								if(currentParkEntity != null)
								{
									worldObject.RemoveParkEntity(currentGridPosition, currentParkEntity.GetRotation(), currentParkEntity);
									currentParkEntity.Dispose();
								}
								
								inConstructionMode = false;
							
								currentParkEntity.CancelledEditing(worldObject);

								ViewManager.Instance.AddView(ViewID.BuildButtonHUDView, null);
								ViewManager.Instance.AddView(ViewID.MainHUDView, null);

								EventSystem.Dispatch(GameStateEvent.NormalGameState);
								EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);

								currentParkEntity = null;
								
								break;
							}
						}
						
						ParkManager.currentPark.AddEntity(currentParkEntity);
					
						Wallet.Instance.ConsumeSoftCurrency(currentParkEntity.GetPlacingCost());
					
						Evrivik.RCTM.Views.MainHUDView.RefreshRedBadge();
					}

					// The placement changed, so mechanic booth coverage must be recomputed.
					ParkManager.currentPark.mechanicBoothCoverageDirty = true;
					
					InfluenceSystem.Instance.StoppedEditingParkEntity(currentParkEntity);
					
					inConstructionMode = false;
					editingExistingParkEntity = false;
					
					if (DecoratedBrick.CanBeAffectedByProps(currentParkEntity) ||
							ParkEntityIdentityHelper.IsParkEntityProp(currentParkEntity))
					{
						AchievementManager.Instance.UpdateAverageDecorationData();
					}
					
					// Lowers the lifted models back to ground level.
					currentParkEntity.parkEntityModels.transform.DOMoveY(0f, TWEEN_TIME);
					
					
					currentParkEntity.ConfirmedEdition(worldObject);

					// A coaster going into the builder is not reparented and opens the coaster
					// building view; every other entity is parented under ParkEntitiesParent and
					// the normal HUD returns.
					if (inCoasterBuilderMode)
					{
						CoasterBuildingView.CoasterBuildingViewCommandStruct commandStruct = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
						commandStruct.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.INITIALIZE;
						commandStruct.parkEntity = currentParkEntity;
						ViewManager.Instance.AddView(ViewID.CoasterBuildingView, commandStruct);
						CoasterBuildingView.UpdateViewFirstNodeSelected();
					}
					else
					{
						currentParkEntity.gameObject.transform.parent = ParkEntitiesParent.transform;
						
						ViewManager.Instance.AddView(ViewID.BuildButtonHUDView, null);
						ViewManager.Instance.AddView(ViewID.MainHUDView, null);
					
						EventSystem.Dispatch(GameStateEvent.NormalGameState);
						EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
					}
					
					// BYO coasters send the entity itself with ParkChanged; utilities also mark
					// coverage as dirty first.
					if (currentParkEntity.parkEntityData.cardType == Evrivik.RCTM.GeneratedEnums.CardTypeEnum.BYO)
					{
						EventSystem.Dispatch(ParkEditorEvent.ParkChanged, currentParkEntity);
					}
					else if (currentParkEntity.parkEntityData.cardType == Evrivik.RCTM.GeneratedEnums.CardTypeEnum.Utilities)
					{
						worldObject.coverageIsDirty = true;
						EventSystem.Dispatch(ParkEditorEvent.ParkChanged, false);
					}
					else
					{
						EventSystem.Dispatch(ParkEditorEvent.ParkChanged, false);
					}
					
					// Tutorial trigger chosen by data type; only the first matching type in this
					// chain fires.
					if(currentParkEntity.parkEntityData is PropData)
					{
						EventSystem.Dispatch(TutorialEvent.Tutorial, "ClosePlacement");
					}
					else if(currentParkEntity.parkEntityData is InfoBoothData)
					{
						EventSystem.Dispatch(TutorialEvent.Tutorial, "PlaceInfoBooth");
					}
					else if(currentParkEntity.parkEntityData is MaintenanceData)
					{
						EventSystem.Dispatch(TutorialEvent.Tutorial, "PlaceMechaBooth");
					}
					else if(currentParkEntity.parkEntityData is RestoData)
					{
						EventSystem.Dispatch(TutorialEvent.Tutorial, "PlaceResto");
					}
					else if(currentParkEntity.parkEntityData is BathroomData)
					{
						EventSystem.Dispatch(TutorialEvent.Tutorial, "PlaceBathroom");
					}
					else if(currentParkEntity.parkEntityData is BaseCoasterData)
					{
						EventSystem.Dispatch(TutorialEvent.Tutorial, "PlaceCoaster");
					}
					currentParkEntity = null;
				
					break;
				}
				// A new entity is disposed. An existing entity gets its pre-edit grid position and
				// rotation back and is tweened to that spot, so it stands where it was before
				// editing began.
				case ParkEditorEvent.CancelButtonPressed:
				{
					if (editingExistingParkEntity == false)
					{
						if(currentParkEntity != null)
						{
							currentParkEntity.Dispose();
						}
					}
					else
					{
						currentGridPosition = beforeEditGridPosition;
						
						RotateBackToPreviousRotation();
						
						SnapParkEntityPosition();
						
						currentParkEntity.CancelledEditing(worldObject);
					}
					
					inConstructionMode = false;
					movingParkEntity = false;
				
					ViewManager.Instance.AddView(ViewID.BuildButtonHUDView, null);
					ViewManager.Instance.AddView(ViewID.MainHUDView, null);
					
					EventSystem.Dispatch(GameStateEvent.NormalGameState);
					EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
				
					InfluenceSystem.Instance.StoppedEditingParkEntity(currentParkEntity);
					if (currentParkEntity != null && currentParkEntity.parkEntityData is PropData)
					{
						EventSystem.Dispatch(TutorialEvent.Tutorial, "ClosePlacement");
					}
				
					currentParkEntity = null;
				
					break;
				}
				case ParkEditorEvent.RotateButtonPressed:
				{
					RotateCurrentParkEntity();
					break;
				}
				// Starts editing the already placed entity passed as the payload.
				case ParkEditorEvent.BeginConstructionOnParkEntity:
				{
					if (data is ParkEntity)
					{
						inBuildMenu = false;
						currentParkEntity = (ParkEntity)data;
						StartConstructionMode();
					}
					break;
				}
				// Removal uses the pre-edit grid position and rotation, because the world still
				// has the entity registered there. The refund is paid after the removal.
				case ParkEditorEvent.DeleteButtonPressed:
				{
					inConstructionMode = false;
					editingExistingParkEntity = false;
			
					SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Delete);

					InfluenceSystem.Instance.DeleteInfluentialData(currentParkEntity);
					worldObject.RemoveParkEntity(beforeEditGridPosition, beforeEditRotation, currentParkEntity);
					ParkManager.currentPark.RemoveEntity(currentParkEntity);
					currentParkEntity.Dispose();
					
					Wallet.Instance.AddSoftCurrency(currentParkEntity.GetRefundAmount());
					
					if (currentParkEntity.parkEntityData.cardType == Evrivik.RCTM.GeneratedEnums.CardTypeEnum.BYO)
					{
						EventSystem.Dispatch(ParkEditorEvent.CoasterDeleted, currentParkEntity);
					}

					currentParkEntity = null;
					
					ViewManager.Instance.AddView(ViewID.BuildButtonHUDView, null);
					ViewManager.Instance.AddView(ViewID.MainHUDView, null);
					
					EventSystem.Dispatch(GameStateEvent.NormalGameState);
					EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
					EventSystem.Dispatch(ParkEditorEvent.ParkChanged, false);
					
					Evrivik.RCTM.Views.MainHUDView.RefreshRedBadge();
					break;
				}
				// Entering the builder for an existing coaster; the mode flag records whether
				// entry succeeded.
				case ParkEditorEvent.CoasterBuilderEnter:
				{
					inConstructionMode = false;

					inCoasterBuilderMode = coasterEditor.EnterCoasterBuilderMode(false, currentParkEntity, ParkEntitiesParent, worldObject);
					break;
				}
				// The influence refresh runs in a coroutine so that it can start one frame later.
				case ParkEditorEvent.CardUpgraded:
				{
					if (data is Card.CardUpgradedEventCommandStruct)
					{
						CoroutineRunner.RunCoroutine(OnCardUpgraded(((Card.CardUpgradedEventCommandStruct)data).cardData));
					}
					
					break;
				}
				// Clears the highlight of any previous selection before selecting the entity in
				// the payload.
				case ParkEditorEvent.ParkEntitySelected:
				{
					if (data is ParkEntity)
					{
						UnselectCurrentParkEntity();
						currentParkEntity = (data as ParkEntity);
						
						ApplyParkEntitySelection();
					}
					break;
				}
				// The payload is an object array: index 0 holds the card to replace and index 1
				// the replacement card.
				case ParkEditorEvent.SwapEntity:
				{
					if(data is object[])
					{
						BaseCardData oldEntity = (BaseCardData)((object[])data)[0];
						BaseCardData newEntity = (BaseCardData)((object[])data)[1];
						StartSwapEntity(oldEntity, newEntity);
					}
					break;
				}
				default:
					break;
			}
		}
		else if (gameEvent is TerraformEditorEvent)
		{
			switch ((TerraformEditorEvent)gameEvent)
			{
				// Leaving terraform pushes the painted path changes to pathfinding and influence,
				// then clears both lists so the next session starts empty.
				case TerraformEditorEvent.CancelButtonPressed:
				{
					inDrawPathMode = false;
					inTerraformMode = false;
					inDrawFenceMode = false;
					EventSystem.Dispatch(ParkEditorEvent.PaintingPathEnded);
					EventSystem.Dispatch(ParkEditorEvent.PaintingFenceEnded);
					EventSystem.Dispatch(ParkEditorEvent.ParkChanged, false);
					
					ViewManager.Instance.AddView(ViewID.BuildButtonHUDView, null);
					ViewManager.Instance.AddView(ViewID.MainHUDView, null);
					
					EventSystem.Dispatch(GameStateEvent.NormalGameState);
					EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);

					// check pathfinding updates
					worldObject.PlacePathProps();
					worldObject.UpdatePathFindingBlocks(addedPaths, removedPaths);

					// update influence of rides when pathfinding has changed
					InfluenceSystem.Instance.UpdateInfluencesWithNewPathFindingBlocks(addedPaths, removedPaths);

					addedPaths.Clear();
					removedPaths.Clear();
					break;
				}
				// The camera toggle locks painting and ends both painting modes, so drags no
				// longer paint.
				case TerraformEditorEvent.CameraToggleOn:
				{
					paintingLocked = true;
					inDrawPathMode = false;
					inDrawFenceMode = false;
					EventSystem.Dispatch(ParkEditorEvent.PaintingPathEnded);
					EventSystem.Dispatch(ParkEditorEvent.PaintingFenceEnded);
					break;
				}
				case TerraformEditorEvent.PaintPathToggleOn:
				{
					paintingLocked = false;
					inDrawPathMode = true;
					inDrawFenceMode = false;
					textureToPaint = ParkConstants.TileTextureType.Path;
					EventSystem.Dispatch(ParkEditorEvent.PaintingFenceEnded);
					EventSystem.Dispatch(ParkEditorEvent.PaintingPathStart);
					break;
				}
				case TerraformEditorEvent.PaintGrassToggleOn:
				{
					paintingLocked = false;
					inDrawPathMode = true;
					inDrawFenceMode = false;
					textureToPaint = ParkConstants.TileTextureType.Grass;
					EventSystem.Dispatch(ParkEditorEvent.PaintingFenceEnded);
					EventSystem.Dispatch(ParkEditorEvent.PaintingPathStart);
					break;
				}
				// A null payload paints NO_FENCE and an int payload selects that fence id; any
				// other payload keeps the previous id.
				case TerraformEditorEvent.FenceToggleOn:
				{
					paintingLocked = false;
					inDrawFenceMode = true;
					inDrawPathMode = false;
					if(data == null)
					{
						fenceIDToPaint = Fence.NO_FENCE;
					}
					else if(data is int)
					{
						fenceIDToPaint = (int)data;
					}
					EventSystem.Dispatch(ParkEditorEvent.PaintingPathEnded);
					EventSystem.Dispatch(ParkEditorEvent.PaintingFenceStarted);
					break;
				}
				default:
					break;
			}
		}
		else if (gameEvent is CoasterBuildingEvent)
		{
			switch ((CoasterBuildingEvent)gameEvent)
			{
				case CoasterBuildingEvent.ExitCoasterBuilder:
				{
					inCoasterBuilderMode = false;
					coasterEditor.ExitCoasterBuilderMode();
					break;
				}
				case CoasterBuildingEvent.ExitCoasterBuilderFromRunTestMode:
				{
					inCoasterBuilderMode = false;
					coasterEditor.ExitRunTestModeToMainHUD();
					break;
				}
				default:
					break;
			}
		}
		else if (gameEvent is UIEvent)
		{
			switch ((UIEvent)gameEvent)
			{
				case UIEvent.BuildButtonPressed:
				{
					inBuildMenu = true;
					break;
				}
				
				// Sends an analytics event with the player level, clears the screen and switches
				// the main HUD to its info-only layout.
				case UIEvent.FinanceButtonPressed:
					{
						string eventName = AnalyticsConstants.CheckHeatmapsEventName;
						Dictionary<string, object> eventParams = new Dictionary<string, object>()
						{
							{ "checkHeatMapPlayerLevel", Account.Instance.PlayerLevel }
						};
						AnalyticsWrapper.SendEvent(eventName, eventParams);
						
						MainHUDView.ClearScreen();
						
						ViewManager.Instance.AddView(ViewID.MainHUDView, MainHUDView.UpdateViewCommand.ChangeToOnlyInfoUIView);
						ViewManager.Instance.AddView(ViewID.BuildButtonHUDView, null);

						ViewManager.Instance.AddView(ViewID.ParkEditorHUDView, null);
					}
					break;
				case UIEvent.MainHUDUIButtonPressed:
					{
						// This will unselect a park entity if there's one selected
						UnselectCurrentParkEntity();
					}
					break;
			}
		}
	}
	
	/// <summary>
	/// Waits one frame, then refreshes influence data for the upgraded card, refreshes the info
	/// panel if it is open and updates the current entity's influence visuals.
	/// </summary>
	private IEnumerator OnCardUpgraded(Card cardData)
	{
		yield return null;
		InfluenceSystem.Instance.UpdateWithUpgradedCard(cardData);
		
		if (ViewManager.Instance.IsActiveView(ViewID.InfoPanelView))
		{
			InfoPanelView.InfoPanelViewCommandStruct refreshViewStruct = new InfoPanelView.InfoPanelViewCommandStruct();
			refreshViewStruct.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.REFRESH_VIEW;
			ViewManager.Instance.UpdateView(ViewID.InfoPanelView, refreshViewStruct);
		}
		
		InfluenceSystem.Instance.UpdateInfluenceableParkEntityVisualsOnCardUpgraded(currentParkEntity);
	}
	
	#endregion

	#region Handle Events Methods

	/// <summary>
	/// Callback of ParkEntity.CreateParkEntity. A null result is treated as an asset loading error
	/// and routed through the Cancel event. Otherwise the entity goes to the grid cell under the
	/// stored screen point, clamped into the world for button builds, and its tile availability is
	/// checked. A drag build is lifted and put straight into the moving state.
	/// </summary>
	private void OnCreateParkEntityDone(ParkEntity createdParkEntity)
	{
		if (createdParkEntity == null)
		{
			// error when loading assets
			EventSystem.Dispatch(ParkEditorEvent.CancelButtonPressed);
			return;
		}
		
		currentParkEntity = createdParkEntity;

		inConstructionMode = true;
		
		Vector3 worldPosition = CameraUtils.ScreenToGround(buildParkEntityPosition, 0f);
		Point peSize = createdParkEntity.GetCurrentSizing();
		Point gridPosition = CalculateGridPoint(worldPosition);
	
		if (buildParkEntityType == ParkEntityBuildType.FromButton)
		{
			gridPosition = ClampGridPoint(gridPosition, peSize.x);
		}
	
		Vector3 peInitialPosition = CalculatePlacementPosition(gridPosition, peSize);
	
		createdParkEntity.gameObject.transform.position = peInitialPosition;
		currentGridPosition = gridPosition;
		
		currentParkEntity.PositionInGrid = currentGridPosition;
		
		currentParkEntity.StartedEditing();
		
		bool[][] _largestFlattenArea;
		isValidPlacement = worldObject.AreTilesAvailable(currentParkEntity, currentGridPosition, out _largestFlattenArea);
		currentParkEntity.ParkEntityMoved(_largestFlattenArea);

		if (currentParkEntity.parkEntityData is PropData)
		{
			EventSystem.Dispatch(TutorialEvent.Tutorial, "PropPlacing");
		}

		// During the four drag tutorial steps the step is finished instead of opening the editor
		// HUD.
		if (TutorialManager.Instance.IsInStep)
		{
			if (TutorialManager.Instance.currentTuto.triggerId == "DragMerryGoRound" || TutorialManager.Instance.currentTuto.triggerId == "DragCoaster" || TutorialManager.Instance.currentTuto.triggerId == "DragBurger" || TutorialManager.Instance.currentTuto.triggerId == "DragToilet")
			{
				TutorialManager.Instance.FinishStep();
			}
			else
			{
				OpenParkEditorHUDView();
			}
		}
		else
		{
			OpenParkEditorHUDView();
		}
		
		if (buildParkEntityType == ParkEntityBuildType.Dragging)
		{
			movingParkEntity = true;
			peMoveInputStartPosition = worldPosition;
			startingPEGridPosition = currentGridPosition;
			currentGridDist = new Point(0, 0);
			currentDistanceBetweenPEAndInput = currentParkEntity.gameObject.transform.position - peMoveInputStartPosition;
			
			currentParkEntity.parkEntityModels.transform.DOMoveY(DIST_OFF_GROUND_MOVING, TWEEN_TIME);
			
			EventSystem.Dispatch(ParkEditorEvent.MovingParkEntityStart);
			
			InputSystem.ForceInputStartedOnUI(false, buildParkEntityPosition);
		}
		
		// Reset so that a later creation callback does not reuse this build kind.
		buildParkEntityType = ParkEntityBuildType.None;
	}

	/// <summary>
	/// Stores the build kind and screen point for OnCreateParkEntityDone, which receives the
	/// created entity through the callback passed to CreateParkEntity.
	/// </summary>
	private void StartBuildParkEntity(BaseCardData peData, Vector2 startPosition, bool fromDraggingInput)
	{
		if (fromDraggingInput)
		{
			buildParkEntityType = ParkEntityBuildType.Dragging;
		}
		else
		{
			buildParkEntityType = ParkEntityBuildType.FromButton;
		}
		
		buildParkEntityPosition = startPosition;
		
		ParkEntity.CreateParkEntity(peData, OnCreateParkEntityDone);
	}

	/// <summary>
	/// Replaces parkEntityToSwap with the new entity in the same grid cell, at the same world
	/// position and rotation, and updates the world, park, influence and decoration data. If either
	/// entity is null, the pending swap is just cleared.
	/// </summary>
	private void OnCreateSwappedEntityDone(ParkEntity newParkEntity)
	{
		if (parkEntityToSwap == null || newParkEntity == null)
		{
			parkEntityToSwap = null;
			return;
		}
		
		Vector3 oldParkEntityPosition = parkEntityToSwap.gameObject.transform.position;
		Point oldParkEntityGridPosition = parkEntityToSwap.PositionInGrid;
		ParkConstants.RotationAngleMultiplier oldParkEntityRotation = parkEntityToSwap.GetRotation();

		InfluenceSystem.Instance.DeleteInfluentialData(parkEntityToSwap);
		worldObject.RemoveParkEntity(oldParkEntityGridPosition, oldParkEntityRotation, parkEntityToSwap);
		ParkManager.currentPark.RemoveEntity(parkEntityToSwap);
		parkEntityToSwap.Dispose();
		
		newParkEntity.gameObject.transform.position = oldParkEntityPosition;
		newParkEntity.PositionInGrid = oldParkEntityGridPosition;
		
		worldObject.AddParkEntity(oldParkEntityGridPosition, newParkEntity);
		ParkManager.currentPark.AddEntity(newParkEntity);
		newParkEntity.ConfirmedEdition(worldObject);
		
		newParkEntity.gameObject.transform.parent = ParkEntitiesParent.transform;

		// The rotation enum value times 90 gives degrees; a value of 3 gives 270. Transform.Rotate
		// applies this relative to the rotation the new entity already has.
		int rotationAngle = (int)oldParkEntityRotation * 90;
		newParkEntity.SetRotation(oldParkEntityRotation);
		Vector3 rotationDestination = Quaternion.Euler(0f, rotationAngle, 0f).eulerAngles;
		newParkEntity.visualComponentsParent.transform.Rotate(rotationDestination);

		InfluenceSystem.Instance.UpdateInfluenceData(newParkEntity);
		
		AchievementManager.Instance.UpdateAverageDecorationData();
		
		EventSystem.Dispatch(ParkEditorEvent.ParkChanged, false);

		parkEntityToSwap = null;
	}

	/// <summary>
	/// Only the first decoration whose identificationName matches is swapped. With no match nothing
	/// is created and parkEntityToSwap keeps its previous value.
	/// </summary>
	private void StartSwapEntity(BaseCardData oldEntity, BaseCardData newEntity)
	{
		List<ParkEntity> parkEntityComponents = ParkManager.currentPark.GetAllDecorations();
		for (int i = 0, n = parkEntityComponents.Count; i < n; i++)
		{
			ParkEntity parkEntity = parkEntityComponents[i];

			if (parkEntity.parkEntityData.identificationName == oldEntity.identificationName)
			{
				parkEntityToSwap = parkEntity;
				
				ParkEntity.CreateParkEntity(newEntity, OnCreateSwappedEntityDone);
				break;
			}
		}
	}
	
	/// <summary>
	/// Needs a non-null currentParkEntity; picks the coaster layout or the generic creation layout
	/// from the card type.
	/// </summary>
	public void OpenParkEditorHUDView()
	{
		ParkEditorView.ParkEditorViewCommand parkEditorViewCommandType;
		if (currentParkEntity.parkEntityData.cardType == Evrivik.RCTM.GeneratedEnums.CardTypeEnum.BYO)
		{
			parkEditorViewCommandType = ParkEditorView.ParkEditorViewCommand.CreatingNewCoaster;
		}
		else
		{
			parkEditorViewCommandType = ParkEditorView.ParkEditorViewCommand.CreatingNewParkEntity;
		}
		
		ParkEditorView.ParkEditorViewCommandObject commandData = new ParkEditorView.ParkEditorViewCommandObject()
		{
			type = parkEditorViewCommandType,
			placementValidity = isValidPlacement,
			parkEntity = currentParkEntity
		};
		
		ViewManager.Instance.AddView(ViewID.ParkEditorHUDView, commandData);
	}
	
	/// <summary>
	/// Starts editing a placed entity: it stops the connection checks, records the current grid
	/// position and rotation for Cancel and Delete, and marks the placement valid because the
	/// entity already stands there.
	/// </summary>
	private void StartConstructionMode()
	{
		StopCheckParkEntitiesConnections();

		inConstructionMode = true;
		editingExistingParkEntity = true;
		
		currentGridPosition = CalculatePEGridPosition(currentParkEntity);
		
		beforeEditGridPosition = currentGridPosition;
		beforeEditRotation = currentParkEntity.GetRotation();
		isValidPlacement = true;
		
		InfluenceSystem.Instance.StartedEditingParkEntity(currentParkEntity);
		
		ParkEditorView.ParkEditorViewCommand parkEditorViewCommandType;
		if (currentParkEntity.parkEntityData.cardType == Evrivik.RCTM.GeneratedEnums.CardTypeEnum.BYO)
		{
			parkEditorViewCommandType = ParkEditorView.ParkEditorViewCommand.EditingExistingCoaster;
		}
		else
		{
			parkEditorViewCommandType = ParkEditorView.ParkEditorViewCommand.EditingExistingParkEntity;
		}
		
		ParkEditorView.ParkEditorViewCommandObject commandData = new ParkEditorView.ParkEditorViewCommandObject()
		{
			type = parkEditorViewCommandType,
			placementValidity = isValidPlacement,
			parkEntity = currentParkEntity
		};
		
		ViewManager.Instance.AddView(ViewID.ParkEditorHUDView, commandData);
		
		// If the entity has no BasicBrick, the call throws and the catch logs a warning;
		// StartedEditing is then skipped as well.
		try
		{
			currentParkEntity.construction.GetBrick<BasicBrick>().StopHighlightAnimation();
			currentParkEntity.StartedEditing();
		}
		catch (System.Exception)
		{
			Debug.Log("WARNING: currentParkEntity.construction.GetBrick<BasicBrick>() is null. Is ok if parkEntity you're entering parkeditor is not BasicBrick");
		}

		EventSystem.Dispatch(GameStateEvent.ParkEditorState);
	}

	/// <summary>
	/// For an existing entity, it first removes the entity from its pre-edit tiles and only then
	/// adds it at the current grid position, so the new spot is not blocked by its own old
	/// footprint. Returns true on every path.
	/// </summary>
	private bool ConfirmPlacement()
	{
		if (editingExistingParkEntity)
		{
			worldObject.RemoveParkEntity(beforeEditGridPosition, beforeEditRotation, currentParkEntity);
		}
		
		worldObject.AddParkEntity(currentGridPosition, currentParkEntity);
		if (editingExistingParkEntity == false)
		{
			currentParkEntity.GetParkEntityData().DispatchMissionEvent(Evrivik.RCTM.GeneratedEnums.MissionActionEnum.Place);
		}
		
		return true;
	}

	/// <summary>
	/// Coroutine that starts loading each saved entity and then waits for every entity whose card
	/// was found to report back. For example, 10 saves with 1 unknown card wait for 9 callbacks. It
	/// then updates influence for all entities and hands any coasters to track loading.
	/// </summary>
	public IEnumerator LoadParkEntities(ParkEntitySaveData[] parkEntitySaveDatas)
	{
		isLoadingParkEntities = true;
		coastersToLoad = new List<ParkEntity>();
		
		loadedParkEntitiesCount = 0;
		if (parkEntitySaveDatas != null)
		{
			// The price reset applies only when the database flag is on and the save comes from an
			// older game version.
			DefaultPriceResetData priceResetData = GameDataManager.GetInstanceFromDatabase<DefaultPriceResetData>("EntityDefaultPriceReset");
			shouldResetDefaultPrice = priceResetData.resetDefaultPrice;
			if (shouldResetDefaultPrice)
			{
				shouldResetDefaultPrice = GameVersionUtils.IsSavedGameFromOlderVersion();
			}

			int parkEntityCount = parkEntitySaveDatas.Length;
			int errorCount = 0;
			for (int i = 0; i < parkEntityCount; i++)
			{
				ParkEntitySaveData peSaveData = parkEntitySaveDatas[i];

				BaseCardData parkEntityData = CardDatabase.GetCardByIdentificationName(peSaveData.identificationName);
				
				if (parkEntityData == null)
				{
					errorCount++;
					continue;
				}
				
				ParkEntity.LoadDatafromSaveData(peSaveData, parkEntityData, worldObject, ParkEntitiesParent, OnLoadedParkEntityDone);
				
				// Yields after indices 3, 6, 9 and so on, so at most four loads are started in the
				// first frame and three in each later frame.
				if (i > 0 && i % 3 == 0)
				{
					yield return null;
				}
			}
			
			int totalParkEntitiesToLoad = parkEntityCount - errorCount;
			// Load callbacks increment the counter, so this loop ends once all the expected
			// callbacks have arrived.
			while (loadedParkEntitiesCount < totalParkEntitiesToLoad)
			{
				yield return null;
			}
			
			List<ParkEntity> allParkEntities = ParkManager.currentPark.GetParkEntitiesAsList();
			for (int i = 0, n = allParkEntities.Count; i < n; i++)
			{
				InfluenceSystem.Instance.UpdateInfluenceData(allParkEntities[i]);
				
				// Yields on every fifth index, index 0 included.
				if (i % 5 == 0)
				{
					yield return null;
				}
			}
			
			InfluenceSystem.Instance.InitializeInfluenceSubsystems();
		}
		
		worldObject.PlacePathProps();

		isLoadingParkEntities = false;
		
		// With no coasters, the coasters-loaded flag is set at once; otherwise a coroutine waits
		// for shouldLoadCoasterTracks before loading the tracks.
		if (coastersToLoad.Count > 0)
		{
			CoroutineRunner.RunCoroutine(LoadCoasterTracks());
		}
		else
		{
			CoasterEditor.areCoastersLoaded = true;
		}
	}

	private IEnumerator LoadCoasterTracks()
	{
		// Polls once per frame until another part of the game sets the public flag.
		while(!shouldLoadCoasterTracks)
		{
			yield return null;
		}
		CoroutineRunner.RunCoroutine(coasterEditor.LoadCoasterTracks(coastersToLoad));
	}

	/// <summary>
	/// Counts every callback, null included, before the null check, so the wait in LoadParkEntities
	/// still finishes when an entity fails to load.
	/// </summary>
	private void OnLoadedParkEntityDone(ParkEntity loadedParkEntity)
	{
		loadedParkEntitiesCount++;
		
		if (loadedParkEntity == null)
		{
			return;
		}
		
		ParkManager.currentPark.AddEntityFromSavedData(loadedParkEntity);
		
		if (shouldResetDefaultPrice)
		{
			CollectableBrick collectableBrick = loadedParkEntity.construction.GetBrick<CollectableBrick>();
			if (collectableBrick != null)
			{
				collectableBrick.ResetPriceToDefault();
			}
		}
		
		if (ParkEntityIdentityHelper.IsParkEntityCoaster(loadedParkEntity.parkEntityData))
		{
			coastersToLoad.Add(loadedParkEntity);
		}
	}
	
	#endregion

	#region Calculate Positions

	/// <summary>
	/// World to grid: subtracts 5 on each axis, divides by the tile width and shifts by half the
	/// world size, using integer division. The x value is rounded after the shift, while the z
	/// value is rounded before it.
	/// </summary>
	private Point CalculateGridPoint(Vector3 worldSpacePosition)
	{
		int worldSize = worldObject.WorldSize;
		return new Point(
			(int)Mathf.Round((worldSpacePosition.x - 5) / Tile.width + worldSize / 2),
			(int)Mathf.Round((worldSpacePosition.z - 5) / Tile.width) + worldSize / 2);
	}
	
	/// <summary>
	/// Moves from the entity's centre to the centre of its first tile by subtracting (size/2 - 0.5)
	/// tiles on each axis. A 3-wide entity shifts by 1 tile, a 2-wide entity by 0.5 and a 1-wide
	/// entity by 0.
	/// </summary>
	private Point CalculatePEGridPosition(ParkEntity parkEntity)
	{
		Point peSize = parkEntity.GetCurrentSizing();

		float worldX, worldZ;
		worldX = parkEntity.gameObject.transform.position.x - (peSize.x / 2f - 0.5f) * Tile.width;
		worldZ = parkEntity.gameObject.transform.position.z - (peSize.y / 2f - 0.5f) * Tile.width;

		return CalculateGridPoint(new Vector3(worldX, 0f, worldZ));
	}
	
	/// <summary>
	/// Grid to world: returns the centre of a footprint that starts at gridPosition. With worldSize
	/// 20, grid x 3 and size x 2, posX = (3 - 10 + 1) * Tile.width, that is -6 tile widths.
	/// </summary>
	public Vector3 CalculatePlacementPosition(Point gridPosition, Point peSize)
	{
		int worldSize = worldObject.WorldSize;
		
		float posX = (gridPosition.x - (float)worldSize / 2 + (float)peSize.x / 2) * Tile.width;
		float posZ = (gridPosition.y - (float)worldSize / 2 + (float)peSize.y / 2) * Tile.width;
		
		return new Vector3(posX, 0f, posZ);
	}

	#endregion
	
	#region Handle Input

	/// <summary>
	/// Moves the entity by the ground-space difference between two screen points.
	/// </summary>
	private void UpdateParkEntityPosition(Vector2 prevInputPos, Vector2 currentInputPos)
	{
		Vector3 delta = CameraUtils.ScreenToGround(currentInputPos, 0f) - CameraUtils.ScreenToGround(prevInputPos, 0f);
			
		currentParkEntity.gameObject.transform.position += delta;
	}
	
	private void UpdateParkEntityPosition(Vector3 position)
	{
			currentParkEntity.gameObject.transform.position = position;
	}

	/// <summary>
	/// Handles a touch start. In construction mode, the entity is picked up only if the touch lands
	/// inside its footprint; with currentGridPosition (4,4) and size (2,3), x 4 to 5 and y 4 to 6
	/// qualify. In path or fence mode the touched block is painted. Otherwise open expansion and
	/// train station markers are closed, except in coaster builder mode.
	/// </summary>
	private void OnScreenInputHandler(Vector2 inputPosition)
	{
		if (inConstructionMode)
		{
			Vector3 worldPosition = CameraUtils.ScreenToGround(inputPosition, 0f);
			Point gridPosition = CalculateGridPoint(worldPosition);
			Point parkEntitySize = currentParkEntity.GetCurrentSizing();
			
			if (gridPosition.x >= currentGridPosition.x && gridPosition.x < currentGridPosition.x + parkEntitySize.x
				&& gridPosition.y >= currentGridPosition.y && gridPosition.y < currentGridPosition.y + parkEntitySize.y)
			{
				movingParkEntity = true;
				peMoveInputStartPosition = worldPosition;
				startingPEGridPosition = currentGridPosition;
				currentGridDist = new Point(0, 0);
				currentDistanceBetweenPEAndInput = currentParkEntity.gameObject.transform.position - peMoveInputStartPosition;
				
				currentParkEntity.parkEntityModels.transform.DOMoveY(DIST_OFF_GROUND_MOVING, TWEEN_TIME);
				
				SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Lift);
				EventSystem.Dispatch(ParkEditorEvent.MovingParkEntityStart);
			}
		}
		else if (inDrawPathMode && !paintingLocked)
		{
			currentlyPaintingPath = true;
			Vector3 worldPosition = CameraUtils.ScreenToGround(inputPosition, 0f);
			
			WorldBlock currentBlock = worldObject.GetBlockAtPosition(worldPosition);
		
			// A block is recorded only when path may go there, its texture would change and it has
			// no fence. Path goes to addedPaths and any other texture to removedPaths. The texture
			// is set whether or not the block was recorded.
			if (currentBlock != null && currentBlock.CanPlacePathOn() 
				&& currentBlock.GetTileTextureType() != textureToPaint
				&& !currentBlock.HasFence())
			{
				if (textureToPaint == ParkConstants.TileTextureType.Path)
				{
					addedPaths.Add(currentBlock);
				}
				else
				{
					removedPaths.Add(currentBlock);
				}
			}
			
			worldObject.SetBlockTileType(worldPosition, textureToPaint);
		}
		else if (inDrawFenceMode && !paintingLocked)
		{
			currentlyPaintingFence = true;
			Vector3 worldPosition = CameraUtils.ScreenToGround(inputPosition, 0f);
			
			WorldBlock currentBlock = worldObject.GetBlockAtPosition(worldPosition);
			
			// Putting a fence on a path block records that block as a removed path.
			if (currentBlock != null && currentBlock.GetTileTextureType() == ParkConstants.TileTextureType.Path)
			{
				removedPaths.Add(currentBlock);
			}

			worldObject.SetFenceType(worldPosition, fenceIDToPaint);
		}
		else
		{
			if (inCoasterBuilderMode)
			{
				return;
			}
			
			ParkExpansionIconMarkerManager.Instance.CloseCurrentlyOpenedIconMarker();
			TrainStationIconMarkerManager.Instance.CloseIconMarkerBubbles();
		}
	}
	
	/// <summary>
	/// Ignored in construction, terraform, build menu and coaster builder modes. Otherwise it
	/// clears the selection and opens the bubbles of a tapped park expansion. It then checks, in
	/// order: the park entrance, an empty tile, cash to collect, a repair, and finally selection of
	/// the tapped entity.
	/// </summary>
	private void OnTapHandler(Vector2 tapPosition)
	{
		if (inConstructionMode || inTerraformMode || inBuildMenu || inCoasterBuilderMode)
		{
			return;
		}
		
		UnselectCurrentParkEntity();

		// Check if we tapped on a park expansion
		Collider c = CameraUtils.RaycastFromInput(tapPosition);
		if (c != null)
		{
			if (c.gameObject.GetComponent<ParkExpansion>() != null)
			{
				ParkExpansionIconMarkerManager.Instance.OpenIconMarkerBubbles(c.gameObject.GetComponent<ParkExpansion>().ParkExpansionID);
			}
		}
		
		// Check if another park entity exists in the place we tapped
		Vector3 worldPosition = CameraUtils.ScreenToGround(tapPosition, 0f);
		Point gridPosition = CalculateGridPoint(worldPosition);

		// The entrance area lies outside the grid: y from -5 to -1 and x within 4 of the world's
		// middle column, so with worldSize 20 x runs from 6 to 14. The area is not checked while a
		// tutorial sequence runs.
		bool hasTouchedParkEntrance = !TutorialManager.Instance.IsInSequence
			&& gridPosition.y < 0 && gridPosition.y > -6
			&& gridPosition.x >= worldObject.WorldSize / 2 - 4 && gridPosition.x <= worldObject.WorldSize / 2 + 4;
		if (hasTouchedParkEntrance)
		{
			if (ParkManager.currentPark.GetParkEntrance().IsFilledToCollect())
			{
				ParkManager.currentPark.GetParkEntrance().CollectCash();

				CloseInfoPanelView();
			}
			else
			{
				OpenParkEntranceInfoPanel();
			}
			return;
		}

		// currentParkEntity becomes whatever is on the tapped tile, possibly null.
		currentParkEntity = worldObject.CheckTile(gridPosition);

		if (currentParkEntity == null)
		{
			// there's no park entity where we tapped, so hit the infopanel close
			if (ViewManager.Instance.IsActiveView(ViewID.InfoPanelView))
			{
				InfoPanelView.InfoPanelViewCommandStruct commandStruct = new InfoPanelView.InfoPanelViewCommandStruct();
				commandStruct.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.CLOSE_VIEW;
				ViewManager.Instance.UpdateView(ViewID.InfoPanelView, commandStruct);
			}
			return;
		}
		
		EventSystem.Dispatch(TutorialEvent.Tutorial, new object[] { "LastTapEntity", currentParkEntity });

		// Check if we should collect money
		CollectableBrick collectableBrick = currentParkEntity.construction.GetBrick<CollectableBrick>();
		// Collecting cash takes priority over repair and selection. A broken entity is only
		// repaired by a tap if it also has a CollectableBrick.
		if (collectableBrick != null)
		{
			if (collectableBrick.IsFilledToCollect() > 0)
			{
				collectableBrick.CollectCash();
				CloseInfoPanelView();
				return;
			}
			
			BreakableBrick breakableBrick = currentParkEntity.construction.GetBrick<BreakableBrick>();
			if (breakableBrick != null && breakableBrick.IsBroken == true)
			{
				breakableBrick.Repair();
				CloseInfoPanelView();
				return;
			}
		}
		
		ApplyParkEntitySelection();
	}

	/// <summary>
	/// Static, so it needs no editor instance; it updates the info panel if it is open and adds it
	/// otherwise.
	/// </summary>
	public static void OpenParkEntranceInfoPanel()
	{
		InfoPanelView.InfoPanelViewCommandStruct commandStruct = new InfoPanelView.InfoPanelViewCommandStruct();
		commandStruct.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.SHOW_PARK_ENTRANCE;

		if (ViewManager.Instance.IsActiveView(ViewID.InfoPanelView))
		{
			ViewManager.Instance.UpdateView(ViewID.InfoPanelView, commandStruct);
		}
		else
		{
			ViewManager.Instance.AddView(ViewID.InfoPanelView, commandStruct);
		}
	}
	
	/// <summary>
	/// Stops the highlight and the influence visuals, then clears the reference; does nothing when
	/// no entity is selected.
	/// </summary>
	private void UnselectCurrentParkEntity()
	{
		if (currentParkEntity != null)
		{
			currentParkEntity.construction.GetBrick<BasicBrick>().StopHighlightAnimation();
			
			InfluenceSystem.Instance.StoppedVisualizingParkEntity(currentParkEntity);		
			
			currentParkEntity = null;
		}
	}
	
	/// <summary>
	/// Highlights the selection. Influence tiles and highlighted rides are shown only for entities
	/// with an InfluenceBrick. The info panel is then initialised, updating it if it is already
	/// open.
	/// </summary>
	private void ApplyParkEntitySelection()
	{
		if (currentParkEntity == null)
		{
			return;
		}
		
		currentParkEntity.construction.GetBrick<BasicBrick>().StartHighlightAnimation();

		InfluenceBrick influenceBrick = currentParkEntity.construction.GetBrick<InfluenceBrick>();
		if (influenceBrick != null)
		{
			currentParkEntity.gameObject.GetComponent<ParkEntityComponent>().ShowAreaOfInfluenceTiles();
			InfluenceSystem.Instance.UpdateHighlightedRides(currentParkEntity, currentParkEntity.PositionInGrid);
		}

		InfoPanelView.InfoPanelViewCommandStruct commandStruct = new InfoPanelView.InfoPanelViewCommandStruct();
		commandStruct.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.INITIALIZE;
		commandStruct.parkEntity = currentParkEntity;
		
		if (ViewManager.Instance.IsActiveView(ViewID.InfoPanelView))
		{
			ViewManager.Instance.UpdateView(ViewID.InfoPanelView, commandStruct);
		}
		else
		{
			ViewManager.Instance.AddView(ViewID.InfoPanelView, commandStruct);
		}
	}

	/// <summary>
	/// Long press outside construction and builder modes. It collects cash and repairs the held
	/// entity (both can happen in one press), closes the info panel, then lifts the entity and
	/// enters construction mode already in the moving state, so the drag that follows carries the
	/// entity.
	/// </summary>
	private void OnHoldHandler(Vector2 tapPosition)
	{
		if (!inConstructionMode && !inCoasterBuilderMode)
		{
			Vector3 worldPosition = CameraUtils.ScreenToGround(tapPosition, 0f);
			Point gridPosition = CalculateGridPoint(worldPosition);
			ParkEntity touchedPE = worldObject.CheckTile(gridPosition);
			
			if (touchedPE == null)
			{
				return;
			}

			// Check if we should collect money
			CollectableBrick collectableBrick = touchedPE.construction.GetBrick<CollectableBrick>();
			if (collectableBrick != null && collectableBrick.IsFilledToCollect() > 0)
			{
				collectableBrick.CollectCash();
			}

			BreakableBrick breakableBrick = touchedPE.construction.GetBrick<BreakableBrick>();
			if (breakableBrick != null && breakableBrick.IsBroken)
			{
				breakableBrick.Repair();
			}
			
			if (ViewManager.Instance.IsActiveView(ViewID.InfoPanelView))
			{
				ViewManager.Instance.RemoveView(ViewID.InfoPanelView);
			}
			
			if (currentParkEntity != null)
			{
				InfluenceBrick influenceBrick = currentParkEntity.construction.GetBrick<InfluenceBrick>();
				if (influenceBrick != null)
				{
					influenceBrick.HideAreaOfInfluence();
				}
			}
			currentParkEntity = touchedPE;

			movingParkEntity = true;
			peMoveInputStartPosition = worldPosition;
			// Taken from the entity's transform, because currentGridPosition still holds the
			// previous state; StartConstructionMode then sets currentGridPosition the same way.
			startingPEGridPosition = CalculatePEGridPosition(currentParkEntity);
			currentGridDist = new Point(0, 0);
			currentDistanceBetweenPEAndInput = currentParkEntity.gameObject.transform.position - peMoveInputStartPosition;
			
			currentParkEntity.construction.GetBrick<BasicBrick>().StopHighlightAnimation();
			
			currentParkEntity.parkEntityModels.transform.DOMoveY(DIST_OFF_GROUND_MOVING, TWEEN_TIME);
			
			SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Lift);
			EventSystem.Dispatch(TutorialEvent.Tutorial, new object[] { "LastHoldEntity", currentParkEntity });
			EventSystem.Dispatch(ParkEditorEvent.MovingParkEntityStart);
			
			StartConstructionMode();
		}
	}
	
	/// <summary>
	/// While moving, the entity follows the finger smoothly with the grab offset, but the grid work
	/// runs only when the whole-tile offset changes. While painting, each block dragged over is
	/// painted as on a touch start.
	/// </summary>
	private void OnDragHandler(Vector2 prevDragPos, Vector2 curDragPos)
	{
		if (movingParkEntity)
		{
			currentParkEntity.RemoveUnderbuildingWorldBlocks(worldObject);
			UpdateParkEntityPosition(currentDistanceBetweenPEAndInput + CameraUtils.ScreenToGround(curDragPos, 0f));
			
			Vector3 worldDDistance = CameraUtils.ScreenToGround(curDragPos, 0f) - peMoveInputStartPosition;
			// Offset in whole tiles, rounded: a ground offset of 1.6 tile widths on x and -0.4 on
			// z gives (2, 0).
			Point gridDistance = new Point(Mathf.RoundToInt(worldDDistance.x / Tile.width), Mathf.RoundToInt(worldDDistance.z / Tile.width));
			if (gridDistance == currentGridDist)
			{
				return;
			}
			currentGridDist = gridDistance;

			Point peSize = currentParkEntity.GetCurrentSizing();
			Point calculatedGridPosition = startingPEGridPosition + currentGridDist;
			// The stored grid position is clamped into the world, while availability below is
			// checked at the unclamped position.
			currentGridPosition = ClampGridPoint(calculatedGridPosition, peSize.x);

			bool[][] _largestFlattenArea;
			bool checkSuccess = worldObject.AreTilesAvailable(currentParkEntity, calculatedGridPosition, out _largestFlattenArea);
			currentParkEntity.ParkEntityMoved(_largestFlattenArea);

			CheckForValidityChange(checkSuccess);
			
			InfluenceSystem.Instance.UpdateHighlightedRides(currentParkEntity, currentGridPosition);
		}
		else if (currentlyPaintingPath && !paintingLocked)
		{
			Vector3 worldPosition = CameraUtils.ScreenToGround(curDragPos, 0f);
			
			WorldBlock currentBlock = worldObject.GetBlockAtPosition(worldPosition);
			
			if (currentBlock != null && currentBlock.CanPlacePathOn() 
				&& currentBlock.GetTileTextureType() != textureToPaint
				&& !currentBlock.HasFence())
			{
				if (textureToPaint == ParkConstants.TileTextureType.Path)
				{
					addedPaths.Add(currentBlock);
				}
				else
				{
					removedPaths.Add(currentBlock);
				}
			}
			
			worldObject.SetBlockTileType(worldPosition, textureToPaint);
		}
		else if (currentlyPaintingFence && !paintingLocked)
		{
			Vector3 worldPosition = CameraUtils.ScreenToGround(curDragPos, 0f);
			
			WorldBlock currentBlock = worldObject.GetBlockAtPosition(worldPosition);
			if (currentBlock != null && currentBlock.GetTileTextureType() == ParkConstants.TileTextureType.Path)
			{
				removedPaths.Add(currentBlock);
			}
			
			worldObject.SetFenceType(worldPosition, fenceIDToPaint);
		}
	}

	/// <summary>
	/// Ends a move by snapping to the grid, lowering the models and playing the placed effect;
	/// otherwise it ends the current paint stroke.
	/// </summary>
	private void OnSingleTouchEndedHandler()
	{
		if (movingParkEntity)
		{
			movingParkEntity = false;
			SnapParkEntityPosition();
	
			EventSystem.Dispatch(ParkEditorEvent.MovingParkEntityEnded);
			
			currentParkEntity.parkEntityModels.transform.DOMoveY(0f, TWEEN_TIME);
			
			currentParkEntity.PlayPlacedVFX();
		}
		else if (currentlyPaintingPath && !paintingLocked)
		{
			currentlyPaintingPath = false;
		}
		else if (currentlyPaintingFence && !paintingLocked)
		{
			currentlyPaintingFence = false;
		}
	}

	/// <summary>
	/// Tweens the entity to the centre of its current grid footprint, clamped to the world bounds.
	/// It then checks tile availability again and reports validity changes to the HUD and the
	/// tutorial.
	/// </summary>
	private void SnapParkEntityPosition()
	{
		Point peSize = currentParkEntity.GetCurrentSizing();
		Vector3 destination = CalculatePlacementPosition(currentGridPosition, peSize);
		
		destination = worldObject.GetWorldBounds().ClampParkEntity(destination, currentParkEntity);
		
		peTween = currentParkEntity.gameObject.transform.DOMove(destination, TWEEN_TIME).SetEase(TWEEN_TYPE);

		bool[][] _largestFlattenArea;
		bool checkSuccess = worldObject.AreTilesAvailable(currentParkEntity, currentGridPosition, out _largestFlattenArea);
		
		currentParkEntity.ParkEntityMoved(_largestFlattenArea);

		CheckForValidityChange(checkSuccess);

		EventSystem.Dispatch(TutorialEvent.Tutorial, new object[] { "LastDestinationPosition", destination });
		if (checkSuccess)
		{
			EventSystem.Dispatch(TutorialEvent.Tutorial, new object[] { "IsPlacementValid", InfluenceSystem.Instance.IsInfluencer });
		}
	}

	#endregion
	
	#region Rotate Park Entity
	
	/// <summary>
	/// Rotates one step and tweens the visuals to the new angle (enum value times 90 degrees). It
	/// then snaps and checks the position again, and refreshes the highlighted rides.
	/// </summary>
	private void RotateCurrentParkEntity()
	{
		SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.Rotate);

		currentParkEntity.RemoveUnderbuildingWorldBlocks(worldObject);
		
		currentParkEntity.Rotate();
		int rotationAngle = (int)currentParkEntity.GetRotation() * 90;
		Quaternion peRotation = Quaternion.Euler(0f, rotationAngle, 0f);
		
		peTween = currentParkEntity.visualComponentsParent.transform.DORotate(peRotation.eulerAngles, TWEEN_TIME).SetEase(TWEEN_TYPE);
		
		SnapParkEntityPosition();
		
		InfluenceSystem.Instance.UpdateHighlightedRides(currentParkEntity, currentGridPosition);
	}
	
	/// <summary>
	/// Restores the recorded rotation in the entity's data and tweens its visuals back; Cancel
	/// calls this before SnapParkEntityPosition.
	/// </summary>
	private void RotateBackToPreviousRotation()
	{
		int rotationAngle = (int)beforeEditRotation * 90;
		currentParkEntity.SetRotation(beforeEditRotation);
		Vector3 rotationDestination = Quaternion.Euler(0f, rotationAngle, 0f).eulerAngles;
		peTween = currentParkEntity.visualComponentsParent.transform.DORotate(rotationDestination, TWEEN_TIME).SetEase(TWEEN_TYPE);
	}
	
	#endregion
	
	#region Park Expansions

	public int GetParkExpansionsValue()
	{
		return parkExpansionManager.GetParkExpansionsValue();
	}
	
	#endregion
	
	#region Helpers
	
	/// <summary>
	/// Clamps each axis to 0 at the low end and to worldSize minus additionalConstraint at the high
	/// end. The same constraint, which callers pass as the entity's x size, is used on both axes.
	/// With worldSize 20 and a constraint of 2, (-1, 19) becomes (0, 18).
	/// </summary>
	private Point ClampGridPoint(Point gridPoint, int additionalConstraint = 0)
	{
		Point clampedPoint = gridPoint;
		int worldSize = worldObject.WorldSize;
		
		if (clampedPoint.x < 0)
		{
			clampedPoint.x = 0;
		}
		else if (clampedPoint.x >= worldSize - additionalConstraint)
		{
			clampedPoint.x = worldSize - additionalConstraint;
		}
		
		if (clampedPoint.y < 0)
		{
			clampedPoint.y = 0;
		}
		else if (clampedPoint.y >= worldSize - additionalConstraint)
		{
			clampedPoint.y = worldSize - additionalConstraint;
		}
		
		return clampedPoint;
	}
	
	/// <summary>
	/// Sends the HUD an update only when validity flips, not on every drag step.
	/// </summary>
	private void CheckForValidityChange(bool newPositionIsValid)
	{
		if (isValidPlacement != newPositionIsValid)
		{
			isValidPlacement = newPositionIsValid;
			ParkEditorView.ParkEditorViewCommandObject commandData = new ParkEditorView.ParkEditorViewCommandObject()
			{
				type = ParkEditorView.ParkEditorViewCommand.UpdatePlacementValidity,
				placementValidity = isValidPlacement
			};
			ViewManager.Instance.UpdateView(ViewID.ParkEditorHUDView, commandData);
		}
	}
	
	private void CloseInfoPanelView()
	{
		if (ViewManager.Instance.IsActiveView(ViewID.InfoPanelView))
		{
			InfoPanelView.InfoPanelViewCommandStruct commandStruct = new InfoPanelView.InfoPanelViewCommandStruct();
			commandStruct.command = InfoPanelView.INFO_PANEL_VIEW_COMMAND.CLOSE_VIEW;
			ViewManager.Instance.UpdateView(ViewID.InfoPanelView, commandStruct);
		}
	}

	/// <summary>
	/// Returns true when the park is at or above the database maximum, and shows the limit banner
	/// unless it is already showing.
	/// </summary>
	private bool IsAtParkEntityLimit()
	{
		if (ParkManager.currentPark.GetTotalParkEntitiesAmount() >= ParkDatabase.maxNumberOfEntities)
		{
			if (!ViewManager.Instance.IsActiveView(ViewID.MessageBannerView))
			{
				ViewManager.Instance.AddView(ViewID.MessageBannerView, Localization.Instance.GetLocalizedString("park_editor__error__max_entities_reached"));
			}
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns every mode flag and every drag or edit value to its idle state and unselects the
	/// entity; fenceIDToPaint is left unchanged.
	/// </summary>
	private void ResetAllFlagsAndReferences()
	{
		inBuildMenu = false;
		inConstructionMode = false;
		inCoasterBuilderMode = false;
		inTerraformMode = false;
		inDrawPathMode = false;
		inDrawFenceMode = false;
		currentlyPaintingPath = false;
		currentlyPaintingFence = false;
		paintingLocked = true;
		isValidPlacement = false;
		movingParkEntity = false;
		editingExistingParkEntity = false;
		textureToPaint = ParkConstants.TileTextureType.Path;
		peMoveInputStartPosition = Vector3.zero;
		startingPEGridPosition = Point.zero;
		currentGridPosition = Point.zero;
		currentGridDist = Point.zero;
		beforeEditRotation = ParkConstants.RotationAngleMultiplier.Rotated_0;
		beforeEditGridPosition = Point.zero;
		currentDistanceBetweenPEAndInput = Vector3.zero;
		
		UnselectCurrentParkEntity();
	}
	
	#endregion
}
