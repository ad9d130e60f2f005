using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evrivik.RCTM;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Utils;
using Evrivik.RCTM.Views;

using Copper.Module.ViewManagerSystem;
using Copper.Utils;

using Dreamteck.Splines;
using UnityEngine;
using Resources = UnityEngine.Resources;

/// <summary>
/// Receives CoasterBuildingEvent values through IEventObserver.HandleEvent once
/// PrepareToEnterCoasterEditorMode registers it. Dispose only drops references; it does not
/// unregister input or destroy scene objects.
/// </summary>
public class CoasterEditor : IDisposable, IEventObserver {
  /// <summary>
  /// Side length in world units of one coaster grid cell. EnterCoasterBuilderMode maps cell (i, j)
  /// to world block (i / 3, j / 3), so three cells per axis share one world block.
  /// </summary>
  protected const float CoasterGridTileSize = 3.3333333f;
  /// <summary>
  /// In PlaceCameraToEditMode this is the distance the camera is pulled back along the flattened
  /// track tangent for twist editing. AddNodeForCoasterDrag reuses the same value as a yaw angle in
  /// degrees for its turn offsets.
  /// </summary>
  public const float DistanceFromNodeToEdit = 45.0f;
  /// <summary>
  /// Height above the node added to the camera position when twist editing starts.
  /// </summary>
  protected const float HeightFromNodeToEditTwist = 35.0f;
  /// <summary>
  /// Extra pitch in degrees added to the camera's yaw/pitch so it looks down on the node being
  /// twisted.
  /// </summary>
  protected const float AngleOfViewDuringEditTwist = 40.0f;
  /// <summary>
  /// Default camera-to-node distance for a selected node or specialty piece. SetDistanceToNode
  /// replaces it with MaxDistanceFromNode for the open end node of an unclosed track.
  /// </summary>
  protected const float InitialDistanceFromCameraForNodeEdition = 50.0f;
  /// <summary>
  /// Public distance constant; it is not read in this file.
  /// </summary>
  public const float InitialDistanceFromCameraForNodeAddition = 100.0f;
  /// <summary>
  /// Camera distance used when the selected node is the open end of an unclosed track, so the
  /// camera sees more of the ground ahead while extending.
  /// </summary>
  protected const float MaxDistanceFromNode = 100.0f;
  protected const float MinDistanceFromNode = 30.0f;
  /// <summary>
  /// Converts horizontal drag pixels into banking degrees in BankTrack, for example 40 pixels gives
  /// 10 degrees. AddNodeForCoasterDrag reuses the same 0.25 as the fraction that places position2
  /// along the turn offset.
  /// </summary>
  protected const float TWIST_SPEED = 0.25f;
  /// <summary>
  /// World length covered by one extruded rail segment. ExtrudeMesh.repeat is always set to spline
  /// length divided by this and truncated, so 123 units of track gives 24 repeats.
  /// </summary>
  protected const int RailPrefabLenght = 5;
  /// <summary>
  /// During an end drag, a new node is appended once the spline has grown more than this many units
  /// past lenghtToLastNode.
  /// </summary>
  public const int MinDistanceBetweenNodes = 25;
  public const int MaxDistanceBetweenNodes = 30;
  /// <summary>
  /// Merge radius in a drag: the dragged end merges into the previous point within this distance.
  /// </summary>
  public const int MinDistanceToMergeNodes = 10;
  /// <summary>
  /// Maximum perpendicular distance between the tap ray and a node centre that still counts as a
  /// hit. The first-point proximity test during end drags uses twice this value.
  /// </summary>
  public const float CoasterNodeHitboxSize = 4.0f;
  /// <summary>
  /// Cosine of 45 degrees; not read in this file.
  /// </summary>
  public const float Cos45 = 0.70710677f;
  /// <summary>
  /// Cosine of 30 degrees. CoasterEditorDrag merges the end node back only when the drag direction
  /// is within 30 degrees of pointing at the previous point on screen.
  /// </summary>
  public const float Cos30 = 0.8660254f;
  /// <summary>
  /// Square root of two, used to scale the size of the turn built when a drag reverses direction.
  /// </summary>
  public const float Sqr2 = 1.4142135f;
  //1st Dimension -> Collumn ("X" Coordinate);
  //2nd Dimension -> Row ("Z" Coordinate);
  protected CoasterGrid[,] coasterGrid;

  /// <summary>
  /// The spline being edited. Node connections, support post indices and specialty piece Start/End
  /// indices all refer to positions in its point array.
  /// </summary>
  public SplineComputer curSplineComp;
  /// <summary>
  /// Node currently following the finger at the open end during an extension drag. While it is
  /// null, the next drag step appends a new node instead of moving one, and
  /// CoasterEditorSingleTouchFinish clears it.
  /// </summary>
  public Node lastNode;
  /// <summary>
  /// Node components in the same order as the children of controlNodes. IsOverNodeIndex returns
  /// indices into this list, and SelectLastSuperNode passes a child index to SelectNode, so both
  /// orders are expected to line up. Every insert and removal patches or rebuilds the list.
  /// </summary>
  private List<Node> coasterNodes;
  /// <summary>
  /// Holds the specialty pieces of the track under edition or load, with their point index ranges
  /// and selector objects.
  /// </summary>
  private SpecialtyPiecesContainer specialPieceContainer;
  /// <summary>
  /// Set by CoasterBuildingToggleOn and cleared by CameraToggleOn or ExitCoasterBuilder. The drag
  /// handlers return immediately while it is false.
  /// </summary>
  private bool inCoasterEditionMode;
  private bool inCoasterRunTestMode;
  /// <summary>
  /// Park entity whose track is being edited. It is set on enter and cleared on either exit to the
  /// main HUD.
  /// </summary>
  private ParkEntity coasterUnderConstruction;
  /// <summary>
  /// Parent of the translucent boxes shown for all other park entities during editing; destroyed on
  /// exit.
  /// </summary>
  protected GameObject buildingGuizmos;
  /// <summary>
  /// Support posts for the current session, recreated on every entry into edit mode and during each
  /// load. Post indices follow spline point indices and are shifted whenever points are inserted or
  /// removed.
  /// </summary>
  protected CoasterSupportsManager supportsManager;
  /// <summary>
  /// Camera position saved at the start of a position or angle gesture.
  /// </summary>
  protected Vector3 preNodeMoveCameraPosition;
  /// <summary>
  /// Camera view direction saved at gesture start. After a twist gesture the camera is re-centred
  /// along this direction.
  /// </summary>
  protected Vector3 preNodeMoveCameraOrientation;
  /// <summary>
  /// Set during position drags while the touch ray passes near spline point 0, and cleared at each
  /// touch start. When the touch ends with it true, the track is closed.
  /// </summary>
  protected bool onTopOfFirstPoint;
  /// <summary>
  /// Block boxes built in EnterCoasterBuilderMode, one per park entity other than the coaster
  /// itself; ToggleBlockMeshes flips their visibility.
  /// </summary>
  public List<GameObject> blockMeshes = new List<GameObject>();

  /// <summary>
  /// Material for the block boxes; cleared by UnLoadResources.
  /// </summary>
  protected Material buildingMaterialObj;
  protected GameObject trackPrefabObj;
  protected GameObject railPrefabObj;
  protected GameObject nodePrefabObj;
  protected GameObject CoasterNodeWidgetsObj;

  /// <summary>
  /// Reset to false when LoadCoasterTracks starts and set to true once every queued coaster has
  /// finished loading.
  /// </summary>
  public static bool areCoastersLoaded = false;

  //Number of blocks in each collumn/row. Rows === Colluns, since the park only fits squared shapes.
  protected static int gridSize = Evrivik.RCTM.Data.Settings.Instance.UserSettingsData.GetLevelWidth() * 3;
  public readonly static string CoasterResourcesFolder = "Coaster/";
  public readonly static string CoasterTrainResourcesFolder = "CoasterTrains/";
  public readonly static string CoasterStationResourcesFolder = "CoasterStations/";
  public readonly static string BuildingMaterial = "Environment/Materials/EntityBoundingBox";
  public readonly static string TrackPrefab = "TrackComputer";
  public readonly static string RailPrefab = "Rail";
  public readonly static string TrackNodePrefab = "TrackNode";
  public readonly static string CoasterNodeWidgets = "CoasterNodeWidgets";

  public readonly static string WoodenBasicTrain = "Wooden_BasicTrain";
  public readonly static string WoodenTrack = "WoodenTrack";

  public readonly static string MetallicBasicTrain = "Metallic_BasicTrain";
  public readonly static string MetallicTrack = "MetalTrack";

  public readonly static string HyperBasicTrain = "Hyper_BasicTrain";
  public readonly static string HyperTrack = "HyperTrack";

  public readonly static string WingedBasicTrain = "Winged_BasicTrain";
  public readonly static string WingedTrack = "WingedTrack";

  public readonly static string InvertedBasicTrain = "Inverted_BasicTrain";
  public readonly static string InvertedTrack = "InvertedTrack";

  public readonly static string DiveBasicTrain = "Dive_BasicTrain";
  public readonly static string DiveTrack = "DiveTrack";

  public readonly static string AcceleratorBasicTrain = "Accelerator_BasicTrain";
  public readonly static string AcceleratorTrack = "AcceleratorTrack";

  public readonly static string DefaultBasicTrain = "Train";
  public readonly static string DefaultTrack = "TrackPlaceHolder";

  public readonly static string WoodenTrack_Christmas = "WoodenTrack_Christmas";
  public readonly static string MetallicTrack_Valentines = "Metallic_TrainValentine";
  
  /// <summary>
  /// Resource name of the train to spawn, shared by all instances because it is static.
  /// SetCoasterTypeForEditor sets a per-type default, which GetTrainIDToUse or ChangeTrainModifier
  /// may then replace before AddTrainToCoaster reads it.
  /// </summary>
  public static string coasterTrain;
  /// <summary>
  /// Resource name of the mesh extruded along the rail. It is set by SetCoasterTypeForEditor, which
  /// InitializeTrackMeshExtruder calls before the rail callback reads this value.
  /// </summary>
  public static string trackPlaceHolder;

  /// <summary>
  /// Lowest height passed to height and move operations. It is taken from the last station point,
  /// or for a new coaster from its last template node.
  /// </summary>
  protected float defaultTrackHeight = 10;
  /// <summary>
  /// Camera distance kept while a node is selected and reused when re-centring after gestures.
  /// </summary>
  protected float currentDistanceFromNode = InitialDistanceFromCameraForNodeEdition;
  /// <summary>
  /// Largest allowed banking in degrees; SetCoasterTypeForEditor overwrites it from the coaster
  /// type's limits.
  /// </summary>
  protected float maxBankingAngle = 180;
  /// <summary>
  /// Highest allowed track height in world units; SetCoasterTypeForEditor overwrites it with the
  /// type's tile limit times Tile.height.
  /// </summary>
  protected float maxTrackHeight = 100;
  protected float HEIGHT_CHANGE_SPEED = 1;
  /// <summary>
  /// Height of the horizontal plane that extension taps and drags are projected onto. It is
  /// refreshed from the last spline point before each extension.
  /// </summary>
  protected float currentTrackAdditionHeight = 10;

  protected CoasterSpecialInsertData selectedSpecialInsert;

  protected GameObject controlNodes;
  /// <summary>
  /// Currently selected group of track nodes. The selection paths keep it and
  /// specialtyPieceUnderEdition from being set at the same time.
  /// </summary>
  protected CoasterSuperNode controlSuperNode;
  /// <summary>
  /// Currently selected specialty piece; its Selector object stands in for a node during edits.
  /// </summary>
  protected SpecialtyPiece specialtyPieceUnderEdition;
  /// <summary>
  /// Instantiated node widget object; null when no widget is shown.
  /// </summary>
  protected GameObject widgets;
  /// <summary>
  /// Track prefab instance holding the SplineComputer.
  /// </summary>
  protected GameObject coasterTrackObject;
  /// <summary>
  /// True when the entity is a fresh coaster built from template nodes, false when an existing
  /// spline is being re-edited.
  /// </summary>
  protected bool newCoaster = true;
  /// <summary>
  /// Specialty piece selector position at the start of a position gesture.
  /// SpecialInsertEditorSingleTouchFinish restores it if any piece point ends up off the grid.
  /// </summary>
  protected Vector3 lastNodeOnEditionPosition;
  protected Vector3 axisToTwistTrack;

  /// <summary>
  /// Chosen at touch start from the widget button that was pressed, and reset to None when the
  /// touch ends. Taps are ignored while it is not None.
  /// </summary>
  protected NodeEditionType nodeEditionType = NodeEditionType.None;
  /// <summary>
  /// Plane used to turn screen positions into world movement. It is horizontal through the node for
  /// position edits and vertical facing the camera for height edits, and null between gestures.
  /// </summary>
  protected Plane? nodeMovementsPlane;
  /// <summary>
  /// How far a node edit spreads to neighbours; ToggleInfluenceType flips it between None and
  /// OneNeighbor.
  /// </summary>
  private CoasterSuperNode.InfluenceType influenceType = CoasterSuperNode.InfluenceType.None;

  /// <summary>
  /// Number of leading spline points that belong to the station. Their nodes are hidden and cannot
  /// be selected, and support placement and normal adjustment start at this index.
  /// </summary>
  public static int NonEditableNodesIndex = 4;
  /// <summary>
  /// Spline length when the last node was appended during an end drag; the next append waits until
  /// the length exceeds this by MinDistanceBetweenNodes.
  /// </summary>
  protected float lenghtToLastNode = 0;
  /// <summary>
  /// Negation sound cached on entry into edit mode.
  /// </summary>
  private static AudioClip MAX_REACHED_SFX;

  /// <summary>
  /// Park entities root, hidden during editing and restored on exit.
  /// </summary>
  private GameObject ParkEntitiesParent;
  private World worldObject;
  private CoasterTypeEnum currentCoasterType;
  private int currentRotationDegrees; //for apllying snapping

  /// <summary>
  /// True while PlaceSupports runs; FinalizeCoasterLoading waits on it before combining meshes.
  /// </summary>
  private bool isLoadingSupports;
  /// <summary>
  /// Set by CreateTrackFromSavedParkEntityData. It is cleared at the end of FinalizeCoasterLoading
  /// or whenever a prefab load in the chain fails, and LoadCoasterTracks polls it between coasters.
  /// </summary>
  private bool isLoadingCoaster;

  /// <summary>
  /// Drops the references to the world, the park entities root and the edited entity.
  /// </summary>
  public void Dispose() {
    worldObject = null;
    ParkEntitiesParent = null;
    coasterUnderConstruction = null;
  }

  /// <summary>
  /// Counterpart of RegisterInputEvents. C# multicast delegates accept duplicates, so the two calls
  /// must stay paired or handlers would fire twice per input.
  /// </summary>
  protected void UnregisterInputEvents() {
    InputSystem.onTap -= OnTapHandler;
    InputSystem.onDrag -= OnDragHandler;
    InputSystem.onScreenInput -= OnScreenInputHandler;
    InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
  }

  /// <summary>
  /// Called on entry into edit mode and when returning from run test. It is undone on each exit
  /// path and in CreateTrainOnExitCoasterEdit.
  /// </summary>
  protected void RegisterInputEvents() {
    InputSystem.onTap += OnTapHandler;
    InputSystem.onDrag += OnDragHandler;
    InputSystem.onScreenInput += OnScreenInputHandler;
    InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
  }

  /// <summary>
  /// Ignores every event type other than CoasterBuildingEvent.
  /// </summary>
  public void HandleEvent(IComparable gameEvent, object data) {
    if (gameEvent is CoasterBuildingEvent) {
      HandleCoasterBuilderInputEvent(gameEvent, data);
    }
  }

  /// <summary>
  /// Tries each editor prefab from the Resources folder first. On a miss it falls back to
  /// ResourceLoader, whose callback fills the field later; the field stays null until that callback
  /// runs.
  /// </summary>
  private void LoadResources() {
    //Loading material
    buildingMaterialObj = Resources.Load<Material>(BuildingMaterial);

    //Spline Computer & Mesh Extruder prefab
    trackPrefabObj = Resources.Load<GameObject>(CoasterResourcesFolder + TrackPrefab);
    if (trackPrefabObj == null) {
      ResourceLoader.GetPrefabFromAsset(TrackPrefab, null, this.OnTrackPrefabLoaded);
    }

    //Rail Prefab
    railPrefabObj = Resources.Load<GameObject>(CoasterResourcesFolder + RailPrefab);
    if (railPrefabObj == null) {
      ResourceLoader.GetPrefabFromAsset(RailPrefab, null, this.OnRailPrefabLoaded);
    }

    //Node Prefab
    nodePrefabObj = Resources.Load<GameObject>(CoasterResourcesFolder + TrackNodePrefab);
    if (nodePrefabObj == null) {
      ResourceLoader.GetPrefabFromAsset(TrackNodePrefab, null, this.OnNodePrefabLoaded);
    }

    //Node Widgets
    CoasterNodeWidgetsObj = Resources.Load<GameObject>(CoasterResourcesFolder + CoasterNodeWidgets);
    if (CoasterNodeWidgetsObj == null) {
      ResourceLoader.GetPrefabFromAsset(CoasterNodeWidgets, null, this.OnWidgetsPrefabLoaded);
    }
  }

  /// <summary>
  /// Asset-loader callbacks for LoadResources. callbackParameter is null here because LoadResources
  /// passes null.
  /// </summary>
  private void OnTrackPrefabLoaded(object callbackParameter, GameObject prefab) {
    trackPrefabObj = prefab;
  }

  private void OnRailPrefabLoaded(object callbackParameter, GameObject prefab) {
    railPrefabObj = prefab;
  }

  private void OnNodePrefabLoaded(object callbackParameter, GameObject prefab) {
    nodePrefabObj = prefab;
  }

  private void OnWidgetsPrefabLoaded(object callbackParameter, GameObject prefab) {
    CoasterNodeWidgetsObj = prefab;
  }

  /// <summary>
  /// Drops the cached prefab references and asks Unity to unload assets nothing references any
  /// more. It runs at the end of both exits to the HUD and of FinalizeCoasterLoading.
  /// </summary>
  private void UnLoadResources() {
    buildingMaterialObj = null;
    trackPrefabObj = null;
    railPrefabObj = null;
    nodePrefabObj = null;
    CoasterNodeWidgetsObj = null;
    Resources.UnloadUnusedAssets();
  }

  /// <summary>
  /// Returns false without registering input when the entity is null, when a new coaster has fewer
  /// than two template nodes, or when an existing coaster has no SplineComputer. Note that
  /// LoadResources and the field assignments have already run by then. On success it builds nodes,
  /// rail, supports, grid and block boxes, hides the park, and opens the building view.
  /// </summary>
  public bool EnterCoasterBuilderMode(bool newCoaster, ParkEntity coasterUnderConstruction, GameObject entitiesParent, World world) {
    LoadResources();
    this.newCoaster = newCoaster;
    this.coasterUnderConstruction = coasterUnderConstruction;
    this.ParkEntitiesParent = entitiesParent;
    worldObject = world;
    if (coasterUnderConstruction == null) {
      return false;
    }
    coasterUnderConstruction.construction.GetBrick<BasicBrick>().StopHighlightAnimation();
    Node[] nodes = null;
    // A new coaster starts from the station template's Node children, including inactive ones,
    // which are switched on here.
    if (newCoaster) {
      nodes = coasterUnderConstruction.gameObject.transform.GetComponentsInChildren<Node>(true);
      if (nodes == null || nodes.Length < 2) {
        return false;
      }

      int count = nodes.Length;
      for (int i = 0; i < count; i++) {
        nodes[i].gameObject.SetActive(true);
      }
    }

    //Remove previous checked data
    var trackCombiner = coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<TrackMeshCombiner>();
    // Removes the combined track mesh left by a previous exit or load, because the editor works on
    // the separately extruded rail instead.
    if (trackCombiner != null) {
      UnityEngine.Object.Destroy(trackCombiner.gameObject);
    }

    specialPieceContainer = null;

    if (newCoaster) {
      PrepareToEnterCoasterEditorMode();

      //Mesh Extruder & Spline Computer instantiation
      coasterTrackObject = UnityEngine.Object.Instantiate(trackPrefabObj);
      // For a new coaster, the specialty pieces container comes from the freshly instantiated
      // track prefab.
      curSplineComp = coasterTrackObject.GetComponent<SplineComputer>();
      specialPieceContainer = coasterTrackObject.GetComponentInChildren<SpecialtyPiecesContainer>(); // as on load: the container comes from the track prefab

      coasterTrackObject.transform.position = Vector3.zero;
      coasterTrackObject.transform.parent = coasterUnderConstruction.visualComponentsParent.transform;

      // One spline point per template node, offset by the entity position, plus one dangling end
      // point 10 units beyond the last node along the direction from the second-to-last node. For
      // example, last two nodes at (0,10,0) and (0,10,5) give direction (0,0,1) and an extra point
      // at (0,10,15).
      SplinePoint[] points = new SplinePoint[nodes.Length + 1];
      for (int i = 0; i < nodes.Length; i++) {
        points[i] = new SplinePoint(nodes[i].transform.position + coasterUnderConstruction.gameObject.transform.position);
      }

      Vector3 pointDirection = nodes[nodes.Length - 1].transform.position - nodes[nodes.Length - 2].transform.position;
      pointDirection.Normalize();
      var lastPoint = new SplinePoint(nodes[nodes.Length - 1].transform.position + pointDirection * 10);
      points[nodes.Length] = lastPoint;

      SetPointsToComputer(points);

      // The last station node's height becomes the minimum height for later edits.
      defaultTrackHeight = nodes[nodes.Length - 1].transform.position.y;

      currentTrackAdditionHeight = defaultTrackHeight;

      // Each template node moves under controlNodes and is connected to the spline point with the
      // same index, so node i drives point i.
      for (int i = 0; i < nodes.Length; i++) {
        nodes[i].transform.parent = controlNodes.transform;
        nodes[i].AddConnection(curSplineComp, i);
      }

      //Adding Mesh Guide Node
      var nodeMissing = UnityEngine.Object.Instantiate(nodePrefabObj);
      // This extra node drives the dangling end point and becomes the open end that the user drags
      // to extend the track.
      nodeMissing.name = "Node " + nodes.Length;
      AttachNode(nodeMissing);
      nodeMissing.transform.position = points[nodes.Length].position;

      var node = nodeMissing.GetComponent<Node>();
      node.AddConnection(curSplineComp, nodes.Length);
    }
    else {
      //Get spline computer and center the spline to 0,0,0
      curSplineComp = coasterUnderConstruction.gameObject.GetComponentInChildren<SplineComputer>();
      // An existing coaster re-edits its own SplineComputer instead of a new prefab instance.
      if (curSplineComp == null) {
        return false;
      }

      PrepareToEnterCoasterEditorMode();

      // Detaching the entity from the park root keeps it visible while the root is deactivated
      // later in this method.
      coasterUnderConstruction.gameObject.transform.parent = null; //detaches children to reposition them    
      coasterTrackObject = curSplineComp.transform.parent.gameObject;

      specialPieceContainer = coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();

      //Reinserting Control points
      SplinePoint[] nodesPositions = curSplineComp.GetPoints();
      // Rebuilds one node per spline point. Points inside a specialty piece get no node because
      // they are edited through the piece selector, and on a closed spline the last point is
      // skipped. Each node's twist starts from the angle between the point normal and the track
      // tangent.
      for (int i = 0; i < nodesPositions.Length; i++) {
        if (CoasterTools.GetSpecialtyPieceContainingIndex(i, specialPieceContainer) == null) {
          if (!curSplineComp.isClosed || i != nodesPositions.Length - 1) {
            var nodeMissing = UnityEngine.Object.Instantiate(nodePrefabObj);

            Vector3 danglingPointVector = CoasterTools.ComputeTangentVectorInPosition(curSplineComp, nodesPositions[i].position);
            nodeMissing.GetComponent<Node>().InitializeTwistAngle(CoasterTools.ComputeAngleOfPoint(nodesPositions[i].normal, danglingPointVector));

            nodeMissing.name = "Node " + i;
            AttachNode(nodeMissing);
            nodeMissing.transform.position = nodesPositions[i].position;

            var node = nodeMissing.GetComponent<Node>();
            node.AddConnection(curSplineComp, i);
          }
        }
      }

      // Minimum height comes from the last station point; the extension plane starts at the height
      // of the final point.
      defaultTrackHeight = nodesPositions[NonEditableNodesIndex - 1].position.y;

      currentTrackAdditionHeight = nodesPositions[nodesPositions.Length - 1].position.y;

      //Hide the coaster during the edit mode
      var coasterBrick = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
      // Removes the train so it is not shown on the track while editing.
      if (coasterBrick != null) {
        coasterBrick.SetCoasterTrain(null);
      }
    }

    // Fallback lookup when neither branch above found a container.
    if (specialPieceContainer == null) {
      specialPieceContainer = coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();
    }

    // isLoadingCoaster is false here, so the extruder chain only builds the rail and its
    // placeholder mesh and does not go on to FinalizeCoasterLoading.
    var loadCoasterParam = new LoadCoasterTrackParam();
    loadCoasterParam.coasterEntity = coasterUnderConstruction;
    InitializeTrackMeshExtruder(coasterUnderConstruction.visualComponentsParent, curSplineComp, loadCoasterParam);

    //Supports
    var supports = new GameObject("Supports");
    // New supports for the session. PlaceSupports spreads post creation over frames, and shadows
    // stay off until a valid exit.
    supports.transform.position = Vector3.zero;
    supportsManager = supports.AddComponent<CoasterSupportsManager>().AttachToParent(coasterUnderConstruction.visualComponentsParent);
    supportsManager.SetCoasterType(currentCoasterType);
    supportsManager.SetComputerOnWoodenCoasterBuilder(curSplineComp);

    CoroutineRunner.RunCoroutine(this.PlaceSupports(curSplineComp, supportsManager, specialPieceContainer));
    supportsManager.ShadowsEnabled(false);

    // Creates the clickable selector objects for every specialty piece on the spline.
    coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>().CreateSelectionNodes(curSplineComp);

    // Starts the append threshold from the full current length.
    lenghtToLastNode = curSplineComp.CalculateLength();

    //Initialize grid
    coasterGrid = new CoasterGrid[gridSize, gridSize];
    // Builds gridSize × gridSize cells, each linked to world block (i / 3, j / 3); for example
    // cell (7, 4) maps to block (2, 1). Cells over an occupied block record that entity's height
    // times Tile.height.
    for (int i = 0; i < gridSize; i++) {
      for (int j = 0; j < gridSize; j++) {
        coasterGrid[i, j] = new CoasterGrid();
        coasterGrid[i, j].worldBlock = ParkManager.currentParkManager.GetWorld()[i / 3, j / 3];
        if (coasterGrid[i, j].worldBlock.ParkEntity != null) {
          int height = 0;
          if (coasterGrid[i, j].worldBlock.ParkEntity.parkEntityData is BaseParkEntityData) {
            height = ((BaseParkEntityData)coasterGrid[i, j].worldBlock.ParkEntity.parkEntityData).height;
          }

          coasterGrid[i, j].maxHeight = height * Tile.height;
        }
      }
    }

    // The station's first NonEditableNodesIndex nodes are hidden because they cannot be selected.
    HideStationNodes();
    var allParkEntities = ParkManager.currentPark.GetParkEntitiesAsList();

    // One translucent box per other park entity, sized from its footprint. The height comes from
    // BaseParkEntityData, or from the station data when the entity is another coaster.
    buildingGuizmos = new GameObject("ParkEntitiesBlocks");
    blockMeshes.Clear();

    int c = allParkEntities.Count;
    for (int i = 0; i < c; i++) {
      var entity = allParkEntities[i];
      if (entity == coasterUnderConstruction) continue;

      var block = new GameObject(entity.parkEntityData.identificationName);
      var meshRenderer = block.AddComponent<MeshRenderer>();
      meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
      meshRenderer.material = buildingMaterialObj;
      block.AddComponent<MeshFilter>();

      int height = 0;
      if (entity.parkEntityData is BaseParkEntityData) {
        height = ((BaseParkEntityData)entity.parkEntityData).height;
      }
      else if (entity.parkEntityData is BYOCoasterData && entity.construction.GetBrick<CoasterBrick>() != null) {
        height = entity.construction.GetBrick<CoasterBrick>().GetCoasterStationData().height;
      }

      block.AddComponent<block_mesh>().makeBlock(entity.GetCurrentSizing().x * Tile.width, height * Tile.height, entity.GetCurrentSizing().y * Tile.width);
      block.transform.position = entity.gameObject.transform.position; //This has to stay on top, since the makeBlock function checks for the previous position, not the new one
      block.transform.parent = buildingGuizmos.transform;
      blockMeshes.Add(block);
    }

    // The park root, props and peeps are hidden while editing; each exit path turns them back on.
    influenceType = CoasterSuperNode.InfluenceType.None;
    ParkEntitiesParent.SetActive(false);
    worldObject.SetPropsVisibility(false);
    ParkManager.currentPark.PeepSpawner.PeepsActivate(false);

    //Destroy View Instances
    ViewManager.Instance.RemoveView((int)ViewID.INFORMATION, null, false);

    // Opens the coaster building view after the information view has been removed.
    CoasterBuildingView.CoasterBuildingViewCommandStruct viewCommand = default(CoasterBuildingView.CoasterBuildingViewCommandStruct);
    viewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.INITIALIZE;
    viewCommand.parkEntity = coasterUnderConstruction;
    ViewManager.Instance.AddView((int)ViewID.COASTER_BUILDING, viewCommand);

    // Collected after all nodes are attached, in child order. Inactive children are not included
    // because includeInactive is not passed.
    coasterNodes = controlNodes.GetComponentsInChildren<Node>().ToList<Node>();

    // A new coaster starts with the super node at index NonEditableNodesIndex selected and the
    // camera locked on it, ready for extension. Node removal is disabled at this point.
    if (newCoaster) {
      ParkCamera parkCamera = Camera.main.GetComponent<ParkCamera>();
      InitializeNodeEditionCameraMode(coasterNodes[coasterNodes.Count - 1].gameObject);

      specialPieceContainer = coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();
      controlSuperNode = new CoasterSuperNode(NonEditableNodesIndex, coasterNodes, supportsManager, curSplineComp, controlNodes, specialPieceContainer, influenceType, coasterUnderConstruction);
      specialtyPieceUnderEdition = null;

      OpenAndAttachNodeWidget(controlSuperNode);

      Camera.main.GetComponent<ParkCamera>().LockTranslation(true);

      EnableNodeRemoving(false);
    }
    else {
      // For an existing coaster, the removal button depends on whether anything past the station
      // can be removed.
      EnableNodeRemoving(VerifyIfCanRemoveNode(coasterNodes.Count));
      CoasterBuildingView.OpenSuggestedActionText();
    }

    MAX_REACHED_SFX = SoundManager.Instance.SoundBank.Negation;
    // Closed existing tracks trigger the edit tutorial step.
    if (!newCoaster && curSplineComp.isClosed) {
      EventSystem.Dispatch(TutorialEvent.Tutorial, "EditCoaster");
    }
    
    return true;
  }

  /// <summary>
  /// Registers input and the CoasterBuildingEvent observer, creates an empty controlNodes parent
  /// and switches the game state. It must run before any node is attached, because AttachNode does
  /// nothing while controlNodes is null.
  /// </summary>
  private void PrepareToEnterCoasterEditorMode() {
    RegisterInputEvents();

    EventSystem.Register(this, typeof(CoasterBuildingEvent));

    //Nodes Parent instantiation
    controlNodes = new GameObject("Track Control Nodes");
    controlNodes.transform.position = Vector3.zero;

    Evrivik.RCTM.Events.EventSystem.Dispatch(Evrivik.RCTM.GameState.SeasonalEvent.DisableSeasonal, null);
    Evrivik.RCTM.Events.EventSystem.Dispatch(Evrivik.RCTM.GameState.GameStateEvent.CoasterBuildingState, null);
  }

  /// <summary>
  /// A track counts as valid only when closed and when its length rounded up fits MaxLength; for
  /// example a length of 600.2 becomes 601 and fails against a MaxLength of 600. Only a valid track
  /// gets shadows, a combined mesh and an open ride.
  /// </summary>
  public void ExitCoasterBuilderMode() {
    var coasterComponent = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();

    bool isValidTrack = curSplineComp.isClosed && Mathf.CeilToInt(curSplineComp.CalculateLength()) <= coasterComponent.MaxLength;
    if (isValidTrack) {
      var renderer = coasterUnderConstruction.gameObject.GetComponentInChildren<ExtrudeMesh>().GetComponent<MeshRenderer>();
      renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
      renderer.receiveShadows = true;

      supportsManager.ShadowsEnabled(true);
    }

    // Wooden coasters regenerate their supports in one pass after the nodes are gone.
    RemoveControlNodes();  //Removes the control nodes before combining the meshes for the track

    if (supportsManager.CoasterType == CoasterTypeEnum.Wooden) {
      supportsManager.FastGenerateWoodenSupports();
    }
      
    if (isValidTrack) {
      MeshCombineTracks(coasterUnderConstruction.visualComponentsParent);
    }

    // Destroys the extruded rail and supports manager. For a valid track the combined mesh built
    // just above replaces them.
    RemoveTemporaryEditorObjects(coasterUnderConstruction.visualComponentsParent);
    
    // The train stays paused unless the coaster is connected to an entrance and the track is
    // valid.
    coasterComponent.SetTrainPaused(!coasterUnderConstruction.ConnectedToEntrance || !isValidTrack);
    coasterUnderConstruction.SetVisualizingMode(!isValidTrack);

    coasterComponent.UpdateBonusStats();
    coasterComponent.ResetLayoutDependantStats();		
    
    // Clears the per-session editor state; curSplineComp and the grid are rebuilt on the next
    // entry.
    specialPieceContainer.DeleteSelectionNodes();
    UnityEngine.Object.Destroy(buildingGuizmos);
    buildingGuizmos = null;
    coasterGrid = null;
    curSplineComp = null;
    coasterTrackObject = null;

    UnregisterInputEvents();

    EventSystem.Unregister(this, typeof(CoasterBuildingEvent));

    ParkEntitiesParent.SetActive(true);
    worldObject.SetPropsVisibility(true);
    ParkManager.currentPark.PeepSpawner.PeepsActivate(true);

    ViewManager.Instance.AddView((int)ViewID.INFORMATION, null);
    ViewManager.Instance.AddView((int)ViewID.MAIN_HUD, null);

    // Puts the entity back under the park root that was reactivated above.
    coasterUnderConstruction.gameObject.transform.parent = ParkEntitiesParent.transform;

    coasterUnderConstruction.IsOpen = isValidTrack;
    if (coasterUnderConstruction.IsOpen) {
      coasterUnderConstruction.LogOpeningMetric();
    }

    AchievementManager.Instance.CheckCoasterAchievementsData(coasterUnderConstruction);
    // Notifies the rest of the game in this order: editing ended, game state back to normal,
    // connections rechecked, seasonal content re-enabled, park changed.
    EventSystem.Dispatch(ParkEditorEvent.BuildingCoasterEnded);
    EventSystem.Dispatch(GameStateEvent.QuitCoasterBuildingState);
    EventSystem.Dispatch(GameStateEvent.NormalGameState);
    EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
    EventSystem.Dispatch(Evrivik.RCTM.GameState.SeasonalEvent.EnableSeasonal, null);
    EventSystem.Dispatch(ParkEditorEvent.ParkChanged, coasterUnderConstruction);
    coasterUnderConstruction = null;
    UnLoadResources();
  }

  /// <summary>
  /// Unlike ExitCoasterBuilderMode, this makes no closed or length check. It always turns on
  /// shadows, combines the rail and spawns the train. newCoaster is cleared so that returning to
  /// edit mode treats the coaster as existing.
  /// </summary>
  public void ExitCoasterEditModeToRunTestMode() {
    newCoaster = false;

    var renderer = coasterUnderConstruction.gameObject.GetComponentInChildren<ExtrudeMesh>().GetComponent<MeshRenderer>();
    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
    renderer.receiveShadows = true;

    supportsManager.ShadowsEnabled(true);

    RemoveControlNodes(); //Removes the control nodes before combining the meshes for the track

    if (supportsManager.CoasterType == CoasterTypeEnum.Wooden) {
      supportsManager.FastGenerateWoodenSupports();
    }
    
    MeshCombineTracks(coasterUnderConstruction.visualComponentsParent);
    RemoveTemporaryEditorObjects(coasterUnderConstruction.visualComponentsParent);

    var coasterComponent = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
    // The brick chooses the train ID, which overrides the per-type default set during extruder
    // setup.
    coasterTrain = coasterComponent.GetTrainIDToUse();
    AddTrainToCoaster(coasterUnderConstruction, curSplineComp, false, CreateTrainOnExitCoasterEdit);
  }

  /// <summary>
  /// Runs after the train instance exists. The train sweeps the track once to produce layout stats,
  /// the challenge test fires, input is unregistered and the coaster is marked open. If the train
  /// failed to load, none of this happens.
  /// </summary>
  private void CreateTrainOnExitCoasterEdit(object callbackParameter, GameObject prefab) {
    if (prefab != null) {
      LoadCoasterTrainParam param = (LoadCoasterTrainParam)callbackParameter;
      var trainComp = prefab.GetComponent<Train>();
      param.coasterBrick.UpdateBonusStats();
      var trackLayoutParams = trainComp.SweepCoasterOnce();
      param.coasterBrick.ComputeLayoutDependantStats(trackLayoutParams);

      ChallengeManager.Instance.TestCoaster();

      specialPieceContainer.DeleteSelectionNodes();
      UnregisterInputEvents();

      coasterUnderConstruction.IsOpen = true;
      if (coasterUnderConstruction.IsOpen) {
        coasterUnderConstruction.LogOpeningMetric();
      }
      AchievementManager.Instance.CheckCoasterAchievementsData(coasterUnderConstruction);

      EventSystem.Dispatch(ParkEditorEvent.ParkChanged, coasterUnderConstruction);
      CoasterBuildingView.UpdateCoasterStatsInRunTestView(trackLayoutParams);
    }
  }

  /// <summary>
  /// Rebuilds the editing state after run test. It reuses curSplineComp, the grid and the block
  /// boxes, but recreates controlNodes, the nodes, the rail extruder and the supports. The rail has
  /// to be rebuilt because RemoveTemporaryEditorObjects destroyed it when run test began.
  /// </summary>
  public void ExitRunTestModeToCoasterEditMode() {
    RegisterInputEvents();

    //Nodes Parent instantiation
    controlNodes = new GameObject("Track Control Nodes");
    controlNodes.transform.position = Vector3.zero;

    //Destroys mesh parent, cause started game, it will generate a combine mesh thats useless for the editor
    var trackCombiner = coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<TrackMeshCombiner>();
    // Run test produced a combined mesh, which the editor does not use.
    if (trackCombiner != null) {
      UnityEngine.Object.Destroy(trackCombiner.gameObject);
    }
    
    specialPieceContainer = coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();

    //Reinserting Control points
    SplinePoint[] nodesPositions = curSplineComp.GetPoints();
    // coasterNodes is refilled directly here, with the same skip rules as in
    // EnterCoasterBuilderMode: no node for points inside specialty pieces, and none for the
    // closing point of a closed spline.
    coasterNodes.Clear();
    for (int i = 0; i < nodesPositions.Length; i++) {
      if (CoasterTools.GetSpecialtyPieceContainingIndex(i, specialPieceContainer) == null) {
        if (!curSplineComp.isClosed || i != nodesPositions.Length - 1) {
          var nodeMissing = UnityEngine.Object.Instantiate(nodePrefabObj);

          Vector3 danglingPointVector = CoasterTools.ComputeTangentVectorInPosition(curSplineComp, nodesPositions[i].position);
          nodeMissing.GetComponent<Node>().InitializeTwistAngle(CoasterTools.ComputeAngleOfPoint(nodesPositions[i].normal, danglingPointVector));

          nodeMissing.name = "Node " + i;
          AttachNode(nodeMissing);
          nodeMissing.transform.position = nodesPositions[i].position;

          var node = nodeMissing.GetComponent<Node>();
          node.AddConnection(curSplineComp, i);
          coasterNodes.Add(node);
        }
      }
    }

    defaultTrackHeight = nodesPositions[NonEditableNodesIndex - 1].position.y;

    currentTrackAdditionHeight = nodesPositions[nodesPositions.Length - 1].position.y;

    //Hide the coaster during the edit mode
    var coasterComponent = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
    // Removes the test train from the track.
    if (coasterComponent != null) {
      coasterComponent.SetCoasterTrain(null);
    }

    if (specialPieceContainer == null) {
      specialPieceContainer = coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();
    }

    var loadCoasterParam = new LoadCoasterTrackParam();
    loadCoasterParam.coasterEntity = coasterUnderConstruction;
    InitializeTrackMeshExtruder(coasterUnderConstruction.visualComponentsParent, curSplineComp, loadCoasterParam);

    //Supports
    var supports = new GameObject("Supports");
    // Post creation is spread over frames by the PlaceSupports coroutine.
    supports.transform.position = Vector3.zero;
    supportsManager = supports.AddComponent<CoasterSupportsManager>().AttachToParent(coasterUnderConstruction.visualComponentsParent);
    supportsManager.SetCoasterType(currentCoasterType);
    supportsManager.SetComputerOnWoodenCoasterBuilder(curSplineComp);
    CoroutineRunner.RunCoroutine(this.PlaceSupports(curSplineComp, supportsManager, specialPieceContainer));

    coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>().CreateSelectionNodes(curSplineComp);

    lenghtToLastNode = curSplineComp.CalculateLength();

    HideStationNodes();
    // newCoaster was cleared when run test started, so a closed track always triggers the edit
    // tutorial here.
    if (!newCoaster && curSplineComp.isClosed) {
      EventSystem.Dispatch(TutorialEvent.Tutorial, "EditCoaster");
    }
  }

  /// <summary>
  /// Leaves run test straight to the park. The meshes were already combined when run test started,
  /// so this only applies the pause and visualizing state, clears editor state and restores the
  /// park view.
  /// </summary>
  public void ExitRunTestModeToMainHUD() {
    var coasterComponent = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();

    bool isTrackValid = curSplineComp.isClosed && Mathf.CeilToInt(curSplineComp.CalculateLength()) <= coasterComponent.MaxLength;
    coasterComponent.SetTrainPaused(!coasterUnderConstruction.ConnectedToEntrance || !isTrackValid);
    coasterUnderConstruction.SetVisualizingMode(!isTrackValid);
    
    UnityEngine.Object.Destroy(buildingGuizmos);
    buildingGuizmos = null;
    coasterGrid = null;
    curSplineComp = null;
    coasterTrackObject = null;

    UnregisterInputEvents();

    EventSystem.Unregister(this, typeof(CoasterBuildingEvent));

    ParkEntitiesParent.SetActive(true);
    worldObject.SetPropsVisibility(true);
    ParkManager.currentPark.PeepSpawner.PeepsActivate(true);
    
    ViewManager.Instance.AddView((int)ViewID.INFORMATION, null);
    ViewManager.Instance.AddView((int)ViewID.MAIN_HUD, null);

    coasterUnderConstruction.gameObject.transform.parent = ParkEntitiesParent.transform;

    EventSystem.Dispatch(ParkEditorEvent.BuildingCoasterEnded);
    EventSystem.Dispatch(GameStateEvent.QuitCoasterBuildingState);
    EventSystem.Dispatch(GameStateEvent.NormalGameState);
    EventSystem.Dispatch(GameStateEvent.CheckParkEntitiesConnections);
    EventSystem.Dispatch(Evrivik.RCTM.GameState.SeasonalEvent.EnableSeasonal, null);

    coasterUnderConstruction = null;
    UnLoadResources();
  }

  /// <summary>
  /// Flips each box based on its current activeInHierarchy state.
  /// </summary>
  public void ToggleBlockMeshes() {
    for (int i = 0; i < blockMeshes.Count; i++) {
      blockMeshes[i].SetActive(!blockMeshes[i].activeInHierarchy);
    }
  }

  /// <summary>
  /// Dispatches the building view's commands; the payload in data depends on the event.
  /// </summary>
  protected void HandleCoasterBuilderInputEvent(IComparable gameEvent, System.Object data) {
    switch ((CoasterBuildingEvent)gameEvent) {
    // Leaving the builder clears both mode flags; the actual teardown happens in the exit methods.
    case CoasterBuildingEvent.ExitCoasterBuilder:
      inCoasterEditionMode = false;
      inCoasterRunTestMode = false;
      break;

    // Turning editing on is what lets the drag handlers act.
    case CoasterBuildingEvent.CoasterBuildingToggleOn:
      inCoasterEditionMode = true;
      EventSystem.Dispatch(ParkEditorEvent.BuildingCoasterStart);
      break;

    case CoasterBuildingEvent.SwitchCoasterBuilderModeEditToRunTestMode:
      ExitCoasterEditModeToRunTestMode();
      break;

    case CoasterBuildingEvent.SwitchCoasterBuilderModeRunTestToEditMode:
      ExitRunTestModeToCoasterEditMode();
      break;

    // Turning the camera on clears editing. OnSingleTouchEndedHandler dispatches this after every
    // touch while editing is on, so each gesture has to re-enable editing at its start.
    case CoasterBuildingEvent.CameraToggleOn:
      inCoasterEditionMode = false;
      EventSystem.Dispatch(ParkEditorEvent.BuildingCoasterEnded);
      break;

    case CoasterBuildingEvent.RemoveNode:
      RemoveNode();
      break;

    case CoasterBuildingEvent.OpenSpecialInsertSelectionView:
      var coasterComponent = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
      if (coasterComponent != null) {
        SpecialInsertSelectionView.OpenView(coasterComponent, SpecialInsertSelectionView.ViewCardType.SPECIAL_INSERTS);
        EventSystem.Dispatch(TutorialEvent.Tutorial, "CoasterInsertMenu", 1);
      }
      break;
    case CoasterBuildingEvent.OpenStationModifierSelectionView:
      coasterComponent = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
      if (coasterComponent != null) {
        SpecialInsertSelectionView.OpenView(coasterComponent, SpecialInsertSelectionView.ViewCardType.STATION_MODIFIERS);
      }
      break;
    case CoasterBuildingEvent.OpenTrainModifierSelectionSelectionView:
      coasterComponent = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
      if (coasterComponent != null) {
        SpecialInsertSelectionView.OpenView(coasterComponent, SpecialInsertSelectionView.ViewCardType.TRAIN_MODIFIERS);
      }
      break;
    case CoasterBuildingEvent.AddSpecialInsert:
      AddSpecialInsert((CoasterSpecialInsertData)data);
      break;
    case CoasterBuildingEvent.ChangeStationModifier:
      ChangeStationModifier(data);
      break;
    case CoasterBuildingEvent.ChangeTrainModifier:
      ChangeTrainModifier((BaseCardData)data);
      break;
    // Deselection clears the super node or piece, returns the camera, and destroys the widgets
    // through UnselectNode.
    case CoasterBuildingEvent.DeselectSuperNode:
      DeselectSuperNode();
      UnselectNode();
      break;
    case CoasterBuildingEvent.SelectLastSuperNode:
      SelectLastSuperNode();
      break;
    case CoasterBuildingEvent.RemoveSpecialInsert:
      RemoveSelectedSpecialtyPieceNodes(true);
      break;
    case CoasterBuildingEvent.ToggleInfluenceType:
      ToggleInfluenceType();
      break;
    case CoasterBuildingEvent.UnselectNode:
      DeselectSuperNode();
      UnselectNode();
      break;
    case CoasterBuildingEvent.ToggleBlockMeshes:
      ToggleBlockMeshes();
      break;
    case CoasterBuildingEvent.MirrorSpecialPiece:
      MirrorSpecialPiece();
      break;
    }
  }

  /// <summary>
  /// Sets the coaster type first, because that fills trackPlaceHolder, which the rail callback
  /// needs. It then gets the rail prefab from the cache, from Resources, or asynchronously through
  /// ResourceLoader.
  /// </summary>
  protected void InitializeTrackMeshExtruder(GameObject parent, SplineComputer computer, LoadCoasterTrackParam param) {
    SetCoasterTypeForEditor(((BaseCoasterData)param.coasterEntity.parkEntityData).coasterType);

    LoadRailForTrackMeshExtruderParam loadRailParams = new LoadRailForTrackMeshExtruderParam();
    loadRailParams.mainParam = param;

    loadRailParams.parent = parent;
    loadRailParams.computer = computer;
    if (railPrefabObj == null) {
      railPrefabObj = Resources.Load<GameObject>(CoasterResourcesFolder + RailPrefab);
      if (railPrefabObj == null) {
        ResourceLoader.GetPrefabFromAsset(RailPrefab, loadRailParams, this.OnRailLoadedForTrackMeshExtruderLoad);
      }
      else {
        this.OnRailLoadedForTrackMeshExtruderLoad(loadRailParams, railPrefabObj);
      }
    }
    else {
      this.OnRailLoadedForTrackMeshExtruderLoad(loadRailParams, railPrefabObj);
    }
  }

  /// <summary>
  /// Instantiates the rail under the given parent and binds its ExtrudeMesh to the spline, rotated
  /// -90 degrees and repeated length / RailPrefabLenght times. It then loads the placeholder named
  /// by trackPlaceHolder. A null prefab clears isLoadingCoaster so LoadCoasterTracks does not wait
  /// forever.
  /// </summary>
  private void OnRailLoadedForTrackMeshExtruderLoad(object callbackParameter, GameObject prefab) {
    if (prefab != null) {
      var param = (LoadRailForTrackMeshExtruderParam)callbackParameter;
      GameObject Rail = GameObject.Instantiate(prefab);
      Rail.transform.parent = param.parent.transform;
      ExtrudeMesh extrude = Rail.GetComponent<ExtrudeMesh>();
      extrude.computer = param.computer;
      extrude.rotation = -90;
      extrude.repeat = (int)(param.computer.CalculateLength() / RailPrefabLenght);

      LoadTrackPlaceholderParam loadTrackParam = new LoadTrackPlaceholderParam();
      loadTrackParam.mainParam = param.mainParam;
      loadTrackParam.rail = Rail;
      GameObject trackPlaceholder = Resources.Load<GameObject>(CoasterResourcesFolder + trackPlaceHolder);
      if (trackPlaceholder == null) {
        ResourceLoader.GetPrefabFromAsset(trackPlaceHolder, loadTrackParam, this.OnTrackPlaceholderLoaded);
      }
      else {
        this.OnTrackPlaceholderLoaded(loadTrackParam, trackPlaceholder);
      }

      // The editor rail casts and receives no shadows; the exit paths turn shadows on for valid
      // tracks.
      MeshRenderer r = Rail.GetComponent<MeshRenderer>();
      r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
      r.receiveShadows = false;
    }
    else {
      this.isLoadingCoaster = false;
    }
  }

  /// <summary>
  /// Gives the rail its source mesh and material from the placeholder. It continues to
  /// FinalizeCoasterLoading only during park loading, when isLoadingCoaster is set.
  /// </summary>
  private void OnTrackPlaceholderLoaded(object callbackParameter, GameObject prefab) {
    if (prefab != null) {
      LoadTrackPlaceholderParam param = (LoadTrackPlaceholderParam)callbackParameter;
      GameObject Rail = param.rail;
      ExtrudeMesh extrude = Rail.GetComponent<ExtrudeMesh>();
      extrude.sourceMesh = prefab.GetComponent<MeshFilter>().sharedMesh;
      Rail.GetComponent<MeshRenderer>().material = prefab.GetComponent<MeshRenderer>().sharedMaterial;

      if (this.isLoadingCoaster) {
        CoroutineRunner.RunCoroutine(this.FinalizeCoasterLoading(param.mainParam));
      }
    }
    else {
      this.isLoadingCoaster = false;
    }
  }

  /// <summary>
  /// Returns false with a null block when the position falls outside the gridSize × gridSize range.
  /// Otherwise it returns the cell from coasterGrid, which is only built while editing.
  /// </summary>
  protected bool GetCoasterGridBlock(Vector3 position, out CoasterGrid block) {
    Point index = CoasterGridIndices(position);
    if (index.x >= gridSize || index.y >= gridSize || index.x < 0 || index.y < 0) {
      block = null;
      return false;
    }
    block = this.coasterGrid[index.x, index.y];
    return true;
  }

  /// <summary>
  /// Clamps both indices into the grid and returns the cell centre at y = 0. With gridSize 60, cell
  /// 0 gives x = (-30 + 0.5 + 0) × 3.3333 ≈ -98.33 and cell 59 gives ≈ 98.33.
  /// </summary>
  public static Vector3 CoasterGridBlockPosition(int i, int j) {
    i = Math.Min(Math.Max(0, i), gridSize - 1);
    j = Math.Min(Math.Max(0, j), gridSize - 1);

    Vector3 outPosition;
    outPosition.x = (-0.5f * gridSize + 0.5f + i) * CoasterGridTileSize;
    outPosition.z = (-0.5f * gridSize + 0.5f + j) * CoasterGridTileSize;
    outPosition.y = 0;
    return outPosition;
  }

  /// <summary>
  /// Snaps a world position to the centre of its cell, clamped to the grid edge.
  /// </summary>
  public static Vector3 CoasterGridBlockPosition(Vector3 position) {
    Point index = CoasterGridIndices(position);
    return CoasterGridBlockPosition(index.x, index.y);
  }

  /// <summary>
  /// Inverse of CoasterGridBlockPosition, with rounding and no clamping, so the result can fall
  /// outside the grid. With gridSize 60, x = -98.33 gives (-98.33 - 1.67) / 3.33 + 30 ≈ 0, which is
  /// cell 0.
  /// </summary>
  public static Point CoasterGridIndices(Vector3 position) {
    int i = (int)Mathf.Round((position.x - 0.5f * CoasterGridTileSize) / CoasterGridTileSize + gridSize / 2);
    int j = (int)Mathf.Round((position.z - 0.5f * CoasterGridTileSize) / CoasterGridTileSize + gridSize / 2);
    return new Point(i, j);
  }

  /// <summary>
  /// Taps are ignored during a gesture. With a selection, a tap either picks another node or piece
  /// or unselects; with none, it tries to pick a node or piece.
  /// </summary>
  protected void OnTapHandler(Vector2 tapPosition) {
    if (nodeEditionType != NodeEditionType.None) {
      return;
    }

    if (controlSuperNode != null || specialtyPieceUnderEdition != null) {
      NodeEditorTap(tapPosition);
    }
    else {
      NodeHasBeenClickedForEdition(tapPosition);
    }
  }

  /// <summary>
  /// Drags go to the selected super node first, then to a selected specialty piece. Without a
  /// selection a drag does nothing here.
  /// </summary>
  private void OnDragHandler(Vector2 prevDragPos, Vector2 curDragPos) {
    if (controlSuperNode != null) {
      NodeEditorDrag(prevDragPos, curDragPos);
    }
    else if (specialtyPieceUnderEdition != null) {
      SpecialInsertEditorDrag(prevDragPos, curDragPos);
    }
  }

  /// <summary>
  /// Clears the first-point flag at each touch start, then lets a selected node or piece choose its
  /// gesture.
  /// </summary>
  private void OnScreenInputHandler(Vector2 tapPosition) {
    onTopOfFirstPoint = false;

    if (controlSuperNode != null || specialtyPieceUnderEdition != null) {
      NodeEditorScreenInput(tapPosition);
    }
  }

  /// <summary>
  /// Finishes the current gesture for whichever target is selected, then turns editing off again if
  /// it was on. The length text is updated one frame later.
  /// </summary>
  protected void OnSingleTouchEndedHandler() {
    if (controlSuperNode != null) {
      NodeEditorSingleTouchFinish();
    }
    else if (specialtyPieceUnderEdition != null) {
      SpecialInsertEditorSingleTouchFinish();
    }
    else {
      CoasterEditorSingleTouchFinish();
    }

    if (inCoasterEditionMode) {
      EventSystem.Dispatch(CoasterBuildingEvent.CameraToggleOn);
    }

    CoroutineRunner.RunCoroutine(UpdateCoasterLengthUITextDelayed());
  }

  /// <summary>
  /// Waits one frame before asking the view to refresh the coaster length.
  /// </summary>
  private IEnumerator UpdateCoasterLengthUITextDelayed() {
    yield return null;
    UpdateCoasterLengthUIText();
  }

  /// <summary>
  /// Loads coasters one after another. It yields a frame after reading each save, then waits while
  /// isLoadingCoaster is set. Entities that are not BYO return without setting the flag and so pass
  /// at once. The caller's list is cleared at the end.
  /// </summary>
  public IEnumerator LoadCoasterTracks(List<ParkEntity> coastersToLoad) {
    areCoastersLoaded = false;
    int coasterCount = coastersToLoad.Count;
    for (int i = 0; i < coasterCount; i++) {
      var loadedParkEntity = coastersToLoad[i];
      var coasterSaveData = new CoasterSaveData(loadedParkEntity);
      coasterSaveData.Load();
      yield return null;

      CreateTrackFromSavedParkEntityData(loadedParkEntity, coasterSaveData);

      while (this.isLoadingCoaster) {
        yield return null;
      }
    }

    SimulationManager.Instance.shouldStartSimulationOnParkLoad = true;

    coastersToLoad.Clear();
    areCoastersLoaded = true;
  }

  /// <summary>
  /// Only BYO coasters have a buildable track. The loading flag is set before the asynchronous
  /// chain starts.
  /// </summary>
  public void CreateTrackFromSavedParkEntityData(ParkEntity coasterEntity, CoasterSaveData savedData) {
    if (coasterEntity.parkEntityData.cardType != CardTypeEnum.BYO) {
      return;
    }

    this.isLoadingCoaster = true;

    LoadCoasterTrackParam loadParam = new LoadCoasterTrackParam();
    loadParam.coasterEntity = coasterEntity;
    loadParam.savedData = savedData;
    trackPrefabObj = Resources.Load<GameObject>(CoasterResourcesFolder + TrackPrefab);
    if (trackPrefabObj == null) {
      ResourceLoader.GetPrefabFromAsset(TrackPrefab, loadParam, this.CreateTrackOnTrackLoaded);
    }
    else {
      this.CreateTrackOnTrackLoaded(loadParam, trackPrefabObj);
    }
  }
  /// <summary>
  /// Instantiates the track prefab, fills its SplineComputer from the save, closes or breaks it,
  /// computes validity, and hands on to the rail extruder. A null prefab ends the load by clearing
  /// the flag.
  /// </summary>
  private void CreateTrackOnTrackLoaded(object callbackParameter, GameObject prefab) {
    if (prefab == null)
    {
      this.isLoadingCoaster = false;
      return;
    }

    trackPrefabObj = prefab;

    LoadCoasterTrackParam param = (LoadCoasterTrackParam)callbackParameter;
    GameObject track = UnityEngine.Object.Instantiate(trackPrefabObj);
    param.track = track;
    SplineComputer cmp = track.GetComponent<SplineComputer>();
    param.splineComp = cmp;
    track.transform.position = Vector3.zero;

    // The container is rebuilt from the saved specialty pieces for this coaster type.
    specialPieceContainer = track.GetComponentInChildren<SpecialtyPiecesContainer>(); // Getting pieces container
    param.piecesContainer = specialPieceContainer;
    specialPieceContainer.InitializeWithPiecesArray(param.savedData.specialtyPieces, ((BaseCoasterData)param.coasterEntity.parkEntityData).coasterType);

    if (param.savedData.splinePoints != null) {
      //Remove all hidden nodes, all track nodes will be generated on saved points
      var nodes = param.coasterEntity.gameObject.transform.GetComponentsInChildren<Node>(true);
      // With saved points, the template nodes are not needed and are destroyed.
      foreach (var node in nodes) {
        UnityEngine.Object.Destroy(node.gameObject);
      }

      SplinePoint[] loadedPoints = param.savedData.splinePoints;
      cmp.SetPoints(loadedPoints);
    }
    else {
      /// OLD METHOD OF SAVING COASTER DATA
      var nodes = param.coasterEntity.gameObject.transform.GetComponentsInChildren<Node>(true);
      // Legacy saves rebuild the spline from template node positions plus a dangling point 10
      // units past the last node. This needs at least two nodes.
      int nodesCount = nodes.Length;
      var points = new SplinePoint[nodesCount + 1];
      for (int i = 0; i < nodesCount; i++) {
        points[i] = new SplinePoint(nodes[i].transform.position);
      }

      //Calculate next point
      Vector3 pointDirection = nodes[nodesCount - 1].transform.position - nodes[nodesCount - 2].transform.position;
      pointDirection.Normalize();
      var lastPoint = new SplinePoint(nodes[nodesCount - 1].transform.position + pointDirection * 10);
      points[nodesCount] = lastPoint;

      cmp.SetPoints(points);
    }

    // Close joins the spline end to its start; Break leaves it open.
    if (param.savedData.closedTrack) {
      cmp.Close();
    }
    else {
      cmp.Break();
    }

    var coasterComponent = param.coasterEntity.construction.GetBrick<CoasterBrick>();

    // Same validity rule as on exit: closed, and length rounded up within MaxLength.
    param.isValidCoaster = cmp.isClosed && Mathf.CeilToInt(cmp.CalculateLength()) <= coasterComponent.MaxLength;
    param.coasterEntity.IsOpen = (param.isValidCoaster);

    InitializeTrackMeshExtruder(param.coasterEntity.visualComponentsParent, cmp, param);
  }

  /// <summary>
  /// Final loading steps, spread over frames. It rebuilds the extruded rail, creates a supports
  /// manager and waits until it is ready, and re-registers specialty pieces whose names are found
  /// in the card database. Valid tracks also get supports and a combined mesh. Then editor objects
  /// are removed, modifiers and stats are loaded, and a closed track gets its train. The flag is
  /// cleared last.
  /// </summary>
  private IEnumerator FinalizeCoasterLoading(LoadCoasterTrackParam param) {
    param.coasterEntity.visualComponentsParent.GetComponentInChildren<ExtrudeMesh>().RebuildImmediate(param.splineComp);
    param.track.transform.parent = param.coasterEntity.visualComponentsParent.transform;
    
    var supports = new GameObject("Supports");
    supports.transform.position = Vector3.zero;
    supportsManager = supports.AddComponent<CoasterSupportsManager>().AttachToParent(param.coasterEntity.visualComponentsParent);
    supportsManager.SetCoasterType(((BaseCoasterData)param.coasterEntity.parkEntityData).coasterType);

    while (!supportsManager.isReady) {
      yield return null;
    }
    
    supportsManager.SetComputerOnWoodenCoasterBuilder(param.splineComp);

    CoasterBrick coasterComponent = param.coasterEntity.construction.GetBrick<CoasterBrick>();
    List<SpecialtyPiece> coasterSpecialtyPieces = param.piecesContainer.Pieces;
    // Specialty pieces whose card is missing from the database are skipped silently.
    for (int i = 0; i < coasterSpecialtyPieces.Count; i++) { // Placing the special pieces
      var specialtyPieceCard = CardDatabase.GetSpecialtyPieceData(coasterSpecialtyPieces[i].GetSpecialtyPieceData().identificationName);
      if (specialtyPieceCard != null) {
        coasterComponent.AddSpecialInsert(specialtyPieceCard);
      }
    }

    if (param.isValidCoaster) {
      var renderer = param.coasterEntity.gameObject.GetComponentInChildren<ExtrudeMesh>().GetComponent<MeshRenderer>();
      renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
      renderer.receiveShadows = true;
      
      // Wooden coasters generate their supports in one pass; other types place posts one by one
      // through PlaceSupports.
      if (supportsManager.CoasterType == CoasterTypeEnum.Wooden) {
        supportsManager.FastGenerateWoodenSupports();
      }
      else {
        CoroutineRunner.RunCoroutine(this.PlaceSupports(param.splineComp, supportsManager, param.piecesContainer));
      }
      
      // Waits for PlaceSupports to finish before combining meshes, so the posts can be included.
      while (isLoadingSupports) {
        yield return null;
      }

      supportsManager.ShadowsEnabled(true);

      MeshCombineTracks(param.coasterEntity.visualComponentsParent);
    }

    RemoveTemporaryEditorObjects(param.coasterEntity.visualComponentsParent);

    coasterComponent.LoadStationModifier(param.savedData.coasterStationModifierDataIDName);
    coasterComponent.LoadTrainModifier(param.savedData.coasterTrainModifierDataIDName);
    coasterComponent.UpdateBonusStats();

    // Read after the modifiers are loaded, since a train modifier can change which train is used.
    coasterTrain = coasterComponent.GetTrainIDToUse();

    if (param.splineComp.isClosed) {
      // An open spline gets no train and its layout stats are reset instead.
      AddTrainToCoaster(param.coasterEntity, param.splineComp, (!param.coasterEntity.ConnectedToEntrance || !param.isValidCoaster), CreateTrainOnTrackLoaded);
    }
    else {
      coasterComponent.ResetLayoutDependantStats();
    }
    
    param.coasterEntity.SetVisualizingMode(!param.isValidCoaster);
    UnLoadResources();
    this.isLoadingCoaster = false;
  }

  /// <summary>
  /// Computes layout stats from one sweep when the loaded object has a Train, then applies the
  /// pause flag that was decided when the load started.
  /// </summary>
  private void CreateTrainOnTrackLoaded(object callbackParameter, GameObject prefab) {
    if (prefab != null) {
      LoadCoasterTrainParam param = (LoadCoasterTrainParam)callbackParameter;
      var trainComp = prefab.GetComponent<Train>();
      if (trainComp != null) {
        var trackLayoutParams = trainComp.SweepCoasterOnce();
        param.coasterBrick.ComputeLayoutDependantStats(trackLayoutParams);
        ChallengeManager.Instance.TestCoaster();
      }

      param.coasterBrick.SetTrainPaused(param.shouldPauseTrain);
    }
  }

  /// <summary>
  /// Loads the train named by coasterTrain from Coaster/CoasterTrains/ in Resources, or
  /// asynchronously by name. Either way OnTrainLoaded receives the prefab.
  /// </summary>
  private void AddTrainToCoaster(
    ParkEntity coasterEntity, 
    SplineComputer splineComp, 
    bool shouldPauseTrain, 
    Action<object, GameObject> OnTrainLoadedAdditionalCallback) {
    LoadCoasterTrainParam loadParam = new LoadCoasterTrainParam();
    loadParam.splineComp = splineComp;
    loadParam.coasterBrick = coasterEntity.construction.GetBrick<CoasterBrick>();
    loadParam.shouldPauseTrain = shouldPauseTrain;
    loadParam.OnTrainLoadedAdditionalCallback = OnTrainLoadedAdditionalCallback;

    GameObject train = Resources.Load<GameObject>(CoasterResourcesFolder + CoasterTrainResourcesFolder + coasterTrain);
    if (train == null) {
      ResourceLoader.GetPrefabFromAsset(coasterTrain, loadParam, this.OnTrainLoaded);
    }
    else {
      this.OnTrainLoaded(loadParam, train);
    }
  }

  /// <summary>
  /// Instantiates the train next to the spline, binds it to the spline and to the brick, then
  /// passes the instance (or null on failure) to the extra callback. That is why the "prefab"
  /// parameter of those callbacks is really the spawned train.
  /// </summary>
  private void OnTrainLoaded(object callbackParameter, GameObject prefab) {
    LoadCoasterTrainParam param = (LoadCoasterTrainParam)callbackParameter;

    GameObject train = null;
    if (prefab != null) {
      GameObject newTrain = GameObject.Instantiate(prefab);
      newTrain.transform.parent = param.splineComp.transform.parent;

      Train trainComp = newTrain.GetComponent<Train>();
      trainComp.SetComputer(param.splineComp);

      if (param.coasterBrick != null) {
        trainComp.SetTrainParameters(param.coasterBrick.baseCoasterData.coasterType);
        param.coasterBrick.SetCoasterTrain(trainComp);
      }

      train = newTrain;
    }
    if (param.OnTrainLoadedAdditionalCallback != null) {
      param.OnTrainLoadedAdditionalCallback(callbackParameter, train);
    }
  }

  /// <summary>
  /// Changing the identification of SplineComputer and ExtrudeMesh components by the entity GameObject center
  /// </summary>
  public static void ReplacingSplineComputer(ParkEntity entity) {
    // Offsets both objects by the negated entity world position; for example an entity at (30, 0,
    // 10) gives them local position (-30, 0, -10). Nothing changes if either component is missing.
    SplineComputer splineComp = entity.gameObject.GetComponentInChildren<SplineComputer>();
    ExtrudeMesh extrudeMesh = entity.gameObject.GetComponentInChildren<ExtrudeMesh>();

    if (splineComp != null && extrudeMesh != null) {
      splineComp.gameObject.transform.localPosition = - entity.gameObject.transform.position;
      extrudeMesh.gameObject.transform.localPosition = - entity.gameObject.transform.position;
    }
  }

  /// <summary>
  /// Only objects with a Node are attached. SetParent with worldPositionStays false keeps local
  /// coordinates, which is why callers set the world position after attaching.
  /// </summary>
  protected void AttachNode(GameObject node) {
    if (node.GetComponent<Node>() != null 
      && controlNodes != null) {
      node.transform.SetParent(controlNodes.transform, false);
    }
  }

  /// <summary>
  /// Same as the GameObject overload, without the Node check.
  /// </summary>
  protected void AttachNode(Node node) {
    if (controlNodes != null) {
      node.gameObject.transform.SetParent(controlNodes.transform, false);
    }
  }

  /// <summary>
  /// Disconnects every node from its spline point and stops its flashing before destroying the
  /// whole parent. Callers run this before combining meshes so the nodes are not included.
  /// </summary>
  protected void RemoveControlNodes() {
    Node[] nodes = controlNodes.GetComponentsInChildren<Node>();

    //Remove all the nodes
    foreach (Node nd in nodes) {
      int index;
      if (CoasterTools.GetPointIndexFromNode(nd, out index)) {
        nd.RemoveConnection(curSplineComp, index);
      }
      if (nd.gameObject.GetComponent<FlashingAnimation>() != null) {
        nd.gameObject.GetComponent<FlashingAnimation>().StopHighlightAnimation();
      }
    }

    UnityEngine.Object.Destroy(controlNodes);
    controlNodes = null;
  }

  /// <summary>
  /// With exactly one node past the station, a closed track is reopened and an open track has its
  /// end node reset to the default dangling spot. Otherwise the removal targets, in order: the open
  /// end node if selected, the selected node, the selected specialty piece, and finally the last
  /// node when nothing is selected.
  /// </summary>
  protected void RemoveNode() {
    Node[] nodes = controlNodes.GetComponentsInChildren<Node>();

    if (nodes.Length == NonEditableNodesIndex + 1) {
      if (curSplineComp.isClosed) {
        RemoveLastControlNode();
      }
      else {
        this.RepositionFirstNode(nodes);
      }
    }
    else {
      SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NodeRemove);
      if (controlSuperNode != null) {
        if (!curSplineComp.isClosed && IsTheLastNode(controlSuperNode.mainNode)) {
          RemoveLastControlNode();
          ReturnCameraToGamePosition();
          StopSuperNodeHighlighting();
          controlSuperNode = null;
          ViewManager.Instance.RemoveView((int)ViewID.NODE_WIDGETS, null, false);
          UnityEngine.Object.Destroy(widgets);
          widgets = null;
          UpdateCoasterLengthUIText();
        }
        else {
          RemoveSelectedNode();
        }
      }
      else if (specialtyPieceUnderEdition != null) {
        RemoveSelectedSpecialtyPieceNodes(true);
      }
      else {
        RemoveLastControlNode();
        UpdateCoasterLengthUIText();
      }
    }
  }

  /// <summary>
  /// Needs at least five nodes because it reads the third-to-last. It puts the last node 10 units
  /// past the second-to-last, along the direction from the third-to-last, with zero twist and an up
  /// normal. For example, nodes at (0,10,0) and (0,10,10) put it at (0,10,20). This exact placement
  /// is what VerifyIfCanRemoveNode treats as nothing left to remove.
  /// </summary>
  private void RepositionFirstNode(Node[] nodes) {
    int nodesCount = nodes.Length;
    if (nodesCount < 5) return;
    Vector3 pointDirection = nodes[nodesCount - 2].transform.position - nodes[nodesCount - 3].transform.position;
    pointDirection.Normalize();

    Node firstNode = nodes[nodesCount - 1];
    firstNode.transform.position = nodes[nodesCount - 2].transform.position + pointDirection * 10;
    firstNode.transform.rotation = Quaternion.identity;
    firstNode.TwistAngle = 0f;
    var firstPoint = firstNode.GetConnection().point;
    firstPoint.normal = Vector3.up;
    firstPoint.position = firstNode.transform.position;

    firstNode.GetConnection().computer.SetPoint(nodesCount - 1, firstPoint);

    if (controlSuperNode != null) {
      this.SetNodeEditionCameraPosition(firstNode.gameObject);
    }
    EnableNodeRemoving(false);
  }

  /// <summary>
  /// A closed track is first reopened, which adds a node for its new last point. If a specialty
  /// piece covers the point before the end, that piece is removed first and the arrays are re-read.
  /// Then the last node is removed along with its point and its support post.
  /// </summary>
  protected void RemoveLastControlNode() {
    if (curSplineComp.isClosed) {
      CloseTrack(false);
    }
    //Apply the operations in the selected node
    Node[] nodes = controlNodes.GetComponentsInChildren<Node>();
    //Point index from the line to the last node added
    SplinePoint[] points = curSplineComp.GetPoints();

    // Checks the second-to-last point, which is the last point a node can sit behind at the open
    // end.
    var lastNodeSpecialPiece = CoasterTools.GetSpecialtyPieceContainingIndex(points.Length - 2, specialPieceContainer);

    //If the coaster is empty there shouldn't be any nodes to remove
    if (nodes.Length > NonEditableNodesIndex + 1 || lastNodeSpecialPiece != null) {
      if (lastNodeSpecialPiece != null) {
        specialtyPieceUnderEdition = lastNodeSpecialPiece;
        controlSuperNode = null;
        RemoveSelectedSpecialtyPieceNodes(false);
        points = curSplineComp.GetPoints();
        nodes = controlNodes.GetComponentsInChildren<Node>();
      }

      //Check if the last added node is there by chance
      int pointIndex;
      Node lastAddedNode = nodes[nodes.Length - 1];

      // Removal only happens when the last child really drives the final spline point; its post
      // sits at the index before it.
      if (CoasterTools.GetPointIndexFromNode(lastAddedNode, out pointIndex) && (pointIndex == points.Length - 1)) {
          coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<CoasterSupportsManager>().RemovePostByIndex(pointIndex - 1);
          lastAddedNode.ClearConnections();
          UnityEngine.Object.Destroy(lastAddedNode.gameObject);
          coasterNodes.Remove(lastAddedNode);

          Array.Resize(ref points, points.Length - 1);
          curSplineComp.SetPoints(points);
          lastNode = nodes[nodes.Length - 1];
      }
    }

    // Passes the node count after the removal.
    EnableNodeRemoving(VerifyIfCanRemoveNode(nodes.Length - 1));
    CoasterBuildingView.OpenSuggestedActionText();
    CoasterBuildingView.UpdateViewUnselectedNode(influenceType);
  }

  /// <summary>
  /// Removes the given piece and, recursively, any piece that ends right before it, unregistering
  /// each from the brick. It then cuts the spline just after the start point of the first piece in
  /// that chain and adds a green node there. For example, a piece starting at 10 checks index 9 for
  /// a previous piece, and without one keeps 11 points with the new node at index 10.
  /// </summary>
  protected void RemoveLastSpecialtyPieceRecursively(SpecialtyPiece piece, SplinePoint[] points, SpecialtyPiecesContainer pieces) {
    int firstPointIndex = piece.StartIndex + 1;
    pieces.RemovePiece(piece);
    coasterUnderConstruction.construction.GetBrick<CoasterBrick>().RemoveSpecialInsert(piece.GetSpecialtyPieceData().identificationName);

    var previousSpecialtyPiece = CoasterTools.GetSpecialtyPieceContainingIndex(firstPointIndex - 2, pieces);
    if (previousSpecialtyPiece != null) {
      RemoveLastSpecialtyPieceRecursively(previousSpecialtyPiece, points, pieces);
    }
    else {
      Array.Resize(ref points, firstPointIndex);
      curSplineComp.SetPoints(points);
      var nodeMissing = UnityEngine.Object.Instantiate(nodePrefabObj);
      nodeMissing.name = "Node " + points.Length;
      AttachNode(nodeMissing);
      nodeMissing.transform.position = points[points.Length - 1].position;

      var node = nodeMissing.GetComponent<Node>();
      node.AddConnection(curSplineComp, points.Length - 1);
      lastNode = node;
      nodeMissing.GetComponent<Renderer>().material.color = Color.green;
    }
  }

  /// <summary>
  /// Hides the renderers of the first NonEditableNodesIndex children, so it needs at least that
  /// many nodes.
  /// </summary>
  private void HideStationNodes() {
    Node[] nodes = controlNodes.GetComponentsInChildren<Node>();

    for (int i = 0; i < NonEditableNodesIndex; i++) {
      nodes[i].GetComponent<MeshRenderer>().enabled = false;
    }
  }

  /// <summary>
  /// Defaults to local space and does nothing without a spline or points.
  /// </summary>
  protected void SetPointsToComputer(SplinePoint[] points, SplineComputer.Space space = SplineComputer.Space.Local) {
    if (curSplineComp != null && points != null) {
      curSplineComp.SetPoints(points, space);
    }
  }

  /// <summary>
  /// Closing removes the last child node, the dangling end, before Close joins the end to the
  /// start, and plays the closing effect. Reopening breaks the loop and adds a node for the new
  /// last point. Both paths refresh the length text.
  /// </summary>
  protected void CloseTrack(bool closeTrack) {
    if (curSplineComp == null) {
      return;
    }

    if (closeTrack) {
      if (!curSplineComp.isClosed) {
        var coasterComponent = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
        coasterComponent.PlayCloseTrackVFX();

        var nodeToDestroy = controlNodes.transform.GetChild(controlNodes.transform.childCount - 1).GetComponent<Node>();
        // Remove every modification made o the headnode
        nodeToDestroy.ClearConnections();
        coasterNodes.Remove(nodeToDestroy);
        UnityEngine.Object.Destroy(nodeToDestroy.gameObject);

        curSplineComp.Close();
        EventSystem.Dispatch(TutorialEvent.Tutorial, "TrackClosed");
      }
    }
    else {
      if (curSplineComp.isClosed) {
        curSplineComp.Break();
        SplinePoint[] points = curSplineComp.GetPoints();

        var nodeMissing = UnityEngine.Object.Instantiate(nodePrefabObj);
        nodeMissing.name = "Node " + (points.Length - 1);
        AttachNode(nodeMissing);
        nodeMissing.transform.position = points[points.Length - 1].position;

        var node = nodeMissing.GetComponent<Node>();
        node.AddConnection(curSplineComp, points.Length - 1);
        coasterNodes.Add(node);
      }
    }
    
    UpdateCoasterLengthUIText();
  }

  //When the Mouse/Touch is pressed down
  protected void CoasterEditorTap(Vector2 tapPosition) {
    //Controlling click on node to edit
    if (NodeHasBeenClickedForEdition(tapPosition)) {
      return;
    }

    // Appends one point on a tap at the snapped centre of the tapped cell. Taps are ignored when
    // they hit a node, when the track is closed, when the cell is off-grid or locked, when it is
    // the cell of the last point, or when it lies behind the last segment. For example, with the
    // last segment pointing +x, a tap on the -x side gives a negative dot product and is ignored.
    if (curSplineComp.isClosed) {
      return;
    }

    var lastPoint = curSplineComp.GetPoint(curSplineComp.pointCount - 1);
    this.currentTrackAdditionHeight = lastPoint.position.y;

    Vector3 position = Evrivik.RCTM.Utils.CameraUtils.ScreenToGround(tapPosition, currentTrackAdditionHeight);
    SplinePoint[] points = curSplineComp.GetPoints();

    // The position is projected onto the horizontal plane at the height of the last point.
    if (!GetCoasterGridBlock(position, out CoasterGrid blockComponent)) {
      return;
    }

    //Cant add points on a expanded entity
    if (blockComponent.worldBlock.IsLocked()) {
      return;
    }

    if (!GetCoasterGridBlock(points[curSplineComp.pointCount - 1].position, out CoasterGrid previousBlockComponent)) {
      return;
    }
    if (previousBlockComponent == blockComponent) {
      return;
    }

    position = CoasterGridBlockPosition(position);
    position.y = currentTrackAdditionHeight;

    Vector3 moveVector = position - points[curSplineComp.pointCount - 1].position;
    Vector3 pointsDirection = points[curSplineComp.pointCount - 1].position - points[curSplineComp.pointCount - 2].position;

    if (Vector3.Dot(moveVector, pointsDirection) < 0) {
      return;
    }

    SplinePoint nextPoint = new SplinePoint(position, position);

    // The new point keeps all existing points and goes at the end; the post and the node are added
    // with the same final index.
    var newPoints = new SplinePoint[points.Length + 1];
    for (int i = 0; i < newPoints.Length; i++) {
      if (i < points.Length) {
        newPoints[i] = points[i];
      }
      else {
        newPoints[i] = nextPoint;
      }
    }

    SetPointsToComputer(newPoints);

    supportsManager.AddPost(currentCoasterType, nextPoint, newPoints.Length - 1, Post.PostType.Center);

    GameObject nodeMissing = GameObject.Instantiate(nodePrefabObj);
    nodeMissing.name = "Node " + points.Length;
    AttachNode(nodeMissing);

    nodeMissing.transform.position = nextPoint.position;

    Node node = nodeMissing.GetComponent<Node>();
    node.AddConnection(curSplineComp, points.Length);
    lenghtToLastNode = curSplineComp.CalculateLength();

    lastNode = node;
    // Rail repeat follows the new length, for example 250 units gives 50 segments.
    coasterUnderConstruction.gameObject.GetComponentInChildren<ExtrudeMesh>().repeat = (int)(curSplineComp.CalculateLength() / RailPrefabLenght);
  }
  
  /// <summary>
  /// Extends the open end by dragging. Each step either merges the end back when dragging toward
  /// the previous point, moves the following node, or appends a node once enough length has
  /// accumulated. It only acts while editing is on and the track is open.
  /// </summary>
  protected void CoasterEditorDrag(Vector2 prevDragPos, Vector2 curDragPos) {
    if (!inCoasterEditionMode) {
      return;
    }

    if (curSplineComp.isClosed) {
      return;
    }

    var lastPoint = curSplineComp.GetPoint(curSplineComp.pointCount - 1);
    this.currentTrackAdditionHeight = lastPoint.position.y;

    Vector3 position = Evrivik.RCTM.Utils.CameraUtils.ScreenToGround(curDragPos, currentTrackAdditionHeight);
    SplinePoint[] points = curSplineComp.GetPoints();

    // Same grid, lock and same-cell rejections as CoasterEditorTap, followed by snapping to the
    // cell centre at the extension height.
    if (!GetCoasterGridBlock(position, out CoasterGrid blockComponent)) {
      return;
    }

    //Cant add points on a expanded entity
    if (blockComponent.worldBlock.IsLocked()) {
      return;
    }

    if (!GetCoasterGridBlock(points[curSplineComp.pointCount - 1].position, out CoasterGrid previousBlockComponent)) {
      return;
    }
    if (previousBlockComponent == blockComponent) {
      return;
    }

    position = CoasterGridBlockPosition(position);
    position.y = currentTrackAdditionHeight;

    // Angle test on screen between the drag direction and the direction from the drag start to the
    // previous track point.
    Vector2 previousTrackPointOnScreen = Camera.main.WorldToScreenPoint(points[points.Length - 2].position);
    Vector2 curDragDirection = curDragPos - prevDragPos;
    Vector2 trackToDragDirection = previousTrackPointOnScreen - prevDragPos;
    float dragThetaAngle = Vector2.Dot(curDragDirection.normalized, trackToDragDirection.normalized);

    // Shows the length warning but does not stop the drag.
    if (curSplineComp.CalculateLength() > (coasterUnderConstruction.construction.GetBrick<CoasterBrick>().MaxLength)) {
      ShowMaxLengthWarningMessage();
    }

    //First condition to remove a node
    if (points.Length > NonEditableNodesIndex + 1 && dragThetaAngle > Cos30) {
      // Merges when the drag points within 30 degrees of the previous point (dot > 0.866) and the
      // snapped position is within 10 units of it (squared distance under 100). The end point,
      // post and node are removed and the selection moves to the new end.
      Vector3 distanceFromPrevNode = position - points[points.Length - 2].position;
      if (distanceFromPrevNode.sqrMagnitude < MinDistanceToMergeNodes * MinDistanceToMergeNodes) {
        SplinePoint[] newPoints = new SplinePoint[points.Length - 1];
        for (int i = 0; i < newPoints.Length; i++) {
          if (i < points.Length) {
            newPoints[i] = points[i];
          }
        }

        supportsManager.RemovePostByIndex(newPoints.Length - 1);
        var lastNode = controlSuperNode.mainNode.GetComponent<Node>();
        int lastId = controlNodes.transform.childCount - 1;
        lastNode.ClearConnections();
        UnityEngine.Object.Destroy(lastNode.gameObject);
        coasterNodes.Remove(lastNode);

        if (controlSuperNode != null) {
          controlSuperNode.ReassignSuperNode(lastId - 1, coasterNodes);

          if (IsTheFirstNode(controlSuperNode.mainNode)) {
            CoasterBuildingView.UpdateViewFirstNodeSelected(influenceType);
          }
          else if (IsTheLastNode(controlSuperNode.mainNode)) {
            CoasterBuildingView.UpdateViewLastNodeSelected(influenceType);
          }
          else {
            CoasterBuildingView.UpdateViewNodeSelected(influenceType);
          }

          this.lastNode = controlSuperNode.mainNode.GetComponent<Node>();
        }

        SetPointsToComputer(newPoints);
        lenghtToLastNode = curSplineComp.CalculateLength() - 17.5f;
        return;
      }
    }

    Vector3 moveVector = position - points[curSplineComp.pointCount - 1].position;
    Vector3 pointsDirection = points[curSplineComp.pointCount - 1].position - points[curSplineComp.pointCount - 2].position;

    //Check if needs to move the last added node instead of just adding a new node
    if (lastNode != null) {
      // While a node already follows the drag, direction checks use the point before the moving
      // end, and the node is moved to the snapped position.
      moveVector = position - points[curSplineComp.pointCount - 2].position;
      pointsDirection = points[curSplineComp.pointCount - 2].position - points[curSplineComp.pointCount - 3].position;
      Vector3 lastPos = lastNode.transform.position;
      lastNode.transform.position = position;

      //Exit condition when tries to move the node to a position that will exceed the max spline computer lenght
      if (curSplineComp.CalculateLength() > 2000f) {
        // Moving the node is undone if the spline then measures over 2000 units, and the hard-cap
        // warning is shown.
        lastNode.transform.position = lastPos;
        ShowCoasterEditorMaxLengthWarningMessage();
        return;
      }
    }

    float lenghtToCheckPosition = curSplineComp.CalculateLength();
    // Appends when the spline has grown more than 25 units since the last append, or when no node
    // follows the drag yet. For example, with lenghtToLastNode at 100 and a current length of 126,
    // a node is appended.
    if (lenghtToCheckPosition - lenghtToLastNode > MinDistanceBetweenNodes || lastNode == null) {
      lenghtToLastNode = lenghtToCheckPosition;
      Vector3 endPosition = position;
      AddNodeForCoasterDrag(position, moveVector.normalized, pointsDirection.normalized, points);
      SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NodeDrag);

      // Moves the selection to the new end. If the last child has no connection, the
      // second-to-last child is used instead.
      if (controlSuperNode != null) {

        var lastNode = controlNodes.transform.GetChild(controlNodes.transform.childCount - 1).GetComponent<Node>();
        var superIndex = lastNode.GetConnection() == null ? controlNodes.transform.childCount - 2 : controlNodes.transform.childCount - 1;
        controlSuperNode.ReassignSuperNode(superIndex, coasterNodes);

        if (IsTheFirstNode(controlSuperNode.mainNode)) {
          CoasterBuildingView.UpdateViewFirstNodeSelected(influenceType);
        }
        else if (IsTheLastNode(controlSuperNode.mainNode)) {
          CoasterBuildingView.UpdateViewLastNodeSelected(influenceType);
        }
        else {
          CoasterBuildingView.UpdateViewNodeSelected(influenceType);
        }
      }
      EventSystem.Dispatch(TutorialEvent.Tutorial, "NodeAdded");
    }
    
    lastNode.transform.position = position;
    coasterUnderConstruction.gameObject.GetComponentInChildren<ExtrudeMesh>().repeat = (int)(lenghtToCheckPosition / RailPrefabLenght);
    // Marks the drag as over the first point when the touch ray passes within twice the node
    // hitbox (8 units) of point 0, so releasing there closes the track.
    if (!curSplineComp.isClosed) {
      var r = Camera.main.ScreenPointToRay(curDragPos);
      if (Vector3.Cross(r.direction, points[0].position - r.origin).magnitude < CoasterNodeHitboxSize * 2) {
        onTopOfFirstPoint = true;
      }
      else {
        onTopOfFirstPoint = false;
      }
    }
    else {
      onTopOfFirstPoint = false;
    }
  }

  /// <summary>
  /// Appends a plain point when the drag keeps going forward (positive dot). When it turns back, it
  /// inserts turn points between the previous points and the end so the track can curve around. If
  /// a turn point falls off-grid or on a locked block, the point before the end is removed instead
  /// through CoasterTools.RemoveNode.
  /// </summary>
  private void AddNodeForCoasterDrag(Vector3 endPosition, Vector3 toPositionVector, Vector3 fromPositionVector, SplinePoint[] initialPoints) {
    float dotDirectionVectors = Vector3.Dot(toPositionVector.normalized, fromPositionVector.normalized);
      
    SplinePoint[] points = initialPoints;
    int pointsCount = points.Length;
    //Possible direction of movement
    Vector3 defaultPos = endPosition;

    if (dotDirectionVectors > 0) {
      SplinePoint newPoint = new SplinePoint(defaultPos, defaultPos);

      var newPoints = new SplinePoint[points.Length + 1];
      int newPointsCount = newPoints.Length;
      for (int i = 0; i < newPointsCount; i++) {
        if (i < points.Length) {
          newPoints[i] = points[i];
        }
        else {
          newPoints[i] = newPoint;
        }
      }
      
      SetPointsToComputer(newPoints);

      // No post is added for points right after the station.
      if (newPointsCount - 2 > 3) {
        supportsManager.AddPost(currentCoasterType, newPoints[newPoints.Length - 2], newPoints.Length - 2, Post.PostType.Center);
      }

      var nodeMissing = GameObject.Instantiate(nodePrefabObj);
      nodeMissing.name = "Node " + points.Length;
      AttachNode(nodeMissing);

      nodeMissing.transform.position = newPoint.position;

      var node = nodeMissing.GetComponent<Node>();
      node.AddConnection(curSplineComp, points.Length);
      lastNode = node;
      coasterNodes.Add(node);
      return;
    }

    //If the input movement is going back, two nodes will be created

    //Projecting the normalized movement vector in the XZ plane. Converting this vector to 2D
    Vector3 nextPointVector = toPositionVector;
    // Both directions are flattened to the XZ plane so the turn is computed horizontally.
    Vector3 previousPointVector = fromPositionVector;

    nextPointVector.y = 0;
    previousPointVector.y = 0;

    // The cross product's sign tells which side to turn to. Parallel flat vectors give zero, which
    // is replaced by up.
    Vector3 axis = Vector3.Cross(previousPointVector, nextPointVector);
    //As some vectors are already aligned in the XZ plane there's scenarios where the Cross product yields "Vector3.zero". 
    //When that happens the direction is set to upwards to create the proper re-orientation nodes
    if (axis.sqrMagnitude == 0) {
      axis = Vector3.up;
    }

    //Checking the direction of the re-orientation for the cross product between the movement vector in X and the normal plane in Y
    //modulo of d1*d2*cos(angle)*sqr2
    float modulo = -1 * dotDirectionVectors * Sqr2;

    //for the left direction we get the measurenments of the last spline point
    Vector3 ClosestSplinePoint = points[pointsCount - 1].position - points[pointsCount - 2].position;
    // Turn size is the last segment length times -dot × √2. For example, a straight reversal (dot
    // -1) on a 25-unit segment gives about 35.4 units. The offsets below start from the midpoint
    // of that segment.
    float sizeVector = ClosestSplinePoint.magnitude * modulo;

    var lastOriginalPoint = points[points.Length - 1].position;

    //Position of the "middle" of the re-orientation
    ClosestSplinePoint = points[pointsCount - 2].position + ClosestSplinePoint * 0.5f;

    // Horizontal direction of the turn offsets, normalized.
    Vector3 newXZVector = Vector3.Cross(nextPointVector, axis);
    newXZVector.Normalize();

    // Candidate turn points at 0.5, 0.25 and 0.375 of the turn size along that direction.
    Vector3 position1 = ClosestSplinePoint + sizeVector * 0.5f * newXZVector;
    Vector3 position2 = ClosestSplinePoint + sizeVector * TWIST_SPEED * newXZVector;
    Vector3 position3 = ClosestSplinePoint + sizeVector * 0.375f * newXZVector;

    // Rotations of ±45 degrees around up, mirrored by the turn side, used for the two side points
    // of the three-point turn.
    Quaternion xzQ = axis.y > 0 ? Quaternion.AngleAxis(DistanceFromNodeToEdit, Vector3.up) : Quaternion.AngleAxis(-DistanceFromNodeToEdit, Vector3.up); 
    Quaternion xzQ2 = axis.y > 0 ? Quaternion.AngleAxis(-DistanceFromNodeToEdit, Vector3.up) : Quaternion.AngleAxis(DistanceFromNodeToEdit, Vector3.up);

    Vector3 rotationVector1 = xzQ * newXZVector;
    Vector3 rotationVector2 = xzQ2 * newXZVector;

    Vector3 position4 = ClosestSplinePoint + sizeVector * 0.5f * rotationVector2;
    Vector3 position5 = ClosestSplinePoint + sizeVector * 0.5f * rotationVector1;

    // Uses position2 when it still lies ahead of the second-to-last point along the previous
    // direction, and position3 otherwise.
    int axisType = 0;
    if (Vector3.Dot(previousPointVector, position2 - points[pointsCount - 2].position) > 0) {
      axisType = 1;
    }
    else if (Vector3.Dot(previousPointVector, position3 - points[pointsCount - 2].position) > 0) {
      axisType = 2;
    }
    else {
      //There's one more variable missing here, which is the angle of positioning of the next node.
      //This happens when the angle of node positioning is below -45 degrees
      axisType = 2;
    }

    // Set when a required turn point is off-grid or on a locked block.
    bool shouldCancelDragAdd = false;

    switch (axisType) {
    case 1: {
      if (GetCoasterGridBlock(position2, out CoasterGrid gridBlock)) {
        if (gridBlock.worldBlock.IsLocked()) {
          shouldCancelDragAdd = true;
        }
      }
      else {
        shouldCancelDragAdd = true;
      }

      if (shouldCancelDragAdd) {
        CoasterTools.RemoveNode(curSplineComp, points.Length - 2, supportsManager, specialPieceContainer, controlNodes, ref coasterNodes);
        break;
      }

      position2 = CoasterGridBlockPosition(position2);
      position2.y = endPosition.y;

      SplinePoint newPoint = new SplinePoint(position2, position2);

      // Keeps points up to index n-2, puts the turn point at n-1 and the old end at n. For
      // example, 8 points become 9, with index 7 as the turn point and 8 as the old end.
      var newPoints = new SplinePoint[pointsCount + 1];
      for (int i = 0; i < pointsCount + 1; i++) {
        if (i < pointsCount - 1) {
          newPoints[i] = points[i];
        }
        else if (i == pointsCount - 1) {
          newPoints[i] = newPoint;
        }
        else {
          newPoints[i] = points[i - 1];
        }
      }

      curSplineComp.SetPoints(newPoints);
      supportsManager.AddPost(currentCoasterType, newPoints[newPoints.Length - 2], newPoints.Length - 2, Post.PostType.Center);
      // Removing the last set node
      var nodes = controlNodes.GetComponentsInChildren<Node>();
      // The previous end node is reused at the turn point and reconnected to index n-1.
      nodes[nodes.Length - 1].gameObject.GetComponent<FlashingAnimation>().StopHighlightAnimation();
      nodes[nodes.Length - 1].ClearConnections();
      nodes[nodes.Length - 1].transform.position = newPoint.position;
      nodes[nodes.Length - 1].AddConnection(curSplineComp, newPoints.Length - 2);

      // Adding a new node at the end position
      GameObject nodeMissing = GameObject.Instantiate(nodePrefabObj);
      // A new end node at the drag position is connected to the old end's point, which is now at
      // index n, and becomes the node following the drag.
      nodeMissing.name = "Node " + points.Length;
      AttachNode(nodeMissing);

      nodeMissing.transform.position = endPosition;

      Node node = nodeMissing.GetComponent<Node>();
      node.AddConnection(curSplineComp, points.Length);
      lastNode = node;
      coasterNodes.Add(node);
      break;
    }
    case 2: {
      if (GetCoasterGridBlock(position3, out CoasterGrid gridBlock)) {
        if (gridBlock.worldBlock.IsLocked()) {
          shouldCancelDragAdd = true;
        }
      }
      else {
        shouldCancelDragAdd = true;
      }

      if (shouldCancelDragAdd) {
        CoasterTools.RemoveNode(curSplineComp, points.Length - 2, supportsManager, specialPieceContainer, controlNodes, ref coasterNodes);
        break;
      }

      position3 = CoasterGridBlockPosition(position3);
      position3.y = endPosition.y;
      
      SplinePoint newPoint = new SplinePoint(position3, position3);

      var newPoints = new SplinePoint[pointsCount + 1];
      for (int i = 0; i < pointsCount + 1; i++) {
        if (i < pointsCount - 1) {
          newPoints[i] = points[i];
        }
        else if (i == pointsCount - 1) {
          newPoints[i] = newPoint;
        }
        else {
          newPoints[i] = points[i - 1];
        }
      }

      curSplineComp.SetPoints(newPoints);

      // Unlike case 1, case 2 skips the post for points right after the station.
      if (newPoints.Length - 2 > 3) {
        supportsManager.AddPost(currentCoasterType, newPoints[newPoints.Length - 2], newPoints.Length - 2, Post.PostType.Center);
      }
        
      // removing the last set node
      var nodes = controlNodes.GetComponentsInChildren<Node>();
      nodes[nodes.Length - 1].gameObject.GetComponent<FlashingAnimation>().StopHighlightAnimation();
      nodes[nodes.Length - 1].ClearConnections();
      nodes[nodes.Length - 1].transform.position = newPoint.position;
      nodes[nodes.Length - 1].AddConnection(curSplineComp, newPoints.Length - 2);

      // Adding a new node at the end position
      GameObject nodeMissing = GameObject.Instantiate(nodePrefabObj);
      nodeMissing.name = "Node " + points.Length;
      AttachNode(nodeMissing);

      nodeMissing.transform.position = endPosition;

      Node node = nodeMissing.GetComponent<Node>();
      node.AddConnection(curSplineComp, points.Length);
      lastNode = node;
      coasterNodes.Add(node);
      break;
    }
    case 3: {
      // Three-point turn: all three candidate cells must be on the grid and unlocked, otherwise
      // the point before the end is removed.
      if (GetCoasterGridBlock(position1, out CoasterGrid gridBlock)) {
        if (gridBlock.worldBlock.IsLocked()) {
          shouldCancelDragAdd = true;
        }
      }
      else {
        shouldCancelDragAdd = true;
      }

      if (GetCoasterGridBlock(position4, out gridBlock)) {
        if (gridBlock.worldBlock.IsLocked()) {
          shouldCancelDragAdd = true;
        }
      }
      else {
        shouldCancelDragAdd = true;
      }

      if (GetCoasterGridBlock(position5, out gridBlock)) {
        if (gridBlock.worldBlock.IsLocked()) {
          shouldCancelDragAdd = true;
        }
      }
      else {
        shouldCancelDragAdd = true;
      }

      if (shouldCancelDragAdd) {
        CoasterTools.RemoveNode(curSplineComp, points.Length - 2, supportsManager, specialPieceContainer, controlNodes, ref coasterNodes);
        break;
      }
      
      position5 = CoasterGridBlockPosition(position5);
      position1 = CoasterGridBlockPosition(position1);
      position4 = CoasterGridBlockPosition(position4);

      position5.y = endPosition.y;
      position1.y = endPosition.y;
      position4.y = endPosition.y;

      SplinePoint newPoint3 = new SplinePoint(position4, position4);
      SplinePoint newPoint2 = new SplinePoint(position1, position1);
      SplinePoint newPoint1 = new SplinePoint(position5, position5);

      // Inserts three turn points before the old end, so the old end moves from index n-1 to n+2.
      var newPoints = new SplinePoint[pointsCount + 3];
      for (int i = 0; i < pointsCount + 3; i++) {
        if (i < pointsCount - 1) {
          newPoints[i] = points[i];
        }
        else if (i == pointsCount - 1) {
          newPoints[i] = newPoint3;
        }
        else if (i == pointsCount) {
          newPoints[i] = newPoint2;
        }
        else if (i == pointsCount + 1) {
          newPoints[i] = newPoint1;
        }
        else {
          newPoints[i] = points[i - 3];
        }
      }

      curSplineComp.SetPoints(newPoints);

      if (newPoints.Length - 2 > 3) {
        supportsManager.AddPost(currentCoasterType, newPoints[newPoints.Length - 2], newPoints.Length - 2, Post.PostType.Center);
        supportsManager.AddPost(currentCoasterType, newPoints[newPoints.Length - 3], newPoints.Length - 3, Post.PostType.Center);
        supportsManager.AddPost(currentCoasterType, newPoints[newPoints.Length - 4], newPoints.Length - 4, Post.PostType.Center);
      }

      // Removing the last set node
      Node[] nodes = controlNodes.GetComponentsInChildren<Node>();
      nodes[nodes.Length - 1].gameObject.GetComponent<FlashingAnimation>().StopHighlightAnimation();
      nodes[nodes.Length - 1].ClearConnections();
      nodes[nodes.Length - 1].transform.position = newPoint3.position;
      nodes[nodes.Length - 1].AddConnection(curSplineComp, newPoints.Length - 4);

      // Adding a new node at the end position
      var nodeMissing = GameObject.Instantiate(nodePrefabObj);
      nodeMissing.name = "Node " + points.Length;
      AttachNode(nodeMissing);

      nodeMissing.transform.position = newPoints[newPoints.Length - 3].position;

      Node node = nodeMissing.GetComponent<Node>();
      node.AddConnection(curSplineComp, newPoints.Length - 3);
      coasterNodes.Add(node);
      
      var nodeMissing1 = GameObject.Instantiate(nodePrefabObj);
      nodeMissing1.name = "Node " + points.Length + 1;
      AttachNode(nodeMissing1);

      nodeMissing1.transform.position = newPoints[newPoints.Length - 2].position;
      
      node = nodeMissing1.GetComponent<Node>();
      node.AddConnection(curSplineComp, newPoints.Length - 2);
      coasterNodes.Add(node);

      var nodeMissing2 = GameObject.Instantiate(nodePrefabObj);
      nodeMissing2.name = "Node " + points.Length + 2;
      AttachNode(nodeMissing2);

      nodeMissing2.transform.position = endPosition;

      node = nodeMissing2.GetComponent<Node>();
      node.AddConnection(curSplineComp, newPoints.Length - 1);
      lastNode = node;

      coasterNodes.Add(node);
      break;
    }
    }
  }
  
  /// <summary>
  /// Moves the points 1 by one until it's inside the expansion
  /// </summary>
  /// <param name="direction">Direction of the translation</param>
  /// <param name="step">Size of the translation</param>
  /// <param name="testPointIndex">Index of the point checked against the expansion</param>
  /// <param name="additionalPointsToMove">Points to move</param>
  protected void MovePointsUntilInsideExpansion(Vector3 direction, float step, int testPointIndex, ref Vector3[] additionalPointsToMove) {
    // Shifts every point by one step along the normalized direction and recurses until the tested
    // point lands on an in-grid, unlocked cell. For example, with step 3.33 along +x, each call
    // moves all points 3.33 units in x. It returns at once for a null array or an index past its
    // end.
    if (additionalPointsToMove == null || testPointIndex >= additionalPointsToMove.Length) {
      return;
    }

    direction.Normalize();
    for (int i = 0, l = additionalPointsToMove.Length; i < l; i++) {
      additionalPointsToMove[i] += direction * step;
    }

    if (GetCoasterGridBlock(additionalPointsToMove[testPointIndex], out CoasterGrid gridBlock)) {
      if (gridBlock.worldBlock.IsLocked()) {
        MovePointsUntilInsideExpansion(direction, step, testPointIndex, ref additionalPointsToMove);
      }
      else {
        return;
      }
    }
    else {
      MovePointsUntilInsideExpansion(direction, step, testPointIndex, ref additionalPointsToMove);
    }
  }
  
  /// <summary>
  /// When the drag touch (mouse button down) is released
  /// </summary>
  protected void CoasterEditorSingleTouchFinish() {
    // Ignored unless editing is on and the track is open. Releasing over the first point closes
    // the track, and clearing lastNode makes the next drag start a new node.
    if (!inCoasterEditionMode) {
      return;
    }

    if (curSplineComp.isClosed) {
      return;
    }
    if (onTopOfFirstPoint) {
      CloseTrack(true);
    }

    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoasterSnap);
    lastNode = null;
  }

  /// <summary>
  /// A tap that does not land on a node or piece unselects the current widgets.
  /// </summary>
  protected void NodeEditorTap(Vector2 tapPosition) {
    if (!NodeHasBeenClickedForEdition(tapPosition)) {
      UnselectNode();
    }
  }

  /// <summary>
  /// Acts only when widgets exist: it removes their view, destroys them, restores the suggestion
  /// text and unlocks camera translation. The super node or piece selection itself is cleared
  /// separately by DeselectSuperNode.
  /// </summary>
  protected void UnselectNode() {
    if (widgets != null) {
      ViewManager.Instance.RemoveView((int)ViewID.NODE_WIDGETS, null, false);
      UnityEngine.Object.Destroy(widgets);
      widgets = null;
      CoasterBuildingView.OpenSuggestedActionText();
      CoasterBuildingView.UpdateViewUnselectedNode(influenceType);
      Camera.main.GetComponent<ParkCamera>().LockTranslation(false);
      EventSystem.Dispatch(TutorialEvent.Tutorial, "NodeUnselected");
    }
  }

  /// <summary>
  /// At touch start with a selection and no gesture running, picks the gesture from the widget
  /// button under the touch and shows the matching info panel. It then places the camera and builds
  /// the movement plane. When no button is hit, the gesture stays None and nothing moves.
  /// </summary>
  protected void NodeEditorScreenInput(Vector2 inputPosition) {
    if (controlSuperNode == null && specialtyPieceUnderEdition == null) {
      return;
    }
    
    if (nodeEditionType == NodeEditionType.None) {
      //Check if it's trying to move a widget
      if (widgets != null) {
        // Move, twist and height buttons are checked in that order; the first one hit decides the
        // gesture.
        var inputWidgets = widgets.GetComponent<CoasterNodeWidgets>();
        if (inputWidgets.IsMoveButtonPressed(inputPosition)) {
          nodeEditionType = NodeEditionType.NodePosition;
          if (controlSuperNode != null) {
            var viewCommand = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
            viewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.SHOW_POSITION_INFO;
            var index = CoasterGridIndices(controlSuperNode.mainNode.transform.position);
            viewCommand.value1 = index.x;
            viewCommand.value2 = index.y;
            ViewManager.Instance.UpdateView((int)ViewID.COASTER_BUILDING, viewCommand);
          }
          else if (specialtyPieceUnderEdition != null) {
            var viewCommand = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
            viewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.SHOW_POSITION_INFO;
            var index = CoasterGridIndices(specialtyPieceUnderEdition.Selector.transform.position);
            viewCommand.value1 = index.x;
            viewCommand.value2 = index.y;
            ViewManager.Instance.UpdateView((int)ViewID.COASTER_BUILDING, viewCommand);
          }
        }
        else if (inputWidgets.IsTwistButtonPressed(inputPosition)) {
          nodeEditionType = NodeEditionType.NodeAngle;
          if (controlSuperNode != null) {
            var viewCommand = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
            viewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO;
            viewCommand.value1 = Mathf.RoundToInt(controlSuperNode.mainNode.GetComponent<Node>().TwistAngle);
            ViewManager.Instance.UpdateView((int)ViewID.COASTER_BUILDING, viewCommand);
          }
          else if (specialtyPieceUnderEdition != null) {
            var viewCommand = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
            viewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO;
            viewCommand.value1 = currentRotationDegrees;
            ViewManager.Instance.UpdateView((int)ViewID.COASTER_BUILDING, viewCommand);
          }
        }
        else if (inputWidgets.IsHeightButtonPressed(inputPosition)) {
          nodeEditionType = NodeEditionType.NodeHeight;
          if (controlSuperNode != null) {
            var viewCommand = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
            viewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.SHOW_HEIGHT_INFO;
            viewCommand.value1 = Mathf.RoundToInt(controlSuperNode.mainNode.transform.position.y);
            ViewManager.Instance.UpdateView((int)ViewID.COASTER_BUILDING, viewCommand);
          }
          else if (specialtyPieceUnderEdition != null) {
            var viewCommand = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
            viewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.SHOW_HEIGHT_INFO;
            viewCommand.value1 = Mathf.RoundToInt(specialtyPieceUnderEdition.Selector.transform.position.y);
            ViewManager.Instance.UpdateView((int)ViewID.COASTER_BUILDING, viewCommand);
          }
        }
      }

      // A specialty piece is edited through its Selector object; a node group through its main
      // node.
      var nodeToEdit = controlSuperNode == null ? specialtyPieceUnderEdition.Selector : controlSuperNode.mainNode;
      PlaceCameraToEditMode(nodeEditionType, nodeToEdit);

      // Position edits move on a horizontal plane through the node and remember the start
      // position. Height edits use a vertical plane facing the camera, so vertical finger motion
      // maps to a change in y.
      if (nodeEditionType == NodeEditionType.NodePosition) {
        nodeMovementsPlane = new Plane(Vector3.up, nodeToEdit.transform.position);
        lastNodeOnEditionPosition = nodeToEdit.transform.position;
      }
      else if (nodeEditionType == NodeEditionType.NodeHeight) {
        var normalIndicator = nodeToEdit.transform.position - Camera.main.transform.position;
        normalIndicator.y = 0;
        normalIndicator.Normalize();
        nodeMovementsPlane = new Plane(normalIndicator, nodeToEdit.transform.position);
      }
      
      if (widgets != null && nodeEditionType != NodeEditionType.None) {
        CoasterNodeEditorView.TurnOffNodeWidgets();
      }

      // Turning editing on here is what lets the following drag events reach NodeEditorDrag.
      if (!inCoasterEditionMode && nodeEditionType != NodeEditionType.None) {
        EventSystem.Dispatch(CoasterBuildingEvent.CoasterBuildingToggleOn);
      }
    }
  }

  /// <summary>
  /// Applies the running gesture to the selected node group, only while editing is on.
  /// </summary>
  protected void NodeEditorDrag(Vector2 prevDragPos, Vector2 curDragPos) {
    if (!inCoasterEditionMode) {
      return;
    }

    switch (nodeEditionType) {
    case NodeEditionType.NodePosition: {
      // Dragging the open end of an unclosed track extends it through CoasterEditorDrag instead of
      // moving it.
      if (!curSplineComp.isClosed) {
        if (IsTheLastNode(controlSuperNode.mainNode)) {
          CoasterEditorDrag(prevDragPos, curDragPos);
          var coasterPos = CoasterGridIndices(controlSuperNode.mainNode.transform.position);
          CoasterBuildingView.UpdateInfoUIPositionText(coasterPos.x, coasterPos.y);
          break;
        }
      }

      if (nodeMovementsPlane != null) {
        // Moves the group by the world delta between two plane hits, then updates posts, rail
        // repeat and position text. It also re-checks whether the touch is over the first point,
        // using the plain 4-unit hitbox.
        var pointsMovement = ScreenToMovementPlane(curDragPos) - ScreenToMovementPlane(prevDragPos);
        controlSuperNode.Move(pointsMovement, defaultTrackHeight, maxTrackHeight, ref coasterNodes, this.OnNodeAdded, maxBankingAngle);
        controlSuperNode.UpdatePostsPosition();
        coasterUnderConstruction.gameObject.GetComponentInChildren<ExtrudeMesh>().repeat = (int)(curSplineComp.CalculateLength() / RailPrefabLenght);
        var coasterIndex = CoasterGridIndices(controlSuperNode.mainNode.transform.position);
        CoasterBuildingView.UpdateInfoUIPositionText(coasterIndex.x, coasterIndex.y);

        if (!curSplineComp.isClosed) {
          var points = curSplineComp.GetPoints();
          var r = Camera.main.ScreenPointToRay(curDragPos);
          if (Vector3.Cross(r.direction, points[0].position - r.origin).magnitude < CoasterNodeHitboxSize) {
            onTopOfFirstPoint = true;
          }
          else {
            onTopOfFirstPoint = false;
          }
        }
        else {
          onTopOfFirstPoint = false;
        }
      }
      break;
    }

    case NodeEditionType.NodeHeight: {
      if (nodeMovementsPlane != null) {
        var distance = Camera.main.transform.position - controlSuperNode.mainNode.transform.position;
        float distanceFromNode = distance.magnitude;

        Vector3 heightMovementVector = ScreenToMovementPlane(curDragPos) - ScreenToMovementPlane(prevDragPos);
        float initialHeight = controlSuperNode.mainNode.transform.position.y;
        // ChangeTrackHeight returns 1 at the upper limit, -1 at the lower limit and 0 otherwise.
        // The camera, rail and view update only when the height actually changed.
        int maxReached = ChangeTrackHeight(heightMovementVector.y);
        float currentHeight = controlSuperNode.mainNode.transform.position.y;

        if (initialHeight != controlSuperNode.mainNode.transform.position.y) {
          controlSuperNode.UpdatePostsHeight();

          Camera.main.GetComponent<ParkCamera>().SetCameraPositionToNode(controlSuperNode.mainNode, currentDistanceFromNode);
          coasterUnderConstruction.gameObject.GetComponentInChildren<ExtrudeMesh>().repeat = (int)(curSplineComp.CalculateLength() / RailPrefabLenght);

          if (ViewManager.Instance.IsActiveView((int)ViewID.COASTER_BUILDING)) {
            var viewCommand = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
            viewCommand.maxReached = maxReached;
            viewCommand.value1 = Mathf.RoundToInt(currentHeight);
            viewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.UPDATE_INFO;
            ViewManager.Instance.UpdateView((int)ViewID.COASTER_BUILDING, viewCommand);
          }
        }

        if (maxReached == 1) {
          ShowMaxHeightWarningMessage();
        }
        else if (maxReached == -1) {
          ShowMinHeightWarningMessage();
        }
      }
      break;
    }

    case NodeEditionType.NodeAngle:
      //Index if the node being modified
      if (CoasterTools.GetPointIndexFromNode(controlSuperNode.mainNode.GetComponent<Node>(), out int nodeIndex)) {
        // Horizontal drag drives banking at 0.25 degrees per pixel. Post types are refreshed for
        // the new bank, and a message is shown at the bank limit.
        Vector2 direction = curDragPos - prevDragPos;
        int maxReached = BankTrack(direction.x);
        if (ViewManager.Instance.IsActiveView((int)ViewID.COASTER_BUILDING)) {
          var viewCommand = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
          viewCommand.maxReached = maxReached;
          viewCommand.value1 = Mathf.RoundToInt(controlSuperNode.mainNode.GetComponent<Node>().TwistAngle);
          viewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.UPDATE_INFO;
          ViewManager.Instance.UpdateView((int)ViewID.COASTER_BUILDING, viewCommand);
        }
        controlSuperNode.UpdatePostsType();

        if (maxReached != 0 && !ViewManager.Instance.IsActiveView((int)ViewID.MESSAGE_FEEDBACK)) {
          ViewManager.Instance.AddView((int)ViewID.MESSAGE_FEEDBACK, Localization.Instance.GetLocalizedString("coaster_edtior_view__max_angle_reached"));
        }
      }
      break;
    }
  }

  /// <summary>
  /// Replaces the last entry of coasterNodes with a node created by a super node, a specialty piece
  /// or CoasterTools.
  /// </summary>
  private void OnNodeAdded(Node newNode) {
    this.coasterNodes[coasterNodes.Count - 1] = newNode;
  }

  /// <summary>
  /// Ends the node gesture. An angle gesture re-centres the camera along the saved direction. A
  /// position gesture snaps nodes to the grid, revalidates posts and re-centres the camera. Then
  /// normals are readjusted, sounds are played and the widgets are restored.
  /// </summary>
  protected void NodeEditorSingleTouchFinish() {
    switch (nodeEditionType) {
    case NodeEditionType.NodeAngle: {
      ReCenterCameraPositionToNodeEditionModeFromAngle(controlSuperNode.mainNode);
      EventSystem.Dispatch(TutorialEvent.Tutorial, "ChangeNodeAngle", 1);
      break;
    }

    case NodeEditionType.NodePosition: {
      controlSuperNode.snapNodes();
      controlSuperNode.UpdatePostsPosition();
      controlSuperNode.ValidatePostsPositions();
      ReCenterCameraPositionToNodeEditionMode(controlSuperNode.mainNode);
      EventSystem.Dispatch(TutorialEvent.Tutorial, "ChangeNodePosition", 1);
      break;
    }

    case NodeEditionType.NodeHeight: {
      EventSystem.Dispatch(TutorialEvent.Tutorial, "ChangeNodeHeight", 1);
      break;
    }
    }

    // Re-evaluates the removal button after every touch on a node.
    EnableNodeRemoving(VerifyIfCanRemoveNode(coasterNodes.Count));

    this.AdjustSplinePointNormals();

    //Exit source from the touch
    if (nodeEditionType != NodeEditionType.None) {
      // The snap sound marks the end of a gesture; a touch without a gesture plays the select
      // sound.
      CoasterBuildingView.CloseInfoView();
      SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoasterSnap);
    }
    else {
      SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NodeSelect);
    }

    if (widgets != null) {
      CoasterNodeEditorView.TurnOnNodeWidgets();
    }

    // Releasing the open end node over the first point closes the track and clears every
    // selection.
    if (nodeEditionType == NodeEditionType.NodePosition && onTopOfFirstPoint) {
      var nodes = controlNodes.GetComponentsInChildren<Node>();
      if (controlSuperNode.mainNode.GetComponent<Node>() == nodes[nodes.Length - 1]) {
        CloseTrack(true);
        UnselectNode();
        ReturnCameraToGamePosition();

        if (specialtyPieceUnderEdition != null) {
          specialtyPieceUnderEdition.Selector.GetComponent<FlashingAnimation>().StopHighlightAnimation();
          specialtyPieceUnderEdition.ShowControlNodes(false);
        }

        StopSuperNodeHighlighting();
        controlSuperNode = null;
        specialtyPieceUnderEdition = null;
      }
    }

    // Clearing these ends the gesture; the next touch start picks a new one.
    nodeMovementsPlane = null;
    nodeEditionType = NodeEditionType.None;
  }

  /// <summary>
  /// For every point after the station that is not inside a specialty piece, it turns the normal
  /// until it is perpendicular to the track tangent. Where the normal and tangent both have a
  /// horizontal part, it also clamps banking to maxBankingAngle, then writes the whole array back.
  /// </summary>
  private void AdjustSplinePointNormals() {
    var splinePoints = curSplineComp.GetPoints();
    int splinePointsCount = splinePoints.Length;
    if (splinePointsCount > 0) {
      //All points, except the station points
      for (int i = NonEditableNodesIndex; i < splinePointsCount; i++) {
        // At a peak or valley, meaning a point higher or lower than both neighbours, the tangent
        // is flattened so the normal is squared against a level direction.
        if (specialPieceContainer == null || CoasterTools.GetSpecialtyPieceContainingIndex(i, specialPieceContainer) == null) {
          Vector3 danglingPointVector = CoasterTools.ComputeTangentVectorInPosition(curSplineComp, splinePoints[i].position);
          if (i < splinePointsCount - 1) {
            if ((splinePoints[i].position.y > splinePoints[i - 1].position.y && splinePoints[i].position.y > splinePoints[i + 1].position.y)
             || splinePoints[i].position.y < splinePoints[i - 1].position.y && splinePoints[i].position.y < splinePoints[i + 1].position.y) {
              danglingPointVector.y = 0;
            }
          }

          danglingPointVector = danglingPointVector.normalized;
          // Rotates the normal by the shortfall from 90 degrees. For example, a normal 80 degrees
          // from the tangent is rotated by -10 around normal × tangent, which brings it to 90.
          float angleToReset = 90 - Mathf.Abs(Vector3.Angle(danglingPointVector, splinePoints[i].normal));
          Vector3 axisToReset = Vector3.Cross(splinePoints[i].normal, danglingPointVector);
          Quaternion resetRotation = Quaternion.AngleAxis(-angleToReset, axisToReset);
          splinePoints[i].normal = resetRotation * splinePoints[i].normal;

          Vector3 resetPlane = danglingPointVector;
          resetPlane.y = 0;
          Vector3 newPlane = splinePoints[i].normal;
          newPlane.y = 0;
          // True when the horizontal parts of both tangent and normal still have a rounded length
          // above zero.
          bool isFree = !Mathf.Approximately(Mathf.Round(Vector3.Distance(resetPlane, Vector3.zero)), 0) && !Mathf.Approximately(Mathf.Round(Vector3.Distance(newPlane, Vector3.zero)), 0);

          if (Mathf.CeilToInt(Vector3.Angle(newPlane, resetPlane)) % 180 != 0 && newPlane != Vector3.zero) {
            if (isFree) {
              angleToReset = CoasterTools.ComputeAngleOfPoint(splinePoints[i].normal, danglingPointVector);
              float angleSign = Mathf.Sign(angleToReset);
              angleToReset = Mathf.Abs(angleToReset);
              // Banking beyond the limit is rotated back around the tangent by the excess. For
              // example, 150 degrees with a limit of 120 rotates by -30 times the bank's sign.
              if (angleToReset > maxBankingAngle) {
                resetRotation = Quaternion.AngleAxis(angleSign * (maxBankingAngle - angleToReset), danglingPointVector);
                splinePoints[i].normal = resetRotation * splinePoints[i].normal;
              }
            }
          }
        }
      }
    }
    curSplineComp.SetPoints(splinePoints);
  }

  /// <summary>
  /// Needs nodeMovementsPlane to be set, since reading Value on an empty nullable throws. The
  /// raycast result is ignored and the point at the returned distance is used.
  /// </summary>
  protected Vector3 ScreenToMovementPlane(Vector2 screenPosition) {
    var inputRay = Camera.main.ScreenPointToRay(screenPosition);
    nodeMovementsPlane.Value.Raycast(inputRay, out float enter);
    return inputRay.GetPoint(enter);
  }

  /// <summary>
  /// Perpendicular distance from a point to the ray's line; Unity rays carry a normalized
  /// direction. For example, a ray from the origin along +z and the point (3, 0, 10) give 3.
  /// </summary>
  public static float DistanceToLine(Ray ray, Vector3 point) {
    return Vector3.Cross(ray.direction, point - ray.origin).magnitude;
  }

  /// <summary>
  /// Returns the first child node, in child order, whose centre lies within the hitbox of the ray.
  /// </summary>
  protected Node IsOverNode(Vector2 position) {
    if (Camera.main == null) {
      return null;
    }

    Ray r = Camera.main.ScreenPointToRay(position);

    Node[] nodes = this.controlNodes.gameObject.transform.GetComponentsInChildren<Node>();
    for (int i = 0; i < nodes.Length; i++) {
      if (Vector3.Cross(r.direction, nodes[i].transform.position - r.origin).magnitude < CoasterNodeHitboxSize) {
        return nodes[i];
      }
    }

    return null;
  }

  /// <summary>
  /// Returns the first specialty piece whose selector lies within the hitbox of the ray.
  /// </summary>
  protected SpecialtyPiece IsOverSpecialtyPieceNode(Vector2 position) {
    if (Camera.main == null) {
      return null;
    }

    Ray r = Camera.main.ScreenPointToRay(position);

    for (int i = 0; i < specialPieceContainer.Pieces.Count; i++) {
      if (Vector3.Cross(r.direction, specialPieceContainer.Pieces[i].Selector.transform.position - r.origin).magnitude < CoasterNodeHitboxSize) {
        return specialPieceContainer.Pieces[i];
      }
    }

    return null;
  }

  /// <summary>
  /// Scans coasterNodes from the end, so later nodes win when hitboxes overlap; returns -1 without
  /// a camera or a hit.
  /// </summary>
  protected int IsOverNodeIndex(Vector2 position) {
    if (Camera.main == null) {
      return -1;
    }

    Ray r = Camera.main.ScreenPointToRay(position);
    
    for (int i = coasterNodes.Count - 1; i >= 0; i--) {
      if (Vector3.Cross(r.direction, coasterNodes[i].transform.position - r.origin).magnitude < CoasterNodeHitboxSize) {
        return i;
      }
    }

    return -1;
  }

  /// <summary>
  /// Station nodes (index below NonEditableNodesIndex) cannot be picked. A hit node or piece locks
  /// camera translation; a miss clears the node and piece selection and unlocks it.
  /// </summary>
  protected bool NodeHasBeenClickedForEdition(Vector2 tapPosition) {
    int clickedIndex = this.IsOverNodeIndex(tapPosition);
    if (clickedIndex >= NonEditableNodesIndex) {
      Camera.main.GetComponent<ParkCamera>().LockTranslation(true);
      return SelectNode(clickedIndex);
    }

    if (SelectSpecialtyPiece(this.IsOverSpecialtyPieceNode(tapPosition))) {
      Camera.main.GetComponent<ParkCamera>().LockTranslation(true);
      return true;
    }

    DeselectSuperNode();
    Camera.main.GetComponent<ParkCamera>().LockTranslation(false);
    return false;
  }

  protected bool SelectNode(int ind) {
    // Select the node here
    if (ind >= 0) {
      // The node's connected point index is checked as well, so a node bound inside the station is
      // refused even if its list index passes.
      Node clicked = this.coasterNodes[ind];
      int index;
      if (CoasterTools.GetPointIndexFromNode(clicked, out index) && index >= NonEditableNodesIndex) {
        if (controlSuperNode != null) {
          this.StopSuperNodeHighlighting();
        }

        this.InitializeNodeEditionCameraMode(clicked.gameObject);
        // Builds a new node group around the list index with the current influence mode, and drops
        // any specialty piece selection.
        controlSuperNode = new CoasterSuperNode(ind, this.coasterNodes, supportsManager, curSplineComp, controlNodes, specialPieceContainer, influenceType, this.coasterUnderConstruction);
        if (this.specialtyPieceUnderEdition != null) {
          this.specialtyPieceUnderEdition.Selector.GetComponent<FlashingAnimation>().StopHighlightAnimation();
          this.specialtyPieceUnderEdition.ShowControlNodes(false);
        }

        this.specialtyPieceUnderEdition = null;
        this.OpenAndAttachNodeWidget(controlSuperNode);

        if (IsTheFirstNode(controlSuperNode.mainNode)) {
          CoasterBuildingView.UpdateViewFirstNodeSelected(influenceType);
        }
        else if (IsTheLastNode(controlSuperNode.mainNode)) {
          // Selecting the open end makes it the drag-following node and resets the append
          // threshold to the length up to the second-to-last point.
          if (!curSplineComp.isClosed) {
            lastNode = controlSuperNode.mainNode.GetComponent<Node>();
            lenghtToLastNode = curSplineComp.CalculateLength(0, curSplineComp.Project(curSplineComp.GetPoint(curSplineComp.pointCount - 2).position), 1);
          }
          CoasterBuildingView.UpdateViewLastNodeSelected(influenceType);
        }
        else {
          CoasterBuildingView.UpdateViewNodeSelected(influenceType);
        }        

        // The twist angle is re-read from the spline so the widget starts from the actual bank.
        Vector3 danglingPointVector = CoasterTools.ComputeTangentVectorInPosition(curSplineComp, this.curSplineComp.GetPoint(index).position);
        controlSuperNode.mainNode.GetComponent<Node>().InitializeTwistAngle(CoasterTools.ComputeAngleOfPoint(this.curSplineComp.GetPoint(index).normal, danglingPointVector));

        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Selects a piece, clearing a super node or another piece first. The camera is only initialised
  /// and the rotation counter reset when nothing was selected before. A null piece switches any
  /// existing widgets back to node mode and returns false.
  /// </summary>
  private bool SelectSpecialtyPiece(SpecialtyPiece piece) {
    if (piece != null) {
      if (specialtyPieceUnderEdition == null && controlSuperNode == null) {
        this.InitializeNodeEditionCameraMode(piece.Selector);
        this.currentRotationDegrees = 0;
      }
      else if (specialtyPieceUnderEdition != null && controlSuperNode == null) {
        specialtyPieceUnderEdition.Selector.GetComponent<FlashingAnimation>().StopHighlightAnimation();
      }
      else if (specialtyPieceUnderEdition == null && controlSuperNode != null) {
        this.StopSuperNodeHighlighting();
        controlSuperNode = null;
      }

      this.specialtyPieceUnderEdition = piece;
      this.specialtyPieceUnderEdition.Selector.GetComponent<FlashingAnimation>().StartHighlightAnimation();

      this.currentDistanceFromNode = InitialDistanceFromCameraForNodeEdition;
      this.SetNodeEditionCameraPosition(piece.Selector);

      this.OpenAndAttachNodeWidget(piece.Selector);
      this.specialtyPieceUnderEdition.ShowControlNodes(true);

      // Widgets exist here because OpenAndAttachNodeWidget creates them when missing.
      widgets.GetComponent<CoasterNodeWidgets>().SetMode(global::CoasterNodeWidgets.Mode.InsertEditing);

      CoasterBuildingView.UpdateViewSpecialNodeSelected(influenceType, specialtyPieceUnderEdition.GetSpecialtyPieceData().identificationName);
      return true;
    }
    else {
      if (this.widgets != null) {
        this.widgets.GetComponent<CoasterNodeWidgets>().SetMode(global::CoasterNodeWidgets.Mode.NodeEditing);
      }
    }

    return false;
  }
  
  /// <summary>
  /// Passes the last child index to SelectNode, which reads coasterNodes at that index.
  /// </summary>
  private void SelectLastSuperNode() {
    Node[] nodes = controlNodes.gameObject.transform.GetComponentsInChildren<Node>();
    SelectNode(nodes.Length - 1);
  }

  /// <summary>
  /// Returns the camera, stops highlighting and clears both the node group and the piece selection.
  /// </summary>
  private void DeselectSuperNode() {
    ReturnCameraToGamePosition();
    if (specialtyPieceUnderEdition != null) {
      specialtyPieceUnderEdition.Selector.GetComponent<FlashingAnimation>().StopHighlightAnimation();
      specialtyPieceUnderEdition.ShowControlNodes(false);
    }

    StopSuperNodeHighlighting();
    controlSuperNode = null;
    specialtyPieceUnderEdition = null;
  }

  /// <summary>
  /// Method that attaches the widgets to a position;
  /// </summary>
  protected void OpenAndAttachNodeWidget(GameObject obj) {
    // Creates the widget object once and reuses it afterwards, points it at the given object, and
    // adds the widgets view only when it is not already active.
    CoasterBuildingView.CloseSuggestedActionText();

    if (widgets == null) {
      widgets = UnityEngine.Object.Instantiate(CoasterNodeWidgetsObj);
      widgets.name = "nodeWidgets";
    }
    else if (widgets != null) {
      CoasterNodeEditorView.TurnOnNodeWidgets();
    }

    widgets.GetComponent<CoasterNodeWidgets>().SetNodeToFollow(obj);

    var viewCommand = new CoasterNodeEditorView.CoasterNodeEditorData();
    viewCommand.updateType = CoasterNodeEditorView.CoasterNodeEditorUpdateType.AttachNodeWidgets;
    viewCommand.widgets = widgets;
    if (!ViewManager.Instance.IsActiveView((int)ViewID.NODE_WIDGETS)) {
      ViewManager.Instance.AddView((int)ViewID.NODE_WIDGETS, viewCommand);
    }
  }

  /// <summary>
  /// Same as the GameObject overload, but the super node attaches the widgets itself, and a
  /// tutorial step fires depending on whether an end node is selected.
  /// </summary>
  protected void OpenAndAttachNodeWidget(CoasterSuperNode superNode) {
    CoasterBuildingView.CloseSuggestedActionText();

    if (widgets == null) {
      widgets = UnityEngine.Object.Instantiate(CoasterNodeWidgetsObj);
      widgets.name = "nodeWidgets";
    }
    else if (widgets != null) {
      CoasterNodeEditorView.TurnOnNodeWidgets();
    }

    superNode.AttachWidgets(widgets.GetComponent<CoasterNodeWidgets>());

    var viewCommand = new CoasterNodeEditorView.CoasterNodeEditorData();
    viewCommand.updateType = CoasterNodeEditorView.CoasterNodeEditorUpdateType.AttachNodeWidgets;
    viewCommand.widgets = widgets;
    if (!ViewManager.Instance.IsActiveView((int)ViewID.NODE_WIDGETS)) {
      ViewManager.Instance.AddView((int)ViewID.NODE_WIDGETS, viewCommand);
    }

    if (!IsTheFirstNode(superNode.mainNode) && !IsTheLastNode(superNode.mainNode)) {
      EventSystem.Dispatch(TutorialEvent.Tutorial, "NodeSelected");
    }
    else {
      EventSystem.Dispatch(TutorialEvent.Tutorial, "LastNodeSelected");
    }
  }

  /// <summary>
  /// Transform.Rotate adds to the current rotation, so each call turns the spline and rail by the
  /// entity's rotation angle again. Entities that are not BYO, or have no spline or rail, are
  /// skipped.
  /// </summary>
  public void UpdateSplineComputerRotation(ParkEntity entity) {
    if (entity.parkEntityData.cardType != CardTypeEnum.BYO) {
      return;
    }

    GameObject entityObject = entity.gameObject;

    SplineComputer splineComp = entityObject.GetComponentInChildren<SplineComputer>();
    ExtrudeMesh extrudeMesh = entityObject.GetComponentInChildren<ExtrudeMesh>();

    if (splineComp != null && extrudeMesh != null) {
      splineComp.transform.Rotate(Vector3.up, ParkConstants.ConvertRotationAngleMultiplierToAngle(entity.GetRotation()));
      extrudeMesh.transform.Rotate(Vector3.up, ParkConstants.ConvertRotationAngleMultiplierToAngle(entity.GetRotation()));
    }
  }

  /// <summary>
  /// Adds a centre post for each point from the station end to the second-to-last point, skipping
  /// specialty piece points. It waits for each post to load before setting its type from the bank
  /// angle. Coaster type None places nothing and leaves isLoadingSupports unset.
  /// </summary>
  protected IEnumerator PlaceSupports(SplineComputer cmp, CoasterSupportsManager supportManager, SpecialtyPiecesContainer pieces) {
    if (supportManager.CoasterType == CoasterTypeEnum.None) {
      yield break;
    }

    SplinePoint[] points = cmp.GetPoints();
    this.isLoadingSupports = true;
    for (int i = NonEditableNodesIndex; i < points.Length-1; i++) {
      bool skip = (CoasterTools.GetSpecialtyPieceContainingIndex(i, pieces) != null);

      if (!skip) {
        Vector3 forward = CoasterTools.ComputeTangentVectorInPosition(cmp, points[i].position);

        Post newPost = supportManager.AddPost(currentCoasterType, points[i], i, Post.PostType.Center);
        if (newPost != null) {
          while (newPost.isLoading) yield return null;

          float angle = CoasterTools.ComputeAngleOfPoint(points[i].normal, forward);
          newPost.UpdateTypeOfPost(angle, forward);
        }
      }
    }
    this.isLoadingSupports = false;
  }

  /// <summary>
  /// The combiner object is later found and destroyed through visualComponentsParent by the methods
  /// that re-enter editing.
  /// </summary>
  protected void MeshCombineTracks(GameObject visualComponentsObject) {
    var objectCombiner = new GameObject("MeshCombinedRail");
    objectCombiner.AddComponent<TrackMeshCombiner>().MeshCombineTracks(visualComponentsObject);
  }

  /// <summary>
  /// Destroys the first extruded rail and the first supports manager under the given object; Unity
  /// performs the destruction at the end of the frame.
  /// </summary>
  public void RemoveTemporaryEditorObjects(GameObject visualComponentsObject) {
    ExtrudeMesh extrudeMesh = visualComponentsObject.GetComponentInChildren<ExtrudeMesh>();
    CoasterSupportsManager supportsManager = visualComponentsObject.GetComponentInChildren<CoasterSupportsManager>();
    UnityEngine.Object.Destroy(extrudeMesh.gameObject);
    UnityEngine.Object.Destroy(supportsManager.gameObject);
  }

  /// <summary>
  /// Refused when the open end node is selected. Otherwise the insert is registered on the brick
  /// and a piece is created from the container, which replaces the selected node's point. The new
  /// piece is then selected, and a node is inserted between it and any piece directly before or
  /// after it.
  /// </summary>
  protected void AddSpecialInsert(CoasterSpecialInsertData specialInsert) {
    if (IsTheLastNode(controlSuperNode.mainNode)) {
      return;
    }

    this.selectedSpecialInsert = specialInsert;

    var coasterComponent = this.coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
    if (coasterComponent != null) {
      coasterComponent.AddSpecialInsert(this.selectedSpecialInsert);
    }

    int nodeIndex = -1;
    if (controlSuperNode != null && this.curSplineComp != null && this.coasterUnderConstruction != null && CoasterTools.GetPointIndexFromNode(controlSuperNode.mainNode.GetComponent<Node>(), out nodeIndex) && this.specialPieceContainer != null) {
      SpecialtyPiece newPiece = specialPieceContainer.AddPiece(specialInsert);
      if (newPiece != null) {
        InsertNodes(ref newPiece, specialInsert.invertedSpline);
        this.SelectSpecialtyPiece(newPiece);

        //Checks if the new inserted piece is colliding with another special piece
        var nextPiece = CoasterTools.GetSpecialtyPieceContainingIndex(newPiece.EndIndex + 1, specialPieceContainer);
        if (nextPiece != null) {
          this.InsertNewNode(newPiece.EndIndex, nextPiece.StartIndex, newPiece.EndIndex + 1, this.specialPieceContainer);
        }

        // The same applies to a piece ending right before the new piece's start.
        var previousPiece = CoasterTools.GetSpecialtyPieceContainingIndex(newPiece.StartIndex - 1, specialPieceContainer);
        if (previousPiece != null) {
          this.InsertNewNode(previousPiece.EndIndex, newPiece.StartIndex, previousPiece.EndIndex + 1, this.specialPieceContainer);
        }
      }
      else {
        Debug.LogError("No special insert file on " + specialInsert.identificationName);
      }
    }

    this.UpdateCoasterLengthUIText();

    // Finishes the drag-insert tutorial step when that step is active.
    if (TutorialManager.Instance.IsInStep && 
      TutorialManager.Instance.currentTuto.triggerId == "DragSpecialInsert") {
      TutorialManager.Instance.FinishStep(false);
    }

    specialInsert.DispatchMissionEvent(MissionActionEnum.Place, 1);
  }

  /// <summary>
  /// Logs an error when no piece is selected; otherwise mirrors the selected piece on the spline.
  /// </summary>
  private void MirrorSpecialPiece() {
    if (this.specialtyPieceUnderEdition == null) {
      DebugTools.LogError("Trying to mirror a special piece without having a piece under edition.");
    }
    else {
      this.specialtyPieceUnderEdition.MirrorPiece(this.curSplineComp);
    }
  }

  /// <summary>
  /// Inserts a new node in the list of points;
  /// </summary>
  private void InsertNewNode(int indexA, int indexB, int newIndex, SpecialtyPiecesContainer piecesContainer) {
    // Builds a point halfway between points A and B. Its normal comes from evaluating the spline
    // at the average of their projected percents; for example 0.40 and 0.44 give 0.42. The normal
    // is then tilted by the rotation from the flattened direction to the real one, so it follows
    // the slope. CoasterTools inserts it at newIndex along with a node and a post.
    var points = this.curSplineComp.GetPoints();
    double pointsProjection1 = this.curSplineComp.Project(points[indexA].position);
    double pointsProjection2 = this.curSplineComp.Project(points[indexB].position);
    double value = (pointsProjection1) * 0.5 + 0.5 * (pointsProjection2);
    var result = this.curSplineComp.Evaluate(value);
    var newPoint = new SplinePoint() {
      position = (points[indexA].position + points[indexB].position) * 0.5f,
      normal = result.normal,
      size = 1f
    };
    Vector3 forwardVector = result.direction;
    forwardVector.y = 0;
    newPoint.normal = Quaternion.FromToRotation(forwardVector, result.direction) * newPoint.normal;

    CoasterTools.InsertNode(this.curSplineComp, newIndex, newPoint, this.supportsManager, piecesContainer, this.controlNodes, ref this.coasterNodes, OnNodeAdded);
  }

  /// <summary>
  /// Updates the brick and sets coasterTrain to the card's identification name, or to an empty
  /// string when the card is neither train type.
  /// </summary>
  private void ChangeTrainModifier(BaseCardData trainData) {
    CoasterBrick coasterComponent = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
    if (coasterComponent != null) {
      coasterComponent.ChangeTrainModifier(trainData);
      coasterTrain = GetTrainPrefabPath(trainData);
    }
  }

  private string GetTrainPrefabPath(BaseCardData trainData) {
    if (trainData is CoasterTrainModifierData) {
      return ((CoasterTrainModifierData)trainData).identificationName;
    }

    if (trainData is CoasterTrainData) {
      return ((CoasterTrainData)trainData).identificationName;
    }

    return string.Empty;
  }

  /// <summary>
  /// Forwards the station modifier to the brick when the coaster has one.
  /// </summary>
  private void ChangeStationModifier(object stationData) {
    CoasterBrick coasterComponent = coasterUnderConstruction.construction.GetBrick<CoasterBrick>();
    if (coasterComponent != null) {
      coasterComponent.ChangeStationModifier(stationData);
    }
  }

  /// <summary>
  /// Removes the selected node's point, node and post through CoasterTools. It then clears the
  /// selection and widgets, refreshes the view, and recomputes normals around the gap.
  /// </summary>
  protected void RemoveSelectedNode() {
    int nodeIndex = -1;
    if (controlSuperNode != null && this.curSplineComp != null && this.coasterUnderConstruction != null && CoasterTools.GetPointIndexFromNode(controlSuperNode.mainNode.GetComponent<Node>(), out nodeIndex)) {
      CoasterTools.RemoveNode(this.curSplineComp, nodeIndex, this.supportsManager, this.specialPieceContainer, this.controlNodes, ref this.coasterNodes);
      ReturnCameraToGamePosition();
      StopSuperNodeHighlighting();
      controlSuperNode = null;
      ViewManager.Instance.RemoveView((int)ViewID.NODE_WIDGETS, null, false);
      UnityEngine.Object.Destroy(widgets);
      widgets = null;
      UpdateCoasterLengthUIText();
      CoasterBuildingView.OpenSuggestedActionText();
      CoasterBuildingView.UpdateViewUnselectedNode(influenceType);
      AdjustSplinePointNormals();
    }
  }

  /// <summary>
  /// Insert a piece of rail in a spline computer
  /// </summary>
  /// <param name="piece">Instance of the special insert to insert in the computer</param>
  protected void InsertNodes(ref SpecialtyPiece piece, bool inverted) {
    // Replaces the selected node's point with the piece's points, oriented along the flattened
    // tangent (reversed when inverted). For example, 20 points with the node at 9 and a 6-point
    // piece become 25 points, indices 9 to 14 belong to the piece, and old point 10 becomes 15. A
    // null result from the piece aborts the insert.
    int nodeIndex = -1;
    if (controlSuperNode != null && this.curSplineComp != null && this.coasterUnderConstruction != null && CoasterTools.GetPointIndexFromNode(controlSuperNode.mainNode.GetComponent<Node>(), out nodeIndex)) {
      Vector3 tangent = CoasterTools.ComputeTangentVectorInNode(this.curSplineComp, controlSuperNode.mainNode.GetComponent<Node>());
      tangent.y = 0;
      if (inverted) {
        tangent = Quaternion.AngleAxis(180, Vector3.up) * tangent;
      }
      SplinePoint[] newPoints = piece.GetSplinePointsOffsettedToPositionAndOrientation(controlSuperNode.mainNode.transform.position, tangent, inverted, this.defaultTrackHeight, maxTrackHeight);

      if (newPoints == null) return;
      
      piece.StartIndex = nodeIndex;
      var actualPoints = this.curSplineComp.GetPoints();
      SplinePoint[] points = new SplinePoint[actualPoints.Length - 1 + newPoints.Length];
      for (int i = 0, j = 0; i < actualPoints.Length; i++) {
        if (i != nodeIndex) {
          points[j] = actualPoints[i];
          j++;
        }
        else {
          for (int k = 0; k < newPoints.Length; k++) {
            points[j] = newPoints[k];
            j++;
          }
        }
      }

      this.curSplineComp.SetPoints(points);
      // Piece indices after the insertion point shift by the piece length minus one, because the
      // replaced point is gone.
      specialPieceContainer.DisconnectControlNodes();
      specialPieceContainer.UpdateIndexes(nodeIndex, newPoints.Length - 1);
      Node[] newNodes = new Node[coasterNodes.Count - 1];

      // One control node fewer is needed because the selected point was absorbed into the piece,
      // so the last node is destroyed.
      var extraNode = this.coasterNodes[this.coasterNodes.Count - 1];
      extraNode.ClearConnections();
      this.coasterNodes.Remove(extraNode);
      UnityEngine.Object.Destroy(extraNode.gameObject);

      // Each node at or after the insertion index reconnects to its old index plus the piece
      // length, stepping past any piece found there. For example, the node at 9 goes to 15 and the
      // node at 10 goes to 16, so every node moves one point further along.
      for (int i = coasterNodes.Count - 1; i >= 0; i--) { // First Loop that parse the nodes to add a single node to the selected index
        int nodeConnectedPtIndex = this.coasterNodes[i].GetConnection().pointIndex;
        //Relocates the nodes that are connected to a pint after the node created
        if (nodeConnectedPtIndex >= nodeIndex) {
          int correctedId = nodeConnectedPtIndex + newPoints.Length;
          var nextPiece = CoasterTools.GetSpecialtyPieceContainingIndex(correctedId, specialPieceContainer);
          while (nextPiece != null) {
            correctedId += nextPiece.EndIndex - nextPiece.StartIndex + 1;
            nextPiece = CoasterTools.GetSpecialtyPieceContainingIndex(correctedId, specialPieceContainer);
          }
          this.coasterNodes[i].ClearConnections();
          this.coasterNodes[i].transform.position = points[correctedId].position;
          coasterNodes[i].AddConnection(this.curSplineComp, correctedId);
        }
        newNodes[i] = coasterNodes[i];
      }

      this.coasterNodes.Clear();
      this.coasterNodes.AddRange(newNodes);
      // The selected point's post goes away, and later posts shift by the piece length minus one.
      controlSuperNode.DestroyMainPost();

      coasterUnderConstruction.visualComponentsParent.GetComponentInChildren<CoasterSupportsManager>().MovePostIndexesFromIndex(nodeIndex, newPoints.Length - 1);
      specialPieceContainer.ReconnectControlNodes(curSplineComp);
      this.specialPieceContainer.CreateSelectionNodes(this.curSplineComp);

      this.StopSuperNodeHighlighting();
      controlSuperNode = null;
      ViewManager.Instance.RemoveView((int)ViewID.NODE_WIDGETS, null, false);
      UnityEngine.Object.Destroy(widgets);
      widgets = null;
      this.UpdateCoasterLengthUIText();
      CoasterBuildingView.OpenSuggestedActionText();
      CoasterBuildingView.UpdateViewUnselectedNode(influenceType);
    }
  }

  /// <summary>
  /// Sets the default train and rail placeholder for the type, with Color sharing the default pair.
  /// It then reads the type's bank limit and height limit; the height limit is in tiles and is
  /// converted with Tile.height.
  /// </summary>
  private void SetCoasterTypeForEditor(CoasterTypeEnum coasterType) {
    currentCoasterType = coasterType;
    switch (currentCoasterType) {
      case CoasterTypeEnum.None:
        break;
      case CoasterTypeEnum.Wooden:
        coasterTrain = WoodenBasicTrain;
        trackPlaceHolder = WoodenTrack;
        break;
      case CoasterTypeEnum.Metallic:
        coasterTrain = MetallicBasicTrain;
        trackPlaceHolder = MetallicTrack;
        break;
      case CoasterTypeEnum.Hyper:
        coasterTrain = HyperBasicTrain;
        trackPlaceHolder = HyperTrack;
        break;
      case CoasterTypeEnum.Winged:
        coasterTrain = WingedBasicTrain;
        trackPlaceHolder = WingedTrack;
        break;
      case CoasterTypeEnum.Inverted:
        coasterTrain = InvertedBasicTrain;
        trackPlaceHolder = InvertedTrack;
        break;
      case CoasterTypeEnum.Dive:
        coasterTrain = DiveBasicTrain;
        trackPlaceHolder = DiveTrack;
        break;
      case CoasterTypeEnum.Accelerator:
        coasterTrain = AcceleratorBasicTrain;
        trackPlaceHolder = AcceleratorTrack;
        break;
      case CoasterTypeEnum.Color:
      default:
        coasterTrain = DefaultBasicTrain;
        trackPlaceHolder = DefaultTrack;
        break;
    }

    var coasterLimits = CoasterDatabase.CoasterLimitationsDatabase[coasterType];
    maxBankingAngle = coasterLimits.maxBank;
    maxTrackHeight = (float)coasterLimits.maxHeight * Tile.height;
  }

  /// <summary>
  /// Converts horizontal drag pixels to degrees; for example 40 pixels give 10 degrees. Returns the
  /// super node's limit flag.
  /// </summary>
  private int BankTrack(float horizontalInputDrag) {
    float bankingForce = horizontalInputDrag * TWIST_SPEED;
    return controlSuperNode.Rotate(bankingForce, maxBankingAngle);
  }

  /// <summary>
  /// Vertical plane movement maps one-to-one to height. Returns 1 or -1 at the limits and 0
  /// otherwise, and may report new nodes through OnNodeAdded.
  /// </summary>
  private int ChangeTrackHeight(float verticalInputDrag) {
    float heightAdjustingForce = verticalInputDrag * HEIGHT_CHANGE_SPEED;
    return controlSuperNode.ChangeHeight(heightAdjustingForce, defaultTrackHeight, maxTrackHeight, ref coasterNodes, this.OnNodeAdded, maxBankingAngle);
  }

  /// <summary>
  /// Height gestures leave the camera in place. Angle gestures move the camera behind the node
  /// along the flattened tangent, 45 units back and 35 up; for example a node at (10,20,30) with
  /// tangent (0,0,1) puts the camera at (10,55,-15). Position gestures on the open end pull the
  /// camera to 100 units at 45 degrees of elevation.
  /// </summary>
  protected void PlaceCameraToEditMode(NodeEditionType editionType, GameObject nodeUnderEdition) {
    Camera mainCamera = Camera.main;
    ParkCamera cameraParkComponent = mainCamera.GetComponent<ParkCamera>();

    switch (editionType) {

    case NodeEditionType.NodeHeight:
      //Do Nothing
      break;

    case NodeEditionType.NodeAngle:
      SaveCurrentCameraPositionAndOrientation();
      if (controlSuperNode == null) {
        break;
      }

      Node firstNode = nodeUnderEdition.GetComponent<Node>();
      if (firstNode == null) {
        break;
      }
      Vector3 tangent = axisToTwistTrack = CoasterTools.ComputeTangentVectorInNode(curSplineComp, firstNode);
      tangent.Normalize();
      tangent.y = 0;
      Vector3 eulerRotation = VectorMath.YawPitchFromForward(tangent);
      eulerRotation.x += AngleOfViewDuringEditTwist;
      Vector3 position = nodeUnderEdition.transform.position - tangent * DistanceFromNodeToEdit + Vector3.up * HeightFromNodeToEditTwist;
      cameraParkComponent.SetCameraPositionAndRotation(position, eulerRotation);
      break;

    case NodeEditionType.NodePosition:
      SaveCurrentCameraPositionAndOrientation();

      // The vertical part is set equal to the horizontal length before normalising, which gives a
      // 45 degree elevation; for example a horizontal offset of (30,0,40) becomes about
      // (0.42,0.71,0.57).
      var moveCameraVector = mainCamera.transform.position - nodeUnderEdition.transform.position;
      moveCameraVector.y = 0;
      moveCameraVector.y = moveCameraVector.magnitude;
      moveCameraVector.Normalize();

      var nodes = this.controlNodes.GetComponentsInChildren<Node>();
      float distance = InitialDistanceFromCameraForNodeEdition;
      if (!curSplineComp.isClosed && IsTheLastNode(nodeUnderEdition.gameObject)) {
        distance = MaxDistanceFromNode;
        var newCamPos = nodeUnderEdition.transform.position + moveCameraVector * distance;

        cameraParkComponent.SetCameraPositionAndAlignToVector(newCamPos, -moveCameraVector);
      }

      break;
    }
  }

  /// <summary>
  /// Hands the camera back to normal movement with translation unlocked.
  /// </summary>
  protected void ReturnCameraToGamePosition() {
    Camera.main.GetComponent<ParkCamera>().ReturnCameraToNormalPosition();
    Camera.main.GetComponent<ParkCamera>().LockTranslation(false);
  }

  /// <summary>
  /// Picks the camera distance for the node before placing the camera.
  /// </summary>
  protected void InitializeNodeEditionCameraMode(GameObject nodeOnEdition) {
    this.SetDistanceToNode(nodeOnEdition);
    this.SetNodeEditionCameraPosition(nodeOnEdition);
  }

  /// <summary>
  /// Takes the point currentDistanceFromNode behind the node along the current view direction, and
  /// passes the negated z of that point to SetCameraPositionToNode as the distance.
  /// </summary>
  protected void SetNodeEditionCameraPosition(GameObject nodeOnEdition) {
    var cameraParkComponent = Camera.main.GetComponent<ParkCamera>();
    var viewportVector = Camera.main.ViewportPointToRay(Vector2.one * 0.5f);
    viewportVector.origin = nodeOnEdition.transform.position;
    var cameraPos = viewportVector.GetPoint(-this.currentDistanceFromNode);
    cameraParkComponent.SetCameraPositionToNode(nodeOnEdition, -cameraPos.z);
  }

  /// <summary>
  /// Compares against the last child of controlNodes, which is the open end on an unclosed track.
  /// </summary>
  private bool IsTheLastNode(GameObject node) {
    Node[] nodes = controlNodes.GetComponentsInChildren<Node>();
    return node == nodes[nodes.Length - 1].gameObject;
  }
  
  /// <summary>
  /// The first editable node is the child right after the station nodes; with no such child the
  /// result is false.
  /// </summary>
  private bool IsTheFirstNode(GameObject node) {
    Node[] nodes = controlNodes.GetComponentsInChildren<Node>();
    return nodes.Length > NonEditableNodesIndex && (node == nodes[NonEditableNodesIndex].gameObject);
  }
  
  /// <summary>
  /// The open end of an unclosed track uses the larger distance.
  /// </summary>
  private void SetDistanceToNode(GameObject node) {
    var distance = InitialDistanceFromCameraForNodeEdition;
    if (!curSplineComp.isClosed && IsTheLastNode(node)) {
      distance = MaxDistanceFromNode;
    }
    this.currentDistanceFromNode = distance;
  }

  /// <summary>
  /// Saved at gesture start so an angle gesture can restore the previous view direction.
  /// </summary>
  protected void SaveCurrentCameraPositionAndOrientation() {
    this.preNodeMoveCameraOrientation = Camera.main.ViewportPointToRay(Vector2.one * 0.5f).direction;
    this.preNodeMoveCameraPosition = Camera.main.transform.position;
  }

  /// <summary>
  /// Re-centres on the object at the current edit distance without changing the view direction.
  /// </summary>
  protected void ReCenterCameraPositionToNodeEditionMode(GameObject centerToThis) {
    Camera.main.GetComponent<ParkCamera>().SetCameraPositionToNode(centerToThis, this.currentDistanceFromNode);
  }

  /// <summary>
  /// Re-centres using the view direction saved before the twist.
  /// </summary>
  protected void ReCenterCameraPositionToNodeEditionModeFromAngle(GameObject centerToThis) {
    Camera.main.GetComponent<ParkCamera>().SetCameraCenteredToPoint(centerToThis, this.preNodeMoveCameraOrientation, this.currentDistanceFromNode);
  }

  /// <summary>
  /// After a position gesture, the piece goes back to its start position if any of its points is
  /// off the grid. Position and angle gestures re-centre the camera, then the gesture state resets
  /// and the widgets return.
  /// </summary>
  protected void SpecialInsertEditorSingleTouchFinish() {
    if (nodeEditionType == NodeEditionType.NodePosition) {
      var coasterGridPoints = specialtyPieceUnderEdition.GetPointsPositionsOnEdition();
      if (coasterGridPoints != null) {
        for (int i = 0; i < coasterGridPoints.Length; i++) {
          if (!GetCoasterGridBlock(coasterGridPoints[i], out CoasterGrid block)) {
            this.specialtyPieceUnderEdition.SetPosition(lastNodeOnEditionPosition);
            break;
          }
        }
      }
    }

    if (nodeEditionType == NodeEditionType.NodePosition || nodeEditionType == NodeEditionType.NodeAngle) {
      ReCenterCameraPositionToNodeEditionMode(specialtyPieceUnderEdition.Selector);
    }

    if (nodeEditionType != NodeEditionType.None) {
      SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CoasterSnap);
      CoasterBuildingView.CloseInfoView();
    }
    else {
      SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.NodeSelect);
    }

    nodeMovementsPlane = null;
    nodeEditionType = NodeEditionType.None;

    if (widgets != null) {
      CoasterNodeEditorView.TurnOnNodeWidgets();
    }

    UpdateCoasterLengthUIText();
  }

  /// <summary>
  /// Applies the running gesture to the selected specialty piece, only while editing is on. The
  /// piece's Move and ChangeHeight keep the spline, posts and nodes in sync.
  /// </summary>
  protected void SpecialInsertEditorDrag(Vector2 prevDragPos, Vector2 curDragPos) {
    if (!inCoasterEditionMode) {
      return;
    }

    switch (nodeEditionType) {
      case NodeEditionType.NodePosition: {
        if (nodeMovementsPlane != null) {
          var pointsMovement = ScreenToMovementPlane(curDragPos) - ScreenToMovementPlane(prevDragPos);
          specialtyPieceUnderEdition.Move(pointsMovement, curSplineComp, supportsManager, specialPieceContainer, ref coasterNodes, this.OnNodeAdded);
          coasterUnderConstruction.gameObject.GetComponentInChildren<ExtrudeMesh>().repeat = (int)(curSplineComp.CalculateLength() / RailPrefabLenght);
          var coasterIndex = CoasterGridIndices(specialtyPieceUnderEdition.Selector.transform.position);
          CoasterBuildingView.UpdateInfoUIPositionText(coasterIndex.x, coasterIndex.y);
        }
        break;
      }

      case NodeEditionType.NodeHeight: {
        if (nodeMovementsPlane != null) {
          int maxReached = 0;
          var distance = Camera.main.transform.position - specialtyPieceUnderEdition.Selector.transform.position;
          float distanceFromNode = distance.magnitude;

          Vector3 heightMovementVector = ScreenToMovementPlane(curDragPos) - ScreenToMovementPlane(prevDragPos);
          float initialHeight = specialtyPieceUnderEdition.Selector.transform.position.y;
          maxReached = ChangeSpecialInsertHeight(heightMovementVector.y);
          Camera.main.GetComponent<ParkCamera>().SetCameraPositionToNode(specialtyPieceUnderEdition.Selector, currentDistanceFromNode);
          coasterUnderConstruction.gameObject.GetComponentInChildren<ExtrudeMesh>().repeat = (int)(curSplineComp.CalculateLength() / RailPrefabLenght);

          if (ViewManager.Instance.IsActiveView((int)ViewID.COASTER_BUILDING)) {
            var viewCommand = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
            viewCommand.maxReached = maxReached;
            viewCommand.value1 = Mathf.RoundToInt(specialtyPieceUnderEdition.Selector.transform.position.y);
            viewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.UPDATE_INFO;
            ViewManager.Instance.UpdateView((int)ViewID.COASTER_BUILDING, viewCommand);
          }

          if (maxReached == 1) {
            ShowMaxHeightWarningMessage();
          }
          else if (maxReached == -1) {
            ShowMinHeightWarningMessage();
          }
        }
        break;
      }
        
      case NodeEditionType.NodeAngle: {
        Vector2 direction = curDragPos - prevDragPos;
        // Horizontal drag pixels are rounded to whole degrees of rotation; the view shows the
        // wrapped total.
        int rotationOffset = Mathf.RoundToInt(direction.x);
        ChangeSpecialInsertRotation(rotationOffset);
        var viewCommand = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
        viewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.SHOW_ANGLE_INFO;
        viewCommand.value1 = this.currentRotationDegrees;
        ViewManager.Instance.UpdateView((int)ViewID.COASTER_BUILDING, viewCommand);
        break;
      }
    }

    UpdateCoasterLengthUIText();
  }

  /// <summary>
  /// Removes the selected piece and reconnects the track, if possible
  /// </summary>
  public void RemoveSelectedSpecialtyPieceNodes(bool selectNewNode) {
    // Requires a selected piece and no selected node group. It cuts the piece's points out of the
    // spline and shifts later nodes, pieces and posts back, unregisters the insert, clears the
    // selection, bridges the gap with a midpoint node and optionally selects it. For example,
    // StartIndex 10 and EndIndex 15 remove 6 points, and a node at old point 16 moves to 10.
    if (specialtyPieceUnderEdition != null && controlSuperNode == null && this.curSplineComp != null && this.coasterUnderConstruction != null) {
      var points = this.curSplineComp.GetPoints();

      int firstSpecialNodeIndex = specialtyPieceUnderEdition.StartIndex;
      int lastSpecialNodeIndex = specialtyPieceUnderEdition.EndIndex;
      int removedPointsCount = lastSpecialNodeIndex - firstSpecialNodeIndex + 1;

      Node[] nodes = controlNodes.GetComponentsInChildren<Node>();
      specialPieceContainer.DisconnectControlNodes();
      specialPieceContainer.RemovePiece(specialtyPieceUnderEdition);
      for (int i = 0; i < nodes.Length; i++) {
        // Only nodes at or after the piece start shift; earlier nodes keep their points.
        int nodeConnectedPtIndex = nodes[i].GetConnection().pointIndex;
        //Relocates the nodes that are connected to a pint after the node created
        if (nodeConnectedPtIndex >= firstSpecialNodeIndex) {
          nodes[i].ClearConnections();
          nodes[i].AddConnection(curSplineComp, nodeConnectedPtIndex - removedPointsCount);
        }
      }

      var newPoints = new SplinePoint[points.Length - removedPointsCount];
      for (int i = 0, j = 0; i < points.Length; i++) {
        if (i >= firstSpecialNodeIndex && i <= lastSpecialNodeIndex) {
          continue;
        }

        newPoints[j] = points[i];
        j++;
      }

      curSplineComp.SetPoints(newPoints);
      specialPieceContainer.UpdateIndexes(firstSpecialNodeIndex - 1, -removedPointsCount);
      specialPieceContainer.ReconnectControlNodes(curSplineComp);
      supportsManager.MovePostIndexesFromIndex(firstSpecialNodeIndex, -removedPointsCount);

      coasterUnderConstruction.construction.GetBrick<CoasterBrick>().RemoveSpecialInsert(this.specialtyPieceUnderEdition.GetSpecialtyPieceData().identificationName);
      coasterUnderConstruction.construction.GetBrick<CoasterBrick>().UpdateBonusStats();

      this.ReturnCameraToGamePosition();
      this.StopSuperNodeHighlighting();
      controlSuperNode = null;
      ViewManager.Instance.RemoveView((int)ViewID.NODE_WIDGETS, null, false);
      UnityEngine.Object.Destroy(widgets);
      widgets = null;
      specialtyPieceUnderEdition = null;
      UpdateCoasterLengthUIText();
      CoasterBuildingView.OpenSuggestedActionText();
      CoasterBuildingView.UpdateViewUnselectedNode(influenceType);

      // Bridges the cut with a point halfway between the point before the piece and the one that
      // followed it, inserted at the piece's old start.
      this.InsertNewNode(firstSpecialNodeIndex - 1, firstSpecialNodeIndex, firstSpecialNodeIndex, specialPieceContainer);

      int newSelectedNodeIndex;
      // Looks up the new node through the node array read before the removal.
      if (selectNewNode && CoasterTools.GetNodeIndexFromPointIndex(nodes, firstSpecialNodeIndex, out newSelectedNodeIndex)) {
        this.SelectNode(newSelectedNodeIndex);
      }
    }
  }

  /// <summary>
  /// Same height mapping as nodes, applied through the piece, which returns the limit flag.
  /// </summary>
  private int ChangeSpecialInsertHeight(float verticalInputDrag) {
    float heightAdjustingForce = verticalInputDrag * HEIGHT_CHANGE_SPEED;
    return specialtyPieceUnderEdition.ChangeHeight(heightAdjustingForce, defaultTrackHeight, maxTrackHeight, curSplineComp, supportsManager, specialPieceContainer, ref coasterNodes, this.OnNodeAdded);
  }

  /// <summary>
  /// Keeps the displayed total within -180 to 180; for example 170 plus 25 gives 195, which wraps
  /// to -165.
  /// </summary>
  private void ChangeSpecialInsertRotation(int degreesRotation) {
    specialtyPieceUnderEdition.Rotate(degreesRotation);
    this.currentRotationDegrees += degreesRotation;
    if (this.currentRotationDegrees < -180) {
      this.currentRotationDegrees += 360;
    }
    else if (this.currentRotationDegrees > 180) {
      this.currentRotationDegrees -= 360;
    }
  }

  /// <summary>
  /// Only asks the building view to refresh its length display.
  /// </summary>
  private void UpdateCoasterLengthUIText() {
    var viewCommand = new CoasterBuildingView.CoasterBuildingViewCommandStruct();
    viewCommand.command = CoasterBuildingView.COASTER_BUILDING_VIEW_COMMAND.UPDATE_COASTER_LENGTH_INFO;
    ViewManager.Instance.UpdateView((int)ViewID.COASTER_BUILDING, viewCommand);
  }

  /// <summary>
  /// Each warning is shown only when no feedback message is already on screen.
  /// </summary>
  private void ShowMaxHeightWarningMessage() {
    if (!ViewManager.Instance.IsActiveView((int)ViewID.MESSAGE_FEEDBACK)) {
      ViewManager.Instance.AddView((int)ViewID.MESSAGE_FEEDBACK, Localization.Instance.GetLocalizedString("coaster_editor_view__max_height_reached"));
    }
  }

  public static void ShowMaxLengthWarningMessage() {
    if (!ViewManager.Instance.IsActiveView((int)ViewID.MESSAGE_FEEDBACK)) {
      ViewManager.Instance.AddView((int)ViewID.MESSAGE_FEEDBACK, Localization.Instance.GetLocalizedString("coaster_editor_view__max_length_reached"));
    }
  }

  public static void ShowCoasterEditorMaxLengthWarningMessage() {
    if (!ViewManager.Instance.IsActiveView((int)ViewID.MESSAGE_FEEDBACK)) {
      ViewManager.Instance.AddView((int)ViewID.MESSAGE_FEEDBACK, Localization.Instance.GetLocalizedString("view__coaster_builder__error__hard_cap"));
    }
  }

  private void ShowMinHeightWarningMessage() {
    if (!ViewManager.Instance.IsActiveView((int)ViewID.MESSAGE_FEEDBACK)) {
      ViewManager.Instance.AddView((int)ViewID.MESSAGE_FEEDBACK, Localization.Instance.GetLocalizedString("coaster_editor_view__min_height_reached"));
    }
  }

  private void ShowTrackTooSharpAngleWarningMessage() {
    if (!ViewManager.Instance.IsActiveView((int)ViewID.MESSAGE_FEEDBACK)) {
      ViewManager.Instance.AddView((int)ViewID.MESSAGE_FEEDBACK, Localization.Instance.GetLocalizedString("coaster_editor_view__steep_angle"));
    }
  }

  /// <summary>
  /// Stops flashing on the group's main node when a group is selected.
  /// </summary>
  private void StopSuperNodeHighlighting() {
    if (controlSuperNode != null) {
      controlSuperNode.mainNode.GetComponent<FlashingAnimation>().StopHighlightAnimation();
    }
  }

  private CoasterSuperNode.InfluenceType GetCurrentInfluenceType() {
    return influenceType;
  }

  /// <summary>
  /// Flips between None and OneNeighbor, updates the buttons, and applies the mode to the current
  /// group at once.
  /// </summary>
  private void ToggleInfluenceType() {
    if (influenceType == CoasterSuperNode.InfluenceType.None) {
      influenceType = CoasterSuperNode.InfluenceType.OneNeighbor;
    }
    else {
      influenceType = CoasterSuperNode.InfluenceType.None;
    }

    CoasterBuildingView.UpdateInfluenceTypeButtons(influenceType);

    if (controlSuperNode != null) {
      controlSuperNode.influenceType = influenceType;
    }
  }

  /// <summary>
  /// Returns true when more than one node follows the station. With exactly one, it returns false
  /// only when that node sits at the default dangling spot: 10 units past the previous node, with
  /// an up normal and identity rotation. This needs at least three nodes, and Unity's == on vectors
  /// and quaternions compares approximately.
  /// </summary>
  private bool VerifyIfCanRemoveNode(int nbOfNodes) {
    if (nbOfNodes > NonEditableNodesIndex + 1) {
      return true;
    }

    Vector3 pointDirection = coasterNodes[nbOfNodes - 2].transform.position - coasterNodes[nbOfNodes - 3].transform.position;
    pointDirection.Normalize();

    bool positionResult = coasterNodes[nbOfNodes - 1].transform.position == coasterNodes[nbOfNodes - 2].transform.position + pointDirection * 10;
    bool rotationResult = coasterNodes[nbOfNodes - 1].GetConnection().point.normal == Vector3.up && coasterNodes[nbOfNodes - 1].transform.rotation == Quaternion.identity;

    return !(rotationResult && positionResult);
  }

  /// <summary>
  /// Only forwards the state to the building view's removal buttons.
  /// </summary>
  private void EnableNodeRemoving(bool enable) {
    CoasterBuildingView.SwitchNodeRemovalButtonsEffectEvent(enable);
  }
 
  /// <summary>
  /// One coaster grid cell: the world block it lies in and the height of the entity occupying it.
  /// </summary>
  protected class CoasterGrid {
    public float maxHeight;
    public WorldBlock worldBlock;
  }

  /// <summary>
  /// Carried through the load callbacks. Since it is a struct, each nested parameter holds its own
  /// copy of these fields.
  /// </summary>
  public struct LoadCoasterTrackParam {
    public ParkEntity coasterEntity;
    public CoasterSaveData savedData;
    public GameObject track;
    public SpecialtyPiecesContainer piecesContainer;
    public SplineComputer splineComp;
    public bool isValidCoaster;
  }

  /// <summary>
  /// Passed through the train load. shouldPauseTrain is applied only by CreateTrainOnTrackLoaded.
  /// </summary>
  public struct LoadCoasterTrainParam {
    public SplineComputer splineComp;
    public CoasterBrick coasterBrick;
    public bool shouldPauseTrain;
    public Action<object, GameObject> OnTrainLoadedAdditionalCallback;
  }

  /// <summary>
  /// Context for the rail load: where to parent the rail and which spline it follows.
  /// </summary>
  public struct LoadRailForTrackMeshExtruderParam {
    public LoadCoasterTrackParam mainParam;
    public GameObject parent;
    public SplineComputer computer;
  }

  /// <summary>
  /// Context for the placeholder load: the rail to give a mesh and material.
  /// </summary>
  public struct LoadTrackPlaceholderParam {
    public LoadCoasterTrackParam mainParam;
    public GameObject rail;
  }

  /// <summary>
  /// The gesture a touch performs on a selected node or piece, chosen from the widget button
  /// pressed at touch start.
  /// </summary>
  public enum NodeEditionType {
    None,
    NodePosition,
    NodeHeight,
    NodeAngle
  }
}
